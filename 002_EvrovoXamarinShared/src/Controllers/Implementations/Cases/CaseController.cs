/*
 * Fetches a reporter's cases from the server and submits new cases, storing a case in the local
 * database instead when the server is unreachable, when offline saving is forced, or when a send
 * fails and the caller allows it. NewCaseAsync calls itself with forceSaveOffline set to reach its
 * local branch, so offline storage goes through one path, which also calls
 * General.OfflineCaseInserted. Neither method throws for an unreachable server or a rejected
 * response; they return null or a failure result instead.
 */
using Evrovo.Xamarin.Shared.Controllers.Interfaces.Cases;
using Evrovo.Xamarin.Shared.DBClasses.Cases;
using Evrovo.Xamarin.Shared.DTO.Request.Cases;
using Evrovo.Xamarin.Shared.DTO.Response.Cases;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace Evrovo.Xamarin.Shared.Controllers.Implementations.Cases
{
    class CaseController : ICaseController
    {
        /// <summary>
        /// Returns null both when the server is unreachable and when ValidateAPICallResult rejects
        /// the response, so callers cannot tell the two apart from the result; limit and offset
        /// page through the cases of the single reporter_id.
        /// </summary>
        public async Task<DTO.Response.Envelope<DTO.Response.Cases.Case[]>> GetCasesAsync(Guid reporter_id, int limit, int offset, bool envelope, bool suppressErrorMessages)
        {
            if (General.raldeLioReachable)
            {
                var result = await API.PerformAPICall<DTO.Response.Envelope<DTO.Response.Cases.Case[]>>(HttpMethod.Get, (Settings.raldeLioURL + string.Format("api/cases?reporter_ids={0}&limit={1}&offset={2}&envelope={3}", reporter_id, limit, offset, envelope)));

                if (await General.ValidateAPICallResult<DTO.Response.Envelope<DTO.Response.Cases.Case[]>>(result, suppressErrorMessages: suppressErrorMessages))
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

        public async Task<NewCaseResult> NewCaseAsync(int formID, IEnumerable<SavedField> fields, bool forceSaveOffline, bool saveOfflineOnSendError, bool suppressErrorMessages)
        {
            if (General.raldeLioReachable && !forceSaveOffline)
            {
                DTO.Request.Cases.Case caseToSend = new DTO.Request.Cases.Case()
                {
                    form_id = formID,
                    fields = fields
                };

                var result = await API.PerformAPICall<DTO.Request.Cases.Case, DTO.Response.Cases.SendFormResult>(HttpMethod.Post, Settings.raldeLioURL + "api/cases?strict_validation=false", null, caseToSend, true, true);

                if (await General.ValidateAPICallResult<DTO.Response.Cases.SendFormResult>(result, suppressErrorMessages: suppressErrorMessages))
                {
                    // CaseNumber needs created_identifier to be an integer string, since int.Parse
                    // throws otherwise, while CaseNumberToDisplay keeps the raw text; for example
                    // "1042" gives 1042 and "1042".
                    return new NewCaseResult()
                    {
                        CaseNumber = int.Parse(result.Result.created_identifier),
                        CaseNumberToDisplay = result.Result.created_identifier,
                        Success = true,
                        SavedOffline = false
                    };
                }
                else
                {
                    if (saveOfflineOnSendError)
                    {
                        // Calling back with forceSaveOffline true and saveOfflineOnSendError false
                        // goes straight to the local branch and cannot recurse again; its result
                        // is ignored because that branch reports success unless the insert throws.
                        await NewCaseAsync(formID, fields, true, false, suppressErrorMessages);
                        AppCenter.TrackError(new Exception("Error sending form: " + JSON.Serialize(result)));

                        return new NewCaseResult()
                        {
                            CaseNumber = -1,
                            SavedOffline = true,
                            Success = true
                        };
                    }
                    else
                    {
                        return new NewCaseResult()
                        {
                            CaseNumber = -1,
                            SavedOffline = false,
                            Success = false
                        };
                    }
                }
            }
            else
            {
                // The fields are stored as JSON with a fixed-width 14-digit timestamp, from year
                // to second, in the invariant culture, so stored times compare in order as plain
                // strings.
                DBClasses.Cases.Case caseToSend = new DBClasses.Cases.Case()
                {
                    formID = formID,
                    fields = JSON.Serialize(fields),
                    draft = false,
                    savedDateTime = DateTime.Now.ToString("yyyyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture)
                };

                General.DbConnection.Insert(caseToSend);

                General.OfflineCaseInserted();

                return new NewCaseResult()
                {
                    CaseNumber = -1,
                    SavedOffline = true,
                    Success = true
                };
            }
        }
    }
}
