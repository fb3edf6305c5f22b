/*
 * Looks up a hyperlink by ID, from the server when it is reachable and from the local database
 * otherwise.
 */
using Evrovo.Xamarin.Shared.Controllers.Interfaces;
using Evrovo.Xamarin.Shared.DBClasses;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Evrovo.Xamarin.Shared.Controllers.Implementations
{
    public class HyperlinkController : IHyperlinkController
    {
        public async Task<DTO.Response.Hyperlink> GetHyperlinkAsync(Guid hyperlinkID, bool suppressErrorMessages)
        {
            if (General.raldeLioReachable)
            {
                var result = await API.PerformAPICall<DTO.Response.Hyperlink>(HttpMethod.Get, Settings.raldeLioURL + @"/api/hyperlinks/" + hyperlinkID.ToString());

                if (await General.ValidateAPICallResult<DTO.Response.Hyperlink>(result, suppressErrorMessages: suppressErrorMessages))
                {
                    return result.Result;
                }
                return null;
            }
            else
            {
                // Offline, the row is found by its primary key in the local Hyperlink table; that
                // type is assignable to the response type, so the found object is returned
                // directly.
                DTO.Response.Hyperlink localHyperlink = General.DbConnection.Find<Hyperlink>(hyperlinkID);
                return localHyperlink;
            }
        }
    }
}
