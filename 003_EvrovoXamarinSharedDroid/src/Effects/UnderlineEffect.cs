/*
 * Underlines the text of a label's native TextView through its paint flags. The underline is added
 * on attach, added again whenever Text or FormattedText changes, and removed on detach. Failures
 * are logged, not thrown.
 */
using Android.Graphics;
using Android.Views;
using Android.Widget;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportEffect(typeof(Evrovo.Xamarin.Shared.Droid.Effects.UnderlineEffect), "UnderlineEffect")]
namespace Evrovo.Xamarin.Shared.Droid.Effects
{
	public class UnderlineEffect : PlatformEffect
	{
		protected override void OnAttached()
		{
			SetUnderline(true);
		}

		protected override void OnDetached()
		{
			SetUnderline(false);
		}

		protected override void OnElementPropertyChanged(System.ComponentModel.PropertyChangedEventArgs args)
		{
			base.OnElementPropertyChanged(args);

			if (args.PropertyName == Label.TextProperty.PropertyName ||
				args.PropertyName == Label.FormattedTextProperty.PropertyName)
			{
				// Setting the flag again is harmless, because OR-ing a bit that is already set
				// leaves PaintFlags unchanged.
				SetUnderline(true);
			}
		}

		void SetUnderline(bool underlined)
		{
			try
			{
				var control = Control as TextView;


				if (underlined)
				{
					// Bitwise OR adds only the underline bit and keeps any other paint flags; the
					// AND with the complement below clears only that bit.
					control.PaintFlags |= PaintFlags.UnderlineText;
				}
				else
				{
					control.PaintFlags &= ~PaintFlags.UnderlineText;
				}

			}
			catch (Exception ex)
			{
				Console.WriteLine("Cannot underline Label. Error: {0}", ex.Message);
			}
		}
	}
}
