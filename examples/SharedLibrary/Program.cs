// An example of an app built on the shared library (002, Evrovo.Xamarin.Shared): it starts the stand-in phone with the
// app, signs in through the app's own login page, then calls the library's parts that ralriNia itself does not call, on
// the phone's UI thread, and prints what came back.
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Evrovo.Xamarin.Shared;
using Evrovo.Xamarin.Shared.Dependencies;
using Evrovo.Xamarin.Shared.Dependencies.Interfaces;
using Evrovo.Xamarin.Shared.ViewModels;
using Evrovo.Xamarin.Shared.Views;
using Xamarin.Forms;
using static Evrovo.Xamarin.Shared.Controllers.Instances;
using CommentType = Evrovo.Xamarin.Shared.DTO.Request.Comment.comment_type;
using DeviceType = Evrovo.Xamarin.Shared.DTO.Request.DocumentHit.DeviceType;

namespace SharedLibraryExample
{
    /// <summary>The texts of the PersonalComments page, which the app built on the library gives.</summary>
    public class Translations : PersonalCommentsViewModel.IPersonalCommentsTranslations
    {
        /// <summary>
        /// These texts are also what the screen checks below wait for, such as the confirm question
        /// and the empty-list text, so changing one here breaks those waits.
        /// </summary>
        public string PersonalComments => "Personal comments";
        public string DeleteComment => "Delete comment";
        public string DeleteCommentConfirm => "Delete this comment?";
        public string Ok => "Ok";
        public string Cancel => "Cancel";
        public string NoPersonalComments => "No personal comments";
    }

    public static class Program
    {
        /// <summary>The HTML document "Operating instructions P-100" of the stand-in server, version 3.</summary>
        static readonly Guid Document = new Guid("d0c00000-0000-4000-8000-000000000001");

        /// <summary>
        /// Shared by every helper below, so it must be started in Main before Do, Run, Offline or
        /// Online are called.
        /// </summary>
        static Device.Phone _phone;

        /// <summary>
        /// Returns 0 once every step is done; a step that fails throws out of Main instead of
        /// returning another code.
        /// </summary>
        public static int Main(string[] args)
        {
            // Each run gets a new data folder by default (the Guid in "N" form is 32 hex digits,
            // no dashes), so the app starts without local data from an earlier run.
            string server = "localhost:5443", data = Path.Combine(Path.GetTempPath(), "ralriNia-example-" + Guid.NewGuid().ToString("N"));
            // Arguments are read in pairs: "--data /tmp/x --server host:1" sets both, an unknown
            // flag skips its value, and a trailing flag with no value is ignored.
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--server")
                    server = args[i + 1];
                else if (args[i] == "--data")
                    data = args[i + 1];
            }

            _phone = new Device.Phone();
            _phone.Start(data);
            _phone.Do("tap Via login");
            _phone.Do("type raldeLioURLEntry " + server);
            // Waiting for the login page here keeps the typing below from running before its
            // entries exist.
            Do("tap Continue", "[Login]");
            _phone.Do("type UserNameEntry anna");
            _phone.Do("type PasswordEntry anna123");
            Do("tap LoginButton", "== Introduction");
            Print("Signed in", Do("tap START", "== MainPage"));

            // The last argument builds the page that the add button opens, which is the page the
            // wait at the add step looks for.
            Run(() => General.NavigationService.PushAsync(new PersonalComments(Document, new Translations(), false, () => new ContentPage { Title = "New comment" })));
            Print("The PersonalComments page", Do("screen", "Check valve V1 first."));
            // Deleting goes through the confirm alert, so the Ok tap that follows answers the
            // alert and not the page.
            Do("tap DeleteButton.png", "Delete this comment?");
            Print("One deleted through the confirm alert", Do("tap Ok", "No personal comments"));
            Do("tap AddPersonalCommentButton.png", "== ContentPage");
            // Called while the comment page is on top, so the comment is added behind the
            // PersonalComments page.
            var id = Run(() => DocumentCommentController.NewCommentAsync(Document, CommentType.personal, 3, "Added with NewCommentAsync"));
            // The wait succeeds only when the reappearing list shows the comment added while the
            // page was hidden.
            Print($"Comment {id} added on the comment page; back, the page appears again", Do("back", "Added with NewCommentAsync"));

            // One hit is sent online and one is logged while offline, so the count shows what the
            // offline call left in the local table.
            Run(() => DocumentController.LogHitAsync(Document, DeviceType.Mobile));
            Offline();
            Run(() => DocumentController.LogHitAsync(Document, DeviceType.Mobile));
            // Counted before going online, while the offline hit cannot yet have been sent.
            var queued = General.DbConnection.Table<Evrovo.Xamarin.Shared.DBClasses.DocumentHit>().Count();
            Online();
            Run(() => DocumentController.SendLoggedHitsAsync(DeviceType.Mobile));
            Print("Hits", $"logged online; queued offline: {queued}; left after SendLoggedHitsAsync: {General.DbConnection.Table<Evrovo.Xamarin.Shared.DBClasses.DocumentHit>().Count()}");

            // Writes the row straight into the local table, as a comment that could not be sent,
            // so SendCommentsAsync has something to send.
            General.DbConnection.Insert(new Evrovo.Xamarin.Shared.DBClasses.DocumentComment { comment_type = (int)CommentType.personal, version = 3, document_id = Document, comment = "Queued while offline" });
            Run(() => DocumentCommentController.SendCommentsAsync());
            var comments = Run(() => DocumentCommentController.GetPersonalCommentsAsync(Document));
            Print("After SendCommentsAsync", string.Join(Environment.NewLine, comments.Select(c => $"{c.comment_id} {c.created_datetime} {c.text}")));

            var media = Run(() => DocumentController.GetDocumentMediaItemsAsync(Document, false));
            Print("Media items", string.Join(Environment.NewLine, media.Select(m => $"{m.media_item_type} {m.file_name}")));
            var links = Run(() => DocumentController.GetDocumentHyperlinksAsync(Document, false));
            // Links without an address print their target id instead.
            Print("Hyperlinks", string.Join(Environment.NewLine, links.Select(l => $"{l.target_type} {l.target_url ?? l.target_id} available: {l.available}")));
            var text = Run(() => DocumentController.GetDocumentSearchTextAsync(Document, false));
            Print("Search text of version " + text.document_version_id, text.text);

            Run(() => Evrovo.Xamarin.Shared.Controllers.Cases.Instances.MobileFormController.SyncForms());
            var cachedForms = General.DbConnection.Table<Evrovo.Xamarin.Shared.DBClasses.Cases.MobileForm>().ToList().Select(f => $"form {f.id}");
            var cachedCards = General.DbConnection.Table<Evrovo.Xamarin.Shared.DBClasses.Cards.Card>().ToList().Select(c => $"card file {c.card_file_id}: {c.display_name}");
            Print("Cached by SyncForms", string.Join(Environment.NewLine, cachedForms.Concat(cachedCards)));
            Offline();
            // Called while offline, so the result shows what the app still gives without the
            // server after SyncForms.
            var form = Run(() => Evrovo.Xamarin.Shared.Controllers.Cases.Instances.MobileFormController.GetMobileForm(1));
            Print("GetMobileForm(1) from the cache", $"{form.title}: {form.design.elements.Length} fields");
            Online();

            Print("Token", Run(() => TokenController.GetTokenForCurrentUser(false)));

            var files = DependencyFactory.GetDependency<IFileSystemOperations>();
            var folder = Path.Combine(files.GetAppDataFolder(), "example");
            // Writes into a nested "keep" folder and creates a sibling "obsolete" folder, so the
            // cleanup below has one folder to keep and one it may remove.
            var saved = files.SaveFileStream(new MemoryStream(Encoding.UTF8.GetBytes("Written by the example")), Path.Combine(folder, "keep", "note.txt"));
            Directory.CreateDirectory(Path.Combine(folder, "obsolete"));
            var size = Run(() => files.GetResourcesFolderSize());
            using (var reader = new StreamReader(files.GetFileStream(Path.Combine(folder, "keep", "note.txt"))))
                Print("A file", $"saved: {saved}; read back: {reader.ReadToEnd()}; folder size: {size} bytes; free space: {files.GetAvailableDiskSpace()} bytes");
            files.RemoveObsoleteFolders(folder, new[] { "keep" });
            // Lists the subfolders left, showing what RemoveObsoleteFolders did with "keep" in its
            // list.
            Print("Left after RemoveObsoleteFolders", string.Join(", ", Directory.GetDirectories(folder).Select(Path.GetFileName)));

            var nfc = DependencyFactory.GetDependency<INfc>();
            // The cast throws when the phone's activity is not an NFCActivity.
            var activity = (Evrovo.Xamarin.Shared.Droid.Dependencies.Nfc.NFCActivity)_phone.Activity;
            // The same object is passed to SetBeamData and ClearBeamData.
            var owner = new object();
            nfc.SetBeamData(owner, "{\"cardID\":1}");
            nfc.StartBeam("{\"cardID\":1}");
            var beamed = activity.NfcData;
            nfc.ClearBeamData(owner);
            Print("Beam", $"set and beamed: {beamed}; after ClearBeamData: {activity.NfcData ?? "nothing"}");

            _phone.Stop();
            return 0;
        }

        /// <summary>Gives the command, then keeps the phone's UI loop running until the screen shows the text.</summary>
        static string Do(string command, string expected)
        {
            _phone.Do(command);
            if (!_phone.WaitFor(expected, TimeSpan.FromSeconds(30)))
                throw new InvalidOperationException("not on the screen: " + expected + Environment.NewLine + _phone.ScreenText);
            return _phone.ScreenText;
        }

        /// <summary>
        /// Prints "# title", the text, then a blank line.
        /// </summary>
        static void Print(string title, string text) => Console.WriteLine($"# {title}{Environment.NewLine}{text}{Environment.NewLine}");

        /// <summary>The connection goes and the app's offline alert is closed; or it comes back and the server is reached again.</summary>
        static void Offline()
        {
            _phone.Do("offline");
            // Closes the alert that going offline brings up, so later taps reach the page
            // underneath.
            _phone.Do("tap Ok");
        }

        static void Online()
        {
            _phone.Do("online");
            // Has no time limit: when the server is never reached again, this loops forever.
            while (!General.raldeLioReachable)
                _phone.Pump(TimeSpan.FromMilliseconds(100));
        }

        /// <summary>Runs the call on the phone's UI thread, keeping its loop running until the call is done.</summary>
        static T Run<T>(Func<Task<T>> call)
        {
            // The call starts on this thread; pumping the UI loop lets continuations posted to it
            // run until the task completes.
            var task = call();
            while (!task.IsCompleted)
                _phone.Pump(TimeSpan.FromMilliseconds(50));
            // GetResult rethrows the call's own exception, not an AggregateException.
            return task.GetAwaiter().GetResult();
        }

        /// <summary>
        /// Wraps a call with no result so the generic Run can wait for it.
        /// </summary>
        static void Run(Func<Task> call) => Run(async () => { await call(); return 0; });
    }
}
