using System;
using System.Collections.Generic;
using Evrovo.Xamarin.Shared.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using StackLayout = Xamarin.Forms.StackLayout;
using DynamicResource = Xamarin.Forms.Internals.DynamicResource;

namespace Evrovo.Xamarin.Shared.Controls
{
    public partial class TopBar : ContentView
    {
        private TopBar TopBarContentView;
        private StackLayout topBarStack;
        private StackLayout colorStack;
        private MR.Gestures.StackLayout hamburger;
        private MR.Gestures.StackLayout backButton;
        private MR.Gestures.StackLayout closeButton;
        private StyleableSearchBar searchBar;
        private MR.Gestures.Label titleBar;
        private MR.Gestures.StackLayout searchImage;
        private MR.Gestures.StackLayout favoriteImage;
        private MR.Gestures.StackLayout linkButton;
        private Image linkButtonImage;
        private MR.Gestures.StackLayout sendImage;
        private MR.Gestures.StackLayout saveImage;
        private MR.Gestures.StackLayout HelpImage;
        private MR.Gestures.StackLayout customButton;
        private Image customButtonImage;
        private MoreButton moreButton;
        private ContentView ExtraContentView;
        private StackLayout SearchNextPrevious;
        private Image PreviousImage;
        private Image NextImage;
        private ListView Suggestions;

        #region bindable properties

        // Not built: TopBar.cs holds the constructor and the SearchBar property (a SearchBar, not a Grid),
        // TopBar.xaml.cs the SearchBar_TextChanged handler; GetTopBarButtons uses TopBarButton types that exist nowhere.
#if false
        public Grid SearchBar { get; set; }

        public TopBar()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Handles TextChanged from the search bar. It is async void but awaits nothing, so it runs
        /// to completion synchronously.
        /// </summary>
        async void SearchBar_TextChanged(System.Object sender, TextChangedEventArgs e)
        {
            // Shows the close button only while the search text is non-empty, so clearing the text
            // also hides it. A null Text would throw here.
            if (searchBar.Text.Length > 0)
            {
                closeButton.IsVisible = true;
                closeButton.IsEnabled = true;
            }
            else
            {
                closeButton.IsVisible = false;
                closeButton.IsEnabled = false;
            }
        }

        /// <summary>
        /// Lists the buttons currently visible, left-side ones first, in layout order. Hidden
        /// buttons are left out rather than returned with Visible = false, so an empty list means
        /// no button is visible.
        /// </summary>
        public IList<TopBarButton> GetTopBarButtons()
        {
            List<TopBarButton> buttonList = new List<TopBarButton>();

            if (hamburger.IsVisible) buttonList.Add(new TopBarButton() { Location = TopBarButtonLocationRelativeToTitle.Left, Type = TopBarButtonType.Hamburger, Visible = true });
            if (backButton.IsVisible) buttonList.Add(new TopBarButton() { Location = TopBarButtonLocationRelativeToTitle.Left, Type = TopBarButtonType.Back, Visible = true });
            if (closeButton.IsVisible) buttonList.Add(new TopBarButton() { Location = TopBarButtonLocationRelativeToTitle.Right, Type = TopBarButtonType.Close, Visible = true });
            if (searchImage.IsVisible) buttonList.Add(new TopBarButton() { Location = TopBarButtonLocationRelativeToTitle.Right, Type = TopBarButtonType.Search, Visible = true });
            if (favoriteImage.IsVisible) buttonList.Add(new TopBarButton() { Location = TopBarButtonLocationRelativeToTitle.Right, Type = TopBarButtonType.Favorite, Visible = true });
            if (linkButton.IsVisible) buttonList.Add(new TopBarButton() { Location = TopBarButtonLocationRelativeToTitle.Right, Type = TopBarButtonType.Link, Visible = true });
            if (sendImage.IsVisible) buttonList.Add(new TopBarButton() { Location = TopBarButtonLocationRelativeToTitle.Right, Type = TopBarButtonType.Send, Visible = true });
            if (saveImage.IsVisible) buttonList.Add(new TopBarButton() { Location = TopBarButtonLocationRelativeToTitle.Right, Type = TopBarButtonType.Save, Visible = true });
            if (HelpImage.IsVisible) buttonList.Add(new TopBarButton() { Location = TopBarButtonLocationRelativeToTitle.Right, Type = TopBarButtonType.Help, Visible = true });
            if (customButton.IsVisible) buttonList.Add(new TopBarButton() { Location = TopBarButtonLocationRelativeToTitle.Right, Type = TopBarButtonType.Custom, Visible = true });
            if (moreButton.IsVisible) buttonList.Add(new TopBarButton() { Location = TopBarButtonLocationRelativeToTitle.Right, Type = TopBarButtonType.More, Visible = true });
            // The match navigation strip counts as a right-side button although it sits below the
            // bar, not in the row.
            if (SearchNextPrevious.IsVisible) buttonList.Add(new TopBarButton() { Location = TopBarButtonLocationRelativeToTitle.Right, Type = TopBarButtonType.MatchHighlighting, Visible = true });

            return buttonList;
        }
#endif

        #region Hamburger related stuff

        public event EventHandler OnHamburgerClicked;

        /// <summary>
        /// Raises the event with this control as sender, not the tapped layout.
        /// </summary>
        private void OnHamburger(object s, EventArgs e)
        {
            OnHamburgerClicked?.Invoke(this, EventArgs.Empty);
        }

        #endregion

        #region Back button related stuff

        public event EventHandler OnBackClicked;

        #endregion
        #region Close button related stuff

        public event EventHandler OnCloseClicked;

        #endregion

        #region Search button related stuff

        public event EventHandler OnSearchClicked;

        private async void OnSearch(object s, EventArgs e)
        {
            OnSearchClicked?.Invoke(this, EventArgs.Empty);
        }

        #endregion

        #region Favorite button related

        public event EventHandler OnFavoriteClicked;

        #endregion

        #region Link button related

        public event EventHandler OnLinkClicked;

        #endregion

        #region Send button related

        public event EventHandler OnSendClicked;

        #endregion

        #region Save button related

        public event EventHandler OnSaveClicked;

        #endregion

        #region Help button related

        public event EventHandler OnHelpClicked;

        #endregion

        #region Custom button related

        public event EventHandler OnCustomClicked;

        #endregion
        #region ExtraContentStuff

        public event EventHandler OnExtraContentOpened;

        #endregion

        #region Next Previous (Match highlighting) button handling

        public event EventHandler OnPreviousMatch;

        public event EventHandler OnNextMatch;

        #endregion
        #endregion

        /// <summary>
        /// Builds the visual tree in code. The styles must be in Resources before any child looks
        /// them up by key through SetDynamicResource.
        /// </summary>
        private void InitializeComponent()
        {
            TopBarContentView = this;

            var resources = new ResourceDictionary();

            var topBarStackStyle = new Style(typeof(StackLayout));
            topBarStackStyle.Setters.Add(CreateSetter(View.MarginProperty, new Thickness(0)));
            topBarStackStyle.Setters.Add(CreateSetter(VisualElement.HeightRequestProperty, 60d));
            topBarStackStyle.Setters.Add(CreateSetter(global::Xamarin.Forms.Layout.PaddingProperty, new Thickness(0)));
            topBarStackStyle.Setters.Add(CreateSetter(VisualElement.BackgroundColorProperty, new DynamicResource("BaseColor")));
            topBarStackStyle.Setters.Add(CreateSetter(View.HorizontalOptionsProperty, LayoutOptions.FillAndExpand));
            topBarStackStyle.Setters.Add(CreateSetter(View.VerticalOptionsProperty, LayoutOptions.FillAndExpand));
            resources.Add("topBarStack", topBarStackStyle);

            var suggestionsListStyle = new Style(typeof(ListView));
            suggestionsListStyle.Setters.Add(CreateSetter(VisualElement.BackgroundColorProperty, new DynamicResource("White")));
            resources.Add("suggestionsList", suggestionsListStyle);

            resources.Add("searchImageSize", CreateImageSizeStyle(20d));
            resources.Add("searchImage", CreatePaddingStyle(new Thickness(15, 15, 15, 15)));
            resources.Add("favoriteImageSize", CreateImageSizeStyle(18d));
            resources.Add("favoriteImage", CreatePaddingStyle(new Thickness(0, 15, 0, 15)));
            resources.Add("referenceImageSize", CreateImageSizeStyle(23d));
            resources.Add("referenceImage", CreatePaddingStyle(new Thickness(15, 15, 15, 15)));
            resources.Add("sendImageSize", CreateImageSizeStyle(20d));
            resources.Add("sendImage", CreatePaddingStyle(new Thickness(15, 15, 15, 15)));
            resources.Add("customButtonImageSize", CreateImageSizeStyle(20d));
            resources.Add("customButtonImage", CreatePaddingStyle(new Thickness(15, 15, 15, 15)));
            resources.Add("saveImageSize", CreateImageSizeStyle(20d));
            resources.Add("saveImage", CreatePaddingStyle(new Thickness(15, 15, 15, 15)));
            resources.Add("helpImageSize", CreateImageSizeStyle(23d));
            resources.Add("helpImage", CreatePaddingStyle(new Thickness(15, 15, 15, 15)));

            var buttonLayoutStyle = new Style(typeof(StackLayout));
            buttonLayoutStyle.Setters.Add(CreateSetter(global::Xamarin.Forms.Layout.PaddingProperty, new OnPlatform<Thickness>
            {
                iOS = new Thickness(10, 15, 10, 15),
                Android = new Thickness(20, 15, 20, 15)
            }));
            resources.Add("buttonLayout", buttonLayoutStyle);

            var searchBarLabelStyle = new Style(typeof(Grid));
            searchBarLabelStyle.Setters.Add(CreateSetter(View.HorizontalOptionsProperty, LayoutOptions.FillAndExpand));
            searchBarLabelStyle.Setters.Add(CreateSetter(View.VerticalOptionsProperty, LayoutOptions.FillAndExpand));
            searchBarLabelStyle.Setters.Add(CreateSetter(global::Xamarin.Forms.Layout.PaddingProperty, new OnPlatform<Thickness>
            {
                iOS = new Thickness(-10, 0, 0, 0),
                Android = new Thickness(-25, 0, 0, 0)
            }));
            resources.Add("searchBarLabel", searchBarLabelStyle);

            var titleBarStyle = new Style(typeof(Label));
            titleBarStyle.Setters.Add(CreateSetter(Label.TextColorProperty, new DynamicResource("White")));
            titleBarStyle.Setters.Add(CreateSetter(Label.FontSizeProperty, new DynamicResource("Font20")));
            titleBarStyle.Setters.Add(CreateSetter(View.MarginProperty, new OnPlatform<Thickness>
            {
                iOS = new Thickness(10, 0, 5, 0),
                Android = new Thickness(10, 0, 5, 0)
            }));
            resources.Add("titleBar", titleBarStyle);

            resources.Add("backButton", CreateImageSizeStyle(18d));
            resources.Add("PreviousMatchImage", CreateMatchImageStyle());
            resources.Add("NextMatchImage", CreateMatchImageStyle());

            var searchNextPreviousStyle = new Style(typeof(StackLayout));
            searchNextPreviousStyle.Setters.Add(CreateSetter(VisualElement.BackgroundColorProperty, new DynamicResource("GreySemiTransparent")));
            resources.Add("SearchNextPrevious", searchNextPreviousStyle);

            Padding = new Thickness(0);
            Margin = new Thickness(0);
            SetValue(SafeAreaPaddingEffect.SafeDirectionsProperty, Directions.Top);
            Effects.Add(new SafeAreaPaddingEffect());
            Resources = resources;

            topBarStack = new StackLayout { HorizontalOptions = LayoutOptions.FillAndExpand };
            topBarStack.SetValue(SafeAreaPaddingEffect.SafeDirectionsProperty, Directions.Right | Directions.Left);
            topBarStack.Effects.Add(new SafeAreaPaddingEffect());

            var topBarStackLayout = new StackLayout { AutomationId = "TopBarStackLayout" };
            topBarStackLayout.SetDynamicResource(VisualElement.StyleProperty, "topBarStack");

            colorStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0)
            };
            // Set once colorStack exists: OnPropertyChanged passes the colour on to it.
            SetDynamicResource(VisualElement.BackgroundColorProperty, "BaseColor");

            hamburger = CreateButtonLayout(LayoutOptions.Start, "buttonLayout", "HamburgerMenu");
            hamburger.Children.Add(CreateButtonImage("HamburgerButton.png", "hamburger"));
            colorStack.Children.Add(hamburger);

            backButton = CreateButtonLayout(LayoutOptions.Start, "buttonLayout", "BackButton");
            backButton.Children.Add(CreateButtonImage("BackButton.png", "backButton"));
            colorStack.Children.Add(backButton);

            closeButton = CreateButtonLayout(LayoutOptions.Start, "buttonLayout", "CloseButton");
            closeButton.Children.Add(CreateButtonImage("CloseButton.png", "backButton"));
            colorStack.Children.Add(closeButton);

            var titleGrid = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            titleGrid.SetDynamicResource(VisualElement.StyleProperty, "searchBarLabel");

            searchBar = new StyleableSearchBar
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                IsVisible = false,
                IsEnabled = false,
                WidthRequest = 1,
                AutomationId = "SearchBar"
            };
            searchBar.SetDynamicResource(global::Xamarin.Forms.SearchBar.FontSizeProperty, "Font16");
            searchBar.TextChanged += SearchBar_TextChanged;
            titleGrid.Children.Add(searchBar);

            titleBar = new MR.Gestures.Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                LineBreakMode = LineBreakMode.TailTruncation,
                AutomationId = "TitleBar"
            };
            titleBar.SetDynamicResource(VisualElement.StyleProperty, "titleBar");
            titleBar.SetValue(MaxLinesEffect.MaxLinesProperty, 2);
            titleBar.SetValue(MaxLinesEffect.EllipsisMaxLinesProperty, 3);
            titleBar.SetValue(MaxLinesEffect.EllipsisFontSizeProperty, 14);
            titleBar.Effects.Add(new MaxLinesEffect());
            titleGrid.Children.Add(titleBar);

            colorStack.Children.Add(titleGrid);

            searchImage = CreateButtonLayout(LayoutOptions.End, "searchImage", "SearchButton");
            searchImage.Children.Add(CreateButtonImage("SearchButton_white.png", "searchImageSize"));
            colorStack.Children.Add(searchImage);

            favoriteImage = CreateButtonLayout(LayoutOptions.End, "favoriteImage", "FavoriteButton");
            favoriteImage.Children.Add(CreateButtonImage("FavoriteButton_white.png", "favoriteImageSize"));
            colorStack.Children.Add(favoriteImage);

            linkButton = CreateButtonLayout(LayoutOptions.EndAndExpand, "referenceImage", "ReferenceButton");
            linkButtonImage = new Image();
            linkButtonImage.SetDynamicResource(VisualElement.StyleProperty, "referenceImageSize");
            linkButton.Children.Add(linkButtonImage);
            colorStack.Children.Add(linkButton);

            sendImage = CreateButtonLayout(LayoutOptions.EndAndExpand, "sendImage", "SendButton");
            sendImage.Children.Add(CreateButtonImage("SendButton.png", "sendImageSize"));
            colorStack.Children.Add(sendImage);

            saveImage = CreateButtonLayout(LayoutOptions.EndAndExpand, "saveImage", "SaveButton");
            saveImage.Children.Add(CreateButtonImage("AcceptIcon.png", "saveImageSize"));
            colorStack.Children.Add(saveImage);

            HelpImage = CreateButtonLayout(LayoutOptions.Start, "helpImage", "HelpButton");
            HelpImage.Children.Add(CreateButtonImage("helpIconFilled.png", "helpImageSize"));
            colorStack.Children.Add(HelpImage);

            customButton = CreateButtonLayout(LayoutOptions.EndAndExpand, "customButtonImage", "Custombutton");
            customButtonImage = new Image();
            customButtonImage.SetDynamicResource(VisualElement.StyleProperty, "customButtonImageSize");
            customButton.Children.Add(customButtonImage);
            colorStack.Children.Add(customButton);

            moreButton = new MoreButton
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                AutomationId = "MoreButtonTopBar"
            };
            colorStack.Children.Add(moreButton);

            ExtraContentView = new ContentView();
            colorStack.Children.Add(ExtraContentView);

            topBarStackLayout.Children.Add(colorStack);
            topBarStack.Children.Add(topBarStackLayout);

            SearchNextPrevious = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                IsVisible = false
            };
            AbsoluteLayout.SetLayoutFlags(SearchNextPrevious, AbsoluteLayoutFlags.XProportional);
            AbsoluteLayout.SetLayoutBounds(SearchNextPrevious, new Rectangle(0.5, 60, 100, 40));
            SearchNextPrevious.SetDynamicResource(VisualElement.StyleProperty, "SearchNextPrevious");
            SearchNextPrevious.SetValue(SafeAreaPaddingEffect.SafeDirectionsProperty, Directions.Top);
            SearchNextPrevious.SetValue(SafeAreaPaddingEffect.UseAbsolutePositioningProperty, true);
            SearchNextPrevious.Effects.Add(new SafeAreaPaddingEffect());

            var searchMatchStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Orientation = StackOrientation.Horizontal,
                Spacing = 0,
                AutomationId = "SearchMatchStackLayout"
            };

            var previousStack = CreateMatchLayout("PreviousStackLayout", "GoToPreviousMatchCommand");
            PreviousImage = new Image { Source = "Search_PreviousMatch.png" };
            PreviousImage.SetDynamicResource(VisualElement.StyleProperty, "PreviousMatchImage");
            previousStack.Children.Add(PreviousImage);
            searchMatchStack.Children.Add(previousStack);

            var nextStack = CreateMatchLayout("NextStackLayout", "GoToNextMatchCommand");
            NextImage = new Image { Source = "Search_NextMatch.png" };
            NextImage.SetDynamicResource(VisualElement.StyleProperty, "NextMatchImage");
            nextStack.Children.Add(NextImage);
            searchMatchStack.Children.Add(nextStack);

            SearchNextPrevious.Children.Add(searchMatchStack);
            topBarStack.Children.Add(SearchNextPrevious);

            Suggestions = new ListView
            {
                IsVisible = false,
                AutomationId = "SuggestionsListView"
            };
            Suggestions.SetDynamicResource(VisualElement.StyleProperty, "suggestionsList");
            AbsoluteLayout.SetLayoutFlags(Suggestions, AbsoluteLayoutFlags.WidthProportional);
            AbsoluteLayout.SetLayoutBounds(Suggestions, new Rectangle(0, 60, 1, 0));
            Suggestions.ItemTemplate = CreateSuggestionItemTemplate();
            topBarStack.Children.Add(Suggestions);

            Content = topBarStack;
        }

        private static Setter CreateSetter(BindableProperty property, object value)
        {
            return new Setter { Property = property, Value = value };
        }

        private static Style CreateImageSizeStyle(double size)
        {
            var style = new Style(typeof(Image));
            style.Setters.Add(CreateSetter(VisualElement.WidthRequestProperty, size));
            style.Setters.Add(CreateSetter(VisualElement.HeightRequestProperty, size));
            return style;
        }

        private static Style CreatePaddingStyle(Thickness padding)
        {
            var style = new Style(typeof(StackLayout));
            style.Setters.Add(CreateSetter(global::Xamarin.Forms.Layout.PaddingProperty, padding));
            return style;
        }

        private static Style CreateMatchImageStyle()
        {
            var style = new Style(typeof(Image));
            style.Setters.Add(CreateSetter(VisualElement.WidthRequestProperty, 40d));
            style.Setters.Add(CreateSetter(VisualElement.HeightRequestProperty, 40d));
            style.Setters.Add(CreateSetter(View.HorizontalOptionsProperty, LayoutOptions.CenterAndExpand));
            style.Setters.Add(CreateSetter(View.VerticalOptionsProperty, LayoutOptions.FillAndExpand));
            return style;
        }

        private static MR.Gestures.StackLayout CreateButtonLayout(LayoutOptions horizontalOptions, string styleKey, string automationId)
        {
            var layout = new MR.Gestures.StackLayout
            {
                HorizontalOptions = horizontalOptions,
                VerticalOptions = LayoutOptions.Center,
                AutomationId = automationId
            };
            layout.SetDynamicResource(VisualElement.StyleProperty, styleKey);
            return layout;
        }

        private static Image CreateButtonImage(string source, string styleKey)
        {
            var image = new Image { Source = source };
            image.SetDynamicResource(VisualElement.StyleProperty, styleKey);
            return image;
        }

        /// <summary>
        /// Builds one previous/next tap target of 50 by 40 units, sized to hold the 40 by 40 match
        /// image.
        /// </summary>
        private StackLayout CreateMatchLayout(string automationId, string commandPath)
        {
            var layout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = 50,
                HeightRequest = 40,
                AutomationId = automationId
            };
            var tapGesture = new TapGestureRecognizer();
            // Binds the tap to a command property looked up by name on this control. No such
            // property appears in the class body here, so the binding only works if the name
            // exists on the TopBar.
            tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(commandPath, source: this));
            layout.GestureRecognizers.Add(tapGesture);
            return layout;
        }
    }
}
