/*
 * Checks the static General helper without a platform, one test at a time. The constructor
 * switches it to the unit-test context, registers a temporary folder as the app data folder, calls
 * Init with texts that are their own property names, and hooks up a recording alert service and a
 * token-expiry counter. API-call validation is driven from a table of call outcomes: each row
 * compares the returned flag, the exact alerts shown and the count of token events. Further tests
 * cover date parsing, feature gating by the stored server version, the database Init creates, and
 * back navigation over list-backed page stacks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using Evrovo.Xamarin.Shared;
using Evrovo.Xamarin.Shared.Alerting;
using Evrovo.Xamarin.Shared.Dependencies;
using Evrovo.Xamarin.Shared.Dependencies.Interfaces;
using Evrovo.Xamarin.Shared.Interfaces;
using Evrovo.Xamarin.Shared.Navigation;
using Xamarin.Forms;
using Xunit;
using static Evrovo.Standard.API;

namespace ralriNia.Tests
{
    // The rules of 002's General that the jobs rest on, in the UnitTest context (no platform).
    // General is static, so everything runs in this one class, one test after another.
    public class GeneralTests
    {
        // Every text is its own name, so a test can tell which one was shown.
        class Texts : IApiTranslations
        {
            public string NoInternetTitle => nameof(NoInternetTitle);
            public string NoInternetMessageData => nameof(NoInternetMessageData);
            public string Ok => nameof(Ok);
            public string NoInternetMessageLogin => nameof(NoInternetMessageLogin);
            public string RaldeLioUnReachableTitle => nameof(RaldeLioUnReachableTitle);
            public string RaldeLioUnReachableText => nameof(RaldeLioUnReachableText);
            public string NotAniProvaURL => nameof(NotAniProvaURL);
            public string InvalidURL => nameof(InvalidURL);
            public string RaldeLioConnectionTimedOut => nameof(RaldeLioConnectionTimedOut);
            public string ApiCallTimeout => nameof(ApiCallTimeout);
            public string NoiProvaConnectionErrorWithOfflineMode => nameof(NoiProvaConnectionErrorWithOfflineMode);
            public string EnableOfflineMode => nameof(EnableOfflineMode);
            public string NoiProvaConnectionError => nameof(NoiProvaConnectionError);
            public string Retry => nameof(Retry);
            public string ReLogin => nameof(ReLogin);
        }

        /// <summary>
        /// Records each one-button alert as "title|message", so an alert with an empty title shows
        /// up as "|message" in the expected-alert column of Results.
        /// </summary>
        class Alerts : IAlertService
        {
            public List<string> Shown = new List<string>();
            public Task DisplayAlert(string title, string message, string cancel) { Shown.Add(title + "|" + message); return Task.CompletedTask; }
            /// <summary>
            /// The two-button alert throws, so any validation path that asks the user a question
            /// fails the test.
            /// </summary>
            public Task<bool> DisplayAlert(string title, string message, string accept, string cancel) => throw new NotSupportedException();
        }

        /// <summary>
        /// Only GetAppDataFolder answers; every other file operation throws, so a test fails if
        /// General uses this dependency for anything beyond locating the app data folder.
        /// </summary>
        class DataFolder : IFileSystemOperations
        {
            /// <summary>
            /// CreateTempSubdirectory gives each DataFolder instance a new, uniquely named
            /// temporary directory. The only instance is the static Folder, so one run shares a
            /// single directory and the database Init creates there.
            /// </summary>
            public string Folder = Directory.CreateTempSubdirectory("general").FullName;
            public string GetAppDataFolder() => Folder;
            public bool SaveFileStream(Stream stream, string filePath) => throw new NotSupportedException();
            public Stream GetFileStream(string filePath) => throw new NotSupportedException();
            public void Delete(string filePath) => throw new NotSupportedException();
            public Task<long> GetResourcesFolderSize() => throw new NotSupportedException();
            public ulong GetAvailableDiskSpace() => throw new NotSupportedException();
            public string GetResourcesPath() => throw new NotSupportedException();
            public void RemoveObsoleteFolders(string path, string[] subFoldersToPreserve) => throw new NotSupportedException();
        }

        // Stacks held in lists; PopAsync takes the top page off.
        class Stacks : INavigationService
        {
            public List<Page> Pages = new List<Page>(), Modals = new List<Page>();
            public IReadOnlyList<Page> NavigationStack => Pages;
            public IReadOnlyList<Page> ModalStack => Modals;
            /// <summary>
            /// Treats the last list entry as the top page; on an empty list Pages[^1] throws
            /// ArgumentOutOfRangeException.
            /// </summary>
            public Task<Page> PopAsync(bool animate) { var p = Pages[^1]; Pages.RemoveAt(Pages.Count - 1); return Task.FromResult(p); }
            /// <summary>
            /// Back from the service routes into General.GoBackAsync, the method under test, so
            /// both entry points follow the same rules.
            /// </summary>
            public Task GoBackAsync() => General.GoBackAsync();
            public Task PushAsync(Type targetPage, Dictionary<string, object> parameters) => throw new NotSupportedException();
            public Task PushAsync(Page targetPage) => throw new NotSupportedException();
            public Task PushModalAsync(Type targetPage) => throw new NotSupportedException();
            public Task PushModalAsync(Type targetPage, Dictionary<string, object> parameters, Action callback) => throw new NotSupportedException();
            public Task PushModalAsync(Type targetPage, Dictionary<string, object> parameters, Action callback, bool animate) => throw new NotSupportedException();
            public Task PushModalAsync(Type targetPage, bool animate) => throw new NotSupportedException();
            public Task PushModalAsync(Page targetPage) => throw new NotSupportedException();
            public Task PushModalAsync(Page targetPage, bool animate) => throw new NotSupportedException();
            public Task<Page[]> PopToRootAsync(bool animate) => throw new NotSupportedException();
            public Task<Page[]> PopMultipleAsync(int popamount) => throw new NotSupportedException();
            public void InsertPageBefore(Type targetPage, Dictionary<string, object> parameters, Page before) => throw new NotSupportedException();
            public void InsertPageBeforeCurrentPage(Type targetPage, Dictionary<string, object> parameters) => throw new NotSupportedException();
            public void OpenUri(Uri uri) => throw new NotSupportedException();
        }

        // A view model with its own back handling, like the fill-out form's.
        class CustomBack : ICustomBack
        {
            /// <summary>
            /// Answer is what GoBackAsync hands back (an empty array or null in the test), and
            /// Calls counts how often General consulted this view model.
            /// </summary>
            public Page[] Answer; public int Calls;
            public Task<Page[]> GoBackAsync() { Calls++; return Task.FromResult(Answer); }
        }

        /// <summary>
        /// Static, unlike the two fields below: xUnit creates a new GeneralTests instance per test,
        /// so _alerts and _tokenExpired start empty each time while the data folder persists.
        /// </summary>
        static readonly DataFolder Folder = new DataFolder();
        readonly Alerts _alerts = new Alerts();
        /// <summary>
        /// Raised by the TokenExpired handler added in the constructor and compared with the
        /// expected token events of each Results row.
        /// </summary>
        int _tokenExpired;

        public GeneralTests()
        {
            // Set before Init so Init runs in the unit-test context rather than the Normal one
            // that the phone fixture uses.
            General.ExecutionContext = General.ExecutionContextType.UnitTest;
            DependencyFactory.ClearRegisteredDependencies();
            // Registration precedes Init because
            // FeaturesFollowTheStoredServerVersionAndInitCreatesTheSharedTables expects Init to
            // have created raldeLioAssist.db3 in the folder this dependency reports.
            DependencyFactory.RegisterDependency(typeof(IFileSystemOperations), Folder);
            General.Init("raldeLio Assist", "00000000-0000-0000-0000-000000000000", new Texts(), new Version("5.7.0.5"));
            // Assigned after Init, so every test validates against this instance's empty Shown
            // list.
            General.AlertService = _alerts;
            // TokenExpired is static, so each test instance adds its own handler, and only that
            // handler raises this instance's counter.
            General.TokenExpired += (s, e) => _tokenExpired++;
        }

        /// <summary>
        /// Reading the rows: Success with 500 returns false and shows only the connection-error
        /// message under an empty title. Success with 404 and suppress set returns false with no
        /// alert. A 401 flagged token-expired raises TokenExpired once unless the event is ignored.
        /// A 401 with two-factor required shows no alert and raises no event.
        /// </summary>
        public static IEnumerable<object[]> Results => new[]
        {
            // status, http code, flags (t = token expired, i = invalid token, 2 = two factor), suppress, ignore token event,
            // expected result, expected alert ("" = none), expected token events
            new object[] { CallStatusType.Success, 200, "", false, false, true, "", 0 },
            new object[] { CallStatusType.Success, 204, "", false, false, true, "", 0 },
            new object[] { CallStatusType.Success, 500, "", false, false, false, "|NoiProvaConnectionError", 0 },
            new object[] { CallStatusType.Success, 404, "", true, false, false, "", 0 },
            new object[] { CallStatusType.NoInternetConnection, 0, "", false, false, false, "NoInternetTitle|NoInternetMessageData", 0 },
            new object[] { CallStatusType.HostNotReachable, 0, "", false, false, false, "RaldeLioUnReachableTitle|RaldeLioUnReachableText", 0 },
            new object[] { CallStatusType.Timeout, 0, "", false, false, false, "|ApiCallTimeout", 0 },
            new object[] { CallStatusType.DeserializationFailed, 200, "", false, false, false, "|NoiProvaConnectionError", 0 },
            new object[] { CallStatusType.Success, 401, "t", false, false, false, "", 1 },
            new object[] { CallStatusType.Success, 401, "i", true, false, false, "", 1 },
            new object[] { CallStatusType.Success, 401, "t", false, true, false, "", 0 },
            new object[] { CallStatusType.Success, 401, "2", false, false, false, "", 0 },
        };

        [Theory, MemberData(nameof(Results))]
        public async Task ValidateAPICallResultPassesOnly2xxAndTellsWhatWentWrong(CallStatusType status, int code, string flags,
            bool suppress, bool ignoreTokenEvent, bool expected, string alert, int tokenEvents)
        {
            // The flags letter sets at most one of the three token flags; an empty string leaves
            // all three false.
            var result = new APICallResult<string>
            {
                CallStatus = status, StatusCode = (HttpStatusCode)code,
                TokenExpired = flags == "t", InvalidToken = flags == "i", TwoFactorRequired = flags == "2"
            };

            // Awaited so that any alert ValidateAPICallResult displays is recorded before the
            // assertions run.
            Assert.Equal(expected, await General.ValidateAPICallResult(result, suppress, ignoreTokenEvent));
            // Comparing the whole list checks that exactly the expected alert appeared, or none,
            // and not just that it was among others.
            Assert.Equal(alert == "" ? new string[0] : new[] { alert }, _alerts.Shown);
            Assert.Equal(tokenEvents, _tokenExpired);
        }

        [Fact]
        public void ToDateTimeReadsTheServersFormOnly()
        {
            // Only the compact fourteen-digit year-month-day-hour-minute-second form is accepted;
            // the same moment with separators throws FormatException.
            Assert.Equal(new DateTime(2024, 2, 29, 23, 59, 58), General.ToDateTime("20240229235958"));
            Assert.Throws<FormatException>(() => General.ToDateTime("2024-02-29 23:59:58"));
        }

        [Fact]
        public void FeaturesFollowTheStoredServerVersionAndInitCreatesTheSharedTables()
        {
            // A null version is expected to switch off both features checked.
            Settings.raldeLioVersion = null; // no server contact yet
            Assert.False(General.IsFeatureEnabled(General.Features.BearerTokens));
            Assert.False(General.IsFeatureEnabled(General.Features.SearchCard));

            Settings.raldeLioVersion = new Version("5.6.1.0"); // what a SAML login stores
            Assert.True(General.IsFeatureEnabled(General.Features.BearerTokens));
            Assert.False(General.IsFeatureEnabled(General.Features.SearchCard));

            // At the version passed to Init, every value of Features is expected to be enabled;
            // the feature name in the message shows which one failed.
            Settings.raldeLioVersion = new Version("5.7.0.5"); // the app's minimum
            foreach (General.Features feature in Enum.GetValues(typeof(General.Features)))
                Assert.True(General.IsFeatureEnabled(feature), feature.ToString());

            // The file and tables come from General.Init in the shared static Folder, so an
            // earlier test's constructor may already have created them.
            Assert.True(File.Exists(Path.Combine(Folder.Folder, "raldeLioAssist.db3")));
            foreach (var table in new[] { "Feedback", "Comment", "DocumentHit", "Hyperlink", "DocumentPersonalComment" })
                Assert.True(Db.TableExists(table), table);
        }

        [Fact]
        public async Task GoBackLetsACustomBackPageDecideElsePopsTheTopPage()
        {
            // The root page has no BindingContext and the top page's is the form, so only the top
            // page can take over back handling.
            var stacks = new Stacks();
            General.NavigationService = stacks;
            var root = new ContentPage();
            var form = new CustomBack { Answer = new Page[0] };
            stacks.Pages.AddRange(new[] { root, new ContentPage { BindingContext = form } });

            // The form keeps the page (e.g. the user did not confirm leaving it).
            await General.GoBackAsync();
            // An empty array from the form means it handled back itself: it was asked once and no
            // page was popped.
            Assert.Equal(1, form.Calls);
            Assert.Equal(2, stacks.Pages.Count);

            // null: the form leaves it to the normal back step.
            form.Answer = null;
            await General.GoBackAsync();
            // Calls reaching 2 shows that the form is still consulted before the fallback pop.
            Assert.Equal(2, form.Calls);
            Assert.Equal(new Page[] { root }, stacks.Pages);

            // The first page stays.
            await General.GoBackAsync();
            // With a single page left no pop happens, so Stacks.PopAsync never meets an empty
            // list.
            Assert.Equal(new Page[] { root }, stacks.Pages);
        }
    }
}
