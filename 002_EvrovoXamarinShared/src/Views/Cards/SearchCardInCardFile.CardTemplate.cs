/*
 * Builds, in code, the row template for the card list: a fixed-height cell holding a checkbox
 * image, a card picture, a name of up to two lines and a go-to-info image, with a separator
 * underneath. The picture and name bind to each row's own item. The checkbox images and the
 * visibility of several parts come from properties read through SelectableCardListView's
 * BindingContext, so every row switches together when the list's mode changes. Styles are looked
 * up by key as dynamic resources.
 */
using Xamarin.Forms;
using Evrovo.Xamarin.Shared.Effects;

namespace Evrovo.Xamarin.Shared.Views.Cards {
    
    
    public partial class SearchCardInCardFile : global::Xamarin.Forms.ContentPage, Evrovo.Xamarin.Shared.Navigation.INavigationParameters {
        
        /// <summary>
        /// Each call builds a new, unshared ViewCell tree, so this can serve as a per-row template
        /// factory.
        /// </summary>
        private object LoadDataTemplate() {
            var cell = new ViewCell { Height = 80 };

            var itemLayout = new StackLayout();
            itemLayout.SetDynamicResource(VisualElement.StyleProperty, "ListItemStackLayout");

            var contentLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
            contentLayout.SetDynamicResource(VisualElement.StyleProperty, "listContentStackLayout");
            // The attached value picks which edge the effect pads, here only the right; it is read
            // by the effect instance added on the next line.
            contentLayout.SetValue(SafeAreaPaddingEffect.SafeDirectionsProperty, Directions.Right);
            contentLayout.Effects.Add(new SafeAreaPaddingEffect());

            // Selection checkbox, only visible in multi-select mode
            var checkBoxImage = new Image();
            checkBoxImage.SetDynamicResource(VisualElement.StyleProperty, "listItemImage");

            // Hides the checkbox whenever MultiSelect is off; the two MultiTriggers below only
            // swap the image source, so this trigger alone controls visibility.
            var multiSelectOffTrigger = new DataTrigger(typeof(Image)) {
                Binding = new Binding("BindingContext.MultiSelect", source: SelectableCardListView),
                Value = "False"
            };
            multiSelectOffTrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = false });
            checkBoxImage.Triggers.Add(multiSelectOffTrigger);

            // Fires only when both conditions hold. For example, with Selected true and
            // MultiSelect false, neither source trigger applies and the trigger above hides the
            // image.
            var selectedTrigger = new MultiTrigger(typeof(Image));
            selectedTrigger.Conditions.Add(new BindingCondition { Binding = new Binding("Selected"), Value = "True" });
            selectedTrigger.Conditions.Add(new BindingCondition {
                Binding = new Binding("BindingContext.MultiSelect", source: SelectableCardListView),
                Value = "True"
            });
            selectedTrigger.Setters.Add(new Setter { Property = Image.SourceProperty, Value = ImageSource.FromFile("CheckBoxSelected.png") });
            checkBoxImage.Triggers.Add(selectedTrigger);

            var unselectedTrigger = new MultiTrigger(typeof(Image));
            unselectedTrigger.Conditions.Add(new BindingCondition { Binding = new Binding("Selected"), Value = "False" });
            unselectedTrigger.Conditions.Add(new BindingCondition {
                Binding = new Binding("BindingContext.MultiSelect", source: SelectableCardListView),
                Value = "True"
            });
            unselectedTrigger.Setters.Add(new Setter { Property = Image.SourceProperty, Value = ImageSource.FromFile("CheckBoxUnSelected.png") });
            checkBoxImage.Triggers.Add(unselectedTrigger);

            contentLayout.Children.Add(checkBoxImage);

            // Card picture
            var cardImage = new Image();
            cardImage.SetDynamicResource(VisualElement.StyleProperty, "CardItemImage");
            // The page's own resources are tried first, then the application's. The application
            // dictionary's indexer throws KeyNotFoundException if neither dictionary has the key.
            var base64Converter = (IValueConverter)(Resources.TryGetValue("Base64ToImageSource", out var localConverter)
                ? localConverter
                : Application.Current.Resources["Base64ToImageSource"]);
            cardImage.SetBinding(Image.SourceProperty, new Binding("Card.image_base64", converter: base64Converter));
            // Visibility is list-wide, so either every row shows its picture or none does,
            // whatever each card's image data.
            cardImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("BindingContext.ListHasImage", source: SelectableCardListView));
            contentLayout.Children.Add(cardImage);

            // Card name
            var textLayout = new StackLayout {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0
            };

            var nameLabel = new Label { LineBreakMode = LineBreakMode.TailTruncation };
            nameLabel.SetDynamicResource(VisualElement.StyleProperty, "CardItemLabel");
            // The effect added below reads this value to allow two lines, and tail truncation ends
            // longer names with an ellipsis.
            nameLabel.SetValue(MaxLinesEffect.MaxLinesProperty, 2);
            nameLabel.SetBinding(Label.TextProperty, new Binding("Card.display_name"));
            nameLabel.Effects.Add(new MaxLinesEffect());
            textLayout.Children.Add(nameLabel);

            contentLayout.Children.Add(textLayout);

            // Go to card info
            var goImage = new Image();
            goImage.SetDynamicResource(VisualElement.StyleProperty, "GoButtonImage");
            // Like the picture, this arrow is shown or hidden for all rows at once from a single
            // list-wide flag.
            goImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("BindingContext.CanGoToCardInfo", source: SelectableCardListView));
            contentLayout.Children.Add(goImage);

            itemLayout.Children.Add(contentLayout);

            // The separator is the second child of the vertical item layout, so it sits under the
            // whole content row.
            var separator = new BoxView();
            separator.SetDynamicResource(VisualElement.StyleProperty, "ListSeparatorBoxView");
            itemLayout.Children.Add(separator);

            cell.View = itemLayout;
            return cell;
        }
    }
}
