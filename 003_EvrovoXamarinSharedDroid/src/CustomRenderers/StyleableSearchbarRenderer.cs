/*
 * Tints the built-in magnifier icon and the underline plate of every Forms SearchBar with the
 * bar's TextColor. Both are found by their platform resource ids, so only views that exist in the
 * current Android build get tinted.
 */
using Android.Content;
using Android.Graphics;
using Android.Widget;
using Evrovo.Xamarin.Shared.Droid.CustomRenderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(SearchBar), typeof(StyleableSearchbarRenderer))]
namespace Evrovo.Xamarin.Shared.Droid.CustomRenderers
{
    public class StyleableSearchbarRenderer : SearchBarRenderer
    {
        public StyleableSearchbarRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<SearchBar> e)
        {
            base.OnElementChanged(e);

            SearchView searchView = this.Control;

            // GetIdentifier returns 0 when the id does not exist, so the lookup is skipped in that
            // case.
            int magId = searchView.Resources.GetIdentifier("android:id/search_mag_icon", null, null);
            if (magId > 0)
            {
                var magImage = searchView.FindViewById(magId) as ImageView;
                magImage.SetColorFilter(Element.TextColor.ToAndroid(), PorterDuff.Mode.SrcIn);
            }

            int plateId = this.Resources.GetIdentifier("android:id/search_plate", null, null);

            if (plateId > 0)
            {
                var searchPlate = searchView.FindViewById(plateId);

                // Background tint lists need Lollipop or later; older versions colour the
                // background drawable with a filter instead.
                if (global::Android.OS.Build.VERSION.SdkInt >= global::Android.OS.BuildVersionCodes.Lollipop)
                    searchPlate.BackgroundTintList = global::Android.Content.Res.ColorStateList.ValueOf(Element.TextColor.ToAndroid());
                else
                    searchPlate.Background.SetColorFilter(Element.TextColor.ToAndroid(), PorterDuff.Mode.SrcAtop); 
            }
        }
    }
}
