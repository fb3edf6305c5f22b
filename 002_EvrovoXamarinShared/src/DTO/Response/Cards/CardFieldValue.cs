/*
 * One field value: string id, untyped value and a description.
 */
namespace Evrovo.Xamarin.Shared.DTO.Response.Cards
{
    public class CardFieldValue
    {
        public string id { get; set; }
        public object value { get; set; }
        public string description { get; set; }
    }
}
