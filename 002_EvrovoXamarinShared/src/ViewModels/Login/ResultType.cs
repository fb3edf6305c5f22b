/*
 * Login outcomes numbered 0 to 7, with None the default value.
 */
namespace Evrovo.Xamarin.Shared.ViewModels.Login
{
    public enum ResultType
    {
        None,
        Success,
        OtherFailure,
        TwoFactorRequired,
        TwoFactorInvalid,
        raldeLioUnReachable,
        InvalidCredentials,
        DeniedAdministratorAccount
    }
}
