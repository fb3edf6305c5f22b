// Stand-in for the phone: does what Android does for this app and no more. It boots the stand-in Android (stubs/Android)
// with a data folder, starts ralriNia.Droid.MainActivity and runs its lifecycle, pumps the UI loop (the main looper),
// shows the screen as text when the loop is idle, and delivers each command as the phone's user or hardware gives it.
// The dialogs the Android platform shows for Forms alerts (DisplayAlert, DisplayActionSheet, DisplayPromptAsync) are
// kept here, where the screen is.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Android.OS;
using Android.Runtime;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using AActivity = Android.App.Activity;
using AIntent = Android.Content.Intent;
using AView = Android.Views.View;

namespace Device
{
    public sealed class Phone
    {
        /// <summary>The MIME type of the app's NFC tags (MainActivity's intent filter).</summary>
        public const string NfcMimeType = "application/nl.evrovo.ralrinia";

        /// <summary>The activity Android starts for the app (the manifest's launcher).</summary>
        public const string LauncherActivity = "ralriNia.Droid.MainActivity, ralriNia.Droid";

        /// <summary>The user's home, read before a phone points HOME at its data folder.</summary>
        static readonly string UserHome = System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile);

        public static string DefaultDataFolder => Path.Combine(UserHome, ".ralriNia-phone");

        readonly List<Alert> _alerts = new List<Alert>();
        readonly List<string> _opened = new List<string>();
        readonly List<string> _messages = new List<string>();
        static int _tagNumber;
        DateTime _lastWork;
        System.Threading.SynchronizationContext _previousContext;
        string _previousHome, _previousDocuments;
        bool _paused;

        /// <summary>Where the phone writes the screen and what it reports (the console for the program); null: nowhere.</summary>
        public Action<string> Output { get; set; }

        /// <summary>How long the UI loop must have nothing to run to count as idle.</summary>
        public TimeSpan Quiet { get; set; } = TimeSpan.FromMilliseconds(400);

        /// <summary>The longest wait for the UI loop to go idle after a command.</summary>
        public TimeSpan MaxWait { get; set; } = TimeSpan.FromSeconds(20);

        public string DataFolder { get; private set; }

        /// <summary>The activity class Android starts (assembly-qualified name).</summary>
        public string ActivityType { get; set; } = LauncherActivity;

        /// <summary>The activity the phone started (MainActivity).</summary>
        public Xamarin.Forms.Platform.Android.FormsAppCompatActivity Activity { get; private set; }

        /// <summary>The URLs and files the app opened in other apps, in order.</summary>
        public IReadOnlyList<string> Opened => _opened;

        /// <summary>What the phone reported besides the screen (opened URLs and files, errors, refusals), in order.</summary>
        public IReadOnlyList<string> Messages => _messages;

        /// <summary>The NFC tag last held to the phone (what the app wrote on it stays on it).</summary>
        public Android.Nfc.Tag LastTag { get; private set; }

        /// <summary>The screen as last printed.</summary>
        public string LastShown { get; private set; }

        /// <summary>
        /// Boots the phone on the calling thread (it becomes the main thread) with the data folder, starts MainActivity
        /// (OnCreate, OnStart, OnResume), and returns the screen once the UI loop is idle. With an intent, Android starts
        /// the activity for it (as for a tag the app's intent filter takes: <see cref="NfcTagIntent"/>).
        /// </summary>
        public string Start(string dataFolder = null, AIntent launchIntent = null)
        {
            DataFolder = Path.GetFullPath(dataFolder ?? DefaultDataFolder);
            Directory.CreateDirectory(Path.Combine(DataFolder, "storage", Android.OS.Environment.DirectoryDownloads));

            DeviceHost.Reset();
            Plugin.Geolocator.CrossGeolocator.Reset();
            _previousContext = System.Threading.SynchronizationContext.Current;
            Looper.PrepareMainLooper();
            DeviceHost.DataDirectory = DataFolder;
            // The app's files (database, documents) go to Environment.SpecialFolder.Personal, on Android the app's "files"
            // folder; on this machine it is the home's documents folder (XDG_DOCUMENTS_DIR), so both point into the data folder.
            _previousHome = System.Environment.GetEnvironmentVariable("HOME");
            _previousDocuments = System.Environment.GetEnvironmentVariable("XDG_DOCUMENTS_DIR");
            System.Environment.SetEnvironmentVariable("HOME", DataFolder);
            System.Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", Directory.CreateDirectory(Path.Combine(DataFolder, "files")).FullName);
            var manifest = Path.Combine(AppContext.BaseDirectory, "Properties", "AndroidManifest.xml");
            if (File.Exists(manifest))
                DeviceHost.LoadManifest(manifest);
            DeviceHost.StartActivityHandler = OnStartActivity;

            Xamarin.Essentials.Platform.DataFolder = DataFolder;
            Xamarin.Essentials.MainThread.SetUILoop(action => Looper.MainLooper.Post(action));
            Xamarin.Essentials.Connectivity.SetNetworkAccess(Xamarin.Essentials.NetworkAccess.Internet);
            Xamarin.Essentials.Launcher.Opening += OnLauncherOpening;
            DeviceHost.MediaPlayerChanged += OnMediaPlayerChanged;
            DeviceHost.Vibrator.Vibrated += OnVibrated;

            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, args) => _alerts.Add(Alert.From(args)));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (page, args) => _alerts.Add(Alert.From(args)));
            MessagingCenter.Subscribe<Page, PromptArguments>(this, Page.PromptSignalName, (page, args) => _alerts.Add(Alert.From(args)));

            Screen.RaiseGestureTap = element => element is VisualElement visual && MR.Gestures.Gestures.Tap(visual);
            Screen.NativeText = NativeText;

            _alerts.Clear();
            _opened.Clear();
            _messages.Clear();
            _paused = false;

            Activity = (Xamarin.Forms.Platform.Android.FormsAppCompatActivity)Activator.CreateInstance(Type.GetType(ActivityType, true));
            if (launchIntent != null)
                Activity.Intent = launchIntent;
            Step(() =>
            {
                Activity.PerformCreate(null);
                Activity.PerformStart();
                Activity.PerformResume();
            });
            RunUntilIdle();
            return Show();
        }

        /// <summary>Closes the app as Android does when its task is removed (OnPause, OnStop, OnDestroy).</summary>
        public void Stop()
        {
            if (Activity == null)
                return;
            Step(() =>
            {
                if (!_paused)
                {
                    Activity.PerformPause();
                    Activity.PerformStop();
                }
                Activity.PerformDestroy();
            });
            RunPending();
            Xamarin.Essentials.Launcher.Opening -= OnLauncherOpening;
            DeviceHost.MediaPlayerChanged -= OnMediaPlayerChanged;
            DeviceHost.Vibrator.Vibrated -= OnVibrated;
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
            MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName);
            MessagingCenter.Unsubscribe<Page, PromptArguments>(this, Page.PromptSignalName);
            Activity = null;
            // The calling thread gets back the context it had (a test's runner), the process its home.
            System.Threading.SynchronizationContext.SetSynchronizationContext(_previousContext);
            System.Environment.SetEnvironmentVariable("HOME", _previousHome);
            System.Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", _previousDocuments);
        }

        /// <summary>Gives one command; returns (and prints) the screen once the UI loop is idle. "quit" stops the phone.</summary>
        public string Do(string command)
        {
            command = (command ?? "").Trim();
            if (command.Length == 0 || command.StartsWith("#"))
                return LastShown;
            var space = command.IndexOf(' ');
            var verb = (space < 0 ? command : command.Substring(0, space)).ToLowerInvariant();
            var rest = space < 0 ? "" : command.Substring(space + 1).Trim();

            // What became due since the screen was shown runs first, as on the phone's UI thread.
            if (Activity != null)
                RunPending();
            string refusal;
            try
            {
                refusal = Run(verb, rest);
            }
            catch (Exception e)
            {
                refusal = "the app threw: " + e;
            }
            if (refusal != null)
            {
                Report(refusal);
                return LastShown;
            }
            if (Activity == null)
                return LastShown;
            RunUntilIdle();
            return Show();
        }

        /// <summary>Runs the command; returns why nothing was done, or null.</summary>
        string Run(string verb, string rest)
        {
            if (Activity == null && verb != "quit")
                return "the phone is off";
            switch (verb)
            {
                case "tap":
                    return Tap(Unquote(rest));
                case "type":
                    {
                        var (what, value) = SplitFirst(rest);
                        return what.Length == 0 ? "usage: type <text> <value>" : TypeInto(what, value);
                    }
                case "back":
                    return Back();
                case "nfc":
                    {
                        // No payload: a blank tag (not NDEF formatted yet) that the app may write.
                        var tag = Unquote(rest).Length == 0 ? new Android.Nfc.Tag(null, null, formatted: false) : NfcTag(Unquote(rest));
                        LastTag = tag;
                        bool taken = false;
                        Step(() => taken = Android.Nfc.NfcAdapter.DispatchTag(tag));
                        if (!taken && _paused && TakesNfcTags(Activity))
                        {
                            // The app in the background: Android brings its (single task) activity to the front with the tag.
                            Step(() =>
                            {
                                Activity.PerformNewIntent(NfcTagIntent(tag));
                                Activity.PerformRestart();
                                Activity.PerformStart();
                                Activity.PerformResume();
                            });
                            _paused = false;
                            taken = true;
                        }
                        return taken ? null : "no app took the NFC tag";
                    }
                case "qr":
                    {
                        bool seen = false;
                        Step(() => seen = ZXing.Net.Mobile.Forms.ZXingScannerView.CodeSeen(Unquote(rest)));
                        return seen ? null : "no camera scanner is open";
                    }
                case "gps":
                    {
                        var parts = rest.Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
                        if (parts.Length != 2 || !double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var lat) || !double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var lon))
                            return "usage: gps <lat> <lon>";
                        Step(() => Plugin.Geolocator.CrossGeolocator.PositionFixed(lat, lon));
                        return null;
                    }
                case "beacon":
                    {
                        var parts = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                        int power = -60;
                        if (parts.Length < 1 || parts.Length > 2 || !int.TryParse(parts[0], out var major) || (parts.Length == 2 && !int.TryParse(parts[1], out power)))
                            return "usage: beacon <major> [<power>]";
                        var region = EstimoteSdk.Service.BeaconManager.RangingRegions.FirstOrDefault();
                        if (region == null)
                            return "no app is ranging beacons";
                        Step(() => EstimoteSdk.Service.BeaconManager.BeaconsInRange(new[] { new EstimoteSdk.Recognition.Packets.Beacon(region.ProximityUUID, major, 1, power, power) }));
                        return null;
                    }
                case "photo":
                    {
                        var file = Unquote(rest);
                        if (file.Length > 0 && !File.Exists(file))
                            return "no such file: " + file;
                        bool waited = false;
                        Step(() => waited = Plugin.Media.CrossMedia.ReturnPhoto(file.Length == 0 ? null : Path.GetFullPath(file)));
                        if (!waited)
                            Report("no camera or gallery is open: the next one returns " + (file.Length == 0 ? "nothing" : file), false);
                        return null;
                    }
                case "draw":
                    return Draw(rest);
                case "menu":
                    {
                        // The swipe from the screen's left edge: Android's drawer, the master-detail page's menu.
                        var page = Application.Current?.MainPage;
                        while (page is NavigationPage navigation)
                            page = navigation.CurrentPage;
                        if (!(page is MasterDetailPage masterDetail) || !masterDetail.IsGestureEnabled)
                            return "no menu to open";
                        Step(() => masterDetail.IsPresented = true);
                        return null;
                    }
                case "offline":
                    Step(() => Xamarin.Essentials.Connectivity.SetNetworkAccess(Xamarin.Essentials.NetworkAccess.None));
                    return null;
                case "online":
                    Step(() => Xamarin.Essentials.Connectivity.SetNetworkAccess(Xamarin.Essentials.NetworkAccess.Internet));
                    return null;
                case "pause":
                    if (_paused)
                        return "the app is paused already";
                    Step(() =>
                    {
                        Activity.PerformPause();
                        Activity.PerformStop();
                    });
                    _paused = true;
                    return null;
                case "resume":
                    if (!_paused)
                        return "the app is not paused";
                    Step(() =>
                    {
                        Activity.PerformRestart();
                        Activity.PerformStart();
                        Activity.PerformResume();
                    });
                    _paused = false;
                    return null;
                case "wait":
                    {
                        // wait [<seconds>]: the UI loop runs that long; wait <text>: until the screen shows the text.
                        double seconds = 1;
                        if (rest.Length == 0 || double.TryParse(rest, NumberStyles.Float, CultureInfo.InvariantCulture, out seconds))
                        {
                            Pump(TimeSpan.FromSeconds(seconds));
                            return null;
                        }
                        return WaitFor(Unquote(rest), MaxWait) ? null : "not on the screen after " + MaxWait.TotalSeconds + " s: " + Unquote(rest);
                    }
                case "screen":
                    return null;
                case "quit":
                    Stop();
                    return null;
                default:
                    return "unknown command: " + verb + " (tap, type, back, menu, draw, nfc, qr, gps, beacon, photo, offline, online, pause, resume, wait, screen, quit)";
            }
        }

        /// <summary>
        /// A finger's stroke through points (dp from the screen's top left): down on the first, moves, up on the last,
        /// given to the topmost view there that takes touches.
        /// </summary>
        string Draw(string points)
        {
            var n = points.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(p => double.TryParse(p, NumberStyles.Float, CultureInfo.InvariantCulture, out var v) ? v : double.NaN).ToArray();
            if (n.Length < 4 || n.Length % 2 != 0 || n.Any(double.IsNaN))
                return "usage: draw <x> <y> <x> <y> [...] (dp from the screen's top left)";
            if (_paused)
                return "the app is not on the screen";
            string refusal = "nothing there takes a stroke";
            Step(() =>
            {
                foreach (var element in Screen.At(new Point(n[0], n[1])))
                {
                    var view = Xamarin.Forms.Platform.Android.Platform.GetRenderer(element)?.View;
                    if (view == null)
                        continue;
                    var origin = Screen.Bounds(element).Location;
                    float density = view.Resources.DisplayMetrics.Density;
                    Android.Views.MotionEvent Touch(Android.Views.MotionEventActions action, int i) =>
                        Android.Views.MotionEvent.Obtain(0, 0, action, (float)((n[i] - origin.X) * density), (float)((n[i + 1] - origin.Y) * density), 0);
                    if (!view.DispatchTouchEvent(Touch(Android.Views.MotionEventActions.Down, 0)))
                        continue;
                    for (int i = 2; i < n.Length; i += 2)
                        view.DispatchTouchEvent(Touch(i == n.Length - 2 ? Android.Views.MotionEventActions.Up : Android.Views.MotionEventActions.Move, i));
                    refusal = null;
                    return;
                }
            });
            return refusal;
        }

        string Tap(string what)
        {
            if (what.Length == 0)
                return "usage: tap <text>";
            if (_paused)
                return "the app is not on the screen";
            var alert = _alerts.LastOrDefault();
            if (alert != null)
            {
                var choice = alert.Buttons.FirstOrDefault(b => string.Equals(b, what, StringComparison.OrdinalIgnoreCase)) ?? alert.Buttons.FirstOrDefault(b => Contains(b, what));
                if (choice == null)
                    return "not on the screen: " + what;
                _alerts.Remove(alert);
                Step(() => alert.Choose(choice));
                return null;
            }
            var dialog = DeviceHost.ShownDialogs.LastOrDefault();
            if (dialog != null)
            {
                var buttons = DialogViews(dialog).OfType<Android.Widget.Button>().ToList();
                var button = buttons.FirstOrDefault(b => string.Equals(b.Text, what, StringComparison.OrdinalIgnoreCase)) ?? buttons.FirstOrDefault(b => Contains(b.Text, what));
                if (button == null)
                    return "not on the screen: " + what;
                if (!button.Enabled)
                    return "not enabled: " + button.Text;
                Step(() => button.PerformClick());
                return null;
            }
            var element = Screen.Find(what);
            if (element == null || WebViewOf(element) != null)
                return TapInWebView(what);
            bool tapped = false;
            Step(() => tapped = Screen.Tap(element));
            return tapped ? null : "nothing happens on a tap on: " + what;
        }

        /// <summary>
        /// A tap on an element of a web view's page whose text contains the given text (or whose id or class does: what
        /// AutomationId is to the app's elements) and that has an onclick script. The stand-in WebView runs no script, so
        /// the phone runs the calls the app's pages make of the app's bridge (HybridWebViewBridge.js:
        /// HybridWebViewBridge.invokeAction(action, data) calls jsBridge.invokeAction; the renderer's invokeCSharpAction
        /// does the same; DocumentBridge.js: DocumentBridge.playMedia(this, data) invokes 'playmediaitem',
        /// openPhoneNumberCallback(number) 'followphonenumber'), and says so for any other.
        /// </summary>
        string TapInWebView(string what)
        {
            var page = Screen.TopPage();
            var webViews = page == null ? new List<Android.Webkit.WebView>() : Screen.Visible(page)
                .Select(x => WebViewOf(x.element))
                .Where(w => w != null && w.Data != null).ToList();
            foreach (var web in webViews)
            {
                foreach (Match tag in Regex.Matches(web.Data, "<(\\w+)\\b[^>]*\\bonclick\\s*=\\s*(\"[^\"]*\"|'[^']*')[^>]*>(.*?)</\\1>", RegexOptions.Singleline | RegexOptions.IgnoreCase))
                {
                    if (!Contains(Screen.StripTags(tag.Groups[3].Value), what)
                        && !Regex.Matches(tag.Value.Substring(0, tag.Value.IndexOf('>')), "\\s(?:id|class)\\s*=\\s*\"([^\"]*)\"").Cast<Match>().Any(a => Contains(a.Groups[1].Value, what)))
                        continue;
                    var script = System.Net.WebUtility.HtmlDecode(tag.Groups[2].Value.Substring(1, tag.Groups[2].Value.Length - 2));
                    var call = Regex.Match(script, "^\\s*(?:HybridWebViewBridge\\.invokeAction|jsBridge\\.invokeAction|invokeCSharpAction)\\s*\\(\\s*('(?:[^'\\\\]|\\\\.)*'|\"(?:[^\"\\\\]|\\\\.)*\")\\s*,\\s*('(?:[^'\\\\]|\\\\.)*'|\"(?:[^\"\\\\]|\\\\.)*\")\\s*\\)");
                    var document = Regex.Match(script, "^\\s*(DocumentBridge\\.playMedia\\s*\\(\\s*this\\s*,|openPhoneNumberCallback\\s*\\()\\s*('(?:[^'\\\\]|\\\\.)*')\\s*\\)");
                    if (!call.Success && !document.Success)
                        return "the page's script is not run here: " + script;
                    string Literal(string js) => Regex.Unescape(js.Substring(1, js.Length - 2));
                    var (action, data) = call.Success ? (Literal(call.Groups[1].Value), Literal(call.Groups[2].Value))
                        : (document.Groups[1].Value.StartsWith("DocumentBridge") ? "playmediaitem" : "followphonenumber", Literal(document.Groups[2].Value));
                    Step(() => web.CallJavascriptInterface("jsBridge", "invokeAction", action, data));
                    return null;
                }
            }
            return "not on the screen: " + what;
        }

        string TypeInto(string what, string value)
        {
            if (_paused)
                return "the app is not on the screen";
            var alert = _alerts.LastOrDefault();
            if (alert != null)
            {
                if (!alert.HasText || !(Contains(alert.Placeholder, what) || Contains(alert.Text, what)))
                    return "no entry on the screen: " + what;
                alert.Text = value;
                return null;
            }
            var dialog = DeviceHost.ShownDialogs.LastOrDefault();
            if (dialog != null)
            {
                var edit = DialogViews(dialog).OfType<Android.Widget.EditText>().FirstOrDefault(e => Contains(e.Hint, what) || Contains(e.Text, what));
                if (edit == null)
                    return "no entry on the screen: " + what;
                Step(() => edit.Text = value);
                return null;
            }
            var element = Screen.Find(what, e => e is Entry || e is Editor || e is SearchBar || e is Picker || e is DatePicker || e is TimePicker);
            if (element == null)
                return "no entry on the screen: " + what;
            if (element is VisualElement visual && !visual.IsEnabled)
                return "not enabled: " + what;
            bool typed = false;
            Step(() => typed = Screen.Type(element, value));
            return typed ? null : "not a choice of " + what + ": " + value;
        }

        string Back()
        {
            if (_paused)
                return "the app is not on the screen";
            var alert = _alerts.LastOrDefault();
            if (alert != null)
            {
                _alerts.Remove(alert);
                Step(alert.Cancel);
                return null;
            }
            var dialog = DeviceHost.ShownDialogs.LastOrDefault();
            if (dialog != null)
            {
                if (dialog.Cancelable)
                    Step(dialog.Dismiss);
                return null;
            }
            Step(Activity.OnBackPressed);
            if (Activity.IsFinishing)
            {
                Report("the app closed", false);
                Stop();
            }
            return null;
        }

        /// <summary>A tag with one NDEF MIME record of the app's type holding the text.</summary>
        public static Android.Nfc.Tag NfcTag(string payload)
        {
            var id = BitConverter.GetBytes(++_tagNumber).Concat(new byte[] { 0x04, 0xA2, 0x5E }).ToArray();
            return new Android.Nfc.Tag(id, new Android.Nfc.NdefMessage(new[] { Android.Nfc.NdefRecord.CreateMime(NfcMimeType, Encoding.UTF8.GetBytes(payload)) }));
        }

        /// <summary>The intent Android starts (or brings to the front) the app's activity with for an NDEF tag.</summary>
        public static AIntent NfcTagIntent(Android.Nfc.Tag tag)
        {
            var intent = new AIntent(Android.Nfc.NfcAdapter.ActionNdefDiscovered);
            intent.PutExtra(Android.Nfc.NfcAdapter.ExtraTag, tag);
            intent.PutExtra(Android.Nfc.NfcAdapter.ExtraNdefMessages, new IParcelable[] { tag.NdefMessage });
            return intent;
        }

        public static AIntent NfcTagIntent(string payload) => NfcTagIntent(NfcTag(payload));

        /// <summary>Whether the activity's intent filters take NDEF tags of the app's MIME type (the manifest's filter).</summary>
        static bool TakesNfcTags(AActivity activity) => activity.GetType().GetCustomAttributes(typeof(Android.App.IntentFilterAttribute), true)
            .Cast<Android.App.IntentFilterAttribute>()
            .Any(f => f.Actions.Contains(Android.Nfc.NfcAdapter.ActionNdefDiscovered) && string.Equals(f.DataMimeType, NfcMimeType, StringComparison.OrdinalIgnoreCase));

        static (string first, string rest) SplitFirst(string text)
        {
            text = text.Trim();
            if (text.StartsWith("\""))
            {
                var end = text.IndexOf('"', 1);
                if (end > 0)
                    return (text.Substring(1, end - 1), Unquote(text.Substring(end + 1)));
            }
            var space = text.IndexOf(' ');
            return space < 0 ? (text, "") : (text.Substring(0, space), Unquote(text.Substring(space + 1)));
        }

        static string Unquote(string text)
        {
            text = text.Trim();
            return text.Length >= 2 && text[0] == '"' && text[text.Length - 1] == '"' ? text.Substring(1, text.Length - 2) : text;
        }

        static bool Contains(string text, string what) => text != null && text.IndexOf(what, StringComparison.OrdinalIgnoreCase) >= 0;

        /// <summary>An app asked the phone to start another app's activity: it is reported, and the phone has an app for it.</summary>
        bool OnStartActivity(AIntent intent)
        {
            var target = intent.Action == AIntent.ActionChooser ? (intent.GetParcelableExtra(AIntent.ExtraIntent) as AIntent ?? intent) : intent;
            var file = target.Data == null ? null : DeviceHost.ResolveContentUri(target.Data);
            var what = file ?? target.Data?.ToString();
            if (what != null)
            {
                _opened.Add(what);
                Report("opened " + (file != null ? "file " : "") + what + (target.Type != null ? " (" + target.Type + ")" : ""), false);
            }
            else
                Report("started " + target.Action, false);
            return true;
        }

        void OnLauncherOpening(object sender, Uri uri)
        {
            _opened.Add(uri.ToString());
            Report("opened " + uri, false);
        }

        void OnMediaPlayerChanged(object sender, Android.Media.MediaPlayer player)
        {
            Report((player.IsPlaying ? "playing " : "stopped ") + player.DataSource
                + (player.IsPlaying && player.Headers.Count > 0 ? " with " + string.Join(", ", player.Headers.Select(h => h.Key + ": " + h.Value)) : ""), false);
        }

        void OnVibrated(object sender, long milliseconds)
        {
            Report("vibrated " + milliseconds + " ms", false);
        }

        /// <summary>
        /// What a view the app's renderers made shows as text. A web view: its page's text, from where the page's script
        /// scrolled it to (location.href = '#id') on, and what its find-in-page highlights.
        /// </summary>
        static string NativeText(Element element)
        {
            var web = WebViewOf(element);
            if (web == null || web.Data == null)
                return web?.Url;
            var text = web.GetPageText();
            var jump = Regex.Match(web.Data, @"location\.href\s*=\s*'#([^']+)'");
            var at = jump.Success ? Regex.Match(web.Data, "<[^>]*\\sid=\"" + Regex.Escape(jump.Groups[1].Value) + "\"") : Match.Empty;
            if (at.Success)
                text = "(scrolled to #" + jump.Groups[1].Value + ") " + Screen.StripTags(web.Data.Substring(at.Index));
            if (web.SearchText != null)
                text += " (find \"" + web.SearchText + "\": " + (web.MatchCount == 0 ? "no matches" : "match " + (web.ActiveMatch + 1) + " of " + web.MatchCount) + ")";
            return text;
        }

        /// <summary>The web view the element's renderer shows (its native view or the control in it), or null.</summary>
        static Android.Webkit.WebView WebViewOf(Element element)
        {
            var view = element is VisualElement visual ? Xamarin.Forms.Platform.Android.Platform.GetRenderer(visual)?.View : null;
            if (view is Android.Webkit.WebView web)
                return web;
            var group = view as Android.Views.ViewGroup;
            return group == null ? null : Enumerable.Range(0, group.ChildCount).Select(group.GetChildAt).OfType<Android.Webkit.WebView>().FirstOrDefault();
        }

        static IEnumerable<AView> DialogViews(Android.App.Dialog dialog)
        {
            if (dialog is Android.App.AlertDialog alert)
            {
                if (alert.View != null)
                    foreach (var view in Descendants(alert.View))
                        yield return view;
                foreach (var button in alert.Buttons)
                    yield return button;
            }
        }

        static IEnumerable<AView> Descendants(AView view)
        {
            yield return view;
            if (view is Android.Views.ViewGroup group)
                for (int i = 0; i < group.ChildCount; i++)
                    foreach (var child in Descendants(group.GetChildAt(i)))
                        yield return child;
        }

        /// <summary>The screen as text: the page on top, then the dialogs and alerts over it.</summary>
        public string ScreenText
        {
            get
            {
                if (Activity == null)
                    return "(the phone is off)";
                if (_paused)
                    return "(the app is in the background)";
                var text = new StringBuilder(Screen.Print());
                foreach (var dialog in DeviceHost.ShownDialogs)
                {
                    var alert = dialog as Android.App.AlertDialog;
                    text.AppendLine().Append("-- dialog: ").Append(string.Join(" / ", new[] { dialog.Title, alert?.Message }.Where(s => !string.IsNullOrEmpty(s))));
                    foreach (var view in DialogViews(dialog))
                    {
                        if (view is Android.Widget.Button button)
                            text.AppendLine().Append("  [").Append(button.Text).Append(']').Append(button.Enabled ? "" : " (not enabled)");
                        else if (view is Android.Widget.EditText edit)
                            text.AppendLine().Append("  <").Append(edit.Hint).Append("> ").Append(edit.Text);
                        else if (view is Android.Widget.TextView label && !string.IsNullOrWhiteSpace(label.Text))
                            text.AppendLine().Append("  ").Append(label.Text);
                    }
                }
                foreach (var alert in _alerts)
                {
                    text.AppendLine().Append("-- alert: ").Append(string.Join(" / ", new[] { alert.Title, alert.Message }.Where(s => !string.IsNullOrEmpty(s))));
                    if (alert.HasText)
                        text.AppendLine().Append("  <").Append(alert.Placeholder).Append("> ").Append(alert.Text);
                    foreach (var button in alert.Buttons)
                        text.AppendLine().Append("  [").Append(button).Append(']');
                }
                return text.ToString();
            }
        }

        /// <summary>Prints the screen and returns it.</summary>
        public string Show()
        {
            LastShown = ScreenText;
            Output?.Invoke(LastShown);
            return LastShown;
        }

        /// <summary>Pumps the UI loop until the screen shows the text or the timeout passes; true when it shows it.</summary>
        public bool WaitFor(string text, TimeSpan timeout)
        {
            var end = DateTime.UtcNow + timeout;
            while (true)
            {
                RunPending();
                if (Contains(ScreenText, text))
                {
                    if (LastShown != ScreenText)
                        Show();
                    return true;
                }
                var left = end - DateTime.UtcNow;
                if (left <= TimeSpan.Zero)
                    return false;
                Looper.MainLooper.WaitForWork(left < TimeSpan.FromMilliseconds(50) ? left : TimeSpan.FromMilliseconds(50));
            }
        }

        /// <summary>Pumps the UI loop for a while; prints the screen whenever it changed and the loop went idle.</summary>
        public void Pump(TimeSpan time)
        {
            var end = DateTime.UtcNow + time;
            while (Activity != null)
            {
                if (RunPending() == 0 && DateTime.UtcNow - _lastWork >= Quiet && ScreenText != LastShown)
                    Show();
                var left = end - DateTime.UtcNow;
                if (left <= TimeSpan.Zero)
                    return;
                Looper.MainLooper.WaitForWork(left < TimeSpan.FromMilliseconds(50) ? left : TimeSpan.FromMilliseconds(50));
            }
        }

        /// <summary>Pumps the UI loop until nothing has run for <see cref="Quiet"/> (or <see cref="MaxWait"/> passed).</summary>
        public bool RunUntilIdle()
        {
            var end = DateTime.UtcNow + MaxWait;
            while (true)
            {
                RunPending();
                var left = end - DateTime.UtcNow;
                if (left <= TimeSpan.Zero)
                    return false;
                if (!Looper.MainLooper.WaitForWork(Quiet < left ? Quiet : left))
                    return DateTime.UtcNow < end;
            }
        }

        /// <summary>Runs what is due on the UI loop; what the app throws there is reported and the loop goes on.</summary>
        int RunPending()
        {
            int count = 0;
            while (true)
            {
                try
                {
                    count += Looper.MainLooper.RunPending();
                    if (count > 0)
                        _lastWork = DateTime.UtcNow;
                    return count;
                }
                catch (Exception e)
                {
                    count++;
                    Report("the app threw: " + e);
                }
            }
        }

        /// <summary>Delivers an event on the main thread; what the app throws is reported.</summary>
        void Step(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Report("the app threw: " + e);
            }
        }

        /// <summary>Reports what went wrong or was refused ("!!"), or what the phone did for the app ("->").</summary>
        void Report(string message, bool problem = true)
        {
            _messages.Add(message);
            Output?.Invoke((problem ? "!! " : "-> ") + message);
        }

        /// <summary>A Forms alert, action sheet or prompt as the platform shows it: a dialog with buttons.</summary>
        sealed class Alert
        {
            public string Title;
            public string Message;
            public List<string> Buttons = new List<string>();
            public bool HasText;
            public string Placeholder;
            public string Text;
            public Action<string> Choose;
            public Action Cancel;

            public static Alert From(AlertArguments args)
            {
                var alert = new Alert { Title = args.Title, Message = args.Message };
                if (args.Accept != null)
                    alert.Buttons.Add(args.Accept);
                if (args.Cancel != null)
                    alert.Buttons.Add(args.Cancel);
                alert.Choose = button => args.SetResult(button == args.Accept);
                alert.Cancel = () => args.SetResult(false);
                return alert;
            }

            public static Alert From(ActionSheetArguments args)
            {
                var alert = new Alert { Title = args.Title };
                alert.Buttons.AddRange(args.Buttons ?? Enumerable.Empty<string>());
                if (args.Destruction != null)
                    alert.Buttons.Add(args.Destruction);
                if (args.Cancel != null)
                    alert.Buttons.Add(args.Cancel);
                alert.Choose = button => args.SetResult(button);
                alert.Cancel = () => args.SetResult(args.Cancel);
                return alert;
            }

            public static Alert From(PromptArguments args)
            {
                var alert = new Alert { Title = args.Title, Message = args.Message, HasText = true, Placeholder = args.Placeholder, Text = args.InitialValue };
                if (args.Accept != null)
                    alert.Buttons.Add(args.Accept);
                if (args.Cancel != null)
                    alert.Buttons.Add(args.Cancel);
                alert.Choose = button => args.SetResult(button == args.Accept ? alert.Text : null);
                alert.Cancel = () => args.SetResult(null);
                return alert;
            }
        }
    }
}
