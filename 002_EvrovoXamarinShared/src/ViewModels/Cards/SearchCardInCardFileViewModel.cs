/*
 * Drives a page that searches the cards of one card file on the server and lets the user pick one
 * or several of them. Search hits are filtered against ExcludeCardIDs and wrapped in
 * SelectableCard objects, while picks accumulate in _selectedCards, which survives new searches.
 * In single-select mode a tap confirms at once, while multi-select toggles cards and waits for
 * ConfirmCommand. Confirming navigates back first and then hands the chosen Card objects to the
 * caller's delegate.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Forms;
using static Evrovo.Xamarin.Shared.Controllers.Cards.Instances;
using Evrovo.Xamarin.Shared.DTO.Response.Cards;
using Evrovo.Xamarin.Shared.Controls;

namespace Evrovo.Xamarin.Shared.ViewModels.Cards
{
    public class SearchCardInCardFileViewModel : ViewModelBase
    {
        #region Private Properties
        private CardFile _cardFile;
        private string _searchText;
        private string _searchTipText;
        private string _searchInCardFileText;
        private bool _isBusy;
        private bool _multiSelect;
        private bool _listHasImage;
        private SelectableCard[] _foundCardsForLookup;
        private SearchResult _searchQueryResult;
        private Controls.Cases.FormElement.IFormElementTranslations _translations;
        /// <summary>
        /// Holds the selection across all searches. Its SelectableCard instances are reused in
        /// later result lists so their Selected flags stay in step.
        /// </summary>
        private readonly List<SelectableCard> _selectedCards = new List<SelectableCard>();
        /// <summary>
        /// The caller's delegate that receives the chosen cards. It may be null, in which case
        /// confirming only navigates back.
        /// </summary>
        private readonly CardScannerViewModel.CardsSelectedDelegate _cardsSelected;
        private int[] _excludeCardIDs;
        private bool _canGoToCardInfo;
        #endregion Private Properties

        #region Public Properties & Commands
        public Command SearchCardsCommand { get; set; }
        public Command GoBackCommand { get; }
        public Command SelectCardCommand { get; }
        public Command ConfirmCommand { get; }

        public Controls.Cases.FormElement.IFormElementTranslations Translations
        {
            get { return _translations; }
            set
            {
                _translations = value;
                NotifyPropertyChanged();
            }
        }

        public int[] ExcludeCardIDs
        {
            // A null value reads as an empty array, so the search filter can call Contains without
            // a null check.
            get { return _excludeCardIDs ?? new int[] { }; }
            set
            {
                _excludeCardIDs = value;
                NotifyPropertyChanged();
            }
        }

        public string SearchInCardFileText
        {
            get { return _searchInCardFileText; }
            set
            {
                _searchInCardFileText = value;
                NotifyPropertyChanged();
            }
        }

        public string SearchTipText
        {
            get { return _searchTipText; }
            set
            {
                _searchTipText = value;
                NotifyPropertyChanged();
            }
        }

        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                _isBusy = value;
                NotifyPropertyChanged();
            }
        }

        public bool MultiSelect
        {
            get { return _multiSelect; }
            set
            {
                _multiSelect = value;
                NotifyPropertyChanged();
            }
        }

        public bool ListHasImage
        {
            get { return _listHasImage; }
            set
            {
                _listHasImage = value;
                NotifyPropertyChanged();
            }
        }

        public SelectableCard[] FoundCardsForLookup
        {
            get { return _foundCardsForLookup; }
            set
            {
                _foundCardsForLookup = value;
                NotifyPropertyChanged();
            }
        }

        public SearchResult SearchQueryResult
        {
            get { return _searchQueryResult; }
            set
            {
                _searchQueryResult = value;
                NotifyPropertyChanged();
            }
        }
        public CardFile CardFile
        {
            get { return _cardFile; }
            set
            {
                _cardFile = value;
                NotifyPropertyChanged();
            }
        }
        public string SearchText
        {
            get { return _searchText; }
            set
            {
                _searchText = value;
                NotifyPropertyChanged();
            }
        }

        public bool CanGoToCardInfo
        {
            get { return _canGoToCardInfo; }
            set
            {
                _canGoToCardInfo = value;
                NotifyPropertyChanged();
            }
        }
        #endregion Public Properties & Commands

        #region Constructor
        public SearchCardInCardFileViewModel(CardFile cardFile, bool multiSelect, Controls.Cases.FormElement.IFormElementTranslations translations, CardScannerViewModel.CardsSelectedDelegate cardsSelected, int[] excludeCardIDs, bool canGoToCardInfo)
        {
            // CardFile must be set before the texts below, which read _cardFile.plural_name;
            // translations must not be null.
            CardFile = cardFile;
            MultiSelect = multiSelect;
            SearchCardsCommand = new Command(async () => await SearchInCardsAsync());
            GoBackCommand = new Command(async () => await GoBackAsync());
            // Expects a SelectableCard as the parameter. Taps are refused while IsBusy is true at
            // the moment the command is queried.
            SelectCardCommand = new Command(async (param) => await SelectCardAsync((SelectableCard)param), (param) => !IsBusy);
            _cardsSelected = cardsSelected;
            // Enabled only with at least one selected card; SelectCardAsync calls ChangeCanExecute
            // to refresh this.
            ConfirmCommand = new Command(async () => await ConfirmSelectionAsync(), () => _selectedCards.Count > 0);

            // The placeholder %d0 in each translation is replaced with the card file's plural
            // name.
            SearchInCardFileText = translations.SearchInCardFile.Replace("%d0", _cardFile.plural_name);
            SearchTipText = translations.SearchTip.Replace("%d0", _cardFile.plural_name);

            Translations = translations;
            ExcludeCardIDs = excludeCardIDs;
            CanGoToCardInfo = canGoToCardInfo;
        }
        #endregion Constructor

        #region Commands
        public async Task ConfirmSelectionAsync()
        {
            IsBusy = true;
            // The back navigation is awaited before the delegate runs, so the delegate only starts
            // once it has completed.
            await NavigationService.GoBackAsync();

            if (_cardsSelected != null)
            {
                // Only the Card objects are passed, in the order they were added to the selection.
                await _cardsSelected(_selectedCards.Select(c => c.Card).ToArray());
            }

            IsBusy = false;
        }
        public async Task SelectCardAsync(SelectableCard card)
        {
            try
            {
                IsBusy = true;

                // Multi-select toggles: a selected card is removed, an unselected one is added,
                // and the flag is then flipped so the list and the flag agree.
                if (MultiSelect)
                {
                    if (card.Selected)
                        _selectedCards.Remove(card);
                    else
                        _selectedCards.Add(card);

                    card.Selected = !card.Selected;
                }
                else
                {
                    // Single-select replaces any earlier pick and confirms immediately.
                    // ConfirmSelectionAsync also resets IsBusy before the finally block does.
                    _selectedCards.Clear();
                    _selectedCards.Add(card);
                    await ConfirmSelectionAsync();
                }
                // Runs after either branch so the confirm command reflects the new selection
                // count.
                ConfirmCommand.ChangeCanExecute();
            }
            finally
            {
                IsBusy = false;
            }
        }
        public async Task GoBackAsync()
        {
            await General.NavigationService.GoBackAsync();
        }
        /// <summary>
        /// Runs the search on the server and publishes the hits as SelectableCards, reusing the
        /// ones already selected.
        /// </summary>
        public async Task SearchInCardsAsync()
        {
            try
            {
                IsBusy = true;
                // Reset to None first, so a null server reply leaves the state at None and leaves
                // FoundCardsForLookup unchanged.
                SearchQueryResult = SearchResult.None;
                var searchResult = await CardController.SearchCardsAsync(_cardFile.card_file_id, SearchText, true, false);

                if (searchResult != null)
                {
                    // Excluded IDs are dropped before the result kind is chosen, so a reply
                    // containing only excluded cards counts as NoResult.
                    searchResult = searchResult.Where(c => !ExcludeCardIDs.Contains(c.card_id)).ToArray();

                    if (searchResult.Length > 0)
                    {
                        SearchQueryResult = SearchResult.Success;
                    }
                    else
                    {
                        SearchQueryResult = SearchResult.NoResult;
                    }

                    // Example: if card 7 was selected in an earlier search and comes back, the
                    // existing SelectableCard with Selected true is reused, while the other hits
                    // get fresh unselected wrappers.
                    FoundCardsForLookup = searchResult.Select(c => _selectedCards.FirstOrDefault(s => s.Card.card_id == c.card_id) ?? new SelectableCard() { Card = c, Selected = false }).ToArray();
                    // True when any hit has has_image set and a non-blank image_base64.
                    ListHasImage = FoundCardsForLookup.Where(c => c.Card.has_image && !string.IsNullOrWhiteSpace(c.Card.image_base64)).Select(c => 1).Any();
                }
            }
            finally
            {
                IsBusy = false;
            }
        }
        #endregion Commands

        #region Supporting Classes
        /// <summary>
        /// Wraps a Card with a selection flag that the list can bind to and observe.
        /// </summary>
        public class SelectableCard : INotifyPropertyChanged
        {
            private Card _card;
            private bool _selected;

            public Card Card
            {
                get { return _card; }
                set
                {
                    _card = value;
                    NotifyPropertyChanged();
                }
            }

            public bool Selected
            {
                get { return _selected; }
                set
                {
                    // Raises PropertyChanged only on a real change, while Card always raises it.
                    if (_selected != value)
                    {
                        _selected = value;
                        NotifyPropertyChanged();
                    }
                }
            }
            public event PropertyChangedEventHandler PropertyChanged;
            protected virtual void NotifyPropertyChanged([CallerMemberName] string name = "")
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            }
        }
        /// <summary>
        /// None covers both a search in progress and a null server reply.
        /// </summary>
        public enum SearchResult
        {
            None,
            Success,
            NoResult
        }
        #endregion Supporting Classes
    }
}
