using System.Collections.Generic;
using Evrovo.Standard.Api;
using Evrovo.Xamarin.Shared.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Evrovo.Xamarin.Shared.Views.Cards
{
    /// <summary>
    /// Seite zum Suchen von Karten.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SearchCardInCardFile : ContentPage, INavigationParameters
    {

        /// <summary>
        /// Übergeben der Suchparamter.
        /// </summary>
        /// <param name="navigationParameters">Übergabe der Suchparameter.</param>
        public new void InitWithNavigationParemeters(IDictionary<string, object> navigationParameters) => ExecuteSearch(navigationParameters);

        /// <summary>
        /// Seite zum Suchen von Karten.
        /// </summary>
        public SearchCardInCardFile() => InitializeComponent();

    }

}
