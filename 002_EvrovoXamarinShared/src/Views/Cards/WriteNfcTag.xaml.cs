/*
 * Shows NFC tag writing for one card. The page hides its navigation bar and, once navigation
 * passes in its parameters, builds a WriteNfcTagViewModel from them and sets it as the binding
 * context.
 */
using System.Collections.Generic;
using Evrovo.Xamarin.Shared.Controls;
using Evrovo.Xamarin.Shared.DTO.Response.Cards;
using Evrovo.Xamarin.Shared.Navigation;
using Evrovo.Xamarin.Shared.ViewModels.Cards;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static Evrovo.Xamarin.Shared.ViewModels.Cards.WriteNfcTagViewModel;

namespace Evrovo.Xamarin.Shared.Views.Cards
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WriteNfcTag : ContentPage, INavigationParameters
    {
        private Card? _card = null;
        private IWriteNfcTagTranslations? _translations = null;

        public Dictionary<string, object?> NavigationParameters
        {
            set
            {
                // Both the "Card" and "Translations" keys must be present, or the indexer throws
                // KeyNotFoundException; their values may be null, as the nullable casts allow.
                _card = (Card?)value["Card"];
                _translations = (IWriteNfcTagTranslations?)value["Translations"];
                InitPage();
            }
        }

        public WriteNfcTag()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
        }

        private void InitPage()

        {
            BindingContext = new WriteNfcTagViewModel(_card, _translations);
        }
    }
}
