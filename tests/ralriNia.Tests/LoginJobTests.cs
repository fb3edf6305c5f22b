/*
 * Runs the sign-in jobs end to end. Each test creates a PhoneServerFixture, types, taps and scans
 * on the simulated phone, waits for screen text, and then checks what the server recorded in its
 * request, token, logoff and feedback logs. Restarts use Quit and Start on the same data folder,
 * so the stored credentials, tokens and database carry over between them. Membership of the shared
 * AppStateCollection keeps these tests from running in parallel with other tests that reset the
 * app's process-wide static state.
 */
extern alias app;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Evrovo.Xamarin.Shared.ViewModels.Login;
using SQLite;
using Xunit;

namespace ralriNia.Tests
{
    /// <summary>The jobs on the phone against the server: log in, stay signed in, token expiry, log out, sync.</summary>
    [Collection(AppStateCollection.Name)]
    public class LoginJobTests
    {
        /// <summary>
        /// A log fragment of the version check answered 401, as opposed to the 200 of the version
        /// check made after signing in.
        /// </summary>
        const string A1 = "\"target\":\"/api/versions/raldelio\",\"status\":401";

        /// <summary>
        /// Casts the top page's view model, so it is read only while the login page is on top;
        /// otherwise the cast throws InvalidCastException.
        /// </summary>
        static LoginViewModel Login => (LoginViewModel)Device.Screen.TopPage().BindingContext;

        [Fact]
        public void TypedAddressLogsInAndTheIntroductionShows()
        {
            using var f = new PhoneServerFixture();
            // A server that gives its version as major.minor only.
            f.Server.Store.Data.server.version = "5.8";
            f.LogIn("anna", "anna123");
            Assert.Contains(f.Log("request"), l => l.Contains(A1));
            Assert.Contains(f.Log("request"), l => l.StartsWith("anna ") && l.Contains("\"target\":\"/api/versions/raldelio\",\"status\":200"));
            Assert.Contains("anna {\"issued_for\":\"anna\"}", f.Log("token"));
            f.Do("== MainPage", "tap START");
        }

        [Fact]
        public void EmptyHttpUnansweredAddressesAndAWrongPassword()
        {
            using var f = new PhoneServerFixture();
            // An empty address sets MissingiProvaURL on the view model instead of raising an
            // alert.
            f.Do("[Continue]", "tap Via login", "type raldeLioURLEntry \"\"", "tap Continue");
            Assert.True(Login.MissingiProvaURL);
            // A plain http address is rejected with an alert, which is dismissed with Ok before
            // the next attempt.
            f.Do("-- alert: Invalid URL (HttpUrl)", "type raldeLioURLEntry http://" + f.Address, "tap Continue");
            f.Phone.Do("tap Ok");
            // Nothing listens on port 1 of localhost, so the app reports that the address is not a
            // server of its kind.
            f.Do("does not appear to be an raldeLio URL", "type raldeLioURLEntry localhost:1", "tap Continue");
            f.Phone.Do("tap Ok");
            // None of the three rejected addresses produced a request at the fixture's server.
            Assert.Empty(f.Log("request"));

            f.Do("[Login]", "type raldeLioURLEntry " + f.Address, "tap Continue");
            f.Phone.Do("type UserNameEntry anna");
            f.Phone.Do("type PasswordEntry wrong");
            f.Phone.Do("tap LoginButton");
            // IsBusy is polled because the login finishes asynchronously while WaitUntil pumps the
            // UI loop.
            f.WaitUntil(() => !Login.IsBusy, "the login");
            Assert.True(Login.MissingPassword);
            // After the failed login the password field still shows its masked content, and no
            // token was issued.
            f.See("<Password> *****");
            Assert.Empty(f.Log("token"));
        }

        [Fact]
        public void TwoFactorCode()
        {
            using var f = new PhoneServerFixture();
            f.LogIn("bob", "bob123", "<Verification code>");
            f.Phone.Do("type TwoFactorCodeEntry 111111");
            f.Phone.Do("tap Continue");
            f.WaitUntil(() => !Login.IsBusy, "the code check");
            // A wrong code sets MissingTwoFactorCode and issues no token; the accepted code then
            // leads on to the introduction.
            Assert.True(Login.MissingTwoFactorCode);
            Assert.Empty(f.Log("token"));
            f.Do("== Introduction", "type TwoFactorCodeEntry 246810", "tap Continue");
            Assert.Contains("bob {\"issued_for\":\"bob\"}", f.Log("token"));
        }

        [Fact]
        public void OnboardingQRCode()
        {
            using var f = new PhoneServerFixture();
            f.Do("== ZXingScannerPage", "tap Via QR code");
            // A payload that does not carry an address and a user name is refused with an alert.
            f.Do("-- alert: QR code is not supported", "qr ABCD1234");
            f.Phone.Do("tap Ok");
            // The payload is the Base64 of the https address and the user name joined by two bars;
            // scanning it fills in both fields, leaving only the password to type.
            f.Do("<User name> anna", "qr " + Convert.ToBase64String(Encoding.UTF8.GetBytes("https://" + f.Address + "||anna")));
            f.See("https://" + f.Address);
            f.Do("== Introduction", "type PasswordEntry anna123", "tap LoginButton");
        }

        [Fact]
        public void StaysSignedInAcrossARestartAndResumes()
        {
            using var f = new PhoneServerFixture();
            f.LogIn("anna", "anna123");
            f.Do("== MainPage", "tap START");
            f.Quit();
            var before = f.Log("request").Length;
            f.Start();
            // Only requests made after the count taken before Start are searched; the
            // GPSMAXDISTANCE settings request shows that the start-up sync ran after the version
            // check.
            f.WaitUntil(() => f.Log("request").Skip(before).Any(l => l.Contains("GPSMAXDISTANCE")), "the sync after the check");
            Assert.Contains(f.Log("request").Skip(before), l => l.StartsWith("anna ") && l.Contains("/api/versions/raldelio\",\"status\":200"));
            f.See("== MainPage");

            // The start refreshed the token: the resume syncs and leaves the token (refreshed once a day).
            before = f.Log("request").Length;
            var tokens = f.Log("token").Length;
            f.Phone.Do("pause");
            f.Phone.Do("resume");
            f.WaitUntil(() => f.Log("request").Skip(before).Any(l => l.Contains("GPSMAXDISTANCE")), "the sync on resume");
            f.See("== MainPage");
            Assert.Equal(tokens, f.Log("token").Length);
        }

        [Fact]
        public void AnExpiredTokenIsRenewedWithTheStoredCredentialsElseTheLoginShows()
        {
            // The option shortens the token lifetime on the server, and each 3500 ms sleep waits
            // past it while the phone is stopped.
            using var f = new PhoneServerFixture("--token-lifetime", "3");
            f.LogIn("anna", "anna123");
            f.Do("== MainPage", "tap START");
            f.Quit();
            Thread.Sleep(3500);
            var tokens = f.Log("token").Length;
            f.Start();
            f.WaitUntil(() => f.Log("token").Length > tokens, "a new token");
            f.See("== MainPage");

            f.Quit();
            // With the password changed on the server, the stored credentials fail at the next
            // automatic renewal, and the app must land on the login page with MissingPassword set.
            f.Server.Store.Data.users.First(u => u.username == "anna").password = "changed";
            Thread.Sleep(3500);
            f.Start();
            f.See("== Login");
            f.WaitUntil(() => !Login.IsBusy && Login.MissingPassword, "the failed login with the stored credentials");
        }

        [Fact]
        public void LogOut()
        {
            using var f = new PhoneServerFixture();
            f.LogIn("anna", "anna123");
            f.Do("== MainPage", "tap START");
            f.Do("Logout", "menu");
            f.Do("== Login", "tap Logout");
            // Exactly one logoff reached the server, and secure storage under the app's key now
            // holds an empty JSON array.
            Assert.Single(f.Log("logoff"));
            Assert.Equal("[]", Xamarin.Essentials.SecureStorage.GetAsync("raldeLio Assist").GetAwaiter().GetResult());
            f.Quit();
            f.Start();
            f.Do("<User name>", "screen");
            // After the restart the login form shows and no second token was issued, so nothing
            // signed in silently.
            Assert.Equal(1, f.Log("token").Length);
        }

        [Fact]
        public void SyncAfterLoginAndAtStartThenOffline()
        {
            using var f = new PhoneServerFixture();
            f.LogIn("anna", "anna123");
            // Each of the four settings is awaited on its own because the sync fetches them
            // asynchronously after login.
            foreach (var setting in new[] { "settings/privacy_policy", "settings/APPSLOGO", "settings/IBEACONUUID", "settings/GPSMAXDISTANCE" })
                f.WaitUntil(() => f.Log("request").Any(l => l.Contains(setting)), setting);
            f.Do("== MainPage", "tap START");
            f.Do("Logout", "menu");
            // The menu's view model reports the logo fetched by the sync.
            Assert.True(((app::ralriNia.ViewModels.HamburgerMenuViewModel)Device.Screen.TopPage().BindingContext).AppsLogoPresent);
            f.Quit();

            // Feedback kept offline and a new GPS distance reach the app at the next start.
            using (var db = new SQLiteConnection(Directory.GetFiles(Path.Combine(f.DataFolder, "files"), "*.db3").Single()))
                db.Execute("INSERT INTO Feedback (type, text) VALUES (?, ?)", 2, "Kept offline");
            f.Server.Store.Data.app_settings["GPSMAXDISTANCE"] = "250";
            var before = f.Log("request").Length;
            f.Start();
            f.WaitUntil(() => f.Log("feedback").Any(l => l.Contains("Kept offline")), "the feedback");
            f.WaitUntil(() => app::ralriNia.Settings.MaxGPSDistance == 250, "the GPS distance");
            Assert.DoesNotContain(f.Log("request").Skip(before), l => l.Contains("privacy_policy")); // at most every 30 minutes
            // Going offline after the sync brings up the offline-mode alert.
            f.Do("-- alert: In offline mode", "offline");
        }
    }
}
