/*
 * Declares app setting lookup by name, optionally scoped to an app ID, plus logo and iBeacon UUID
 * sync calls and an iBeaconUUIDSynced event.
 */
using System;
using System.Threading.Tasks;

namespace Evrovo.Xamarin.Shared.Controllers.Interfaces
{
    /// <summary>
    /// Controller for application settings API
    /// </summary>
    public interface IAppSettingController : IController
    {
        Task<string> GetSetting(string settingName, Guid appID = new Guid(), bool suppressErrorMessages = false);

        Task SyncAppsLogoAsync();

        Task SynciBeaconUUID();

        event EventHandler iBeaconUUIDSynced;
    }
}
