/*
 * Reads named app settings from the raldeLio server and falls back to locally stored values when
 * the server is unreachable. It also syncs two of those settings into Settings. Both sync methods
 * run only when their feature is enabled, and both call GetSetting with error messages suppressed.
 */
using System;
using System.Threading.Tasks;
using static Evrovo.Standard.API;
using Evrovo.Xamarin.Shared.Controllers.Interfaces;
using Evrovo.Xamarin.Shared.DBClasses;

namespace Evrovo.Xamarin.Shared.Controllers.Implementations
{
    public class AppSettingController : IAppSettingController
    {
        public event EventHandler iBeaconUUIDSynced;

        public async Task<string> GetSetting(string settingName, Guid appID = default(Guid), bool suppressErrorMessages = false)
        {
            if (General.raldeLioReachable)
            {
                // An empty appID asks for the general setting, and any other ID scopes the request
                // to that app's settings.
                var url = appID.Equals(Guid.Empty) ? Settings.raldeLioURL + $"/api/apps/settings/{settingName}" : Settings.raldeLioURL + $"/api/apps/{appID}/settings/{settingName}";
                var objResult = await API.PerformAPICall<string>(System.Net.Http.HttpMethod.Get, url, new[] { new System.Collections.Generic.KeyValuePair<string, string>("x-ipapp-id", General.IP_APP_ID) });
                if (await General.ValidateAPICallResult(objResult, suppressErrorMessages))
                    return objResult.Result;
                return null;
            }
            else
            {
                // When offline, only APPSLOGO has a stored fallback, and every other name yields
                // null.
                switch (settingName)
                {
                    case "APPSLOGO":
                        return Settings.AppsLogo;
                    default:
                        return null;
                }
            }
        }

        public async Task SyncAppsLogoAsync()
        {
            if (General.IsFeatureEnabled(General.Features.AppsLogo))
            {
                var appsLogo = await GetSetting("APPSLOGO", default(Guid), true);
                // A literal "null" string from the server counts as no logo and clears the stored
                // value.
                if (appsLogo != null && appsLogo != "null")
                    Settings.AppsLogo = appsLogo;
                else
                    Settings.AppsLogo = null;
            }
        }

        public async Task SynciBeaconUUID()
        {
            if (General.IsFeatureEnabled(General.Features.iBeaconUUID))
            {
                // The result is stored even when it is null. The event fires afterwards with a
                // null sender and null arguments, so handlers read the new value from Settings.
                Settings.iBeaconUUID = await GetSetting("IBEACONUUID", Guid.Parse("D9533234-8D29-4685-AB8C-E357517410A3"), true);
                iBeaconUUIDSynced?.Invoke(null, null);
            }
        }
    }
}
