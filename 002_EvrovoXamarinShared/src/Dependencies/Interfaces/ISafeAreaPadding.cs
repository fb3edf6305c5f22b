/*
 * Declares getting the safe areas as combined Directions flags.
 */
using Evrovo.Xamarin.Shared.Effects;

namespace Evrovo.Xamarin.Shared.Dependencies.Interfaces
{
    public interface ISafeAreaPadding
    {
        Directions GetSafeAreas();
    }
}
