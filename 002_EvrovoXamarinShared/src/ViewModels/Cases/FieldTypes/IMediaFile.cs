/*
 * Declares a media file path and a rotated image stream getter.
 */
using System.IO;

namespace Evrovo.Xamarin.Shared.ViewModels.Cases.FieldTypes
{
    public interface IMediaFile
    {
        string Path { get; }
        Stream GetStreamWithImageRotatedForExternalStorage();
    }
}
