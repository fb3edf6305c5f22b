/*
 * Builds one card field's view in code: a vertical white panel with a header label for FieldName,
 * then either a one-column GridView listing Values or an HtmlLabel showing HtmlValue. The IsHtml
 * flag on the bound item picks between the two: the trigger hides the grid, and the label's
 * visibility follows the same flag. The bindings name no source, so they resolve against whatever
 * binding context the returned layout receives.
 */
using Evrovo.Xamarin.Shared.Controls;
using Evrovo.Xamarin.Shared.Converters;
using Evrovo.Xamarin.Shared.Navigation;
using LabelHtml.Forms.Plugin.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Evrovo.Xamarin.Shared.Views.Cards
{
    public partial class CardInfo : ContentPage, INavigationParameters
    {
        private object LoadFieldTemplate()
        {
            var layout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(10, 10, 10, 10),
                Spacing = 0
            };
            // A dynamic resource lookup by key, so the background follows later changes to the
            // "White" resource.
            layout.SetDynamicResource(VisualElement.BackgroundColorProperty, "White");

            var header = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 0
            };

            var fieldNameLabel = new Label();
            fieldNameLabel.SetDynamicResource(VisualElement.StyleProperty, "cardFieldNameLabel");
            fieldNameLabel.VerticalOptions = LayoutOptions.CenterAndExpand;
            fieldNameLabel.SetBinding(Label.TextProperty, "FieldName");
            header.Children.Add(fieldNameLabel);
            layout.Children.Add(header);

            var grid = new GridView { StyleId = "Grid" };
            grid.SetBinding(GridView.ItemsSourceProperty, "Values");
            // One column with automatic tile height stacks each value as a full-width row sized to
            // its content.
            grid.SetValue(GridView.MaxColumnsProperty, 1);
            grid.SetValue(GridView.TileAutoHeightProperty, true);
            grid.SetValue(global::Xamarin.Forms.Layout.PaddingProperty, new Thickness(0));
            grid.SetValue(View.MarginProperty, new Thickness(0));
            grid.SetValue(Grid.ColumnSpacingProperty, 0d);
            grid.SetValue(Grid.RowSpacingProperty, 0d);

            // Fires when IsHtml matches "True" and sets IsVisible to false, so the grid and the
            // HtmlLabel are not shown together.
            var htmlTrigger = new DataTrigger(typeof(GridView))
            {
                Binding = new Binding("IsHtml"),
                Value = "True"
            };
            htmlTrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = false });
            grid.Triggers.Add(htmlTrigger);

            // The page's Resources must already hold a "ValueTemplate" entry when this runs.
            grid.SetValue(GridView.ItemTemplateProperty, Resources["ValueTemplate"]);
            layout.Children.Add(grid);

            var htmlLabel = new HtmlLabel();
            htmlLabel.SetDynamicResource(VisualElement.StyleProperty, "cardFieldValueHtmlLabel");
            htmlLabel.SetBinding(Label.TextProperty, "HtmlValue");
            htmlLabel.SetBinding(VisualElement.IsVisibleProperty, "IsHtml");
            htmlLabel.AutomationId = "HtmlLabel";
            layout.Children.Add(htmlLabel);

            return layout;
        }
    }
}
