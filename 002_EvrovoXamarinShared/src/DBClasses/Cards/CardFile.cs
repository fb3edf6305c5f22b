/*
 * SQLite row caching a card file: only its id gets its own column, and FromDTO serializes the
 * whole response DTO into cardfile_json.
 */
using Evrovo.Xamarin.Shared.DTO.Response.Cards;

namespace Evrovo.Xamarin.Shared.DBClasses.Cards
{
    public class CardFile
    {
        [SQLite.PrimaryKey]
        public int card_file_id { get; set; }

        public string cardfile_json { get; set; }

        public static CardFile FromDTO(DTO.Response.Cards.CardFile cardFile)
        {
            return new CardFile
            {
                card_file_id = cardFile.card_file_id,
                cardfile_json = JSON.Serialize(cardFile)
            };
        }

    }
}
