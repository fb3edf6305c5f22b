/*
 * Starts the app on an in-process phone with an empty data folder and checks that it reaches the
 * login page and creates its SQLite tables.
 */
using System;
using System.IO;
using System.Linq;
using Evrovo.Xamarin.Shared;
using Evrovo.Xamarin.Shared.Dependencies;
using SQLite;
using Xunit;

namespace ralriNia.Tests
{
    /// <summary>The start: the phone starts MainActivity in-process with a fresh data folder.</summary>
    [Collection(AppStateCollection.Name)]
    public class StartTests
    {
        [Fact]
        public void FreshStartShowsTheLoginPageAndCreatesTheTables()
        {
            // The app's process-wide state as a new process has it (other tests change it).
            General.ExecutionContext = General.ExecutionContextType.Normal;
            // Other tests register dependencies; clearing them gives the start the empty registry
            // of a new process.
            DependencyFactory.ClearRegisteredDependencies();

            // A GUID-named folder keeps each run's database apart from earlier ones.
            var data = Path.Combine(Path.GetTempPath(), "ralriNia-phone-" + Guid.NewGuid().ToString("N"));
            var phone = new Device.Phone();
            try
            {
                phone.Start(data);

                // Waits up to 30 seconds for the login marker; on failure the message shows the
                // screen text and the phone's messages.
                Assert.True(phone.WaitFor("== Login", TimeSpan.FromSeconds(30)), phone.ScreenText + Environment.NewLine + string.Join(Environment.NewLine, phone.Messages));
                Assert.IsType<Login>(Device.Screen.TopPage());

                // Single expects exactly one .db3 file in the files folder; none or several fails
                // the test.
                var database = Directory.GetFiles(Path.Combine(data, "files"), "*.db3").Single();
                using (var connection = new SQLiteConnection(database))
                {
                    var tables = connection.QueryScalars<string>("SELECT name FROM sqlite_master WHERE type = 'table'");
                    foreach (var table in new[] { "MobileForm", "Case", "CaseFieldValue", "Card", "CardFile" })
                        Assert.Contains(table, tables);
                }
            }
            finally
            {
                // Stopping in finally shuts the phone down even when an assertion fails.
                phone.Stop();
            }
        }
    }
}
