/*
 * A Xamarin.Forms page without a navigation bar, configured by the navigator through the
 * NavigationParameters setter. That setter copies six dictionary entries into fields and then
 * builds the view model that becomes the binding context, so bindings have no data until it runs.
 * The search bar takes focus whenever the page appears.
 */
using System.Collections.Generic;
using Evrovo.Xamarin.Shared.Controls;
using static Evrovo.Xamarin.Shared.Controls.Cases.FormElement;
using Evrovo.Xamarin.Shared.DTO.Response.Cards;
using Evrovo.Xamarin.Shared.Navigation;
using Evrovo.Xamarin.Shared.ViewModels.Cards;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static Evrovo.Xamarin.Shared.Controls.CardScannerViewModel;

namespace Evrovo.Xamarin.Shared.Views.Cards
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SearchCardInCardFile : ContentPage, INavigationParameters
    {
        private CardFile _cardFile;
        private bool _multiSelect;
        private IFormElementTranslations _translations;
        private CardsSelectedDelegate _cardsSelected;
        private int[] _excludeCardIDs;
        private bool _canGoToCardInfo;

        public SearchCardInCardFile()
        {
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);
        }

        public Dictionary<string, object> NavigationParameters
        {
            set
            {
                // Each key must be present with the expected type; a missing key or a wrong type
                // throws before InitPage runs.
                _cardFile = (CardFile)value["CardFile"];
                _multiSelect = (bool)value["MultiSelect"];
                _translations = (IFormElementTranslations)value["Translations"];
                _cardsSelected = (CardsSelectedDelegate)value["CardsSelected"];
                _excludeCardIDs = (int[])value["ExcludeCardIDs"];
                _canGoToCardInfo = (bool)value["CanGoToCardInfo"];

                // Runs last because the view model constructor takes all six fields.
                InitPage();
            }
        }

        private void InitPage()
        {
            BindingContext = new SearchCardInCardFileViewModel(_cardFile, _multiSelect, _translations, _cardsSelected, _excludeCardIDs, _canGoToCardInfo);
        }

        /// <summary>
        /// Clearing the selection lets the same row raise selection again when tapped twice.
        /// </summary>
        void ItemSelected(object sender, System.EventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Runs on every appearance, including a return from a pushed page.
            SearchBar.Focus();
        }
    }
}
