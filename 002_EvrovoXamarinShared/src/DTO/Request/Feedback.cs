/*
 * Feedback request body: free text plus one of four feedback kinds numbered 1 to 4.
 */
namespace Evrovo.Xamarin.Shared.DTO.Request
{
	public class Feedback
	{
		public Feedback()
		{
		}

		public feedback_type type { get; set; }
		public string text { get; set; }

		public enum feedback_type
		{
			question = 1,
			problem = 2,
			suggestion = 3,
			comment = 4
		}
	}
}
