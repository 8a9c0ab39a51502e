/*
 * Exercises the receipt wallet through the simulated phone and through the server's HTTP
 * endpoints, comparing screen text with rows in the fixture's Files, Expenses and WalletEmails
 * tables. Most tests sign in one seeded user and open the wallet through a helper. Another helper
 * wraps the select-mode steps that rename, delete, restore and report actions begin with. Several
 * tests change the seeded file rows with IDs 8001 and 8002 in the shared tables, and one adds a
 * copy of 8002 so its own edits stay on a separate row.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using ObviLin.Device;
using Xunit;

namespace ObviLin.Tests
{
    [Collection("app")]
    public class WalletTests
    {
        const string Walt = "walt.reyes@maplefield.example";
        readonly AppFixture app;

        public WalletTests(AppFixture app) => this.app = app;

        // The photo the camera or gallery hands over: receipt.jpg beside this file.
        internal static string Picture => Path.Combine(Path.GetDirectoryName(Source()), "receipt.jpg");

        /// <summary>
        /// CallerFilePath fills in the path of this source file, so Picture finds receipt.jpg
        /// beside the source rather than beside the built test assembly.
        /// </summary>
        static string Source([CallerFilePath] string path = "") => path;

        /// <summary>
        /// Single fails the test when no file row has the ID. The cast requires the ID column to
        /// hold long values.
        /// </summary>
        DataRow FileRow(long id) => app.Table("Files").Rows.Cast<DataRow>().Single(r => (long)r["ID"] == id);

        Phone WalletOfWalt()
        {
            // The phone is returned undisposed, so callers own it and dispose it with using.
            var phone = app.SignedIn(Walt, "Reyes2024");
            phone.Tap("Receipt Wallet");
            return phone;
        }

        // Ticks the row's check box through the wallet menu's select mode, then taps the action.
        static void SelectAnd(Phone phone, string row, string action)
        {
            phone.Menu("Menu");
            phone.Tap("Select");
            phone.Tap(row);
            phone.Tap(action);
        }

        [Fact]
        public void CameraButton_UploadsThePhotoToTheWalletAndTheServerServesItBack()
        {
            using var phone = app.SignedIn(Walt, "Reyes2024");
            // The highest existing ID lets the new upload be found as the only row above it. Max
            // throws on an empty table, so the seed must contain file rows.
            long before = app.Table("Files").Rows.Cast<DataRow>().Max(r => (long)r["ID"]);

            phone.Tap("btn_camera");
            phone.Tap("Take photo");
            phone.Pick(Picture);
            Assert.Contains("OK", phone.Screen());
            // Waits 1.5 seconds after the OK message before checking that the phone is back on the
            // main page.
            phone.Wait(1500);
            Assert.StartsWith("== MainPage", phone.Screen());

            var file = app.Table("Files").Rows.Cast<DataRow>().Single(r => (long)r["ID"] > before);
            Assert.Equal(8001L, file["UserID"]);
            Assert.Equal("image/jpeg", file["mime"]);
            // The app keeps the original image in a local cache file named after the new file ID.
            // Comparing it with the stored Content shows the server saved exactly the bytes the
            // phone sent.
            var sent = File.ReadAllBytes(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), $"imgcache_{file["ID"]}_Orginal_1.jpg"));
            Assert.Equal(sent, (byte[])file["Content"]);

            phone.Tap("Receipt Wallet");
            Assert.Contains((string)file["Filename"], phone.Screen());
            Assert.DoesNotContain("Processing", phone.Screen());
            using var http = new HttpClient();
            // The file endpoint at scale 1 returns the same bytes that were uploaded. Result
            // blocks until the request completes.
            var served = http.GetByteArrayAsync($"https://app.receipts-app.example/epwebservices/file.aspx?FileID={file["ID"]}&Scale=1").Result;
            Assert.Equal(sent, served);
        }

        [Fact]
        public void Rename_Delete_Restore_MoveTheReceiptAndKeepItsNewName()
        {
            using var phone = WalletOfWalt();
            phone.Menu("Menu");
            // Choosing Total sets the sort order that the end of the test checks on the reloaded
            // list.
            phone.Tap("Total");
            phone.Menu("Menu");

            SelectAnd(phone, "Parking ticket", "Rename");
            phone.Type("File name", "Parking garage");
            phone.Tap("Save");
            // A wallet row reads vendor, date and file name separated by bars, so the new name
            // shows in the last part.
            Assert.Contains("Impark | April 7, 2025 | Parking garage", phone.Screen());
            Assert.Equal("Parking garage", FileRow(8001)["Filename"]);

            SelectAnd(phone, "Parking garage", "Delete");
            phone.Tap("Delete");
            Assert.DoesNotContain("Parking garage", phone.Screen());
            // Deleting sets FlaggedForDeletion and leaves the row in place, which is how the Trash
            // view can still list it.
            Assert.False(FileRow(8001).IsNull("FlaggedForDeletion"));

            phone.Menu("Menu");
            phone.Tap("Trash");
            Assert.Contains("Parking garage", phone.Screen());
            SelectAnd(phone, "Parking garage", "Restore");
            phone.Tap("Restore");
            Assert.DoesNotContain("Parking garage", phone.Screen());
            // Restoring clears the flag back to null, and the receipt leaves the Trash list.
            Assert.True(FileRow(8001).IsNull("FlaggedForDeletion"));

            // The reloaded list keeps the chosen order, total ascending.
            phone.Back();
            // For each total line, the number after "| Total: " is parsed up to the next space.
            // For example, a line ending "| Total: 18.50" gives 18.50. The invariant culture keeps
            // the dot as the decimal separator on any machine.
            var totals = phone.Screen().Split('\n').Where(l => l.Contains("| Total: ")).Select(l => decimal.Parse(l.Split("| Total: ")[1].Split(' ')[0], System.Globalization.CultureInfo.InvariantCulture)).ToList();
            // The list equals its own ascending sort only when the totals are already in ascending
            // order. Equal totals in a row still pass.
            Assert.Equal(totals.OrderBy(t => t), totals);
        }

        [Fact]
        public void ReportAnError_ClearsTheMarkedFieldAndTheReaderLooksAgain()
        {
            using var phone = WalletOfWalt();
            SelectAnd(phone, "Impark", "Report an error");
            // Fields are offered with their current value in the label, and the one tapped is the
            // one cleared.
            phone.Tap("Total (18.50)");
            phone.Tap("OK");
            // The receipt shows as being repaired until the wallet is reloaded.
            Assert.Contains("Repairing", phone.Screen());

            phone.Back();
            phone.Tap("Receipt Wallet");
            Assert.DoesNotContain("Repairing", phone.Screen());
            Assert.DoesNotContain("Total: 18.50", phone.Screen());
            // The reported field is cleared to null in the Files row, not just hidden on screen.
            Assert.True(FileRow(8001).IsNull("Total"));
        }

        [Fact]
        public void SwipingAReceipt_CreatesAnExpenseInThePickedReportWithTheReceiptAttached()
        {
            using var phone = WalletOfWalt();

            phone.Swipe("Workshop lunch", true);
            // Picking a report from the swipe's list creates the expense in that report and opens
            // it for editing.
            phone.Tap("Ottawa workshop");

            Assert.StartsWith("== EditExpensePage", phone.Screen());
            // The new expense is found through the ExpenseID that the swipe wrote onto file 8002,
            // and the expense copies the vendor and total read from the receipt.
            var expense = app.Table("Expenses").Rows.Cast<DataRow>().Single(e => (long)e["ID"] == (long)FileRow(8002)["ExpenseID"]);
            Assert.Equal(8001L, expense["ReportID"]);
            Assert.Equal("Elgin Street Diner", expense["VendorTitle"]);
            Assert.Equal(42.75m, expense["Total"]);
            phone.Back();
            // Once attached to an expense, the receipt no longer shows in the wallet list.
            Assert.DoesNotContain("Workshop lunch", phone.Screen());
        }

        [Fact]
        public void ReceiptPage_ReportAnErrorOnTheVendorKeepsTheDate_AndCreateExpenseKeepsTheReceipt()
        {
            var files = app.Table("Files");
            var row = files.NewRow();
            // ItemArray copies every column of file 8002 into the new row. The next free ID and a
            // new name make it a separate receipt for this test.
            row.ItemArray = FileRow(8002).ItemArray;
            row["ID"] = files.AsEnumerable().Max(r => r.Field<long>("ID")) + 1;
            row["Filename"] = "Team breakfast";
            files.Rows.Add(row);
            using var phone = WalletOfWalt();
            phone.Tap("Team breakfast");

            phone.Menu("Menu");
            phone.Tap("Report an error");
            phone.Tap("Vendor (Elgin Street Diner)");
            phone.Tap("OK");
            Assert.DoesNotContain("Elgin Street Diner", phone.Screen());
            Assert.Contains("April 8, 2025", phone.Screen());
            // Reporting the vendor clears only that column, and DateIncurred keeps its value.
            Assert.True(row.IsNull("Vendor"));
            Assert.False(row.IsNull("DateIncurred"));

            phone.Menu("Menu");
            phone.Tap("Create expense");
            phone.Tap("Ottawa workshop");
            // The created expense lists the receipt as an image under Receipts.
            Assert.Contains("Receipts\n  [image]\n", phone.Screen());
        }

        [Fact]
        public void LinkEmail_AddsOnlyAValidAddressAndASwipeRemovesIt()
        {
            using var phone = WalletOfWalt();
            phone.Menu("Menu");
            phone.Tap("Link email");

            phone.Menu("Add");
            // An address without an @ leaves the Add button disabled.
            phone.Type("Add email address", "walt.receipts.inbox.example");
            Assert.Contains("[Add] (disabled)", phone.Screen());
            phone.Type("Add email address", "walt.receipts@inbox.example");
            phone.Tap("Add");
            // An added address other than the user's own starts unverified, and its row is stored
            // under user ID 8001.
            Assert.Contains("Not verified | walt.receipts@inbox.example", phone.Screen());
            var row = app.Table("WalletEmails").Rows.Cast<DataRow>().Single(r => (string)r["EmailAddress"] == "walt.receipts@inbox.example");
            Assert.Equal(8001L, row["UserID"]);
            Assert.False((bool)row["Verified"]);
            phone.Tap("OK");

            // The swipe with false reveals the Delete action for the address.
            phone.Swipe("walt.receipts@inbox.example", false);
            phone.Tap("Delete");
            // With the last address gone the page shows its empty state again.
            Assert.Contains("Your email walt.reyes@maplefield.example is not linked yet.", phone.Screen());
            // Deleting removes the WalletEmails row entirely rather than flagging it.
            Assert.DoesNotContain(app.Table("WalletEmails").Rows.Cast<DataRow>(), r => (string)r["EmailAddress"] == "walt.receipts@inbox.example");
        }

        [Fact]
        public void LinkingTheUsersOwnAddress_IsVerifiedAtOnce()
        {
            var phone = app.SignedIn("li.chen@maplefield.example", "Chen2024");
            using (phone)
            {
                phone.Tap("Receipt Wallet");
                phone.Menu("Menu");
                phone.Tap("Link email");
                phone.Tap("Add email address");
                // Confirming without typing adds the signed-in user's own address, which the next
                // assertions find in the list.
                phone.Tap("OK");

                Assert.Contains("Verified | li.chen@maplefield.example", phone.Screen());
                // The user's own address is stored as verified at once, with no confirmation step.
                Assert.True((bool)app.Table("WalletEmails").Rows.Cast<DataRow>().Single(r => (string)r["EmailAddress"] == "li.chen@maplefield.example")["Verified"]);
            }
        }

        [Fact]
        public void Upload_WithAnUnknownToken_IsRefusedAndStoresNothing()
        {
            int count = app.Table("Files").Rows.Count;
            using var http = new HttpClient();
            // Each request appends its token to the empty Token parameter at the end of this URL.
            string url = "https://app.receipts-app.example/epwebservices/upload.aspx?UserID=8001&ExpenseID=0&ReturnFileID=1&Filename=x&Token=";

            // The server does not answer with OK for a token it does not know.
            var badToken = http.PostAsync(url + "1.2.3", new ByteArrayContent(File.ReadAllBytes(Picture))).Result.Content.ReadAsStringAsync().Result;
            Assert.False(badToken.StartsWith("OK"));

            // The unchanged row count shows the refused upload stored no file.
            Assert.Equal(count, app.Table("Files").Rows.Count);
        }
    }
}
