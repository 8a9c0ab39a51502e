using System.Data;
using System.Linq;
using ObviLin.Server;
using Xunit;

namespace ObviLin.Tests
{
    /// <summary>
    /// Jobs J11 (split an expense, copy a split) and J12 (cash advances), as Casey Morgan
    /// (seed.split.json): "Toronto conference" holds a dinner of 100.00 (6001); "Ottawa training"
    /// a hotel of 300.00 (6002) split 180.00 / 120.00 (6003, 6004) and Staples 50.00 (6005);
    /// "Montreal trade show" is empty.
    /// </summary>
    [Collection("app")]
    public class SplitTests
    {
        const string Casey = "casey.morgan@maplefield.example";
        readonly AppFixture app;

        public SplitTests(AppFixture app) => this.app = app;

        DataRow[] Expenses(string filter) => app.Table("Expenses").Select(filter, "ID");

        static (MainService service, Store store, string token) Service()
        {
            var store = new Store();
            return (new MainService(store), store, store.NewToken(store.UserByEmail(Casey)));
        }

        [Fact]
        public void SplitInTwo_StoresTwoChildrenOfTheParentAndShowsThem()
        {
            using var phone = app.SignedIn(Casey, "Morgan2024");
            phone.Tap("My Reports");
            phone.Tap("Toronto conference");
            phone.Menu("Menu");
            phone.Tap("Select");
            phone.Tap("Canoe Restaurant");
            phone.Tap("Split");
            phone.Tap("Category");
            phone.Tap("Meals");
            phone.Type("Total", "60.00");
            Assert.Contains("Expense remaining\n  $40.00", phone.Screen());
            // The label turns the switch on, then reaches the picker beside it.
            phone.Tap("Billable source");
            phone.Tap("Billable source");
            phone.Tap("Northwind Foods");
            Assert.Contains("Billable source\n  (on) \n  Northwind Foods\n  GL Code\n  (off)", phone.Screen());
            phone.Menu("Save");

            // The second split, from the expense's own page; more than is left is refused.
            phone.Back();
            phone.Tap("Toronto conference");
            phone.Tap("Canoe Restaurant");
            phone.Menu("Menu");
            phone.Tap("Split expense");
            phone.Tap("Category");
            phone.Tap("Hotel");
            phone.Type("Total", "50.00");
            phone.Menu("Save");
            Assert.Contains("Expense amount is more than the total amount left in the Report.", phone.Screen());
            phone.Tap("OK");
            Assert.Single(Expenses("ParentID = 6001"));
            phone.Type("Total", "40.00");
            phone.Menu("Save");
            phone.Back();
            phone.Back();
            phone.Tap("Toronto conference");

            var splits = Expenses("ParentID = 6001");
            Assert.Equal(new[] { 60.00m, 40.00m }, splits.Select(s => s.Field<decimal>("Total")));
            Assert.Equal(new[] { 3L, 2L }, splits.Select(s => s.Field<long>("CategoryID")));
            Assert.Equal(new[] { 6001L, 0L }, splits.Select(s => s.Field<long>("BillableSourceID")));
            Assert.All(splits, s => Assert.Equal(6001L, s["ReportID"]));
            Assert.Equal(100.00m, Expenses("ID = 6001")[0]["Total"]);
            var screen = phone.Screen();
            Assert.Contains("Meals | March 4, 2025 | Canoe Restaurant | Amount: $100.00 CAD | Unsubmitted\n"
                + "  - [ ]  | Split | Meals | Split for Northwind Foods | Split amount: $60.00 CAD\n"
                + "  - [ ]  | Split | Hotel | Split for Maplefield Consulting | Split amount: $40.00 CAD\n", screen);
        }

        [Fact]
        public void CopySplit_PutsTheSameAllocationOnThePickedExpense()
        {
            using var phone = app.SignedIn(Casey, "Morgan2024");
            phone.Tap("My Reports");
            phone.Tap("Ottawa training");
            phone.Menu("Menu");
            phone.Tap("Select");
            phone.Tap("Split for Northwind Foods");
            phone.Tap("Split for Prairie Grain Co-op");
            phone.Tap("Copy split");
            Assert.Contains("Staples | Report total: $50.00", phone.Screen());
            Assert.DoesNotContain("Royal York Hotel", phone.Screen());
            phone.Tap("Staples");
            phone.Menu("Save");
            phone.Tap("Copy");

            var copies = Expenses("ParentID = 6005");
            Assert.Equal(new[] { 30.00m, 20.00m }, copies.Select(c => c.Field<decimal>("Total")));
            Assert.Equal(new[] { 5L, 3L }, copies.Select(c => c.Field<long>("CategoryID")));
            Assert.Equal(new[] { 6001L, 6002L }, copies.Select(c => c.Field<long>("BillableSourceID")));
            Assert.Contains("Staples | Amount: $50.00 CAD | Unsubmitted\n"
                + "  - [ ]  | Split | Office supplies | Split for Northwind Foods | Split amount: $30.00 CAD\n"
                + "  - [ ]  | Split | Meals | Split for Prairie Grain Co-op | Split amount: $20.00 CAD\n", phone.Screen());
        }

        [Fact]
        public void CashAdvanceAndItsReturn_ShowInTheReportWithTheirSigns()
        {
            using var phone = app.SignedIn(Casey, "Morgan2024");
            phone.Tap("My Reports");
            phone.Tap("Montreal trade show");
            phone.Menu("Menu");
            phone.Tap("Cash Advance");
            phone.Type("Amount issued", "500.00");
            phone.Menu("Save");
            phone.Menu("Menu");
            phone.Tap("Cash Advance Return");
            Assert.Contains("Cash advance remaining\n  $500.00", phone.Screen());
            phone.Type("Amount returned", "120.00");
            Assert.Contains("Cash advance remaining\n  $380.00", phone.Screen());
            phone.Menu("Save");

            var stored = Expenses("ReportID = 6003");
            Assert.All(stored, e => Assert.True((bool)e["IsCashAdvance"]));
            Assert.Equal(new[] { 500.00m, -120.00m }, stored.Select(e => e.Field<decimal>("Total")));
            Assert.Equal(new[] { 500.00m, -120.00m }, stored.Select(e => e.Field<decimal>("ReceiptTotal")));
            var screen = phone.Screen();
            Assert.Contains("| Cash advance | " + System.DateTime.Today.ToString("MMMM d, yyyy") + " | Amount: $500.00 CAD", screen);
            Assert.Contains("| Cash advance return | " + System.DateTime.Today.ToString("MMMM d, yyyy") + " | Amount: -$120.00 CAD", screen);

            // Reopened, the return shows its amount without the sign.
            phone.Tap("Cash advance return");
            Assert.Contains("Amount returned\n  input \"\": $120.00", phone.Screen());
        }

        /// <summary>What a split may take is the parent's total less all its splits, plus its own.</summary>
        [Fact]
        public void Split_OffersWhatTheOtherSplitsLeave_AndOnlyOfAnExpenseTheUserMayChange()
        {
            var (service, store, token) = Service();
            var fresh = service.emGet_Split(token, 0, 6002).Tables["Main"].Rows[0];
            Assert.Equal(0m, fresh["Total"]);
            Assert.Equal(300m, fresh["ExpenseTotal"]);
            Assert.Equal(0m, fresh["ExpenseRemaining"]);
            var existing = service.emGet_Split(token, 6003, 0);
            Assert.Equal(180m, existing.Tables["Main"].Rows[0]["Total"]);
            Assert.Equal(6002L, existing.Tables["Main"].Rows[0]["ParentID"]);
            Assert.Equal("Northwind Foods", existing.Tables["Main"].Rows[0]["BillableSourceTitle"]);
            Assert.Single(existing.Tables["Defaults"].Rows);

            store["Expenses"].Rows.Remove(store["Expenses"].Select("ID = 6004")[0]);
            Assert.Equal(120m, service.emGet_Split(token, 0, 6002).Tables["Main"].Rows[0]["ExpenseRemaining"]);

            // A split is not split again; Sam's expense 1 is not Casey's to split.
            Assert.Throws<SoapFault>(() => service.emGet_Split(token, 0, 6003));
            Assert.Throws<SoapFault>(() => service.emGet_Split(token, 0, 1));
            // The report total counts the hotel once, not again through its splits.
            var report = service.emGet_Reports_Self(token, 0).Tables["Reports"].Select("ID = 6002").Single();
            Assert.Equal(350m, report["UserTotal"]);
        }

        [Fact]
        public void CopySplit_SharesRoundToTheTargetTotal_ReplacesEarlierSplits_AndRefusesSplits()
        {
            var (service, store, token) = Service();
            store["Expenses"].Select("ID = 6005")[0]["Total"] = 33.33m;
            store["Expenses"].Select("ID = 6005")[0]["ReceiptTotal"] = 33.33m;
            Assert.True(service.emCopy_SplitAllocation(token, 6002, "6005"));
            Assert.True(service.emCopy_SplitAllocation(token, 6002, "6005"));

            var copies = store["Expenses"].Select("ParentID = 6005", "ID");
            Assert.Equal(new[] { 20.00m, 13.33m }, copies.Select(c => c.Field<decimal>("Total")));
            Assert.Throws<SoapFault>(() => service.emCopy_SplitAllocation(token, 6002, "6003"));
            Assert.Throws<SoapFault>(() => service.emCopy_SplitAllocation(token, 6002, "6002"));
            Assert.Throws<SoapFault>(() => service.emCopy_SplitAllocation(token, 6001, "6005"));
        }

        [Fact]
        public void BillableSources_AnAddedOneIsFoundNext_PrivateOnesOnlyByTheirOwner()
        {
            var (service, store, token) = Service();
            string Titles(string t, string search) => string.Join(",", service.emGet_BillableSources_List_Search(t, 0, 0, 0, 0, search, true, 0, 20, "1")
                .Tables[0].AsEnumerable().Select(r => r.Field<string>("BillableSourceTitle")));
            Assert.Equal("Northwind Foods,Prairie Grain Co-op", Titles(token, ""));

            service.emAdd_Private_BillableSource_FromEditor(token, "Harbour Dental", 6001, true);
            Assert.Equal("Harbour Dental", Titles(token, "harb"));
            string sam = store.NewToken(store.UserByEmail("sam.taylor@maplefield.example"));
            Assert.Equal("", Titles(sam, "harb"));
        }

        [Fact]
        public void CashAdvance_RemainingIsTheSignedSum_AndOnlyCashAdvancesOpenAsOne()
        {
            var (service, store, token) = Service();
            foreach (var total in new[] { 500m, -120m })
                service.emAddChange_ExpenseItem3(token, 0, true, 0, 0, total, true, "", 1, "", "", 0, 1, total, 0, 0, 0, 0, 6003, 0, 0, 6001,
                    System.DateTime.Today, 0, "", null, 0, false, false, false, 0, false, "", "", "");

            var fresh = service.emGet_CashAdvance(token, 0, 6003);
            Assert.Equal(380m, fresh.Tables["CashAdvance"].Rows[0]["CashAdvanceRemaining"]);
            Assert.Equal(0m, fresh.Tables["CashAdvance"].Rows[0]["Total"]);
            Assert.Equal("Anna", fresh.Tables["Approvers"].Rows[0]["FirstName"]);
            long returnID = store["Expenses"].Select("ReportID = 6003 AND Total < 0")[0].Field<long>("ID");
            Assert.Equal(-120m, service.emGet_CashAdvance(token, returnID, 0).Tables["CashAdvance"].Rows[0]["Total"]);
            Assert.Throws<SoapFault>(() => service.emGet_CashAdvance(token, 6001, 0));
        }

        /// <summary>The summary and graph count the split hotel once; cash advances add up apart, signed.</summary>
        [Fact]
        public void Summary_CountsASplitExpenseOnce_AndTheCashAdvancesWithTheirSigns()
        {
            var (service, store, token) = Service();
            foreach (var total in new[] { 400m, -100m })
                service.emAddChange_ExpenseItem3(token, 0, true, 0, 0, total, true, "", 1, "", "", 0, 1, total, 0, 0, 0, 0, 6002, 0, 0, 6001,
                    System.DateTime.Today, 0, "", null, 0, false, false, false, 0, false, "", "", "");

            var summary = service.emGet_ReportView_Summary(token, 6002);
            var details = summary.Tables["ReportDetails"].Rows[0];
            Assert.Equal(350m, details["Total"]);
            Assert.Equal(300m, details["UserCashAdvance"]);
            Assert.Equal(50m, details["Settlement"]);
            Assert.Equal(new[] { 300m, 50m }, summary.Tables["Categories"].AsEnumerable().Select(c => c.Field<decimal>("Total")));
            Assert.Equal(350m, service.emGet_ReportView_Graph(token, 6002).Tables["Categories"].AsEnumerable().Sum(c => c.Field<decimal>("Total")));
        }
    }
}
