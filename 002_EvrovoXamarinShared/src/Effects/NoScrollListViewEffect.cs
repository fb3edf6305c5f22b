/*
 * Routing effect bound to the name SharedEffects.NoScrollListViewEffect, with no properties.
 */
using Xamarin.Forms;

namespace Evrovo.Xamarin.Shared.Effects
{
    public class NoScrollListViewEffect : RoutingEffect
    {
        public NoScrollListViewEffect() : base("SharedEffects.NoScrollListViewEffect")
        {

        }
    }
}
