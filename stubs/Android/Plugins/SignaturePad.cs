// Stand-in for the Android platform: the Android part of SignaturePad (Xamarin.Controls.SignaturePadView, the native
// view of the Forms SignaturePadView).
using Android.Content;
using Android.Views;

namespace Xamarin.Controls
{
    public class SignaturePadView : ViewGroup
    {
        public SignaturePadView(Context context) : base(context)
        {
        }
    }
}
