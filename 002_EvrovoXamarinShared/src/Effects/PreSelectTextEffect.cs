/*
 * Routing effect resolved by SharedEffects.PreSelectTextEffect with one attached TargetString
 * property, read through GetTargetString.
 */
using Xamarin.Forms;

namespace Evrovo.Xamarin.Shared.Effects
{
    public class PreSelectTextEffect : RoutingEffect
    {
        public PreSelectTextEffect() : base("SharedEffects.PreSelectTextEffect")
        {

        }

        public static readonly BindableProperty TargetStringProperty =
           BindableProperty.Create("TargetString", typeof(string), typeof(PreSelectTextEffect), "");

        /// <summary>
        /// Reads the attached value from any BindableObject, giving the registered default when
        /// none was set.
        /// </summary>
        public static string GetTargetString(BindableObject view)
        {
            return (string)view.GetValue(TargetStringProperty);
        }
    }
}
