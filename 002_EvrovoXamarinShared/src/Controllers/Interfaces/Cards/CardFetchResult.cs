/*
 * Carries the outcome of a card lookup: whether a card was found and, when it was, the card
 * itself.
 */
using Evrovo.Xamarin.Shared.DTO.Response.Cards;

namespace Evrovo.Xamarin.Shared.Controllers.Interfaces.Cards
{
    public class CardFetchResult
    {
        public bool CardFound { get; set; }
        public Card Card { get; set; }
        public CardFetchResult()
        {

        }
    }
}
