/*
 * Pairs a document data stream with its content length, so a reader knows how many bytes to
 * expect.
 */
using System.IO;
using Evrovo.Xamarin.Shared.DTO.Response.Documents;

namespace Evrovo.Xamarin.Shared.Controllers.Interfaces
{
    public class DocumentDataStreamInfo
    {
        public Stream Stream { get; set; }
        public long ContentLength { get; set; }
        public DocumentDataStreamInfo()
        {

        }
    }
}
