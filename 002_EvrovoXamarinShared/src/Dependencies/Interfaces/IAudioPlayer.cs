/*
 * Declares audio playback from a URI with request headers, exposing the current MediaInfo, and
 * stopping playback.
 */
using System.Collections.Generic;
using static Evrovo.Xamarin.Shared.Controls.DocumentViewer;

namespace Evrovo.Xamarin.Shared.Dependencies.Interfaces
{
    public interface IAudioPlayer
    {
        MediaInfo MediaInfo { get; }

        void PlayAudio(MediaInfo media_info, string uri, Dictionary<string, string> headers);

        void Stop();
    }
}
