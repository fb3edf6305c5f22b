/*
 * Builds the view for one color entry: a stack holding an outer frame around an inner frame whose
 * background follows the bound item's Color, with each element styled by a named dynamic resource.
 */
using Evrovo.Xamarin.Shared.Extensions;
using Evrovo.Xamarin.Shared.Interfaces;
using Evrovo.Xamarin.Shared.ViewModels.Cases;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Evrovo.Xamarin.Shared.Views.Cases
{
    public partial class AnnotatePhoto : ContentPage
    {
        private static object LoadColorItemTemplate()
        {
            var innerFrame = new Frame();
            innerFrame.SetDynamicResource(VisualElement.StyleProperty, "ColorItemInnerFrame");
            // The path resolves against the inherited BindingContext, so each item needs a Color
            // property.
            innerFrame.SetBinding(VisualElement.BackgroundColorProperty, "Color");

            var outerFrame = new Frame();
            outerFrame.SetDynamicResource(VisualElement.StyleProperty, "ColorItemOuterFrame");
            outerFrame.Content = innerFrame;

            var stack = new StackLayout();
            stack.SetDynamicResource(VisualElement.StyleProperty, "ColorItemStack");
            stack.Children.Add(outerFrame);

            return stack;
        }
    }
}
