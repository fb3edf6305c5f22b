// Stand-in for the Android platform: Android.Gms.Maps and Android.Gms.Maps.Model (Google Maps: the map, its markers
// and their drag events). The phone drags a marker with GoogleMap.DragMarker (the map of a MapView).
using System;
using System.Collections.Generic;
using Android.Gms.Maps.Model;

namespace Android.Gms.Maps.Model
{
    public sealed class LatLng : Java.Lang.Object
    {
        /// <summary>
        /// Values are stored as given, whereas Google Maps clamps the latitude to -90..90 and wraps
        /// the longitude into -180 inclusive to 180 exclusive.
        /// </summary>
        public LatLng(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }

        public double Longitude { get; }

        public override string ToString() => "lat/lng: (" + Latitude + "," + Longitude + ")";
    }

    public class MarkerOptions : Java.Lang.Object
    {
        public LatLng Position { get; private set; }
        public string Title { get; private set; }
        public string Snippet { get; private set; }
        public bool IsDraggable { get; private set; }

        public MarkerOptions SetPosition(LatLng latlng)
        {
            Position = latlng;
            return this;
        }

        public MarkerOptions SetTitle(string title)
        {
            Title = title;
            return this;
        }

        public MarkerOptions SetSnippet(string snippet)
        {
            Snippet = snippet;
            return this;
        }

        public MarkerOptions Draggable(bool draggable)
        {
            IsDraggable = draggable;
            return this;
        }
    }

    public sealed class Marker : Java.Lang.Object
    {
        internal Marker(string id, MarkerOptions options)
        {
            Id = id;
            Position = options.Position;
            Title = options.Title;
            Snippet = options.Snippet;
            Draggable = options.IsDraggable;
        }

        public string Id { get; }
        public LatLng Position { get; set; }
        public string Title { get; set; }
        public string Snippet { get; set; }
        public bool Draggable { get; set; }
    }
}

namespace Android.Gms.Maps
{
    public interface IOnMapReadyCallback
    {
        void OnMapReady(GoogleMap googleMap);
    }

    /// <summary>The view that shows a GoogleMap; the map is handed out when ready, on the main thread.</summary>
    public class MapView : Android.Views.ViewGroup
    {
        public MapView(Android.Content.Context context) : base(context)
        {
        }

        public GoogleMap Map { get; } = new GoogleMap();

        public void GetMapAsync(IOnMapReadyCallback callback)
        {
            Android.OS.Looper.MainLooper.Post(() => callback.OnMapReady(Map));
        }
    }

    /// <summary>A map with markers; raises the drag events when the user drags a draggable marker.</summary>
    public sealed class GoogleMap : Java.Lang.Object
    {
        readonly List<Marker> _markers = new List<Marker>();
        int _nextId;

        /// <summary>
        /// Google Maps offers no list of a map's markers; this list exists only here.
        /// </summary>
        public IReadOnlyList<Marker> Markers => _markers;

        public event EventHandler<MarkerDragStartEventArgs> MarkerDragStart;
        public event EventHandler<MarkerDragEventArgs> MarkerDrag;
        public event EventHandler<MarkerDragEndEventArgs> MarkerDragEnd;

        public Marker AddMarker(MarkerOptions options)
        {
            var marker = new Marker("m" + _nextId++, options);
            _markers.Add(marker);
            return marker;
        }

        public void Clear()
        {
            _markers.Clear();
        }

        /// <summary>The user drags a marker to a position (start, one drag step, end); a marker that is not draggable stays.</summary>
        public bool DragMarker(Marker marker, LatLng to)
        {
            // Only this call raises the drag events here, with exactly one MarkerDrag between
            // start and end; in Google Maps they come from the user's long-press drag, and
            // MarkerDrag fires repeatedly while the marker moves.
            if (!marker.Draggable)
                return false;
            MarkerDragStart?.Invoke(this, new MarkerDragStartEventArgs(marker));
            marker.Position = to;
            MarkerDrag?.Invoke(this, new MarkerDragEventArgs(marker));
            MarkerDragEnd?.Invoke(this, new MarkerDragEndEventArgs(marker));
            return true;
        }

        public class MarkerDragStartEventArgs : EventArgs
        {
            public MarkerDragStartEventArgs(Marker marker) { Marker = marker; }
            public Marker Marker { get; }
        }

        public class MarkerDragEventArgs : EventArgs
        {
            public MarkerDragEventArgs(Marker marker) { Marker = marker; }
            public Marker Marker { get; }
        }

        public class MarkerDragEndEventArgs : EventArgs
        {
            public MarkerDragEndEventArgs(Marker marker) { Marker = marker; }
            public Marker Marker { get; }
        }
    }
}
