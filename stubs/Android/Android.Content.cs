// Stand-in for the Android platform: Android.Content (Context, Intent, dialogs' click arguments), Android.Content.PM,
// Android.Content.Res and Android.Util.
using System;
using System.Collections.Generic;
using Android.OS;
using Android.Runtime;

namespace Android.Content
{
    /// <summary>The app's view of the device: resources, system services, starting other activities.</summary>
    public abstract class Context : Java.Lang.Object
    {
        public const string VibratorService = "vibrator";
        public const string LocationService = "location";

        /// <summary>
        /// Every context here returns the one shared System object. On Android, that object holds
        /// only framework resources, while a context's own resources also include the app's.
        /// </summary>
        public virtual Android.Content.Res.Resources Resources => Android.Content.Res.Resources.System;

        public virtual string PackageName => DeviceHost.PackageName;

        public virtual Context ApplicationContext => Android.App.Application.Context;

        public virtual Java.Lang.Object GetSystemService(string name)
        {
            switch (name)
            {
                case VibratorService:
                    return DeviceHost.Vibrator;
                case LocationService:
                    return Android.Locations.LocationManager.Instance;
                default:
                    // Only the vibrator and location services exist here. Any other name gives
                    // null, including the names of services that Android does provide.
                    return null;
            }
        }

        /// <summary>Another app's activity is started through the phone (DeviceHost.StartActivityHandler).</summary>
        public virtual void StartActivity(Intent intent)
        {
            DeviceHost.StartActivity(intent);
        }
    }

    [Flags]
    public enum ActivityFlags
    {
        SingleTop = 0x20000000,
        NewTask = 0x10000000,
        ClearTop = 0x04000000,
        NewDocument = 0x00080000,
        GrantReadUriPermission = 0x00000001,
    }

    /// <summary>A request to an activity: action, data and type, flags and extras.</summary>
    public class Intent : Java.Lang.Object, IParcelable
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ExtraIntent = "android.intent.extra.INTENT";
        public const string ExtraTitle = "android.intent.extra.TITLE";

        readonly Dictionary<string, object> _extras = new Dictionary<string, object>();

        public Intent()
        {
        }

        public Intent(string action)
        {
            Action = action;
        }

        /// <summary>An intent for an activity class of this app.</summary>
        public Intent(Context packageContext, Type type)
        {
            // The package context is ignored here. Android takes the package name from it to build
            // the component name.
            Component = type;
        }

        public string Action { get; set; }

        public Android.Net.Uri Data { get; private set; }

        public string Type { get; private set; }

        public ActivityFlags Flags { get; private set; }

        /// <summary>The activity class this intent names, or null.</summary>
        public Type Component { get; }

        /// <summary>The names of the extras it carries.</summary>
        public ICollection<string> ExtraKeys => _extras.Keys;

        public Intent SetAction(string action)
        {
            Action = action;
            return this;
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent SetFlags(ActivityFlags flags)
        {
            Flags = flags;
            return this;
        }

        public Intent SetDataAndType(Android.Net.Uri data, string type)
        {
            Data = data;
            Type = type;
            return this;
        }

        public Intent PutExtra(string name, string value)
        {
            _extras[name] = value;
            return this;
        }

        public Intent PutExtra(string name, IParcelable value)
        {
            _extras[name] = value;
            return this;
        }

        public Intent PutExtra(string name, IParcelable[] value)
        {
            _extras[name] = value;
            return this;
        }

        public bool HasExtra(string name) => _extras.ContainsKey(name);

        public string GetStringExtra(string name) => _extras.TryGetValue(name, out var value) ? value as string : null;

        public Java.Lang.Object GetParcelableExtra(string name) => _extras.TryGetValue(name, out var value) ? value as Java.Lang.Object : null;

        public IParcelable[] GetParcelableArrayExtra(string name) => _extras.TryGetValue(name, out var value) ? value as IParcelable[] : null;

        /// <summary>A copy with the same action, data, type, flags, component and extras.</summary>
        public Intent Clone()
        {
            var copy = new Intent(null, Component) { Action = Action, Data = Data, Type = Type, Flags = Flags };
            foreach (var extra in _extras)
                copy._extras[extra.Key] = extra.Value;
            return copy;
        }

        /// <summary>An intent that lets the user pick the app for <paramref name="target"/>.</summary>
        public static Intent CreateChooser(Intent target, string title)
        {
            var chooser = new Intent(ActionChooser);
            chooser._extras[ExtraIntent] = target;
            chooser._extras[ExtraTitle] = title;
            return chooser;
        }

        public override string ToString()
        {
            return "Intent { act=" + Action + (Data != null ? " dat=" + Data : "") + (Type != null ? " typ=" + Type : "") + (Component != null ? " cmp=" + Component.FullName : "") + " }";
        }
    }

    /// <summary>Which intents a component takes (the null filters of foreground dispatch take every tag).</summary>
    public class IntentFilter : Java.Lang.Object
    {
        public IntentFilter(string action)
        {
            Action = action;
        }

        public string Action { get; }
    }

    public class ActivityNotFoundException : Java.Lang.RuntimeException
    {
        public ActivityNotFoundException(string message) : base(message) { }
    }

    public enum DialogButtonType
    {
        Positive = -1,
        Negative = -2,
        Neutral = -3,
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which)
        {
            Which = which;
        }

        public int Which { get; }
    }
}

namespace Android.Content.PM
{
    public enum LaunchMode
    {
        Multiple = 0,
        SingleTop = 1,
        SingleTask = 2,
        SingleInstance = 3,
    }

    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x0080,
        ScreenSize = 0x0400,
    }

    public enum Permission
    {
        Denied = -1,
        Granted = 0,
    }
}

namespace Android.Content.Res
{
    [Flags]
    public enum UiMode
    {
        NightUndefined = 0x00,
        NightNo = 0x10,
        NightYes = 0x20,
        NightMask = 0x30,
        TypeNormal = 0x01,
    }

    public class Configuration : Java.Lang.Object
    {
        public UiMode UiMode { get; set; } = UiMode.NightNo | UiMode.TypeNormal;
    }

    /// <summary>The resources of the device: named identifiers and the screen's metrics.</summary>
    public class Resources : Java.Lang.Object
    {
        static readonly Dictionary<string, int> _identifiers = new Dictionary<string, int>();

        public static Resources System { get; } = new Resources();

        public Android.Util.DisplayMetrics DisplayMetrics => DeviceHost.DisplayMetrics;

        public Configuration Configuration { get; } = new Configuration();

        /// <summary>The id of a named resource ("android:id/search_plate"), or 0 when there is none.</summary>
        public int GetIdentifier(string name, string defType, string defPackage)
        {
            // The type and package arguments are ignored here, and only names already registered
            // through Identifier are known. Android parses the name and falls back to the given
            // type and package.
            lock (_identifiers)
                return name != null && _identifiers.TryGetValue(name, out var id) ? id : 0;
        }

        /// <summary>The id of a framework resource by its full name, made on first use.</summary>
        internal static int Identifier(string name)
        {
            lock (_identifiers)
            {
                if (!_identifiers.TryGetValue(name, out var id))
                    _identifiers[name] = id = 0x01020000 + _identifiers.Count + 1;
                return id;
            }
        }
    }

    /// <summary>One colour for every state.</summary>
    public class ColorStateList : Java.Lang.Object
    {
        ColorStateList(Android.Graphics.Color color)
        {
            DefaultColor = color;
        }

        public Android.Graphics.Color DefaultColor { get; }

        public static ColorStateList ValueOf(Android.Graphics.Color color) => new ColorStateList(color);
    }
}

namespace Android.Util
{
    public class DisplayMetrics : Java.Lang.Object
    {
        public int WidthPixels { get; set; }
        public int HeightPixels { get; set; }
        public float Density { get; set; }
    }
}
