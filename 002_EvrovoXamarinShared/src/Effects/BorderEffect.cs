/*
 * Routing effect resolved by the name SharedEffects.BorderEffect, with attached Color and Enabled
 * properties that the static getters read from a view.
 */
using Xamarin.Forms;

namespace Evrovo.Xamarin.Shared.Effects
{
    public class BorderEffect : RoutingEffect
    {
        /// <summary>
        /// An unset Color reads as black, and an unset Enabled as true.
        /// </summary>
        public static readonly BindableProperty ColorProperty =
           BindableProperty.Create("Color", typeof(Color), typeof(BorderEffect), Color.Black);

        public static readonly BindableProperty EnabledProperty =
           BindableProperty.Create("Enabled", typeof(bool), typeof(BorderEffect), true);

        public BorderEffect() : base("SharedEffects.BorderEffect")
        {

        }

        public static bool GetEnabled(BindableObject view)
        {
            return (bool)view.GetValue(EnabledProperty);
        }

        public static Color GetColor(BindableObject view)
        {
            return (Color)view.GetValue(ColorProperty);
        }
    }
}
