/*
 * Comment reply: integer id, creation date-time string and text.
 */
namespace Evrovo.Xamarin.Shared.DTO.Response
{
    public class Comment
    {
        public int comment_id { get; set; }
        public string created_datetime { get; set; }
        public string text { get; set; }
    }
}
