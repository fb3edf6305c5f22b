// Stand-in for the Android platform: Android.Runtime, and DeviceHost, the link between the stand-in Android and the
// phone program (stubs/Device) that plays the device: its storage, its hardware switches, and what the app asks of it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }

    public static class ResourceIdManager
    {
        /// <summary>Resource ids are the constants of the Resource classes here; nothing is renumbered.</summary>
        public static void UpdateIdValues()
        {
        }
    }

    /// <summary>
    /// What the device decides for the app and what the app asks of the device. The phone sets the data folder and the
    /// hardware switches before it starts the activity, and reads (or is told of) activities started for intents,
    /// dialogs shown, media played and vibrations.
    /// </summary>
    public static class DeviceHost
    {
        static string _dataDirectory;
        static readonly List<Android.Content.Intent> _startedIntents = new List<Android.Content.Intent>();
        static readonly List<Android.App.Dialog> _dialogs = new List<Android.App.Dialog>();
        static readonly List<Android.Media.MediaPlayer> _mediaPlayers = new List<Android.Media.MediaPlayer>();
        static readonly HashSet<string> _fileProviderAuthorities = new HashSet<string>();

        /// <summary>The device's storage; public folders such as Download live in its "storage" subfolder.</summary>
        public static string DataDirectory
        {
            get => _dataDirectory ?? (_dataDirectory = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "android-stand-in"));
            set => _dataDirectory = value;
        }

        /// <summary>The app's package name (the manifest's "package").</summary>
        public static string PackageName { get; set; } = "";

        /// <summary>Authorities of the FileProviders the manifest declares; empty means none was read.</summary>
        public static ICollection<string> FileProviderAuthorities => _fileProviderAuthorities;

        /// <summary>Reads the package name and the FileProvider authorities of an AndroidManifest.xml.</summary>
        public static void LoadManifest(string path)
        {
            XNamespace android = "http://schemas.android.com/apk/res/android";
            var manifest = XDocument.Load(path).Root;
            PackageName = (string)manifest.Attribute("package") ?? PackageName;
            foreach (var provider in manifest.Descendants("provider"))
            {
                var authorities = (string)provider.Attribute(android + "authorities");
                if (authorities == null)
                    continue;
                foreach (var authority in authorities.Split(';'))
                    _fileProviderAuthorities.Add(authority.Replace("${applicationId}", PackageName));
            }
        }

        public static bool NfcPresent { get; set; } = true;
        public static bool NfcEnabled { get; set; } = true;
        public static bool NdefPushEnabled { get; set; } = true;
        public static bool BluetoothPresent { get; set; } = true;
        public static bool BluetoothEnabled { get; set; } = true;
        /// <summary>Whether the user lets the app switch Bluetooth on (BluetoothAdapter.Enable).</summary>
        public static bool BluetoothCanBeEnabled { get; set; } = true;
        public static bool GpsEnabled { get; set; } = true;

        /// <summary>The screen: pixels and density.</summary>
        public static Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics { WidthPixels = 1080, HeightPixels = 1920, Density = 3f };

        /// <summary>The vibrator service of the device.</summary>
        public static Android.OS.Vibrator Vibrator { get; } = new Android.OS.Vibrator();

        /// <summary>
        /// The one hook for intents the app starts for another app (view a file or URL, open a settings screen, a chooser).
        /// It returns whether some app took the intent; when it does not (or no hook is set) StartActivity throws
        /// ActivityNotFoundException as Android does.
        /// </summary>
        public static Func<Android.Content.Intent, bool> StartActivityHandler { get; set; }

        /// <summary>Every intent the app asked to start, in order.</summary>
        public static IReadOnlyList<Android.Content.Intent> StartedIntents => _startedIntents;

        internal static void StartActivity(Android.Content.Intent intent)
        {
            _startedIntents.Add(intent);
            var handler = StartActivityHandler;
            if (handler == null || !handler(intent))
                throw new Android.Content.ActivityNotFoundException("No Activity found to handle " + intent);
        }

        /// <summary>Native dialogs now on screen, the last one on top.</summary>
        public static IReadOnlyList<Android.App.Dialog> ShownDialogs => _dialogs;

        internal static void DialogShown(Android.App.Dialog dialog) { _dialogs.Remove(dialog); _dialogs.Add(dialog); }

        internal static void DialogDismissed(Android.App.Dialog dialog) { _dialogs.Remove(dialog); }

        /// <summary>Every media player the app made, in order; each records what it was asked.</summary>
        public static IReadOnlyList<Android.Media.MediaPlayer> MediaPlayers => _mediaPlayers;

        /// <summary>Raised when a media player starts or stops playing.</summary>
        public static event EventHandler<Android.Media.MediaPlayer> MediaPlayerChanged;

        internal static void MediaPlayerCreated(Android.Media.MediaPlayer player) { _mediaPlayers.Add(player); }

        internal static void OnMediaPlayerChanged(Android.Media.MediaPlayer player) { MediaPlayerChanged?.Invoke(null, player); }

        /// <summary>The activity in the foreground (resumed), or null.</summary>
        public static Android.App.Activity ResumedActivity { get; internal set; }

        /// <summary>Raised after each lifecycle step of any activity (the step's name: "OnCreate", "OnResume", ...).</summary>
        public static event EventHandler<string> ActivityLifecycleChanged;

        internal static void OnActivityLifecycle(Android.App.Activity activity, string step)
        {
            ActivityLifecycleChanged?.Invoke(activity, step);
        }

        /// <summary>
        /// A fresh device for a new run in the same process: default switches and screen, no intents, dialogs, media
        /// players or vibrations recorded, no foreground activity, an empty main looper, no NFC dispatch or beacon
        /// service, and the data folder, package and manifest to be set again.
        /// </summary>
        public static void Reset()
        {
            _dataDirectory = null;
            PackageName = "";
            _fileProviderAuthorities.Clear();
            NfcPresent = NfcEnabled = NdefPushEnabled = true;
            BluetoothPresent = BluetoothEnabled = BluetoothCanBeEnabled = true;
            GpsEnabled = true;
            DisplayMetrics.WidthPixels = 1080;
            DisplayMetrics.HeightPixels = 1920;
            DisplayMetrics.Density = 3f;
            Android.OS.Build.VERSION.SdkInt = Android.OS.BuildVersionCodes.Tiramisu;
            Vibrator.Clear();
            StartActivityHandler = null;
            _startedIntents.Clear();
            _dialogs.Clear();
            _mediaPlayers.Clear();
            ResumedActivity = null;
            Android.OS.Looper.MainLooper.Clear();
            Android.Nfc.NfcAdapter.ClearDispatch();
            EstimoteSdk.Service.BeaconManager.DisconnectAll();
        }

        /// <summary>The file a content URI that FileProvider gave out stands for, or null.</summary>
        public static string ResolveContentUri(Android.Net.Uri uri) => AndroidX.Core.Content.FileProvider.GetPath(uri);
    }
}
