// Stand-in for the Android platform: the Android part of Estimote's SDK (Xamarin.Estimote.Android): the beacon
// manager, beacon regions and beacons. The phone says which beacons are in range (BeaconManager.BeaconsInRange).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Runtime;

namespace Xamarin.Estimote.Android
{
    /// <summary>The binding's namespace, which MainActivity imports; the SDK's types are in EstimoteSdk.*.</summary>
    internal static class EstimoteBinding
    {
    }
}

namespace EstimoteSdk.Recognition.Packets
{
    /// <summary>An iBeacon seen by the device: its UUID, major and minor, its measured power and signal strength.</summary>
    public class Beacon : Java.Lang.Object
    {
        public Beacon(Java.Util.UUID proximityUUID, int major, int minor, int measuredPower, int rssi)
        {
            ProximityUUID = proximityUUID;
            Major = major;
            Minor = minor;
            MeasuredPower = measuredPower;
            Rssi = rssi;
        }

        public Java.Util.UUID ProximityUUID { get; }
        public int Major { get; }
        public int Minor { get; }
        public int MeasuredPower { get; }
        public int Rssi { get; }
    }
}

namespace EstimoteSdk.Observation.Region.Beacon
{
    /// <summary>The beacons of one UUID (and, when given, one major and minor).</summary>
    public class BeaconRegion : Java.Lang.Object
    {
        /// <summary>Throws IllegalArgumentException when the UUID cannot be read.</summary>
        public BeaconRegion(string identifier, string proximityUUID)
        {
            Identifier = identifier;
            ProximityUUID = Java.Util.UUID.FromString(proximityUUID);
        }

        public string Identifier { get; }

        public Java.Util.UUID ProximityUUID { get; }

        public int? Major { get; set; }

        public int? Minor { get; set; }

        public bool Contains(EstimoteSdk.Recognition.Packets.Beacon beacon)
        {
            return beacon.ProximityUUID.Equals(ProximityUUID) && (Major == null || Major == beacon.Major) && (Minor == null || Minor == beacon.Minor);
        }
    }
}

namespace EstimoteSdk.Service
{
    using EstimoteSdk.Observation.Region.Beacon;
    using Beacon = EstimoteSdk.Recognition.Packets.Beacon;

    /// <summary>Connects to the beacon service and ranges regions: each ranging result is an event on the main thread.</summary>
    public class BeaconManager : Java.Lang.Object
    {
        static readonly List<BeaconManager> _connected = new List<BeaconManager>();
        readonly List<BeaconRegion> _regions = new List<BeaconRegion>();

        public BeaconManager(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public event EventHandler<BeaconRangingEventArgs> BeaconRanging;

        /// <summary>Binds the service; the callback is told on the main thread once it is ready.</summary>
        public void Connect(IServiceReadyCallback callback)
        {
            lock (_connected)
                if (!_connected.Contains(this))
                    _connected.Add(this);
            Looper.MainLooper.Post(callback.OnServiceReady);
        }

        public void Disconnect()
        {
            lock (_connected)
                _connected.Remove(this);
            _regions.Clear();
        }

        public void StartRanging(BeaconRegion region)
        {
            lock (_connected)
            {
                if (!_connected.Contains(this))
                    throw new Java.Lang.IllegalStateException("BeaconManager is not connected");
                _regions.RemoveAll(r => r.Identifier == region.Identifier);
                _regions.Add(region);
            }
        }

        public void StopRanging(BeaconRegion region)
        {
            lock (_connected)
                _regions.RemoveAll(r => r.Identifier == region.Identifier);
        }

        internal static void DisconnectAll()
        {
            lock (_connected)
            {
                foreach (var manager in _connected)
                    manager._regions.Clear();
                _connected.Clear();
            }
        }

        /// <summary>The regions ranged now by every connected manager.</summary>
        public static IReadOnlyList<BeaconRegion> RangingRegions
        {
            get
            {
                lock (_connected)
                    return _connected.SelectMany(m => m._regions).ToList();
            }
        }

        /// <summary>
        /// The phone's entry point: these beacons are in range now. With Bluetooth on, each ranged region gets one
        /// ranging event (on the main thread) with the beacons it contains.
        /// </summary>
        public static void BeaconsInRange(IList<Beacon> beacons)
        {
            if (!DeviceHost.BluetoothPresent || !DeviceHost.BluetoothEnabled)
                return;
            List<Tuple<BeaconManager, BeaconRegion>> targets;
            lock (_connected)
                targets = _connected.SelectMany(m => m._regions.Select(r => Tuple.Create(m, r))).ToList();
            foreach (var target in targets)
            {
                var manager = target.Item1;
                var region = target.Item2;
                var inRegion = beacons.Where(region.Contains).ToList();
                Looper.MainLooper.Post(() =>
                {
                    if (manager._regions.Contains(region))
                        manager.BeaconRanging?.Invoke(manager, new BeaconRangingEventArgs(region, inRegion));
                });
            }
        }

        public interface IServiceReadyCallback
        {
            void OnServiceReady();
        }

        public class BeaconRangingEventArgs : EventArgs
        {
            public BeaconRangingEventArgs(BeaconRegion region, IList<Beacon> beacons)
            {
                Region = region;
                Beacons = beacons;
            }

            public BeaconRegion Region { get; }

            public IList<Beacon> Beacons { get; }
        }
    }
}
