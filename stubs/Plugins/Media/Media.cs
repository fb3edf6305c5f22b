// Stand-in for Plugin.Media (package Plugin.Media, not served): taking or picking a photo waits for the phone, which
// hands over the photo's file through CrossMedia.ReturnPhoto (or null when its user cancels). The file is given back as
// it is: no resizing (PhotoSize) and no rotation.
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media.Abstractions
{
    public enum PhotoSize
    {
        Full,
        Small
    }

    public class StoreCameraMediaOptions
    {
        public bool SaveToAlbum { get; set; }

        public PhotoSize PhotoSize { get; set; }
    }

    public class PickMediaOptions
    {
        public bool RotateImage { get; set; }

        public PhotoSize PhotoSize { get; set; }
    }

    public class MediaFile
    {
        internal MediaFile(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public Stream GetStreamWithImageRotatedForExternalStorage() => File.OpenRead(Path);
    }

    public interface IMedia
    {
        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);

        Task<MediaFile> PickPhotoAsync(PickMediaOptions options);
    }
}

namespace Plugin.Media
{
    public static class CrossMedia
    {
        static readonly MediaImplementation Implementation = new MediaImplementation();

        public static IMedia Current => Implementation;

        /// <summary>
        /// The phone's entry point: the camera or gallery returns this file (null: its user cancelled). It answers
        /// the waiting request, or the next one when none waits. Returns whether a request was waiting.
        /// </summary>
        public static bool ReturnPhoto(string path) => Implementation.ReturnPhoto(path);
    }

    class MediaImplementation : IMedia
    {
        readonly object _lock = new object();
        TaskCompletionSource<MediaFile> _waiting;
        bool _hasNext;
        string _nextPath;

        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options) => NextPhotoAsync();

        public Task<MediaFile> PickPhotoAsync(PickMediaOptions options) => NextPhotoAsync();

        Task<MediaFile> NextPhotoAsync()
        {
            lock (_lock)
            {
                if (_hasNext)
                {
                    _hasNext = false;
                    return Task.FromResult(ToMediaFile(_nextPath));
                }
                // A new request replaces one that was left waiting.
                _waiting?.TrySetResult(null);
                _waiting = new TaskCompletionSource<MediaFile>(TaskCreationOptions.RunContinuationsAsynchronously);
                return _waiting.Task;
            }
        }

        internal bool ReturnPhoto(string path)
        {
            TaskCompletionSource<MediaFile> waiting;
            lock (_lock)
            {
                waiting = _waiting;
                _waiting = null;
                if (waiting == null)
                {
                    _hasNext = true;
                    _nextPath = path;
                    return false;
                }
            }
            waiting.TrySetResult(ToMediaFile(path));
            return true;
        }

        static MediaFile ToMediaFile(string path) => path == null ? null : new MediaFile(System.IO.Path.GetFullPath(path));
    }
}
