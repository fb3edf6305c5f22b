/*
 * Question list template linked to cards: name, object type, category, creator and last modifier
 * with date-time strings, icon, external id, measure flags and a fill-out URL.
 */
using System;

namespace Evrovo.Xamarin.Shared.DTO.Response.Cards
{
	public class CardQuestionList
	{
		public int question_list_template_id { get; set; }
		public string name { get; set; }
		public object_type question_list_object_type { get; set; }
		public Guid created_by_user_id { get; set; }
		public string created_date_time { get; set; }
		/// <summary>
		/// Nullable, unlike created_by_user_id, so the modifier id may be absent.
		/// </summary>
		public Guid? last_modified_by_user_id { get; set; }
		public string last_modified_date_time { get; set; }
		public string external_id { get; set; }
		public int category_id { get; set; }
		public string icon_base64 { get; set; }
		public bool uses_improvement_measures { get; set; }
		public bool uses_corrective_actions { get; set; }
		public string fill_out_url { get; set; }

		public enum object_type
		{
			client = 1,
			idata = 2,
			organization_unit = 3,
			employee = 4,
			other = 5,
		}
	}
}
