/*
 * Two content shapes: a stylesheet with paragraphs, and an interactive form holding viewer script
 * URL, script text and content.
 */
namespace Evrovo.Xamarin.Shared.DTO.Response.Documents
{
    public class DocumentContent
    {
        public string stylesheet { get; set; }

        public Paragraph[] paragraphs { get; set; }
    }

    public class InteractiveDocumentContent
    {
        public string viewer_script_url { get; set; }

        public string viewer_script { get; set; }

        public string content { get; set; }
    }
}
