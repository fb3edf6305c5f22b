/*
 * Drives a card-scanning screen that finds a card by QR code, by NFC tag, by nearby Bluetooth
 * beacons or GPS position, or by a search within a chosen card file, then passes the chosen cards
 * to the CardsSelected delegate. InitViewModelAsync loads the scan methods for the current card
 * file, starts beacon and GPS listening and picks an initial mode; it runs when the view appears,
 * when ScannerEnabled changes and on Bluetooth status changes. SetModeAsync then goes through
 * _ModeChangedAsync, which turns the QR scanner and the NFC callback on or off and opens the
 * lookup. Beacon callbacks and GPS position events both feed UpdateNearbyCardsAsync, which merges
 * their cards into NearbyCards in place. IsBusy gates the QR and selection commands, and InvalidQR
 * and InvalidNFC show a failure state that a shared one-shot timer clears after two seconds.
 */
using Evrovo.Xamarin.Shared.Dependencies;
using Evrovo.Xamarin.Shared.Dependencies.Interfaces;
using Evrovo.Xamarin.Shared.DTO.NFC;
using Evrovo.Xamarin.Shared.DTO.Response.Cards;
using Evrovo.Xamarin.Shared.DTO.Response.Cases;
using Evrovo.Xamarin.Shared.Extensions;
using Evrovo.Xamarin.Shared.ViewModels;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Device.Location;
using System.Linq;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Forms;
using static Evrovo.Xamarin.Shared.Controllers.Cards.Instances;
using ZXing;
using Evrovo.Xamarin.Shared.ViewModels.Cards;
using System.Timers;
using static Evrovo.Xamarin.Shared.Controls.DocumentViewer;
using Evrovo.Xamarin.Shared.ViewModels.Cases;
using static Evrovo.Xamarin.Shared.Controls.Cases.FormElement;
using Permission = Plugin.Permissions.Abstractions.Permission;
using Evrovo.Xamarin.Shared.Controls.Cases;

namespace Evrovo.Xamarin.Shared.Controls
{
    public class CardScannerViewModel : ViewModelBase
    {
        /// <summary>
        /// Receives the chosen cards. The QR and NFC paths always pass a one-card array, while
        /// ConfirmCommand passes every card in the selection list.
        /// </summary>
        public delegate Task CardsSelectedDelegate(Card[] selectedCards);

        /// <summary>
        /// Gathers every translation interface the scanner relies on, so one object can serve this
        /// view model and also be handed on to ScanMethods and the search popup.
        /// </summary>
        public interface ICardScannerTranslations : 
            CardInfoViewModel.ICardInfoTranslations,
            General.IFollowHyperlinkTranslations, 
            FillOutFieldViewModel.IFilloutFieldTranslations,
            ThankYouViewModel.IThankYouTranslations,
            FormElement.IFormElementTranslations,
            AnnotatePhotoViewModel.IAnnotatePhotoTranslations,
            IScanMethodsTranslations,
            ICardDocumentTranslations,
            IDocumentViewerTranslations,
            IHybridWebViewTranslations,
            SetGPSLocationViewModel.ISetGPSLocationTranslations,
            WriteNfcTagViewModel.IWriteNfcTagTranslations
        {
            string QRScannerTitle { get; }
            string NFCScannerTitle { get; }
            string LocationScannerTitle { get; }
            string ScanQRCode { get; }
            string ScanQRCodeInvalid { get; }
            string TapNFCTag { get; }
            string ScanNFCTagInvalid { get; }
            string Meter { get; }
            string SearchListHeader { get; }
            string Search { get; }
            /// <summary>
            /// In the texts below that use it, '%d0' is replaced with the current card file's
            /// singular name before the alert is shown.
            /// </summary>
            string NFCScanned_WrongCardFile { get; }
            string QRCodeScanned_WrongCardFile { get; }
            string NFCInvalid { get; }
            string Ok { get; }
            string NFCCardFile_Offline { get; }
            string CardAlreadyScanned { get; }
        }

        private bool _invalidQR;
        /// <summary>
        /// A single one-shot timer shared by the InvalidQR and InvalidNFC resets. It is created
        /// lazily by StartTimer.
        /// </summary>
        private Timer _timer;
        /// <summary>
        /// Starts true so that commands gated on !IsBusy stay disabled until InitViewModelAsync has
        /// run.
        /// </summary>
        private bool _isBusy = true;

        /// <summary>
        /// Replaceable hooks for starting and stopping GPS listening. The constructor points them
        /// at StartGPSListening and StopGPSListeningAsync, and the rest of the class only calls
        /// them through these properties.
        /// </summary>
        public Func<EventHandler<PositionEventArgs>, EventHandler<PositionErrorEventArgs>, Task> StartGpsScanningFunction { get; set; }
        public Func<EventHandler<PositionEventArgs>, EventHandler<PositionErrorEventArgs>, Task> StopGpsScanningFunction { get; set; }
        private LocationAndScanFieldInfo _locationAndScanFieldInfo;
        private ScanAndLocationFieldMode _mode;
        private bool _initialized;
        private INfc _nfc;
        private NfcStatus _nfcStatus;
        private bool _invalidNFC;
        private FoundBeacon[] _beaconsInRange = Array.Empty<FoundBeacon>();
        private ObservableCollection<NearbyCard> _nearbyCards = new ObservableCollection<NearbyCard>();
        /// <summary>
        /// Caches the nearby-card entries for each beacon identifier, including empty arrays for
        /// beacons that have no card. Each beacon is therefore requested from the server only once,
        /// until DisableScanningAsync replaces the dictionary.
        /// </summary>
        private Dictionary<string, NearbyCard[]> _cardsByBeaconID = new Dictionary<string, NearbyCard[]>();
        /// <summary>
        /// Cards fetched around _lastFetchedLocationCards. They are re-filtered against the current
        /// position on every update.
        /// </summary>
        private Card[] _gpsCards = new Card[0];
        /// <summary>
        /// Guards against overlapping runs of UpdateNearbyCardsAsync. While it is set, the
        /// CurrentLocation and BeaconsInRange setters drop incoming values instead of queuing them.
        /// </summary>
        private bool _updatingNearbyCards = false;
        private Position _currentLocation;
        /// <summary>
        /// The point around which _gpsCards was last fetched. Null forces a new fetch on the next
        /// update.
        /// </summary>
        private GeoCoordinate _lastFetchedLocationCards;
        private bool scannerEnabled = true;
        private List<NearbyCard> _selectedCards = new List<NearbyCard>();
        private CardFile[] _cardFilesForLookup;
        private int _cardFileID;
        private ICardScannerTranslations _translations;
        /// <summary>
        /// Tracks whether this instance attached its handlers to the geolocator, so starting or
        /// stopping twice does nothing.
        /// </summary>
        private bool _gpsListening = false;
        private bool _gettingCurrentLocation = false;
        private bool _isQRCodeScanning;
        private bool _searchCardEnabled;
        private bool _multiSelect;
        private bool _listHasImage;

        private readonly Layout _cardScannerView;
        private Command _confirmCommand;
        private CardsSelectedDelegate _cardsSelected;
        private CardFile _cardFile;
        private bool _autoResetInvalidNFC = false;
        private int[] _excludeCardIDs = null;
        private bool _canGoToCardInfo = false;
        private bool _showingNfcOffAlert = false;
        private bool _appResumed = false;
        private bool _requestPermissions;
        /// <summary>
        /// Set when the search-in-card-file popup is opened. It disables SelectCardFileCommand and
        /// stops the popup from opening again until SetInitialMode clears it.
        /// </summary>
        private bool _searchInCardFilePopUpShown = false;

        /// <summary>
        /// The parent is kept only as a Layout, and InitViewModelAsync forces it to re-layout once
        /// the NFC status is known. The view model also listens to its own PropertyChanged so that
        /// toggling ScannerEnabled re-runs initialization.
        /// </summary>
        public CardScannerViewModel(object parent)
        {
            this.StartGpsScanningFunction = StartGPSListening;
            this.StopGpsScanningFunction = StopGPSListeningAsync;

            this.OnQRCodeScanResultCommand = new Command(this.OnQRCodeScanResultAsync, (i) => !this.IsBusy);
            this.AppearingCommand = new Command(async () => await OnAppearing());
            this.DisappearingCommand = new Command(() => OnDisappearing());
            // The parameter is parsed by enum name or number, so "NFC" or "2" both select NFC
            // mode. Enum.Parse throws on any other text.
            this.SetModeCommand = new Command(async (param) => await SetModeAsync((ScanAndLocationFieldMode)Enum.Parse(typeof(ScanAndLocationFieldMode), param.ToString())));
            // Available only in NFC mode after a failed read, as a manual retry. The InvalidNFC
            // and Mode setters refresh this availability.
            this.ScanNFCCodeCommand = new Command(() => ScanNFCCode(), () => this.Mode == ScanAndLocationFieldMode.NFC && this.InvalidNFC);
            this.SelectCardFileCommand = new Command(async (param) => await SelectCardFileForLookupAsync((CardFile)param), (param) => !_searchInCardFilePopUpShown);
            this.SelectCardCommand = new Command((param) => SelectCard(param), (param) => !this.IsBusy);
            // Enabled while at least one card is selected. SelectCard refreshes this after every
            // change.
            this.ConfirmCommand = new Command(async () => await this.CardsSelected(this.NearbyCardsToCards(_selectedCards)), () => _selectedCards.Count > 0);

            // Lets the translations be re-read after a login. Cleanup detaches this handler.
            Security.LoginComplete += OnLogin;

            this._cardScannerView = parent as Layout;
            this.PropertyChanged += ScannerPropertyChanged;
        }

        public override void Cleanup()
        {
            Security.LoginComplete -= OnLogin;
        }

        /// <summary>
        /// Re-raises the change for Translations so that bindings re-read every text, for example
        /// in a new language after login.
        /// </summary>
        private void OnLogin(object sender, string error)
        {
            UpdateTranslations();
        }

        public Command ConfirmCommand
        {
            get => this._confirmCommand;
            set
            {
                this._confirmCommand = value;
                NotifyPropertyChanged();
            }
        }

        public CardsSelectedDelegate CardsSelected
        {
            get => this._cardsSelected;
            set
            {
                this._cardsSelected = value;
                NotifyPropertyChanged();
            }
        }

        public bool AppResumed
        {
            get => this._appResumed;
            set
            {
                this._appResumed = value;
                NotifyPropertyChanged();
            }
        }

        public bool AutoResetInvalidNFC
        {
            get => this._autoResetInvalidNFC;
            set
            {
                this._autoResetInvalidNFC = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Chooses ScanNFCTagInvalid on iOS and NFCInvalid on every other platform.
        /// </summary>
        public string InvalidNFCTagScanned => Device.RuntimePlatform.Equals("iOS") ? this.Translations.ScanNFCTagInvalid : this.Translations.NFCInvalid;

        public bool SearchCardEnabled
        {
            get { return this._searchCardEnabled; }
            set {
                this._searchCardEnabled = value;
                NotifyPropertyChanged();
            }
        }

        public bool ScannerEnabled
        {
            get { return scannerEnabled; }
            set
            {
                this.scannerEnabled = value;
                NotifyPropertyChanged();
            }
        }

        public bool CanGoToCardInfo
        {
            get { return _canGoToCardInfo; }
            set
            {
                this._canGoToCardInfo = value;
                NotifyPropertyChanged();
            }
        }

        public bool RequestPermissions
        {
            get => this._requestPermissions;
            set
            {
                this._requestPermissions = value;
                this.NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Never returns null: an unset value reads as an empty array, so callers can use Contains
        /// without a null check.
        /// </summary>
        public int[] ExcludeCardIDs { 
            get
            {
                return _excludeCardIDs ?? new int[0];
            }
            set
            {
                _excludeCardIDs = value;
                NotifyPropertyChanged();
            }
        }

        public ICardScannerTranslations Translations
        {
            get { return this._translations; }
            set
            {
                this._translations = value;
                NotifyPropertyChanged();
            }
        }

        public Position CurrentLocation
        {
            get => this._currentLocation;
            // While a nearby-card update is running, the new position is discarded rather than
            // stored. The next GPS event supplies a fresh one.
            set
            {
                if (!this._updatingNearbyCards)
                {
                    this._currentLocation = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public bool IsQRCodeScanning
        {
            get => this._isQRCodeScanning;
            set
            {
                this._isQRCodeScanning = value;
                this.NotifyPropertyChanged();
            }
        }

        public Command OnQRCodeScanResultCommand { get; }

        public Command AppearingCommand { get; }
        public Command DisappearingCommand { get; }
        public Command SetModeCommand { get; }
        public Command ScanNFCCodeCommand { get; }
        public Command SelectCardFileCommand { get; set; }
        public Command SelectCardCommand { get; }

        public bool InvalidQR
        {
            get
            {
                return _invalidQR;
            }
            set
            {
                // Setting the flag to true arms a 2-second reset. The reset clears the flag and
                // resumes camera scanning, but only if the mode is still QRCodeScanner at that
                // moment.
                _invalidQR = value;

                if (value == true)
                {
                    StartTimer(2000, () => {
                        this.InvalidQR = false;
                        this.IsQRCodeScanning = this.Mode == ScanAndLocationFieldMode.QRCodeScanner;
                    });
                }
                NotifyPropertyChanged();
            }
        }

        public bool InvalidNFC
        {
            get
            {
                return _invalidNFC;
            }
            // The retry command follows this flag. When AutoResetInvalidNFC is on, a true value
            // clears itself after 2 seconds and re-arms the NFC callback; otherwise the user
            // retries through ScanNFCCodeCommand.
            set
            {
                _invalidNFC = value;
                NotifyPropertyChanged();
                this.ScanNFCCodeCommand.ChangeCanExecute();

                if (value == true && this.AutoResetInvalidNFC)
                {
                    StartTimer(2000, () => 
                    {
                        this.InvalidNFC = false;
                        this.StartNFCScanning();
                    });
                }
            }
        }

        public bool IsBusy
        {
            get { return _isBusy; }
            // Besides its own change, this raises changes for the two derived busy properties and
            // re-evaluates the QR-result and card-selection commands, which both require !IsBusy.
            set
            {
                _isBusy = value;
                NotifyPropertyChanged();
                this.NotifyPropertyChanged("IsBusyAndNotImplementedInCurrentMode");
                this.NotifyPropertyChanged("NotBusyOrImplementedInCurrentMode");

                this.OnQRCodeScanResultCommand.ChangeCanExecute();
                this.SelectCardCommand.ChangeCanExecute();
            }
        }

        public ObservableCollection<NearbyCard> NearbyCards
        {
            get => this._nearbyCards;
            set
            {
                this._nearbyCards = value;
                NotifyPropertyChanged();
            }
        }

        public List<NearbyCard> SelectedCards
        {
            get => this._selectedCards;
            set
            {
                this._selectedCards = value;
                NotifyPropertyChanged();
            }
        }

        public enum LocationMode
        {
            None,
            BTLE,
            GPS
        }

        /// <summary>
        /// Pairs a card with how it was found and, for GPS hits, its distance in whole meters.
        /// Cards found through a beacon keep a distance of 0.
        /// </summary>
        public class NearbyCard : INotifyPropertyChanged
        {
            private LocationMode _locationMode;
            private int _distance;
            private Card _card;
            private bool _selected;

            public LocationMode LocationMode
            {
                get { return this._locationMode; }
                set
                {
                    this._locationMode = value;
                    this.NotifyPropertyChanged();
                }
            }

            public int Distance
            {
                get { return this._distance; }
                set
                {
                    this._distance = value;
                    this.NotifyPropertyChanged();
                }
            }

            public Card Card
            {
                get { return this._card; }
                set
                {
                    this._card = value;
                    this.NotifyPropertyChanged();
                }
            }

            public bool Selected
            {
                get { return this._selected; }
                set
                {
                    // Raises a change only when the value actually differs, so repeated toggles
                    // with the same value make no UI updates.
                    if (this._selected != value)
                    {
                        this._selected = value;
                        this.NotifyPropertyChanged();
                    }
                }
            }

            public NearbyCard(Card card, LocationMode locationMode)
            {
                this.Card = card;
                this.LocationMode = locationMode;
            }

            public NearbyCard(Card card, LocationMode locationMode, int distance)
                : this(card, locationMode)
            {
                this.Distance = distance;
            }

            public event PropertyChangedEventHandler PropertyChanged;

            protected virtual void NotifyPropertyChanged([CallerMemberName] string name = "")
            {
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            }
        }

        public CardFile[] CardFilesForLookup
        {
            get => this._cardFilesForLookup;
            set
            {
                this._cardFilesForLookup = value;
                this.NotifyPropertyChanged();
            }
        }

        public int CardFileID
        {
            get => _cardFileID;
            set
            {
                _cardFileID = value;
                NotifyPropertyChanged();
            }
        }

        public CardFile CardFile
        {
            get => _cardFile;
            set
            {
                _cardFile = value;
                NotifyPropertyChanged();
            }
        }

        public bool MultiSelect
        {
            get => _multiSelect;
            set
            {
                _multiSelect = value;
                NotifyPropertyChanged();
            }
        }

        public bool ListHasImage
        {
            get => _listHasImage;
            set
            {
                _listHasImage = value;
                NotifyPropertyChanged();
            }
        }

        public void UpdateTranslations()
        {
            NotifyPropertyChanged("Translations");
        }

        /// <summary>
        /// Mirrors the SearchCard feature flag.
        /// </summary>
        public void UpdateCardScannerEnabled()
        {
            if (General.IsFeatureEnabled(General.Features.SearchCard))
            {
                this.SearchCardEnabled = true;
                return;
            }

            this.SearchCardEnabled = false;
        }

        /// <summary>
        /// The QR scanner and lookup modes stay usable while busy. For example, with IsBusy true,
        /// IsBusyAndNotImplementedInCurrentMode is true in NFC mode but false in Lookup mode.
        /// </summary>
        public bool IsBusyAndNotImplementedInCurrentMode => IsBusy && Mode != ScanAndLocationFieldMode.QRCodeScanner && Mode != ScanAndLocationFieldMode.Lookup;
        public bool NotBusyOrImplementedInCurrentMode => !IsBusy || Mode == ScanAndLocationFieldMode.QRCodeScanner || Mode == ScanAndLocationFieldMode.Lookup;

        public NfcStatus NfcStatus
        {
            get => this._nfcStatus;
            set
            {
                this._nfcStatus = value;
                this.NotifyPropertyChanged();
            }
        }

        public LocationAndScanFieldInfo LocationAndScanFieldInfo
        {
            get => _locationAndScanFieldInfo;
            set
            {
                _locationAndScanFieldInfo = value;
                this.NotifyPropertyChanged();
                this.NotifyPropertyChanged("LocationInUse");
            }
        }

        /// <summary>
        /// True when beacon codes or GPS locations are in use. It is false when no scan info has
        /// been loaded yet.
        /// </summary>
        public bool LocationInUse
        {
            get
            {
                if (this.LocationAndScanFieldInfo?.bluetooth_low_energy_beacon_codes_in_use == true ||
                    this.LocationAndScanFieldInfo?.gps_locations_in_use == true)
                {
                    return true;
                }
                return false;
            }
        }

        public ScanAndLocationFieldMode Mode
        {
            get { return _mode; }
            // Only stores the mode and refreshes dependent state. Scanning side effects come from
            // _ModeChangedAsync, which SetModeAsync and InitViewModelAsync call.
            set
            {
                _mode = value;
                NotifyPropertyChanged();
                this.NotifyPropertyChanged("IsBusyAndNotImplementedInCurrentMode");
                this.NotifyPropertyChanged("NotBusyOrImplementedInCurrentMode");
                this.ScanNFCCodeCommand.ChangeCanExecute();
            }
        }

        public FoundBeacon[] BeaconsInRange
        {
            get => _beaconsInRange;
            set
            {
                // Incoming beacon lists are dropped while an update is running, in the same way as
                // CurrentLocation.
                if (this._updatingNearbyCards == false)
                {
                    _beaconsInRange = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// The explicit numbers allow SetModeCommand to accept numeric strings as well as names.
        /// </summary>
        public enum ScanAndLocationFieldMode
        {
            None = 0,
            QRCodeScanner = 1,
            NFC = 2,
            Location = 3,
            Lookup = 4,
        }

        /// <summary>
        /// Loads the card list only when online and not yet loaded; DisableScanningAsync resets it
        /// to null so it reloads later. Only card files with at least one scan method are kept,
        /// sorted case-insensitively by plural_name. IsBusy is cleared in finally, even when
        /// nothing was loaded.
        /// </summary>
        public async Task LoadCardFilesAsync()
        {
            try
            {
                if (General.HasInternetConnection && CardFilesForLookup == null)
                {
                    this.IsBusy = true;
                    var cardFiles = await Controllers.Cards.Instances.CardFileController.GetCardFilesAsync(false);
                    if (cardFiles != null)
                    {
                        this.CardFilesForLookup = cardFiles.Where((c) =>
                            c.bluetooth_low_energy_beacon_code_enabled ||
                            c.gps_location_enabled ||
                            c.qr_code_enabled ||
                            c.nfc_code_enabled
                        ).ToArray();

                        Array.Sort(this.CardFilesForLookup, (CardFile x, CardFile y) => String.Compare(x.plural_name, y.plural_name, true));
                    }
                }
            }
            finally
            {
                this.IsBusy = false;
            }
        }

        /// <summary>
        /// Opens the search popup at most once. Nothing here resets the flag after the popup
        /// closes; SetInitialMode does that during a later InitViewModelAsync.
        /// </summary>
        public async Task SelectCardFileForLookupAsync(CardFile cardFile)
        {
            if (!this._searchInCardFilePopUpShown)
            {
                this._searchInCardFilePopUpShown = true;
                await ScanMethods.NavigateToSearchCardInCardFileAsync(cardFile, this.MultiSelect, this.Translations, this.CardsSelected, this.ExcludeCardIDs, this.CanGoToCardInfo, null);
            }
        }

        /// <summary>
        /// In multi-select mode a tap toggles the card in the selection list. In single-select mode
        /// the tap replaces the selection and confirms at once. Only multi-select clears IsBusy
        /// afterwards, so after a single-select confirmation further taps are ignored until
        /// something else resets IsBusy.
        /// </summary>
        public void SelectCard(object param)
        {
            try
            {
                if (!this.IsBusy)
                {
                    this.IsBusy = true;

                    var card = (NearbyCard)param;

                    if (card != null)
                    {
                        if (MultiSelect)
                        {
                            // The current Selected value decides whether the card is added or
                            // removed, so the list must be updated before the flag is flipped.
                            if (card.Selected) _selectedCards.Remove(card);
                            else _selectedCards.Add(card);

                            card.Selected = !card.Selected;
                        }
                        else
                        {
                            this.SelectedCards.Clear();
                            this.SelectedCards.Add(card);

                            // This is always executable here because a card was just added. The
                            // check only follows the command's own rule.
                            if (this.ConfirmCommand.CanExecute(null))
                            {
                                this.ConfirmCommand.Execute(null);
                            }
                        }
                    }
                }
            }
            finally
            {
                if (MultiSelect) this.IsBusy = false;
                this.ConfirmCommand.ChangeCanExecute();
            }
        }

        public Card[] NearbyCardsToCards(List<NearbyCard> nearbycards)
        {
            return nearbycards.Select(c => c.Card).ToArray();
        }

        /// <summary>
        /// Creates the timer on first use, with AutoReset off so it fires once per start. Because
        /// the Elapsed handler is attached only at creation, every later start runs the callback
        /// from the first call. If the timer is already running, setting Interval restarts its
        /// countdown. Elapsed fires on a thread-pool thread, not the UI thread.
        /// </summary>
        void StartTimer(int length, Action callback)
        {
            if (this._timer == null)
            {
                this._timer = new Timer(length);
                this._timer.AutoReset = false;
                this._timer.Elapsed += (sender, e) =>
                {
                    callback();
                };
            }

            if (this._timer.Enabled)
            {
                this._timer.Interval = length;
            } else
            {
                this._timer.Start();
            }
        }

        /// <summary>
        /// Applies the side effects of the current mode. It relies on _nfc, which
        /// InitViewModelAsync assigns.
        /// </summary>
        async Task _ModeChangedAsync()
        {
            if (this._mode == ScanAndLocationFieldMode.QRCodeScanner)
            {
                this.IsQRCodeScanning = true;
            } else
            {
                this.IsQRCodeScanning = false;
            }

            // The NFC callback is armed only in NFC mode, when not busy and when NFC is supported;
            // in every other case it is cleared.
            if (this._mode == ScanAndLocationFieldMode.NFC && !this.IsBusy && this.NfcStatus != Dependencies.Interfaces.NfcStatus.Unsupported)
            {
                this.StartNFCScanning();
            } else
            {
                this._nfc.SetTagReadCallback(null, true);
            }

            // Without a fixed card file, the list of card files to choose from is loaded. With a
            // fixed card file, its search popup opens directly, unless it is already showing.
            if (this._mode == ScanAndLocationFieldMode.Lookup)
            {
                if (this.CardFileID == 0)
                {
                    await LoadCardFilesAsync();
                } else if (!_searchInCardFilePopUpShown)
                {
                    await SelectCardFileForLookupAsync(CardFile);
                }
            }
        }

        /// <summary>
        /// Runs on the main thread because NearbyCards is bound to the UI. It is skipped when a
        /// login is pending, when no scan info is loaded yet, or when another update is already in
        /// progress.
        /// </summary>
        async Task UpdateNearbyCardsAsync()
        {
            await General.InvokeOnMainThreadAsync(async () =>
            {
                if (!Security.NeedsToLogin && this.LocationAndScanFieldInfo != null && this._updatingNearbyCards == false)
                {
                    this._updatingNearbyCards = true;

                    if (this.LocationAndScanFieldInfo.bluetooth_low_energy_beacon_codes_in_use && this.BeaconsInRange != null)
                    {
                        // Only beacons missing from the cache trigger a request. The request still
                        // sends every identifier in range, but only the missing ones are added.
                        // For example, with A, B and C in range and A cached, the cards for B and
                        // C are added, so Add never meets an existing key.
                        var unloadedBeaconIDs = this.BeaconsInRange.Select(b => b.Identifier).Except(this._cardsByBeaconID.Keys).ToArray();

                        if (unloadedBeaconIDs.Length > 0)
                        {
                            Card[] cards = await CardController.GetCardsByBeaconIDsAsync(this.BeaconsInRange.Select(b => b.Identifier).ToArray(), true, false, false);

                            if (cards != null)
                            {
                                // Cards without a beacon code and cards in ExcludeCardIDs are
                                // dropped before grouping by beacon code.
                                cards = cards.Where(c => !string.IsNullOrWhiteSpace(c.bluetooth_low_energy_beacon)).ToArray();
                                cards = cards.Where(c => !this.ExcludeCardIDs.Contains(c.card_id)).ToArray();

                                var cardsByBeaconID = cards.GroupBy(c => c.bluetooth_low_energy_beacon).Select(Group => new { BeaconID = Group.Key, Cards = Group.ToArray() }).ToDictionary(x => x.BeaconID, x => x.Cards);

                                // A beacon with no matching card is cached as an empty array so it
                                // is not requested again.
                                foreach (var beaconID in unloadedBeaconIDs)
                                {
                                    if (!cardsByBeaconID.ContainsKey(beaconID))
                                    {
                                        this._cardsByBeaconID.Add(beaconID, new NearbyCard[0]);
                                    }
                                    else
                                    {
                                        this._cardsByBeaconID.Add(beaconID, cardsByBeaconID[beaconID].Select(c => new NearbyCard(c, LocationMode.BTLE)).ToArray());

                                    }
                                }
                            }
                        }
                    }

                    var currentGPSCards = new NearbyCard[0];
                    if (this.LocationAndScanFieldInfo.gps_locations_in_use && this.CurrentLocation != null)
                    {
                        // The server is queried again only after moving more than MaxGPSDistance
                        // from the last fetch point, and the query uses twice that radius. For
                        // example, with 100 m, cards are fetched within 200 m, so any card within
                        // 100 m of a position up to 100 m from the fetch point is already in the
                        // fetched set.
                        if (this._lastFetchedLocationCards == null || this._lastFetchedLocationCards.GetDistanceTo(new GeoCoordinate(this.CurrentLocation.Latitude, this.CurrentLocation.Longitude)) > Settings.MaxGPSDistance)
                        {
                            this._gpsCards = await CardController.GetCardsByGPSCoordinatesAsync(this.CurrentLocation.Latitude, this.CurrentLocation.Longitude, Settings.MaxGPSDistance * 2, true, false, false) ?? new Card[0];

                            this._lastFetchedLocationCards = new GeoCoordinate(this.CurrentLocation.Latitude, this.CurrentLocation.Longitude);
                        }

                        if (this._gpsCards != null)
                        {
                            // Exclusions are applied on every pass, not only when fetching, so
                            // they follow changes to ExcludeCardIDs.
                            this._gpsCards = this._gpsCards.Where(c => !this.ExcludeCardIDs.Contains(c.card_id)).ToArray();

                            var currentGeoCoordinate = new GeoCoordinate(this.CurrentLocation.Latitude, this.CurrentLocation.Longitude);
                            // Distances are in meters, and only cards within MaxGPSDistance are
                            // kept. The distance is rounded to a whole number, so 37.6 m is shown
                            // as 38. Each card here needs both latitude and longitude values.
                            currentGPSCards = _gpsCards
                                .Select(c => new
                                {
                                    c,
                                    distance = currentGeoCoordinate.GetDistanceTo(new GeoCoordinate(Convert.ToDouble(c.gps_location_latitude.Value), Convert.ToDouble(c.gps_location_longitude.Value)))
                                })
                                .Select(a => (a.c, a.distance))
                                .Where(dc => dc.distance <= Settings.MaxGPSDistance)
                                .Select(dc => new NearbyCard(dc.c, LocationMode.GPS, (int)Math.Round(dc.distance)))

                                .ToArray();
                        }
                        else
                        {
                            currentGPSCards = new NearbyCard[0];
                        }
                    }

                    // Beacon cards whose card_id also appears among the GPS cards are dropped, so
                    // the GPS entry with its distance wins. Beacons missing from the cache are
                    // skipped. Union also removes repeated references, such as the same beacon
                    // reported twice.
                    var nearbyCards = (this.BeaconsInRange ?? new FoundBeacon[0]).Where(b => this._cardsByBeaconID.ContainsKey(b.Identifier))
                                        .SelectMany(b => this._cardsByBeaconID[b.Identifier], (b, c) => new { b, c })
                                        .Where(a => !currentGPSCards.Where(gpsc => gpsc.Card.card_id == a.c.Card.card_id).Select(gpsc => 1).Any())
                                        .Select(a => a.c)
                                    .Union(currentGPSCards);

                    // Updates the bound collection in place. Walking backwards keeps RemoveAt from
                    // shifting indices that have not been visited yet. Entries that stay keep
                    // their object and Selected state; only their distance is refreshed.
                    var nearbyCardsById = nearbyCards.ToDictionary(i => i.Card.card_id);
                    var cardsDone = new HashSet<int>();
                    for (int i = this.NearbyCards.Count - 1; i >= 0; i--)
                    {
                        if (!nearbyCardsById.ContainsKey(this.NearbyCards[i].Card.card_id))
                        {
                            this.NearbyCards.RemoveAt(i);
                        }
                        else
                        {
                            this.NearbyCards[i].Distance = nearbyCardsById[this.NearbyCards[i].Card.card_id].Distance;
                            cardsDone.Add(this.NearbyCards[i].Card.card_id);
                        }
                    }

                    // New cards are added only when no card file is fixed, or when they belong to
                    // the fixed card file.
                    foreach (var nc in nearbyCards)
                    {
                        if (!cardsDone.Contains(nc.Card.card_id))
                        {
                            if (this.CardFileID == 0)
                            {
                                this.NearbyCards.Add(nc);
                            }
                            else if (nc.Card.card_file_id == this.CardFileID)
                            {
                                this.NearbyCards.Add(nc);
                            }
                        }
                    }

                    // True if any listed card carries image data. The view can use it to decide
                    // whether to show an image column.
                    this.ListHasImage = this.NearbyCards.Where(c => c.Card.has_image && !string.IsNullOrWhiteSpace(c.Card.image_base64)).Select(c => 1).Any();

                    // Sorted case-insensitively by display name, with a null name treated as
                    // empty.
                    this.NearbyCards.Sort((a, b) => string.Compare(a.Card.display_name ?? "", b.Card.display_name ?? "", true));
                    this._updatingNearbyCards = false;

                }
            });
        }

        /// <summary>
        /// The platform reports whether the tag read was valid, together with its payload. A valid
        /// payload is parsed as JSON for a cardID, and that card is fetched. A wrong card file, an
        /// excluded card, a missing card or a failed request each set InvalidNFC. A success passes
        /// the single card on.
        /// </summary>
        void StartNFCScanning()
        {
            this._nfc.SetTagReadCallback(async (valid, input) =>
            {
                if (valid)
                {
                    try
                    {
                        this.IsBusy = true;
                        NFCMessage nfcMessage = JSON.Deserialize<NFCMessage>(input);

                        var result = await CardController.GetCardAsync(nfcMessage.cardID, true, false, false);

                        if (result != null)
                        {
                            if (result.CardFound)
                            {
                                Card card = result.Card;

                                // The card-file check comes before the exclusion check, so a card
                                // from another file always gets the wrong-file alert.
                                if (this.CardFileID > 0 && card.card_file_id != this.CardFileID)
                                {
                                    await AlertService.DisplayAlert(this.Translations.NFCInvalid, this.Translations.NFCScanned_WrongCardFile.Replace("%d0", this._cardFile.singular_name), "Ok");
                                    this.InvalidNFC = true;
                                    return;
                                }
                                else if (this.ExcludeCardIDs.Contains(card.card_id))
                                {
                                    await AlertService.DisplayAlert("", this.Translations.CardAlreadyScanned.Replace("%d0", this._cardFile?.singular_name), this.Translations.Ok);
                                    this.InvalidNFC = true;
                                    return;
                                }

                                await this.CardsSelected(new Card[] { card });
                                this.InvalidNFC = false;
                            }
                            else
                            {
                                this.InvalidNFC = true;
                            }
                        }
                        else
                        {
                            // A null result counts as invalid. The offline alert appears only when
                            // General.raldeLioReachable is false.
                            this.InvalidNFC = true;

                            if (!General.raldeLioReachable)
                            {
                                await AlertService.DisplayAlert(this.Translations.NFCInvalid, this.Translations.NFCCardFile_Offline, "Ok");
                            }
                        }
                    } finally
                    {
                        this.IsBusy = false;
                    }
                }
                else
                {
                    this.InvalidNFC = true;
                }
            }, true);
        }

        /// <summary>
        /// Re-arms the NFC callback, for example after a failed read.
        /// </summary>
        public void ScanNFCCode()
        {
            StartNFCScanning();
        }

        /// <summary>
        /// _ModeChangedAsync runs even when the mode is unchanged, so selecting the current mode
        /// again re-arms NFC or reopens the lookup.
        /// </summary>
        public async Task SetModeAsync(ScanAndLocationFieldMode mode)
        {
            if (this.Mode != mode)
            {
                this.Mode = mode;
            }

            if (this.Mode == ScanAndLocationFieldMode.NFC)
            {
                if (this._showingNfcOffAlert)
                {
                    this._showingNfcOffAlert = false;
                }
            } 

            await this._ModeChangedAsync();
        }

        async Task OnAppearing()
        {
            await this.InitViewModelAsync();
        }

        /// <summary>
        /// Only the camera is paused when the view disappears. Beacon, GPS and NFC listening
        /// continue until DisableScanningAsync runs.
        /// </summary>
        void OnDisappearing()
        {
            if (this.Mode == ScanAndLocationFieldMode.QRCodeScanner)
            {
                this.IsQRCodeScanning = false;
            }
        }

        /// <summary>
        /// Clears every cache and stops all listeners. Resetting _initialized makes the next
        /// enabled InitViewModelAsync do a full setup, including reloading scan info and card
        /// files.
        /// </summary>
        async Task DisableScanningAsync()
        {
            this._cardsByBeaconID = new Dictionary<string, NearbyCard[]>();
            this._lastFetchedLocationCards = null;
            this.NearbyCards.Clear();
            this.StopBluetoothListening();
            await this.StopGpsScanningFunction(this.OnGPSLocationChanged, this.OnGPSLocationError);
            this._initialized = false;

            this.LocationAndScanFieldInfo = null;
            this.CardFilesForLookup = null;
            this._nfc?.SetTagReadCallback(null, false);
        }

        /// <summary>
        /// Stops only when both the geolocator and this instance are listening. The handlers are
        /// detached before listening stops.
        /// </summary>
        async Task StopGPSListeningAsync(EventHandler<PositionEventArgs> onGpsLocationChanged, EventHandler<PositionErrorEventArgs> onGpsLocationError)
        {
            if (CrossGeolocator.Current.IsListening && this._gpsListening)
            {
                this._gpsListening = false;
                CrossGeolocator.Current.PositionChanged -= onGpsLocationChanged;
                CrossGeolocator.Current.PositionError -= onGpsLocationError;
                await CrossGeolocator.Current.StopListeningAsync();
            }
        }

        void StopBluetoothListening()
        {
            DependencyFactory.GetDependency<IBluetoothBeacon>().StopScanning();
        }

        /// <summary>
        /// Has three paths: first setup, refresh after the app resumes, and an already-initialized
        /// pass. The first two share the tail guarded by continueMethod. When scanning is disabled,
        /// everything is torn down instead.
        /// </summary>
        public async Task InitViewModelAsync()
        {
            bool continueMethod = false;

            if (this.ScannerEnabled)
            {
                if (!this._initialized)
                {
                    this._initialized = true;

                    this.IsBusy = true;

                    // The resume handler sets AppResumed, so that the next call takes the refresh
                    // path.
                    General.AppResumed += OnAppResumed;

                    continueMethod = true;
                    this._nfc = DependencyFactory.GetDependency<INfc>();

                    this.NotifyPropertyChanged("LocationScannerText");
                    this.NotifyPropertyChanged("QRScannerText");
                    this.NotifyPropertyChanged("NFCScannerText");

                    try
                    {
                        // The card file is fetched only when an ID is set but no object has been
                        // supplied.
                        if (this.CardFile == null && this.CardFileID != 0)
                        {
                            this.CardFile = await CardFileController.GetCardFileAsync(this.CardFileID, false);
                        }
                        // The last argument lets this first load request permissions. A null
                        // result is replaced by an empty info object, so the checks below can read
                        // it.
                        this.LocationAndScanFieldInfo = await ScanMethods.GetScanMethodsAsync(this.CardFileID, this.CardFile, this.Translations, this.RequestPermissions);

                        if (this.LocationAndScanFieldInfo == null)
                        {
                            LocationAndScanFieldInfo = new LocationAndScanFieldInfo();
                        }

                        this.CheckBluetoothStatus(this.LocationAndScanFieldInfo.bluetooth_low_energy_beacon_codes_in_use);
                        await this.CheckLocationStatusAsync(this.LocationAndScanFieldInfo.gps_locations_in_use);

                        // An initial mode is chosen only if none has been set from outside.
                        if (this.Mode == ScanAndLocationFieldMode.None)
                        {
                            this.SetInitialMode();
                        }
                    }
                    finally
                    {
                        this.IsBusy = false;
                    }
                } else if (this.AppResumed)
                {
                    this.AppResumed = false;
                    continueMethod = true;
                    // The refresh after resume passes false, so scan methods are re-read without
                    // requesting permissions again.
                    this.LocationAndScanFieldInfo = await ScanMethods.GetScanMethodsAsync(this.CardFileID, this.CardFile, this.Translations, false);

                    if (this.LocationAndScanFieldInfo == null)
                    {
                        LocationAndScanFieldInfo = new LocationAndScanFieldInfo();
                    }

                    this.CheckBluetoothStatus(this.LocationAndScanFieldInfo.bluetooth_low_energy_beacon_codes_in_use);
                    await this.CheckLocationStatusAsync(this.LocationAndScanFieldInfo.gps_locations_in_use);
                }

                if (continueMethod)
                {
                    this.NfcStatus = this._nfc.GetNFCStatus();

                    // The scanner layout is recomputed when NFC hardware exists, whether it is
                    // enabled or disabled.
                    if (this.NfcStatus == Dependencies.Interfaces.NfcStatus.Enabled || this.NfcStatus == Dependencies.Interfaces.NfcStatus.Disabled)
                    {
                        this._cardScannerView.ForceLayout();
                    }

                    // With a fixed card file, the mode is recomputed from the scan methods on
                    // every initialize or resume, replacing any mode chosen earlier.
                    if (this.CardFileID != 0)
                    {
                        SetInitialMode();
                    }

                    await this._ModeChangedAsync();
                    this.UpdateCardScannerEnabled();
                }
                
                // On a plain pass after the search popup was opened, for example when returning
                // from it, the mode is recomputed and the popup flag is cleared.
                if (!continueMethod && this._searchInCardFilePopUpShown)
                {
                    this.SetInitialMode();
                }

                // Runs on every enabled pass, so after a setup or resume it has already run once
                // in the tail above.
                await this._ModeChangedAsync();
            }
            else
            {
                await this.DisableScanningAsync();
            }

            this.IsBusy = false;
        }

        private void OnAppResumed(object sender, EventArgs e)
        {
            this.AppResumed = true;
        }

        /// <summary>
        /// Unauthorized errors leave listening stopped. Any other error restarts it with a 5-second
        /// interval and a minimum distance of 10 m.
        /// </summary>
        async void OnGPSLocationError(object sender, PositionErrorEventArgs e)
        {
            if (e.Error != GeolocationError.Unauthorized)
            {
                await CrossGeolocator.Current.StopListeningAsync();
                await CrossGeolocator.Current.StartListeningAsync(TimeSpan.FromSeconds(5), 10);
            }
        }

        /// <summary>
        /// Being async void, any exception here cannot be observed by the geolocator that raised
        /// the event.
        /// </summary>
        public async void OnGPSLocationChanged(object sender, PositionEventArgs e)
        {
            this.CurrentLocation = e.Position;
            await this.UpdateNearbyCardsAsync();
        }


        /// <summary>
        /// Priority is QR, then NFC, then location (beacons or GPS), then lookup. For example, with
        /// NFC and GPS in use and no QR, NFC is chosen. It also clears the popup flag. Without scan
        /// info it does nothing.
        /// </summary>
        void SetInitialMode()
        {
            if (this.LocationAndScanFieldInfo != null)
            {
                if (this.LocationAndScanFieldInfo.qr_codes_in_use == true)
                {
                    this.Mode = ScanAndLocationFieldMode.QRCodeScanner;
                }
                else if (this.LocationAndScanFieldInfo.nfc_codes_in_use == true)
                {
                    this.Mode = ScanAndLocationFieldMode.NFC;
                }
                else if (this.LocationAndScanFieldInfo.bluetooth_low_energy_beacon_codes_in_use == true || 
                        this.LocationAndScanFieldInfo.gps_locations_in_use == true
                        )
                {
                    this.Mode = ScanAndLocationFieldMode.Location;
                }
                else
                {
                    this.Mode = ScanAndLocationFieldMode.Lookup;
                }

                _searchInCardFilePopUpShown = false;
            }
        }

        /// <summary>
        /// When GPS is in use and the location status check succeeds, it fetches one fix, refreshes
        /// the list at once and then starts continuous listening. _gettingCurrentLocation prevents
        /// overlapping runs.
        /// </summary>
        async Task CheckLocationStatusAsync(bool gpsInUse)
        {
            if (this.LocationAndScanFieldInfo != null && this.LocationAndScanFieldInfo.gps_locations_in_use)
            {
                if (await ScanMethods.GetLocationStatusAsync(DependencyFactory.GetDependency<IGps>(), this.Translations))
                {
                    if (this._gettingCurrentLocation == false)
                    {
                        this._gettingCurrentLocation = true;
                        this.CurrentLocation = await Location.GetCurrentLocationAsync();
                        await this.UpdateNearbyCardsAsync();
                        await StartGpsScanningFunction(OnGPSLocationChanged, OnGPSLocationError);
                        this._gettingCurrentLocation = false;
                    }
                }
            }
        }

        /// <summary>
        /// Handlers are removed before being added, so a repeated start never attaches them twice.
        /// Listening uses a 5-second interval and a 1 m minimum distance. On KeyNotFoundException
        /// it waits one second, resets the flag and tries again, with no limit on retries.
        /// </summary>
        async Task StartGPSListening(EventHandler<PositionEventArgs> onGpsLocationChanged, EventHandler<PositionErrorEventArgs> onGpsLocationError)
        {
            if (!CrossGeolocator.Current.IsListening && !this._gpsListening)
            {
                this._gpsListening = true;
                CrossGeolocator.Current.DesiredAccuracy = 1;

                CrossGeolocator.Current.PositionChanged -= onGpsLocationChanged;
                CrossGeolocator.Current.PositionError -= onGpsLocationError;
                CrossGeolocator.Current.PositionChanged += onGpsLocationChanged;
                CrossGeolocator.Current.PositionError += onGpsLocationError;

                try
                {
                    await CrossGeolocator.Current.StartListeningAsync(TimeSpan.FromSeconds(5), 1);
                } catch (KeyNotFoundException)
                {
                    await Task.Delay(1000);
                    this._gpsListening = false;
                    await this.StartGPSListening(onGpsLocationChanged, onGpsLocationError);
                }
            }
        }

        /// <summary>
        /// When beacon codes are in use, every scan result replaces BeaconsInRange and refreshes
        /// the list. In the other branch, any Bluetooth status other than Unsupported re-runs
        /// InitViewModelAsync.
        /// </summary>
        void CheckBluetoothStatus(bool bluetoothInUse)
        {
            if (this.LocationAndScanFieldInfo != null && this.LocationAndScanFieldInfo.bluetooth_low_energy_beacon_codes_in_use)
            {
                var bluetooth = DependencyFactory.GetDependency<IBluetoothBeacon>();

                if (bluetoothInUse)
                {
                    bluetooth.StartScanning(async (FoundBeacon[] foundBeacons) =>
                    {
                        this.BeaconsInRange = foundBeacons;
                        await this.UpdateNearbyCardsAsync();
                    });
                }
                else
                {
                    bluetooth.BtStatusChanged +=  async (object sender, BtStatus status) =>
                    {
                        if (status != BtStatus.Unsupported)
                        {
                            await InitViewModelAsync();
                        }
                    };
                }

                // Location mode with beacons only is re-evaluated through SetInitialMode, which
                // prefers QR or NFC when they are available.
                if (!this.LocationAndScanFieldInfo.gps_locations_in_use && this.Mode == ScanAndLocationFieldMode.Location)
                {
                    this.SetInitialMode();
                }
            }
        }

        /// <summary>
        /// The scanner result is a ZXing Result. It is processed on the main thread, and the
        /// TaskCompletionSource holds IsBusy set until processing has finished.
        /// </summary>
        public async void OnQRCodeScanResultAsync(object inputQR)
        {
            if (!this.IsBusy && this.Mode == ScanAndLocationFieldMode.QRCodeScanner)
            {
                this.IsBusy = true;

                try
                {
                    var tcs = new TaskCompletionSource<bool>();

                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        string data = ((Result)inputQR).Text;

                        await this.ProcessQRCodeAsync(data);
                        
                        tcs.SetResult(true);
                    });

                    await tcs.Task;
                }
                finally
                {
                    this.IsBusy = false;
                }
            }
        }

        /// <summary>
        /// Pauses the camera first. Empty or multi-line text is rejected. A wrong card file, an
        /// excluded card, a missing card or a failed request each set InvalidQR, and its timer
        /// later resumes scanning. On success the camera stays off.
        /// </summary>
        public async Task ProcessQRCodeAsync(string data)
        {
            this.IsQRCodeScanning = false;

            if (data.Length > 0 && !data.Contains("\n"))
            {
                this.InvalidQR = false;

                var result = await CardController.GetCardByQRCodeAsync(data, true, false, false);

                if (result != null)
                {
                    if (result.CardFound)
                    {
                        if (this.CardFileID > 0 && result.Card.card_file_id != this.CardFileID)
                        {
                            await AlertService.DisplayAlert(this.Translations.ScanQRCodeInvalid, this.Translations.QRCodeScanned_WrongCardFile.Replace("%d0", this._cardFile.singular_name), this.Translations.Ok);
                            this.InvalidQR = true;
                        }
                        else if (this.ExcludeCardIDs.Contains(result.Card.card_id))
                        {
                            await AlertService.DisplayAlert("", this.Translations.CardAlreadyScanned.Replace("%d0", this._cardFile?.singular_name), this.Translations.Ok);
                            this.InvalidQR = true;
                        } else
                        {
                            await this.CardsSelected(new Card[]{result.Card});
                            this.IsQRCodeScanning = false;
                        }  
                    }
                    else
                    {
                        this.InvalidQR = true;
                    }
                }
                else
                {
                    this.InvalidQR = true;
                }
            } else
            {
                this.InvalidQR = true;
            }
        }

        /// <summary>
        /// Toggling ScannerEnabled re-runs InitViewModelAsync, which either sets the scanner up or
        /// tears it down.
        /// </summary>
        private async void ScannerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ScannerEnabled")
            {
                await InitViewModelAsync();
            }
        }
    }
}
