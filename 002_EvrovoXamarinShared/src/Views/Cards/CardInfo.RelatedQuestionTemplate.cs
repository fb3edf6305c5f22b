/*
 * Builds the row template for a list of related questions on the card info page: a grey, padded
 * horizontal strip with a document icon and the item's bound title, followed by a full-width
 * separator, stacked vertically with no spacing.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Evrovo.Xamarin.Shared.ViewModels.Cards;
using Evrovo.Xamarin.Shared.Navigation;

namespace Evrovo.Xamarin.Shared.Views.Cards
{
    public partial class CardInfo : ContentPage, INavigationParameters
    {
        private DataTemplate CreateRelatedQuestionTemplate()
        {
            // The factory lambda runs once for each row the list creates, so every row gets its
            // own controls; a single view instance cannot have more than one parent.
            return new DataTemplate(() =>
            {
                var container = new StackLayout
                {
                    Spacing = 0,
                    Orientation = StackOrientation.Vertical
                };

                var questionStack = new StackLayout
                {
                    VerticalOptions = LayoutOptions.StartAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Orientation = StackOrientation.Horizontal,
                    Padding = new Thickness(10),
                    Spacing = 0,
                    AutomationId = "RelatedQuestionListStack"
                };
                // A dynamic resource follows the "Grey200" key, so the background updates if that
                // resource is replaced at runtime.
                questionStack.SetDynamicResource(VisualElement.BackgroundColorProperty, "Grey200");

                var icon = new Image
                {
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Source = ImageSource.FromFile("doc.png"),
                    Margin = new Thickness(0, 0, 10, 0),
                    WidthRequest = 30,
                    HeightRequest = 30
                };
                questionStack.Children.Add(icon);

                var titleLabel = new Label
                {
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    AutomationId = "RelatedQuestionListLabel"
                };
                titleLabel.SetDynamicResource(VisualElement.StyleProperty, "cardFieldNameLabel");
                // The path is resolved against the row's binding context, which is the list item,
                // so that item needs a Title property to fill the label.
                titleLabel.SetBinding(Label.TextProperty, "Title");
                questionStack.Children.Add(titleLabel);

                container.Children.Add(questionStack);

                // The separator sits in the outer container, outside the padded strip, so its line
                // is not inset by that 10-unit padding.
                var separator = new BoxView
                {
                    VerticalOptions = LayoutOptions.End,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                separator.SetDynamicResource(VisualElement.StyleProperty, "listSeparatorBoxView");
                container.Children.Add(separator);

                return container;
            });
        }
    }
}
