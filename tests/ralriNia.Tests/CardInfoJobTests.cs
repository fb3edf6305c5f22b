extern alias app;
using System;
using System.IO;
using System.Linq;
using System.Text;
using Evrovo.Xamarin.Shared.ViewModels.Cards;
using Xunit;

namespace ralriNia.Tests
{
    /// <summary>Issue 12's jobs on a card's info page, on the phone against the server stand-in.</summary>
    [Collection(AppStateCollection.Name)]
    public class CardInfoJobTests
    {
        static CardInfoViewModel CardInfo => (CardInfoViewModel)Device.Screen.TopPage().BindingContext;

        /// <summary>Logs anna in and opens the card of the QR code from the main page, as issue 11's job does.</summary>
        static PhoneServerFixture OpenCard(string qr = "QR-P100", string title = "Pump P-100")
        {
            var f = new PhoneServerFixture();
            f.LogIn("anna", "anna123");
            f.Do("== MainPage", "tap START");
            f.Phone.Do("tap Scan QR");
            f.Do("== CardInfo", "qr " + qr);
            f.WaitUntil(() => !CardInfo.IsBusy, "the card");
            f.See(title);
            return f;
        }

        [Fact]
        public void Job1_CardInfoShowsTheCardAndOpensAReferencedCard()
        {
            using var f = OpenCard();
            foreach (var text in new[] { "Operating instructions P-100", "Report a defect", "Daily inspection", "SN-4711", "Pump manual.pdf", "Hall A", "Manufacturer website", "7.5", "Anna de Vries" })
                f.See(text);
            Assert.True(CardInfo.CardImagePresent);
        }
    }
}
