/*
 * Reads the pixel width and height of an image stream by decoding the whole image into an Android
 * bitmap from the stream's current position. The bitmap is disposed as soon as the size has been
 * taken.
 */
using System.Drawing;
using System.IO;
using Android.Graphics;
using Evrovo.Xamarin.Shared.Dependencies.Interfaces;
using Xamarin.Forms;
using Size = System.Drawing.Size;

[assembly: Dependency(typeof(Evrovo.Xamarin.Shared.Droid.Dependencies.ImageFunctions))]

namespace Evrovo.Xamarin.Shared.Droid.Dependencies
{
    public class ImageFunctions : IImageFunctions
    {
        public Size GetImageSize(Stream imageStream)
        {
            using (Android.Graphics.Bitmap bitmap = BitmapFactory.DecodeStream(imageStream))
            {
                return new Size(bitmap.Width, bitmap.Height);
            }
        }
    }
}
