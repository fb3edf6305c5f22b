// Stand-in for the Android platform: Xamarin.Forms.Platform.Android's FormsAppCompatActivity, the activity that hosts
// a Forms application: LoadApplication shows it, and the activity's lifecycle becomes the application's start, sleep
// and resume; the back button goes to the page on top first.
using System;
using Android.App;
using Android.Content;
using Android.OS;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : Activity
    {
        Application _application;
        bool _started;
        bool _stopped;

        protected FormsAppCompatActivity()
        {
        }

        public static int TabLayoutResource { get; set; }

        public static int ToolbarResource { get; set; }

        /// <summary>The platform that shows the application's pages (null before LoadApplication).</summary>
        public Platform FormsPlatform { get; private set; }

        /// <summary>The application loaded (null before LoadApplication).</summary>
        public Application FormsApplication => _application;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        protected void LoadApplication(Application application)
        {
            if (!Forms.IsInitialized)
                throw new InvalidOperationException("Call Forms.Init (Activity, Bundle) before LoadApplication.");
            if (application == null)
                throw new ArgumentNullException(nameof(application));

            FormsPlatform?.Dispose();
            _application = application;
            Application.SetCurrentApplication(application);
            FormsPlatform = new Platform(this, application);
        }

        protected override void OnStart()
        {
            base.OnStart();
            if (!_started)
            {
                _started = true;
                _application?.SendStart();
            }
            else if (_stopped)
            {
                _stopped = false;
                _application?.SendResume();
            }
        }

        protected override void OnResume()
        {
            base.OnResume();
        }

        protected override void OnPause()
        {
            base.OnPause();
        }

        protected override void OnStop()
        {
            base.OnStop();
            if (!_stopped)
            {
                _stopped = true;
                _application?.SendSleep();
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            FormsPlatform?.Dispose();
        }

        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
        }

        /// <summary>The page on top handles the back button (a navigation page pops); else the activity finishes.</summary>
        public override void OnBackPressed()
        {
            var main = _application?.MainPage;
            if (main != null)
            {
                var modals = main.Navigation.ModalStack;
                var top = modals.Count > 0 ? modals[modals.Count - 1] : main;
                if (top.SendBackButtonPressed())
                    return;
                if (modals.Count > 0)
                {
                    main.Navigation.PopModalAsync();
                    return;
                }
            }
            base.OnBackPressed();
        }
    }
}
