/*
 * Case as returned by the server: its form and type, coordinator, state, summary and a base64 URL,
 * with every date and date-time carried as a string.
 */
using System;

namespace Evrovo.Xamarin.Shared.DTO.Response.Cases
{
    public class Case
    {
        public int case_id { get; set; }
        public Guid coordinator_id { get; set; }
        public string coordinator_name { get; set; }
        public string closed_datetime { get; set; }
        public string created_datetime { get; set; }
        public string last_modified_datetime { get; set; }
        public string submitted_datetime { get; set; }
        public string deadline_date { get; set; }
        public int form_id { get; set; }
        public string form_name { get; set; }
        public FormType form_type { get; set; }
        public int case_type_id { get; set; }
        public string case_type_name { get; set; }
        public string summary { get; set; }
        /// <summary>
        /// State arrives both as an id and a display name; case type and form likewise.
        /// </summary>
        public int state_id { get; set; }
        public string state_name { get; set; }
        public string base_64_url { get; set; }
    }
}
