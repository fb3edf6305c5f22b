/*
 * Plays one audio stream from a URI with request headers through a single MediaPlayer kept in a
 * field. Each PlayAudio call releases any earlier player before building a new one, so an instance
 * holds at most one player at a time. Stop stops and releases that player and clears the field.
 * The MediaInfo passed in is stored and exposed as given. Preparation is synchronous, so PlayAudio
 * returns only once the source is ready to start, or throws.
 */
using Android.App;
using Android.Content.Res;
using Android.Media;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using static Evrovo.Xamarin.Shared.Controls.DocumentViewer;
using Evrovo.Xamarin.Shared.Dependencies.Interfaces;
using System;
using System.Collections.Generic;
using static Android.Media.AudioAttributes;
using MediaInfo = Evrovo.Xamarin.Shared.Controls.DocumentViewer.MediaInfo;

[assembly: Xamarin.Forms.Dependency(typeof(Evrovo.Xamarin.Shared.Droid.Dependencies.AudioPlayer))]
namespace Evrovo.Xamarin.Shared.Droid.Dependencies
{
    class AudioPlayer : IAudioPlayer
    {
        /// <summary>
        /// The active player; null before the first call, after Stop, and after a failed Prepare.
        /// </summary>
        MediaPlayer _player;
        public MediaInfo MediaInfo => _mediaInfo;
        MediaInfo _mediaInfo;
        public void PlayAudio(MediaInfo media_info, string uri, Dictionary<string, string> headers)
        {
            // Stored before the player is built, so MediaInfo reflects the latest request even
            // when preparation throws.
            _mediaInfo = media_info;
            Android.Net.Uri oUri = Android.Net.Uri.Parse(uri);

            _player?.Release();
            _player = new MediaPlayer();
            _player.SetDataSource(Application.Context, oUri, headers);
            // From API 26 the music stream is set through AudioAttributes with a legacy stream
            // type; older versions use SetAudioStreamType.
            if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                AudioAttributes attributes = new AudioAttributes.Builder().SetFlags(AudioFlags.None).SetLegacyStreamType(global::Android.Media.Stream.Music).Build();
                _player.SetAudioAttributes(attributes);
            }
            else
            {
                _player.SetAudioStreamType(global::Android.Media.Stream.Music);
            }

            // On failure the half-built player is released and the field is cleared, so Stop and
            // the next call don't touch it, and the exception is rethrown.
            try
            {
                _player.Prepare();
            }
            catch
            {
                _player.Release();
                _player = null;
                throw;
            }
            _player.Start();
        }

        /// <summary>
        /// Stops and releases the player; without one, nothing happens.
        /// </summary>
        public void Stop()
        {
            _player?.Stop();
            _player?.Release();
            _player = null;
        }
    }
}
