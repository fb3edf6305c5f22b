/*
 * Backs a popup hosting a card scanner. It is built from either a card file object or only its ID,
 * along with options for multi-selection, card IDs to exclude, a title and whether to request
 * permissions. When the scanner reports chosen cards through CardsSelected, the popup disables
 * scanning, awaits the caller's callback and then navigates back. GoBackCommand navigates back
 * without calling the callback.
 */
using Evrovo.Xamarin.Shared.Controls;
using Evrovo.Xamarin.Shared.DTO.Response.Cards;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Evrovo.Xamarin.Shared.ViewModels.Cases
{
    public class CardScannerPopUpViewModel : ViewModelBase
    {
        public Command GoBackCommand { get; }
        /// <summary>
        /// Handed to the scanner as its selection callback in place of the caller's delegate, so
        /// the disabling and navigation in CardsSelectedAsync always surround the caller's code.
        /// </summary>
        public CardScannerViewModel.CardsSelectedDelegate CardsSelected { get; }

        #region Publics
        /// <summary>
        /// Separate from CardsSelected and from the caller's callback; no constructor sets its
        /// backing field, so it is null until assigned.
        /// </summary>
        public CardScannerViewModel.CardsSelectedDelegate CardSelected
        {
            get => _cardsSelected;
            set
            {
                _cardsSelected = value;
                NotifyPropertyChanged();
            }
        }
        CardScannerViewModel.CardsSelectedDelegate _cardsSelected;

        CardScannerViewModel.ICardScannerTranslations _translations;
        public CardScannerViewModel.ICardScannerTranslations Translations
        {
            get => _translations;
            set
            {
                _translations = value;
                NotifyPropertyChanged();
            }
        }

        public bool ScannerEnabled
        {
            get => _scannerEnabled;
            set
            {
                _scannerEnabled = value;
                NotifyPropertyChanged();
            }
        }
        /// <summary>
        /// Starts true; CardsSelectedAsync turns it off and nothing in this class turns it back on.
        /// </summary>
        bool _scannerEnabled = true;

        public int CardFileID
        {
            get => _cardFileID;
            set
            {
                _cardFileID = value;
                NotifyPropertyChanged();
            }
        }
        int _cardFileID;

        public Evrovo.Xamarin.Shared.DTO.Response.Cards.CardFile CardFile
        {
            get => _cardFile;
            set
            {
                _cardFile = value;
                NotifyPropertyChanged();
            }
        }
        Evrovo.Xamarin.Shared.DTO.Response.Cards.CardFile _cardFile;

        public bool MultiSelect
        {
            get => _multiSelect;
            set
            {
                _multiSelect = value;
                NotifyPropertyChanged();
            }
        }
        bool _multiSelect;

        CardScannerViewModel.CardsSelectedDelegate _callbackCardsSelected;

        public string PopupTitle
        {
            get => _popupTitle;
            set
            {
                _popupTitle = value;
                NotifyPropertyChanged();
            }
        }
        /// <summary>
        /// Exclusions, title and permission flag are fixed by the constructor, which writes
        /// PopupTitle's field directly, so no change notification is raised for it then.
        /// </summary>
        public int[] ExcludeCardIDs => _excludeCardIDs;
        int[] _excludeCardIDs;
        string _popupTitle;

        public bool RequestPermissions => _requestPermissions;
        bool _requestPermissions;
        #endregion

        #region Methods
        /// <summary>
        /// The ID passed on is 0, but the chained constructor replaces it with the card file's
        /// card_file_id when cardFile is not null.
        /// </summary>
        public CardScannerPopUpViewModel(
            CardScannerViewModel.ICardScannerTranslations translations,
            Evrovo.Xamarin.Shared.DTO.Response.Cards.CardFile cardFile,
            bool multiSelect,
            CardScannerViewModel.CardsSelectedDelegate cardSelected,
            int[] excludeCardIDs,
            string popupTitle,
            bool requestPermissions) : this(translations, 0, cardFile, multiSelect, cardSelected, excludeCardIDs, popupTitle, requestPermissions) { }

        /// <summary>
        /// Only an ID is known, so CardFile stays null.
        /// </summary>
        public CardScannerPopUpViewModel(
            CardScannerViewModel.ICardScannerTranslations translations, 
            int cardFileID, 
            bool multiSelect, 
            CardScannerViewModel.CardsSelectedDelegate cardSelected,
            int[] excludeCardIDs,
            string popupTitle,
            bool requestPermissions) : this(translations, cardFileID, null, multiSelect, cardSelected,excludeCardIDs, popupTitle, requestPermissions) { }

        public CardScannerPopUpViewModel(
            CardScannerViewModel.ICardScannerTranslations translations, 
            int cardFileID,
            Evrovo.Xamarin.Shared.DTO.Response.Cards.CardFile cardFile,
            bool multiSelect, 
            CardScannerViewModel.CardsSelectedDelegate cardSelected,
            int[] excludeCardIDs,
            string popupTitle,
            bool requestPermissions)
        {
            // A non-null cardFile wins over cardFileID. For example, cardFileID 0 with a file
            // whose card_file_id is 12 gives 12, while a null file keeps the given ID.
            CardFileID = cardFile == null ? cardFileID : cardFile.card_file_id;
            CardFile = cardFile;
            Translations = translations;
            MultiSelect = multiSelect;
            GoBackCommand = new Command(async () => await GoBackAsync());
            CardsSelected = new CardScannerViewModel.CardsSelectedDelegate(async (param) => await CardsSelectedAsync(param));
            _callbackCardsSelected = cardSelected;
            _excludeCardIDs = excludeCardIDs;
            _popupTitle = popupTitle;
            _requestPermissions = requestPermissions;
        }

        /// <summary>
        /// Navigation back waits for the callback's task to complete. If the callback throws, the
        /// exception propagates, no navigation happens and scanning stays disabled.
        /// </summary>
        public async Task CardsSelectedAsync(Card[] cards)
        {
            ScannerEnabled = false;
            await _callbackCardsSelected(cards);
            await NavigationService.GoBackAsync();
        }

        /// <summary>
        /// Leaves the popup without invoking the selection callback or changing ScannerEnabled.
        /// </summary>
        public async Task GoBackAsync()
        {
            await NavigationService.GoBackAsync();
        }
        #endregion
    }
}
