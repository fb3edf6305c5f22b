namespace Evrovo.Xamarin.Shared.ViewModels.Cards
{
    /// <summary>
    /// Display types of card values that are tapped rather than read. The values lie above those of
    /// DTO.Response.Cards.FieldType, so both fit the same int without clashing.
    /// </summary>
    public enum PseudoControlTypes
    {
        CardReference = 101,
        Attachment = 102,
        Hyperlink = 103
    }
}
