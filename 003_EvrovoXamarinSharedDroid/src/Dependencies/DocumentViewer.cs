/*
 * Writes a document stream into a per-app folder under the public Downloads directory and asks
 * Android to open it in a viewer app; it can also empty that folder later. ShowDocumentFile first
 * needs storage permission. It then copies the stream to disk, turns the file into a content URI
 * through the app's FileProvider and starts a view intent from the current activity.
 * CleanUpDocuments clears files from the same Downloads/appNameDirectory path.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using AndroidX.Core.Content;
using Evrovo.Xamarin.Shared.Dependencies.Interfaces;
using Plugin.CurrentActivity;
using Plugin.Permissions.Abstractions;
using Xamarin.Forms;

[assembly: Dependency(typeof(Evrovo.Xamarin.Shared.Droid.Dependencies.DocumentViewer))]

namespace Evrovo.Xamarin.Shared.Droid.Dependencies
{
    public class DocumentViewer : IDocumentViewer
    {
        public void CleanUpDocuments(string appNameDirectory)
        {
            string fullDir = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads).AbsolutePath + @"/"
                                + appNameDirectory + @"/";

            if (!Directory.Exists(fullDir))
                return;

            DirectoryInfo dir = new DirectoryInfo(fullDir);

            // Only top-level files are removed; subfolders and the folder itself remain. A file
            // that fails to delete is logged and skipped, so the rest are still tried.
            foreach (FileInfo fi in dir.GetFiles())
            {
                try
                {
                    fi.Delete();
                }
                catch
                {
                    Console.WriteLine("Could not delete file: " + fi.FullName);
                }
            }
        }

        public async Task ShowDocumentFile(Stream stream, string fileName, string mimeType, string appNameDirectory)
        {
            // If storage permission is not granted, the method returns without writing or opening
            // anything.
            if (await Security.CheckPermissions(Permission.Storage, true) != PermissionStatus.Granted)
                return;

            string androidDownloadsPath = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads).AbsolutePath + @"/"
                                            + appNameDirectory + @"/";

            if (!Directory.Exists(androidDownloadsPath))
            {
                Directory.CreateDirectory(androidDownloadsPath);
            }

            // FileMode.Create below replaces any existing file of the same name.
            androidDownloadsPath += fileName;

            byte[] buffer = new byte[51200];
            int bytes = 0;

            try
            {
                using (BinaryReader br = new BinaryReader(stream))
                {
                    using (FileStream fs = new FileStream(androidDownloadsPath, FileMode.Create))
                    {
                        using (BinaryWriter bw = new BinaryWriter(fs))
                        {
                            // Copies in chunks of up to 51200 bytes until Read returns 0 at the
                            // end of the stream. Disposing the BinaryReader also closes the
                            // caller's stream.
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
                // When the copy fails, the shared failure handler runs on the UI thread and the
                // method returns before any intent is built.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await General.StreamAPICallFailed();
                });

                return;
            }

            Java.IO.File file = new Java.IO.File(androidDownloadsPath);
            // The authority is the package name plus ".fileprovider", so it must match the
            // FileProvider the app declares. The content URI lets the viewer read the file without
            // a raw file path.
            Android.Net.Uri uri = FileProvider.GetUriForFile(CrossCurrentActivity.Current.Activity
                            , CrossCurrentActivity.Current.Activity.ApplicationContext.PackageName + @".fileprovider", file);
            var intent = new Android.Content.Intent(Android.Content.Intent.ActionView);

            intent.SetDataAndType(uri, mimeType);
            // GrantReadUriPermission passes read access on the URI to the receiving app; NewTask
            // and NewDocument open the viewer in its own task.
            intent.SetFlags(Android.Content.ActivityFlags.NewDocument | Android.Content.ActivityFlags.NewTask | Android.Content.ActivityFlags.GrantReadUriPermission);

            try
            {
                try
                {
                    // If no app takes the intent directly, a chooser is shown instead. Any other
                    // failure, including one from the chooser, is ignored.
                    CrossCurrentActivity.Current.Activity.StartActivityForResult(intent, 25);
                }
                catch (Android.Content.ActivityNotFoundException)
                {
                    CrossCurrentActivity.Current.Activity.StartActivityForResult(Android.Content.Intent.CreateChooser(intent, "Select App"), 25);
                }
            }
            catch (Exception) { }
        }
    }
}
