/*
 * Bundles a fetched document with a status code saying whether the fetch succeeded, was forbidden,
 * was a bad request, found nothing or could not run offline.
 */
using Evrovo.Xamarin.Shared.DTO.Response.Documents;

namespace Evrovo.Xamarin.Shared.Controllers.Interfaces
{
    public class DocumentStatus
    {
        public Document document { get; set; }
        public statuscode status { get; set; }

        public enum statuscode { Ok, Forbidden, BadRequest, NotFound, Offline }

        public DocumentStatus()
        {

        }
    }
}
