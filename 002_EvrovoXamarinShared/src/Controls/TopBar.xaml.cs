/*
 * Handles the top bar's taps and search input. Taps on the link, send, custom, save and help
 * elements run a bound command, or for link and send a stored action when no command is bound; a
 * title tap shows the full title in an alert. Search text changes move the Suggestions and
 * SearchNextPrevious views into AbsoluteLayoutParent so they float over other content.
 * UpdateSuggestions then filters past queries from _executor, or from SearchQueriesWithResults
 * when there is no executor, and animates the list's height. Each Suggestion keeps its TopBar so
 * its commands can fill the search box or remove an entry, which rebuilds the list.
 */
using MR.Gestures;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Label = MR.Gestures.Label;
using AbsoluteLayout = Xamarin.Forms.AbsoluteLayout;
using Evrovo.Xamarin.Shared.Effects;
using Evrovo.Xamarin.Shared.Dependencies;
using Evrovo.Xamarin.Shared.Dependencies.Interfaces;

namespace Evrovo.Xamarin.Shared.Controls
{
    public partial class TopBar
    {
        /// <summary>
        /// One row of the suggestion list. Its commands are created anew on every get and call back
        /// into the TopBar given to the constructor.
        /// </summary>
        public class Suggestion
        {
            public string Text { get; set; }
            public ICommand ClickCommand { get => new Command(o => TopBar.SearchBar.Text = Text); }
            public ICommand RemoveCommand { get => new Command(o => TopBar.RemoveSuggestion(this)); }
            /// <summary>
            /// Unlike RemoveCommand, this removes whichever Suggestion arrives as the command
            /// parameter; any other parameter type becomes null.
            /// </summary>
            public Command RemoveSuggestionCommand => new Command(s => TopBar.RemoveSuggestion(s as Suggestion));

            private TopBar TopBar { get; set; }

            public Suggestion(TopBar topBar)
            {
                TopBar = topBar;
            }
        }

        private void SearchBar_Unfocused(object sender, FocusEventArgs e)
        {
            Suggestions.IsVisible = false;

            // Collapses only when the bar is expanded and either next/previous buttons are off or
            // the text is empty. With buttons on and text present, the bar stays open.
            if (_searchButtonExpanded && (!ShowNextPreviousButtons || (SearchText ?? "") == ""))
            {
                // Slides the bar from TranslationX 0 to its width. Width is -1 before layout, so
                // the constant width is used then.
                var newAnimation = new Animation(i => searchBar.TranslationX = i, 0, searchBar.Width == -1 ? Constants.SEARCHBARANIMATIONWIDTH : searchBar.Width);
                // Runs at 16 ms per frame for 150 ms. The expanded flag and VisibleElements are
                // reset only in the finished callback, and the repeat callback returns false, so
                // it plays once.
                newAnimation.Commit(this, "SearchBarAnimation", 16, 150, Easing.Linear, (a, b) =>
                {
                    _searchButtonExpanded = false;
                    VisibleElements = _originalVisibleElements;
                }, () => false);

                // Hidden at once, without waiting for the animation.
                SearchNextPrevious.IsVisible = false;
            }
        }

        private void LinkButton_Tapped(object sender, TapEventArgs e)
        {
            // A bound command takes precedence over the stored action. If neither is set, the tap
            // does nothing.
            if (LinkButtonCommand != null)
            {
                LinkButtonCommand.Execute(null);
            }
            else if (_linkButtonAction != null)
            {
                _linkButtonAction.Invoke();
            }
        }

        private void SendImage_Tapped(object sender, TapEventArgs e)
        {
            if (SendCommand != null)
            {
                SendCommand.Execute(null);
            }

            else if (_sendImageAction != null)
            {
                _sendImageAction.Invoke();
            }
        }

        private void CustomButton_Tapped(object sender, TapEventArgs e)
        {
            CustomButtonCommand?.Execute(null);
        }

        private async void ShowTitle_Tapped(object sender, TapEventArgs e)
        {
            // The alert appears only when MaxLinesEffect reports the title was cut off.
            if ((bool)titleBar.GetValue(MaxLinesEffect.EllipsisAppliedProperty))
            {
                await General.DisplayAlertAsync(string.Empty, Title, Translations.ApiTranslations.Ok);
            }
        }

        private void SaveImage_Tapped(object sender, TapEventArgs e)
        {
            if (SaveCommand != null)
            {
                SaveCommand.Execute(null);
            }
        }

        private void HelpImage_Tapped(object sender, TapEventArgs e)
        {
            if (HelpCommand != null)
            {
                HelpCommand.Execute(null);
            }
        }

        private void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (ShowSuggestions)
            {
                // Empty text or an unfocused bar hides the list instead of rebuilding it.
                if (e.NewTextValue != "" && SearchBar.IsFocused)
                {
                    UpdateSuggestions(e.NewTextValue);
                }
                else
                {
                    Suggestions.IsVisible = false;
                }

                // Re-parents the overlay only while it is still in topBarStack or detached, so it
                // is not added to the absolute layout twice. It stays put while
                // AbsoluteLayoutParent is null.
                if (Suggestions.Parent == topBarStack || Suggestions.Parent == null)
                {
                    if (AbsoluteLayoutParent != null)
                    {
                        AbsoluteLayoutParent.Children.Add(Suggestions);
                    }
                }
            }

            // The executor sees the new text before SearchText is updated.
            _executor?.OnSearchTextChanged?.Invoke(e.NewTextValue);
            SearchText = e.NewTextValue;

            if (SearchNextPrevious.Parent == topBarStack || SearchNextPrevious.Parent == null)
            {
                if (this.AbsoluteLayoutParent != null)
                {
                    this.AbsoluteLayoutParent.Children.Add(SearchNextPrevious);
                }
            }

            if (ShowNextPreviousButtons)
            {
                SearchNextPrevious.IsVisible = e.NewTextValue != "";
            }
        }

        private void RemoveSuggestion(Suggestion s)
        {
            // The command receives only the text. If there is no command, the executor removes it;
            // with neither, only the local list changes.
            if (RemoveSearchSuggestionCommand != null)
            {
                RemoveSearchSuggestionCommand.Execute(s.Text);
            }
            else
            {
                _executor?.RemoveSuggestion(s.Text);
            }

            // Except drops every copy of the text and also removes duplicates among the remaining
            // entries. The list is then rebuilt for the current search text.
            SearchQueriesWithResults = SearchQueriesWithResults.Except(new string[] { s.Text }).ToArray();
            UpdateSuggestions(searchBar.Text);
        }

        private void UpdateSuggestions(string currentTextValue)
        {
            currentTextValue = currentTextValue ?? "";
            // Entries are checked with an ordinal Contains against this lowered, trimmed text.
            // Whitespace-only text becomes empty and matches every entry.
            var toSearch = currentTextValue.ToLower().Trim();

            string[] searchedHistory = null;

            if (_executor == null)
            {
                searchedHistory = SearchQueriesWithResults;
            }
            else
            {
                searchedHistory = _executor.GetPerformedSearchesWithResults();
            }

            var filteredSearchesHistory = new List<Suggestion>();
            filteredSearchesHistory.Clear();

            var suggestions = new List<Suggestion>();

            // Takes the first MAXSEARCHSUGGESTIONS matches in history order. The later sort orders
            // only those kept.
            foreach (var query in searchedHistory)
            {
                if (query.Contains(toSearch))
                {
                    suggestions.Add(new Suggestion(this) { Text = query });
                }

                if (suggestions.Count >= Constants.MAXSEARCHSUGGESTIONS)
                {
                    break;
                }
            }

            if (suggestions.Count > 0)
            {
                suggestions.Sort((a, b) =>
                {
                    return a.Text.CompareTo(b.Text);
                });

                foreach (var item in suggestions)
                {
                    filteredSearchesHistory.Add(item);
                }

                // For example, 3 suggestions give 3 × SUGGESTIONHEIGHT; on Android 3 + 1 = 4 more
                // is added.
                var newHeight = filteredSearchesHistory.Count * Constants.SUGGESTIONHEIGHT;

                if (Device.RuntimePlatform.Equals("Android"))
                {
                    newHeight += filteredSearchesHistory.Count + 1;
                }

                var safeAreas = DependencyFactory.GetDependency<ISafeAreaPadding>().GetSafeAreas();
                var oldHeight = 0.0;

                // A hidden list is shown at height 0 below the start Y plus the top safe area, so
                // it grows from 0. A visible list animates from its current height.
                if (Suggestions.IsVisible == false)
                {

                    Suggestions.IsVisible = true;
                    AbsoluteLayout.SetLayoutBounds(Suggestions, new Rectangle(0, (_executor == null ? this.SuggestionsStartY : _executor.GetSuggestionsStartY()) + safeAreas.Top, 1, 0));

                }
                else
                {
                    oldHeight = AbsoluteLayout.GetLayoutBounds(Suggestions).Height;
                }

                if (oldHeight != newHeight)
                {
                    var suggestionAnimation = new Animation(
                        v => AbsoluteLayout.SetLayoutBounds(Suggestions, new Rectangle(0, (_executor == null ? this.SuggestionsStartY : _executor.GetSuggestionsStartY()) + safeAreas.Top, 1, v)), oldHeight,
                        newHeight);
                    // A 50 ms resize, skipped when the height is unchanged.
                    suggestionAnimation.Commit(this, "SuggestionAnimation", 16, 50, Easing.Linear);
                }
            }
            else
            {
                Suggestions.IsVisible = false;
            }

            // Assigned in both branches, so no matches leave an empty item source.
            Suggestions.ItemsSource = suggestions;
        }
    }
}
