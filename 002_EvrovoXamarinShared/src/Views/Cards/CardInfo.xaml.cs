/*
 * Shows a card's details page without a navigation bar. The page has no binding context until the
 * navigation parameters arrive, and only then is a view model built from their card ID and
 * translations.
 */
using Evrovo.Xamarin.Shared.Navigation;
using Evrovo.Xamarin.Shared.ViewModels.Cards;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Evrovo.Xamarin.Shared.Views.Cards
{
    public partial class CardInfo : ContentPage, INavigationParameters
    {
        int _cardID;
        CardInfoViewModel.ICardInfoTranslations _translations;
        
        public CardInfo()
        {
            InitializeComponent();
            BuildLayout();

            NavigationPage.SetHasNavigationBar(this, false);
        }

        public Dictionary<string, object> NavigationParameters
        {
            set
            {
                // Both keys must be present with matching types, or the dictionary indexer or cast
                // throws.
                _cardID = (int)value["CardID"];
                _translations = (CardInfoViewModel.ICardInfoTranslations)value["Translations"];

                InitPage();
            }
        }

        void InitPage()
        {
            // Each time the parameters are set, a fresh view model replaces the previous binding
            // context.
            BindingContext = new CardInfoViewModel(_cardID, _translations);
        }
    }
}
