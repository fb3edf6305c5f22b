// Stand-in for Xamarin.Forms.BehaviorsPack.LineSeparatorBehavior (package Xamarin.Forms.BehaviorsPack, not served):
// the attached property Color that colours the row separator line of the ListView it is set on.
namespace Xamarin.Forms.BehaviorsPack
{
    public static class LineSeparatorBehavior
    {
        public static readonly BindableProperty ColorProperty = BindableProperty.CreateAttached("Color", typeof(Color), typeof(LineSeparatorBehavior), Color.Default, propertyChanged: OnColorChanged);

        public static Color GetColor(BindableObject view) => (Color)view.GetValue(ColorProperty);

        public static void SetColor(BindableObject view, Color value) => view.SetValue(ColorProperty, value);

        static void OnColorChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is ListView listView)
                listView.SeparatorColor = (Color)newValue;
        }
    }
}
