/*
 * Declares styling a search bar; SearchBar here aliases StyleableSearchBar, not the Xamarin.Forms
 * type.
 */
using SearchBar = Evrovo.Xamarin.Shared.Controls.StyleableSearchBar;

namespace Evrovo.Xamarin.Shared.Dependencies.Interfaces
{
    public interface ISearchBoxStyler
    {
        void styleSearchBar(SearchBar searchBar);
    }
}
