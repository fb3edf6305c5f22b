/*
 * Builds this field's view in code: a scanned-card list with busy indicator above Add and Remove
 * buttons, whose visibility and column spans follow the bound counts and MultiSelect.
 */
using System.Timers;
using Evrovo.Xamarin.Shared.Controls;
using Evrovo.Xamarin.Shared.Converters;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.BehaviorsPack;
using Xamarin.Forms.Xaml;
using ZXing.Net.Mobile.Forms;
using DynamicResource = Xamarin.Forms.Internals.DynamicResource;

namespace Evrovo.Xamarin.Shared.Views.Cases.FieldTypes
{
    public partial class FieldType_IData : FieldTypeBase
    {
        private ListView SelectedCardsListView;

        /// <summary>
        /// Triggers compare bound values as strings: a ScannedCards.Count of "0" hides the list and
        /// Remove, and lets Add span both columns.
        /// </summary>
        private void InitializeComponent()
        {
            var itemTappedConverter = new ItemTappedEventArgsToTappedItemConverter();

            var photoButtonStyle = new Style(typeof(StackLayout))
            {
                Setters =
                {
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = new DynamicResource("Grey300") },
                    new Setter { Property = VisualElement.HeightRequestProperty, Value = 75d },
                    new Setter { Property = View.MarginProperty, Value = new Thickness(0) }
                }
            };

            var photoSeparatorStyle = new Style(typeof(StackLayout))
            {
                BasedOn = photoButtonStyle,
                Setters =
                {
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = new DynamicResource("Grey400") }
                }
            };

            var buttonLabelStyle = new Style(typeof(Label))
            {
                Setters =
                {
                    new Setter { Property = Label.TextColorProperty, Value = new DynamicResource("Grey700") },
                    new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.CenterAndExpand },
                    new Setter { Property = Label.FontSizeProperty, Value = new DynamicResource("Font12") }
                }
            };

            var buttonContentStackStyle = new Style(typeof(StackLayout))
            {
                Setters =
                {
                    new Setter { Property = StackLayout.OrientationProperty, Value = StackOrientation.Vertical },
                    new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand },
                    new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.CenterAndExpand }
                }
            };

            var buttonImageStyle = new Style(typeof(Image))
            {
                Setters =
                {
                    new Setter { Property = VisualElement.WidthRequestProperty, Value = 32d },
                    new Setter { Property = VisualElement.HeightRequestProperty, Value = 32d },
                    new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.CenterAndExpand }
                }
            };

            var addPhotoLabelStyle = new Style(typeof(Label))
            {
                Setters =
                {
                    new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.CenterAndExpand },
                    new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.CenterAndExpand },
                    new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center },
                    new Setter { Property = Label.FontSizeProperty, Value = new DynamicResource("Font20") },
                    new Setter { Property = Label.TextColorProperty, Value = new DynamicResource("Grey300") },
                    new Setter { Property = VisualElement.IsVisibleProperty, Value = false }
                }
            };

            var widgetListViewStyle = new Style(typeof(ListView))
            {
                Setters =
                {
                    new Setter { Property = ListView.RowHeightProperty, Value = 80 },
                    new Setter { Property = ListView.HasUnevenRowsProperty, Value = false },
                    new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.CenterAndExpand },
                    new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.FillAndExpand },
                    new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand },
                    new Setter { Property = ListView.SeparatorVisibilityProperty, Value = SeparatorVisibility.None }
                }
            };

            var listItemStackLayoutStyle = new Style(typeof(StackLayout))
            {
                Setters =
                {
                    new Setter { Property = VisualElement.HeightRequestProperty, Value = 80d },
                    new Setter { Property = StackLayout.OrientationProperty, Value = StackOrientation.Vertical },
                    new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.FillAndExpand },
                    new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand },
                    new Setter { Property = StackLayout.SpacingProperty, Value = 0d }
                }
            };

            var listContentStackLayoutStyle = new Style(typeof(StackLayout))
            {
                Setters =
                {
                    new Setter { Property = VisualElement.HeightRequestProperty, Value = 70d },
                    new Setter { Property = StackLayout.OrientationProperty, Value = StackOrientation.Horizontal },
                    new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.CenterAndExpand },
                    new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand },
                    new Setter { Property = StackLayout.SpacingProperty, Value = 0d }
                }
            };

            var listItemImageStyle = new Style(typeof(Image))
            {
                Setters =
                {
                    new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.CenterAndExpand },
                    new Setter { Property = VisualElement.HeightRequestProperty, Value = 20d },
                    new Setter { Property = VisualElement.WidthRequestProperty, Value = 20d },
                    new Setter { Property = View.MarginProperty, Value = new Thickness(30, 0, 30, 0) }
                }
            };

            var listItemLabelStyle = new Style(typeof(Label))
            {
                Setters =
                {
                    new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Center },
                    new Setter { Property = Label.FontSizeProperty, Value = new DynamicResource("Font20") },
                    new Setter { Property = Label.TextColorProperty, Value = new DynamicResource("Black") },
                    new Setter { Property = View.MarginProperty, Value = new Thickness(15, 0, 5, 0) }
                }
            };

            var listSeparatorBoxViewStyle = new Style(typeof(BoxView))
            {
                Setters =
                {
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = new DynamicResource("Grey700") },
                    new Setter { Property = VisualElement.HeightRequestProperty, Value = 0.5 },
                    new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.End },
                    new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand }
                }
            };

            var cardItemImageStyle = new Style(typeof(Image))
            {
                Setters =
                {
                    new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.CenterAndExpand },
                    new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.Start },
                    new Setter { Property = View.MarginProperty, Value = new Thickness(15, 7, 0, 7) },
                    new Setter { Property = VisualElement.WidthRequestProperty, Value = 60d },
                    new Setter { Property = VisualElement.HeightRequestProperty, Value = 60d }
                }
            };

            Resources = new ResourceDictionary
            {
                { "StreamToImageSource", new StreamToImageSourceConverter() },
                { "ItemTappedEventArgsToTappedItemConverter", itemTappedConverter },
                { "Null", new NullConverter() },
                { "NotNull", new NotNullConverter() },
                { "InvertBoolean", new InvertBooleanConverter() },
                { "Base64ToImageSource", new Base64ToImageSourceConverter() },
                { "PhotoButton", photoButtonStyle },
                { "PhotoSeparator", photoSeparatorStyle },
                { "ButtonLabel", buttonLabelStyle },
                { "ButtonContentStack", buttonContentStackStyle },
                { "ButtonImage", buttonImageStyle },
                { "AddPhotoLabel", addPhotoLabelStyle },
                { "widgetListView", widgetListViewStyle },
                { "ListItemStackLayout", listItemStackLayoutStyle },
                { "listContentStackLayout", listContentStackLayoutStyle },
                { "listItemImage", listItemImageStyle },
                { "listItemLabel", listItemLabelStyle },
                { "ListSeparatorBoxView", listSeparatorBoxViewStyle },
                { "CardItemImage", cardItemImageStyle }
            };

            // Selected cards list
            SelectedCardsListView = new ListView
            {
                SelectionMode = ListViewSelectionMode.None,
                IsVisible = true
            };
            SelectedCardsListView.SetBinding(ListView.ItemsSourceProperty, "ScannedCards");
            SelectedCardsListView.SetDynamicResource(VisualElement.StyleProperty, "widgetListView");
            SelectedCardsListView.Triggers.Add(new DataTrigger(typeof(ListView))
            {
                Binding = new Binding("ScannedCards.Count"),
                Value = "0",
                Setters = { new Setter { Property = VisualElement.IsVisibleProperty, Value = false } }
            });

            var itemTappedBehavior = new EventToCommandBehavior();
            itemTappedBehavior.SetValue(EventToCommandBehavior.EventNameProperty, "ItemTapped");
            itemTappedBehavior.SetBinding(EventToCommandBehavior.CommandProperty, "SelectCardCommand");
            itemTappedBehavior.EventArgsConverter = itemTappedConverter;
            SelectedCardsListView.Behaviors.Add(itemTappedBehavior);

            SelectedCardsListView.ItemTemplate = new DataTemplate(CreateSelectedCardCell);

            var busyIndicator = new ActivityIndicator
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            busyIndicator.SetDynamicResource(ActivityIndicator.ColorProperty, "BaseColor");
            busyIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsBusy");
            busyIndicator.SetBinding(VisualElement.IsVisibleProperty, "IsBusy");

            var listStack = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            listStack.Children.Add(SelectedCardsListView);
            listStack.Children.Add(busyIndicator);

            // Add button
            var addImage = new Image { Source = ImageSource.FromFile("AddIcon.png") };
            addImage.SetDynamicResource(VisualElement.StyleProperty, "ButtonImage");

            var addLabel = new Label { LineBreakMode = LineBreakMode.NoWrap };
            addLabel.SetBinding(Label.TextProperty, "AddCardOfTypeText");
            addLabel.SetDynamicResource(VisualElement.StyleProperty, "ButtonLabel");

            var addContent = new StackLayout();
            addContent.SetDynamicResource(VisualElement.StyleProperty, "ButtonContentStack");
            addContent.Children.Add(addImage);
            addContent.Children.Add(addLabel);

            var addButton = new StackLayout();
            Grid.SetColumn(addButton, 0);
            Grid.SetRow(addButton, 0);
            addButton.SetDynamicResource(VisualElement.StyleProperty, "PhotoButton");
            addButton.Triggers.Add(new DataTrigger(typeof(StackLayout))
            {
                Binding = new Binding("ScannedCards.Count"),
                Value = "0",
                Setters = { new Setter { Property = Grid.ColumnSpanProperty, Value = 2 } }
            });
            addButton.Triggers.Add(new MultiTrigger(typeof(StackLayout))
            {
                Conditions =
                {
                    new BindingCondition { Binding = new Binding("MultiSelect"), Value = "False" },
                    new BindingCondition { Binding = new Binding("ScannedCards.Count"), Value = "1" }
                },
                Setters = { new Setter { Property = VisualElement.IsVisibleProperty, Value = false } }
            });
            var addTap = new TapGestureRecognizer();
            addTap.SetBinding(TapGestureRecognizer.CommandProperty, "AddCardCommand");
            addButton.GestureRecognizers.Add(addTap);
            addButton.Children.Add(addContent);

            // Remove button
            var removeImage = new Image { Source = ImageSource.FromFile("iconRemove.png") };
            removeImage.SetDynamicResource(VisualElement.StyleProperty, "ButtonImage");

            var removeLabel = new Label { LineBreakMode = LineBreakMode.NoWrap };
            removeLabel.SetBinding(Label.TextProperty, "RemoveCardOfTypeText");
            removeLabel.SetDynamicResource(VisualElement.StyleProperty, "ButtonLabel");

            var removeContent = new StackLayout();
            removeContent.SetDynamicResource(VisualElement.StyleProperty, "ButtonContentStack");
            removeContent.Triggers.Add(new MultiTrigger(typeof(StackLayout))
            {
                Conditions =
                {
                    new BindingCondition { Binding = new Binding("SelectedCards.Count"), Value = "0" },
                    new BindingCondition { Binding = new Binding("MultiSelect"), Value = "True" }
                },
                Setters =
                {
                    new Setter { Property = VisualElement.OpacityProperty, Value = 0.4 },
                    new Setter { Property = Grid.ColumnSpanProperty, Value = 2 }
                }
            });
            removeContent.Children.Add(removeImage);
            removeContent.Children.Add(removeLabel);

            var removeButton = new StackLayout();
            Grid.SetColumn(removeButton, 1);
            Grid.SetRow(removeButton, 0);
            removeButton.SetDynamicResource(VisualElement.StyleProperty, "PhotoButton");
            removeButton.Triggers.Add(new DataTrigger(typeof(StackLayout))
            {
                Binding = new Binding("ScannedCards.Count"),
                Value = "0",
                Setters = { new Setter { Property = VisualElement.IsVisibleProperty, Value = false } }
            });
            removeButton.Triggers.Add(new MultiTrigger(typeof(StackLayout))
            {
                Conditions =
                {
                    new BindingCondition { Binding = new Binding("MultiSelect"), Value = "False" },
                    new BindingCondition { Binding = new Binding("ScannedCards.Count"), Value = "1" }
                },
                Setters =
                {
                    new Setter { Property = Grid.ColumnProperty, Value = 0 },
                    new Setter { Property = Grid.ColumnSpanProperty, Value = 2 }
                }
            });
            var removeTap = new TapGestureRecognizer();
            removeTap.SetBinding(TapGestureRecognizer.CommandProperty, "RemoveSelectedScannedCardsCommand");
            removeButton.GestureRecognizers.Add(removeTap);
            removeButton.Children.Add(removeContent);

            var buttonGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                ColumnSpacing = 0,
                RowSpacing = 0,
                RowDefinitions = { new RowDefinition { Height = GridLength.Auto } },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                }
            };
            buttonGrid.Children.Add(addButton);
            buttonGrid.Children.Add(removeButton);

            var buttonBar = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.End
            };
            buttonBar.Triggers.Add(new DataTrigger(typeof(StackLayout))
            {
                Binding = new Binding("IsInitializing"),
                Value = "true",
                Setters = { new Setter { Property = VisualElement.IsVisibleProperty, Value = false } }
            });
            buttonBar.Children.Add(buttonGrid);

            var root = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                Spacing = 0
            };
            root.Children.Add(listStack);
            root.Children.Add(buttonBar);

            Content = root;
        }
    }
}
