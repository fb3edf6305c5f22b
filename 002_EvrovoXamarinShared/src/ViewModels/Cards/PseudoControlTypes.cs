namespace Evrovo.Xamarin.Shared.ViewModels.Cards
{
    /// <summary>
    /// Display types of card values that are tapped rather than read. CardInfo's value template
    /// shows an icon for each (9 attachment, 10 hyperlink, 12 card) and none for 0, a plain value;
    /// the numbers are those of the matching DTO.Response.Cards.FieldType members.
    /// </summary>
    public enum PseudoControlTypes
    {
        Attachment = 9,
        Hyperlink = 10,
        CardReference = 12
    }
}
