/*
 * Declares reading an image's size from a stream as a System.Drawing Size.
 */
using System.Drawing;
using System.IO;

namespace Evrovo.Xamarin.Shared.Dependencies.Interfaces
{
    public interface IImageFunctions
    {
        Size GetImageSize(Stream imageStream);
    }
}
