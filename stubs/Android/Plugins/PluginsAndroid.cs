// Stand-in for the Android platform: the Android parts of the plugins MainActivity starts (CurrentActivity, ZXing's
// Android permission handler and Forms platform, HtmlLabel, CarouselView, InTheHand.Forms). Their Forms parts are in
// stubs/Plugins and stubs/HtmlLabel.Forms.Plugin.
using System;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;

namespace Plugin.CurrentActivity
{
    public interface ICurrentActivity
    {
        /// <summary>The activity the app is showing (the last created, started or resumed).</summary>
        Activity Activity { get; set; }

        void Init(Activity activity, Bundle bundle);
    }

    public static class CrossCurrentActivity
    {
        public static ICurrentActivity Current { get; } = new CurrentActivityImplementation();
    }

    /// <summary>Follows the app's activities from Init on, as the lifecycle callbacks of Android tell it.</summary>
    public class CurrentActivityImplementation : ICurrentActivity
    {
        bool _tracking;

        public Activity Activity { get; set; }

        public void Init(Activity activity, Bundle bundle)
        {
            Activity = activity;
            if (_tracking)
                return;
            _tracking = true;
            DeviceHost.ActivityLifecycleChanged += (sender, step) =>
            {
                if (step == "OnCreate" || step == "OnStart" || step == "OnResume")
                    Activity = (Activity)sender;
            };
        }
    }
}

namespace ZXing.Net.Mobile.Android
{
    /// <summary>Hands permission answers to the scanner. The stand-in scanner asks the phone directly, so no request waits here.</summary>
    public static class PermissionsHandler
    {
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }
    }
}

namespace ZXing.Net.Mobile.Forms.Android
{
    public static class Platform
    {
        /// <summary>The scanner's Forms parts need no Android renderer here: the phone hands them the codes it sees.</summary>
        public static void Init()
        {
        }
    }
}

namespace LabelHtml.Forms.Plugin.Droid
{
    public static class HtmlLabelRenderer
    {
        /// <summary>An HtmlLabel is shown as the Label it is; nothing to register.</summary>
        public static void Initialize()
        {
        }
    }
}

namespace CarouselView.FormsPlugin.Android
{
    public static class CarouselViewRenderer
    {
        /// <summary>The carousel is shown from its Forms element; nothing to register.</summary>
        public static void Init()
        {
        }
    }
}

namespace InTheHand.Forms.Platform.Android
{
    public static class InTheHandForms
    {
        /// <summary>The media element is shown from its Forms element; nothing to register.</summary>
        public static void Init()
        {
        }
    }
}
