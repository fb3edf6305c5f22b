/*
 * Declares the read-only strings for API error dialogs: no internet for data or login, raldeLio
 * unreachable or timed out, invalid URLs, call timeouts, iProva connection errors with and without
 * offline mode, and button labels.
 */
namespace Evrovo.Xamarin.Shared
{
    public interface IApiTranslations
    {
        string NoInternetTitle { get; }
        string NoInternetMessageData { get; }
        string Ok { get; }
        string NoInternetMessageLogin { get; }
        string RaldeLioUnReachableTitle { get; }
        string RaldeLioUnReachableText { get; }
        string NotAniProvaURL { get; }
        string InvalidURL { get; }
        string RaldeLioConnectionTimedOut { get; }
        string ApiCallTimeout { get; }
        string NoiProvaConnectionErrorWithOfflineMode { get; }
        string EnableOfflineMode { get;  }
        string NoiProvaConnectionError { get; }
        string Retry { get; }
        string ReLogin { get; }
    }
}
