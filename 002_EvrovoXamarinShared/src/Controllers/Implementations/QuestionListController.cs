/*
 * Fetches the question list templates linked to a card from the server, returning null when there
 * is no internet connection or the response fails validation.
 */
using Evrovo.Xamarin.Shared.Controllers.Interfaces;
using Evrovo.Xamarin.Shared.DTO.Response;
using Evrovo.Xamarin.Shared.DTO.Response.Cards;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Evrovo.Xamarin.Shared.Controllers.Implementations
{
    public class QuestionListController : IQuestionListController
    {
        public async Task<Envelope<CardQuestionList[]>> GetQuestionListsFromCardAsync(int cardID, bool suppressErrorMessages)
        {
            if (General.HasInternetConnection)
            {
                // Only the first page is requested, with offset 0 and
                // Constants.MAXNUMBEROFLINKEDQUESTIONLISTS as the limit, so templates beyond that
                // count are not returned.
                var result = await API.PerformAPICall<Envelope<CardQuestionList[]>>(HttpMethod.Get, (Settings.raldeLioURL + $"api/card_files/cards/{cardID}/questionlisttemplates?limit={Constants.MAXNUMBEROFLINKEDQUESTIONLISTS}&offset=0&envelope=true"));

                if (await General.ValidateAPICallResult<Envelope<CardQuestionList[]>>(result, suppressErrorMessages: suppressErrorMessages))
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
