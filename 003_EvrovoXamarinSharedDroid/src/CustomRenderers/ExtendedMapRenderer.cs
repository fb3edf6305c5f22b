/*
 * Makes every pin on the extended map draggable on Android and keeps the shared pin's Position in
 * step with the native marker while it moves. Drag handlers are attached once the native map is
 * ready and detached on dispose. Between a drag start and its end, the pin matched by marker id is
 * held in a field, so each drag event can copy the marker's coordinates onto it.
 */
using System.Linq;
using Android.Content;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms;
using Xamarin.Forms.Maps.Android;

[assembly: ExportRenderer(typeof(Evrovo.Xamarin.Shared.Controls.ExtendedMap), typeof(Evrovo.Xamarin.Shared.Droid.CustomRenderers.ExtendedMapRenderer))]

namespace Evrovo.Xamarin.Shared.Droid.CustomRenderers
{
    internal class ExtendedMapRenderer : MapRenderer
    {
        /// <summary>
        /// Pin being dragged right now; null when no drag is in progress or the dragged marker
        /// matched no pin.
        /// </summary>
        Pin _draggingPin;
        public ExtendedMapRenderer(Context context) : base (context)
        {
        }

        protected override void OnMapReady(GoogleMap map)
        {
            base.OnMapReady(map);

            NativeMap.MarkerDragStart += NativeMap_MarkerDragStart;
            NativeMap.MarkerDragEnd += NativeMap_MarkerDragEnd;
            NativeMap.MarkerDrag += NativeMap_MarkerDrag;
        }

        protected override void Dispose(bool disposing)
        {
            // NativeMap is null if the map never became ready, and then no handlers were attached,
            // so there is nothing to unsubscribe.
            if(NativeMap != null)
            {
                NativeMap.MarkerDragStart -= NativeMap_MarkerDragStart;
                NativeMap.MarkerDragEnd -= NativeMap_MarkerDragEnd;
                NativeMap.MarkerDrag -= NativeMap_MarkerDrag;
            }
            base.Dispose(disposing);
        }

        void NativeMap_MarkerDragEnd(object sender, GoogleMap.MarkerDragEndEventArgs e)
        {
            _draggingPin = null;
        }

        void NativeMap_MarkerDragStart(object sender, GoogleMap.MarkerDragStartEventArgs e)
        {
            // A pin matches when its MarkerId, cast to string, equals the native marker's id. With
            // no match the field stays null, so the following drag events change nothing.
            _draggingPin = Map.Pins.Where(p => (string)p.MarkerId == e.Marker.Id).FirstOrDefault();
        }

        protected override MarkerOptions CreateMarker(Pin pin)
        {
            var options = base.CreateMarker(pin);
            // Every marker built by the base renderer is made draggable, which lets the drag
            // events fire at all.
            options.Draggable(true);

            return options;
        }

        void NativeMap_MarkerDrag(object sender, GoogleMap.MarkerDragEventArgs e)
        {
            if (_draggingPin != null)
            {
                // A new Position is built on each drag event, so the pin follows the marker
                // continuously and not only where it is dropped.
                _draggingPin.Position = new Position(e.Marker.Position.Latitude, e.Marker.Position.Longitude);
            }
        }
    }
}
