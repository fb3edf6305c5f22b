/*
 * Reports whether Bluetooth can be used and hands beacon scanning to the foreground activity.
 * GetBtStatusAsync checks location permission first, then whether the default adapter is on, and
 * if it is off it tries to turn it on. Scanning calls go to the current activity through
 * IBluetoothActivity, so that activity must implement the interface when StartScanning or
 * StopScanning is called. OpenBluetoothSettings starts the system Bluetooth settings screen from
 * the current activity.
 */
using Android.App;
using Android.Bluetooth;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Widget;
using Evrovo.Xamarin.Shared.Dependencies.Interfaces;
using Plugin.CurrentActivity;
using Plugin.Permissions.Abstractions;
using System;
using System.Threading.Tasks;
using static Evrovo.Xamarin.Shared.Dependencies.Interfaces.IBluetoothBeacon;

[assembly: Xamarin.Forms.Dependency(typeof(Evrovo.Xamarin.Shared.Droid.Dependencies.BluetoothBeacon))]
namespace Evrovo.Xamarin.Shared.Droid.Dependencies
{
    class BluetoothBeacon : IBluetoothBeacon
    {
        /// <summary>
        /// Cached default adapter; it stays null on devices without Bluetooth, and the getter then
        /// asks again on each access.
        /// </summary>
        BluetoothAdapter _adapter;

        private IBluetoothActivity BluetoothActivity => (CrossCurrentActivity.Current.Activity as IBluetoothActivity);

        public BluetoothAdapter Adapter
        {
            get
            {
                if (_adapter == null)
                {
                    _adapter = BluetoothAdapter.DefaultAdapter;
                }
                return _adapter;
            }
        }

        public event EventHandler<BtStatus> BtStatusChanged;

        public async Task<BtStatus> GetBtStatusAsync()
        {
            // Without location permission the result is Unsupported, even when the device has
            // Bluetooth hardware.
            var permissionStatus = await Security.CheckPermissions(Permission.LocationWhenInUse, true);

            if (permissionStatus != PermissionStatus.Granted)
            {
                return BtStatus.Unsupported;
            }

            if (Adapter != null && Adapter.IsEnabled)
            {
                return BtStatus.Enabled;
            }

            if (Adapter != null)
            {
                // Enable returns whether turning the adapter on was started, so a true result is
                // reported as Enabled without waiting for the adapter to finish.
                if (Adapter.Enable())
                {
                    return BtStatus.Enabled;
                }
                else
                {
                    return BtStatus.Disabled;
                }
            }
            return BtStatus.Unsupported;
        }

        public void StartScanning(Func<FoundBeacon[], Task> callback)
        {
            BluetoothActivity.StartScanning(callback);
        }

        public void StopScanning()
        {
            BluetoothActivity.StopScanning();
        }

        public void OpenBluetoothSettings()
        {
            CrossCurrentActivity.Current.Activity.StartActivity(new Intent(global::Android.Provider.Settings.ActionBluetoothSettings));
        }

		/// <summary>
		/// Always true on this platform.
		/// </summary>
		public bool SupportsEnableBluetoothPopup()
		{
            return true;
        }
    }
}
