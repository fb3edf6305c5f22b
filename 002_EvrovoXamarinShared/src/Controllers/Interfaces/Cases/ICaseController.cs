/*
 * Declares case submission and listing: NewCaseAsync takes a form ID, saved fields and two
 * offline-saving flags, and GetCasesAsync pages a reporter's cases.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Evrovo.Xamarin.Shared.DTO.Request.Cases;
using Evrovo.Xamarin.Shared.DTO.Response;
using Evrovo.Xamarin.Shared.DTO.Response.Cases;

namespace Evrovo.Xamarin.Shared.Controllers.Interfaces.Cases
{
    public interface ICaseController : IController
    {
        Task<NewCaseResult> NewCaseAsync(int formID, IEnumerable<SavedField> fields, bool forceSaveOffline, bool saveOfflineOnSendError, bool suppressErrorMessages = false);
        /// <summary>
        /// Takes limit before offset, the reverse of the card controller's paging order.
        /// </summary>
        Task<Envelope<DTO.Response.Cases.Case[]>> GetCasesAsync(Guid reporter_id, int limit, int offset, bool envelope, bool suppressErrorMessages = false);
    }
}
