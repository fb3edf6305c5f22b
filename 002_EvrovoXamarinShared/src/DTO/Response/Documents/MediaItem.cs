/*
 * Media item of a document: Guid id, media_item_type and file name.
 */
using System;

namespace Evrovo.Xamarin.Shared.DTO.Response.Documents
{
    public class MediaItem
    {
        public Guid document_media_item_id { get; set; }
        public media_item_type media_item_type { get; set; }
        public string file_name { get; set; }
    }
}
