/*
 * SQLite row pairing a response Hyperlink's fields with the document_id it belongs to.
 */
using System;
using Hyperlinks = Evrovo.Xamarin.Shared.DTO.Response.Hyperlink;
using SQLite;

namespace Evrovo.Xamarin.Shared.DBClasses
{
	[Table("Hyperlink")]
	public class Hyperlink : Hyperlinks
	{
		public Guid document_id { get; set; }

        /// <summary>
        /// Copies each property of hyperlink by hand and adds documentID; a property later added to
        /// the response Hyperlink is not copied unless listed here.
        /// </summary>
        public static Hyperlink Create(Guid documentID, Hyperlinks hyperlink)
        {
            return new Hyperlink()
            {
                hyperlink_id = hyperlink.hyperlink_id,
                available = hyperlink.available,
                document_id = documentID,
                target_bookmark_id = hyperlink.target_bookmark_id,
                target_extra_id = hyperlink.target_extra_id,
                target_id = hyperlink.target_id,
                target_paragraph_id = hyperlink.target_paragraph_id,
                target_type = hyperlink.target_type,
                target_url = hyperlink.target_url,
                unavailable_reason = hyperlink.unavailable_reason
            };
        }
	}
}
