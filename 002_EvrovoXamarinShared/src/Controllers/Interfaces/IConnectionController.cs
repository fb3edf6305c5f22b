/*
 * Declares login and connectivity calls: SAML2 data and URL validation for a raldeLio URL,
 * connectivity checks by bearer token or by credentials, SAML2 two-factor completion and log-out
 * posting.
 */
using System.Threading.Tasks;
using Evrovo.Xamarin.Shared.Controllers.Implementations;
using Evrovo.Xamarin.Shared.DTO.Response;
using Evrovo.Xamarin.Shared.ViewModels.Login;

namespace Evrovo.Xamarin.Shared.Controllers.Interfaces
{
    /// <summary>
    /// Controller for the connection checking API
    /// </summary>
    public interface IConnectionController : IController
    {
        Task<Saml2Data> GetSaml2Data(string raldeLioUrl);
        Task<ValidateiProvaURLResult> ValidateiProvaURL(string raldeLioURL);
        /// <summary>
        /// ConnectivityResult is nested in the ConnectionController class, so this interface
        /// depends on that implementation type.
        /// </summary>
        Task<ConnectionController.ConnectivityResult> CheckConnectivityWithBearerToken();
        Task<ConnectionController.ConnectivityResult> CheckConnectivityWithCredentials(string userName, string password, string twoFactorCode);
        Task<SamlTwoStepResult> FinishSaml2TwoFactor(string samlID, string twoFactorCode);
        Task<int> PostLogOutEventAsync(bool suppressErrorMessages = false);
    }
}
