/*
 * Returns an element's top-left position on screen in device-independent units. It reads the pixel
 * location of the element's native view and divides it by the display density. For example, a view
 * at pixel x 300 on a density-2.0 screen gives 150.
 */
using System.Drawing;
using Evrovo.Xamarin.Shared.Dependencies.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: Dependency(typeof(Evrovo.Xamarin.Shared.Droid.Dependencies.LocationFetcher))]

namespace Evrovo.Xamarin.Shared.Droid.Dependencies
{
    class LocationFetcher : ILocationFetcher
    {
        public PointF GetCoordinates(VisualElement element)
        {
            var nativeView = Platform.GetRenderer(element).View;
            var locationInts = new int[2];
            float scale = nativeView.Context.Resources.DisplayMetrics.Density;

            nativeView.GetLocationOnScreen(locationInts);

            return new PointF(locationInts[0] / scale, locationInts[1] / scale);
        }
    }
}
