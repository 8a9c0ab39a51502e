/*
 * Drives the app on a simulated phone against the fixture's server, then checks the screen and
 * also the server tables or device files behind it. It covers receipt quality and language
 * surviving a restart, and an error kept in the local database and shipped inside a diagnostic
 * upload. It also covers clearing the image cache and writing the personal-data export. Classes in
 * the "app" collection share one AppFixture and xUnit runs them one at a time, but each test still
 * opens its own phone.
 */
using System;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using ObviLin.Device;
using ObviLin.Server;
using Xunit;

namespace ObviLin.Tests
{
    /// <summary>
    /// J28 Settings and J30 diagnostics; then the rules they rest on.
    /// </summary>
    [Collection("app")]
    public class SettingsTests
    {
        readonly AppFixture app;

        public SettingsTests(AppFixture app) => this.app = app;

        /// <summary>
        /// Dismisses the intro page only when it is showing, because a sign-in may or may not land
        /// on it, and then returns the current screen.
        /// </summary>
        static string SkipIntro(Phone phone)
        {
            if (phone.Screen().StartsWith("== IntroKnowledgeCenterPage"))
                phone.Tap("Got it");
            return phone.Screen();
        }

        [Fact]
        public void ReceiptQualityAndLanguage_AreKeptAcrossARestart()
        {
            const string nora = "nora.field@maplefield.example";
            using (var phone = app.SignedIn(nora, "Field2024"))
            {
                phone.Tap("Settings");
                phone.Tap("Receipt Quality");
                phone.Tap("High");
                Assert.Contains("Status: High", phone.Screen());

                phone.Tap("Language");
                // Picking a language sends the app back through sign-in, so the intro may appear
                // again before the welcome text.
                phone.Tap("Français");
                // The app went back to sign-in and signed in again in the new language.
                Assert.Contains("Welcome, Nora Field", SkipIntro(phone));
                // The language is stored on the server in two places: on the user row and on at
                // least one of that user's device rows.
                var user = app.Table("Users").Select("EmailAddress = '" + nora + "'")[0];
                Assert.Equal("fr", user["LanguageID"]);
                Assert.Contains(app.Table("UserDevices").Select("UserID = " + user["ID"]), d => (string)d["LanguageID"] == "fr");
            }

            // A new Phone that is started without signing in reaches Settings directly, showing
            // that the session, quality and language were kept on the device.
            using var restarted = new Phone();
            restarted.Start();
            SkipIntro(restarted);
            restarted.Tap("Settings");
            var screen = restarted.Screen();
            Assert.Contains("Status: High", screen);
            Assert.Contains("Language\n  Français", screen);
        }

        [Fact]
        public void ErrorLog_ListsAStoredErrorAndSendLogUploadsTheDatabase()
        {
            const string message = "This impersonation code is not valid or has already been used.";
            using var phone = app.SignedIn("devtester@obvilin.example", "Tester2024");

            // A refused impersonation code is an error the app keeps in its database.
            phone.Tap("Settings");
            phone.Tap("Switch User");
            phone.Menu("Act on behalf of");
            // The server refuses this code as already used, which produces the message that is
            // both shown and stored.
            phone.Scan("IMP-13005-USED");
            phone.Tap("Act on behalf of");
            Assert.Contains(message, phone.Screen());
            phone.Tap("OK");
            phone.Back();
            phone.Back();

            phone.Tap("Send error log");
            Assert.StartsWith("== ErrorLogPage", phone.Screen());
            phone.Tap(message);
            Assert.StartsWith("== ErrorLogDetailPage", phone.Screen());
            Assert.Contains("Error Message\n  System.Exception : " + message, phone.Screen());
            phone.Back();
            phone.Back();

            phone.Tap("Send diagnostic data");
            phone.Tap("Send");
            var user = app.Table("Users").Select("EmailAddress = 'devtester@obvilin.example'")[0];
            var upload = app.Table("DiagnosticUploads").Select("UserID = " + user["ID"]).Single();
            // The upload's Data column holds a zip archive. Its expense.db entry is read whole and
            // searched as UTF-8 text for the message, proving the stored error travels with the
            // upload.
            using var zip = new ZipArchive(new MemoryStream((byte[])upload["Data"]));
            var db = zip.Entries.Single(e => e.Name == "expense.db");
            using var content = new MemoryStream();
            db.Open().CopyTo(content);
            Assert.Contains(message, Encoding.UTF8.GetString(content.ToArray()));
        }

        [Fact]
        public void ClearingTheImageCache_EmptiesIt()
        {
            using var phone = app.SignedIn("nora.field@maplefield.example", "Field2024");
            // A receipt image the app cached today.
            File.WriteAllBytes(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "imgcache_9001_Thumbnail_1.jpg"), new byte[2048]);
            phone.Tap("Settings");
            phone.Tap("Image cache");
            phone.Tap("Clear");
            phone.Wait(500);

            // Leaving Settings and reopening it, with short waits, makes the page measure the
            // cache again.
            phone.Tap("Dashboard");
            phone.Tap("Settings");
            phone.Wait(500);
            Assert.Contains("Image cache\n  Size: 0 B", phone.Screen());
        }

        [Fact]
        public void PersonalDataExport_IsWrittenFromTheServersRecord()
        {
            using var phone = app.SignedIn("nora.field@maplefield.example", "Field2024");
            phone.Tap("Settings");
            phone.Tap("My personal information");

            var file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "PersonalInformation.txt");
            var text = File.ReadAllText(file);
            Assert.StartsWith("Personal data of Nora Field", text);
            Assert.Contains("E-mail address: nora.field@maplefield.example", text);
            // Carriage returns are stripped so the line break after "Devices:" matches whatever
            // newline the file uses.
            Assert.Contains("Devices:\n  Google Pixel 7", text.Replace("\r", ""));
        }
    }
}
