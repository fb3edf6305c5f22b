/*
 * Hyperlink as returned by the server, with availability, an unavailable reason and target fields.
 */
using SQLite;
using System;

namespace Evrovo.Xamarin.Shared.DTO.Response
{
    public class Hyperlink
    {
        [PrimaryKey]
        public System.Guid hyperlink_id { get; set; }
        public bool available { get; set; }
        public string unavailable_reason { get; set; }

        public string target_type { get; set; }

        public string target_id { get; set; }

        public string target_extra_id { get; set; }

        public string target_url { get; set; }

        /// <summary>
        /// A plain int, so it is 0 wherever no value is assigned.
        /// </summary>
        public int target_paragraph_id { get; set; }

        public string target_bookmark_id { get; set; }
    }
}
