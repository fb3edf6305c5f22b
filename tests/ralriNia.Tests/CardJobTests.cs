extern alias app;
using System;
using System.Linq;
using Android.Runtime;
using Xunit;

namespace ralriNia.Tests
{
    /// <summary>The jobs on the phone against the server that open a card from the main page by QR code, NFC tag, beacon,
    /// GPS or search, each ending on the card's info page with its name and values.</summary>
    [Collection(AppStateCollection.Name)]
    public class CardJobTests
    {
        /// <summary>Anna logged in on the main page, the scanner ready after the phone's first position fix.</summary>
        static PhoneServerFixture MainPage(string firstFix = "gps 10 10")
        {
            var f = new PhoneServerFixture();
            try
            {
                f.LogIn("anna", "anna123");
                f.Do("== MainPage", "tap START");
                f.Do("[Search]", firstFix);
                return f;
            }
            catch
            {
                f.Dispose();
                throw;
            }
        }

        static bool Answered(string line, string target, int status) => line.Contains(target) && line.EndsWith("\"status\":" + status + "}");

        [Fact]
        public void QRCode()
        {
            using var f = MainPage();
            f.Do("Invalid QR-code", "qr NOPE");
            // Two seconds later the invalid state goes and the camera scans again.
            f.WaitUntil(() => !f.Phone.ScreenText.Contains("Invalid QR-code"), "scanning again");
            f.Phone.Do("wait 1");
            // A server error on the lookup is told, and the camera scans again after it too.
            var card = f.Server.Store.Data.cards.Single(c => c.qr_code == "QR-P100");
            var fields = card.fields;
            lock (f.Server.Store.Lock) card.fields = null!;
            f.Do("-- alert: An error occured connecting to raldeLio Manager.", "qr QR-P100");
            f.Do("Invalid QR-code", "tap Ok");
            lock (f.Server.Store.Lock) card.fields = fields;
            f.WaitUntil(() => !f.Phone.ScreenText.Contains("Invalid QR-code"), "scanning again");
            f.Phone.Do("wait 1");
            f.Do("== CardInfo", "qr QR-P100");
            f.See("Pump P-100");
            f.See("SN-4711");
            Assert.Contains(f.Log("request"), l => Answered(l, "/api/card_files/cards/by_qrcode/NOPE?include_image=True", 404));
            Assert.Contains(f.Log("request"), l => Answered(l, "/api/card_files/cards/by_qrcode/QR-P100?include_image=True", 200));
        }

        [Fact]
        public void NfcTag()
        {
            using var f = MainPage();
            f.Do("(NFCHandShape.png)", "tap NFCTab");
            f.Do("Invalid NFC tag", "nfc {\"cardID\":999}");
            Assert.Contains(f.Log("request"), l => Answered(l, "/api/card_files/cards/999?", 404));
            // After an invalid tag the reader waits until NFC is chosen again.
            f.Do("== CardInfo", "tap NFCTab", "nfc {\"cardID\":2}");
            f.See("Compressor C-200");
            f.See("SN-5120");
            Assert.Contains(f.Log("request"), l => Answered(l, "/api/card_files/cards/2?include_image=True", 200));
        }

        [Fact]
        public void NfcTagWithTheAppInTheBackgroundOrClosed()
        {
            using var f = MainPage();
            f.Do("(NFCHandShape.png)", "tap NFCTab");
            f.Phone.Do("pause");
            f.Do("== CardInfo", "nfc {\"cardID\":2}");
            f.See("Compressor C-200");

            // On another page: the scanner's reader stays on while it is in NFC mode (back after the push's half second).
            f.Phone.Do("wait 1");
            f.Do("== MainPage", "back");
            f.Do("== HamburgerMenu", "menu");
            f.Do("== Settings", "tap Settings");
            f.Do("== CardInfo", "nfc {\"cardID\":1}");
            f.See("Pump P-100");

            // Closed: the tag starts the app (MainActivity's intent filter), which opens the card once signed in.
            f.Quit();
            f.Start(Device.Phone.NfcTagIntent("{\"cardID\":3}"));
            f.See("== CardInfo");
            f.See("Conveyor belt B-300");
        }

        [Fact]
        public void NearbyCardsByBeacon()
        {
            using var f = MainPage();
            f.Phone.Do("tap LocationTab");
            f.Do("Hall A", "beacon 101");
            Assert.Contains(f.Log("request"), l => Answered(l, "/api/card_files/cards/by_btle?btle_codes=", 200) && l.Contains("101"));

            // Ranging stops while the app is paused and starts again when it comes back.
            f.Phone.Do("pause");
            f.Phone.Do("beacon 102");
            Assert.Contains("no app is ranging beacons", f.Phone.Messages);
            f.Phone.Do("resume");
            f.Do("Hall B", "beacon 102");
            f.Do("== CardInfo", "tap Hall B");
            f.See("Compressor C-200");
        }

        [Fact]
        public void NearbyCardsByGps()
        {
            using var f = MainPage("gps 52.3703 4.8952");
            f.Do("Hall B", "tap LocationTab");
            f.See("10 Meter");
            f.See("26 Meter");
            Assert.DoesNotContain("Warehouse", f.Phone.ScreenText);

            // 130 m further (more than MAXGPSDISTANCE, 100 m): fetched again around the new position.
            f.Do("Warehouse", "gps 52.3714 4.8959");
            f.See("13 Meter");
            Assert.DoesNotContain("Hall A", f.Phone.ScreenText);
            var fetches = f.Log("request").Where(l => Answered(l, "/api/card_files/cards/by_gps?", 200)).ToArray();
            Assert.Equal(2, fetches.Length);
            Assert.Contains("latitude=52.370300\\u0026longitude=4.895200\\u0026max_distance=200", fetches[0]);
            Assert.Contains("latitude=52.371400\\u0026longitude=4.895900\\u0026max_distance=200", fetches[1]);

            f.Do("== CardInfo", "tap Warehouse");
            f.See("Conveyor belt B-300");
        }

        [Fact]
        public void LookUp()
        {
            using var f = MainPage();
            f.Do("Locations", "tap LookupTab");
            f.See("Machines");
            f.Do("== SearchCardInCardFile", "tap Machines");
            f.Do("did not return any results", "type \"Search in\" zzz");
            f.Do("Pump P-100", "type \"Search in\" pump");
            Assert.Contains(f.Log("request"), l => Answered(l, "/api/card_files/1/cards?101=pump\\u0026sort_field_id=101", 200));
            f.Do("== CardInfo", "tap Pump P-100");
            f.See("SN-4711");
        }

        [Fact]
        public void NfcAndLocationOffOfferTheirSettings()
        {
            using var f = new PhoneServerFixture();
            DeviceHost.NfcEnabled = false;
            DeviceHost.GpsEnabled = false;
            f.LogIn("anna", "anna123", "-- alert:");
            // One alert at a time, each offering the phone's settings page.
            for (int i = 0; i < 2; i++)
            {
                f.See("-- alert:");
                f.Phone.Do(f.Phone.ScreenText.Contains("[Yes]") ? "tap Yes" : "tap Settings");
            }
            f.Do("== MainPage", "tap START");
            Assert.Contains(f.Phone.Messages, m => m.Contains("android.settings.NFC_SETTINGS"));
            Assert.Contains(f.Phone.Messages, m => m.Contains("android.settings.LOCATION_SOURCE_SETTINGS"));
        }
    }
}
