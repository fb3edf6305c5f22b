/*
 * Full-screen page with no navigation bar that gets its setup from a navigation parameter
 * dictionary and binds to a CardScannerPopUpViewModel. Setting NavigationParameters copies the
 * entries into fields and then calls InitPage. InitPage picks the view model constructor by
 * whether a CardFile object or only an ID was supplied.
 */
using System.Collections.Generic;
using Evrovo.Xamarin.Shared.Controls;
using Evrovo.Xamarin.Shared.DTO.Response.Cards;
using Evrovo.Xamarin.Shared.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Evrovo.Xamarin.Shared.Views.Cases
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CardScannerPopUp : ContentPage, INavigationParameters
    {
        /// <summary>
        /// Only filled when the dictionary has "CardFileID"; otherwise it stays 0.
        /// </summary>
        int                                       _cardFileID;
        CardFile                                  _cardFile;
        bool                                      _multiSelect;
        CardScannerViewModel.CardsSelectedDelegate _cardsSelected;
        CardScannerViewModel.ICardScannerTranslations _translations;
        int[]                                     _excludeCardIDs;
        string                                    _popupTitle;
        /// <summary>
        /// Starts as true and keeps that value when the dictionary has no "RequestPermissions"
        /// entry.
        /// </summary>
        bool                                      _requestPermissions = true;

        public CardScannerPopUp()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
        }

        public Dictionary<string, object> NavigationParameters
        {
            set
            {
                // Without "CardFileID", the "CardFile" key must exist, or the indexer throws
                // KeyNotFoundException.
                if (value.ContainsKey("CardFileID"))
                {
                    _cardFileID = (int)value["CardFileID"];
                }
                else
                {
                    _cardFile = (CardFile)value["CardFile"];
                }
                // These keys are required: a missing key or a value of the wrong type throws
                // before InitPage runs.
                _multiSelect   = (bool)value["MultiSelect"];
                _translations  = (CardScannerViewModel.ICardScannerTranslations)value["Translations"];
                _cardsSelected = (CardScannerViewModel.CardsSelectedDelegate)value["CardsSelected"];
                _excludeCardIDs= (int[])value["ExcludeCardIDs"];
                _popupTitle    = (string)value["PopupTitle"];
                if (value.ContainsKey("RequestPermissions"))
                {
                    _requestPermissions= (bool)value["RequestPermissions"];
                }
                InitPage();
            }
        }

        void InitPage()
        {
            // _cardFile stays null when an ID was passed, so the ID constructor is used.
            if (_cardFile == null)
            {
                BindingContext = new ViewModels.Cases.CardScannerPopUpViewModel(_translations, _cardFileID, _multiSelect, _cardsSelected, _excludeCardIDs, _popupTitle, _requestPermissions);
            }
            else
            {
                BindingContext = new ViewModels.Cases.CardScannerPopUpViewModel(_translations, _cardFile, _multiSelect, _cardsSelected, _excludeCardIDs, _popupTitle, _requestPermissions);
            }
        }
    }
}
