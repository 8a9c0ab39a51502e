/*
 * Runs card-transaction flows as seeded users and checks the server rows behind them. Marking a
 * transaction personal sends it to the trash, and Restore brings it back. A swipe files a
 * transaction as an expense in a chosen report. Bank linking goes through its intro, a template
 * rename, removal and per-user authorisation. Row reads one row by ID from any fixture table and
 * indexes the first match, so it throws when none exists.
 */
using System;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using ObviLin.Server;
using Xunit;

namespace ObviLin.Tests
{
    [Collection("app")]
    public class TransactionTests
    {
        const string Dana = "dana.cole@maplefield.example";
        const string Rosa = "rosa.lind@larkspur.example";
        readonly AppFixture app;

        public TransactionTests(AppFixture app) => this.app = app;

        DataRow Row(string table, long id) => app.Table(table).Select("ID = " + id)[0];

        [Fact]
        public void MarkPersonal_MovesTheTransactionToTheTrash_AndRestoreBringsItBack()
        {
            using var phone = app.SignedIn(Dana, "Cole2024");
            phone.Tap("My Transactions");
            phone.Menu("Menu");
            phone.Tap("Select");
            phone.Tap("SHELL CANADA");
            phone.Tap("Personal expense");

            Assert.StartsWith("== MyTransactionPage: My Transactions", phone.Screen());
            Assert.DoesNotContain("SHELL CANADA", phone.Screen());
            // TransactionType 1 marks the row personal; Restore later sets it back to 0.
            Assert.Equal(1, Row("Transactions", 10001)["TransactionType"]);

            phone.Menu("Menu");
            phone.Tap("Trash");
            Assert.StartsWith("== MyTransactionPage: Trash", phone.Screen());
            // In the trash the row shows as Personal with its total instead of the merchant, so it
            // is selected by total.
            Assert.Contains("Personal | Total: $64.10 CAD", phone.Screen());
            phone.Menu("Menu");
            phone.Tap("Select");
            phone.Tap("Total: $64.10 CAD");
            phone.Tap("Restore");
            phone.Back();

            Assert.Contains("SHELL CANADA | Total: $64.10 CAD", phone.Screen());
            Assert.Equal(0, Row("Transactions", 10001)["TransactionType"]);

            // Restore by tapping the row in the trash.
            phone.Menu("Menu");
            phone.Tap("Trash");
            // This time the row is tapped directly, without entering select mode first.
            phone.Tap("Total: $11.99 CAD");
            phone.Tap("Restore");
            phone.Back();
            Assert.Contains("SPOTIFY | Total: $11.99 CAD", phone.Screen());
        }

        [Fact]
        public void SwipeToReport_CreatesTheExpenseFromTheTransaction()
        {
            using var phone = app.SignedIn(Dana, "Cole2024");
            phone.Tap("My Transactions");
            // Swiping with false opens the report picker; the chosen report gets the expense, and
            // the transaction leaves the list.
            phone.Swipe("FAIRMONT HOTEL MACDONALD", false);
            phone.Tap("Edmonton site visit");

            Assert.Contains("Added to report", phone.Screen());
            Assert.DoesNotContain("FAIRMONT", phone.Screen());
            // The transaction row now holds the new expense's ID, and the expense takes its vendor
            // and amount from the transaction.
            long expenseID = (long)Row("Transactions", 10003)["ExpenseID"];
            var expense = Row("Expenses", expenseID);
            Assert.Equal(10001L, expense["ReportID"]);
            Assert.Equal("FAIRMONT HOTEL MACDONALD", expense["VendorTitle"]);
            Assert.Equal(412.00m, expense["Total"]);
        }

        [Fact]
        public void LinkBank_ThroughTheIntro_ThenEditItsTemplateRemoveIt_AndAuthorizeAUser()
        {
            using var phone = app.SignedIn(Rosa, "Lind2024");
            phone.Tap("My Transactions");
            // The first tap shows the per-user charge; the second confirms enabling for all users.
            phone.Tap("Enable for all users");
            Assert.Contains("Bank linking costs CAD 2.00", phone.Screen());
            phone.Tap("Enable for all users");
            phone.Tap("Go to My Transactions");
            // Opening the exit link leaves the flow without linking, so no Plaid row is made.
            phone.Open("obvilin://plaidlinkexit");
            Assert.Contains("No bank linked yet.", phone.Screen());
            Assert.Empty(app.Table("Plaid").Select("UserID = 10002"));

            // The link page's own request for the user's first account completes the flow.
            phone.Tap("Link a bank or card");
            // The regex takes the page address as the first run of non-space characters after
            // "web: ".
            phone.Open(Regex.Match(phone.Screen(), "web: (\\S+)").Groups[1].Value + "&Account=10001");

            Assert.Contains("Harbour Savings Bank | Business Visa ****4821", phone.Screen());
            // Completing a link also turns on PlaidEnabled for the company.
            Assert.True((bool)Row("Companies", 10000)["PlaidEnabled"]);

            phone.Tap("Harbour Savings Bank");
            phone.Type("Template name", "Fleet fuel card");
            phone.Menu("Done");
            Assert.StartsWith("== LinkBankPage", phone.Screen());
            // Renaming the template updates the one link row; Single fails if the edit added a
            // second row.
            var link = app.Table("Plaid").Select("UserID = 10002").Single();
            Assert.Equal("Fleet fuel card", link["TemplateName"]);
            phone.Tap("Harbour Savings Bank");
            Assert.Contains("Fleet fuel card", phone.Screen());
            phone.Back();

            // Swiping with true reveals Delete, which removes the link row.
            phone.Swipe("Harbour Savings Bank", true);
            phone.Tap("Delete");
            Assert.DoesNotContain("Harbour Savings Bank", phone.Screen());
            Assert.Empty(app.Table("Plaid").Select("UserID = 10002"));

            phone.Menu("Menu");
            phone.Tap("Authorizing users");
            phone.Tap("Ivan Petrov");
            // Tapping a user switches them on and sets AllowPlaid on their PlaidAuthoring row.
            Assert.Contains("- (on)  | Ivan Petrov", phone.Screen());
            Assert.True((bool)Row("PlaidAuthoring", 10001)["AllowPlaid"]);
        }
    }
}
