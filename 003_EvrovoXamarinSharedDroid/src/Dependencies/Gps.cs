/*
 * Reports GPS availability in three steps: location permission, then a LocationManager, then
 * whether the GPS provider is enabled. The manager is fetched lazily from the current activity and
 * kept afterwards. OpenGpsSettings starts the system location source settings screen.
 */
using Android.App;
using Android.Content;
using Android.Locations;
using Evrovo.Xamarin.Shared.Dependencies.Interfaces;
using Plugin.CurrentActivity;
using Plugin.Permissions.Abstractions;
using System.Threading.Tasks;
using GpsStatus = Evrovo.Xamarin.Shared.Dependencies.Interfaces.GpsStatus;

[assembly: Xamarin.Forms.Dependency(typeof(Evrovo.Xamarin.Shared.Droid.Dependencies.Gps))]
namespace Evrovo.Xamarin.Shared.Droid.Dependencies
{
    class Gps : IGps
    {
        private LocationManager _manager;

        private Activity Activity => Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity;
        public LocationManager Manager
        {
            get
            {
                if (_manager == null)
                {
                    // Fetched through the activity that is current at first access and reused for
                    // later calls.
                    _manager = (LocationManager)Activity.GetSystemService(Context.LocationService);

                }
                return _manager;
            }
        }

        public void OpenGpsSettings()
        {
            var intent = new Intent(Android.Provider.Settings.ActionLocationSourceSettings);
            CrossCurrentActivity.Current.Activity.StartActivity(intent);
        }

		public async Task<GpsStatus> GetGpsStatus()
		{
            var permissionStatus = await Security.CheckPermissions(Permission.LocationWhenInUse, true);

            // A denied permission is reported as Unsupported, the same as a missing manager.
            if (permissionStatus == PermissionStatus.Granted)
            {

                if (Manager == null)
			    {
				    return GpsStatus.Unsupported;
			    }
			    // Only the GPS provider is checked, so network-based location alone still yields
			    // Disabled.
			    if (!Manager.IsProviderEnabled(LocationManager.GpsProvider))
			    {
				    return GpsStatus.Disabled;
			    }
                return GpsStatus.Enabled;
            }
            return GpsStatus.Unsupported;
        }
    }
}
