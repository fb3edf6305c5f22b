/*
 * One document paragraph: integer id, title and content.
 */
namespace Evrovo.Xamarin.Shared.DTO.Response.Documents
{
    public class Paragraph
    {
        public int paragraph_id { get; set; }
        public string title { get; set; }
        public string content { get; set; }
    }
}
