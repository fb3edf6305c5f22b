/*
 * Extends the more-button popup contract with top bar actions: hamburger, back, search suggestions
 * and placeholder text. Search and text-change callbacks are settable Action<string> properties.
 */
using System;

namespace Evrovo.Xamarin.Shared.Controls
{
    public interface ITopBarExecutor : IMoreButtonExecutor
    {
        Action<string> PerformSearch { get; set; }
        void OpenHamburger();

        void GoBack();

        void RemoveSuggestion(string text);

        string[] GetPerformedSearchesWithResults();

        double GetSuggestionsStartY();

        string GetSearchBarPlaceholderText();

        Action<string> OnSearchTextChanged { get; set; }
    }
}
