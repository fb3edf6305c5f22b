/*
 * One card field: its id and name, its values and any attachments.
 */
namespace Evrovo.Xamarin.Shared.DTO.Response.Cards
{
    public class CardField
    {
        public int field_id { get; set; }
        public CardFieldValue[] values { get; set; }
        public string name { get; set; }
        public CardAttachment[] attachments { get; set; } 
    }
}
