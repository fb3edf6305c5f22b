extern alias app;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;
using Xunit.Abstractions;

namespace ralriNia.Tests
{
    [Collection("Phone")]
    public class FormJobTests
    {
        readonly ITestOutputHelper _out;
        public FormJobTests(ITestOutputHelper o) { _out = o; }

        [Fact]
        public void Explore()
        {
            var url = Environment.GetEnvironmentVariable("FORMS_SERVER");
            if (url == null) return;
            var data = Path.Combine(Path.GetTempPath(), "ralriNia-forms-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(data);
            File.Copy("/tmp/forms-phone1/preferences.json", Path.Combine(data, "preferences.json"));
            File.Copy("/tmp/forms-phone1/securestorage.json", Path.Combine(data, "securestorage.json"));
            var phone = new Device.Phone { Output = s => _out.WriteLine(s) };
            try
            {
                phone.Start(data);
                phone.WaitFor("MainPage", TimeSpan.FromSeconds(20));
                phone.Do("wait 2");
                var card = Evrovo.Xamarin.Shared.Controllers.Cards.Instances.CardController.GetCardAsync(1, false, false);
                while (!card.IsCompleted) phone.Pump(TimeSpan.FromMilliseconds(100));
                var p = new Dictionary<string, object> { { "Card", card.Result.Card }, { "FormID", 1 }, { "FieldIndex", 0 }, { "Translations", app::ralriNia.Translations.Instances.AllTranslations } };
                Evrovo.Xamarin.Shared.FormFiller.ClearForm();
                var t = Evrovo.Xamarin.Shared.General.NavigationService.PushAsync(typeof(Evrovo.Xamarin.Shared.Views.Cases.FillOutField), p);
                phone.RunUntilIdle();
                _out.WriteLine("push: " + t.Status + " " + t.Exception + " card " + card.Result.CardFound);
                phone.Show();
                foreach (var line in File.ReadAllLines("/tmp/forms/cmds.txt"))
                    if (line.Trim().Length > 0) { _out.WriteLine("> " + line); phone.Do(line); }
            }
            finally
            {
                phone.Stop();
            }
        }
    }
}
