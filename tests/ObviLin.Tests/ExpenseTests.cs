/*
 * Runs a signed-in phone through creating, editing and checking expenses, then reads the store's
 * tables to confirm what the server saved. Every test works on the same fixture store, so rows
 * added by one test, such as new expenses in report 5002, remain for the tests that run after it.
 * AddTodaysExpense writes straight into the Expenses table to set up a stored twin, which the
 * duplicate tests then meet through the app. Expected amounts and rates are computed from the same
 * inputs typed on the phone.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using ObviLin.Server;
using Xunit;

namespace ObviLin.Tests
{
    /// <summary>
    /// Jobs J10 (add and edit an expense), J26 (attendees), J14 (comments), J15 (duplicates) and
    /// J13 (read-only view), as Jordan Lee, whose reports are "Calgary client visit" (5001,
    /// expense 5002 at The Keg) and "Winnipeg workshop" (5002).
    /// </summary>
    [Collection("app")]
    public class ExpenseTests
    {
        const string Jordan = "jordan.lee@maplefield.example";
        readonly AppFixture app;

        public ExpenseTests(AppFixture app) => this.app = app;

        /// <summary>
        /// DataTable.Select filter over the store's live Expenses table, so rows saved through the
        /// app show up at once.
        /// </summary>
        DataRow[] Expenses(string filter) => app.Table("Expenses").Select(filter);

        /// <summary>An expense of Jordan's dated today in Winnipeg workshop, as another device saved it.</summary>
        void AddTodaysExpense(long categoryID, long vendorID, string vendor, decimal total, string description)
        {
            var table = app.Table("Expenses");
            var row = table.NewRow();
            // One past the largest ID in the table; Max throws on an empty table, which the seeded
            // Expenses never is.
            row["ID"] = table.AsEnumerable().Max(r => r.Field<long>("ID")) + 1;
            row["ReportID"] = 5002L;
            // AuthorID 5001 is the signed-in user, the same ID the other tests filter on.
            row["AuthorID"] = 5001L;
            row["CategoryID"] = categoryID;
            // Currency 1 is the one the app lists as CAD.
            row["CurrencyID"] = 1L;
            // DateTime.Today matches the date a new expense gets on the phone, so the day, vendor
            // and total all line up for duplicate detection.
            row["DateIncurred"] = DateTime.Today;
            row["VendorID"] = vendorID;
            row["VendorTitle"] = vendor;
            row["Description"] = description;
            row["Total"] = total;
            table.Rows.Add(row);
        }

        [Fact]
        public void NewExpense_PickedThroughItsPages_IsSavedListedAndReopened()
        {
            // The new expense is started from the home screen, so the report has to be picked on
            // its own page.
            using var phone = app.SignedIn(Jordan, "Lee2024");
            phone.Tap("New expense");
            phone.Tap("Select a report");
            phone.Tap("Winnipeg workshop");
            phone.Tap("Select a category");
            phone.Tap("Hotel");
            phone.Tap("Vendor");
            phone.Tap("Royal York Hotel");
            phone.Type("Total", "200.00");
            phone.Type("Description", "One night downtown");
            phone.Tap("Currency");
            phone.Tap("US Dollar");
            // The exchange-rate field appears only once a foreign currency is chosen.
            Assert.Contains("Exchange rate", phone.Screen());
            phone.Menu("Save");

            var saved = Expenses("ReportID = 5002 AND Description = 'One night downtown'").Single();
            // The expected rate switches at a cut-over date coded here, matching the rates in the
            // seed data.
            decimal rate = DateTime.Today >= new DateTime(2026, 1, 1) ? 1.38m : 1.35m;
            Assert.Equal(5003L, saved["VendorID"]);
            Assert.Equal(2L, saved["CurrencyID"]);
            Assert.Equal(200.00m, saved["ReceiptTotal"]);
            Assert.Equal(rate, saved["ExchangeRate"]);
            // The stored total is the receipt total converted and rounded to cents: 200.00 at 1.38
            // gives 276.00.
            Assert.Equal(Math.Round(200m * rate, 2), saved["Total"]);

            phone.Tap("My Reports");
            phone.Tap("Winnipeg workshop");
            // N2 uses the current culture, the same formatting the list screen applies.
            string amount = "$" + Math.Round(200m * rate, 2).ToString("N2");
            Assert.Contains("Hotel | " + DateTime.Today.ToString("MMMM d, yyyy") + " | Royal York Hotel | Amount: " + amount + " CAD", phone.Screen());

            phone.Tap("Royal York Hotel");
            var screen = phone.Screen();
            // Tapping a listed expense opens it for editing, showing the receipt amount in USD and
            // the converted amount in CAD.
            Assert.StartsWith("== EditExpensePage: Edit Expense", screen);
            Assert.Contains("Category\n  Hotel\n", screen);
            Assert.Contains("Vendor\n  Royal York Hotel\n", screen);
            Assert.Contains("One night downtown", screen);
            Assert.Contains("US Dollar - USD", screen);
            Assert.Contains("$200.00\n  USD", screen);
            Assert.Contains(amount + "\n  CAD", screen);

            // The detail tab shows each expense's own amounts; a plain expense is not a split.
            phone.Back();
            // The detail tab lists each expense with its receipt total and rate; only split
            // expenses are marked "- Split".
            phone.Tap("ic_detail");
            screen = phone.Screen();
            Assert.Contains("  Royal York Hotel\n", screen);
            // The rate is printed with decimal.ToString, so 1.38m reads "1.38".
            Assert.Contains("Receipt total\n  $200.00 USD\n  Exchange rate\n  " + rate + "\n", screen);
            Assert.DoesNotContain("- Split", screen);
        }

        [Fact]
        public void PhotoTakenOnASavedExpense_IsItsImageWhenReopened()
        {
            using var phone = app.SignedIn(Jordan, "Lee2024");
            phone.Tap("My Reports");
            phone.Tap("Calgary client visit");
            phone.Tap("The Keg Steakhouse");
            phone.Tap("camera");
            phone.Tap("Take photo");
            // Picks the same picture the wallet tests use as the camera's result.
            phone.Pick(WalletTests.Picture);
            // Gives the app time to take in the picture before Save.
            phone.Wait(1500);
            phone.Menu("Save");
            // Reopening makes the app fetch the saved image into its cache.
            phone.Tap("The Keg Steakhouse");

            var file = app.Table("Files").Select("ExpenseID = 5002").Single();
            // The cache file is named from the stored file's ID and lives in the personal folder,
            // which resolves under the fixture's own $HOME.
            string image = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), $"imgcache_{file["ID"]}_Thumbnail_{file["ID"]}.jpg");
            // The cached thumbnail must be byte-for-byte the content the server stored.
            Assert.Equal((byte[])file["Content"], File.ReadAllBytes(image));
        }

        [Fact]
        public void SaveWithoutCategory_ShowsTheMandatoryFieldsAndStoresNothing()
        {
            using var phone = app.SignedIn(Jordan, "Lee2024");
            // Counted before the attempt so the check below shows nothing was stored.
            int before = Expenses("AuthorID = 5001").Length;
            phone.Tap("My Reports");
            phone.Tap("Calgary client visit");
            phone.Menu("New expense");
            phone.Menu("Menu");
            phone.Tap("Save");

            // The confirmation lists the missing mandatory fields before offering to save anyway.
            Assert.Contains("Please complete the following: / Category / Save anyway?", phone.Screen());
            phone.Tap("Cancel");
            // Cancelling leaves the user's expense count unchanged.
            Assert.Equal(before, Expenses("AuthorID = 5001").Length);
        }

        [Fact]
        public void NewVendorWithoutAName_ShowsTheServicesMessageAndThePickerGoesOn()
        {
            using var phone = app.SignedIn(Jordan, "Lee2024");
            phone.Tap("My Reports");
            phone.Tap("Winnipeg workshop");
            phone.Menu("New expense");
            phone.Tap("Select a category");
            phone.Tap("Hotel");
            phone.Tap("Vendor");
            phone.Menu("Add");
            // Tapping Add with the name left empty sends the new vendor to the service as it
            // stands.
            phone.Tap("Add");

            // The service's message is shown in an alert with an OK button.
            Assert.Contains("Please enter a vendor name.\n  [OK]", phone.Screen());
            phone.Tap("OK");
            // After the alert, the picker is still usable and an existing vendor can be chosen.
            phone.Tap("Royal York Hotel");
            Assert.Contains("Vendor\n  Royal York Hotel\n", phone.Screen());
        }

        [Fact]
        public void Attendee_AddedThenPicked_IsSavedWithTheExpense()
        {
            using var phone = app.SignedIn(Jordan, "Lee2024");
            phone.Tap("My Reports");
            phone.Tap("Calgary client visit");
            phone.Tap("The Keg Steakhouse");
            phone.Tap("Attendees");
            phone.Menu("Add");
            phone.Menu("Menu");
            phone.Tap("New attendee");
            phone.Type("Name", "Dana Whitfield");
            phone.Type("Company", "Prairie Foods");
            // Saving creates the attendee at once, before it is attached to any expense.
            phone.Menu("Save");

            Assert.Contains("Dana Whitfield | Prairie Foods", phone.Screen());
            var attendee = app.Table("Attendees").Select("Name = 'Dana Whitfield'").Single();
            phone.Tap("Dana Whitfield");
            phone.Tap("Select");
            phone.Back();
            // The header counts the expense's attendees: the new one and the one it already had.
            Assert.Contains("Attendees (2)\n  Dana Whitfield, Maria Lopez", phone.Screen());
            phone.Menu("Save");

            var ids = app.Table("ExpenseAttendees").Select("ExpenseID = 5002").Select(r => r.Field<long>("AttendeeID")).OrderBy(i => i);
            // The order asserted, after sorting by ID, requires the new attendee's ID to be above
            // 5101, the already attached one.
            Assert.Equal(new[] { 5101L, attendee.Field<long>("ID") }, ids);
            // The company is stored as a field value of the attendee, under field 5001.
            Assert.Equal("Prairie Foods", app.Table("AttendeeFieldValues").Select("AttendeeID = " + attendee["ID"] + " AND FieldID = 5001").Single()["FieldValue"]);
        }

        [Fact]
        public void Taxes_TurnedOnInTheTaxPicker_AreSavedWithTheExpense()
        {
            using var phone = app.SignedIn(Jordan, "Lee2024");
            phone.Tap("My Reports");
            phone.Tap("Calgary client visit");
            phone.Tap("The Keg Steakhouse");
            phone.Type("Region", "Ontario");
            // The receipt total the taxes are worked from.
            phone.Type("Receipt total", "118.00");
            phone.Tap("Taxes");
            phone.Tap("HST");
            phone.Back();
            // Turning on HST fills the tax field with 18.00.
            Assert.Contains("Taxes\n  input \"\": $18.00", phone.Screen());
            phone.Menu("Save");

            var taxes = app.Table("ExpenseTaxes").Select("ExpenseID = 5002", "TaxID").Select(t => t.Field<decimal>("Value"));
            // Ordered by TaxID, two tax rows are stored, 5.00 and 13.00, which add up to the 18.00
            // shown.
            Assert.Equal(new[] { 5.00m, 13.00m }, taxes);
        }

        [Fact]
        public void AttendeeSearch_ListsOnlyTheMatches()
        {
            using var phone = app.SignedIn(Jordan, "Lee2024");
            phone.Tap("My Reports");
            phone.Tap("Calgary client visit");
            phone.Tap("The Keg Steakhouse");
            phone.Tap("Attendees");
            phone.Menu("Add");
            // Lower-case search text must still find "Tom Becker".
            phone.Type("Search", "becker");
            // Waits for the list to refresh after typing before reading it.
            phone.Wait(800);

            var screen = phone.Screen();
            Assert.Contains("- Tom Becker | Prairie Foods", screen);
            Assert.DoesNotContain("Priya Shah", screen);
        }

        [Fact]
        public void Comment_AddedToAnExpense_ShowsNextTime()
        {
            using var phone = app.SignedIn(Jordan, "Lee2024");
            phone.Tap("My Reports");
            phone.Tap("Calgary client visit");
            phone.Tap("The Keg Steakhouse");
            phone.Menu("Menu");
            phone.Tap("Comments");
            // The expense already has a comment from another user.
            Assert.Contains("Anna Berg", phone.Screen());
            phone.Type("Comment", "Receipt is in the wallet.");
            phone.Menu("Add");
            // Leaving and reopening Comments shows the list as reloaded, not just the text typed.
            phone.Back();
            phone.Menu("Menu");
            phone.Tap("Comments");

            Assert.Contains("Jordan Lee", phone.Screen());
            Assert.Contains("| Receipt is in the wallet.", phone.Screen());
            // IsReport false marks a comment on an expense, so ItemID 5002 here is the expense,
            // not a report.
            var stored = app.Table("Comments").Select("ItemID = 5002 AND IsReport = false AND UserID = 5001");
            Assert.Contains(stored, c => (string)c["Comment"] == "Receipt is in the wallet.");
        }

        /// <summary>Client entertainment is limited to 150.00 an expense (seed.expenses.json).</summary>
        [Fact]
        public void ExpenseOverItsCategorysLimit_IsSavedOnlyOnceConfirmed()
        {
            using var phone = app.SignedIn(Jordan, "Lee2024");
            phone.Tap("My Reports");
            phone.Tap("Winnipeg workshop");
            phone.Menu("New expense");
            phone.Tap("Select a category");
            phone.Tap("Client entertainment");
            phone.Tap("Vendor");
            phone.Tap("The Keg Steakhouse");
            phone.Type("Total", "180.00");
            // A total of 180.00 is over the category's 150.00 limit.
            phone.Menu("Save");

            Assert.Contains("Client entertainment is limited to 150.00 per expense.", phone.Screen());
            Assert.Contains("dialog: Policy warning", phone.Screen());
            // While the warning is open nothing is stored.
            Assert.Empty(Expenses("CategoryID = 5001 AND Total = 180.00"));
            // Confirming in the dialog saves the expense as entered.
            phone.Tap("Save");
            Assert.Single(Expenses("ReportID = 5002 AND CategoryID = 5001 AND Total = 180.00"));
        }

        /// <summary>A second expense like one stored (day, vendor, total) is held back until the user saves anyway.</summary>
        [Fact]
        public void SecondExpenseLikeAnother_ShowsTheDuplicatePage()
        {
            // The stored twin: same day, vendor and total as the expense entered below.
            AddTodaysExpense(3, 5005, "Starbucks", 12.40m, "Coffee with the team");
            using var phone = app.SignedIn(Jordan, "Lee2024");
            phone.Tap("My Reports");
            phone.Tap("Winnipeg workshop");
            phone.Menu("New expense");
            phone.Tap("Select a category");
            phone.Tap("Meals");
            phone.Tap("Vendor");
            phone.Tap("Starbucks");
            phone.Type("Total", "12.40");
            phone.Menu("Save");

            Assert.Contains("dialog: Possible duplicate\n  This expense may be a duplicate. Save anyway?", phone.Screen());
            // While the dialog is open only the stored twin exists.
            Assert.Single(Expenses("VendorTitle = 'Starbucks' AND Total = 12.40"));
            phone.Tap("Cancel");
            // After cancelling, the form offers a link to the possible duplicates.
            phone.Tap("Possible duplicate expense found");
            var screen = phone.Screen();
            Assert.StartsWith("== DuplicateExpensePage", screen);
            Assert.Contains("Starbucks | $12.40 CAD | " + DateTime.Today.ToString("MMMM d, yyyy") + " | Coffee with the team", screen);

            phone.Back();
            phone.Menu("Save");
            // Saving again and confirming stores the second expense despite the match.
            phone.Tap("Save");
            Assert.Equal(2, Expenses("VendorTitle = 'Starbucks' AND Total = 12.40").Length);
        }

        [Fact]
        public void DuplicateOpenedFromTheDuplicatePage_IsShownReadOnly()
        {
            // A twin with a description, which is how it is picked on the duplicate page.
            AddTodaysExpense(6, 5007, "Beck Taxi", 31.15m, "Ride to the venue");
            using var phone = app.SignedIn(Jordan, "Lee2024");
            phone.Tap("My Reports");
            phone.Tap("Winnipeg workshop");
            phone.Menu("New expense");
            phone.Tap("Select a category");
            phone.Tap("Taxi");
            phone.Tap("Vendor");
            phone.Tap("Beck Taxi");
            phone.Type("Total", "31.15");
            phone.Menu("Save");
            phone.Tap("Cancel");
            phone.Tap("Possible duplicate expense found");
            // Opening a listed duplicate shows it on the read-only view page.
            phone.Tap("Ride to the venue");

            var screen = phone.Screen();
            Assert.StartsWith("== ViewExpensePage", screen);
            Assert.Contains("Category\n  Taxi\n", screen);
            Assert.Contains("Description\n  Ride to the venue\n", screen);
            Assert.Contains("Total\n  $31.15 CAD", screen);
            // The read-only page has no input fields and no Save menu.
            Assert.DoesNotContain("input ", screen);
            Assert.DoesNotContain("menu: Home | Save", screen);
        }
    }
}
