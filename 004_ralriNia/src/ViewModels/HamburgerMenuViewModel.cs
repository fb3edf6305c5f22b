/*
 * Drives the side menu. It builds the list of menu entries, each carrying an ID and an async
 * action, and runs the selected entry's action while blocking reentry. It also shows the app logo
 * and the user's name in the header. Init fills the list and subscribes to the static login and
 * sync events. A completed login reruns Init so titles are rebuilt, a finished sync reloads the
 * logo, and Cleanup detaches only the sync handler.
 */
using Evrovo.Xamarin.Shared;
using Evrovo.Xamarin.Shared.ViewModels;
using ralriNia.Views;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ralriNia.ViewModels
{
    public class HamburgerMenuViewModel : ViewModelBase
    {
        public Command OpenHamburgerSelectedItemCommand { get; }
        public Command LogOutCommand { get; }

        public ObservableCollection<HamburgerItem> HamburgerItems { get; } = new ObservableCollection<HamburgerItem>();

        private HamburgerItem _hamburgerSelectedItem;
        private bool _isBusy;
        private string _appsLogoBase64;

        public HamburgerMenuViewModel()
        {
            // The open command can run only while IsBusy is false. The IsBusy setter calls
            // ChangeCanExecute, so the command stays disabled until a running action finishes.
            OpenHamburgerSelectedItemCommand = new Command(async () => await OpenSelectedHamburgerItemAsync(), () => { return !IsBusy; });
            LogOutCommand = new Command(async () => await LogOutAsync());

            Init();
        }

        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                _isBusy = value;
                NotifyPropertyChanged("IsBusy");
                OpenHamburgerSelectedItemCommand.ChangeCanExecute();
            }
        }

        public HamburgerItem HamburgerSelectedItem
        {
            get { return _hamburgerSelectedItem; }
            set
            {
                _hamburgerSelectedItem = value;
                NotifyPropertyChanged("HamburgerSelectedItem");
            }
        }

        public string LogoutText
        {
            get
            {
                return Languages.AppResources.Logout;
            }
        }

        public string HamburgerTitleText
        {
            get
            {
                // The Menu resource is a template in which %d0 is replaced by the user's friendly
                // name; for example, "Menu %d0" with name N gives "Menu N". Being computed, it
                // refreshes only when OnLoginComplete announces it.
                return Languages.AppResources.Menu.Replace("%d0", Evrovo.Xamarin.Shared.Security.UserFriendlyName);
            }
        }

        public bool AppsLogoPresent
        {
            get { return !string.IsNullOrWhiteSpace(AppsLogoBase64); }
        }

        public string AppsLogoBase64
        {
            // Null is returned as an empty string so bindings never receive null. AppsLogoPresent
            // is derived from this value, which is why the setter notifies it too.
            get { return _appsLogoBase64 ?? ""; }
            set
            {
                _appsLogoBase64 = value;
                NotifyPropertyChanged("AppsLogoBase64");
                NotifyPropertyChanged("AppsLogoPresent");
            }
        }

        /// <summary>
        /// Clears before adding so the calls from the constructor and from each login do not
        /// duplicate entries. Item titles are read from resources at the moment of the call.
        /// </summary>
        public void Init()
        {
            // add your additional items to the HamburgerItems-collection
            HamburgerItems.Clear();
            HamburgerItems.Add(new HamburgerItem { ID = "1", Title = Languages.AppResources.settings, Action = OpenSettingsAsync });
            HamburgerItems.Add(new HamburgerItem { ID = "2", Title = Languages.AppResources.About, Action = OpenAboutAsync });
            HamburgerItems.Add(new HamburgerItem { ID = "3", Title = Languages.AppResources.Feedback, Action = OpenFeedbackAsync });
            HamburgerItems.Add(new HamburgerItem { ID = "4", Title = Languages.AppResources.PrivacyPolicy, Action = OpenPrivacyPolicyAsync });

            SetAppLogo();

            // Removing before adding keeps exactly one subscription even though Init runs
            // repeatedly. Removing a handler that is not attached does nothing.
            Evrovo.Xamarin.Shared.Security.LoginComplete -= OnLoginComplete;
            Evrovo.Xamarin.Shared.Security.LoginComplete += OnLoginComplete;

            General.SyncDataComplete -= OnDataSyncComplete;
            General.SyncDataComplete += OnDataSyncComplete;
        }

        private void OnLoginComplete(object sender, string e)
        {
            Init();
            // LogoutText and HamburgerTitleText are computed from resources and the user's name,
            // so they must be re-announced after login for bound views to refresh.
            NotifyPropertyChanged("LogoutText");
            NotifyPropertyChanged("HamburgerTitleText");
        }

        public async Task OpenSelectedHamburgerItemAsync()
        {
            try
            {
                // Busy is raised before the action is awaited and lowered in finally, so the
                // command is re-enabled even if the action throws.
                this.IsBusy = true;

                // Each item's action receives its own ID; the four handlers below ignore it and
                // return true.
                await HamburgerSelectedItem.Action(HamburgerSelectedItem.ID);

                // Clearing the selection before closing leaves no item selected the next time the
                // menu opens.
                HamburgerSelectedItem = null;

                General.CloseHamburger();
            }
            finally
            {
                this.IsBusy = false;
            }
        }

        private void OnDataSyncComplete(object sender, System.EventArgs e)
        {
            SetAppLogo();
        }

        public void SetAppLogo()
        {
            AppsLogoBase64 = Evrovo.Xamarin.Shared.Settings.AppsLogo;

        }

        #region Hamburger Items

        public async Task<bool> OpenSettingsAsync(string input)
        {
            await NavigationService.PushAsync(typeof(Views.Settings));

            return true;
        }

        public async Task<bool> OpenAboutAsync(string input)
        {
            await NavigationService.PushAsync(new Evrovo.Xamarin.Shared.Views.About(
                new Translations.AboutTranslations(), false, Constants.VERSION));

            return true;
        }

        public async Task<bool> OpenFeedbackAsync(string input)
        {
            await NavigationService.PushAsync(
                new Evrovo.Xamarin.Shared.Views.Feedback(new Translations.FeedbackTranslations(), false));

            return true;
        }

        public async Task<bool> OpenPrivacyPolicyAsync(string input)
        {
            int textSize = 16;

            // Font size defaults to 16 and is replaced by the Font16 application resource when an
            // application exists. Convert.ToInt32 rounds a fractional value, so 16.0 becomes 16.
            if (Application.Current != null)
            {
                textSize = System.Convert.ToInt32(Application.Current.Resources["Font16"]);
            }

            await NavigationService.PushAsync(new Evrovo.Xamarin.Shared.Views.PrivacyPolicy(
                new Translations.PrivacyPolicyTranslations(), textSize, false));

            return true;
        }

        public async Task LogOutAsync()
        {
            General.CloseHamburger();
            await Security.LogoutAsync();
        }

        #endregion

        #region Cleanup

        public override void Cleanup()
        {
            base.Cleanup();
            // Without this, the static sync event would keep a reference to this view model and go
            // on calling SetAppLogo on it.
            General.SyncDataComplete -= OnDataSyncComplete;
        }

        #endregion
    }
}
