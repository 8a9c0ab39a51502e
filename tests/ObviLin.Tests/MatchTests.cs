using System.Collections.Generic;
using System.Data;
using System.Linq;
using ObviLin.Server;
using telleNor;
using Xunit;

namespace ObviLin.Tests
{
    [Collection("app")]
    public class MatchTests
    {
        const string Robin = "robin.vale@maplefield.example";
        readonly AppFixture app;

        public MatchTests(AppFixture app) => this.app = app;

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
            long expenseID = (long)Row("Files", 9001)["ExpenseID"];
            Assert.Equal(expenseID, (long)Row("Transactions", 9001)["ExpenseID"]);
            Assert.Equal(expenseID, (long)Row("Travel", 9001)["ExpenseID"]);
            var expense = Row("Expenses", expenseID);
            Assert.Equal(9001L, expense["ReportID"]);
            Assert.Equal("Lakeview Inn", expense["VendorTitle"]);
            Assert.Equal(312.40m, expense["Total"]);

            phone.Back();
            Assert.Contains("1 possible match to verify", phone.Screen());

            phone.Tap("1 possible match to verify");
            phone.Tap("Verify Match");
            screen = phone.Screen();
            Assert.StartsWith("== ReceiptWalletPage", screen);
            Assert.DoesNotContain("possible match", screen);
            var euro = Row("Expenses", (long)Row("Files", 9002)["ExpenseID"]);
            Assert.Equal(euro["ID"], Row("Transactions", 9002)["ExpenseID"]);
            Assert.Equal(3L, euro["CurrencyID"]);
            Assert.Equal(120m, euro["ReceiptTotal"]);
            Assert.Equal(176.40m, euro["Total"]);
        }
    }

    /// <summary>
    /// The matching operations on a store of their own, without the app.
    /// </summary>
    public class MatchRuleTests
    {
        readonly Store store = new Store();
        readonly MainService main;
        readonly string token;

        public MatchRuleTests()
        {
            main = new MainService(store);
            token = store.NewToken(store.UserByID(9000));
        }

        DataSet PossibleMatches(string type, params long[] ids) => main.emGet_PossibleMatches(token, 9000, ids.ToList(), type);

        [Fact]
        public void PossibleMatches_GiveTheLatestRatesSoAnotherCurrencyScores()
        {
            var ds = PossibleMatches("Transaction", 9002);
            Assert.Equal(1.38m, ds.Tables["ExchangeRates"].Select("FromCurrencyCode = 'USD' AND ToCurrencyCode = 'CAD'").Single()["ExchangeRate"]);

            // The dollar charge against the euro receipt, through the dollar-to-euro rate.
            MatchScoring.FlagPossibleMatches(ds, 0.6m);
            Assert.True((bool)ds.Tables["Selection"].Rows[0]["PossibleMatches"]);
            MatchScoring.UpdateMatchScores(ds.Tables["Selection"].Rows[0], ds);
            Assert.True((decimal)ds.Tables["Items"].Select("FileID = 9002").Single()["MatchScore"] > 0.95m);
            Assert.True((decimal)ds.Tables["Items"].Select("FileID = 9001").Single()["MatchScore"] < 0.6m);
        }

        [Fact]
        public void Match_JoinsOnceAndMatchedItemsNoLongerComeBack()
        {
            var reply = main.emMatch(token, 9000, 9001, null, 0, 9002, 9002, 0, null);
            var expense = reply.Tables["Expenses"].Rows[0];
            long id = (long)expense["ID"];
            Assert.Equal("EUR", expense["CurrencyCode"]);
            Assert.Equal(120m, expense["ReceiptTotal"]);
            Assert.Equal(1.47m, expense["ExchangeRate"]);
            Assert.Equal(176.40m, expense["Total"]);
            Assert.Equal("Halifax client visit", reply.Tables["Report"].Rows[0]["ReportTitle"]);

            var ds = PossibleMatches("File", 9001, 9002);
            Assert.Equal(9001L, ds.Tables["Selection"].Rows.Cast<DataRow>().Single()["FileID"]);
            Assert.Empty(ds.Tables["Items"].Select("TransactionID = 9002"));
            // The new expense still takes receipts, but no second card charge.
            Assert.Single(ds.Tables["Items"].Select("ExpenseID = " + id));
            Assert.Empty(PossibleMatches("Transaction", 9003).Tables["Items"].Select("ExpenseID = " + id));

            var fault = Assert.Throws<SoapFault>(() => main.emMatch(token, 9000, 9001, null, 0, 9002, 0, 0, null));
            Assert.Contains("already matched", fault.Message);
        }

        [Fact]
        public void Match_IntoAnExpenseKeepsItAndRefusesASecondCardCharge()
        {
            var expense = main.emMatch(token, 9000, 0, null, 9001, 9003, 0, 0, null).Tables["Expenses"].Rows[0];
            Assert.Equal(9001L, expense["ID"]);
            Assert.Equal("Harbourfront Taxi", expense["VendorTitle"]);
            Assert.Equal(9001L, store["Transactions"].Select("ID = 9003")[0]["ExpenseID"]);

            Assert.Throws<SoapFault>(() => main.emMatch(token, 9000, 0, null, 9001, 9001, 0, 0, null));
            Assert.Equal(0L, store["Transactions"].Select("ID = 9001")[0]["ExpenseID"]);
        }
    }
}
