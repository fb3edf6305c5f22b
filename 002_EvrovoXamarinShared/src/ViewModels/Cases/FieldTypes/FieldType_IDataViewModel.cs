/*
 * View model for an idata form field that lists cards picked from one card file and mirrors them
 * into the FormElement's FieldValues. InitAsync loads the card file, then turns any stored
 * FieldValues ids back into cards through a filter query. OpenCardScannerAsync opens either a card
 * search or a scanner popup. Both receive the CardsSelected delegate, which feeds chosen cards
 * into addCardsToList. Each add or remove rewrites FieldValues through SetFieldValue and
 * recomputes ListHasImage. IsBusy blocks the add and select commands while loading.
 */
using static Evrovo.Xamarin.Shared.Controllers.Cards.Instances;
using Evrovo.Xamarin.Shared.Controls;
using Evrovo.Xamarin.Shared.Controls.Cases;
using Evrovo.Xamarin.Shared.DTO.Response.Cards;
using Evrovo.Xamarin.Shared.Extensions;
using Evrovo.Xamarin.Shared.Views.Cases;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Evrovo.Xamarin.Shared.ViewModels.Cases.FieldTypes
{
    public class FieldType_IDataViewModel : FieldTypeViewModelBase
    {
        Evrovo.Xamarin.Shared.DTO.Response.Cases.MobileFormElement _element;
        ObservableCollection<ScannedCard> _scannedCards = new ObservableCollection<ScannedCard>();
        /// <summary>
        /// Holds the cards marked in the list. SelectedCards is reassigned to this same instance
        /// after changes so that PropertyChanged is raised for it.
        /// </summary>
        List<ScannedCard> _selectedCards = new List<ScannedCard>();
        FormElement _formElement;
        bool _isBusy;
        bool _listHasImage;
        CardFile _cardFile;
        bool _isInitializing;
        public Command AddCardCommand { get; }
        public Command SelectCardCommand { get; }
        public Command RemoveSelectedScannedCardsCommand { get; }
        /// <summary>
        /// Callback handed to the search page and the scanner popup. It returns the chosen cards to
        /// this view model.
        /// </summary>
        CardScannerViewModel.CardsSelectedDelegate CardsSelected { get; }
        public ObservableCollection<ScannedCard> ScannedCards { get { return _scannedCards; } set { _scannedCards = value; NotifyPropertyChanged(nameof(ScannedCards)); } }
        public List<ScannedCard> SelectedCards { get { return _selectedCards; } set { _selectedCards = value; NotifyPropertyChanged(nameof(SelectedCards)); } }
        public Evrovo.Xamarin.Shared.DTO.Response.Cases.MobileFormElement Element { get { return _element; } set { _element = value; NotifyPropertyChanged(nameof(Element)); } }
        public FormElement FormElement { get { return _formElement; } set { _formElement = value; } }
        /// <summary>
        /// The setter re-evaluates both commands so that bound controls become disabled while busy
        /// and enabled again afterwards.
        /// </summary>
        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                _isBusy = value;
                NotifyPropertyChanged(nameof(IsBusy));
                AddCardCommand.ChangeCanExecute();
                SelectCardCommand.ChangeCanExecute();
            }
        }
        public bool IsInitializing { get => _isInitializing; set { _isInitializing = value; NotifyPropertyChanged(nameof(IsInitializing)); } }
        public CardFile CardFile { get => _cardFile; set { _cardFile = value; NotifyPropertyChanged(nameof(CardFile)); } }
        /// <summary>
        /// On a real change, the setter copies the items, clears the collection and re-adds each
        /// one. Bound lists then get Reset and Add notifications and rebuild every row for the new
        /// image state.
        /// </summary>
        public bool ListHasImage
        {
            get { return _listHasImage; }
            set
            {
                if (value != _listHasImage)
                {
                    _listHasImage = value;
                    var cards = new List<ScannedCard>(_scannedCards);
                    ScannedCards.Clear();
                    foreach (var item in cards)
                    {
                        ScannedCards.Add(item);
                    }
                    NotifyPropertyChanged(nameof(ListHasImage));
                }
            }
        }
        /// <summary>
        /// Returns an empty string until both Translations and the card file are loaded. Otherwise
        /// it replaces each "%d0" with the card file's singular name.
        /// </summary>
        public string AddCardOfTypeText
        {
            get
            {
                if (Translations != null && _cardFile != null)
                    return Translations.AddCardOfTypeText.Replace("%d0", _cardFile.singular_name);
                return "";
            }
        }
        public string RemoveCardOfTypeText
        {
            get
            {
                if (Translations != null && _cardFile != null)
                    return Translations.RemoveCardOfTypeText.Replace("%d0", _cardFile.singular_name);
                return "";
            }
        }
        /// <summary>
        /// A null multi_select value counts as false, so the field behaves as single-select.
        /// </summary>
        public bool MultiSelect
        {
            get
            {
                if (_element != null)
                    return (_element.field.multi_select == true);
                else
                    return false;
            }
        }
        /// <summary>
        /// Gives -1 when there is no element or the field has no card_file_id.
        /// </summary>
        public int CardFileID
        {
            get
            {
                if (_element != null)
                    return _element.field.card_file_id == null ? -1 : _element.field.card_file_id.Value;
                return -1;
            }
        }

        /// <summary>
        /// Throws InvalidOperationException unless the element is a field whose type is idata.
        /// </summary>
        public FieldType_IDataViewModel(Evrovo.Xamarin.Shared.DTO.Response.Cases.MobileFormElement element, FormElement formElement) : base(formElement)
        {
            if (element.element_type != Evrovo.Xamarin.Shared.DTO.Response.Cases.ElementType.field)
            {
                throw new InvalidOperationException("Element was not a field");
            }

            if (element.field.type != Evrovo.Xamarin.Shared.DTO.Response.Cases.field_type.idata)
            {
                throw new InvalidOperationException("Element did not contain a field of type idata");
            }

            Element = element;
            FormElement = formElement;
            // The command parameter is cast to ScannedCard, so it must be the tapped list item.
            SelectCardCommand = new Command((param) => SelectCard((ScannedCard)param), (param) => { return !IsBusy; });
            AddCardCommand = new Command(async () => await OpenCardScannerAsync(), () => { return !IsBusy; });
            RemoveSelectedScannedCardsCommand = new Command(() => RemoveSelectedScannedCards());
            // Adds the cards synchronously and returns an already completed task.
            CardsSelected = new CardScannerViewModel.CardsSelectedDelegate(param =>
            {
                AddScannedCards(param);
                return Task.CompletedTask;
            });
        }

        /// <summary>
        /// Does nothing when no field values are stored. Otherwise each stored id must parse as an
        /// integer, and Int32.Parse throws on any other text. A filter is built from the ids, and
        /// the cards are fetched only when it yields a non-empty Guid.
        /// </summary>
        public async Task GetSelectedCardsAsync()
        {
            if (FormElement.FieldValues != null && FormElement.FieldValues.Length > 0)
            {
                var cardIDs = FormElement.FieldValues.Select(fv => Int32.Parse(fv.id)).ToArray();
                var filterID = await CardController.CreateFilterForCardsAsync(CardFileID, cardIDs, false);
                if (filterID != Guid.Empty)
                {
                    // Math.Max gives 100 for 3 ids and 250 for 250 ids, so the requested amount is
                    // never smaller than the number of stored ids.
                    var resp = await CardController.GetCardsByFilterAsync(CardFileID, filterID, true, false, 0, Math.Max(cardIDs.Length, 100), false);
                    if (resp != null)
                    {
                        addCardsToList(resp.data);
                    }
                }
            }
        }

        /// <summary>
        /// In multi-select mode only the marked cards are removed. In single-select mode the whole
        /// list is cleared. In both cases the selection is emptied and FieldValues and ListHasImage
        /// are recalculated.
        /// </summary>
        public void RemoveSelectedScannedCards()
        {
            if (MultiSelect)
            {
                foreach (var card in SelectedCards)
                {
                    ScannedCards.Remove(card);
                }
            }
            else
            {
                ScannedCards.Clear();
            }
            SelectedCards.Clear();
            // Reassigning the same list raises PropertyChanged so that bindings see the now empty
            // selection.
            SelectedCards = _selectedCards;
            SetFieldValue();
            ListHasImage = (from c in ScannedCards where c.Card.has_image && !string.IsNullOrWhiteSpace(c.Card.image_base64) select 1).Any();
        }

        /// <summary>
        /// Ignored in single-select mode. There the one listed card is already held in the
        /// selection by addCardsToList.
        /// </summary>
        public void SelectCard(ScannedCard tappedCard)
        {
            if (MultiSelect)
            {
                try {
                    // Flips the card's flag first, then adds or removes it from the selection to
                    // match. A card is therefore added only when it goes from unselected to
                    // selected.
                    tappedCard.Selected = !tappedCard.Selected;

                    if (tappedCard.Selected)
                    {
                        _selectedCards.Add(tappedCard);
                    }
                    else
                    {
                        SelectedCards.Remove(tappedCard);
                    }
                }
                finally {
                    // Runs in finally so that the selection change is announced even if an
                    // exception occurs.
                    SelectedCards = _selectedCards;
                }
            }
        }

        public void SetFieldValue()
        {
            // Each card becomes one value whose id is card_id as text and whose value is the Card
            // object. An empty list stores an empty array.
            FormElement.FieldValues = ScannedCards.Select(li => new DTO.Request.Cases.FieldValue() { id = li.Card.card_id.ToString(), value = li.Card, description = null }).ToArray();
        }

        public async Task OpenCardScannerAsync()
        {
            try
            {
                // Disables the add and select commands until the finally block resets the flag.
                IsBusy = true;
                // Assigns through the property, which raises CardFile's own change notification.
                CardFile = await CardFileController.GetCardFileAsync(CardFileID, false);
                if (CardFile != null)
                {
                    var scanMethods = await ScanMethods.GetScanMethodsAsync(CardFileID, CardFile, Translations, true);
                    
                    // With no GPS, NFC or QR scanning in use, the user goes straight to a card
                    // search. Otherwise the scanner popup opens.
                    if (!scanMethods.gps_locations_in_use && !scanMethods.nfc_codes_in_use && !scanMethods.qr_codes_in_use)
                    {
                        await ScanMethods.NavigateToSearchCardInCardFileAsync(CardFile, MultiSelect, Translations, CardsSelected, ScannedCards.Select(c => c.Card.card_id).ToArray(),false,null);
                    }
                    else
                    {
                        var parameters = new Dictionary<string, object>()
                        {
                            { "CardFile", CardFile },
                            { "MultiSelect", MultiSelect },
                            { "Translations", Translations },
                            { "CardsSelected", CardsSelected },
                            { "ExcludeCardIDs" , ScannedCards.Select(c => c.Card.card_id).ToArray() },
                            { "PopupTitle", AddCardOfTypeText },
                            { "RequestPermissions", false }
                        };
                        await NavigationService.PushModalAsync(typeof(CardScannerPopUp), parameters, null);
                    }
                }
            }
            finally
            {
                IsBusy = false;
            }
        }

        public void AddScannedCards(Card[] cards)
        {
            addCardsToList(cards);
        }

        /// <summary>
        /// A null or empty array leaves the list, the selection and FieldValues unchanged.
        /// </summary>
        private void addCardsToList(Card[] scannedCards)
        {
            if (scannedCards != null && scannedCards.Length > 0)
            {
                if (MultiSelect)
                {
                    foreach (var item in scannedCards)
                    {
                        var toAdd = new ScannedCard(item);
                        ScannedCards.Add(toAdd);
                    }
                    // Sorts case-insensitively by display name, with null names treated as "". For
                    // example, "beta" and "Alpha" end up as Alpha, beta.
                    ScannedCards.Sort((a, b) => string.Compare(a.Card.display_name ?? "", b.Card.display_name ?? "", true));
                }
                else
                {
                    // Single-select keeps only the first incoming card. It replaces any existing
                    // card and becomes the selected one.
                    if (ScannedCards.Count > 0)
                    {
                        ScannedCards.Clear();
                        _selectedCards.Clear();
                    }
                    var sc = new ScannedCard(scannedCards[0]);
                    ScannedCards.Add(sc);
                    _selectedCards.Add(sc);
                }
                // True when at least one listed card has has_image set and non-blank image_base64
                // data.
                ListHasImage = (from c in ScannedCards where c.Card.has_image && !string.IsNullOrWhiteSpace(c.Card.image_base64) select 1).Any();

                SetFieldValue();
            }
        }

        /// <summary>
        /// Wraps a Card for display with a Selected flag. DisplayName is copied from the card once,
        /// when the wrapper is created.
        /// </summary>
        public class ScannedCard : INotifyPropertyChanged
        {
            bool _selected;
            public Card Card { get; set; }
            public string DisplayName { get; set; }
            /// <summary>
            /// Raises PropertyChanged only when the value actually changes.
            /// </summary>
            public bool Selected { get => _selected; set { if (_selected != value) { _selected = value; NotifyPropertyChanged(nameof(Selected)); } } }
            public ScannedCard(Card card)
            {
                Card = card;
                DisplayName = card.display_name;
                Selected = false;
            }
            public event PropertyChangedEventHandler PropertyChanged;
            protected virtual void NotifyPropertyChanged([CallerMemberName] string name = "")
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// Sets both busy flags for the whole load and resets them in finally, even on failure.
        /// </summary>
        public override async Task InitAsync()
        {
            try
            {
                IsBusy = true;
                IsInitializing = true;
                // Writes the field directly, so no CardFile notification is raised here. The next
                // two lines notify the label texts that depend on it instead.
                _cardFile = await Evrovo.Xamarin.Shared.Controllers.Cards.Instances.CardFileController.GetCardFileAsync(CardFileID, false);
                NotifyPropertyChanged(nameof(AddCardOfTypeText));
                NotifyPropertyChanged(nameof(RemoveCardOfTypeText));
                // Runs after the card file is loaded, so that the stored field values are resolved
                // against the same CardFileID.
                await GetSelectedCardsAsync();
            }
            finally
            {
                IsBusy = false;
                IsInitializing = false;
            }
        }

        /// <summary>
        /// Two read-only label strings, one for adding a card and one for removing cards.
        /// </summary>
        public interface IDataTranslations
        {
            string AddCardOfTypeText { get; }
            string RemoveCardOfTypeText { get; }
        }
    }
}
