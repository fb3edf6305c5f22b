/*
 * SQLite row recording one document hit: document id, referrer, hyperlink id and device type, the
 * last reusing the DeviceType enum of the request DocumentHit through the DocumentHits alias.
 */
using Evrovo.Xamarin.Shared.DTO.Request;
using SQLite;
using System;
using DocumentHits = Evrovo.Xamarin.Shared.DTO.Request.DocumentHit;

namespace Evrovo.Xamarin.Shared.DBClasses
{
    [Table("DocumentHit")]
    public class DocumentHit
    {
        [PrimaryKey, AutoIncrement]
        public int log_hit_id { get; set; }

        public Guid document_id { get; set; }

        public string url_referrer { get; set; }

        public Guid hyperlink_id { get; set; }

        public DocumentHits.DeviceType device_type { get; set; }
    }
}
