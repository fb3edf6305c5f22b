/*
 * Routing effect bound to the name SharedEffects.UnderlineEffect, no properties.
 */
using Xamarin.Forms;

namespace Evrovo.Xamarin.Shared.Effects
{
    public class UnderlineEffect : RoutingEffect
    {
        public UnderlineEffect() : base("SharedEffects.UnderlineEffect")
        {

        }
    }
}
