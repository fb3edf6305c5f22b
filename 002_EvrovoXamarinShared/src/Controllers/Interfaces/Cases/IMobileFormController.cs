/*
 * Declares mobile form access and syncing, plus an offline-forms flag. Unlike the other fetches,
 * GetMobileForms needs suppressErrorMessages passed explicitly, and GetMobileForm takes none.
 */
using System.Threading.Tasks;
using Evrovo.Xamarin.Shared.DTO.Response.Cases;

namespace Evrovo.Xamarin.Shared.Controllers.Interfaces.Cases
{
    public interface IMobileFormController : IController
    {
        bool HasOfflineForms { get; }
        Task<MobileForm[]> GetMobileForms(bool includeDesign, bool suppressErrorMessages);
        Task<MobileForm> GetMobileForm(int formID);
        Task<MobileForm[]> GetMobileFormsFromCardFileAsync(int card_file_id, bool suppressErrorMessages = false);
        Task SyncForms();
    }
}
