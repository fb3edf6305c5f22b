/*
 * Sets the text color of an entry's native edit text: the configured color while the effect is
 * enabled, black otherwise. Both values are read on attach and read again when their properties
 * change. Detaching resets the text to black.
 */
using Android.Widget;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Evrovo.Xamarin.Shared.Effects;

[assembly: ExportEffect(typeof(Evrovo.Xamarin.Shared.Droid.Effects.BorderEffect), "BorderEffect")]
namespace Evrovo.Xamarin.Shared.Droid.Effects
{
    public class BorderEffect : PlatformEffect
    {
        private bool _enabled;
        private Color _color;

        protected override void OnAttached()
        {
            _enabled = Evrovo.Xamarin.Shared.Effects.BorderEffect.GetEnabled(Element);
			_color = Evrovo.Xamarin.Shared.Effects.BorderEffect.GetColor(Element);
			SetBorder();
		}

		protected override void OnDetached()
		{
			_enabled = false;
			SetBorder();
		}

		void SetBorder()
		{
			// The effect must sit on a control backed by FormsEditText, because this cast is
			// outside the try block.
			var editText = (FormsEditText)Control;

			try
			{
				if (_enabled)
				{
					editText.SetTextColor(_color.ToAndroid());
				}
				else
				{
					editText.SetTextColor(Color.Black.ToAndroid());
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine("Cannot underline Label. Error: {0}", ex.Message);
			}
		}

		protected override void OnElementPropertyChanged(System.ComponentModel.PropertyChangedEventArgs args)
		{
			base.OnElementPropertyChanged(args);

			if (args.PropertyName == "Enabled")
			{
				_enabled = Evrovo.Xamarin.Shared.Effects.BorderEffect.GetEnabled(Element);
			}

			if (args.PropertyName == "Color")
			{
				_color = Evrovo.Xamarin.Shared.Effects.BorderEffect.GetColor(Element);
			}

			// Every property change reapplies the color, not only changes to Enabled or Color.
			SetBorder();
		}
	}
}
