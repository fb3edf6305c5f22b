using System.IO;
using System.Threading.Tasks;

namespace Evrovo.Xamarin.Shared.Dependencies.Interfaces
{
    /// <summary>
    /// Platform file access.
    /// </summary>
    public interface IFileSystemOperations
    {
        /// <summary>
        /// Returns whether saving the stream to filePath succeeded.
        /// </summary>
        bool SaveFileStream(Stream stream, string filePath);

        Stream GetFileStream(string filePath);

        void Delete(string filePath);

        Task<long> GetResourcesFolderSize();

        /// <summary>
        /// Returns the availble disk space in bytes
        /// </summary>
        /// <returns>
        /// Available disk space in bytes
        /// </returns>
        ulong GetAvailableDiskSpace();

        /// <summary>
        /// Get the resources folder configured for the platform used
        /// </summary>
        string GetResourcesPath();

        /// <summary>
        /// Data folder of the app.
        /// </summary>
        string GetAppDataFolder();

        /// <summary>
        /// Deletes any folder recursively that are not part of the exceptions array
        /// </summary>
        /// <param name="path">Path of the folder to be cleaned up</param>
        /// <param name="subFoldersToPreserve">Array of subfolders not part of this folder that should not be deleted</param>
        void RemoveObsoleteFolders(string path, string[] subFoldersToPreserve);
    }
}
