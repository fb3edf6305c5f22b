/*
 * Minimal top bar and more-button executor for the login pages: search, suggestions and popups do
 * nothing or return empty or zero values, and only GoBack acts, popping the current modal page
 * from the application's main page without waiting for the pop to finish.
 */
using Evrovo.Xamarin.Shared.Controls;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Evrovo.Xamarin.Shared.ViewModels.Login
{
    class TopBarExecutor : ITopBarExecutor, IMoreButtonExecutor
    {
        public Action<string> OnSearchTextChanged { get; set; }

        public Action<string> PerformSearch { get; set; }

        public int GetMorePopupWidth()

        {
            return 0;
        }

        public string[] GetPerformedSearchesWithResults()
        {
            return new string[0];
        }

        public string GetSearchBarPlaceholderText()
        {
            return "";
        }

        public double GetSuggestionsStartY()
        {
            return 0;
        }

        public void GoBack()
        {
            Application.Current.MainPage.Navigation.PopModalAsync();
        }

        public void HidePopup()
        {
        }

        public void OpenHamburger()
        {
        }

        public void RemoveSuggestion(string text)
        {
        }

        public void ShowPopup(View popup)
        {
        }
    }

}
