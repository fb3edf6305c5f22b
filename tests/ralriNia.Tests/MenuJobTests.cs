/*
 * Walks the menu pages on the simulated phone against the in-process server. Most tests start from
 * Open, which logs in, leaves the introduction, opens the menu, taps one item and asserts that the
 * menu has closed. Feedback is checked in the server's feedback log, and the other pages by the
 * text on screen.
 */
extern alias app;
using System;
using System.Linq;
using Xunit;

namespace ralriNia.Tests
{
    /// <summary>
    /// The jobs on the phone against the server: the first-run introduction, and from the menu (the top bar's menu
    /// button) feedback, privacy policy, about and settings; a choice closes the menu, `back` closes the pages.
    /// </summary>
    [Collection(AppStateCollection.Name)]
    public class MenuJobTests
    {
        /// <summary>Logs in, leaves the introduction and opens the menu item; the menu is closed on the page.</summary>
        static PhoneServerFixture Open(string item)
        {
            var f = new PhoneServerFixture();
            f.LogIn("anna", "anna123");
            f.Do("== MainPage", "tap START");
            f.Do("== HamburgerMenu", "tap HamburgerMenu");
            f.Phone.Do("tap " + item);
            Assert.DoesNotContain("== HamburgerMenu", f.Phone.ScreenText);
            return f;
        }

        [Fact]
        public void IntroductionAfterTheFirstLoginOnly()
        {
            using var f = new PhoneServerFixture();
            f.LogIn("anna", "anna123");
            // The server's card files use locations (C1): the text for scanning with locations.
            f.See("The GPS location and a picture or video can be added");
            // Shows that the card-file location and scan information was fetched while the
            // introduction was prepared.
            Assert.Contains(f.Log("request"), l => l.Contains("/api/card_files/location_and_scan_field_info"));
            f.Do("== MainPage", "tap START");

            f.Quit();
            f.Start();
            f.See("== MainPage");
            // Waiting two seconds and checking again shows that the introduction does not turn up
            // late after a restart.
            f.Phone.Do("wait 2");
            f.See("== MainPage");

            // The top bar's help button shows it again.
            f.Do("== Introduction", "tap HelpButton");
            f.Do("== MainPage", "tap START");
        }

        [Fact]
        public void SendFeedback()
        {
            using var f = Open("Feedback");
            f.See("Send feedback");
            f.Phone.Do("type FeedbackSubjectPicker Problem");
            f.Phone.Do("tap SendButton");
            // After a second of UI time without a description, nothing was sent and the
            // description field is still on screen.
            f.Phone.Do("wait 1");
            Assert.Empty(f.Log("feedback"));
            f.See("<Description>");

            f.Do("Feedback sent", "type Description The pump page loads slowly", "tap SendButton");
            // The subject Problem is sent as type problem, the first feedback gets id 1, and the
            // recipient is the server's feedback address setting, sent along with the app's APPID.
            Assert.Equal(new[] { "anna {\"feedback_id\":1,\"type\":\"problem\",\"text\":\"The pump page loads slowly\",\"sent_to\":\"feedback@example.com\",\"app_id\":\"" + app::ralriNia.Constants.APPID + "\"}" }, f.Log("feedback"));
            f.Do("== MainPage", "tap Ok");
        }

        [Fact]
        public void FeedbackKeptOfflineIsSentAtTheNextSync()
        {
            using var f = Open("Feedback");
            f.See("Send feedback");
            f.Phone.Do("offline");
            // Going offline raises an alert, which is dismissed before the form is filled in.
            f.Phone.Do("tap Ok");
            f.Phone.Do("type FeedbackSubjectPicker Idea");
            f.Do("[Ok]", "type Description Offline remark", "tap SendButton");
            Assert.Empty(f.Log("feedback"));

            f.Phone.Do("online");
            f.Phone.Do("pause");
            // Pausing and resuming triggers the sync that sends the kept feedback; the subject
            // Idea arrives as type suggestion.
            f.Phone.Do("resume");
            f.WaitUntil(() => f.Log("feedback").Length == 1, "the feedback kept offline");
            Assert.Contains("\"type\":\"suggestion\",\"text\":\"Offline remark\"", f.Log("feedback")[0]);
        }

        [Fact]
        public void NoFeedbackAddressSet()
        {
            using var f = new PhoneServerFixture();
            // A null feedback address on the server replaces the form with a message, so neither
            // the send button nor the description field appears.
            f.Server.Store.Data.app_settings["feedbackaddress"] = null;
            f.LogIn("anna", "anna123");
            f.Do("== MainPage", "tap START");
            f.Do("No email address set for feedback", "tap HamburgerMenu", "tap Feedback");
            Assert.DoesNotContain("SendButton", f.Phone.ScreenText);
            Assert.DoesNotContain("<Description>", f.Phone.ScreenText);
        }

        [Fact]
        public void PrivacyPolicy()
        {
            using var f = Open("Privacy policy");
            f.See("raldeLio Assist keeps your user name, password and sign-in token on this device only.");
            // The policy's HTML is shown as text, with no raw tag on screen.
            Assert.DoesNotContain("<p>", f.Phone.ScreenText);
            f.Do("== MainPage", "back");
        }

        [Fact]
        public void About()
        {
            using var f = Open("About");
            f.See("2.5.1.0");
            f.Phone.Do("tap www.evrovo.nl");
            // Tapping the link records the opened URI, with the http scheme and a trailing slash
            // added.
            Assert.Equal(new[] { "http://www.evrovo.nl/" }, f.Phone.Opened);
            f.Do("== MainPage", "back");
        }

        [Fact]
        public void Settings()
        {
            using var f = Open("Settings");
            // The page shows the server address with its scheme and a trailing slash; both
            // BackButton and the hardware back return to the main page.
            f.See("https://" + f.Address + "/");
            f.Do("== MainPage", "tap BackButton");
            f.Do("== Settings", "tap HamburgerMenu", "tap Settings");
            f.Do("== MainPage", "back");
        }
    }
}
