using System;
using Evrovo.Xamarin.Shared.Controls;
using Evrovo.Xamarin.Shared.Converters;
using Evrovo.Xamarin.Shared.Navigation;
using Evrovo.Xamarin.Shared.ViewModels.Cards;
using Xamarin.Forms;
using Xamarin.Forms.BehaviorsPack;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace Evrovo.Xamarin.Shared.Views.Cards
{
    public partial class SearchCardInCardFile : ContentPage, INavigationParameters
    {
        private StyleableSearchBar SearchBar;
        private ListView SelectableCardListView;

        // Not built: the constructor and the ItemSelected handler are SearchCardInCardFile.xaml.cs's.
#if false
        public SearchCardInCardFile()
        {
            InitializeComponent();
        }

        void ItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
            // Clearing the selection right away keeps rows from staying highlighted and lets the
            // same card be tapped again; picking a card goes through the ItemTapped behavior bound
            // to SelectCardCommand.
            SelectableCardListView.SelectedItem = null;
        }
#endif

        /// <summary>
        /// Builds the page in code.
        /// </summary>
        private void InitializeComponent()
        {
            var tappedItemConverter = new ItemTappedEventArgsToTappedItemConverter();

            var resources = new ResourceDictionary();
            resources.Add("ItemTappedEventArgsToTappedItemConverter", tappedItemConverter);
            resources.Add("Base64ToImageSource", new Base64ToImageSourceConverter());
            resources.Add("SearchBarStackLayout", new Style(typeof(StackLayout))
            {
                Setters =
                {
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = new DynamicResource("DarkBaseColor") },
                    new Setter { Property = VisualElement.HeightRequestProperty, Value = 60d }
                }
            });
            resources.Add("SearchBar", new Style(typeof(global::Xamarin.Forms.SearchBar))
            {
                Setters =
                {
                    new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand },
                    new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.CenterAndExpand },
                    new Setter { Property = VisualElement.HeightRequestProperty, Value = 50d },
                    new Setter { Property = global::Xamarin.Forms.SearchBar.FontSizeProperty, Value = new DynamicResource("Font16") },
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.Transparent }
                }
            });
            resources.Add("widgetListView", new Style(typeof(ListView))
            {
                Setters =
                {
                    new Setter { Property = ListView.RowHeightProperty, Value = 80 },
                    new Setter { Property = ListView.HasUnevenRowsProperty, Value = false },
                    new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.CenterAndExpand },
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = new DynamicResource("Grey100") },
                    new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.CenterAndExpand },
                    new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand },
                    new Setter { Property = ListView.SeparatorVisibilityProperty, Value = SeparatorVisibility.None }
                }
            });
            resources.Add("ListItemStackLayout", new Style(typeof(StackLayout))
            {
                Setters =
                {
                    new Setter { Property = StackLayout.OrientationProperty, Value = StackOrientation.Vertical },
                    new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.FillAndExpand },
                    new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand },
                    new Setter { Property = StackLayout.SpacingProperty, Value = 0d },
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = new DynamicResource("White") }
                }
            });
            resources.Add("listItemImage", new Style(typeof(Image))
            {
                Setters =
                {
                    new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.CenterAndExpand },
                    new Setter { Property = VisualElement.HeightRequestProperty, Value = 20d },
                    new Setter { Property = VisualElement.WidthRequestProperty, Value = 20d },
                    new Setter { Property = View.MarginProperty, Value = new Thickness(10, 0, 10, 0) }
                }
            });
            resources.Add("CardItemImage", new Style(typeof(Image))
            {
                Setters =
                {
                    new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.CenterAndExpand },
                    new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.Start },
                    new Setter { Property = View.MarginProperty, Value = new Thickness(15, 7, 0, 7) },
                    new Setter { Property = VisualElement.WidthRequestProperty, Value = 60d },
                    new Setter { Property = VisualElement.HeightRequestProperty, Value = 60d }
                }
            });
            resources.Add("CardItemLabel", new Style(typeof(Label))
            {
                Setters =
                {
                    new Setter { Property = Label.FontSizeProperty, Value = new DynamicResource("Font20") },
                    new Setter { Property = Label.TextColorProperty, Value = new DynamicResource("Grey800") },
                    new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Center },
                    new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.Start },
                    new Setter { Property = View.MarginProperty, Value = new Thickness(15, 0, 5, 0) }
                }
            });
            resources.Add("GoButtonImage", new Style(typeof(Image))
            {
                Setters =
                {
                    new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.End },
                    new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Center },
                    new Setter { Property = VisualElement.HeightRequestProperty, Value = 30d },
                    new Setter { Property = VisualElement.WidthRequestProperty, Value = 30d },
                    new Setter { Property = View.MarginProperty, Value = new Thickness(0, 0, 10, 0) },
                    new Setter { Property = Image.SourceProperty, Value = ImageSource.FromFile("GoButton.png") }
                }
            });
            resources.Add("ListSeparatorBoxView", new Style(typeof(BoxView))
            {
                Setters =
                {
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = new DynamicResource("Grey700") },
                    new Setter { Property = VisualElement.HeightRequestProperty, Value = 0.5 },
                    new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.End },
                    new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand }
                }
            });
            resources.Add("ActivityIndicator", new Style(typeof(ActivityIndicator))
            {
                Setters =
                {
                    new Setter { Property = ActivityIndicator.ColorProperty, Value = new DynamicResource("BaseColor") },
                    new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.CenterAndExpand },
                    new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.CenterAndExpand },
                    new Setter { Property = VisualElement.WidthRequestProperty, Value = 50d },
                    new Setter { Property = VisualElement.HeightRequestProperty, Value = 50d }
                }
            });
            resources.Add("listContentStackLayout", new Style(typeof(StackLayout))
            {
                Setters =
                {
                    new Setter { Property = StackLayout.OrientationProperty, Value = StackOrientation.Horizontal },
                    new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.CenterAndExpand },
                    new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand },
                    new Setter { Property = StackLayout.SpacingProperty, Value = 0d },
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = new DynamicResource("White") }
                }
            });
            Resources = resources;

            var page = new StackLayout { Spacing = 0 };

            var topBar = new TopBar();
            topBar.SetValue(TopBar.VisibleElementsProperty, TopBar.Elements.Title | TopBar.Elements.CloseButton);
            topBar.SetBinding(TopBar.TitleProperty, "CardFile.plural_name");
            topBar.SetBinding(TopBar.BackCommandProperty, "GoBackCommand");
            topBar.SetDynamicResource(VisualElement.BackgroundColorProperty, "DarkBaseColor");
            topBar.SetBinding(TopBar.SaveCommandProperty, "ConfirmCommand");
            topBar.Triggers.Add(new DataTrigger(typeof(TopBar))
            {
                Binding = new Binding("MultiSelect"),
                Value = "true",
                Setters =
                {
                    new Setter
                    {
                        Property = TopBar.VisibleElementsProperty,
                        Value = TopBar.Elements.Title | TopBar.Elements.CloseButton | TopBar.Elements.SaveButton
                    }
                }
            });
            page.Children.Add(topBar);

            var searchBarLayout = new StackLayout { Padding = new Thickness(5) };
            searchBarLayout.SetDynamicResource(VisualElement.StyleProperty, "SearchBarStackLayout");

            SearchBar = new StyleableSearchBar();
            SearchBar.SetDynamicResource(VisualElement.StyleProperty, "SearchBar");
            SearchBar.SetBinding(global::Xamarin.Forms.SearchBar.SearchCommandProperty, "SearchCardsCommand");
            SearchBar.SetBinding(global::Xamarin.Forms.SearchBar.TextProperty, "SearchText");
            SearchBar.SetDynamicResource(global::Xamarin.Forms.SearchBar.CancelButtonColorProperty, "White");
            SearchBar.SetBinding(global::Xamarin.Forms.SearchBar.PlaceholderProperty, "SearchInCardFileText");
            Color searchTextColor = new OnPlatform<Color> { Android = Color.White, iOS = Color.DarkGray };
            SearchBar.PlaceholderColor = searchTextColor;
            SearchBar.TextColor = searchTextColor;
            searchBarLayout.Children.Add(SearchBar);
            page.Children.Add(searchBarLayout);

            var body = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            var searchTipFrame = new Frame
            {
                IsVisible = false,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                Margin = new Thickness(10, 35, 10, 10)
            };
            searchTipFrame.Triggers.Add(new MultiTrigger(typeof(Frame))
            {
                Conditions =
                {
                    new BindingCondition { Binding = new Binding("IsBusy"), Value = "False" },
                    new BindingCondition { Binding = new Binding("SearchQueryResult"), Value = "None" }
                },
                Setters =
                {
                    new Setter { Property = VisualElement.IsVisibleProperty, Value = true }
                }
            });
            var searchTipLayout = new AbsoluteLayout();
            var searchTipLabel = new Label();
            searchTipLabel.SetBinding(Label.TextProperty, "SearchTipText");
            searchTipLabel.SetDynamicResource(VisualElement.StyleProperty, "noItemsTitle");
            AbsoluteLayout.SetLayoutBounds(searchTipLabel, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(searchTipLabel, AbsoluteLayoutFlags.SizeProportional);
            searchTipLayout.Children.Add(searchTipLabel);
            var searchTipImage = new Image { Source = "iconSearchFill.png" };
            searchTipImage.SetDynamicResource(VisualElement.StyleProperty, "noItemsTitleImage");
            AbsoluteLayout.SetLayoutBounds(searchTipImage, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(searchTipImage, AbsoluteLayoutFlags.SizeProportional);
            searchTipLayout.Children.Add(searchTipImage);
            searchTipFrame.Content = searchTipLayout;
            body.Children.Add(searchTipFrame);

            var noResultFrame = new Frame
            {
                IsVisible = false,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                Margin = new Thickness(10, 35, 10, 10)
            };
            noResultFrame.Triggers.Add(new DataTrigger(typeof(Frame))
            {
                Binding = new Binding("SearchQueryResult"),
                Value = "NoResult",
                Setters =
                {
                    new Setter { Property = VisualElement.IsVisibleProperty, Value = true }
                }
            });
            var noResultLayout = new AbsoluteLayout();
            var noResultLabel = new Label();
            noResultLabel.SetBinding(Label.TextProperty, "Translations.SearchNoResult");
            noResultLabel.SetDynamicResource(VisualElement.StyleProperty, "noItemsTitle");
            AbsoluteLayout.SetLayoutBounds(noResultLabel, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(noResultLabel, AbsoluteLayoutFlags.SizeProportional);
            noResultLayout.Children.Add(noResultLabel);
            var noResultImage = new Image { Source = "icon.png" };
            noResultImage.SetDynamicResource(VisualElement.StyleProperty, "noItemsTitleImage");
            AbsoluteLayout.SetLayoutBounds(noResultImage, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(noResultImage, AbsoluteLayoutFlags.SizeProportional);
            noResultLayout.Children.Add(noResultImage);
            noResultFrame.Content = noResultLayout;
            body.Children.Add(noResultFrame);

            var resultLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0,
                IsVisible = false
            };
            resultLayout.Triggers.Add(new DataTrigger(typeof(StackLayout))
            {
                Binding = new Binding("SearchQueryResult"),
                Value = "Success",
                Setters =
                {
                    new Setter { Property = VisualElement.IsVisibleProperty, Value = true }
                }
            });

            SelectableCardListView = new ListView();
            SelectableCardListView.SetBinding(ItemsView<Cell>.ItemsSourceProperty, "FoundCardsForLookup");
            SelectableCardListView.SetDynamicResource(VisualElement.StyleProperty, "widgetListView");
            SelectableCardListView.ItemSelected += ItemSelected;
            var cardTappedBehavior = new EventToCommandBehavior();
            cardTappedBehavior.SetValue(EventToCommandBehavior.EventNameProperty, "ItemTapped");
            cardTappedBehavior.SetBinding(EventToCommandBehavior.CommandProperty, "SelectCardCommand");
            cardTappedBehavior.EventArgsConverter = tappedItemConverter;
            SelectableCardListView.Behaviors.Add(cardTappedBehavior);
            SelectableCardListView.ItemTemplate = new DataTemplate(LoadDataTemplate);
            resultLayout.Children.Add(SelectableCardListView);
            body.Children.Add(resultLayout);

            var busyLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            busyLayout.SetBinding(VisualElement.IsVisibleProperty, "IsBusy");
            var busyIndicator = new ActivityIndicator();
            busyIndicator.SetDynamicResource(VisualElement.StyleProperty, "ActivityIndicator");
            busyIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsBusy");
            busyIndicator.SetBinding(VisualElement.IsVisibleProperty, "IsBusy");
            busyLayout.Children.Add(busyIndicator);
            body.Children.Add(busyLayout);

            page.Children.Add(body);

            Content = page;
        }
    }
}
