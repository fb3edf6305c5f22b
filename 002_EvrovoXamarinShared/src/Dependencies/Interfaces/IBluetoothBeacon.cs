using System;
using System.Threading.Tasks;

namespace Evrovo.Xamarin.Shared.Dependencies.Interfaces
{
    /// <summary>
    /// An interface for scanning bluetooth beacons
    /// </summary>
    public interface IBluetoothBeacon
    {
        /// <summary>
        /// Raised when Bluetooth changes state during scanning.
        /// </summary>
        event EventHandler<BtStatus> BtStatusChanged;

        /// <summary>
        /// The callback receives each batch of found beacons and is awaited as a Task.
        /// </summary>
        void StartScanning(Func<FoundBeacon[], Task> callback);

        void StopScanning();

        /// <summary>
        /// Opens the bluetooth settings.
        /// </summary>
        void OpenBluetoothSettings();

        Task<BtStatus> GetBtStatusAsync();
        /// <summary>
        /// Tells whether the platform can show its own prompt to enable Bluetooth.
        /// </summary>
        bool SupportsEnableBluetoothPopup();
    }
}
