/*
 * Controls the main page's startup gating. It stays busy until login, connectivity and the
 * introduction let InitViewModel mark it ready. After login, it either opens the introduction once
 * or initialises directly, depending on the DisableIntroduction setting, and finishing the
 * introduction sets that setting and initialises. OnAppearing initialises when the user is logged
 * in and the server is reachable, or else waits for a connectivity change. It also opens card
 * details for selected cards and forwards QR data to a settable command.
 */
using Evrovo.Xamarin.Shared;
using Evrovo.Xamarin.Shared.Controllers.Cards;
using Evrovo.Xamarin.Shared.DTO.Response.Cards;
using Evrovo.Xamarin.Shared.ViewModels;
using ralriNia.Translations;
using ralriNia.Views;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ralriNia.ViewModels
{
    public class MainPageViewModel : ViewModelBase
    {
        #region Members

        private bool _loggedIn;
        /// <summary>
        /// Set when the introduction is opened and cleared when it completes, so a login in between
        /// does not open a second one.
        /// </summary>
        private bool _introductionShowing;
        /// <summary>
        /// Starts true so the help command is disabled until InitViewModel clears it.
        /// </summary>
        private bool _isBusy = true;

        private Evrovo.Xamarin.Shared.Controls.CardScannerViewModel.ScanAndLocationFieldMode _scannerMode;
        private Evrovo.Xamarin.Shared.Controls.CardScannerViewModel.CardsSelectedDelegate _cardSelected;

        #endregion

        #region Properties

        public Command OpenHamburgerItemCommand { get; }
        public Command AppearingCommand { get; }
        public Command ProcessQRCodeCommand { get; set; }
        public Command OpenHelpCommand { get; }
    
        public Evrovo.Xamarin.Shared.Controls.CardScannerViewModel.CardsSelectedDelegate CardSelected
        {
            get { return this._cardSelected; }
            set
            {
                this._cardSelected = value;
                NotifyPropertyChanged("CardSelected");
            }
        }

        public Evrovo.Xamarin.Shared.Controls.CardScannerViewModel.ScanAndLocationFieldMode ScannerMode
        {
            get { return _scannerMode; }
            set
            {
                _scannerMode = value;
                NotifyPropertyChanged("ScannerMode");
            }
        }

        public bool LoggedIn
        {
            get { return _loggedIn; }
            set
            {
                _loggedIn = value;
                NotifyPropertyChanged("LoggedIn");
            }
        }

        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                _isBusy = value;
                NotifyPropertyChanged("IsBusy");
                OpenHelpCommand.ChangeCanExecute();
            }
        }

        /// <summary>
        /// Constant values: card file 0 and single selection. They never change or notify.
        /// </summary>
        public int CardFileID { get { return 0; } }
        public bool MultiSelect { get { return false; } }

        #endregion

        #region Constructor

        public MainPageViewModel()
        {
            // init commands
            this.OpenHamburgerItemCommand = new Command(OpenHamburgerMenu);
            this.AppearingCommand = new Command(() => this.OnAppearing());
            this.OpenHelpCommand = new Command(async () => await OpenHelpAsync(), () => { return !IsBusy; });

            // subscribe to center function deletgates
            this.CardSelected = async delegate (Card[] input)
            {
                // Only the first selected card's ID is used to open the details page.
                await this.OpenCardInfo(input[0].card_id);
            };

            // subscribe to events
            Evrovo.Xamarin.Shared.Security.LoginComplete += this.LoginComplete;
            Evrovo.Xamarin.Shared.Security.LoggedOut += this.LoggedOut;
            IntroductionViewModel.IntroductionComplete += this.IntroductionComplete;
        }

        #endregion

        #region Methods

        public async Task OpenCardInfo(int cardID)
        {
            var param = new Dictionary<string, object>();
            param.Add("CardID", cardID);
            // The AllTranslations instance from Translations.Instances is passed alongside the
            // card ID under fixed keys.
            param.Add("Translations", Translations.Instances.AllTranslations);

            await NavigationService.PushAsync(typeof(Evrovo.Xamarin.Shared.Views.Cards.CardInfo), param);
        }

        public async Task<bool> OpenIntroductionAsync()
        {
            // Set before the awaits below, so OnLoginCompleteAsync skips opening another
            // introduction if it runs meanwhile.
            _introductionShowing = true;

            bool cameraPermissionGranted = false;
            bool locationPermissionGranted = false;
            bool locationsEnabled = false;


            if (await Evrovo.Xamarin.Shared.Security.CheckPermissions(Plugin.Permissions.Abstractions.Permission.Camera, false) == Plugin.Permissions.Abstractions.PermissionStatus.Granted)
            {
                cameraPermissionGranted = true;
            }

            if (await Evrovo.Xamarin.Shared.Security.CheckPermissions(Plugin.Permissions.Abstractions.Permission.LocationWhenInUse, false) == Plugin.Permissions.Abstractions.PermissionStatus.Granted)
            {
                locationPermissionGranted = true;
            }

            LocationAndScanFieldInfo info = await Evrovo.Xamarin.Shared.Controllers.Cards.Instances.CardFileController.GetLocationAndScanFieldInfoAsync(false);

            // Locations count as in use if either GPS locations or beacon codes are used; for
            // example, no GPS but beacons in use still gives true.
            if (info.gps_locations_in_use || info.bluetooth_low_energy_beacon_codes_in_use)
            {
                locationsEnabled = true;
            }


            Dictionary<string, object> param = new Dictionary<string, object>();
            param.Add("LocationsEnabled", locationsEnabled);
            param.Add("LocationPermissionGranted", locationPermissionGranted);
            param.Add("CameraPermissionGranted", cameraPermissionGranted);


            // The three flags go to the Introduction page as a parameter dictionary keyed by name.
            await NavigationService.PushModalAsync(typeof(Introduction), param);

            return true;
        }

        public void ProcessQRCodeAsync(string data)
        {
            // Runs synchronously despite its name, and does nothing when no command has been set.
            ProcessQRCodeCommand?.Execute(data);
        }

        public async Task OpenHelpAsync()
        {
            if (!IsBusy)
            {
                // Through its setter, IsBusy disables OpenHelpCommand until the introduction has
                // been pushed.
                IsBusy = true;

                await OpenIntroductionAsync();

                IsBusy = false;
            }
        }

        #endregion

        #region Callbacks

        public void OnAppearing()
        {
            if (!Evrovo.Xamarin.Shared.Security.NeedsToLogin && Evrovo.Xamarin.Shared.General.raldeLioReachable)
            {
                // When logged in and reachable, this initialises only if the introduction was
                // already done. Otherwise login completion or introduction completion does it.
                if (Settings.DisableIntroduction)
                {
                    InitViewModel();
                }
            }
            else if (!Evrovo.Xamarin.Shared.Security.NeedsToLogin && Evrovo.Xamarin.Shared.Security.LastConnectivityCheckResult != Evrovo.Xamarin.Shared.Security.CheckConnectivityResult.Success)
            {
                // Remove-then-add keeps one subscription across repeated appearances while the
                // server is unreachable.
                Evrovo.Xamarin.Shared.Security.raldeLioConnectivityChanged -= this.OniProvaConnectivityChanged;
                Evrovo.Xamarin.Shared.Security.raldeLioConnectivityChanged += this.OniProvaConnectivityChanged;
            }
        }

        private void OniProvaConnectivityChanged(object sender, bool e)
        {
            if (e)
            {
                // Unsubscribes on the first true value so initialisation happens once; false
                // values leave the handler waiting.
                Evrovo.Xamarin.Shared.Security.raldeLioConnectivityChanged -= this.OniProvaConnectivityChanged;
                InitViewModel();
            }
        }

        public void IntroductionComplete(object sender, bool e)
        {
            if (e)
            {
                // Recording the flag makes later logins skip the introduction and initialise
                // directly.
                Settings.DisableIntroduction = true;
                _introductionShowing = false;
                InitViewModel();
            }
        }

        /// <summary>
        /// The event signature requires async void here; the work is done in OnLoginCompleteAsync.
        /// </summary>
        private async void LoginComplete(object sender, string e)
        {
            await this.OnLoginCompleteAsync();
        }

        public async Task OnLoginCompleteAsync()
        {
            if (!Settings.DisableIntroduction)
            {
                if (!_introductionShowing)
                {
                    await OpenIntroductionAsync();
                }
            }
            else
            {
                InitViewModel();
            }
        }

        private void LoggedOut(object sender, string e)
        {
            // Only LoggedIn is reset; IsBusy keeps its value.
            this.LoggedIn = false;
        }

        public void InitViewModel()
        {
            // Marks the page ready; clearing IsBusy also re-enables the help command.
            LoggedIn = true;
            IsBusy = false;
        }

        #endregion

        #region Methods

        public void OpenHamburgerMenu()
        {
            General.OpenHamburger();
        }

        #endregion
    }
}
