// Stand-in for the Android platform: Android.App (Activity and its lifecycle, Application, Dialog, AlertDialog,
// PendingIntent, the manifest attributes).
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Android.App
{
    /// <summary>
    /// A screen of the app. Android drives its lifecycle; here the phone does, through the Perform* methods, which call
    /// the On* methods the activity overrides, as ActivityThread does.
    /// </summary>
    public class Activity : Context
    {
        Intent _intent;

        public Activity()
        {
        }

        /// <summary>The intent that started the activity, or the latest one it was given (set by the activity).</summary>
        public Intent Intent
        {
            get => _intent ?? (_intent = new Intent(Intent.ActionMain));
            set => _intent = value;
        }

        public Window Window { get; } = new Window();

        public int ThemeResId { get; private set; }

        public bool IsFinishing { get; private set; }

        /// <summary>The lifecycle step the activity last went through ("OnCreate", "OnResume", ...).</summary>
        public string LifecycleState { get; private set; }

        public Configuration OverrideConfiguration { get; private set; }

        /// <summary>
        /// Only the id is recorded here, whereas Android also applies the theme to the views the
        /// activity inflates afterwards.
        /// </summary>
        public virtual void SetTheme(int resid)
        {
            ThemeResId = resid;
        }

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnRestart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnNewIntent(Intent intent) { }

        /// <summary>The back button: by default the activity finishes.</summary>
        public virtual void OnBackPressed()
        {
            Finish();
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
        }

        public virtual void ApplyOverrideConfiguration(Configuration overrideConfiguration)
        {
            // This stub accepts the configuration at any time and replaces it on a second call.
            // Android throws IllegalStateException when an override configuration has already been
            // set or the resources have already been used.
            OverrideConfiguration = overrideConfiguration;
        }

        public virtual void StartActivityForResult(Intent intent, int requestCode)
        {
            // The request code is dropped here, and no result ever comes back to the activity,
            // unlike Android, which delivers the result with that code to OnActivityResult.
            StartActivity(intent);
        }

        /// <summary>Closes the activity; the phone sees it through IsFinishing and the lifecycle event.</summary>
        public virtual void Finish()
        {
            // No lifecycle callbacks run here. On Android the activity is then paused, stopped and
            // destroyed by the system.
            IsFinishing = true;
            DeviceHost.OnActivityLifecycle(this, "Finish");
        }

        void Step(string name, Action action)
        {
            action();
            LifecycleState = name;
            DeviceHost.OnActivityLifecycle(this, name);
        }

        public void PerformCreate(Bundle savedInstanceState)
        {
            if (Android.App.Application.Current == null)
                Android.App.Application.Current = new Android.App.Application();
            Step("OnCreate", () => OnCreate(savedInstanceState));
        }

        public void PerformStart() => Step("OnStart", OnStart);

        public void PerformRestart() => Step("OnRestart", OnRestart);

        public void PerformResume()
        {
            DeviceHost.ResumedActivity = this;
            Step("OnResume", OnResume);
        }

        public void PerformPause()
        {
            if (DeviceHost.ResumedActivity == this)
                DeviceHost.ResumedActivity = null;
            Step("OnPause", OnPause);
        }

        public void PerformStop() => Step("OnStop", OnStop);

        public void PerformDestroy() => Step("OnDestroy", OnDestroy);

        /// <summary>A new intent for the running activity (singleTop/singleTask); it is paused around it, as Android does.</summary>
        public void PerformNewIntent(Intent intent)
        {
            bool resumed = DeviceHost.ResumedActivity == this;
            if (resumed)
                PerformPause();
            Step("OnNewIntent", () => OnNewIntent(intent));
            if (resumed)
                PerformResume();
        }
    }

    /// <summary>The application; Application.Context is its context.</summary>
    public class Application : Context
    {
        internal static Application Current { get; set; }

        public static global::Android.Content.Context Context => Current ?? (Current = new Application());
    }

    public enum PendingIntentFlags
    {
        UpdateCurrent = 0x08000000,
        Immutable = 0x04000000,
    }

    /// <summary>An intent another component may later send on the app's behalf.</summary>
    public sealed class PendingIntent : Java.Lang.Object
    {
        PendingIntent(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            Context = context;
            RequestCode = requestCode;
            Intent = intent;
            Flags = flags;
        }

        public Context Context { get; }
        public int RequestCode { get; }
        public Intent Intent { get; }
        public PendingIntentFlags Flags { get; }

        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            // Each call makes a new object and only stores the flags. Android hands back the same
            // token for an equal intent and request code, and UpdateCurrent replaces that token's
            // extras. Newer Android releases also throw when neither the immutable nor the mutable
            // flag is given.
            return new PendingIntent(context, requestCode, intent, flags);
        }
    }

    /// <summary>A window over the activity; while shown it is listed in DeviceHost.ShownDialogs.</summary>
    public class Dialog : Java.Lang.Object
    {
        public Dialog(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public Window Window { get; } = new Window();

        public string Title { get; private set; }

        public bool IsShowing { get; private set; }

        public bool Cancelable { get; private set; } = true;

        public event EventHandler ShowEvent;

        public event EventHandler DismissEvent;

        public virtual void SetTitle(string title)
        {
            Title = title;
        }

        public void SetCancelable(bool flag)
        {
            Cancelable = flag;
        }

        public virtual void Show()
        {
            if (IsShowing)
                return;
            IsShowing = true;
            DeviceHost.DialogShown(this);
            ShowEvent?.Invoke(this, EventArgs.Empty);
        }

        public virtual void Dismiss()
        {
            if (!IsShowing)
                return;
            IsShowing = false;
            DeviceHost.DialogDismissed(this);
            DismissEvent?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>A dialog with a title, a message or a view, and up to three buttons; a button click dismisses it.</summary>
    public class AlertDialog : Dialog
    {
        readonly SortedDictionary<int, Tuple<string, EventHandler<DialogClickEventArgs>>> _buttonSpecs = new SortedDictionary<int, Tuple<string, EventHandler<DialogClickEventArgs>>>();
        readonly Dictionary<int, Android.Widget.Button> _buttons = new Dictionary<int, Android.Widget.Button>();

        protected AlertDialog(Context context) : base(context)
        {
        }

        public string Message { get; private set; }

        /// <summary>The view set as the dialog's content, or null.</summary>
        public View View { get; private set; }

        public void SetMessage(string message)
        {
            Message = message;
        }

        public void SetView(View view)
        {
            View = view;
        }

        public void SetButton(int whichButton, string text, EventHandler<DialogClickEventArgs> handler)
        {
            _buttonSpecs[whichButton] = Tuple.Create(text, handler);
        }

        /// <summary>The button made when the dialog was shown, or null before that.</summary>
        public Android.Widget.Button GetButton(int whichButton)
        {
            return _buttons.TryGetValue(whichButton, out var button) ? button : null;
        }

        /// <summary>The buttons, positive first.</summary>
        public IEnumerable<Android.Widget.Button> Buttons
        {
            get
            {
                foreach (var which in new[] { (int)DialogButtonType.Positive, (int)DialogButtonType.Neutral, (int)DialogButtonType.Negative })
                    if (_buttons.TryGetValue(which, out var button))
                        yield return button;
            }
        }

        public override void Show()
        {
            if (_buttons.Count == 0)
            {
                foreach (var spec in _buttonSpecs)
                {
                    int which = spec.Key;
                    var handler = spec.Value.Item2;
                    var button = new Android.Widget.Button(Context) { Text = spec.Value.Item1 };
                    button.Click += (sender, e) =>
                    {
                        handler?.Invoke(this, new DialogClickEventArgs(which));
                        Dismiss();
                    };
                    _buttons[which] = button;
                }
            }
            base.Show();
        }

        public class Builder : Java.Lang.Object
        {
            readonly Context _context;
            string _title;
            string _message;
            bool _cancelable = true;
            Tuple<string, EventHandler<DialogClickEventArgs>> _neutral;

            public Builder(Context context)
            {
                _context = context;
            }

            public Builder SetTitle(string title)
            {
                _title = title;
                return this;
            }

            public Builder SetMessage(string message)
            {
                _message = message;
                return this;
            }

            public Builder SetCancelable(bool cancelable)
            {
                _cancelable = cancelable;
                return this;
            }

            public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                _neutral = Tuple.Create(text, handler);
                return this;
            }

            public AlertDialog Create()
            {
                var dialog = new AlertDialog(_context);
                dialog.SetTitle(_title);
                dialog.SetMessage(_message);
                dialog.SetCancelable(_cancelable);
                if (_neutral != null)
                    dialog.SetButton((int)DialogButtonType.Neutral, _neutral.Item1, _neutral.Item2);
                return dialog;
            }
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public bool MainLauncher { get; set; }
        public string Theme { get; set; }
        public LaunchMode LaunchMode { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
    }

    /// <summary>Which intents (actions, categories, MIME type) start the activity.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; }
        public string[] Categories { get; set; }
        public string DataMimeType { get; set; }
    }
}
