/*
 * Text and search text for one document version id.
 */
namespace Evrovo.Xamarin.Shared.DTO.Response.Documents
{
    public class DocumentSearchText
    {
        public int document_version_id { get; set; }
        public string text { get; set; }
        public string search_text { get; set; }
    }
}
