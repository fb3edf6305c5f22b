/*
 * Holds the fields of one document record from a response. Dates stay as raw strings and the
 * numeric fields default to 0 when unset, so callers handle parsing and missing values.
 */
namespace ralriNia.DTO.Response
{
    public class CardDocument
    {
        public string document_id { get; set; }
        public string url { get; set; }
        public string document_type_name { get; set; }
        public string document_type_mime_type { get; set; }
        /// <summary>
        /// The three timestamp properties are unparsed text, so comparing or sorting them needs
        /// conversion first.
        /// </summary>
        public string created_datetime { get; set; }
        public string last_modified_datetime { get; set; }
        public string published_datetime { get; set; }
        public string title { get; set; }
        public string summary { get; set; }
        public string changes_compared_to_previous_version { get; set; }
        public int version { get; set; }
        public int document_type_id { get; set; }
    }
}
