/*
 * A Button subclass that adds a bindable DisabledTextColor, which defaults to gray. The code here
 * only stores the value. Nothing shown applies it to the button's text.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace Evrovo.Xamarin.Shared.Controls
{
    public class StyleableButton : Button
    {
        public static BindableProperty DisabledTextColorProperty = BindableProperty.Create("DisabledTextColor", typeof(Color), typeof(StyleableButton), Color.Gray, BindingMode.OneWay);

        public Color DisabledTextColor
        {
            get { return (Color)GetValue(DisabledTextColorProperty); }
            set { SetValue(DisabledTextColorProperty, value); }
        }

        public StyleableButton()
        {

        }
    }
}
