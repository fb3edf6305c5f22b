/*
 * Pairs a card file field id with its FieldType.
 */
namespace Evrovo.Xamarin.Shared.DTO.Response.Cards
{
    public class CardFileField
    {
        public int field_id { get; set; }
        public FieldType field_type { get; set; }
    }
}
