/*
 * Card field kinds with explicit codes that differ from the case field_type enum, e.g.
 * email_address is 6 here, 8 there.
 */
namespace Evrovo.Xamarin.Shared.DTO.Response.Cards
{
    public enum FieldType
    {
        text = 1,
        formatted_text = 2,
        numeric = 3,
        list = 4,
        date = 5,
        email_address = 6,
        position = 7,
        user = 8,
        attachments = 9,
        hyperlinks = 10,
        boolean = 11,
        cards = 12
    }
}
