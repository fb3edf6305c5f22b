/*
 * Declares setting lookup and privacy policy syncing; a one-argument call binds to the overload
 * without suppressErrorMessages.
 */
using System.Threading.Tasks;

namespace Evrovo.Xamarin.Shared.Controllers.Interfaces
{
    /// <summary>
    /// Controller for settings API
    /// </summary>
    public interface ISettingController : IController
    {
        Task<string> GetSetting(string settingName);
        Task<string> GetSetting(string settingName, bool suppressErrorMessages);
        Task SyncPrivacyPolicy();
    }
}
