/*
 * SQLite table row that adds a document id to the inherited Comment members.
 */
using Evrovo.Xamarin.Shared.DTO.Response;
using SQLite;
using System;

namespace Evrovo.Xamarin.Shared.DBClasses
{
    [Table("DocumentPersonalComment")]
    public class DocumentPersonalComment: Comment
    {
        public Guid document_id { get; set; }
    }
}
