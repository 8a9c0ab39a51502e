/*
 * Exercises splitting an expense, copying a split and recording cash advances on one user's seeded
 * reports, checking both the screen and the Expenses table. A split is stored as a child expense
 * whose ParentID points at the original, and the original keeps its full total. The tests check
 * the amount left to split, the refusal of an overshoot, a proportional copy onto another expense,
 * and the signs given to an advance and its return. Screen text is matched whole, so labels,
 * separators and indentation all count.
 */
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

        /// <summary>
        /// Returns the rows matching a DataTable filter, sorted by ID so that children come out in
        /// the order they were created.
        /// </summary>
        DataRow[] Expenses(string filter) => app.Table("Expenses").Select(filter, "ID");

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
            // 100.00 − 60.00 leaves 40.00 for further splits.
            Assert.Contains("Expense remaining\n  $40.00", phone.Screen());
            // The label turns the switch on, then reaches the picker beside it.
            phone.Tap("Billable source");
            phone.Tap("Billable source");
            phone.Tap("Northwind Foods");
            // Only the billable source is on for this split; the GL Code switch stays off.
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
            // 50.00 is more than the 40.00 left, so nothing is stored; Assert.Single shows only
            // the first child exists.
            Assert.Contains("Expense amount is more than the total amount left in the Report.", phone.Screen());
            phone.Tap("OK");
            Assert.Single(Expenses("ParentID = 6001"));
            // 40.00 uses exactly what remains.
            phone.Type("Total", "40.00");
            phone.Menu("Save");
            phone.Back();
            phone.Back();
            phone.Tap("Toronto conference");

            var splits = Expenses("ParentID = 6001");
            // In ID order, the first child is the 60.00 Meals split with its billable source. The
            // second is the 40.00 Hotel split, stored with BillableSourceID 0 because its switch
            // was never turned on.
            Assert.Equal(new[] { 60.00m, 40.00m }, splits.Select(s => s.Field<decimal>("Total")));
            Assert.Equal(new[] { 3L, 2L }, splits.Select(s => s.Field<long>("CategoryID")));
            Assert.Equal(new[] { 6001L, 0L }, splits.Select(s => s.Field<long>("BillableSourceID")));
            // Each child carries its parent's report, and the parent's own total stays 100.00.
            Assert.All(splits, s => Assert.Equal(6001L, s["ReportID"]));
            Assert.Equal(100.00m, Expenses("ID = 6001")[0]["Total"]);
            var screen = phone.Screen();
            Assert.Contains("Meals | March 4, 2025 | Canoe Restaurant | Amount: $100.00 CAD | Unsubmitted\n"
                + "  - [ ]  | Split | Meals | Split for Northwind Foods | Split amount: $60.00 CAD\n"
                + "  - [ ]  | Split | Hotel | Split for Maplefield Consulting | Split amount: $40.00 CAD\n", screen);
            // The summary counts the dinner once, not again through its splits.
            phone.Tap("ic_summary");
            Assert.Contains("Report total\n  $100.00 CAD", phone.Screen());
        }

        [Fact]
        public void CopySplit_PutsTheSameAllocationOnThePickedExpense()
        {
            using var phone = app.SignedIn(Casey, "Morgan2024");
            phone.Tap("My Reports");
            phone.Tap("Ottawa training");
            phone.Menu("Menu");
            phone.Tap("Select");
            // Selecting both children of the 300.00 hotel picks the allocation to copy. The target
            // list offers the unsplit 50.00 expense but not the source expense.
            phone.Tap("Split for Northwind Foods");
            phone.Tap("Split for Prairie Grain Co-op");
            phone.Tap("Copy split");
            Assert.Contains("Staples | Report total: $50.00", phone.Screen());
            Assert.DoesNotContain("Royal York Hotel", phone.Screen());
            phone.Tap("Staples");
            phone.Menu("Save");
            phone.Tap("Copy");

            // The copy keeps the source shares: 180/300 = 60% and 120/300 = 40% of 50.00 give
            // 30.00 and 20.00, with the source children's categories and billable sources.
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
            // This report starts empty, so every row later read for ReportID 6003 is one of the
            // two entries made here.
            phone.Tap("Cash Advance");
            phone.Type("Amount issued", "500.00");
            phone.Menu("Save");
            phone.Menu("Menu");
            phone.Tap("Cash Advance Return");
            // Before an amount is typed, the whole 500.00 issued remains; typing 120.00 brings it
            // to 380.00.
            Assert.Contains("Cash advance remaining\n  $500.00", phone.Screen());
            phone.Type("Amount returned", "120.00");
            Assert.Contains("Cash advance remaining\n  $380.00", phone.Screen());
            phone.Menu("Save");

            var stored = Expenses("ReportID = 6003");
            Assert.All(stored, e => Assert.True((bool)e["IsCashAdvance"]));
            // The return is stored negative in both Total and ReceiptTotal, so 500.00 + (−120.00)
            // = 380.00.
            Assert.Equal(new[] { 500.00m, -120.00m }, stored.Select(e => e.Field<decimal>("Total")));
            Assert.Equal(new[] { 500.00m, -120.00m }, stored.Select(e => e.Field<decimal>("ReceiptTotal")));
            var screen = phone.Screen();
            Assert.Contains("| Cash advance | " + System.DateTime.Today.ToString("MMMM d, yyyy") + " | Amount: $500.00 CAD", screen);
            Assert.Contains("| Cash advance return | " + System.DateTime.Today.ToString("MMMM d, yyyy") + " | Amount: -$120.00 CAD", screen);

            // The summary keeps the advances apart from the expenses, signed.
            phone.Tap("ic_summary");
            // With no ordinary expenses the report total is 0.00, while the advances net to
            // 380.00, which is shown as due to the company.
            Assert.Contains("Report total\n  $0.00 CAD\n  Cash advance\n  $380.00 CAD", phone.Screen());
            Assert.Contains("Due to company\n  $380.00 CAD", phone.Screen());

            // The company lets single items be submitted; the advance's approver shows since when.
            phone.Tap("ic_list");
            phone.Menu("Menu");
            phone.Tap("Select");
            phone.Tap("Cash advance");
            phone.Tap("Submit Cash Advance");
            phone.Tap("Submit");
            phone.Tap("Cash advance");
            Assert.Contains("Submitted", phone.Screen());
            Assert.Contains("Approvers\n  Anna Berg\n  " + System.DateTime.Today.ToString("MMMM d, yyyy"), phone.Screen());
            phone.Back();

            // Reopened, the return shows its amount without the sign.
            phone.Tap("Cash advance return");
            Assert.Contains("Amount returned\n  input \"\": $120.00", phone.Screen());
        }
    }
}
