/*
 * Hides the vertical scrollbar of a native ListView on attach. Other control types are left as
 * they are, and detaching does not bring the scrollbar back.
 */
using Android.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportEffect(typeof(Evrovo.Xamarin.Shared.Droid.Effects.NoScrollListViewEffect), "NoScrollListViewEffect")]
namespace Evrovo.Xamarin.Shared.Droid.Effects
{
    class NoScrollListViewEffect : PlatformEffect
    {
        /// <summary>
        /// Null when the control is not an Android ListView.
        /// </summary>
        private Android.Widget.ListView _NativeList => Control as Android.Widget.ListView;

        protected override void OnAttached()
        {
            if (_NativeList != null)
            {
                _NativeList.VerticalScrollBarEnabled = false;
            }
        }

        protected override void OnDetached()
        {

        }
    }
}
