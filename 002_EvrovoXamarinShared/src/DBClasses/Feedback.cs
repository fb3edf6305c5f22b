/*
 * Internal SQLite row for feedback kept locally: its text and kind, the kind reusing the request
 * Feedback's feedback_type enum.
 */
using RequestFeedback = Evrovo.Xamarin.Shared.DTO.Request.Feedback;
using SQLite;
using Evrovo.Xamarin.Shared.DTO.Response;

namespace Evrovo.Xamarin.Shared.DBClasses
{
	[Table("Feedback")]
	class Feedback
	{
		[PrimaryKey, AutoIncrement]
		public int feedback_id { get; set; }
		public RequestFeedback.feedback_type type { get; set; }
		public string text { get; set; }
	}
}
