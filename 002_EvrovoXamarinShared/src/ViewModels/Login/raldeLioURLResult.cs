/*
 * raldeLio URL result states numbered 0 to 4, None the default.
 */
namespace Evrovo.Xamarin.Shared.ViewModels.Login
{
    public enum raldeLioURLResult
    {
        None,
        Success,
        NoInternetConnection,
        HostUnreachable,
        OtherIssue
    }
}
