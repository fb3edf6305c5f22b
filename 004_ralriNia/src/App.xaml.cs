/*
 * Starts the app: it initializes the shared library and the UI language, updates stored settings
 * and the schema of the local SQLite Case table when the stored version differs from
 * Constants.VERSION, creates any missing tables, and subscribes to login, logout, token-expiry and
 * connectivity events. The constructor then shows the master-detail page and either opens the
 * login page or starts a data sync. Later, OnLoginComplete and OnResume start a sync again, and
 * StartSync skips the sync while a login is still required.
 */
using System;
using System.Threading.Tasks;
using Evrovo.Xamarin.Shared;
using Xamarin.Essentials;
using Xamarin.Forms;
using ralriNia.Themes;
using Shared = Evrovo.Xamarin.Shared;

namespace ralriNia
{
    public partial class App : Application
    {
        public App()
        {
            InitializeComponent();

            // Runs after InitializeComponent, so the theme dictionary replaces the application
            // resources that the XAML loaded, and before MainPage is built.
            SetTheme();

            InitializeApplication();

            MainPage = new NavigationPage(new MainMasterDetail());

            // This is async void and is not awaited, so the constructor returns while the
            // connectivity check is still running; the login page or the sync follows later.
            CheckLoggedInAsync();
        }

        private void InitializeApplication()
        {
            // Shared initialization comes first because the steps after it read shared settings
            // and use General.DbConnection, which is the shared library's connection.
            General.InitXamarinShared();
            SetAppLanguage();
            // On a fresh install the Version getter seeds the stored value with Constants.VERSION,
            // so no migration runs. After an update the ALTER statements run before the table
            // checks; if Case does not exist yet they fail silently, and CreateTable builds it
            // below.
            CheckVersion();

            if (!Db.TableExists("MobileForm"))
            {
                General.DbConnection.CreateTable<Shared.DBClasses.Cases.MobileForm>();
            }

            if (!Db.TableExists("Case"))
            {
                General.DbConnection.CreateTable<Shared.DBClasses.Cases.Case>();
            }

            if (!Db.TableExists("CaseFieldValue"))
            {
                General.DbConnection.CreateTable<Shared.DBClasses.Cases.CaseFieldValue>();
            }

            if (!Db.TableExists("Card"))
            {
                General.DbConnection.CreateTable<Shared.DBClasses.Cards.Card>();
            }

            if (!Db.TableExists("CardFile"))
            {
                General.DbConnection.CreateTable<Shared.DBClasses.Cards.CardFile>();
            }

            // These handlers are attached to static events, so they remain subscribed for as long
            // as the App instance exists.
            Shared.General.TokenExpired += OnTokenExpired;
            Shared.Security.LoginComplete += OnLoginComplete;
            Connectivity.ConnectivityChanged += InternetConnectionChanged;
            Shared.Security.LoggedOut += OnLoggedOut;
        }

        private void OnLoggedOut(object sender, string e)
        {
            Security.OnLoggedOut();
        }

        private async void CheckLoggedInAsync()
        {
            // The login page opens without animation when the shared library reports that a login
            // is needed or when the connectivity check returns anything other than Success;
            // otherwise the sync starts.
            if (Shared.Security.NeedsToLogin || await Shared.Security.CheckConnectivity(true) != Shared.Security.CheckConnectivityResult.Success)
            {
                //er is geen internet, mogelijks niet geauthenticeerd
                await Security.GoToLoginAsync(null, false);
                return;
            }
            else
            {
                StartSync();
            }
        }

        private void SetAppLanguage()
        {
            var localization = Shared.Dependencies.DependencyFactory.GetDependency<Shared.Dependencies.Interfaces.ILocalize>();

            System.Globalization.CultureInfo culture;
            var language = Shared.Security.UserLanguage;
            // A stored user language such as "nl-BE" is used when it is present; an empty value
            // falls back to the device culture.
            if (string.IsNullOrEmpty(language))
            {
                culture = localization.GetCurrentCultureInfo();
            }
            else
            {
                culture = new System.Globalization.CultureInfo(language);
            }

            Languages.AppResources.Culture = culture;
            localization.SetLocale(culture);

            // The translator is invalidated after the culture changes so that it rereads strings
            // in the new language.
            Languages.Translator.Instance.Invalidate();

            Shared.General.AppCulture = Languages.AppResources.Culture;
        }

        private void OnLoginComplete(object sender, string language)
        {
            SetAppLanguage();
            StartSync();
        }

        public static void OnTokenExpired(object sender, bool fired)
        {
            Security.GoToLogin();
        }

        private void InternetConnectionChanged(object sender, ConnectivityChangedEventArgs e)
        {
            // The event arguments are ignored; the alert depends only on the shared reachability
            // flag, and it is suppressed while the user still has to log in.
            if (!Shared.General.raldeLioReachable && !Shared.Security.NeedsToLogin)
                ShowOfflineAlertAsync();
        }

        private async void ShowOfflineAlertAsync()
        {
            await General.DisplayAlertAsync(string.Empty, Languages.AppResources.OfflineMessage, Languages.AppResources.Ok);
        }

        private void CheckVersion()
        {
            var currentVersion = Settings.Version;

            // Version compares by value, so any difference, a downgrade included, is treated as an
            // update.
            if (currentVersion != Constants.VERSION)
            {
                VersionUpdated(currentVersion, Constants.VERSION);
            }
        }

        private void VersionUpdated(Version oldVersion, Version newVersion)
        {
            //eerst versionnumber updaten
            Settings.Version = newVersion;

            //welke settings moeten default worden ingesteld bij een update
            if (newVersion >= new Version(2, 2, 0, 0))
            {
                Settings.DisableIntroduction = true;
            }

            //add the new fields to local database
            if (newVersion >= new Version(2, 5, 0, 0))
            {
                // The column add and its backfill run in one transaction, so a failed UPDATE also
                // rolls back the new column; a column that already exists makes ALTER throw, and
                // the exception is ignored.
                try
                {
                    //execute SQL to add column draft
                    General.DbConnection.RunInTransaction(() =>
                    {
                        General.DbConnection.Execute("ALTER TABLE [Case] ADD COLUMN draft BOOLEAN");
                        General.DbConnection.Execute("UPDATE [Case] SET draft = 0 WHERE draft IS NULL");
                    });
                }
                catch (Exception)
                {
                    //probably added already
                }

                // Each column has its own try, so an existing column does not stop the others from
                // being added.
                try
                {
                    General.DbConnection.Execute("ALTER TABLE [Case] ADD COLUMN currentFieldIndex INTEGER");
                }
                catch (Exception)
                {
                    //probably added already
                }

                try
                {
                    General.DbConnection.Execute("ALTER TABLE [Case] ADD COLUMN savedDateTime TEXT");
                }
                catch (Exception)
                {
                    //probably added already
                }
            }
        }

        /// <summary>
        /// set the theme
        /// </summary>
        public static void SetTheme()
        {
            Current.Resources = new DefaultTheme();
        }

        private async void StartSync()
        {
            // Also called from OnResume and OnLoginComplete; SyncDataAsync has its own
            // reachability, reentry and 30-minute checks.
            if (!Shared.Security.NeedsToLogin)
            {
                await General.SyncDataAsync();
            }
        }

        private Task CleanUpDownloads()
        {
            // new Task followed by Start queues the cleanup on the thread pool, so the caller is
            // not blocked.
            var task = new Task(() =>
            {
                // Spaces are removed from the app name, so "raldeLio Assist" becomes "ralriNia".
                Shared.Dependencies.DependencyFactory.GetDependency<Shared.Dependencies.Interfaces.IDocumentViewer>().CleanUpDocuments(Constants.APPNAME.Replace(" ", string.Empty));
            });
            task.Start();
            return task;
        }

        protected override void OnStart()
        {
            //onder iOS maakt hij dmv deze call de map documenten aan, zonder wordt deze niet aangemaakt!
            CleanUpDownloads();

            AppCenter.Init("YOUR-IOS-APPCENTER-SECRET", "YOUR-ANDROID-APPCENTER-SECRET");
        }

        protected override void OnSleep()
        {
            // Handle when your app sleeps
        }

        protected override void OnResume()
        {
            // Fires before the token refresh and the sync, so resume listeners run first.
            Shared.General.FireAppResumedEvent();

            //token mogelijks verlopen, dus terug refreshen
            Shared.Security.RefreshBearerTokenAsync(false, true);

            // The refresh above is not awaited, so the sync can begin before the refreshed token
            // is available.
            StartSync();
        }
    }
}
