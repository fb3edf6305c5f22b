/*
 * Requests bearer tokens from the server by posting identifying headers with either an existing
 * token or user credentials, and fetches the token of the signed-in user.
 */
using static Evrovo.Standard.API;
using Evrovo.Xamarin.Shared.Controllers.Interfaces;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Evrovo.Xamarin.Shared.Controllers.Implementations
{
    public class TokenController : ITokenController
    {
        /// <summary>
        /// All inputs travel as request headers and the body is null; the two app ID headers are
        /// always sent, and each other header is added only when its value is not blank. Errors are
        /// always suppressed, ignoreTokenExpiredEvent is passed on to ValidateAPICallResult, and no
        /// connectivity flag is checked before the call.
        /// </summary>
        public async Task<string> GetBearerToken(string bearerToken = null, string username = null, string password = null, string twoFactorCode = null, bool ignoreTokenExpiredEvent = false)
        {
            List<KeyValuePair<string, string>> list = new List<KeyValuePair<string, string>>();
            list.AddRange(new List<KeyValuePair<string, string>> {
                new KeyValuePair<string, string>("x-ipapp-id", "YOUR-IPAPP-ID"),
                new KeyValuePair<string, string>("x-app-id", General.AppID)
            });
            if (!string.IsNullOrWhiteSpace(bearerToken))
            {
                list.Add(new KeyValuePair<string, string>("Authorization", "bearer " + bearerToken));
            }

            if (!string.IsNullOrWhiteSpace(username))
            {
                // Builds the credentials header; for example, username "u1" and password "p1" give
                // "credentials u:u1 pwd:p1", and a null password leaves "pwd:" empty.
                list.Add(new KeyValuePair<string, string>("Authorization", "credentials u:" + username + " pwd:" + password));
            }

            if (!string.IsNullOrWhiteSpace(twoFactorCode))
            {
                list.Add(new KeyValuePair<string, string>("x-two-factor-code", twoFactorCode));
            }

            APICallResult<string> result = await API.PerformAPICall<string, string>(HttpMethod.Post, Settings.raldeLioURL.ToString() + "/api/bearer_tokens", list, null, false, false);
            if (await General.ValidateAPICallResult<string>(result, suppressErrorMessages: true, ignoreTokenExpiredEvent))
            {
                return result.Result;
            }
            return null;
        }

        public async Task<string> GetTokenForCurrentUser(bool suppressErrorMessages)
        {
            // Checks HasInternetConnection first, and returns null when offline or when validation
            // fails.
            if (General.HasInternetConnection)
            {
                var result = await API.PerformAPICall<string>(HttpMethod.Get, Settings.raldeLioURL.ToString() + @"/api/tokens/token");

                if (await General.ValidateAPICallResult(result, suppressErrorMessages: suppressErrorMessages))
                {
                    return result.Result;
                }
                return null;
            }
            else
            {
                return null;
            }
        }
    }
}
