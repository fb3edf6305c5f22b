using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Evrovo.Xamarin.Shared.Alerting;
using Evrovo.Xamarin.Shared.Dependencies;
using Evrovo.Xamarin.Shared.Dependencies.Interfaces;
using Hyperlink = Evrovo.Xamarin.Shared.DTO.Response.Hyperlink;
using Evrovo.Xamarin.Shared.Interfaces;
using Evrovo.Xamarin.Shared.Navigation;
using Evrovo.Xamarin.Shared.ViewModels.Login;
using Newtonsoft.Json.Linq;
using SQLite;
using Xamarin.Essentials;
using Xamarin.Forms;
using static Evrovo.Standard.API;

namespace Evrovo.Xamarin.Shared
{
    /// <summary>
    /// App-wide state and helpers of the shared layer. Init must run first: it names the app, sets
    /// the translations and services and opens the local database.
    /// </summary>
    public static class General
    {
        public enum ExecutionContextType
        {
            Normal,
            UnitTest,
        }

        /// <summary>
        /// Server functions that not every server version offers; see IsFeatureEnabled.
        /// </summary>
        public enum Features
        {
            AppsLogo,
            BearerTokens,
            DocumentHitLogging,
            MaintenanceMode,
            PostLogoutEvent,
            QuestionListCorrectiveActions,
            RelatedMobileForms,
            RelatedQuestionLists,
            SearchCard,
            SetCardLocationData,
            iBeaconUUID,
        }

        /// <summary>
        /// Texts used when a hyperlink is followed.
        /// </summary>
        public interface IFollowHyperlinkTranslations
        {
            string Ok { get; }
            string UnSupportedHyperlinkTargetTitle { get; }
            string UnSupportedHyperlinkTargetDescription { get; }
            /// <summary>
            /// Holds {0}, which is replaced by the target of the link.
            /// </summary>
            string OfflineUnSupportedHyperlinkTarget { get; }
            string HyperlinkTargetUnavailableTitle { get; }
            string HyperlinkTargetUnavailableDescription { get; }
        }

        /// <summary>
        /// CanOpen is false when the link was not found, is unavailable or has a target type that
        /// cannot be opened; the user has then been told why.
        /// </summary>
        public class ValidateHyperlinkResult
        {
            public bool CanOpen { get; set; }
            public Hyperlink HyperlinkInfo { get; set; }
            /// <summary>
            /// The target type is not supported here and is opened in the browser instead.
            /// </summary>
            public bool OpenViaWeb { get; set; }
        }

        public static event EventHandler AppResumed;
        /// <summary>
        /// Raised when the server rejects the token and it could not be renewed; the app shows its
        /// login page.
        /// </summary>
        public static event EventHandler<bool> TokenExpired;
        /// <summary>
        /// Raised after a case that could not be sent was stored in the local Case table.
        /// </summary>
        public static event EventHandler OfflineCaseAdded;

        /// <summary>
        /// The x-ipapp-id header value sent to the server.
        /// </summary>
        public const string IP_APP_ID = "YOUR-IPAPP-ID";

        /// <summary>
        /// Any context other than Normal keeps settings and sign-in state in memory and stays away
        /// from the platform.
        /// </summary>
        public static ExecutionContextType ExecutionContext { get; set; } = ExecutionContextType.Normal;
        /// <summary>
        /// Also the key of the account in secure storage.
        /// </summary>
        public static string AppName { get; private set; }
        public static string AppID { get; private set; }
        /// <summary>
        /// The lowest server version the app works with; an older server gives WrongiProvaVersion.
        /// </summary>
        public static Version AppMiniProvaVersion { get; private set; }
        public static CultureInfo AppCulture { get; set; } = CultureInfo.CurrentCulture;

        public static SQLiteConnection DbConnection { get; set; }
        public static SQLiteAsyncConnection AsyncDbConnection { get; set; }
        public static IDatabase Database { get; set; }
        public static IAlertService AlertService { get; set; }
        public static INavigationService NavigationService { get; set; }

        /// <summary>
        /// The page on top: the last modal page, else the last page of the navigation stack.
        /// </summary>
        public static Page CurrentPage
        {
            get
            {
                if (NavigationService.ModalStack.Count > 0)
                    return NavigationService.ModalStack.Last();
                if (NavigationService.NavigationStack.Count > 0)
                    return NavigationService.NavigationStack.Last();
                return Application.Current?.MainPage;
            }
        }

        public static bool HasInternetConnection
        {
            get { return Connectivity.NetworkAccess == NetworkAccess.Internet; }
        }

        /// <summary>
        /// True while the device is online and the last connectivity check of Security succeeded.
        /// </summary>
        public static bool raldeLioReachable
        {
            get { return HasInternetConnection && Security.LastConnectivityCheckResult == Security.CheckConnectivityResult.Success; }
        }

        /// <summary>
        /// Bearer tokens came with server 5.6.1.0 (a SAML login raises the stored version to it);
        /// every other feature is there from the lowest server version the app accepts.
        /// </summary>
        static readonly Dictionary<Features, Version> _featureVersions = new Dictionary<Features, Version>
        {
            { Features.BearerTokens, new Version("5.6.1.0") },
        };

        public static void Init(string appName, string appID, IApiTranslations apiTranslations, Version minimumServerVersion)
        {
            AppName = appName;
            AppID = appID;
            AppMiniProvaVersion = minimumServerVersion;
            Translations.ApiTranslations = apiTranslations;

            Database = new Database();
            AlertService = new AlertService();
            NavigationService = new NavigationService();

            var databasePath = Path.Combine(DependencyFactory.GetDependency<IFileSystemOperations>().GetAppDataFolder(), appName.Replace(" ", string.Empty) + ".db3");
            DbConnection = new SQLiteConnection(databasePath);
            AsyncDbConnection = new SQLiteAsyncConnection(databasePath);

            // The app creates its own tables (forms, cases, cards); these are the ones the shared
            // controllers use. CreateTable leaves an existing table and its rows in place.
            DbConnection.CreateTable<DBClasses.Feedback>();
            DbConnection.CreateTable<DBClasses.DocumentComment>();
            DbConnection.CreateTable<DBClasses.DocumentHit>();
            DbConnection.CreateTable<DBClasses.Hyperlink>();
            DbConnection.CreateTable<DBClasses.DocumentPersonalComment>();
        }

        /// <summary>
        /// Features follow the server version stored by the last connectivity check or login, so
        /// before the first contact (version 0.0) none is enabled.
        /// </summary>
        public static bool IsFeatureEnabled(Features feature)
        {
            Version required = _featureVersions.ContainsKey(feature) ? _featureVersions[feature] : AppMiniProvaVersion;
            return Settings.raldeLioVersion >= required;
        }

        /// <summary>
        /// True when the server answered with a 2xx status. Otherwise the user is told what went
        /// wrong, unless suppressErrorMessages is set; a token the server calls expired or invalid
        /// raises TokenExpired instead, unless ignoreTokenExpiredEvent is set. Two-factor answers
        /// are left to the login flow.
        /// </summary>
        public static async Task<bool> ValidateAPICallResult<T>(APICallResult<T> result, bool suppressErrorMessages = false, bool ignoreTokenExpiredEvent = false)
        {
            if (result.CallStatus == CallStatusType.Success && (int)result.StatusCode >= 200 && (int)result.StatusCode < 300)
                return true;

            if (result.TokenExpired || result.InvalidToken)
            {
                if (!ignoreTokenExpiredEvent)
                    InvokeTokenExpiredEvent();
                return false;
            }

            if (result.TwoFactorRequired || result.TwoFactorInvalid || suppressErrorMessages)
                return false;

            string title = string.Empty;
            string message;
            switch (result.CallStatus)
            {
                case CallStatusType.NoInternetConnection:
                    title = Translations.ApiTranslations.NoInternetTitle;
                    message = Translations.ApiTranslations.NoInternetMessageData;
                    break;
                case CallStatusType.HostNotReachable:
                case CallStatusType.OtherIssue:
                    title = Translations.ApiTranslations.RaldeLioUnReachableTitle;
                    message = Translations.ApiTranslations.RaldeLioUnReachableText;
                    break;
                case CallStatusType.Timeout:
                    message = Translations.ApiTranslations.ApiCallTimeout;
                    break;
                default:
                    // An error status, a reply that could not be read or parsed.
                    message = Translations.ApiTranslations.NoiProvaConnectionError;
                    break;
            }
            await DisplayAlertAsync(title, message, Translations.ApiTranslations.Ok);
            return false;
        }

        /// <summary>
        /// For a download that broke off after the call itself succeeded.
        /// </summary>
        public static async Task StreamAPICallFailed()
        {
            await DisplayAlertAsync(string.Empty, Translations.ApiTranslations.NoiProvaConnectionError, Translations.ApiTranslations.Ok);
        }

        public static void FireAppResumedEvent()
        {
            AppResumed?.Invoke(null, EventArgs.Empty);
        }

        public static void InvokeTokenExpiredEvent()
        {
            TokenExpired?.Invoke(null, true);
        }

        public static void OfflineCaseInserted()
        {
            OfflineCaseAdded?.Invoke(null, EventArgs.Empty);
        }

        public static async Task DisplayAlertAsync(string title, string message, string cancel)
        {
            await InvokeOnMainThreadAsync(async () => await AlertService.DisplayAlert(title, message, cancel));
        }

        /// <summary>
        /// Runs the action on the UI thread and completes when it has; an exception it throws is
        /// thrown here. Outside the Normal context there is no UI thread, so the action runs on the
        /// caller's.
        /// </summary>
        public static async Task InvokeOnMainThreadAsync(Func<Task> action)
        {
            if (ExecutionContext != ExecutionContextType.Normal)
            {
                await action();
                return;
            }

            var finished = new TaskCompletionSource<bool>();
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    await action();
                    finished.SetResult(true);
                }
                catch (Exception e)
                {
                    finished.SetException(e);
                }
            });
            await finished.Task;
        }

        /// <summary>
        /// The back button: a page (or its view model) that is ICustomBack decides first; when it
        /// returns null, the top modal page is closed, else the top page of the navigation stack.
        /// The first page of the stack stays.
        /// </summary>
        public static async Task GoBackAsync()
        {
            Page page = CurrentPage;
            ICustomBack customBack = (page as ICustomBack) ?? (page?.BindingContext as ICustomBack);
            if (customBack != null && await customBack.GoBackAsync() != null)
                return;

            if (NavigationService.ModalStack.Count > 0)
                await Application.Current.MainPage.Navigation.PopModalAsync();
            else if (NavigationService.NavigationStack.Count > 1)
                await NavigationService.PopAsync(true);
        }

        /// <summary>
        /// Extension: the page that holds the element, or null while it is not in a page.
        /// </summary>
        public static Page GetCurrentPage(this Element element)
        {
            Element parent = element;
            while (parent != null && !(parent is Page))
                parent = parent.Parent;
            return parent as Page;
        }

        /// <summary>
        /// Checks the address with the server and, when it is one, stores it as raldeLioURL.
        /// </summary>
        public static async Task<ValidateiProvaURLResult> SetiProvaURL(string url)
        {
            var result = await Controllers.Instances.ConnectionController.ValidateiProvaURL(url);
            if (result.Result == raldeLioURLResult.Success)
                Settings.SetSetting("raldeLioURL", url);
            return result;
        }

        /// <summary>
        /// Fetches the hyperlink (offline from the local Hyperlink table) and checks that this
        /// screen can open its target; the user is told when it cannot.
        /// </summary>
        public static async Task<ValidateHyperlinkResult> ValidateHyperlinkAsync(Guid hyperlinkID, IFollowHyperlinkTranslations translations, string[] supportedTypes, bool allowOpenUnsupportedViaWeb = false)
        {
            var result = new ValidateHyperlinkResult();
            var hyperlink = await Controllers.Instances.HyperlinkController.GetHyperlinkAsync(hyperlinkID);
            if (hyperlink == null)
            {
                // Online, the failed call has already shown its message.
                if (!raldeLioReachable)
                    await DisplayAlertAsync(translations.HyperlinkTargetUnavailableTitle, translations.HyperlinkTargetUnavailableDescription, translations.Ok);
                return result;
            }

            result.HyperlinkInfo = hyperlink;
            if (!hyperlink.available)
            {
                await DisplayAlertAsync(string.Empty, hyperlink.unavailable_reason, translations.Ok);
            }
            else if (supportedTypes.Contains(hyperlink.target_type))
            {
                result.CanOpen = true;
            }
            else if (allowOpenUnsupportedViaWeb && raldeLioReachable)
            {
                result.CanOpen = true;
                result.OpenViaWeb = true;
            }
            else if (allowOpenUnsupportedViaWeb)
            {
                await DisplayAlertAsync(string.Empty, string.Format(translations.OfflineUnSupportedHyperlinkTarget, hyperlink.target_id), translations.Ok);
            }
            else
            {
                await DisplayAlertAsync(translations.UnSupportedHyperlinkTargetTitle, translations.UnSupportedHyperlinkTargetDescription, translations.Ok);
            }
            return result;
        }

        public static async Task OpenViaWebAsync(string url)
        {
            await Launcher.OpenAsync(new Uri(url));
        }

        /// <summary>
        /// The link's address with the card it was followed from, e.g. "...?objectid=12".
        /// </summary>
        public static string AddHyperlinkParameter(Hyperlink hyperlink, int cardID)
        {
            return AddUrlSeperator(hyperlink.target_url) + "objectid=" + cardID;
        }

        /// <summary>
        /// Appends "?" to an address without a query and "&amp;" to one with a query, so a
        /// parameter can follow.
        /// </summary>
        public static string AddUrlSeperator(string url)
        {
            if (!url.Contains("?"))
                return url + "?";
            if (url.EndsWith("?") || url.EndsWith("&"))
                return url;
            return url + "&";
        }

        /// <summary>
        /// The bearer token is a JWT; the claims sub (user id), name and language of its payload fill
        /// the user properties of Security. Missing claims leave them as they are.
        /// </summary>
        public static void UpdateUserPropertiesFromBearerToken()
        {
            var token = Security.BearerToken;
            if (string.IsNullOrWhiteSpace(token))
                return;

            var parts = token.Split('.');
            if (parts.Length != 3)
                return;

            // base64url without padding
            string payload = parts[1].Replace('-', '+').Replace('_', '/');
            payload = payload.PadRight(payload.Length + (4 - payload.Length % 4) % 4, '=');
            var claims = JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(payload)));

            if (claims["sub"] != null)
                Security.UserID = (string)claims["sub"];
            if (claims["name"] != null)
                Security.UserFriendlyName = (string)claims["name"];
            if (claims["language"] != null)
                Security.UserLanguage = (string)claims["language"];
        }

        /// <summary>
        /// Brings the local copy of a card file and its cards (used offline) up to date: cards gone
        /// from the server are removed, new and changed ones fetched.
        /// </summary>
        public static async Task SyncCardFileAsync(int cardFileID)
        {
            var cardFile = await Controllers.Cards.Instances.CardFileController.GetCardFileAsync(cardFileID, true);
            var syncInfo = await Controllers.Cards.Instances.CardFileController.GetSynchronizationInfoAsync(cardFileID, true);
            if (cardFile == null || syncInfo == null)
                return;

            DbConnection.InsertOrReplace(DBClasses.Cards.CardFile.FromDTO(cardFile));

            var localCards = DbConnection.Query<DBClasses.Cards.Card>("SELECT card_id, last_modified_datetime FROM Card WHERE card_file_id = ?", cardFileID);
            foreach (var localCard in localCards.Where(c => !syncInfo.Any(s => s.card_id == c.card_id)))
                DbConnection.Delete<DBClasses.Cards.Card>(localCard.card_id);

            var cardsToFetch = syncInfo
                .Where(s => !localCards.Any(c => c.card_id == s.card_id && c.last_modified_datetime == ToDateTime(s.last_modified_datetime)))
                .Select(s => s.card_id)
                .ToList();

            const int pageSize = 100;
            for (int offset = 0; cardsToFetch.Count > 0; offset += pageSize)
            {
                var page = await Controllers.Cards.Instances.CardController.GetCardsByCardFileIDAsync(cardFileID, offset, pageSize, false, false, true);
                if (page?.data == null || page.data.Length == 0)
                    break;

                foreach (var card in page.data.Where(c => cardsToFetch.Contains(c.card_id)))
                {
                    DbConnection.InsertOrReplace(DBClasses.Cards.Card.FromDTO(card));
                    cardsToFetch.Remove(card.card_id);
                }
            }
        }

        public static Stream Base64ToStream(string base64)
        {
            return new MemoryStream(Convert.FromBase64String(base64));
        }

        static readonly Dictionary<string, string> _mimeTypes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { ".pdf", "application/pdf" },
            { ".doc", "application/msword" },
            { ".docx", "application/vnd.openxmlformats-officedocument.wordprocessingml.document" },
            { ".xls", "application/vnd.ms-excel" },
            { ".xlsx", "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet" },
            { ".ppt", "application/vnd.ms-powerpoint" },
            { ".pptx", "application/vnd.openxmlformats-officedocument.presentationml.presentation" },
            { ".txt", "text/plain" },
            { ".csv", "text/csv" },
            { ".rtf", "application/rtf" },
            { ".htm", "text/html" },
            { ".html", "text/html" },
            { ".xml", "text/xml" },
            { ".jpg", "image/jpeg" },
            { ".jpeg", "image/jpeg" },
            { ".png", "image/png" },
            { ".gif", "image/gif" },
            { ".bmp", "image/bmp" },
            { ".mp3", "audio/mpeg" },
            { ".mp4", "video/mp4" },
            { ".zip", "application/zip" },
        };

        /// <summary>
        /// From the file's extension; unknown extensions give application/octet-stream.
        /// </summary>
        public static string GetMimeType(string fileName)
        {
            var extension = Path.GetExtension(fileName);
            return _mimeTypes.ContainsKey(extension) ? _mimeTypes[extension] : "application/octet-stream";
        }

        /// <summary>
        /// Replaces every character that a file name may not hold on any platform with "_".
        /// </summary>
        public static string MakeSafeFileName(string fileName)
        {
            var invalidChars = Path.GetInvalidFileNameChars().Concat(new[] { '\\', '/', ':', '*', '?', '"', '<', '>', '|' }).ToArray();
            return new string(fileName.Select(c => invalidChars.Contains(c) || char.IsControl(c) ? '_' : c).ToArray());
        }

        public static string RemoveHTMLTags(string html)
        {
            return Regex.Replace(html, "<.*?>", string.Empty, RegexOptions.Singleline);
        }

        /// <summary>
        /// Reads the "yyyyMMddHHmmss" form the server and the settings use; throws FormatException
        /// on any other form.
        /// </summary>
        public static DateTime ToDateTime(string value)
        {
            return DateTime.ParseExact(value, "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
        }
    }
}
