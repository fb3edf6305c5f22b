extern alias app;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using DmsServer;
using Evrovo.Xamarin.Shared;
using Evrovo.Xamarin.Shared.Dependencies;
using Evrovo.Xamarin.Shared.ViewModels.Cards;
using Xunit;

namespace ralriNia.Tests
{
    /// <summary>
    /// The server stand-in in-process on a free loopback port (its certificate from the repository's .cert, trusted through
    /// SSL_CERT_FILE) and the phone on a data folder of its own, started as a new process starts them. For the job tests.
    /// </summary>
    public sealed class PhoneServerFixture : IDisposable
    {
        public static readonly string Repo = FindRepo();
        public static readonly TimeSpan Timeout = TimeSpan.FromSeconds(30);

        public ServerHost Server { get; }
        public Device.Phone Phone { get; private set; }
        public string DataFolder { get; } = Path.Combine(Path.GetTempPath(), "ralriNia-phone-" + Guid.NewGuid().ToString("N"));

        /// <summary>What a user types as the address: localhost and the server's port.</summary>
        public string Address => "localhost:" + new Uri(Server.Url).Port;

        /// <summary>Starts the server (more server options may follow, e.g. "--token-lifetime", "2") and the phone.</summary>
        public PhoneServerFixture(params string[] serverOptions)
        {
            Server = ServerHost.StartAsync(new[] { "--urls", "https://127.0.0.1:0", "--cert", Path.Combine(Repo, ".cert", "localhost.pfx"),
                "--data", Path.Combine(Repo, "stubs", "Server", "data.json") }.Concat(serverOptions).ToArray()).GetAwaiter().GetResult();
            Start();
        }

        /// <summary>Starts the phone on the data folder (again after Quit); with an intent, as Android starts the app for it.</summary>
        public void Start(Android.Content.Intent launchIntent = null)
        {
            // The app's process-wide state as a new process has it: no controllers, and no handlers of a last run on the
            // static events of the app and of Xamarin.Essentials.
            General.ExecutionContext = General.ExecutionContextType.Normal;
            DependencyFactory.ClearRegisteredDependencies();
            Evrovo.Xamarin.Shared.Controllers.Instances.Clear();
            foreach (var type in new[] { typeof(General), typeof(app::ralriNia.App), typeof(Xamarin.Essentials.Connectivity) }.SelectMany(t => t.Assembly.GetTypes()))
                foreach (var field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                    if (typeof(Delegate).IsAssignableFrom(field.FieldType) && !field.IsInitOnly && !field.IsLiteral && !type.IsGenericTypeDefinition)
                        field.SetValue(null, null);
            Phone = new Device.Phone();
            Phone.Start(DataFolder, launchIntent);
        }

        public void Quit() => Phone.Stop();

        /// <summary>Gives the commands in turn, then waits until the screen shows the text.</summary>
        public void Do(string expected, params string[] commands)
        {
            foreach (var command in commands)
                Phone.Do(command);
            See(expected);
        }

        public void See(string expected) =>
            Assert.True(Phone.WaitFor(expected, Timeout), "not on the screen: " + expected + Environment.NewLine + Phone.ScreenText +
                Environment.NewLine + string.Join(Environment.NewLine, Phone.Messages));

        /// <summary>Keeps the phone's UI loop running until the condition holds.</summary>
        public void WaitUntil(Func<bool> condition, string what)
        {
            var end = DateTime.UtcNow + Timeout;
            while (!condition())
            {
                Assert.True(DateTime.UtcNow < end, "waited in vain for " + what + Environment.NewLine + Phone.ScreenText);
                Phone.Pump(TimeSpan.FromMilliseconds(100));
            }
        }

        /// <summary>What the server received of a kind (request, token, logoff, feedback...), as text.</summary>
        public string[] Log(string kind) => Server.Store.Entries(kind).Select(e => e.user + " " + System.Text.Json.JsonSerializer.Serialize(e.detail)).ToArray();

        /// <summary>The way in by the typed address, then the user's credentials; waits for the screen that follows.</summary>
        public void LogIn(string user, string password, string expected = "== Introduction")
        {
            Do("[Login]", "tap Via login", "type raldeLioURLEntry " + Address, "tap Continue");
            Do(expected, "type UserNameEntry " + user, "type PasswordEntry " + password, "tap LoginButton");
        }

        /// <summary>Logs anna in and opens the card of the QR code from the main page; waits until it has loaded.</summary>
        public static PhoneServerFixture WithCard(string qr = "QR-P100", string title = "Pump P-100", Action<PhoneServerFixture> beforeLogIn = null)
        {
            var f = new PhoneServerFixture();
            beforeLogIn?.Invoke(f);
            f.LogIn("anna", "anna123");
            f.Do("== MainPage", "tap START");
            f.Phone.Do("tap [Scan QR-Code]");
            f.Do("== CardInfo", "qr " + qr);
            f.CardLoaded(title);
            return f;
        }

        /// <summary>Waits until the card info page on top shows the card with the title and is no longer busy.</summary>
        public void CardLoaded(string title) =>
            WaitUntil(() => Device.Screen.TopPage().BindingContext is CardInfoViewModel c && !c.IsBusy && c.DisplayName == title, "card " + title);

        public void Dispose()
        {
            Phone.Stop();
            Server.DisposeAsync().AsTask().GetAwaiter().GetResult();
            try { Directory.Delete(DataFolder, true); } catch (IOException) { }
        }

        static string FindRepo()
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (dir != null && !File.Exists(Path.Combine(dir.FullName, "ralriNia.sln")))
                dir = dir.Parent;
            return dir?.FullName ?? throw new InvalidOperationException("no ralriNia.sln above " + AppContext.BaseDirectory);
        }
    }
}
