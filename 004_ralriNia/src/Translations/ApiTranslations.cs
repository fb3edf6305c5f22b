/*
 * Supplies the shared library's API layer with its user-facing error and prompt texts. Each
 * property reads its AppResources entry on every access, and nothing is cached here.
 */
using Evrovo.Xamarin.Shared;
using ralriNia.Languages;

namespace ralriNia.Translations
{
    public class ApiTranslations : IApiTranslations
    {
        public string NoInternetTitle => AppResources.noInternetTitle;
        public string NoInternetMessageData => AppResources.noInternetMessage_Data;
        public string Ok => AppResources.Ok;
        public string NoInternetMessageLogin => AppResources.noInternetMessage_Login;
        public string RaldeLioUnReachableText => AppResources.raldeLioUnReachableText;
        public string NotAniProvaURL => AppResources.NotAniProvaURL;
        public string InvalidURL => AppResources.InvalidURL;
        public string RaldeLioConnectionTimedOut => AppResources.raldeLioConnectionTimedOut;
        public string ApiCallTimeout => AppResources.ApiCallTimeout;
        public string RaldeLioUnReachableTitle => AppResources.raldeLioUnReachableTitle;
        public string NoiProvaConnectionErrorWithOfflineMode => AppResources.NoiProvaConnectionErrorWithOfflineMode;
        public string EnableOfflineMode => AppResources.EnableOfflineMode;
        public string NoiProvaConnectionError => AppResources.NoiProvaConnectionError;
        /// <summary>
        /// Retry and ReLogin are action captions, not messages.
        /// </summary>
        public string Retry => AppResources.Retry;
        public string ReLogin => AppResources.ReLogin;
    }
}
