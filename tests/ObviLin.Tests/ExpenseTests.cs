using System;
using System.Data;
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

        DataRow[] Expenses(string filter) => app.Table("Expenses").Select(filter);

        /// <summary>An expense of Jordan's dated today in Winnipeg workshop, as another device saved it.</summary>
        void AddTodaysExpense(long categoryID, long vendorID, string vendor, decimal total, string description)
        {
            var table = app.Table("Expenses");
            var row = table.NewRow();
            row["ID"] = table.AsEnumerable().Max(r => r.Field<long>("ID")) + 1;
            row["ReportID"] = 5002L;
            row["AuthorID"] = 5001L;
            row["CategoryID"] = categoryID;
            row["CurrencyID"] = 1L;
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
            Assert.Contains("Exchange rate", phone.Screen());
            phone.Menu("Save");

            var saved = Expenses("ReportID = 5002 AND Description = 'One night downtown'").Single();
            decimal rate = DateTime.Today >= new DateTime(2026, 1, 1) ? 1.38m : 1.35m;
            Assert.Equal(5003L, saved["VendorID"]);
            Assert.Equal(2L, saved["CurrencyID"]);
            Assert.Equal(200.00m, saved["ReceiptTotal"]);
            Assert.Equal(rate, saved["ExchangeRate"]);
            Assert.Equal(Math.Round(200m * rate, 2), saved["Total"]);

            phone.Tap("My Reports");
            phone.Tap("Winnipeg workshop");
            string amount = "$" + Math.Round(200m * rate, 2).ToString("N2");
            Assert.Contains("Hotel | " + DateTime.Today.ToString("MMMM d, yyyy") + " | Royal York Hotel | Amount: " + amount + " CAD", phone.Screen());

            phone.Tap("Royal York Hotel");
            var screen = phone.Screen();
            Assert.StartsWith("== EditExpensePage: Edit Expense", screen);
            Assert.Contains("Category\n  Hotel\n", screen);
            Assert.Contains("Vendor\n  Royal York Hotel\n", screen);
            Assert.Contains("One night downtown", screen);
            Assert.Contains("US Dollar - USD", screen);
            Assert.Contains("$200.00\n  USD", screen);
            Assert.Contains(amount + "\n  CAD", screen);
        }

        [Fact]
        public void SaveWithoutCategory_ShowsTheMandatoryFieldsAndStoresNothing()
        {
            using var phone = app.SignedIn(Jordan, "Lee2024");
            int before = Expenses("AuthorID = 5001").Length;
            phone.Tap("My Reports");
            phone.Tap("Calgary client visit");
            phone.Menu("New expense");
            phone.Menu("Menu");
            phone.Tap("Save");

            Assert.Contains("Please complete the following: / Category / Save anyway?", phone.Screen());
            phone.Tap("Cancel");
            Assert.Equal(before, Expenses("AuthorID = 5001").Length);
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
            phone.Menu("Save");

            Assert.Contains("Dana Whitfield | Prairie Foods", phone.Screen());
            var attendee = app.Table("Attendees").Select("Name = 'Dana Whitfield'").Single();
            phone.Tap("Dana Whitfield");
            phone.Tap("Select");
            phone.Back();
            Assert.Contains("Attendees (2)\n  Dana Whitfield, Maria Lopez", phone.Screen());
            phone.Menu("Save");

            var ids = app.Table("ExpenseAttendees").Select("ExpenseID = 5002").Select(r => r.Field<long>("AttendeeID")).OrderBy(i => i);
            Assert.Equal(new[] { 5101L, attendee.Field<long>("ID") }, ids);
            Assert.Equal("Prairie Foods", app.Table("AttendeeFieldValues").Select("AttendeeID = " + attendee["ID"] + " AND FieldID = 5001").Single()["FieldValue"]);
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
            Assert.Contains("Anna Berg", phone.Screen());
            phone.Type("Comment", "Receipt is in the wallet.");
            phone.Menu("Add");
            phone.Back();
            phone.Menu("Menu");
            phone.Tap("Comments");

            Assert.Contains("Jordan Lee", phone.Screen());
            Assert.Contains("| Receipt is in the wallet.", phone.Screen());
            var stored = app.Table("Comments").Select("ItemID = 5002 AND IsReport = false AND UserID = 5001");
            Assert.Contains(stored, c => (string)c["Comment"] == "Receipt is in the wallet.");
        }

        /// <summary>A second expense like one stored (day, vendor, total) is held back until the user saves anyway.</summary>
        [Fact]
        public void SecondExpenseLikeAnother_ShowsTheDuplicatePage()
        {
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
            Assert.Single(Expenses("VendorTitle = 'Starbucks' AND Total = 12.40"));
            phone.Tap("Cancel");
            phone.Tap("Possible duplicate expense found");
            var screen = phone.Screen();
            Assert.StartsWith("== DuplicateExpensePage", screen);
            Assert.Contains("Starbucks | $12.40 CAD | " + DateTime.Today.ToString("MMMM d, yyyy") + " | Coffee with the team", screen);

            phone.Back();
            phone.Menu("Save");
            phone.Tap("Save");
            Assert.Equal(2, Expenses("VendorTitle = 'Starbucks' AND Total = 12.40").Length);
        }

        [Fact]
        public void DuplicateOpenedFromTheDuplicatePage_IsShownReadOnly()
        {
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
            phone.Tap("Ride to the venue");

            var screen = phone.Screen();
            Assert.StartsWith("== ViewExpensePage", screen);
            Assert.Contains("Category\n  Taxi\n", screen);
            Assert.Contains("Description\n  Ride to the venue\n", screen);
            Assert.Contains("Total\n  $31.15 CAD", screen);
            Assert.DoesNotContain("input ", screen);
            Assert.DoesNotContain("menu: Home | Save", screen);
        }

        // The server's rules, on a store of its own.

        static (MainService Service, string Token) Server()
        {
            var store = new Store();
            return (new MainService(store), Token(store, Jordan));
        }

        static string Token(Store store, string email) => store.NewToken(store.UserByEmail(email));

        static DataSet Save(MainService s, string token, long expenseID, long vendorID, decimal total, bool ignoreDuplicates = false, bool isCashAdvance = false, long categoryID = 3, long parentID = 0)
        {
            return s.emAddChange_ExpenseItem3(token, expenseID, isCashAdvance, vendorID, categoryID, total, true, null, 1, "", "", 0, 1, total, 1, total, 0, 0, 5002, 0, parentID, 5001,
                new DateTime(2025, 6, 3), 0, "", null, 0, false, false, ignoreDuplicates, 0, false, "", "", "");
        }

        static long SavedID(DataSet ds) => (long)ds.Tables["ExpenseID"].Rows[0]["ID"];

        [Fact]
        public void Save_HoldsBackSameDayVendorAndTotal_UnlessIgnored()
        {
            var (s, token) = Server();
            long first = SavedID(Save(s, token, 0, 5004, 50m));
            Assert.True(first > 0);

            var held = Save(s, token, 0, 5004, 50m);
            Assert.Equal(0L, SavedID(held));
            Assert.Equal(first, held.Tables["DuplicateExpenses"].Rows.Cast<DataRow>().Single()["ExpenseID"]);

            Assert.True(SavedID(Save(s, token, 0, 5005, 50m)) > 0);
            Assert.True(SavedID(Save(s, token, 0, 5004, 50.01m)) > 0);
            long forced = SavedID(Save(s, token, 0, 5004, 50m, ignoreDuplicates: true));
            Assert.True(forced > 0);
            Assert.Equal(first, s.emFind_Duplicates_ByExpenseID(token, forced).Tables["DuplicateExpenses"].Rows[0]["ExpenseID"]);
        }

        [Fact]
        public void Save_StoresSignParentAndCashAdvanceAsSent_AndRefusesNoCategory()
        {
            var (s, token) = Server();
            long parent = SavedID(Save(s, token, 0, 5004, 100m));
            long child = SavedID(Save(s, token, 0, 5004, 60m, ignoreDuplicates: true, parentID: parent));
            long advance = SavedID(Save(s, token, 0, 0, -75m, isCashAdvance: true, categoryID: 0));

            var rows = s.emGet_Expenses(token, 5002).Tables["Expenses"].Rows.Cast<DataRow>().ToDictionary(r => (long)r["ID"]);
            Assert.Equal(parent, rows[parent]["ParentID"]);
            Assert.Equal(parent, rows[child]["ParentID"]);
            Assert.Equal(-75m, rows[advance]["Total"]);
            Assert.True((bool)rows[advance]["IsCashAdvance"]);

            var fault = Assert.Throws<SoapFault>(() => Save(s, token, 0, 5004, 20m, categoryID: 0));
            Assert.Equal("Please select a category.", fault.Message);
        }

        [Fact]
        public void ExchangeRate_TakesTheLatestOnOrBeforeTheDate_ElseTheReverseInverted()
        {
            var (s, token) = Server();
            Assert.Equal("1.35", s.erGet_Exchange_Rate(token, "2025-12-31", 2, 1));
            Assert.Equal("1.38", s.erGet_Exchange_Rate(token, "2026-01-01", 2, 1));
            Assert.Equal(Math.Round(1 / 1.70m, 6).ToString(System.Globalization.CultureInfo.InvariantCulture), s.erGet_Exchange_Rate(token, "2025-05-01", 1, 4));
            Assert.Equal("1", s.erGet_Exchange_Rate(token, "2025-05-01", 3, 3));
            Assert.Throws<SoapFault>(() => s.erGet_Exchange_Rate(token, "2023-05-01", 2, 1));
        }

        [Fact]
        public void PrivateVendor_IsFoundByTheNextSearchOfItsAuthorOnly()
        {
            var store = new Store();
            var s = new MainService(store);
            long id = s.emAdd_Private_Vendor_FromEditor(Token(store, Jordan), 3, "Forth Street Bistro", 5001, true);

            DataRow[] Search(string email) => s.emGet_Category_Vendors_Search(Token(store, email), 3, 0, 0, 0, 0, "bistro", true, 0, 20, null).Tables[0].Rows.Cast<DataRow>().ToArray();
            Assert.Equal(id, Search(Jordan).Single()["ID"]);
            Assert.Empty(Search("sam.taylor@maplefield.example"));
        }
    }
}
