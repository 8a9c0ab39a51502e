/*
 * Drives the receipt wallet through a signed-in phone over the shared app data. The wallet counts
 * flagged receipts, and the verify page shows one receipt beside its scored card charge. Each
 * Verify Match joins the rows and moves on to the next pair. Row reads seeded and created rows
 * straight from the server tables to check the joins.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using ObviLin.Server;
using telleNor;
using Xunit;

namespace ObviLin.Tests
{
    /// <summary>
    /// The shared collection gives every test here the same AppFixture, so rows written by one test
    /// stay for the others.
    /// </summary>
    [Collection("app")]
    public class MatchTests
    {
        const string Robin = "robin.vale@maplefield.example";
        readonly AppFixture app;

        public MatchTests(AppFixture app) => this.app = app;

        /// <summary>
        /// Indexes the first match, so a missing ID throws instead of returning null.
        /// </summary>
        DataRow Row(string table, long id) => app.Table(table).Select("ID = " + id)[0];

        [Fact]
        public void Wallet_FlagsReceiptsAndVerifyingJoinsEachPairIntoOneExpense()
        {
            using var phone = app.SignedIn(Robin, "Vale2024");
            phone.Tap("Receipt Wallet");
            Assert.Contains("2 possible matches to verify", phone.Screen());

            phone.Tap("2 possible matches to verify");
            var screen = phone.Screen();
            Assert.StartsWith("== VerifyMatchPage", screen);
            Assert.Contains("Lakeview Inn", screen);
            Assert.Contains("LAKEVIEW INN\n  May 6, 2025\n  $312.40 CAD", screen);
            Assert.Contains("100%", screen);

            // The receipt, the card charge and the booking become one expense; the page goes on
            // to the euro receipt, whose card charge in dollars it scored through the rates.
            phone.Tap("Verify Match");
            screen = phone.Screen();
            Assert.Contains("Brasserie Lyon", screen);
            Assert.Contains("BRASSERIE LYON\n  May 8, 2025\n  $176.40 CAD", screen);
            Assert.Contains("100%", screen);
            // The file, the card transaction and the travel booking with id 9001 must all point to
            // the one new expense.
            long expenseID = (long)Row("Files", 9001)["ExpenseID"];
            Assert.Equal(expenseID, (long)Row("Transactions", 9001)["ExpenseID"]);
            Assert.Equal(expenseID, (long)Row("Travel", 9001)["ExpenseID"]);
            var expense = Row("Expenses", expenseID);
            Assert.Equal(9001L, expense["ReportID"]);
            Assert.Equal("Lakeview Inn", expense["VendorTitle"]);
            Assert.Equal(312.40m, expense["Total"]);

            phone.Back();
            // The verified pair drops out of the count.
            Assert.Contains("1 possible match to verify", phone.Screen());

            phone.Tap("1 possible match to verify");
            phone.Tap("Verify Match");
            screen = phone.Screen();
            // After the last pair the page returns to the wallet, with no count line left.
            Assert.StartsWith("== ReceiptWalletPage", screen);
            Assert.DoesNotContain("possible match", screen);
            var euro = Row("Expenses", (long)Row("Files", 9002)["ExpenseID"]);
            Assert.Equal(euro["ID"], Row("Transactions", 9002)["ExpenseID"]);
            Assert.Equal(3L, euro["CurrencyID"]);
            Assert.Equal(120m, euro["ReceiptTotal"]);
            // The expense keeps the receipt's own amount in ReceiptTotal and the card's amount in
            // Total: 120 against 176.40.
            Assert.Equal(176.40m, euro["Total"]);
        }
    }
}
