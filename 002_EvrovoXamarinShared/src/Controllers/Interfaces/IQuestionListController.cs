/*
 * Declares fetching the question lists of a card by its int ID, wrapped in an Envelope.
 */
using System.Threading.Tasks;
using Evrovo.Xamarin.Shared.DTO.Response;
using Evrovo.Xamarin.Shared.DTO.Response.Cards;

namespace Evrovo.Xamarin.Shared.Controllers.Interfaces
{
    public interface IQuestionListController : IController
    {
        Task<Envelope<CardQuestionList[]>> GetQuestionListsFromCardAsync(int cardID, bool suppressErrorMessages = false);
    }
}
