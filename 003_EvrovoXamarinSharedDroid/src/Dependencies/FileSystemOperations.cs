/*
 * Provides the Android side of shared file helpers: saving a stream to a path, opening a file for
 * reading, deleting files or whole folders, measuring the app's personal data folder, reading free
 * disk space, and pruning subfolders that are not on a keep list. Saving reports success as a bool
 * rather than throwing, and removes a partial file when it fails. The folder from
 * Environment.SpecialFolder.Personal serves as the app data folder, the base for the size total
 * and the place where free space is measured.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Evrovo.Xamarin.Shared.Dependencies.Interfaces;
using Xamarin.Forms;

[assembly: Dependency(typeof(Evrovo.Xamarin.Shared.Droid.Dependencies.FileSystemOperations))]

namespace Evrovo.Xamarin.Shared.Droid.Dependencies
{
    public class FileSystemOperations : IFileSystemOperations
    {
        public bool SaveFileStream(Stream stream, string filePath)
        {
            try
            {
                FileInfo finfo = new FileInfo(filePath);

                // Missing parent folders are created so the FileStream below can open.
                if (!finfo.Directory.Exists)
                {
                    finfo.Directory.Create();
                }

                if (finfo.Exists)
                {
                    finfo.Delete();
                }

                byte[] buffer = new byte[51200];
                int bytes = 0;

                using (BinaryReader br = new BinaryReader(stream))
                {
                    using (FileStream fs = new FileStream(filePath, FileMode.Create))
                    {
                        using (BinaryWriter bw = new BinaryWriter(fs))
                        {
                            // Chunked copy of up to 51200 bytes per read, ending when Read returns
                            // 0. Disposing the reader also closes the input stream.
                            while ((bytes = br.Read(buffer, 0, 51200)) > 0)
                            {
                                bw.Write(buffer, 0, bytes);
                            }
                        }
                    }
                }
            }
            catch
            {
                try
                {
                    // Any exception from creating the folder, opening the file or copying ends up
                    // here. A half-written file is deleted so a failed save leaves no truncated
                    // file, and errors during that cleanup are ignored.
                    FileInfo finfo = new FileInfo(filePath);

                    if (finfo.Exists)
                    {
                        finfo.Delete();
                    }
                }
                catch { }

                return false;
            }

            return true;
        }

        public Stream GetFileStream(string filePath)
        {
            // The caller owns the returned stream and has to dispose it; a missing file throws
            // instead of returning null.
            return new FileStream(filePath, FileMode.Open, FileAccess.Read);
        }

        public void Delete(string filePath)
        {
            // A path that does not exist is a no-op. The attribute check chooses between a
            // recursive folder delete and a single file delete.
            if (File.Exists(filePath) || Directory.Exists(filePath))
            {
                FileAttributes attr = File.GetAttributes(filePath);

                if (attr.HasFlag(FileAttributes.Directory))
                    Directory.Delete(filePath, true);
                else
                    File.Delete(filePath);
            }
        }

        public async Task<long> GetResourcesFolderSize()
        {
            DirectoryInfo dirInfo = new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.Personal));

            // The recursive walk runs on a separately started task, so callers await it instead of
            // blocking on it.
            Task<long> t = new Task<long>(delegate
            {
                return GetDirSize(dirInfo);
            });

            t.Start();

            return await t;
        }

        /// <summary>
        /// Sums the byte length of every file under dir, recursing into each subfolder first; a
        /// folder that does not exist counts as 0.
        /// </summary>
        private static long GetDirSize(DirectoryInfo dir)
        {
            long resourceSize = 0;

            if (dir.Exists)
            {
                foreach (DirectoryInfo d in dir.GetDirectories())
                    resourceSize += GetDirSize(d);

                foreach (FileInfo f in dir.GetFiles())
                    resourceSize += f.Length;
            }

            return resourceSize;
        }

        public string GetAppDataFolder()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.Personal);
        }

        public ulong GetAvailableDiskSpace()
        {
            var pathToDatabase = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            Android.OS.StatFs statFs = new Android.OS.StatFs(pathToDatabase);
            long size = 0;

            // From API 18 the long-valued counts are used. Older versions widen the int counts to
            // long before multiplying, so the product cannot overflow. For example, 1,000,000 free
            // blocks of 4096 bytes gives 4,096,000,000, which is larger than int.MaxValue.
            if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.JellyBeanMr2)
            {
                size = statFs.AvailableBlocksLong * statFs.BlockSizeLong;
            }
            else
            {
                size = ((long)statFs.AvailableBlocks) * ((long)statFs.BlockSize);
            }

            return (ulong)size;
        }

        public string GetResourcesPath()
        {
            // Points at the assets bundled in the APK through the android_asset file URL, not at a
            // folder on disk.
            return "file:///android_asset/";
        }

        public void RemoveObsoleteFolders(string path, string[] subFoldersToPreserve)
        {
            // Folder names are lowercased before the lookup, but the set compares
            // case-sensitively, so keep entries must be lower case. For example, "Images" in the
            // list would not protect a folder named Images, while "images" would.
            HashSet<string> preserveFolders = new HashSet<string>(subFoldersToPreserve);

            DirectoryInfo di = new DirectoryInfo(path);

            if (!di.Exists)
                return;

            foreach (var subDi in di.GetDirectories())
            {
                if (!preserveFolders.Contains(subDi.Name.ToLower()))
                {
                    try
                    {
                        // Each other subfolder is deleted recursively, and a failure on one is
                        // ignored. Files lying directly in path are not touched.
                        subDi.Delete(true);
                    }
                    catch { }
                }
            }
        }
    }
}
