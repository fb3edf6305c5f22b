using CarouselView.FormsPlugin.Abstractions;
using MR.Gestures;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Evrovo.Xamarin.Shared.Controls
{
    public partial class TopBar : ContentView
    {
        /// <summary>
        /// All commands are bound OneWay from the page: the bar runs them but never writes a
        /// command back to the binding source.
        /// </summary>
        public static BindableProperty BackCommandProperty = BindableProperty.Create(nameof(BackCommand), typeof(ICommand), typeof(TopBar), null, BindingMode.OneWay);
        public static BindableProperty SendCommandProperty = BindableProperty.Create(nameof(SendCommand), typeof(ICommand), typeof(TopBar), null, BindingMode.OneWay);
        public static BindableProperty SaveCommandProperty = BindableProperty.Create(nameof(SaveCommand), typeof(ICommand), typeof(TopBar), null, BindingMode.OneWay);
        public static BindableProperty HamburgerCommandProperty = BindableProperty.Create(nameof(HamburgerCommand), typeof(ICommand), typeof(TopBar), null, BindingMode.OneWay);
        public static BindableProperty RemoveSearchSuggestionCommandProperty = BindableProperty.Create(nameof(RemoveSearchSuggestionCommand), typeof(ICommand), typeof(TopBar), null, BindingMode.OneWay);
        public static BindableProperty PerformSearchCommandProperty = BindableProperty.Create(nameof(PerformSearchCommand), typeof(ICommand), typeof(TopBar), null, BindingMode.OneWay);
        public static BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(TopBar), null, BindingMode.OneWay);
        /// <summary>
        /// Defaults to Elements.None, so a page that binds nothing here starts with no optional
        /// elements selected.
        /// </summary>
        public static BindableProperty VisibleElementsProperty = BindableProperty.Create(nameof(VisibleElements), typeof(Elements), typeof(TopBar), Elements.None, BindingMode.OneWay);
        public static BindableProperty MoreOptionsProperty = BindableProperty.Create(nameof(MoreOptions), typeof(IEnumerable<MoreButton.MoreOption>), typeof(MoreButton), null, BindingMode.OneWay);
        public static BindableProperty MoreButtonPopupWidthProperty = BindableProperty.Create(nameof(MoreButtonPopupWidth), typeof(int), typeof(MoreButton), 0, BindingMode.OneWay);
        public static BindableProperty HelpCommandProperty = BindableProperty.Create(nameof(HelpCommand), typeof(ICommand), typeof(TopBar), null, BindingMode.OneWay);
        public static BindableProperty SearchTextProperty = BindableProperty.Create(nameof(SearchText), typeof(string), typeof(TopBar), null, BindingMode.OneWay);
        /// <summary>
        /// Suggestions are on by default, so a page must set this to false to turn them off.
        /// </summary>
        public static BindableProperty ShowSuggestionsProperty = BindableProperty.Create(nameof(ShowSuggestions), typeof(bool), typeof(TopBar), true, BindingMode.OneWay);
        public static BindableProperty SearchQueriesWithResultsProperty = BindableProperty.Create(nameof(SearchQueriesWithResults), typeof(string[]), typeof(TopBar), null, BindingMode.OneWay);
        public static BindableProperty SuggestionsStartYProperty = BindableProperty.Create(nameof(SuggestionsStartY), typeof(double), typeof(TopBar), null, BindingMode.OneWay);
        public static BindableProperty ShowNextPreviousButtonsProperty = BindableProperty.Create(nameof(ShowNextPreviousButtons), typeof(bool), typeof(TopBar), false, BindingMode.OneWay);
        /// <summary>
        /// The placeholder starts as an empty string rather than null, so the search bar is given a
        /// string even when the page sets nothing.
        /// </summary>
        public static BindableProperty SearchBarPlaceHolderTextProperty = BindableProperty.Create(nameof(SearchBarPlaceHolderText), typeof(string), typeof(TopBar), "", BindingMode.OneWay);
        public static BindableProperty SearchBarEnabledProperty = BindableProperty.Create(nameof(SearchBarEnabled), typeof(bool), typeof(TopBar), true, BindingMode.OneWay);
        /// <summary>
        /// A page that binds only a link command still gets this image on the link button.
        /// </summary>
        public static BindableProperty LinkButtonImageProperty = BindableProperty.Create(nameof(LinkButtonImage), typeof(string), typeof(TopBar), "ReferenceButton.png", BindingMode.OneWay);
        public static BindableProperty LinkButtonCommandProperty = BindableProperty.Create(nameof(LinkButtonCommand), typeof(ICommand), typeof(TopBar), null, BindingMode.OneWay);
        public static BindableProperty GoToPreviousMatchCommandProperty = BindableProperty.Create(nameof(GoToPreviousMatchCommand), typeof(Command), typeof(DocumentViewer), null, BindingMode.OneWay);
        public static BindableProperty GoToNextMatchCommandProperty = BindableProperty.Create(nameof(GoToNextMatchCommand), typeof(Command), typeof(DocumentViewer), null, BindingMode.OneWay);
        public static BindableProperty CustomButtonCommandProperty = BindableProperty.Create(nameof(CustomButtonCommand), typeof(Command), typeof(TopBar), null, BindingMode.OneWay);
        public static BindableProperty CustomButtonImageProperty = BindableProperty.Create(nameof(CustomButtonImage), typeof(string), typeof(TopBar), null, BindingMode.OneWay);
        public static BindableProperty CustomButtonImageRotatingProperty = BindableProperty.Create(nameof(CustomButtonImageRotating), typeof(bool), typeof(TopBar), null, BindingMode.OneWay);

        // Not built: the one Suggestion class is TopBar.xaml.cs's, which took RemoveSuggestionCommand from here.
#if false
        /// <summary>
        /// Wraps one suggestion text so that each row of the suggestion list can carry its own
        /// remove command, which calls back into the owning bar.
        /// </summary>
        private class Suggestion
        {
            private TopBar _topBar;

            public string Text { get; set; }

            /// <summary>
            /// Keeps the owning bar so that removal acts on that bar's suggestions and not on some
            /// other instance's.
            /// </summary>
            public Suggestion(TopBar topbar)
            {
                _topBar = topbar;
            }

            /// <summary>
            /// A new Command is built on every read, so bindings never share one instance. The
            /// parameter is cast with "as", so anything that is not a Suggestion reaches
            /// RemoveSuggestion as null.
            /// </summary>
            public Command RemoveSuggestionCommand => new Command(s => _topBar.RemoveSuggestion(s as Suggestion));
        }
#endif
    }
}
