/*
 * Opens documents listed on the pump's card and checks how each kind is handled. HTML documents
 * show their paragraphs, open at a bookmarked paragraph, support text search and follow their
 * links; audio plays and video opens its player page. A binary file is saved to the downloads
 * folder, opened in another app and deleted at the next start. An interactive checklist shows its
 * content, and an unsupported type and a document the server no longer has are both handled. Asked
 * reads the request log and NothingThrew the phone's messages after the steps.
 */
extern alias app;
using System;
using System.IO;
using System.Linq;
using Evrovo.Xamarin.Shared.ViewModels.Cards;
using Xunit;

namespace ralriNia.Tests
{
    /// <summary>The jobs on a card's document on the document page, on the phone against the server stand-in.</summary>
    [Collection(AppStateCollection.Name)]
    public class DocumentJobTests
    {
        /// <summary>
        /// Document ids as they appear in the request paths.
        /// </summary>
        const string Instructions = "d0c00000-0000-4000-8000-000000000001";
        const string Checklist = "d0c00000-0000-4000-8000-000000000003";

        /// <summary>Logs anna in, opens the card of the QR code from the main page and taps a document on it.</summary>
        static PhoneServerFixture OpenCard(string qr = "QR-P100", string title = "Pump P-100") => PhoneServerFixture.WithCard(qr, title);

        static void OpenDocument(PhoneServerFixture f, string title, string expected)
        {
            f.Do("== CardDocument", "tap " + title);
            f.See(expected);
        }

        /// <summary>
        /// Matches only the test user's requests, and the target must be followed directly by the
        /// closing quote and the status. So "/api/documents/" + Instructions matches the fetch of
        /// the document itself but not of its "/contents", and a 404 must be asked for by passing
        /// it.
        /// </summary>
        static void Asked(PhoneServerFixture f, string target, int status = 200) =>
            Assert.Contains(f.Log("request"), l => l.StartsWith("anna ") && l.Contains(target + "\",\"status\":" + status));

        /// <summary>
        /// Fails if the phone logged any message about an exception the app threw during the steps.
        /// </summary>
        static void NothingThrew(PhoneServerFixture f) => Assert.DoesNotContain(f.Phone.Messages, m => m.StartsWith("the app threw"));

        [Fact]
        public void HtmlDocumentShowsTitleAndParagraphsAndJumpsToAParagraph()
        {
            using var f = OpenCard();
            OpenDocument(f, "Operating instructions", "Safety Read these instructions before use.");
            f.See("Operating instructions P-100");
            f.See("Cleaning Clean the filter every week.");
            Asked(f, "/api/documents/" + Instructions);
            Asked(f, "/api/documents/" + Instructions + "/contents");

            // The card's hyperlink to the document's cleaning paragraph (and bookmark): the page opens there.
            f.Do("== CardInfo", "back");
            // Tapping the card's hyperlink opens the document page already scrolled to the
            // paragraph it targets.
            f.Do("(scrolled to #Paragraph_3) Cleaning Clean the filter every week.", "tap Cleaning instructions");
            NothingThrew(f);
        }

        [Fact]
        public void SearchFindsAWordMovesBetweenMatchesAndSaysWhenThereIsNone()
        {
            using var f = OpenCard();
            OpenDocument(f, "Operating instructions", "Safety");
            f.Do("<Search>", "tap SearchButton");
            // "the" has 7 matches, and a new search starts on the first.
            f.Do("(find \"the\": match 1 of 7)", "type Search the");
            f.Do("(find \"the\": match 2 of 7)", "tap NextMatch");
            f.Do("(find \"the\": match 1 of 7)", "tap PreviousMatch");
            // PreviousMatch from match 1 wraps round to the last, 7 of 7.
            f.Do("(find \"the\": match 7 of 7)", "tap PreviousMatch");
            f.Do("(find \"zebra\": no matches)", "type Search zebra");
            NothingThrew(f);
        }

        [Fact]
        public void LinksInTheDocumentFollowTheirHyperlinks()
        {
            using var f = OpenCard();
            OpenDocument(f, "Operating instructions", "Safety");
            f.Phone.Do("tap manufacturer's website");
            f.WaitUntil(() => f.Phone.Opened.Contains("https://www.example.com/pumps/p-100"), "the web page");
            Asked(f, "/api/hyperlinks/4e000000-0000-4000-8000-000000000001");

            f.Do("== CardInfo", "tap Hall A");
            f.See("Production hall, ground floor.");
            NothingThrew(f);
        }

        [Fact]
        public void AudioPlaysWithTheUsersHeadersAndVideoOpensThePlayerPage()
        {
            using var f = OpenCard();
            OpenDocument(f, "Operating instructions", "Safety");
            const string audio = "/api/documents/document_media/3e000000-0000-4000-8000-000000000001/download";
            f.Phone.Do("tap audio");
            // The audio streams from the local test server with the user's bearer token among its
            // headers; the wait looks for a playing message that carries both the path and the
            // header.
            f.WaitUntil(() => f.Phone.Messages.Any(m => m.StartsWith("playing https://localhost:") && m.Contains(audio + " with ") && m.Contains("Authorization: bearer ")), "the audio");
            Asked(f, audio);
            // A second tap on the same audio stops it.
            f.Phone.Do("tap audio");
            f.WaitUntil(() => f.Phone.Messages.Any(m => m.StartsWith("stopped ") && m.Contains(audio)), "the audio to stop");

            f.Do("== AudioVideo", "tap video");
            f.Do("== CardDocument", "back");
            NothingThrew(f);
        }

        [Fact]
        public void BinaryDocumentIsSavedOpenedAndClearedAtTheNextStart()
        {
            using var f = OpenCard();
            // Downloaded files go to a folder of the app's own under storage/Download inside the
            // phone's data folder.
            var file = Path.Combine(f.DataFolder, "storage", "Download", "raldeLioAssist", "Maintenance log.pdf");
            f.Phone.Do("tap Maintenance log");
            f.WaitUntil(() => f.Phone.Opened.Contains(file), "the document opened in another app");
            Assert.Contains(f.Phone.Messages, m => m == "opened file " + file + " (application/pdf)");
            // The saved file is the PDF the server sent, checked by its header.
            Assert.StartsWith("%PDF-1.4", File.ReadAllText(file));
            Asked(f, "/api/documents/d0c00000-0000-4000-8000-000000000002/download");

            f.Quit();
            f.Start();
            // At the next start the downloaded file is deleted, but its folder is kept.
            f.WaitUntil(() => !File.Exists(file), "the downloads cleared");
            Assert.True(Directory.Exists(Path.GetDirectoryName(file)));
        }

        [Fact]
        public void InteractiveDocumentShowsItsContent()
        {
            using var f = OpenCard();
            OpenDocument(f, "Start-up checklist", "Start-up checklist Valve V1 open Oil level checked Green button pressed");
            // An interactive document's contents are asked for with rawcontent=false.
            Asked(f, "/api/documents/" + Checklist + "/contents?rawcontent=false");
            NothingThrew(f);
        }

        [Fact]
        public void UnsupportedTypesSaySoAndARefusedDocumentLeavesTheDocumentPageEmpty()
        {
            using var f = OpenCard();
            f.Do("-- alert: Unsupported document type / Document type can not be opened by this app", "tap Production process");
            f.Do("== CardInfo", "tap Ok");
            // The unsupported type is refused before any request for that document is made.
            Assert.DoesNotContain(f.Log("request"), l => l.Contains("d0c00000-0000-4000-8000-000000000004"));

            // 404: the document is gone from the server since the card's list was read.
            lock (f.Server.Store.Lock)
                f.Server.Store.Data.documents.RemoveAll(d => d.document_id == new Guid(Checklist));
            f.Do("== CardDocument", "tap Start-up checklist");
            // The page opens before the 404 comes back, so the test waits for the load to finish
            // before checking.
            f.WaitUntil(() => !((CardDocumentViewModel)Device.Screen.TopPage().BindingContext).IsBusy, "the document");
            Asked(f, "/api/documents/" + Checklist, 404);
            // After the 404 the page holds no document data, and the back step below shows the
            // card page still works.
            Assert.Null(((CardDocumentViewModel)Device.Screen.TopPage().BindingContext).DocumentData);
            f.Do("== CardInfo", "back");
            f.See("Pump P-100");
            NothingThrew(f);
        }
    }
}
