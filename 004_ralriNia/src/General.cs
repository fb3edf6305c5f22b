/*
 * Provides static helpers around the shared library: the database connection, the hamburger menu
 * of the master-detail page that registers itself from its constructor, alerts marshalled to the
 * main thread, and a data sync that is throttled and guarded against reentry and raises
 * SyncDataComplete.
 */
using System;
using System.Threading.Tasks;
using ralriNia.Views;
using static Evrovo.Xamarin.Shared.Controllers.Instances;
using Xamarin.Forms;
using Shared = Evrovo.Xamarin.Shared;

namespace ralriNia
{
    public static class General
    {
        static MainMasterDetail _objMasterDetail = null;


        #region "properties"

        public static SQLite.SQLiteConnection DbConnection
        {
            get { return Shared.General.DbConnection; }
            set { Shared.General.DbConnection = value; }
        }

        #endregion

        #region "events"

        public static event EventHandler SyncDataComplete;

        #endregion

        public static void OpenHamburger()
        {
            _objMasterDetail.IsPresented = true;
        }

        public static void CloseHamburger()
        {
            // Does nothing before MainMasterDetail has registered itself.
            if (_objMasterDetail != null)
                _objMasterDetail.IsPresented = false;
        }

        public static void RegisterMasterDetailPage(MainMasterDetail masterDetail)
        {
            _objMasterDetail = masterDetail;
        }

        public static async Task DisplayAlertAsync(string title, string message, string cancel)
        {
            // The TaskCompletionSource lets the caller await the dismissal of the alert, even
            // though the alert is shown from a main-thread callback.
            var finished = new TaskCompletionSource<bool>();
            Device.BeginInvokeOnMainThread(async () =>
            {
                await Shared.General.CurrentPage.DisplayAlert(title, message, cancel);
                finished.SetResult(true);
            });
            await finished.Task;
        }

        /// <summary>
        /// Eerst de Shared API initialiseren
        /// </summary>
        public static void InitXamarinShared()
        {
            Shared.General.Init(Constants.APPNAME, Constants.APPID, new Translations.ApiTranslations(), new Version("5.7.0.5"));
        }

        /// <summary>
        /// Locally we build the following data:
        /// - Akkoordverklaring
        /// - AppsLogo
        /// - iBeacon datums
        /// - offline feedback not yet sended
        /// - max GPS distance
        /// </summary>
        /// <returns></returns>
        public static async Task SyncDataAsync()
        {
            if (!Shared.General.raldeLioReachable)
                return;

            // _syncing is set before the first await and cleared in finally, so a second call made
            // during a sync returns at once and a failed sync still allows later calls.
            if (_syncing)
                return; //al bezig

            try
            {
                _syncing = true;
                
                //ophalen van gegevens gaat enkel dikwijls, vandaar controle
                if (Settings.LastSyncDateTime.AddMinutes(30) < DateTime.UtcNow)
                {
                    await SettingController.SyncPrivacyPolicy();
                    await AppSettingController.SyncAppsLogoAsync();

                    Settings.LastSyncDateTime = DateTime.UtcNow;
                }

                // The beacon data and the feedback upload run on every sync, not only every 30
                // minutes.
                await AppSettingController.SynciBeaconUUID();

                await FeedbackController.SendFeedback();

                //get GPS max distance
                Settings.MaxGPSDistance = int.Parse(await AppSettingController.GetSetting(Constants.AppSettings.GPSMAXDISTANCE, new Guid(Constants.APPID), true) ?? "100");

                // Raised with a null sender and null arguments, and only after every step has
                // succeeded.
                SyncDataComplete?.Invoke(null, null);
            }
            finally
            {
                _syncing = false;
            }
        }

        static bool _syncing = false;
    }
}
