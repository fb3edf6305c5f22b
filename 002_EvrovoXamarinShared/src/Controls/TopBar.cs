/*
 * Builds a reusable top bar for Xamarin.Forms pages whose buttons, title and search bar are shown
 * or hidden from the VisibleElements flag set. Bindable properties carry commands, images and
 * search settings in, and OnPropertyChanged copies each change onto the child controls declared in
 * the XAML part of this partial class. Taps on the gesture-enabled buttons first try a bound
 * command and otherwise fall back to the ITopBarExecutor. Searches from the search bar or from a
 * tapped suggestion go through PerformSearch, which trims the text and hands it to the executor or
 * to PerformSearchCommand. OpenSearchBar swaps the search button and title for the search bar and
 * slides it in before focusing it.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Evrovo.Xamarin.Shared.Dependencies;
using Evrovo.Xamarin.Shared.Dependencies.Interfaces;
using Evrovo.Xamarin.Shared.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Evrovo.Xamarin.Shared.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class TopBar : ContentView
    {
        #region Private Fields

        /// <summary>
        /// Callbacks stored by SetLinkButtonAction and SetSendImageAction; both start out null
        /// until those methods are called.
        /// </summary>
        private Action _linkButtonAction;
        private Action _sendImageAction;

        /// <summary>
        /// Set to true by OpenSearchBar; the ShowNextPreviousButtons handler uses it so the next
        /// and previous buttons appear only once the search bar has been expanded.
        /// </summary>
        private bool _searchButtonExpanded;
        /// <summary>
        /// Holds the VisibleElements flags as they were just before OpenSearchBar replaced them.
        /// </summary>
        private TopBar.Elements _originalVisibleElements;
        private ITopBarExecutor _executor;

        /// <summary>
        /// Non-null only while the endless rotation on the custom button image is running, so it
        /// doubles as the "already rotating" flag that keeps the animation from being committed
        /// twice.
        /// </summary>
        private Animation _customButtonImageRotateAnimation;

        #endregion Private Fields

        #region BindableProperties

        public string CustomButtonImage
        {
            get { return (string)GetValue(CustomButtonImageProperty); }
            set { SetValue(CustomButtonImageProperty, value); }
        }

        public bool CustomButtonImageRotating
        {
            get { return (bool)GetValue(CustomButtonImageRotatingProperty); }
            set { SetValue(CustomButtonImageRotatingProperty, value); }
        }

        public ICommand CustomButtonCommand
        {
            get { return (ICommand)GetValue(CustomButtonCommandProperty); }
            set { SetValue(CustomButtonCommandProperty, value); }
        }

        public ICommand LinkButtonCommand
        {
            get { return (ICommand)GetValue(LinkButtonCommandProperty); }
            set { SetValue(LinkButtonCommandProperty, value); }
        }

        public string LinkButtonImage
        {
            get { return (string)GetValue(LinkButtonImageProperty); }
            set { SetValue(LinkButtonImageProperty, value); }
        }

        public string SearchBarPlaceHolderText
        {
            get { return (string)GetValue(SearchBarPlaceHolderTextProperty); }
            set { SetValue(SearchBarPlaceHolderTextProperty, value); }
        }

        public bool SearchBarEnabled
        {
            get { return (bool)GetValue(SearchBarEnabledProperty); }
            set { SetValue(SearchBarEnabledProperty, value); }
        }

        public ICommand GoToPreviousMatchCommand
        {
            get { return (ICommand)GetValue(GoToPreviousMatchCommandProperty); }
            set { SetValue(GoToPreviousMatchCommandProperty, value); }
        }

        public ICommand GoToNextMatchCommand
        {
            get { return (ICommand)GetValue(GoToNextMatchCommandProperty); }
            set { SetValue(GoToNextMatchCommandProperty, value); }
        }

        public bool ShowNextPreviousButtons
        {
            get { return (bool)GetValue(ShowNextPreviousButtonsProperty); }
            set { SetValue(ShowNextPreviousButtonsProperty, value); }
        }

        public bool ShowSuggestions
        {
            get { return (bool)GetValue(ShowSuggestionsProperty); }
            set { SetValue(ShowSuggestionsProperty, value); }
        }

        public string[] SearchQueriesWithResults
        {
            get { return (string[])GetValue(SearchQueriesWithResultsProperty); }
            set { SetValue(SearchQueriesWithResultsProperty, value); }
        }

        public double SuggestionsStartY
        {
            get { return (double)GetValue(SuggestionsStartYProperty); }
            set { SetValue(SuggestionsStartYProperty, value); }
        }

        public string SearchText
        {
            get { return (string)GetValue(SearchTextProperty); }
            set { SetValue(SearchTextProperty, value); }
        }

        public int MoreButtonPopupWidth
        {
            get { return (int)GetValue(MoreButtonPopupWidthProperty); }
            set { SetValue(MoreButtonPopupWidthProperty, value); }
        }

        public IEnumerable<MoreButton.MoreOption> MoreOptions
        {
            get { return (IEnumerable<MoreButton.MoreOption>)GetValue(MoreOptionsProperty); }
            set { SetValue(MoreOptionsProperty, value); }
        }

        /// <summary>
        /// Walks up the parent chain and returns the nearest AbsoluteLayout ancestor, or null when
        /// no ancestor is one.
        /// </summary>
        public AbsoluteLayout AbsoluteLayoutParent
        {
            get
            {
                Element parent = Parent;
                while (parent != null && parent as AbsoluteLayout == null)
                {
                    parent = parent.Parent;
                }
                return parent as AbsoluteLayout;
            }
        }

        /// <summary>
        /// Not a bindable property: reads and writes go straight to the Content of the
        /// ExtraContentView child.
        /// </summary>
        public View ExtraContent
        {
            get
            {
                return ExtraContentView.Content;
            }
            set
            {
                ExtraContentView.Content = value;
            }
        }

        public ICommand SendCommand
        {
            get { return (ICommand)GetValue(SendCommandProperty); }
            set { SetValue(SendCommandProperty, value); }
        }

        public ICommand SaveCommand
        {
            get { return (ICommand)GetValue(SaveCommandProperty); }
            set { SetValue(SaveCommandProperty, value); }
        }

        /// <summary>
        /// Raised by the current SaveCommand; re-queries CanExecute(null) so the save button's look
        /// and hit-testing follow the command state.
        /// </summary>
        private void SaveCommand_Value_CanExecuteChanged(object sender, EventArgs e)
        {
            SetSaveButtonEnabled(SaveCommand.CanExecute(null));
        }

        public ICommand BackCommand
        {
            get { return (ICommand)GetValue(BackCommandProperty); }
            set { SetValue(BackCommandProperty, value); }
        }

        public ICommand HelpCommand
        {
            get { return (ICommand)GetValue(HelpCommandProperty); }
            set { SetValue(HelpCommandProperty, value); }
        }

        public ICommand HamburgerCommand
        {
            get { return (ICommand)GetValue(HamburgerCommandProperty); }
            set { SetValue(HamburgerCommandProperty, value); }
        }

        public ICommand RemoveSearchSuggestionCommand
        {
            get { return (ICommand)GetValue(RemoveSearchSuggestionCommandProperty); }
            set { SetValue(RemoveSearchSuggestionCommandProperty, value); }
        }

        public ICommand PerformSearchCommand
        {
            get { return (ICommand)GetValue(PerformSearchCommandProperty); }
            set { SetValue(PerformSearchCommandProperty, value); }
        }

        /// <summary>
        /// Plain field-backed property; unlike the executor constructor, setting it here does not
        /// pass the executor on to the more button.
        /// </summary>
        public ITopBarExecutor Executor
        {
            get
            {
                return _executor;
            }
            set
            {
                _executor = value;
            }
        }

        #endregion BindableProperties

        #region Property Changes

        /// <summary>
        /// Reacts by name to changes of the bindable properties and forwards each value to the
        /// matching child control, so values set through bindings reach the XAML elements too.
        /// </summary>
        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == nameof(BackgroundColor))
            {
                colorStack.BackgroundColor = BackgroundColor;
            }

            if (propertyName == nameof(SearchBarEnabled))
            {
                searchBar.IsEnabled = SearchBarEnabled;
            }

            if (propertyName == nameof(SearchBarPlaceHolderText))
            {
                searchBar.Placeholder = SearchBarPlaceHolderText;
            }

            if (propertyName == nameof(Title))
            {
                // With no hamburger, back or close button on the left, the title gets a 30 unit
                // left margin; this branch only ever sets it and never clears it.
                if (!hamburger.IsVisible && !backButton.IsVisible && !closeButton.IsVisible)
                {
                    Thickness margin = titleBar.Margin;
                    margin.Left = 30;
                    titleBar.Margin = margin;
                }
                titleBar.Text = Title;
            }

            // Handles VisibleElements changes that come through SetValue or a binding, which skip
            // the CLR setter's own UpdateElements call.
            if (propertyName == nameof(VisibleElements))
            {
                UpdateElements();
            }

            // OnPropertyChanging has already unsubscribed the old command, so only the new one is
            // listening here; the save button state is applied at once rather than waiting for the
            // first CanExecuteChanged.
            if (propertyName == nameof(this.SaveCommand) && SaveCommand != null)
            {
                SaveCommand.CanExecuteChanged += SaveCommand_Value_CanExecuteChanged;
                SetSaveButtonEnabled(SaveCommand.CanExecute(null));
            }

            if (propertyName == nameof(ShowNextPreviousButtons))
            {
                // Showing the next and previous buttons needs the search bar expanded and
                // non-empty SearchText (null counts as empty); hiding them takes effect right
                // away.
                if (ShowNextPreviousButtons)
                {
                    if (_searchButtonExpanded && (SearchText ?? "") != "")
                    {
                        SearchNextPrevious.IsVisible = true;
                    }
                }
                else
                {
                    SearchNextPrevious.IsVisible = false;
                }
            }

            if (propertyName == nameof(LinkButtonImage))
            {
                SetLinkButtonImageSource();
            }
            if (propertyName == nameof(CustomButtonImage))
            {
                SetCustomButtonImageSource();
            }
            if (propertyName == nameof(CustomButtonImageRotating))
            {
                SetCustomButtonImageRotating();
            }
        }

        #region CustomButtonImage

        /// <summary>
        /// Starts the rotation only when none is running and, when turned off, aborts it by its
        /// animation name and puts the image back to 0 degrees.
        /// </summary>
        private void SetCustomButtonImageRotating()
        {
            if (CustomButtonImageRotating)
            {
                if (_customButtonImageRotateAnimation == null)
                {
                    _customButtonImageRotateAnimation = StartAnimation();
                }
            }
            else
            {
                if (_customButtonImageRotateAnimation != null)
                {
                    customButtonImage.AbortAnimation("RotateCustomButton");
                    _customButtonImageRotateAnimation = null;
                    customButtonImage.Rotation = 0;
                }
            }
        }

        /// <summary>
        /// Turns the image from 0 to 360 degrees in 3000 ms, stepping every 16 ms, and the repeat
        /// callback always returns true, so it loops one turn every three seconds until aborted
        /// under the name "RotateCustomButton".
        /// </summary>
        private Animation StartAnimation()
        {
            Animation animation = new Animation(x => customButtonImage.Rotation = x,
                            0,
                            360);

            animation.Commit(customButtonImage, "RotateCustomButton",
                rate: 16,
                length: 3000,
                repeat: () => true);

            return animation;
        }


        private void SetCustomButtonImageSource()
        {
            customButtonImage.Source = CustomButtonImage;
        }

        #endregion CustomButtonImage


        private void SetLinkButtonImageSource()
        {
            linkButtonImage.Source = LinkButtonImage;
        }

        /// <summary>
        /// Runs before the new SaveCommand is stored, so SaveCommand still returns the outgoing
        /// command; detaching here keeps a replaced command from changing the save button later.
        /// </summary>
        protected override void OnPropertyChanging([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanging(propertyName);
            if (propertyName == nameof(SaveCommand))
            {
                if (SaveCommand != null)
                {
                    SaveCommand.CanExecuteChanged -= SaveCommand_Value_CanExecuteChanged;
                }
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// The setter calls UpdateElements straight after SetValue so that code which assigns the
        /// property updates the child visibility immediately.
        /// </summary>
        public TopBar.Elements VisibleElements
        {
            get { return (TopBar.Elements)GetValue(VisibleElementsProperty); }
            set
            {
                SetValue(VisibleElementsProperty, value);
                UpdateElements();
            }
        }

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        /// <summary>
        /// TitleBar, SearchBar, MoreButton and FavoriteImage expose the XAML children so host pages
        /// can reach them directly.
        /// </summary>
        public Label TitleBar
        {
            get { return titleBar; }
        }

        public SearchBar SearchBar
        {
            get { return searchBar; }
        }

        public MoreButton MoreButton
        {
            get { return moreButton; }
        }

        public StackLayout FavoriteImage
        {
            get { return favoriteImage; }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Runs the parameterless constructor first so the XAML children exist, then stores the
        /// executor and gives it to the more button as well.
        /// </summary>
        public TopBar(ITopBarExecutor executor) : this()
        {
            this._executor = executor;
            this.MoreButton.Executor = _executor;
        }

        public TopBar()
        {
            // InitializeComponent must come first, because UpdateElements and all the handler
            // wiring below use the named XAML children.
            this.InitializeComponent();
            this.UpdateElements();

            // Each tappable element gets the same pattern: Down and Up dim and restore it, and
            // both Tapping and LongPressed go to one handler, so a long press acts like a tap.
            hamburger.Down += this.ButtonDown;
            hamburger.Up += this.ButtonUp;
            hamburger.Tapping += this.Hamburger_Tapped;
            hamburger.LongPressed += this.Hamburger_Tapped;

            backButton.Down += this.ButtonDown;
            backButton.Up += this.ButtonUp;
            backButton.Tapping += this.BackButton_Tapped;
            backButton.LongPressed += this.BackButton_Tapped;

            closeButton.Down += this.ButtonDown;
            closeButton.Up += this.ButtonUp;
            closeButton.Tapping += this.BackButton_Tapped;
            closeButton.LongPressed += this.BackButton_Tapped;

            this.SearchBar.Unfocused += this.SearchBar_Unfocused;
            // Pressing search on the keyboard runs PerformSearch, the same path a tapped
            // suggestion takes.
            this.SearchBar.SearchCommand = new Command(PerformSearch);

            searchImage.Down += this.ButtonDown;
            searchImage.Up += this.ButtonUp;
            searchImage.Tapping += this.SearchButton_Tapped;
            searchImage.LongPressed += this.SearchButton_Tapped;

            linkButton.Down += this.ButtonDown;
            linkButton.Up += this.ButtonUp;
            linkButton.Tapping += this.LinkButton_Tapped;
            linkButton.LongPressed += this.LinkButton_Tapped;

            sendImage.Down += this.ButtonDown;
            sendImage.Up += this.ButtonUp;
            sendImage.Tapping += this.SendImage_Tapped;
            sendImage.LongPressed += this.SendImage_Tapped;

            saveImage.Down += this.ButtonDown;
            saveImage.Up += this.ButtonUp;
            saveImage.Tapping += this.SaveImage_Tapped;
            saveImage.LongPressed += this.SaveImage_Tapped;

            customButton.Down += this.ButtonDown;
            customButton.Up += this.ButtonUp;
            customButton.Tapping += this.CustomButton_Tapped;
            customButton.LongPressed += this.CustomButton_Tapped;

            this.HelpImage.Down += this.ButtonDown;
            this.HelpImage.Up += this.ButtonUp;
            this.HelpImage.Tapping += this.HelpImage_Tapped;
            this.HelpImage.LongPressed += this.HelpImage_Tapped;

            titleBar.Tapping += this.ShowTitle_Tapped;
            titleBar.LongPressed += this.ShowTitle_Tapped;

            // The search bar styling comes from a platform dependency resolved through
            // DependencyFactory.
            var searchBoxStyler = DependencyFactory.GetDependency<ISearchBoxStyler>();
            searchBoxStyler.styleSearchBar(this.searchBar);
            // Suggestions starts with an empty list, fixed row height and an effect attached to
            // stop scrolling; choosing a row goes to SuggestionSelected.
            Suggestions.ItemsSource = new List<Suggestion>();
            Suggestions.RowHeight = Constants.SUGGESTIONHEIGHT;
            Suggestions.ItemSelected += SuggestionSelected;
            Suggestions.Effects.Add(new NoScrollListViewEffect());

            moreButton.IconOpacity = 1;
            moreButton.IconSize = 25;
            moreButton.IconURL = "MoreButton_white.png";
            // Source is this control, so the more button follows this bar's MoreOptions and
            // MoreButtonPopupWidth one way, whatever its BindingContext is.
            this.MoreButton.SetBinding(MoreButton.MoreOptionsProperty, new Binding { Mode = BindingMode.OneWay, Path = "MoreOptions", Source = this });
            this.MoreButton.SetBinding(MoreButton.PopupWidthProperty, new Binding { Mode = BindingMode.OneWay, Path = "MoreButtonPopupWidth", Source = this });

            // Pulls a tall, large-font title up: for example height 40 and font size 24 gives a
            // top margin of -8, while height 30 or font size 18 gives 0.
            titleBar.SizeChanged += (object sender, EventArgs e) =>
            {
                Thickness labelMargin = titleBar.Margin;
                if (titleBar.Height > 35 && titleBar.FontSize > 20)
                {
                    labelMargin.Top = -8;
                }
                else
                {
                    labelMargin.Top = 0;
                }
                titleBar.Margin = labelMargin;
            };

            // Applies the image properties once, since their values at construction time have not
            // passed through OnPropertyChanged.
            this.SetLinkButtonImageSource();
            this.SetCustomButtonImageSource();
        }

        #endregion

        #region Instance Helper Methods

        /// <summary>
        /// A disabled save button is drawn at half opacity and made input transparent so taps pass
        /// through it instead of reaching its handlers.
        /// </summary>
        private void SetSaveButtonEnabled(bool enabled)
        {
            if (enabled)
            {
                saveImage.InputTransparent = false;
                saveImage.Opacity = 1;
            }
            else
            {
                saveImage.InputTransparent = true;
                saveImage.Opacity = 0.5;
            }
        }

        /// <summary>
        /// A null selection, as when the selection is cleared, is ignored; otherwise the suggestion
        /// text is copied into the search bar and searched like typed input.
        /// </summary>
        private void SuggestionSelected(object sender, SelectedItemChangedEventArgs e)
        {
            Suggestion tapped = e.SelectedItem as Suggestion;
            if (tapped == null)
            {
                return;
            }
            this.SearchBar.Text = tapped.Text;
            this.PerformSearch();
        }

        /// <summary>
        /// A null text becomes empty, and empty or whitespace-only text stops here, leaving the
        /// suggestions as they are; otherwise "  foo " is trimmed to "foo" in the bar itself before
        /// dispatch and the suggestions are hidden.
        /// </summary>
        private void PerformSearch()
        {
            if (this.SearchBar.Text == null)
            {
                this.SearchBar.Text = "";
            }
            if (!string.IsNullOrWhiteSpace(this.SearchBar.Text))
            {
                this.SearchBar.Text = this.SearchBar.Text.Trim();


                // When no executor is set, PerformSearchCommand receives the trimmed text, when
                // it is bound (CardDocument binds none: its search is the web view's find).
                if (this._executor == null)
                {
                    this.PerformSearchCommand?.Execute(SearchBar.Text);
                }
                else
                {
                    this._executor.PerformSearch?.Invoke(this.SearchBar.Text);
                }
                this.Suggestions.IsVisible = false;
            }
        }

        public void SetLinkButtonAction(Action action)
        {
            this._linkButtonAction = action;
        }

        public void SetSendImageAction(Action action)
        {
            this._sendImageAction = action;
        }

        /// <summary>
        /// Press feedback: ButtonDown drops the touched element to half opacity and ButtonUp
        /// restores it to full.
        /// </summary>
        private void ButtonDown(object sender, MR.Gestures.DownUpEventArgs e)
        {
            (sender as StackLayout).Opacity = 0.5;
        }

        private void ButtonUp(object sender, MR.Gestures.DownUpEventArgs e)
        {
            (sender as StackLayout).Opacity = 1;
        }

        #endregion

        #region Elements

        /// <summary>
        /// Tests each flag with a bitwise AND, so any combination of Elements can be shown; every
        /// listed child is set explicitly visible or hidden each time, and showing the search bar
        /// also reapplies its placeholder.
        /// </summary>
        public void UpdateElements()
        {
            if ((this.VisibleElements & TopBar.Elements.Hamburger) > 0)
            {
                this.hamburger.IsVisible = true;
            }
            else
            {
                this.hamburger.IsVisible = false;
            }

            if ((this.VisibleElements & TopBar.Elements.SearchBar) > 0)
            {
                this.SearchBar.IsVisible = true;
                searchBar.Placeholder = SearchBarPlaceHolderText;
            }
            else
            {
                this.SearchBar.IsVisible = false;
            }

            if ((this.VisibleElements & TopBar.Elements.searchButton) > 0)
            {
                this.searchImage.IsVisible = true;
            }
            else
            {
                this.searchImage.IsVisible = false;
            }

            if ((this.VisibleElements & TopBar.Elements.BackButton) > 0)
            {
                this.backButton.IsVisible = true;
            }
            else
            {
                this.backButton.IsVisible = false;
            }

            if ((this.VisibleElements & TopBar.Elements.FavoriteImage) > 0)
            {
                this.favoriteImage.IsVisible = true;
            }
            else
            {
                this.favoriteImage.IsVisible = false;
            }

            if ((this.VisibleElements & TopBar.Elements.MoreButton) > 0)
            {
                this.moreButton.IsVisible = true;
            }
            else
            {
                this.moreButton.IsVisible = false;
            }

            if ((this.VisibleElements & TopBar.Elements.Title) > 0)
            {
                this.titleBar.IsVisible = true;
            }
            else
            {
                this.titleBar.IsVisible = false;
            }

            if ((this.VisibleElements & TopBar.Elements.CloseButton) > 0)
            {
                this.closeButton.IsVisible = true;
            }
            else
            {
                this.closeButton.IsVisible = false;
            }

            if ((this.VisibleElements & TopBar.Elements.LinkButton) > 0)
            {
                this.linkButton.IsVisible = true;
            }
            else
            {
                this.linkButton.IsVisible = false;
            }

            if ((this.VisibleElements & TopBar.Elements.SendImage) > 0)
            {
                this.sendImage.IsVisible = true;
            }
            else
            {
                this.sendImage.IsVisible = false;
            }

            if ((this.VisibleElements & TopBar.Elements.SaveButton) > 0)
            {
                this.saveImage.IsVisible = true;
            }
            else
            {
                this.saveImage.IsVisible = false;
            }

            if ((this.VisibleElements & TopBar.Elements.CustomButton) > 0)
            {
                this.customButton.IsVisible = true;
            }
            else
            {
                this.customButton.IsVisible = false;
            }

            if ((this.VisibleElements & TopBar.Elements.HelpImage) > 0)
            {
                this.HelpImage.IsVisible = true;
            }
            else
            {
                this.HelpImage.IsVisible = false;
            }
        }
        #endregion

        #region Ontapped functions

        /// <summary>
        /// A bound HamburgerCommand takes precedence; only without one is the executor asked to
        /// open the hamburger menu.
        /// </summary>
        private void Hamburger_Tapped(object sender, MR.Gestures.TapEventArgs e)
        {
            if (this.HamburgerCommand != null)
            {
                this.HamburgerCommand.Execute(null);
            }
            else
            {
                this._executor.OpenHamburger();
            }
        }

        // Only one of the back buttons is really ever visible at once, and they both do the same thing.
        private void BackButton_Tapped(object sender, MR.Gestures.TapEventArgs e)
        {
            if (this.BackCommand != null)
            {
                this.BackCommand.Execute(null);
            }
            else
            {
                this._executor.GoBack();
            }
        }

        private void SearchButton_Tapped(object sender, MR.Gestures.TapEventArgs e)
        {
            OpenSearchBar();
        }

        /// <summary>
        /// Adds the SearchBar flag and clears searchButton and Title, for example Hamburger |
        /// searchButton | Title becomes Hamburger | SearchBar. The bar then slides from its width
        /// to 0 over 150 ms at 16 ms steps and is focused when finished. A width of -1 means it has
        /// not been laid out yet, so Constants.SEARCHBARANIMATIONWIDTH is used as the starting
        /// offset.
        /// </summary>
        public void OpenSearchBar()
        {
            _searchButtonExpanded = true;
            _originalVisibleElements = VisibleElements;
            VisibleElements =
                (VisibleElements | Elements.SearchBar) &
                ~Elements.searchButton &
                ~Elements.Title;

            Animation animation = new Animation(
                i => searchBar.TranslationX = i,
                searchBar.Width == -1 ? Constants.SEARCHBARANIMATIONWIDTH : searchBar.Width,
                0);
            animation.Commit(this, "SearchBarAnimation", 16, 150, finished: (i, b) => SearchBar.Focus());
        }

        #endregion
    }
}
