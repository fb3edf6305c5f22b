using System;
using Evrovo.Xamarin.Shared.Dependencies.Interfaces;
using System.Threading.Tasks;

namespace Evrovo.Xamarin.Shared.Droid.Dependencies
{
    /// <summary>
    /// Platform beacon scanning; each scan result is passed to the callback as a FoundBeacon array.
    /// </summary>
    public interface IBluetoothActivity
    {
        void StartScanning(Func<FoundBeacon[], Task> callback);

        void StopScanning();
    }
}
