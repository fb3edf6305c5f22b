/*
 * Declares bearer token retrieval where every argument is optional, so a call may pass an existing
 * token, credentials with a two-factor code, or nothing.
 */
using System.Threading.Tasks;

namespace Evrovo.Xamarin.Shared.Controllers.Interfaces
{
    /// <summary>
    /// Controller for token management API
    /// </summary>
    public interface ITokenController : IController
    {
        Task<string> GetBearerToken(string bearerToken = null, string username = null,
            string password = null, string twoFactorCode = null, bool ignoreTokenExpiredEvent = false);

        Task<string> GetTokenForCurrentUser(bool suppressErrorMessages = false);
    }
}
