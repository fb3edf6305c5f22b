/*
 * Routing effect bound to the name SharedEffects.NoCapitalizationEffect, with no properties.
 */
using Xamarin.Forms;

namespace Evrovo.Xamarin.Shared.Effects
{
    public class NoCapitalizationEffect : RoutingEffect
    {
        public NoCapitalizationEffect() : base("SharedEffects.NoCapitalizationEffect")
        {

        }
    }
}
