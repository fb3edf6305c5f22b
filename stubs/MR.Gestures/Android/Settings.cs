// Stand-in for MR.Gestures.Android.Settings (package MR.Gestures, not served): the licence key the Android head sets;
// a plain setting.
namespace MR.Gestures.Android
{
    public static class Settings
    {
        public static string LicenseKey { get; set; }
    }
}
