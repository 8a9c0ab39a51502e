/*
 * Plays the report flows through signed-in phones over the shared seeded data. An author creates,
 * submits, deletes and edits reports, and approvers approve or decline them. Each step is checked
 * twice: on the rendered screen, and in the server tables, where Report and Expense look rows up
 * by ID. Screen writes every screen it reads to the test output, so a failed Contains can be
 * checked against what the phone showed. The tests share one app, so seeded reports changed by one
 * test stay changed for the rest.
 */
using System.Data;
using System.Linq;
using ObviLin.Device;
using ObviLin.Server;
using Xunit;
using Xunit.Abstractions;

namespace ObviLin.Tests
{
    /// <summary>
    /// My reports, report detail and submission, approval (J16, J17, J18): Jo Reyes authors,
    /// Max Olsen approves; Tess Amari approves Kai Dunn's reports (seed.reports.json).
    /// </summary>
    [Collection("app")]
    public class ReportTests
    {
        const string Jo = "jo.reyes@maplefield.example";
        const string Max = "max.olsen@maplefield.example";
        readonly AppFixture app;
        /// <summary>
        /// xUnit's per-test output sink, written by Screen.
        /// </summary>
        readonly ITestOutputHelper output;

        public ReportTests(AppFixture app, ITestOutputHelper output)
        {
            this.app = app;
            this.output = output;
        }

        /// <summary>
        /// Indexes the first row with the ID, so a missing ID throws.
        /// </summary>
        DataRow Report(long id) => app.Table("Reports").Select("ID = " + id)[0];

        DataRow Expense(long id) => app.Table("Expenses").Select("ID = " + id)[0];

        string Screen(Phone phone)
        {
            var screen = phone.Screen();
            output.WriteLine(screen);
            return screen;
        }

        [Fact]
        public void CreateAReportAndSubmitOne()
        {
            using var phone = app.SignedIn(Jo, "Reyes2024");
            phone.Tap("My Reports");
            phone.Menu("Menu");
            phone.Tap("New Report");
            phone.Type("Name", "Toronto sales trip");
            phone.Type("Client", "Northwind");
            // Saving a new report returns to the list.
            phone.Menu("Save");

            var screen = Screen(phone);
            Assert.StartsWith("== MyReportPage", screen);
            Assert.Contains("Toronto sales trip Jo Reyes", screen);
            var created = app.Table("Reports").Select("ReportTitle = 'Toronto sales trip'").Single();
            // The report belongs to the signed-in author and starts at status 0.
            Assert.Equal(7001L, created["AuthorUserID"]);
            Assert.Equal(0, created["Status"]);
            // The Client field is stored as a field value of the new report, not on the report
            // row.
            Assert.Equal("Northwind", app.Table("ReportFieldValues").Select("ReportID = " + created["ID"] + " AND FieldID = 7001").Single()["ValueText"]);

            // A seeded report is then opened and submitted.
            phone.Tap("Ottawa workshop");
            phone.Tap("tab 2");
            // The second tab shows the report total.
            Assert.Contains("Report total\n  $107.50 CAD", Screen(phone));
            phone.Menu("Menu");
            phone.Tap("Submit report");
            phone.Tap("Submit");

            screen = Screen(phone);
            Assert.StartsWith("== MyReportPage", screen);
            // The submitted report leaves the open list and appears under Submitted.
            Assert.DoesNotContain("Ottawa workshop", screen);
            phone.Menu("Menu");
            phone.Tap("Submitted");
            Assert.Contains("Ottawa workshop Jo Reyes", Screen(phone));
            // Submitting moves the report to status 1 and its expense to state 5.
            Assert.Equal(1, Report(7001)["Status"]);
            Assert.Equal(5, Expense(7002)["ExpenseState"]);
        }

        [Fact]
        public void AReportSwipedAwayAfterAReload_IsDeleted_AndOneTapOfSelectFollowsADelete()
        {
            using var phone = app.SignedIn(Jo, "Reyes2024");
            phone.Tap("My Reports");
            // Two reports are created, so one is left after the first delete.
            foreach (var title in new[] { "Banff offsite", "Jasper retreat" })
            {
                phone.Menu("Menu");
                phone.Tap("New Report");
                phone.Type("Name", title);
                phone.Menu("Save");
            }
            // True swipes left, which offers Delete.
            phone.Swipe("Banff offsite", true);
            phone.Tap("Delete");
            Assert.DoesNotContain("Banff offsite", Screen(phone));
            // The report is gone from the server table, not only hidden.
            Assert.Empty(app.Table("Reports").Select("ReportTitle = 'Banff offsite'"));

            phone.Menu("Menu");
            phone.Tap("Select");
            phone.Tap("Jasper retreat");
            phone.Tap("Delete");
            phone.Tap("Delete");
            // After a delete from selection mode, one tap of Select must enter selection again,
            // shown by its Select all action.
            phone.Menu("Menu");
            phone.Tap("Select");
            Assert.Contains("Select all", Screen(phone));
        }

        [Fact]
        public void ApproveAReport_MovesItToTheApprovedHistory()
        {
            using var phone = app.SignedIn(Max, "Olsen2024");
            phone.Tap("Approve Reports");
            Assert.Contains("Quebec City offsite", Screen(phone));
            phone.Tap("Quebec City offsite");
            // The expense read-only: its approver since it was sent, and a translation of its text.
            phone.Tap("Chateau Frontenac");
            Assert.Contains("Approvers\n  Max Olsen\n  April 3, 2025", Screen(phone));
            // The globe translates the description, which is shown beside its original.
            phone.Tap("globe");
            Assert.Contains("Une nuit au château / [French] Une nuit au château", Screen(phone));
            phone.Back();
            phone.Menu("Menu");
            phone.Tap("Approve report");
            phone.Tap("Approve");

            var screen = Screen(phone);
            Assert.StartsWith("== ApproveReportPage", screen);
            Assert.DoesNotContain("Quebec City offsite", screen);
            // Approval moves the report to status 2 and its expense to state 3.
            Assert.Equal(2, Report(7002)["Status"]);
            Assert.Equal(3, Expense(7003)["ExpenseState"]);
            // Approved reports are reached from the More menu.
            phone.Menu("More");
            phone.Tap("Approved reports");
            screen = Screen(phone);
            Assert.StartsWith("== ApprovedReportPage", screen);
            Assert.Contains("Quebec City offsite", screen);
        }

        [Fact]
        public void ApproveSelectedReports_LeavesNoApproveActionBehind()
        {
            // A second approver, whose queue holds two seeded reports.
            using var phone = app.SignedIn("tess.amari@maplefield.example", "Amari2024");
            phone.Tap("Approve Reports");
            phone.Menu("More");
            phone.Tap("Select");
            phone.Tap("Calgary trade show");
            phone.Tap("Winnipeg site visit");
            phone.Tap("Approve Report");
            phone.Tap("Approve");

            var screen = Screen(phone);
            Assert.DoesNotContain("Calgary trade show", screen);
            // With both reports approved, no Approve Report action is left on the screen.
            Assert.DoesNotContain("\n  Approve Report\n", screen);
            Assert.Equal(2, Report(7005)["Status"]);
            Assert.Equal(2, Report(7006)["Status"]);
        }

        [Fact]
        public void DeclineExpenses_NeedsAReasonAndSendsThemBackToTheAuthorWithIt()
        {
            using (var phone = app.SignedIn(Max, "Olsen2024"))
            {
                phone.Tap("Approve Reports");
                phone.Tap("Halifax visit");
                // In approve mode a right swipe (ItemTouchHelper.Right) declines the expense.
                phone.Swipe("Porter Airlines", false);
                phone.Tap("Decline");
                // Declining without a reason only shows the prompt, and the expense keeps state 5.
                Assert.Contains("Please give a reason for declining.", Screen(phone));
                Assert.Equal(5, Expense(7004)["ExpenseState"]);

                phone.Tap("OK");
                phone.Menu("Menu");
                phone.Tap("Select");
                // Both expenses are selected and declined together with one reason.
                phone.Tap("Porter Airlines");
                phone.Tap("The Bicycle Thief");
                phone.Tap("Decline expense");
                phone.Type("Reason", "No boarding pass");
                phone.Tap("Decline");
                Assert.StartsWith("== ApproveReportPage", Screen(phone));
            }
            // Declining sends the report back to status 0.
            Assert.Equal(0, Report(7003)["Status"]);

            using var jo = app.SignedIn(Jo, "Reyes2024");
            jo.Tap("My Reports");
            jo.Tap("Halifax visit");
            // The author sees the declined expense marked in the report.
            Assert.Contains("The Bicycle Thief | Amount: $48.20 CAD | Declined", Screen(jo));
            jo.Tap("Porter Airlines");
            jo.Menu("Menu");
            jo.Tap("Comments");
            Assert.Contains("Max Olsen", Screen(jo));
            // The reason shows as a comment from the approver.
            Assert.Contains("| No boarding pass", Screen(jo));
            jo.Back();
            jo.Type("Description", "Flight to Halifax and back");
            jo.Menu("Save");
            // The declined expense can be edited again: the description changes and the vendor
            // stays.
            Assert.Equal("Flight to Halifax and back", Expense(7004)["Description"]);
            Assert.Equal("Porter Airlines", Expense(7004)["VendorTitle"]);
        }

        [Fact]
        public void ReadOnlyExpense_ListsItsAttendees()
        {
            // The attendee link is added straight to the shared server table before signing in, so
            // the screen reads it from there.
            app.Table("ExpenseAttendees").Rows.Add(7005L, 5101L);
            using var phone = app.SignedIn(Max, "Olsen2024");
            phone.Tap("Approve Reports");
            phone.Tap("Halifax visit");
            phone.Tap("The Bicycle Thief");

            var screen = Screen(phone);
            Assert.StartsWith("== ViewExpensePage", screen);
            Assert.Contains("Attendees\n  Maria Lopez\n", screen);
        }
    }
}
