/*
 * Document metadata that also serves as a SQLite table, keyed by document_id.
 */
using SQLite;
using System;
using Xamarin.Forms;

namespace Evrovo.Xamarin.Shared.DTO.Response.Documents
{
    public class Document
    {
        [PrimaryKey]
        public Guid document_id { get; set; }

        public string type { get; set; }

        public string title { get; set; }

        public string summary { get; set; }
        
        public bool can_download_binary { get; set; }

        public bool can_download_content { get; set; }

        public string download_binary_extension { get; set; }

        public int version { get; set; }

        public string quick_code { get; set; }

        /// <summary>
        /// Ignore keeps this column out of the SQLite table, so a Document read back from the
        /// database has it null.
        /// </summary>
        [Ignore]
        public string last_modified_datetime { get; set; }
    }
}
