/*
 * Fills out a card's mobile form step by step and checks the result in three places: the screen,
 * the case the test server receives and the app's own SQLite database, read through Rows. OpenForm
 * logs in, opens the pump's card and taps the form, and a beforeLogIn action can change the
 * server's data first. The tests cover each field type and sending, required fields, a condition
 * that adds a field and numeric limits. They also cover the draft saved while filling out, and a
 * case kept in the database when the server is offline or in maintenance mode.
 */
extern alias app;
using System;
using System.IO;
using System.Linq;
using SQLite;
using Xunit;

namespace ralriNia.Tests
{
    /// <summary>A mobile form filled out and sent from a card's info page, on the phone against the server stand-in.</summary>
    [Collection(AppStateCollection.Name)]
    public class FormJobTests
    {
        /// <summary>Logs anna in, opens the card of the QR code and opens its form with the title.</summary>
        static PhoneServerFixture OpenForm(string title, Action<PhoneServerFixture> beforeLogIn = null)
        {
            // beforeLogIn runs before the user logs in, so the app reads the server's data as it
            // changed it.
            var f = PhoneServerFixture.WithCard(beforeLogIn: beforeLogIn);
            f.Do("== FillOutField", "tap " + title);
            return f;
        }

        /// <summary>The rows of the app's database: the draft case and its field values, the cases kept to send later.</summary>
        static T[] Rows<T>(PhoneServerFixture f, string sql)
        {
            // The phone's files folder must hold exactly one .db3 file; Single throws if there is
            // none or more than one.
            var database = Directory.GetFiles(Path.Combine(f.DataFolder, "files"), "*.db3").Single();
            // QueryScalars returns the first column of each row as T, and the connection is closed
            // when the using block ends.
            using (var connection = new SQLiteConnection(database))
                return connection.QueryScalars<T>(sql).ToArray();
        }

        [Fact]
        public void FillOutEachFieldTypeAndSend()
        {
            using var f = OpenForm("Report a defect");
            // The counter shows the current field and the field count: field 1 of 11 to start.
            f.See("1 / 11");
            f.Do("Describe the defect", "tap ?");
            f.Do("[next]", "tap X");
            f.Do("2 / 11", "type Type Pump leaks", "tap next");
            // The condition on "High" shows the field it targets.
            f.Do("Immediate action taken", "tap High");
            // Choosing High adds the field its condition targets, so the count goes from 11 to 12.
            f.See("3 / 12");
            f.Do("Your e-mail", "type Type Closed valve V1", "tap next");
            // A bare name is refused with the e-mail message, and the full address typed next
            // passes.
            f.Do("Please enter a valid email address.", "type Type anna");
            f.Do("Related web page", "type Type anna@example.com", "tap next");
            f.Do("Hours out of service", "type Type www.example.com", "tap next");
            f.Do("Affected parts", "type Type 12", "tap next");
            f.Phone.Do("tap Motor");
            f.Phone.Do("tap Other");
            f.Do("Area", "type Type Valve", "tap next");
            f.Phone.Do("gps 52.0 4.0");
            f.Do("Hall B", "tap Building 1");
            f.Do("Date noticed", "tap Hall B");
            f.Do("{date}", "tap Tap to set");
            // The chosen date shows in month/day/year form and is sent as 20261201.
            f.Do("[12/1/2026]", "type date 2026-12-01");
            f.Do("Time noticed", "tap next");
            f.Do("{time}", "tap Tap to set");
            f.Do("[9:30", "type time 09:30");
            f.Do("Take photo", "tap next");
            f.Phone.Do("tap Take photo");
            // The camera's photo: a green picture.
            var green = Android.Graphics.Bitmap.CreateBitmap(40, 30, Android.Graphics.Bitmap.Config.Argb8888);
            // Colours the 40×30 bitmap pixel by pixel: i runs over all 1200 pixels, column i % 40
            // and row i / 40, so i = 41 sets pixel (1, 1).
            for (int i = 0; i < 40 * 30; i++)
                green.SetPixel(i % 40, i / 40, Android.Graphics.Color.Argb(255, 0, 255, 0));
            var photoFile = Path.Combine(f.DataFolder, "photo.png");
            using (var file = File.Create(photoFile))
                green.Compress(Android.Graphics.Bitmap.CompressFormat.Png, 100, file);
            // The PNG file is handed to the app as the camera's photo, after which the drawing
            // icon shows.
            f.Do("DrawIcon", "photo " + photoFile);
            f.Do("== AnnotatePhoto", "tap DrawIcon");
            // A stroke in the first colour (red), then one in the colour chosen from the tiles (blue).
            f.Phone.Do("draw 60 200 300 200");
            f.Do("(#FF0000FF)", "tap Select line color");
            f.Do("Select line color", "tap #FF0000FF");
            f.Phone.Do("draw 60 260 300 260");
            f.Do("== FillOutField", "tap Done");
            f.Do("Add card of type", "tap next");
            // A nearby card through the scanner pop-up, removed again; then one from the pop-up's search page.
            f.Phone.Do("gps 52.3703 4.8952");
            f.Do("Hall A", "tap Add card of type");
            f.Do("Remove card of type", "tap Hall A");
            f.Do("Add card of type", "tap Remove card of type");
            Assert.DoesNotContain("Hall A", f.Phone.ScreenText);
            f.Do("== CardScannerPopUp", "tap Add card of type");
            f.Do("== SearchCardInCardFile", "tap Search");
            f.Do("Hall B", "type Search Hall");
            f.Do("Remove card of type", "tap Hall B");
            f.Do("== ThankYou", "tap Send form");
            foreach (var text in new[] { "Report a defect", "Case completed", "Thank you, your report has been received.", "Anna de Vries", "1001" })
                f.See(text);

            var sent = f.Log("case").Single();
            // The sent case holds each answer: chosen options by id, the typed Other option as id
            // -1 with its text, the date as 20261201, the photo's file name and the added card as
            // card_id 12.
            foreach (var value in new[] { "Pump leaks", "\"id\":\"3\"", "Closed valve V1", "anna@example.com", "www.example.com", "\"value\":12",
                         "\"id\":\"11\"", "\"id\":\"-1\",\"value\":\"Valve\"", "\"id\":\"23\"", "20261201", "09:30", "\"file_name\":\"photo.png\"", "\"card_id\":12" })
                Assert.Contains(value, sent);

            f.Do("== CardInfo", "tap Ok");
            // After a successful send no case, neither draft nor kept, stays in the database.
            Assert.Empty(Rows<int>(f, "SELECT id FROM [Case]"));

            // The saved photo: the picture, and over it a red and a blue stroke.
            var attachment = f.Server.Store.Cases.Single()["case"]!["fields"]!.AsArray().Single(field => (int)field!["field_id"]! == 511)!["values"]![0]!;
            var photo = Android.Graphics.BitmapFactory.DecodeStream(new MemoryStream(Convert.FromBase64String((string)attachment["value"]!)));
            // Groups every pixel of the decoded photo by its ARGB value, so each colour's pixels
            // can be counted.
            var colours = Enumerable.Range(0, photo.Width * photo.Height).Select(i => photo.GetPixel(i % photo.Width, i / photo.Width)).ToLookup(argb => argb);
            foreach (var colour in new[] { 0xFF00FF00, 0xFFFF0000, 0xFF0000FF })
                Assert.True(colours[unchecked((int)colour)].Count() > 1000, colour.ToString("X8"));
        }

        [Fact]
        public void RequiredFieldsAndConditions()
        {
            using var f = OpenForm("Report a defect");
            // Next on the empty required first field shows the message and stays on field 1.
            f.Do("This is a required field.", "tap next");
            f.See("1 / 11");
            f.Do("Severity", "type Type Pump leaks", "tap next");
            // Low does not add the conditional field: field 3 of 11.
            f.Do("Your e-mail", "tap Low");
            f.See("3 / 11");
            f.Do("Severity", "tap previous");
            // Going back and choosing High adds it, 3 of 12, and the added field is required as
            // well.
            f.Do("Immediate action taken", "tap High");
            f.See("3 / 12");
            f.Do("This is a required field.", "tap next");
            f.See("Immediate action taken");
            f.Do("Severity", "tap previous");
            // Choosing Medium drops the added field again, back to 11.
            f.Do("Your e-mail", "tap Medium");
            f.See("3 / 11");
        }

        [Fact]
        public void NumericLimitsAndIntegersOnly()
        {
            using var f = OpenForm("Report a defect");
            f.Do("Severity", "type Type Pump leaks", "tap next");
            f.Do("Your e-mail", "tap Low");
            f.Do("Related web page", "tap next");
            f.Do("Hours out of service", "tap next");
            // 12.5 is refused as not an integer and 2000 as above 1000, and each time the field
            // stays on screen.
            f.Do("Please enter a integer number between 0 and 1000", "type Type 12.5", "tap next");
            f.See("Hours out of service");
            f.Do("Please enter a integer number between 0 and 1000", "type Type 2000", "tap next");
            f.See("Hours out of service");
            // A lone minus sign is not a number; clearing the field removes the message, and 1000,
            // the upper limit, is accepted.
            f.Do("Please enter a number.", "type Type -");
            f.Phone.Do("type Type \"\"");
            Assert.DoesNotContain("Please enter a number.", f.Phone.ScreenText);
            f.Phone.Do("type Type 1000");
            Assert.DoesNotContain("between", f.Phone.ScreenText);
            f.Do("Affected parts", "tap next");
        }

        [Fact]
        public void TheDraftIsSavedWhileFillingOutAndClearedOnClose()
        {
            using var f = OpenForm("Report a defect");
            // Opening the form writes a draft case for form 1 at once.
            Assert.Equal(new[] { 1 }, Rows<int>(f, "SELECT formID FROM [Case] WHERE draft = 1"));
            f.Do("Severity", "type Type Pump leaks", "tap next");
            // A field's values are stored as a JSON array of value objects, here one text value
            // for field 501.
            Assert.Equal(new[] { "[{\"id\":null,\"value\":\"Pump leaks\",\"description\":null,\"file_name\":null}]" },
                Rows<string>(f, "SELECT [Values] FROM CaseFieldValue WHERE FieldID = 501"));
            // The draft keeps the index of the field reached: 1 after one next from the first
            // field.
            Assert.Equal(new[] { 1 }, Rows<int>(f, "SELECT currentFieldIndex FROM [Case] WHERE draft = 1"));

            // Closing asks first, and Yes deletes the draft and all its field values.
            f.Do("Cancel this form?", "tap CloseButton");
            f.Do("== CardInfo", "tap Yes");
            Assert.Empty(Rows<int>(f, "SELECT id FROM [Case]"));
            Assert.Empty(Rows<int>(f, "SELECT FieldID FROM CaseFieldValue"));
        }

        [Fact]
        public void WithoutTheServerTheCaseIsKeptToSendLater()
        {
            using var f = OpenForm("Quick note");
            f.Do("[Send form]", "type Type Check the filter");
            // Going offline brings up an alert; after Ok, sending keeps the case to send later.
            f.Do("In offline mode", "offline");
            f.Do("saved in your offline storage", "tap Ok", "tap Send form");
            Assert.Empty(f.Log("case"));
            // The kept case is a non-draft row holding the fields, and the draft row is gone.
            var kept = Rows<string>(f, "SELECT fields FROM [Case] WHERE draft = 0").Single();
            Assert.Contains("Check the filter", kept);
            Assert.Empty(Rows<int>(f, "SELECT id FROM [Case] WHERE draft = 1"));
        }

        [Fact]
        public void InMaintenanceModeTheCaseIsKeptToSendLater()
        {
            // Maintenance mode is set in the server's settings before log-in, and sending then
            // keeps the case with no offline step.
            using var f = OpenForm("Quick note", s => s.Server.Store.Data.settings["maintenance_mode"] = "true");
            f.Do("[Send form]", "type Type Check the filter");
            f.Do("saved in your offline storage", "tap Send form");
            Assert.Empty(f.Log("case"));
            Assert.Contains("Check the filter", Rows<string>(f, "SELECT fields FROM [Case] WHERE draft = 0").Single());
        }
    }
}
