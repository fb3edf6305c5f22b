// Stand-in for the Android platform: Xamarin.Forms.Platform.Android's platform services (UI thread, timers, named
// sizes, hashes, streams, storage), device info, ticker and system resources.
using System;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.OS;
using Android.Runtime;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>What Xamarin.Forms asks of the platform: the main thread is the main looper's.</summary>
    public class AndroidPlatformServices : IPlatformServices
    {
        static readonly HttpClient _http = new HttpClient();

        public bool IsInvokeRequired => !Looper.MainLooper.IsCurrentThread;

        public string RuntimePlatform => Device.Android;

        public OSAppTheme RequestedTheme
        {
            get
            {
                var night = global::Android.Content.Res.Resources.System.Configuration.UiMode & global::Android.Content.Res.UiMode.NightMask;
                // Every night mode other than yes, including undefined, gives Light in this stub,
                // unlike Xamarin.Forms, which returns OSAppTheme.Unspecified when the mode is
                // neither yes nor no.
                return night == global::Android.Content.Res.UiMode.NightYes ? OSAppTheme.Dark : OSAppTheme.Light;
            }
        }

        public void BeginInvokeOnMainThread(Action action) => Looper.MainLooper.Post(action);

        public Ticker CreateTicker() => new AndroidTicker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
            {
                var hash = md5.ComputeHash(Encoding.UTF8.GetBytes(input));
                var text = new StringBuilder(hash.Length * 2);
                foreach (var b in hash)
                    text.Append(b.ToString("x2"));
                return text.ToString();
            }
        }

        /// <summary>Font sizes in sp, as Android's text appearances give them.</summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Default:
                    return typeof(Entry).IsAssignableFrom(targetElementType) || typeof(Editor).IsAssignableFrom(targetElementType) || typeof(SearchBar).IsAssignableFrom(targetElementType) ? 18 : 14;
                case NamedSize.Micro:
                    return 10;
                case NamedSize.Small:
                    return 14;
                case NamedSize.Medium:
                    return 18;
                case NamedSize.Large:
                    return 22;
                case NamedSize.Body:
                    return 16;
                case NamedSize.Caption:
                    return 12;
                case NamedSize.Header:
                    return 96;
                case NamedSize.Subtitle:
                    return 16;
                case NamedSize.Title:
                    return 24;
                default:
                    throw new ArgumentOutOfRangeException(nameof(size));
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            var response = await _http.GetAsync(uri, cancellationToken).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
                return null;
            return await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
        }

        public IIsolatedStorageFile GetUserStoreForApplication() => new IsolatedStorageFolder(Path.Combine(DeviceHost.DataDirectory, "isolated"));

        /// <summary>Opens the URI in another app: a view intent, which the phone is told of.</summary>
        public void OpenUriAction(Uri uri)
        {
            var intent = new global::Android.Content.Intent(global::Android.Content.Intent.ActionView);
            intent.SetDataAndType(global::Android.Net.Uri.Parse(uri.AbsoluteUri), null);
            intent.SetFlags(global::Android.Content.ActivityFlags.NewTask);
            (Forms.Context ?? global::Android.App.Application.Context).StartActivity(intent);
        }

        /// <summary>Runs the callback on the main thread every interval while it returns true.</summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            long milliseconds = (long)interval.TotalMilliseconds;
            Action tick = null;
            tick = () =>
            {
                if (callback())
                    Looper.MainLooper.PostDelayed(tick, milliseconds);
            };
            Looper.MainLooper.PostDelayed(tick, milliseconds);
        }

        public void QuitApplication()
        {
            (Forms.Context as global::Android.App.Activity)?.Finish();
        }

        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            return Platform.GetNativeSize(view, widthConstraint, heightConstraint);
        }

        sealed class IsolatedStorageFolder : IIsolatedStorageFile
        {
            readonly string _root;

            public IsolatedStorageFolder(string root)
            {
                _root = root;
                Directory.CreateDirectory(root);
            }

            string Full(string path) => Path.Combine(_root, path);

            public Task CreateDirectoryAsync(string path)
            {
                Directory.CreateDirectory(Full(path));
                return Task.FromResult(true);
            }

            public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

            public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

            public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => Task.FromResult<Stream>(new FileStream(Full(path), mode, access));

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
        }
    }

    /// <summary>Drives Forms animations from the main looper, one signal every 16 ms while any runs.</summary>
    public class AndroidTicker : Ticker
    {
        bool _enabled;

        protected override void EnableTimer()
        {
            if (_enabled)
                return;
            _enabled = true;
            Looper.MainLooper.PostDelayed(Tick, 16);
        }

        protected override void DisableTimer()
        {
            _enabled = false;
        }

        void Tick()
        {
            if (!_enabled)
                return;
            SendSignals(-1);
            if (_enabled)
                Looper.MainLooper.PostDelayed(Tick, 16);
        }
    }

    /// <summary>The screen of the device (DeviceHost.DisplayMetrics), in pixels and in units.</summary>
    public class AndroidDeviceInfo : DeviceInfo
    {
        public AndroidDeviceInfo()
        {
            // The orientation is read once, when this object is made, and never changes afterwards
            // here, unlike Xamarin.Forms, which updates it when the device's configuration
            // changes.
            CurrentOrientation = DeviceHost.DisplayMetrics.HeightPixels >= DeviceHost.DisplayMetrics.WidthPixels ? DeviceOrientation.Portrait : DeviceOrientation.Landscape;
        }

        public override Size PixelScreenSize => new Size(DeviceHost.DisplayMetrics.WidthPixels, DeviceHost.DisplayMetrics.HeightPixels);

        public override Size ScaledScreenSize => new Size(DeviceHost.DisplayMetrics.WidthPixels / ScalingFactor, DeviceHost.DisplayMetrics.HeightPixels / ScalingFactor);

        public override double ScalingFactor => DeviceHost.DisplayMetrics.Density;
    }

    /// <summary>The device's text styles (Device.Styles), as Android's text appearances size them.</summary>
    public class ResourcesProvider : ISystemResourcesProvider
    {
        ResourceDictionary _resources;

        public IResourceDictionary GetSystemResources()
        {
            if (_resources == null)
            {
                _resources = new ResourceDictionary();
                _resources[Device.Styles.TitleStyleKey] = LabelStyle(24);
                _resources[Device.Styles.SubtitleStyleKey] = LabelStyle(16);
                _resources[Device.Styles.BodyStyleKey] = LabelStyle(14);
                _resources[Device.Styles.CaptionStyleKey] = LabelStyle(12);
                _resources[Device.Styles.ListItemTextStyleKey] = LabelStyle(16);
                _resources[Device.Styles.ListItemDetailTextStyleKey] = LabelStyle(14);
            }
            return _resources;
        }

        static Style LabelStyle(double fontSize)
        {
            var style = new Style(typeof(Label));
            style.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = fontSize });
            return style;
        }
    }
}
