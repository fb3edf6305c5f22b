/*
 * Reports safe-area insets on Android as a freshly constructed Directions value, without reading
 * anything from the device.
 */
using Evrovo.Xamarin.Shared.Dependencies.Interfaces;
using Xamarin.Forms;

[assembly: Dependency(typeof(Evrovo.Xamarin.Shared.Droid.Dependencies.SafeAreaPadding))]

namespace Evrovo.Xamarin.Shared.Droid.Dependencies
{
    public class SafeAreaPadding : ISafeAreaPadding
    {
        public Directions GetSafeAreas()
        {
            return new Directions();
        }
    }
}
