/*
 * Limits a label's native TextView to a set number of lines. When the last visible line is cut off
 * with an ellipsis, it switches the label to a separate font size and line limit and marks this
 * through EllipsisAppliedProperty. Settings come from attached properties on attach and whenever
 * they change. The ellipsis check runs on every native layout change, once the listener is
 * subscribed because the ellipsis font size is positive or has changed. It also runs after width
 * or text changes, which first restore the original font so the check measures the text at normal
 * size. After an ObjectDisposedException, _disposed turns the setters into no-ops.
 */
using System;
using Android.Widget;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using System.ComponentModel;
using Evrovo.Xamarin.Shared.Effects;

[assembly: ExportEffect(typeof(Evrovo.Xamarin.Shared.Droid.Effects.MaxLinesEffect), "MaxLinesEffect")]
namespace Evrovo.Xamarin.Shared.Droid.Effects
{
	public class MaxLinesEffect : PlatformEffect
	{
		int _maxLines;
		int _ellipsisMaxLines;
		int _ellipsisFontSize;

		bool _enabled;
        bool _disposed = false;
        /// <summary>
        /// True while the ellipsis font is shown; SetMaxLines then uses _ellipsisMaxLines in place
        /// of _maxLines.
        /// </summary>
        bool _ellipisFontApplied = false;

		/// <summary>
		/// The label's font size before the ellipsis font was applied, restored when the text is
		/// measured again.
		/// </summary>
		double _originalFontSize;
		/// <summary>
		/// Last width seen, so Width notifications that repeat the same value are ignored.
		/// </summary>
		double _previousWidth;

		/// <summary>
		/// Tracks whether Label_LayoutChange is subscribed, so the handler is never added twice or
		/// removed when absent.
		/// </summary>
		bool _ellipsisFontSizeEnabled = false;

		protected override void OnAttached()
		{
			_enabled = true;
			_maxLines = Evrovo.Xamarin.Shared.Effects.MaxLinesEffect.GetMaxLines(Element);
			_ellipsisMaxLines = Evrovo.Xamarin.Shared.Effects.MaxLinesEffect.GetEllipsisMaxLines(Element);
			_ellipsisFontSize = Evrovo.Xamarin.Shared.Effects.MaxLinesEffect.GetEllipsisFontSize(Element);

            SetMaxLines();

			// The layout listener is needed only for a positive ellipsis font size.
			if (_ellipsisFontSize > 0)
			{
				InitEllipsisFontSize();
			}
		}

		void InitEllipsisFontSize()
		{
			if (!_ellipsisFontSizeEnabled)
			{
				Control.LayoutChange += Label_LayoutChange;
				_ellipsisFontSizeEnabled = true;
			}
		}

		void DisposeEllipsisFontSize()
		{
			if (_ellipsisFontSizeEnabled)
			{
				Control.LayoutChange -= Label_LayoutChange;
				_ellipsisFontSizeEnabled = false;
			}
		}

		protected override void OnDetached()
		{
            if (!_disposed)
            {
				try
				{
					_enabled = false;
					// Detaching leaves the TextView single-line with one line, not with its
					// settings from before attach.
					SetMaxLines();

					DisposeEllipsisFontSize();
				}
				catch (ObjectDisposedException)
				{
					_disposed = true;
				}
            }
		}

		void SetMaxLines()
		{
            if (!_disposed)
            {
				var control = (TextView)Control;


				try
				{
					if (_enabled)
					{
						// Example: MaxLines 3 and EllipsisMaxLines 4 give 3 lines normally and 4
						// once the ellipsis font is applied.
						var expectedLines = _ellipisFontApplied ? _ellipsisMaxLines : _maxLines;
						// The control is changed only when its value differs, so a layout change
						// handled here does not set the same value again.
						if (control.MaxLines != (expectedLines))
						{
							control.SetSingleLine(false);
							control.SetMaxLines(expectedLines);
						}
					}
					else if (control.MaxLines != 1)
					{
						control.SetSingleLine(true);
						control.SetMaxLines(1);
					}
				}
				catch (ObjectDisposedException)
				{
					_disposed = true;
				}
				catch (Exception ex)
				{
					Console.WriteLine("Cannot set max lines on Label. Error: {0}", ex.Message);
				}

			}
		}

		void SetEllipsisFontSize()
		{
            if (!_disposed)
            {
                try
                {
                    var control = (TextView)Control;
					var label = (Element as Label);
                    if (control.Layout != null && _ellipsisFontSize > 0 && !_ellipisFontApplied)
                    {
                        // An ellipsis count above zero on the last line means the text was cut
                        // off.
                        if (control.Layout.LineCount > 0 && control.Layout.GetEllipsisCount(control.Layout.LineCount - 1) > 0)
                        {
                            if (!_ellipisFontApplied)
                            {
                                _originalFontSize = label.FontSize;
                                label.FontSize = _ellipsisFontSize;
                                control.SetMaxLines(_ellipsisMaxLines);
                                _ellipisFontApplied = true;
                                label.SetValue(Evrovo.Xamarin.Shared.Effects.MaxLinesEffect.EllipsisAppliedProperty, true);
                            }
                        }
                        else if (_ellipisFontApplied)
                        {
                            label.FontSize = _originalFontSize;
                            control.SetMaxLines(_maxLines);
                            _ellipisFontApplied = false;
                            label.SetValue(Evrovo.Xamarin.Shared.Effects.MaxLinesEffect.EllipsisAppliedProperty, false);
                        }
                        
                    }
                }
                catch (ObjectDisposedException)
                {
                    _disposed = true;
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Unable to set ellipsis font on Label. Error: {0}", ex.Message);
                }
            }

		}

		/// <summary>
		/// Each layout pass first reapplies the line limit, then checks for an ellipsis.
		/// </summary>
		void Label_LayoutChange(object sender, Android.Views.View.LayoutChangeEventArgs e)
		{
			SetMaxLines();
			SetEllipsisFontSize();
		}

		protected override void OnElementPropertyChanged(PropertyChangedEventArgs args)
		{
			base.OnElementPropertyChanged(args);

			if (args.PropertyName == "MaxLines" ||
				args.PropertyName == "EllipsisMaxLines")
			{
				_maxLines = Evrovo.Xamarin.Shared.Effects.MaxLinesEffect.GetMaxLines(Element);
				_ellipsisMaxLines = Evrovo.Xamarin.Shared.Effects.MaxLinesEffect.GetEllipsisMaxLines(Element);
				SetMaxLines();
			}

			if (args.PropertyName == "EllipsisFontSize")
			{
				_ellipsisFontSize = Evrovo.Xamarin.Shared.Effects.MaxLinesEffect.GetEllipsisFontSize(Element);
				// While the ellipsis font is shown, the new size goes straight to the label;
				// otherwise the layout listener is subscribed if it is not already.
				if (_ellipisFontApplied)
				{
					var label = Element as Label;
					label.FontSize = _ellipsisFontSize;
				}
				else
				{
					InitEllipsisFontSize();
				}
			}

			if (args.PropertyName == "Width" || args.PropertyName == "Text")
			{
				// Text changes always pass; a Width change passes only when it differs from the
				// last width. Example: 200 followed by 200 is ignored.
				if (args.PropertyName != "Width" || (Element as View).Width != _previousWidth)
				{
					if (args.PropertyName == "Width")
					{
						_previousWidth = (Element as View).Width;
					}

					// Restores the original font and line limit first, so SetEllipsisFontSize
					// measures the text at normal size and applies the ellipsis font again only if
					// it is still cut off.
					if (_ellipisFontApplied)
					{
						var control = (TextView)Control;
						var label = Element as Label;
						label.FontSize = _originalFontSize;
						control.SetMaxLines(_maxLines);
						_ellipisFontApplied = false;
						label.SetValue(Evrovo.Xamarin.Shared.Effects.MaxLinesEffect.EllipsisAppliedProperty, false);
					}
					SetEllipsisFontSize();
				}
			}
		}
	}
}
