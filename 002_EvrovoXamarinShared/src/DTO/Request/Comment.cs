/*
 * Comment request body whose members are mostly nullable, so unset ones can stay null; nested
 * enums give the anchor kind, state, comment type and audience.
 */
using System;

namespace Evrovo.Xamarin.Shared.DTO.Request
{
	public class Comment
	{
		public int? comment_id { get; set; }
		public string text { get; set; }
		public string anchor_id { get; set; }
		public string anchor_text { get; set; }
		public anchor_type? anchor { get; set; }
		public comment_state? state { get; set; }
		public comment_type? type { get; set; }
		public Guid? creator_id { get; set; }
		public string creator_name { get; set; }
		public string creator_email { get; set; }
		public string creator_telephone { get; set; }
		public Guid? last_state_change_by_user_id { get; set; }
		public string last_state_change_by_user_name { get; set; }
		public directed_at directed { get; set; }
		public bool? deleted { get; set; }

		public enum anchor_type
		{
			document = 0,
			paragraph = 1,
			process_page = 2,
			process_shape = 3,
			responsibility_matrix_shape = 4,
			objective_matrix_objective = 5
		}

		/// <summary>
		/// Values are distinct powers of two, 1 to 8, though the enum has no Flags attribute.
		/// </summary>
		public enum comment_state
		{
			New = 1,
			Accepted = 2,
			Fixed = 4,
			Rejected = 8
		}

		public enum comment_type
		{
			reader = 1,
			reviewer = 2,
			writer = 3,
			personal = 4
		}

		/// <summary>
		/// writers_and_reviewers is 3, the bitwise OR of writers 1 and reviewers 2.
		/// </summary>
		public enum directed_at
		{
			writers = 1,
			reviewers = 2,
			writers_and_reviewers = 3
		}
	}
}
