/*
 * Builds the data template for each row of the selected-items list in the hierarchical-list field.
 * A row shows the item's name and a delete button. The button takes its text and command from the
 * BindingContext of GridViewSelectedItems, and passes the row's own item as the command parameter.
 * Font sizes and colours are dynamic resources, so they follow changes to the resource dictionary.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Evrovo.Xamarin.Shared.Views.Cases.FieldTypes
{
    public partial class FieldType_HierarchicalList : FieldTypeBase
    {
        DataTemplate CreateSelectedItemTemplate()
        {
            // The factory lambda runs once per row, so each row gets its own views. One view
            // cannot be shared across rows, because an element can have only one parent.
            return new DataTemplate(() =>
            {
                var nameLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(5, 0, 0, 0)
                };
                // The path is resolved against the row's item.
                nameLabel.SetBinding(Label.TextProperty, "name");
                nameLabel.SetDynamicResource(Label.FontSizeProperty, "Font20");
                nameLabel.SetDynamicResource(Label.TextColorProperty, "Black");

                var deleteButton = new Button
                {
                    HorizontalOptions = LayoutOptions.End,
                    WidthRequest = 120,
                    HeightRequest = 59,
                    VerticalOptions = LayoutOptions.Center
                };
                // The row's BindingContext is the item, so the text and command are reached
                // through the list's BindingContext by naming GridViewSelectedItems as the binding
                // source.
                deleteButton.SetBinding(Button.TextProperty, new Binding("BindingContext.Translations.Delete", source: GridViewSelectedItems));
                deleteButton.SetDynamicResource(Button.FontSizeProperty, "Font14");
                deleteButton.SetDynamicResource(VisualElement.BackgroundColorProperty, "Grey700");
                deleteButton.SetDynamicResource(Button.TextColorProperty, "White");
                deleteButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.SelectListItemCommand", source: GridViewSelectedItems));
                // The "." path passes the whole item to the command.
                deleteButton.SetBinding(Button.CommandParameterProperty, ".");

                var separator = new BoxView
                {
                    HeightRequest = 0.5,
                    VerticalOptions = LayoutOptions.End,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                separator.SetDynamicResource(VisualElement.BackgroundColorProperty, "Grey700");

                // The fixed height of 80 holds the inner row and the separator: the button's 59
                // plus 2×10 padding is 79, and the separator adds 0.5, for 79.5 in total.
                var row = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    HeightRequest = 80,
                    VerticalOptions = LayoutOptions.Start,
                    Spacing = 0,
                    Padding = new Thickness(0),
                    Children = {
                        new StackLayout
                        {
                            Orientation = StackOrientation.Horizontal,
                            VerticalOptions = LayoutOptions.FillAndExpand,
                            Spacing = 0,
                            Padding = new Thickness(10),
                            Margin = new Thickness(0),
                            Children = {
                                nameLabel,
                                deleteButton
                            }
                        },
                        separator
                    }
                };
                row.SetDynamicResource(VisualElement.BackgroundColorProperty, "Grey200");

                return row;
            });
        }
    }
}
