using System;
using System.IO;
using System.Linq;
using SQLite;
using Xunit;

namespace ralriNia.Tests
{
    /// <summary>The phone's Android, Forms and app state are the process's: tests with a phone run one at a time.</summary>
    [CollectionDefinition("Phone", DisableParallelization = true)]
    public class PhoneCollection
    {
    }

    /// <summary>The start: the phone starts MainActivity in-process with a fresh data folder.</summary>
    [Collection("Phone")]
    public class StartTests
    {
        [Fact]
        public void FreshStartShowsTheLoginPageAndCreatesTheTables()
        {
            var data = Path.Combine(Path.GetTempPath(), "ralriNia-phone-" + Guid.NewGuid().ToString("N"));
            var phone = new Device.Phone();
            try
            {
                phone.Start(data);

                Assert.True(phone.WaitFor("== Login", TimeSpan.FromSeconds(30)), phone.ScreenText);
                Assert.IsType<Evrovo.Xamarin.Shared.Login>(Device.Screen.TopPage());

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
                phone.Stop();
            }
        }
    }
}
