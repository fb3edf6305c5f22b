/*
 * Builds in code the template for one row of the list field: a tappable StackLayout whose look is
 * driven by triggers. The triggers bind to the row item's Selected, IsOtherViz, IsGPSSuggestion
 * and name values, and to MultiSelect on the List element's BindingContext. In single-select mode
 * a selected row shows a blue background, white text and a white location icon. In multi-select
 * mode a checked or unchecked checkbox image shows the state instead. Each row holds a content
 * stack (checkbox, name, location icon) followed by a separator.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace Evrovo.Xamarin.Shared.Views.Cases.FieldTypes
{
    [XamlFilePath("Views\\Cases\\FieldTypes\\FieldType_List.xaml")]
    public partial class FieldType_List : FieldTypeBase
    {
        /// <summary>
        /// MultiSelect is read from the List element's BindingContext, not the row's, so every row
        /// follows the list-wide mode; each call builds a new Binding for the trigger that uses it.
        /// </summary>
        private Binding MultiSelectBinding()
        {
            return new Binding("BindingContext.MultiSelect", source: List);
        }

        private View CreateListItem()
        {
            var item = new StackLayout
            {
                BackgroundColor = Color.Transparent
            };
            item.SetDynamicResource(VisualElement.StyleProperty, "ListItemStackLayout");

            var tap = new TapGestureRecognizer();
            // The row's BindingContext is the item itself, so the command has to be resolved
            // through List to reach the context that owns SelectListItemCommand.
            tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.SelectListItemCommand", source: List));
            // The "." path passes the whole row item as the command parameter.
            tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            item.GestureRecognizers.Add(tap);

            // Only when the item is both IsOtherViz and Selected does the row request a height of
            // 60; once either value turns false the trigger reverts the height.
            item.Triggers.Add(new MultiTrigger(typeof(StackLayout))
            {
                Conditions =
                {
                    new BindingCondition { Binding = new Binding("IsOtherViz"), Value = true },
                    new BindingCondition { Binding = new Binding("Selected"), Value = true }
                },
                Setters =
                {
                    new Setter { Property = VisualElement.HeightRequestProperty, Value = 60d }
                }
            });

            // Single-select highlight: the blue background applies only while Selected is true and
            // MultiSelect is false.
            item.Triggers.Add(new MultiTrigger(typeof(StackLayout))
            {
                Conditions =
                {
                    new BindingCondition { Binding = new Binding("Selected"), Value = true },
                    new BindingCondition { Binding = MultiSelectBinding(), Value = false }
                },
                Setters =
                {
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = new DynamicResource("Blue") }
                }
            });

            var content = new StackLayout();
            content.SetDynamicResource(VisualElement.StyleProperty, "listContentStackLayout");

            var checkBoxImage = new Image();
            checkBoxImage.SetDynamicResource(VisualElement.StyleProperty, "listItemImage");
            // In single-select mode the checkbox is hidden entirely.
            checkBoxImage.Triggers.Add(new DataTrigger(typeof(Image))
            {
                Binding = MultiSelectBinding(),
                Value = false,
                Setters =
                {
                    new Setter { Property = VisualElement.IsVisibleProperty, Value = false }
                }
            });
            // The two multi-select triggers pick the checkbox picture from Selected. If Selected
            // is neither true nor false, neither trigger matches and no picture is set by them.
            checkBoxImage.Triggers.Add(new MultiTrigger(typeof(Image))
            {
                Conditions =
                {
                    new BindingCondition { Binding = new Binding("Selected"), Value = true },
                    new BindingCondition { Binding = MultiSelectBinding(), Value = true }
                },
                Setters =
                {
                    new Setter { Property = Image.SourceProperty, Value = ImageSource.FromFile("CheckBoxSelected.png") }
                }
            });
            checkBoxImage.Triggers.Add(new MultiTrigger(typeof(Image))
            {
                Conditions =
                {
                    new BindingCondition { Binding = new Binding("Selected"), Value = false },
                    new BindingCondition { Binding = MultiSelectBinding(), Value = true }
                },
                Setters =
                {
                    new Setter { Property = Image.SourceProperty, Value = ImageSource.FromFile("CheckBoxUnSelected.png") }
                }
            });
            content.Children.Add(checkBoxImage);

            var nameLabel = new Label();
            nameLabel.SetDynamicResource(VisualElement.StyleProperty, "listItemLabel");
            nameLabel.SetBinding(Label.TextProperty, new Binding("name"));
            // Bold applies whenever the row is selected, in either mode.
            nameLabel.Triggers.Add(new DataTrigger(typeof(Label))
            {
                Binding = new Binding("Selected"),
                Value = true,
                Setters =
                {
                    new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold }
                }
            });
            // White text is only set in single-select mode, where it sits on the blue selected
            // background.
            nameLabel.Triggers.Add(new MultiTrigger(typeof(Label))
            {
                Conditions =
                {
                    new BindingCondition { Binding = new Binding("Selected"), Value = true },
                    new BindingCondition { Binding = MultiSelectBinding(), Value = false }
                },
                Setters =
                {
                    new Setter { Property = Label.TextColorProperty, Value = new DynamicResource("White") }
                }
            });
            // In single-select mode the checkbox is hidden, so this 5-unit left margin keeps the
            // name off the row's edge.
            nameLabel.Triggers.Add(new DataTrigger(typeof(Label))
            {
                Binding = MultiSelectBinding(),
                Value = false,
                Setters =
                {
                    new Setter { Property = View.MarginProperty, Value = new Thickness(5, 0, 0, 0) }
                }
            });
            content.Children.Add(nameLabel);

            var locationImage = new Image
            {
                Source = ImageSource.FromFile("LocationIcon.png")
            };
            locationImage.SetDynamicResource(VisualElement.StyleProperty, "locationImage");
            // The location icon shows only for items flagged as GPS suggestions.
            locationImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsGPSSuggestion"));
            // When single-select highlighting is active, the icon switches to its white version so
            // it stays visible on the blue background.
            locationImage.Triggers.Add(new MultiTrigger(typeof(Image))
            {
                Conditions =
                {
                    new BindingCondition { Binding = new Binding("Selected"), Value = true },
                    new BindingCondition { Binding = MultiSelectBinding(), Value = false }
                },
                Setters =
                {
                    new Setter { Property = Image.SourceProperty, Value = ImageSource.FromFile("LocationIconWhite.png") }
                }
            });
            content.Children.Add(locationImage);

            item.Children.Add(content);

            var separator = new BoxView();
            separator.SetDynamicResource(VisualElement.StyleProperty, "ListSeparatorBoxView");
            // The separator is hidden under the same IsOtherViz and Selected pair that raises the
            // row height to 60.
            separator.Triggers.Add(new MultiTrigger(typeof(BoxView))
            {
                Conditions =
                {
                    new BindingCondition { Binding = new Binding("IsOtherViz"), Value = true },
                    new BindingCondition { Binding = new Binding("Selected"), Value = true }
                },
                Setters =
                {
                    new Setter { Property = VisualElement.IsVisibleProperty, Value = false }
                }
            });
            item.Children.Add(separator);

            // The row is returned unattached; the caller is responsible for placing it in a
            // layout.
            return item;
        }
    }
}
