// Stand-in for the Android platform: the Android part of Xamarin.Forms.Maps. The map renderer shows a Map in a
// MapView: once the GoogleMap is ready, each Pin becomes a marker (the pin's MarkerId is the marker's id), and the
// markers follow the pins.
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.OS;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.Maps.Map), typeof(Xamarin.Forms.Maps.Android.MapRenderer))]

namespace Xamarin
{
    public static class FormsMaps
    {
        public static bool IsInitialized { get; private set; }

        /// <summary>
        /// The activity and bundle are ignored, and the call only sets IsInitialized. In
        /// Xamarin.Forms.Maps, Init initializes the Google Maps services and keeps the bundle for
        /// the map views.
        /// </summary>
        public static void Init(Activity activity, Bundle bundle)
        {
            IsInitialized = true;
        }
    }
}

namespace Xamarin.Forms.Maps.Android
{
    /// <summary>
    /// Only pins reach the native map. Unlike the Xamarin.Forms.Maps renderer, this one ignores
    /// MapType, IsShowingUser, the scroll and zoom settings and MoveToRegion. It also never calls
    /// OnCreate or OnResume on its MapView.
    /// </summary>
    public class MapRenderer : ViewRenderer<Map, MapView>, IOnMapReadyCallback
    {
        public MapRenderer(Context context) : base(context)
        {
        }

        protected GoogleMap NativeMap { get; private set; }

        protected Map Map => Element;

        protected override void OnElementChanged(ElementChangedEventArgs<Map> e)
        {
            base.OnElementChanged(e);
            if (e.OldElement != null)
                UnwatchPins(e.OldElement);
            if (e.NewElement != null)
            {
                if (Control == null)
                {
                    SetNativeControl(new MapView(Context));
                    Control.GetMapAsync(this);
                }
                WatchPins(e.NewElement);
                if (NativeMap != null)
                    ShowPins();
            }
        }

        void IOnMapReadyCallback.OnMapReady(GoogleMap map)
        {
            if (Element != null)
                OnMapReady(map);
        }

        protected virtual void OnMapReady(GoogleMap map)
        {
            NativeMap = map;
            ShowPins();
        }

        protected virtual MarkerOptions CreateMarker(Pin pin)
        {
            return new MarkerOptions().SetPosition(new LatLng(pin.Position.Latitude, pin.Position.Longitude)).SetTitle(pin.Label);
        }

        void WatchPins(Map map)
        {
            if (map.Pins is INotifyCollectionChanged pins)
                pins.CollectionChanged += OnPinsChanged;
            foreach (var pin in map.Pins)
                pin.PropertyChanged += OnPinPropertyChanged;
        }

        void UnwatchPins(Map map)
        {
            if (map.Pins is INotifyCollectionChanged pins)
                pins.CollectionChanged -= OnPinsChanged;
            foreach (var pin in map.Pins)
                pin.PropertyChanged -= OnPinPropertyChanged;
        }

        void OnPinsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
                foreach (Pin pin in e.OldItems)
                    pin.PropertyChanged -= OnPinPropertyChanged;
            if (e.NewItems != null)
                foreach (Pin pin in e.NewItems)
                    pin.PropertyChanged += OnPinPropertyChanged;
            if (NativeMap != null)
                ShowPins();
        }

        /// <summary>A pin that moves moves its marker.</summary>
        void OnPinPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var pin = (Pin)sender;
            var marker = NativeMap?.Markers.FirstOrDefault(m => m.Id == pin.MarkerId as string);
            if (marker == null)
                return;
            if (e.PropertyName == Pin.PositionProperty.PropertyName)
                marker.Position = new LatLng(pin.Position.Latitude, pin.Position.Longitude);
            else if (e.PropertyName == Pin.LabelProperty.PropertyName)
                marker.Title = pin.Label;
        }

        void ShowPins()
        {
            // Any change to the pin collection clears every marker and re-adds them all. The
            // Xamarin.Forms.Maps renderer adds and removes only the changed pins.
            NativeMap.Clear();
            foreach (var pin in Map.Pins)
            {
                var marker = NativeMap.AddMarker(CreateMarker(pin));
                pin.MarkerId = marker.Id;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && Element != null)
                UnwatchPins(Element);
            base.Dispose(disposing);
        }
    }
}
