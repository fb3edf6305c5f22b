/*
 * When an EditText gains focus and contains the target string, selects the first occurrence of
 * that string after a 50 ms delay. On API 23 and lower the selection is set again 50 ms later. The
 * target string is read once on attach, so later changes to it are not picked up.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Evrovo.Xamarin.Shared.Effects;

[assembly: ResolutionGroupName(Evrovo.Xamarin.Shared.Constants.EffectsNamespace)]
[assembly: ExportEffect(typeof(Evrovo.Xamarin.Shared.Droid.Effects.PreSelectTextEffect), "PreSelectTextEffect")]
namespace Evrovo.Xamarin.Shared.Droid.Effects
{
    public class PreSelectTextEffect : PlatformEffect
    {
        private EditText _control;
        string _targetString;

        protected override void OnAttached()
        {
            try
            {

                // Errors during attach are only logged, so _control or the focus handler may be
                // left unset.
                _control = Control as EditText;

                _control.FocusChange += Control_FocusChange;

                _targetString = Evrovo.Xamarin.Shared.Effects.PreSelectTextEffect.GetTargetString(Element);


            }
            catch (Exception ex)
            {
                Console.WriteLine("Cannot set property on attached control. Error: {0}", ex.Message);
            }
        }

        private void Control_FocusChange(object sender, Android.Views.View.FocusChangeEventArgs e)
        {
            if (e.HasFocus && _control.Text.Contains(_targetString))
            {

                // The index is computed again inside the delayed action because the text may
                // change in the meantime. Example: with text "Hello NAME" and target "NAME", start
                // is 6 and end is 10.
                _control.PostDelayed(() =>
                {

                    int start = _control.Text.IndexOf(_targetString);
                     int end = start + _targetString.Length;

                    if (start > -1)
                    {
                        _control.SetSelection(start, end);
                    }


                    //Set again for `API<=23` with a little delay...

                    if (Build.VERSION.SdkInt <= BuildVersionCodes.M)
                    {

                        // The second attempt runs about 100 ms after focus and looks up the
                        // position again.
                        _control.PostDelayed(() =>
                        {
                             int retryStart = _control.Text.IndexOf(_targetString);
                             int retryEnd = retryStart + _targetString.Length;

                            if (retryStart > -1)
                            {
                                _control.SetSelection(retryStart, retryEnd);
                            }

                        }, 50);
                    }

                }, 50);
            }
        }

        protected override void OnDetached()
        {
			// Removes the focus handler so the control no longer selects text after detach.
			_control.FocusChange -= Control_FocusChange;
		}
    }
}
