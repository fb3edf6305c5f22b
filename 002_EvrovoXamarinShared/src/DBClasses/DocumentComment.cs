/*
 * SQLite row in the table named Comment, holding comment text with its document id, version and
 * type under an auto-increment key.
 */
using System;
using SQLite;

namespace Evrovo.Xamarin.Shared.DBClasses
{
    [Table("Comment")]
    public class DocumentComment
    {
        [PrimaryKey, AutoIncrement]
        public int comment_id { get; set; }
        public int comment_type { get; set; }
        public int version { get; set; }
        public Guid document_id { get; set; }
        public string comment { get; set; }        
    }
}
