/*
 * Card attachment with a Guid id, base64 content, MIME type and name.
 */
using System;

namespace Evrovo.Xamarin.Shared.DTO.Response.Cards
{
    public class CardAttachment
    {
        public Guid attachment_id { get; set; }
        public string base64 { get; set; }
        public string mimetype { get; set; }
        public string name { get; set; }
    }
}
