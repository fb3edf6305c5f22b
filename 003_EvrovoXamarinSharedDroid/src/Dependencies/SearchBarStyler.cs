/*
 * Styles a search bar on Android by setting its text, placeholder and cancel-button colours to
 * white; nothing else about the bar is changed.
 */
using Evrovo.Xamarin.Shared.Controls;
using Evrovo.Xamarin.Shared.Dependencies.Interfaces;
using Xamarin.Forms;

[assembly: Dependency(typeof(Evrovo.Xamarin.Shared.Droid.Dependencies.SearchBarStyler))]

namespace Evrovo.Xamarin.Shared.Droid.Dependencies
{
    public class SearchBarStyler : ISearchBoxStyler
    {
        public void styleSearchBar(StyleableSearchBar searchBar)
        {
            searchBar.TextColor = Color.White;
            searchBar.PlaceholderColor = Color.White;
            searchBar.CancelButtonColor = Color.White;
        }
    }
}
