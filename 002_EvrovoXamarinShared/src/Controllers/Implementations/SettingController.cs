/*
 * Reads named settings from the server and uses them to keep the locally stored privacy policy
 * current.
 */
using Evrovo.Xamarin.Shared.Controllers.Interfaces;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Evrovo.Xamarin.Shared.Controllers.Implementations
{
    public class SettingController : ISettingController
    {
        /// <summary>
        /// Delegates with suppressErrorMessages set to false.
        /// </summary>
        public async Task<string> GetSetting(string settingName)
        {
            return await GetSetting(settingName, suppressErrorMessages: false);
        }

        /// <summary>
        /// Returns null when the server is unreachable or validation fails, which callers such as
        /// SyncPrivacyPolicy treat as no value.
        /// </summary>
        public async Task<string> GetSetting(string settingName, bool suppressErrorMessages)
        {
            if (General.raldeLioReachable)
            {
                var url = Settings.raldeLioURL + @"/api/settings/" + settingName;
                var objResult = await API.PerformAPICall<string>(HttpMethod.Get, url);

                if (await General.ValidateAPICallResult<string>(objResult, suppressErrorMessages: suppressErrorMessages))
                {
                    return objResult.Result;
                }
                return null;
            }
            else
            {
                return null;
            }
        }

        public async Task SyncPrivacyPolicy()
        {
            // Errors are suppressed, and a null result leaves the previously stored
            // Settings.PrivacyPolicy in place.
            string privacyPolicy = await GetSetting("privacy_policy", true);

            if (privacyPolicy != null)
            {
                Settings.PrivacyPolicy = privacyPolicy;
            }
        }
    }
}
