/*
 * Document media item kinds numbered 1 to 6; 0 has no name.
 */
namespace Evrovo.Xamarin.Shared.DTO.Response.Documents
{
    public enum media_item_type
    {
        image = 1,
        audio = 2,
        video = 3,
        text_fragment = 4,
        flowchart = 5,
        attachment = 6
    }
}
