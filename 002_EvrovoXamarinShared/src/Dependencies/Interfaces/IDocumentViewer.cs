/*
 * Declares showing a document stream by name and MIME type under an app directory, and cleaning
 * that directory.
 */
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Evrovo.Xamarin.Shared.Dependencies.Interfaces
{
    public interface IDocumentViewer
    {
        Task ShowDocumentFile(Stream stream, string fileName, string mimeType, string appNameDirectory);

        void CleanUpDocuments(string appNameDirectory);
    }
}
