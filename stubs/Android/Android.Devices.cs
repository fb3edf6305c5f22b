// Stand-in for the Android platform: Android.Media (MediaPlayer), Android.Bluetooth, Android.Locations and
// Android.Provider. Their state comes from the phone (DeviceHost) and they record what they are asked.
using System;
using System.Collections.Generic;
using Android.Runtime;

namespace Android.Media
{
    public enum Stream
    {
        VoiceCall = 0,
        System = 1,
        Ring = 2,
        Music = 3,
        Alarm = 4,
        Notification = 5,
    }

    [Flags]
    public enum AudioFlags
    {
        None = 0,
        AudibilityEnforced = 1,
    }

    public class AudioAttributes : Java.Lang.Object
    {
        AudioAttributes(AudioFlags flags, Stream? legacyStreamType)
        {
            Flags = flags;
            LegacyStreamType = legacyStreamType;
        }

        public AudioFlags Flags { get; }

        public Stream? LegacyStreamType { get; }

        public class Builder : Java.Lang.Object
        {
            AudioFlags _flags;
            Stream? _stream;

            public Builder SetFlags(AudioFlags flags)
            {
                _flags = flags;
                return this;
            }

            public Builder SetLegacyStreamType(Stream streamType)
            {
                _stream = streamType;
                return this;
            }

            public AudioAttributes Build() => new AudioAttributes(_flags, _stream);
        }
    }

    /// <summary>
    /// Plays a source. Here it records what it was asked (source, headers, audio settings, started, stopped); Prepare
    /// checks that the source can be had (the file exists, or the server answers the request with its headers) and
    /// throws Java.IO.IOException when it cannot, as a real player does.
    /// </summary>
    public class MediaPlayer : Java.Lang.Object
    {
        public MediaPlayer()
        {
            DeviceHost.MediaPlayerCreated(this);
        }

        public Android.Net.Uri DataSource { get; private set; }

        public IDictionary<string, string> Headers { get; private set; }

        public AudioAttributes AudioAttributes { get; private set; }

        public Stream? AudioStreamType { get; private set; }

        public bool IsPrepared { get; private set; }

        public bool IsPlaying { get; private set; }

        public bool IsStopped { get; private set; }

        public void SetDataSource(Android.Content.Context context, Android.Net.Uri uri, IDictionary<string, string> headers)
        {
            DataSource = uri;
            Headers = headers == null ? new Dictionary<string, string>() : new Dictionary<string, string>(headers);
        }

        public void SetAudioAttributes(AudioAttributes attributes)
        {
            AudioAttributes = attributes;
        }

        public void SetAudioStreamType(Stream streamtype)
        {
            AudioStreamType = streamtype;
        }

        public void Prepare()
        {
            if (DataSource == null)
                throw new Java.Lang.IllegalStateException("No data source");
            var text = DataSource.ToString();
            var scheme = DataSource.Scheme;
            if (scheme == "http" || scheme == "https")
            {
                using (var client = new System.Net.Http.HttpClient { Timeout = TimeSpan.FromSeconds(30) })
                using (var request = new System.Net.Http.HttpRequestMessage(System.Net.Http.HttpMethod.Get, text))
                {
                    foreach (var header in Headers)
                        request.Headers.TryAddWithoutValidation(header.Key, header.Value);
                    try
                    {
                        using (var response = client.SendAsync(request, System.Net.Http.HttpCompletionOption.ResponseHeadersRead).GetAwaiter().GetResult())
                        {
                            if (!response.IsSuccessStatusCode)
                                throw new Java.IO.IOException("Prepare failed.: status=" + (int)response.StatusCode);
                        }
                    }
                    catch (System.Net.Http.HttpRequestException e)
                    {
                        throw new Java.IO.IOException("Prepare failed.: " + e.Message);
                    }
                }
            }
            else
            {
                var path = scheme == "file" ? new System.Uri(text).LocalPath : scheme == "content" ? DeviceHost.ResolveContentUri(DataSource) : text;
                if (path == null || !System.IO.File.Exists(path))
                    throw new Java.IO.IOException("Prepare failed.: no file at " + text);
            }
            IsPrepared = true;
        }

        public void Start()
        {
            if (!IsPrepared)
                throw new Java.Lang.IllegalStateException("Start called before Prepare");
            IsPlaying = true;
            IsStopped = false;
            DeviceHost.OnMediaPlayerChanged(this);
        }

        public void Stop()
        {
            IsPlaying = false;
            IsStopped = true;
            IsPrepared = false;
            DeviceHost.OnMediaPlayerChanged(this);
        }

        /// <summary>Frees the player; one that is playing falls silent.</summary>
        public void Release()
        {
            // This stub only stops playback, so the player stays usable afterwards. After a
            // release on Android, most calls on the player throw IllegalStateException.
            if (IsPlaying)
                Stop();
        }
    }
}

namespace Android.Bluetooth
{
    /// <summary>The device's Bluetooth radio; none when the phone has none.</summary>
    public sealed class BluetoothAdapter : Java.Lang.Object
    {
        static readonly BluetoothAdapter _instance = new BluetoothAdapter();

        BluetoothAdapter() { }

        public static BluetoothAdapter DefaultAdapter => DeviceHost.BluetoothPresent ? _instance : null;

        public bool IsEnabled => DeviceHost.BluetoothEnabled;

        /// <summary>Switches Bluetooth on when the device lets the app; false when it does not.</summary>
        public bool Enable()
        {
            if (!DeviceHost.BluetoothCanBeEnabled)
                return false;
            // Bluetooth turns on at once here. On Android, enabling is asynchronous, and IsEnabled
            // becomes true only once the adapter reports it is on.
            DeviceHost.BluetoothEnabled = true;
            return true;
        }
    }
}

namespace Android.Locations
{
    /// <summary>The location service: whether a provider is on comes from the phone.</summary>
    public sealed class LocationManager : Java.Lang.Object
    {
        public const string GpsProvider = "gps";
        public const string NetworkProvider = "network";

        internal static LocationManager Instance { get; } = new LocationManager();

        LocationManager() { }

        /// <summary>
        /// The network provider and any other name always read as off here, whereas Android reports
        /// each provider's actual setting.
        /// </summary>
        public bool IsProviderEnabled(string provider) => provider == GpsProvider ? DeviceHost.GpsEnabled : false;
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionBluetoothSettings = "android.settings.BLUETOOTH_SETTINGS";
        public const string ActionLocationSourceSettings = "android.settings.LOCATION_SOURCE_SETTINGS";
        public const string ActionNfcSettings = "android.settings.NFC_SETTINGS";
    }
}
