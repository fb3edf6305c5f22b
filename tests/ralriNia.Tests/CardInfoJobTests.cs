/*
 * Drives a card's info page end to end. Each test logs the test user in and opens the pump's card
 * from the main page through PhoneServerFixture.WithCard, then taps what the page shows. It checks
 * the screen text, the files and URLs the phone opened, the request log and the test server's
 * data. CardInfo, NativeMap and Find reach into the page on top to read its view model or its
 * map's native markers. SetHallALocation walks from the pump's card to the set-location page of
 * the card it links to. The tests share process-wide app state, so they run in the serial
 * collection.
 */
extern alias app;
using System;
using System.IO;
using System.Linq;
using System.Text;
using Evrovo.Xamarin.Shared.ViewModels.Cards;
using Xunit;

namespace ralriNia.Tests
{
    /// <summary>The jobs on a card's info page, on the phone against the server stand-in.</summary>
    [Collection(AppStateCollection.Name)]
    public class CardInfoJobTests
    {
        /// <summary>
        /// Throws InvalidCastException if the top page's binding context is not a
        /// CardInfoViewModel, so read it only while card info is on top.
        /// </summary>
        static CardInfoViewModel CardInfo => (CardInfoViewModel)Device.Screen.TopPage().BindingContext;

        /// <summary>Logs anna in and opens the card of the QR code from the main page.</summary>
        static PhoneServerFixture OpenCard(Action<PhoneServerFixture> beforeLogIn = null) => PhoneServerFixture.WithCard(beforeLogIn: beforeLogIn);

        /// <summary>The map page's stand-in Google map (ExtendedMapRenderer's native map).</summary>
        static Android.Gms.Maps.GoogleMap NativeMap()
        {
            // Takes the first Map among the visible elements; when none is visible yet, it falls
            // back to searching the content page's logical tree.
            var map = (Xamarin.Forms.Maps.Map)Device.Screen.Visible(Device.Screen.TopPage()).Select(v => v.element).FirstOrDefault(e => e is Xamarin.Forms.Maps.Map)
                ?? Find<Xamarin.Forms.Maps.Map>(((Xamarin.Forms.ContentPage)Device.Screen.TopPage()).Content);
            // The renderer's Control is the native MapView, whose Map holds the markers and the
            // drag support the tests use.
            return ((Xamarin.Forms.Platform.Android.ViewRenderer<Xamarin.Forms.Maps.Map, Android.Gms.Maps.MapView>)Xamarin.Forms.Platform.Android.Platform.GetRenderer(map)).Control.Map;
        }

        /// <summary>
        /// Depth-first: returns the element itself if it is a T, else the first match among its
        /// logical children, else null; Select is lazy, so FirstOrDefault stops searching at the
        /// first hit.
        /// </summary>
        static T Find<T>(Xamarin.Forms.Element e) where T : Xamarin.Forms.Element =>
            e as T ?? ((Xamarin.Forms.IElementController)e).LogicalChildren.Select(Find<T>).FirstOrDefault(x => x != null);

        [Fact]
        public void CardInfoShowsTheCardAndOpensAReferencedCard()
        {
            using var f = OpenCard();
            foreach (var text in new[] { "Operating instructions P-100", "Report a defect", "Daily inspection", "SN-4711", "Pump manual.pdf", "Manufacturer website", "7.5", "Anna de Vries" })
                f.See(text);
            Assert.True(CardInfo.CardImagePresent);
            Assert.True(CardInfo.CardValues.Single(v => v.FieldName == "Description").IsHtml);

            f.Phone.Do("tap Hall A");
            f.CardLoaded("Hall A");
            f.See("Site rules");
            f.See("52.370216, 4.895168");
            // Card 11 is Hall A, as the location test's log line shows, and the referenced card is
            // fetched with its image.
            Assert.Contains(f.Log("request"), l => l.Contains("/api/card_files/cards/11?include_image=True"));
        }

        [Fact]
        public void AnAttachmentIsFetchedSavedAndOpened()
        {
            using var f = OpenCard();
            f.Phone.Do("tap Pump manual.pdf");
            f.WaitUntil(() => f.Phone.Opened.Count > 0, "the opened file");
            var file = f.Phone.Opened.Last();
            Assert.EndsWith("Pump manual.pdf", file);
            // The expected bytes are the base64 the test server holds for card 1's field 105,
            // which must have exactly one attachment.
            var sent = f.Server.Store.Data.cards.Single(c => c.card_id == 1).fields.Single(x => x.field_id == 105).attachments.Single().base64;
            Assert.Equal(Convert.FromBase64String(sent), File.ReadAllBytes(file));
            Assert.Contains(f.Log("request"), l => l.Contains("/api/card_files/cards/1?include_image=True\\u0026include_attachments=True"));
        }

        [Fact]
        public void HyperlinksOpenAWebPageADocumentACardOrSayWhyNot()
        {
            using var f = OpenCard();
            f.Phone.Do("tap Manufacturer website");
            f.WaitUntil(() => f.Phone.Opened.Contains("https://www.example.com/pumps/p-100"), "the web page");
            Assert.Contains(f.Log("request"), l => l.Contains("/api/hyperlinks/4e000000-0000-4000-8000-000000000001"));

            f.Do("== CardDocument", "tap Cleaning instructions");
            // A link inside the document to a card (CardDocumentViewModel.FollowHyperlink) opens card info too.
            f.Phone.Do("tap Hall A");
            f.CardLoaded("Hall A");
            f.Do("== CardDocument", "back");
            f.Do("== CardInfo", "back");
            f.CardLoaded("Pump P-100");

            // A card's hyperlink can open another card (Hall A here) or end in a no_access alert
            // when the user may not see its target.
            f.Phone.Do("tap Where the pump stands");
            f.CardLoaded("Hall A");
            f.Phone.Do("tap Board minutes");
            f.See("-- alert: no_access");
        }

        [Fact]
        public void AQuestionListOpensInTheBrowserWithTheCard()
        {
            using var f = OpenCard();
            f.Phone.Do("tap Daily inspection");
            // The question list's URL carries the card's id as objectid, 1 for the pump.
            f.WaitUntil(() => f.Phone.Opened.Any(u => u.Contains("/questionlists/1/fill?objectid=1")), "the question list");
        }

        /// <summary>From the pump's card to the set-location page of its card Hall A; the map once it has its pin.</summary>
        static Android.Gms.Maps.GoogleMap SetHallALocation(PhoneServerFixture f)
        {
            f.Phone.Do("tap Hall A");
            f.CardLoaded("Hall A");
            f.Phone.Do("tap MoreButton");
            f.Do("== SetGPSLocation", "tap Set GPS location");
            var map = NativeMap();
            // Waits until the map holds exactly one marker, the card's pin.
            f.WaitUntil(() => map.Markers.Count == 1, "the pin");
            return map;
        }

        [Fact]
        public void SetTheCardsGPSLocation()
        {
            using var f = OpenCard();
            var map = SetHallALocation(f);
            Assert.Equal((52.370216, 4.895168), (map.Markers[0].Position.Latitude, map.Markers[0].Position.Longitude));

            // DragMarker returns whether the drag took place; the drop point is about 0.001
            // degrees north and east of Hall A's stored position.
            Assert.True(map.DragMarker(map.Markers[0], new Android.Gms.Maps.Model.LatLng(52.371, 4.896)));
            f.Do("-- alert: Set GPS location", "tap Confirm location");
            // The location log line is the user followed by the JSON body sent, and the server
            // then stores the latitude as the decimal 52.371.
            Assert.Contains("anna {\"card_id\":11,\"gps_location_latitude\":52.371,\"gps_location_longitude\":4.896}", f.Log("location"));
            Assert.Equal(52.371m, f.Server.Store.Data.cards.Single(c => c.card_id == 11).gps_location_latitude);
            f.Do("== CardInfo", "tap Ok");
        }

        [Fact]
        public void ACardWithoutLocationStartsAtThePhonesPosition()
        {
            // Runs before log-in, so card 11 reaches the phone without a latitude.
            using var f = OpenCard(s => s.Server.Store.Data.cards.Single(c => c.card_id == 11).gps_location_latitude = null);
            // The phone's fix comes before the page opens, so with no stored spot the pin starts
            // at the phone's position.
            f.Phone.Do("gps 52.3699 4.8949");
            var map = SetHallALocation(f);
            Assert.Equal((52.3699, 4.8949), (map.Markers[0].Position.Latitude, map.Markers[0].Position.Longitude));
        }

        [Fact]
        public void WriteAnNfcTagThatOpensTheCard()
        {
            using var f = OpenCard();
            f.Phone.Do("tap MoreButton");
            f.Do("== WriteNfcTag", "tap Write NFC tag");
            f.Do("-- alert: NFC tag written", "nfc");
            // The written tag holds two NDEF records, each checked as a (TNF, type, payload)
            // tuple.
            var records = f.Phone.LastTag.NdefMessage.GetRecords();
            Assert.Equal(2, records.Length);
            // The first is a MIME record whose payload is the card's id as JSON, here
            // {"cardID":1}.
            Assert.Equal((Android.Nfc.NdefRecord.TnfMimeMedia, "application/nl.evrovo.ralrinia", "{\"cardID\":1}"),
                (records[0].Tnf, Encoding.ASCII.GetString(records[0].GetTypeInfo()), Encoding.UTF8.GetString(records[0].GetPayload())));
            // The second is an Android application record (external type android.com:pkg) that
            // names the app's package.
            Assert.Equal((Android.Nfc.NdefRecord.TnfExternalType, "android.com:pkg", "nl.evrovo.ralrinia"),
                (records[1].Tnf, Encoding.ASCII.GetString(records[1].GetTypeInfo()), Encoding.UTF8.GetString(records[1].GetPayload())));

            f.Do("== CardInfo", "tap Ok");
            f.Do("== MainPage", "back");
            f.Phone.Do("tap [Scan NFC tag]");
            // Scanning a tag with the first record's payload from the main page opens the same
            // card again.
            f.Do("== CardInfo", "nfc " + Encoding.UTF8.GetString(records[0].GetPayload()));
            f.CardLoaded("Pump P-100");
        }
    }
}
