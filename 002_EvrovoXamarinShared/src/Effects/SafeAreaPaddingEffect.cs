/*
 * Routing effect resolved by SharedEffects.SafeAreaPaddingEffect, with attached SafeDirections and
 * UseAbsolutePositioning properties and static getters for each.
 */
using Evrovo.Xamarin.Shared.Dependencies.Interfaces;
using Xamarin.Forms;

namespace Evrovo.Xamarin.Shared.Effects
{
    public class SafeAreaPaddingEffect : RoutingEffect
    {
        /// <summary>
        /// Default is Directions.None; the getter casts the stored value back to Directions.
        /// </summary>
        public static readonly BindableProperty SafeDirectionsProperty =
           BindableProperty.Create("SafeDirections", typeof(Directions), typeof(SafeAreaPaddingEffect), Directions.None);

        public SafeAreaPaddingEffect() : base("SharedEffects.SafeAreaPaddingEffect")
        {

        }

        public static Directions GetSafeDirections(BindableObject view)
        {
            return (Directions)view.GetValue(SafeDirectionsProperty);
        }

        /// <summary>
        /// Defaults to false when a view does not set it.
        /// </summary>
        public static readonly BindableProperty UseAbsolutePositioningProperty = BindableProperty.Create(
            "UseAbsolutePositioning", typeof(bool), typeof(SafeAreaPaddingEffect), false);

        public static bool GetUseAbsolutePositioning(BindableObject view)
        {
            return (bool)view.GetValue(UseAbsolutePositioningProperty);
        }
    }
}
