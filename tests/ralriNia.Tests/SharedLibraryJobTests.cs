/*
 * Drives the shared library's controllers, pages and platform dependencies directly against a
 * phone-and-server fixture. Each test signs in through SignedIn and awaits its async calls through
 * Run, so the phone's UI loop keeps turning while a call is pending. One test covers the
 * personal-comment delete and add flow, one covers hits and comments queued offline and sent
 * later, and one covers document parts, form caching, tokens, file helpers and NFC beam data. The
 * collection attribute places these tests in one xUnit collection, so they never run in parallel
 * against the shared app state.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Evrovo.Xamarin.Shared;
using Evrovo.Xamarin.Shared.Dependencies;
using Evrovo.Xamarin.Shared.Dependencies.Interfaces;
using Evrovo.Xamarin.Shared.Views;
using Xamarin.Forms;
using Xunit;
using static Evrovo.Xamarin.Shared.Controllers.Instances;
using CommentType = Evrovo.Xamarin.Shared.DTO.Request.Comment.comment_type;
using DeviceType = Evrovo.Xamarin.Shared.DTO.Request.DocumentHit.DeviceType;

namespace ralriNia.Tests
{
    /// <summary>The shared library's parts the app does not call, called as an app built on 002 calls them (examples/SharedLibrary).</summary>
    [Collection(AppStateCollection.Name)]
    public class SharedLibraryJobTests
    {
        /// <summary>
        /// Document id used by every call; the fixture's server accepts comments on its version 3
        /// and refuses version 4, as the tests below show.
        /// </summary>
        static readonly Guid Instructions = new Guid("d0c00000-0000-4000-8000-000000000001");

        /// <summary>
        /// Returns a fixture already past the main page; the caller disposes it, which every test
        /// does with using var.
        /// </summary>
        static PhoneServerFixture SignedIn()
        {
            var f = new PhoneServerFixture();
            f.LogIn("anna", "anna123");
            f.Do("== MainPage", "tap START");
            return f;
        }

        /// <summary>Runs the call on the phone's UI thread (the test's), keeping its loop running until the call is done.</summary>
        static T Run<T>(PhoneServerFixture f, Func<Task<T>> call)
        {
            // The task is started before waiting, so WaitUntil only watches it complete and does
            // not start it.
            var task = call();
            f.WaitUntil(() => task.IsCompleted, "the call");
            // GetResult rethrows the task's own exception rather than an AggregateException.
            return task.GetAwaiter().GetResult();
        }

        /// <summary>
        /// Wraps a result-less call as one returning 0 so both overloads share the same waiting
        /// path.
        /// </summary>
        static void Run(PhoneServerFixture f, Func<Task> call) => Run(f, async () => { await call(); return 0; });

        [Fact]
        public void PersonalComments_DeletesAfterTheConfirmAlertAndListsANewCommentWhenItAppearsAgain()
        {
            using var f = SignedIn();
            // The last argument builds the page pushed when the add button is tapped, which is the
            // ContentPage titled New comment seen below.
            Run(f, () => General.NavigationService.PushAsync(new PersonalComments(Instructions, new SharedLibraryExample.Translations(), false, () => new ContentPage { Title = "New comment" })));
            f.See("Check valve V1 first.");
            // Only the signed-in user's comments are listed.
            Assert.DoesNotContain("Filter was replaced", f.Phone.ScreenText); // bob's

            // Each Do performs its action and then waits for the expected screen, here tapping
            // delete and expecting the confirm alert.
            f.Do("-- alert: Delete comment / Delete this comment?", "tap DeleteButton.png");
            f.Do("Check valve V1 first.", "tap Cancel");
            // Cancelling the alert must leave the comment in place and send nothing to the server.
            Assert.Empty(f.Log("comment"));
            f.Do("-- alert: Delete comment", "tap DeleteButton.png");
            f.Do("No personal comments", "tap Ok");
            // Confirming sends exactly one deletion, for comment id 1, and empties the list.
            Assert.Equal(new[] { "anna {\"deleted_comment_id\":1}" }, f.Log("comment"));

            f.Do("== ContentPage: New comment", "tap AddPersonalCommentButton.png");
            // The comment is created while the new-comment page is on top; the server assigns id
            // 3.
            var id = Run(f, () => DocumentCommentController.NewCommentAsync(Instructions, CommentType.personal, 3, "Added on the comment page"));
            Assert.Equal(3, id);
            // Going back must show the new comment on the list when the page appears again.
            f.Do("Added on the comment page", "back");
            // A version the server lacks yields -1 instead of an id.
            Assert.Equal(-1, Run(f, () => DocumentCommentController.NewCommentAsync(Instructions, CommentType.personal, 4, "A version that does not exist", true)));
        }

        [Fact]
        public void OfflineQueues_HitsAndCommentsAreSentOnceTheServerIsReached()
        {
            using var f = SignedIn();
            Run(f, () => DocumentController.LogHitAsync(Instructions, DeviceType.Mobile));
            // While online, a hit is sent at once and logged by the server.
            Assert.Single(f.Log("hit"));

            // Going offline raises the offline alert, which the next line dismisses.
            f.Do("-- alert: In offline mode", "offline");
            f.Phone.Do("tap Ok");
            Run(f, () => DocumentController.LogHitAsync(Instructions, DeviceType.Mobile));
            // Sending while offline leaves the hit in the local table, as the next assertion
            // checks.
            Run(f, () => DocumentController.SendLoggedHitsAsync(DeviceType.Mobile));
            Assert.Equal(DeviceType.Mobile, General.DbConnection.Table<Evrovo.Xamarin.Shared.DBClasses.DocumentHit>().Single().device_type);
            // Comments are queued by writing straight to the local table, as the library does when
            // offline.
            General.DbConnection.Insert(new Evrovo.Xamarin.Shared.DBClasses.DocumentComment { comment_type = 0, version = 3, document_id = Instructions, comment = "Kept offline" });
            General.DbConnection.Insert(new Evrovo.Xamarin.Shared.DBClasses.DocumentComment { comment_type = 0, version = 4, document_id = Instructions, comment = "On a version the server lacks" });

            f.Phone.Do("online");
            // Sending waits for the reachability flag, so the queued items are not just kept
            // queued again.
            f.WaitUntil(() => General.raldeLioReachable, "the server");
            Run(f, () => DocumentController.SendLoggedHitsAsync(DeviceType.Mobile));
            Run(f, () => DocumentCommentController.SendCommentsAsync());
            Assert.Empty(General.DbConnection.Table<Evrovo.Xamarin.Shared.DBClasses.DocumentHit>());
            // The server refuses the one on version 4: it stays queued, not lost.
            Assert.Equal("On a version the server lacks", General.DbConnection.Table<Evrovo.Xamarin.Shared.DBClasses.DocumentComment>().Single().comment);
            // One hit sent online plus one sent from the queue.
            Assert.Equal(2, f.Log("hit").Length);
            Assert.All(f.Log("hit"), l => Assert.Contains("\"device_type\":3", l));
            // A stored type of 0 goes as a reader's comment, which is not personal.
            Assert.Contains("\"comment_type\":\"reader\",\"text\":\"Kept offline\"", Assert.Single(f.Log("comment")));
            // The server now holds one personal comment on the document; the queued reader comment
            // is not counted.
            Assert.Single(Run(f, () => DocumentCommentController.GetPersonalCommentsAsync(Instructions)));
        }

        [Fact]
        public void DocumentPartsFormsCacheTokenFilesAndBeam()
        {
            using var f = SignedIn();
            var media = Run(f, () => DocumentController.GetDocumentMediaItemsAsync(Instructions, false));
            Assert.Equal(new[] { "cleaning.mp4", "briefing.wav" }, media.Select(m => m.file_name));
            var links = Run(f, () => DocumentController.GetDocumentHyperlinksAsync(Instructions, false));
            // The order of target types is the order the server returns.
            Assert.Equal(new[] { "Global.WebPage", "iDocument.Document", "iData.Object" }, links.Select(l => l.target_type));
            var text = Run(f, () => DocumentController.GetDocumentSearchTextAsync(Instructions, false));
            Assert.Equal(3, text.document_version_id);
            Assert.Contains("Clean the filter every week.", text.text);

            Run(f, () => Evrovo.Xamarin.Shared.Controllers.Cases.Instances.MobileFormController.SyncForms());
            // Syncing stores both forms locally.
            Assert.Equal(new[] { 1, 2 }, General.DbConnection.Table<Evrovo.Xamarin.Shared.DBClasses.Cases.MobileForm>().ToList().Select(m => m.id));
            // Form 1's idata field looks up card file 2: its cards are kept for offline use.
            Assert.Equal(5, General.DbConnection.Table<Evrovo.Xamarin.Shared.DBClasses.Cards.Card>().Count(c => c.card_file_id == 2));
            f.Do("-- alert: In offline mode", "offline");
            // Read while offline, so the form must come from the local store with every element's
            // field filled.
            var form = Run(f, () => Evrovo.Xamarin.Shared.Controllers.Cases.Instances.MobileFormController.GetMobileForm(1));
            Assert.Equal("Report a defect", form.title);
            Assert.All(form.design.elements, e => Assert.NotNull(e.field));
            // Passing true while offline returns null rather than a token.
            Assert.Null(Run(f, () => TokenController.GetTokenForCurrentUser(true)));
            f.Phone.Do("tap Ok");
            f.Phone.Do("online");
            f.WaitUntil(() => General.raldeLioReachable, "the server");
            // Once back online, the token has three dot-separated parts.
            Assert.Equal(3, Run(f, () => TokenController.GetTokenForCurrentUser(false)).Split('.').Length);

            var files = DependencyFactory.GetDependency<IFileSystemOperations>();
            var folder = Path.Combine(files.GetAppDataFolder(), "example");
            // Saving into a folder path that does not yet exist still succeeds.
            Assert.True(files.SaveFileStream(new MemoryStream(Encoding.UTF8.GetBytes("note")), Path.Combine(folder, "keep", "note.txt")));
            using (var reader = new StreamReader(files.GetFileStream(Path.Combine(folder, "keep", "note.txt"))))
                Assert.Equal("note", reader.ReadToEnd());
            // A folder left for RemoveObsoleteFolders to delete.
            Directory.CreateDirectory(Path.Combine(folder, "Obsolete"));
            // At least the four bytes of note.txt.
            Assert.True(Run(f, () => files.GetResourcesFolderSize()) >= 4);
            var free = new DriveInfo(folder).AvailableFreeSpace; // in bytes, as the phone's file system reports it
            // Free space can shift between the two reads, so a margin of one GiB (2^30 bytes) is
            // allowed either side.
            Assert.InRange((long)files.GetAvailableDiskSpace(), free - (1L << 30), free + (1L << 30));
            files.RemoveObsoleteFolders(folder, new[] { "keep" });
            // Every subfolder not named in the list is removed.
            Assert.Equal(new[] { "keep" }, Directory.GetDirectories(folder).Select(Path.GetFileName));

            var nfc = DependencyFactory.GetDependency<INfc>();
            // The activity is cast so the test can read the beam data it holds.
            var activity = (Evrovo.Xamarin.Shared.Droid.Dependencies.Nfc.NFCActivity)f.Phone.Activity;
            object owner = new object();
            nfc.SetBeamData(owner, "{\"cardID\":1}");
            // Clearing with another owner leaves the data set by owner.
            nfc.ClearBeamData(new object());
            Assert.Equal("{\"cardID\":1}", activity.NfcData);
            nfc.ClearBeamData(owner);
            Assert.Null(activity.NfcData);
            nfc.StartBeam("{\"cardID\":2}");
            // StartBeam sets the data and triggers one beam.
            Assert.Equal((1, "{\"cardID\":2}"), (Android.Nfc.NfcAdapter.BeamCount, activity.NfcData));
        }
    }
}
