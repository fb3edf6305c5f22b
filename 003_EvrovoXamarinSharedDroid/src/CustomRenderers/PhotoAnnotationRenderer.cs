/*
 * Lets a PhotoAnnotation save what it shows as a PNG. The renderer binds the element's
 * SaveImageWithBackground delegate to a method that draws the view's background and then its
 * drawing onto a bitmap and compresses it into memory.
 */
using Android.Content;
using Android.OS;
using Android.Views;
using Evrovo.Xamarin.Shared.Controls;
using Evrovo.Xamarin.Shared.Controls.Cases;
using Xamarin.Controls;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms;
using Evrovo.Xamarin.Shared.Droid.CustomRenderers;
using System.IO;
using Android.Graphics;
using static Android.Views.View;

[assembly:Xamarin.Forms.ExportRenderer(typeof(PhotoAnnotation), typeof(PhotoAnnotationRenderer))]
namespace Evrovo.Xamarin.Shared.Droid.CustomRenderers
{
    public class PhotoAnnotationRenderer : ViewRenderer<PhotoAnnotation, SignaturePadView>
    {
        public PhotoAnnotationRenderer(Context context) : base(context)
        {

        }

        protected override void OnElementChanged(ElementChangedEventArgs<PhotoAnnotation> e)
        {
            base.OnElementChanged(e);

            if (e.OldElement != null)
            {
                // Setting the delegate to null removes every handler on the old element, not only
                // this renderer's.
                e.OldElement.SaveImageWithBackground = null;
            }

            if(e.NewElement != null)
            {
                e.NewElement.SaveImageWithBackground += NewElement_SaveImageWithBackground;
            }
        }

        private MemoryStream NewElement_SaveImageWithBackground()
        {
            //Create our bitmap
            using (var bitmap = Bitmap.CreateBitmap(Width, Height, Bitmap.Config.Argb8888))
            {
                using (Canvas canvas = new Canvas(bitmap))
                {
                    // If has background drawable, then draw it on the canvas
                    Background?.Draw(canvas);

                    //Draw our view on our bitmap
                    Draw(canvas);
                    // create memory stream out of the collage
                    var copyStream = new MemoryStream();
                    // The quality value has no effect for lossless PNG. The stream comes back
                    // positioned after the written data, so a reader must seek to zero first.
                    bitmap.Compress(Bitmap.CompressFormat.Png, 90, copyStream);

                    //dispose of the used bitmap
                    bitmap.Recycle();

                    return copyStream;
                }
            }

        }
    }
}
