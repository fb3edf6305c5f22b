// Stand-in for the Android platform: the Android part of Plugin.Permissions. On a phone the activity hands Android's
// permission answers to the plugin; here the plugin's stand-in (stubs/Plugins) takes its answers from the phone
// directly, so no request waits for them.
using Android.Content.PM;

namespace Plugin.Permissions
{
    public static class PermissionsImplementationAndroid
    {
        public static void OnRequestPermissionsResult(this PermissionsImplementation permissions, int requestCode, string[] names, Permission[] grantResults)
        {
        }
    }
}
