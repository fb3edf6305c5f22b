using System.Threading;
using Android.OS;
using Evrovo.Xamarin.Shared;
using Evrovo.Xamarin.Shared.Dependencies;
using Evrovo.Xamarin.Shared.Dependencies.Interfaces;
using Xamarin.Forms;
using Xunit;

namespace ralriNia.Tests
{
    // The process-wide state of the app (Forms, Device, DependencyFactory, General's execution context): tests that
    // boot the platform or change that state run in this collection, one at a time and apart from the others.
    [CollectionDefinition(Name, DisableParallelization = true)]
    public class AppStateCollection
    {
        public const string Name = "App state";
    }

    // After Forms.Init, as on a phone, the app's dependencies are 003's Android classes.
    [Collection(AppStateCollection.Name)]
    public class AndroidDependencyTests
    {
        // An activity of the app's package on 003's NFC activity, as MainActivity: Forms.Init loads the assemblies its
        // assembly refers to, 003 among them.
        class TestActivity : Evrovo.Xamarin.Shared.Droid.Dependencies.Nfc.NFCActivity
        {
        }

        [Fact]
        public void FormsInitGivesThe003ImplementationsOfTheDependencies()
        {
            General.ExecutionContext = General.ExecutionContextType.Normal;
            DependencyFactory.ClearRegisteredDependencies();
            // The phone's main thread prepares the main looper and starts Forms, as MainActivity.OnCreate does.
            var main = new Thread(() =>
            {
                Looper.PrepareMainLooper();
                Forms.Init(new TestActivity(), null);
            });
            main.Start();
            main.Join();

            const string ns = "Evrovo.Xamarin.Shared.Droid.Dependencies.";
            Assert.Equal(ns + "Nfc", DependencyFactory.GetDependency<INfc>()?.GetType().FullName);
            Assert.Equal(ns + "AudioPlayer", DependencyFactory.GetDependency<IAudioPlayer>()?.GetType().FullName);
            Assert.Equal(ns + "BluetoothBeacon", DependencyFactory.GetDependency<IBluetoothBeacon>()?.GetType().FullName);
            Assert.Equal(ns + "DocumentViewer", DependencyFactory.GetDependency<IDocumentViewer>()?.GetType().FullName);
            Assert.Equal(ns + "FileSystemOperations", DependencyFactory.GetDependency<IFileSystemOperations>()?.GetType().FullName);
            Assert.Equal(ns + "Gps", DependencyFactory.GetDependency<IGps>()?.GetType().FullName);
            Assert.Equal(ns + "ImageFunctions", DependencyFactory.GetDependency<IImageFunctions>()?.GetType().FullName);
            Assert.Equal(ns + "LocationFetcher", DependencyFactory.GetDependency<ILocationFetcher>()?.GetType().FullName);
            Assert.Equal(ns + "Localize", DependencyFactory.GetDependency<ILocalize>()?.GetType().FullName);
            Assert.Equal(ns + "SafeAreaPadding", DependencyFactory.GetDependency<ISafeAreaPadding>()?.GetType().FullName);
            Assert.Equal(ns + "SearchBarStyler", DependencyFactory.GetDependency<ISearchBoxStyler>()?.GetType().FullName);
        }
    }
}
