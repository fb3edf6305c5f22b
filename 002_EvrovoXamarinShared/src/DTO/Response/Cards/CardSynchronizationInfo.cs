/*
 * Pairs a card id with its last-modified date-time, kept as a string.
 */
namespace Evrovo.Xamarin.Shared.DTO.Response.Cards
{
    public class CardSynchronizationInfo
    {
        public int card_id { get; set; }
        public string last_modified_datetime { get; set; }
    }
}
