/*
 * Checks MatchScoring against small in-memory tables. GetMatchScore is called directly to pin down
 * the weighted date, vendor and total parts and the currency guess. The DataSet-level calls run on
 * a set built with the table and column names they read. Score returns the ref outputs as a tuple,
 * so each assertion can pick one part. Possible and Add build a Selection row and an Items row
 * that FlagPossibleMatches and UpdateMatchScores score against each other. Expected values are
 * written as the formula they should equal, and Near compares them to four decimal places.
 */
using System;
using System.Data;
using telleNor;
using Xunit;

namespace ObviLin.Tests
{
    public class MatchScoringTests
    {
        /// <summary>
        /// Fixed reference day; the scores depend only on gaps from it.
        /// </summary>
        static readonly DateTime Day = new DateTime(2026, 3, 10);

        /// <summary>
        /// Builds the rate table in the shape the scoring reads: one row per from-to pair, each
        /// with a precision of 2. With no rows it gives an empty table, which Score uses when a
        /// test passes no rates.
        /// </summary>
        static DataTable Rates(params (string from, string to, decimal rate)[] rows)
        {
            var t = new DataTable("ExchangeRates");
            t.Columns.Add("FromCurrencyCode", typeof(string));
            t.Columns.Add("ToCurrencyCode", typeof(string));
            t.Columns.Add("ExchangeRate", typeof(decimal));
            t.Columns.Add("DecimalPrecision", typeof(int));
            foreach (var r in rows)
                t.Rows.Add(r.from, r.to, r.rate, 2);
            return t;
        }

        /// <summary>
        /// Runs GetMatchScore with fresh outputs. The guess starts as DBNull, so a test can tell
        /// whether a currency was guessed, and the three part scores start at 0.
        /// </summary>
        static (decimal score, decimal date, decimal vendor, decimal total, object guess) Score(
            object date1, object vendor1, object total1, object cur1,
            object date2, object vendor2, object total2, object cur2, DataTable rates = null)
        {
            object guess = DBNull.Value;
            decimal d = 0, v = 0, t = 0;
            decimal s = MatchScoring.GetMatchScore(date1, vendor1, total1, cur1, date2, vendor2, total2, cur2,
                rates ?? Rates(), ref guess, ref d, ref v, ref t);
            return (s, d, v, t, guess);
        }

        /// <summary>
        /// Compares as double to four decimal places, since the expected values come from Math.Pow.
        /// </summary>
        static void Near(double expected, decimal actual) => Assert.Equal(expected, (double)actual, 4);

        [Fact]
        public void Score_IsWeightedDateVendorTotal()
        {
            Assert.Equal(1m, Score(Day, "Acme", 50m, "USD", Day, "Acme", 50m, "USD").score);

            // Worked case: one day apart gives (1 - 1/7)^4.5, and one letter of four differing
            // gives 0.75. For the total, 100 against 102 differs by 2 of the larger 102, raised to
            // the 50th power.
            var r = Score(Day, "acme", 100m, "USD", Day.AddDays(1), "acne", 102m, "USD");
            Near(Math.Pow(6.0 / 7, 4.5), r.date);
            Near(0.75, r.vendor);
            Near(Math.Pow(1 - 2.0 / 102, 50), r.total);
            // The weights 0.40, 0.15 and 0.45 sum to 1, so identical records score exactly 1, as
            // the first assertion shows.
            Near(0.40 * (double)r.date + 0.15 * (double)r.vendor + 0.45 * (double)r.total, r.score);

            // A missing part contributes nothing.
            var noDate = Score(DBNull.Value, "Acme", 50m, "USD", Day, "Acme", 50m, "USD");
            Assert.Equal(0m, noDate.date);
            // With the date part at 0, the rest add up to 0.15 + 0.45.
            Near(0.60, noDate.score);
        }

        [Fact]
        public void DateScore_FallsWithTheGapAndEndsAtSevenDays()
        {
            // Half a day counts as 0.5 of a day, and a gap backwards scores the same as forwards:
            // three days earlier gives (4/7)^4.5.
            Near(Math.Pow(6.5 / 7, 4.5), Score(Day, DBNull.Value, DBNull.Value, DBNull.Value, Day.AddHours(12), DBNull.Value, DBNull.Value, DBNull.Value).date);
            Near(Math.Pow(4.0 / 7, 4.5), Score(Day, DBNull.Value, DBNull.Value, DBNull.Value, Day.AddDays(-3), DBNull.Value, DBNull.Value, DBNull.Value).date);
            // At seven days the base reaches 0, so the part is 0 and not negative.
            Assert.Equal(0m, Score(Day, DBNull.Value, DBNull.Value, DBNull.Value, Day.AddDays(7), DBNull.Value, DBNull.Value, DBNull.Value).date);
        }

        [Fact]
        public void VendorScore_EditDistanceTranspositionAndLongPrefix()
        {
            // Only the vendors are set, so every other part is DBNull and only the vendor output
            // is read.
            decimal Vendor(string a, string b) => Score(DBNull.Value, a, DBNull.Value, DBNull.Value, DBNull.Value, b, DBNull.Value, DBNull.Value).vendor;

            // Case is ignored.
            Assert.Equal(1m, Vendor("ACME", "acme"));
            Near(0.75, Vendor("acme", "acne"));
            // An adjacent transposition counts as one edit.
            Near(0.75, Vendor("abcd", "abdc"));
            // Three edits over three letters leave nothing.
            Assert.Equal(0m, Vendor("abc", "xyz"));
            // A shared prefix of five letters or more lifts the score: the whole short name here.
            Near(1.0, Vendor("Starbucks Coffee", "Starbucks"));
        }

        [Fact]
        public void TotalScore_SameCurrency()
        {
            // Both records are in the same currency, so no rate is needed and the empty rate table
            // is enough.
            decimal Total(object a, object b) => Score(DBNull.Value, DBNull.Value, a, "USD", DBNull.Value, DBNull.Value, b, "USD").total;

            Assert.Equal(1m, Total(-40m, -40m));
            // Being 2 off 100 gives (1 - 0.02)^50, about 0.364.
            Near(Math.Pow(0.98, 50), Total(98m, 100m));
            // A 20 percent gap is expected to give exactly 0, not the tiny power 0.8^50.
            Assert.Equal(0m, Total(80m, 100m));
            // Opposite signs and two zero totals both score 0, while equal negative totals score
            // 1.
            Assert.Equal(0m, Total(-50m, 50m));
            Assert.Equal(0m, Total(0m, 0m));
        }

        [Fact]
        public void TotalScore_OtherCurrencyGoesThroughExchangeRates()
        {
            // Rates are looked up from the first record's currency, and CAD has two targets to
            // choose between.
            var rates = Rates(("CAD", "USD", 1.25m), ("CAD", "EUR", 0.70m), ("GBP", "USD", 1.10m));

            // The second record has no currency: the target of the closest rate from the first one's currency is guessed.
            var guessed = Score(DBNull.Value, DBNull.Value, 100m, "CAD", DBNull.Value, DBNull.Value, 125m, DBNull.Value, rates);
            // 125 / 100 implies 1.25, which matches the CAD to USD rate exactly, so USD is guessed
            // and the total part is 1.
            Assert.Equal("USD", guessed.guess);
            Assert.Equal(1m, guessed.total);

            // No rate within 0.2 of the implied one: no guess, no score.
            var none = Score(DBNull.Value, DBNull.Value, 100m, "CAD", DBNull.Value, DBNull.Value, 300m, DBNull.Value, rates);
            // 300 / 100 implies 3.0, far from both 1.25 and 0.70.
            Assert.Equal(0m, none.total);
            Assert.Equal(DBNull.Value, none.guess);

            // Both currencies known: the pair's own rate converts the second total.
            Near(Math.Pow(1 - 2.5 / 100, 50), Score(DBNull.Value, DBNull.Value, 100m, "CAD", DBNull.Value, DBNull.Value, 121.875m, "USD", rates).total);

            // Equal amounts: same currency when the second has none, never a match across two known currencies.
            var same = Score(DBNull.Value, DBNull.Value, 60m, "GBP", DBNull.Value, DBNull.Value, 60m, DBNull.Value, rates);
            // Equal amounts need no rate, so the guess is the first record's own currency.
            Assert.Equal(1m, same.total);
            Assert.Equal("GBP", same.guess);
            // With both currencies known, the GBP to USD rate turns 60 into 66, which the test
            // expects to score 0.
            Assert.Equal(0m, Score(DBNull.Value, DBNull.Value, 60m, "GBP", DBNull.Value, DBNull.Value, 60m, "USD", rates).total);
        }

        /// <summary>
        /// Builds the DataSet that the DataSet-level calls read. Selection rows carry
        /// PossibleMatches, and Items rows carry MatchScore and GuessedCurrencyCode. Both tables
        /// share the four id columns and the compared fields, and a one-rate ExchangeRates table is
        /// added.
        /// </summary>
        static DataSet Possible()
        {
            var ds = new DataSet();
            foreach (var name in new[] { "Selection", "Items" })
            {
                var t = ds.Tables.Add(name);
                foreach (var c in new[] { "ExpenseID", "TransactionID", "FileID", "TravelID" })
                    t.Columns.Add(c, typeof(long));
                t.Columns.Add("DateIncurred", typeof(DateTime));
                t.Columns.Add("Vendor", typeof(string));
                t.Columns.Add("Total", typeof(decimal));
                t.Columns.Add("CurrencyCode", typeof(string));
                t.Columns.Add(name == "Items" ? "MatchScore" : "PossibleMatches", name == "Items" ? typeof(decimal) : typeof(bool));
                if (name == "Items")
                    t.Columns.Add("GuessedCurrencyCode", typeof(string));
            }
            ds.Tables.Add(Rates(("CAD", "USD", 1.25m)));
            return ds;
        }

        /// <summary>
        /// Sets only one id column, to 1; the other id columns stay DBNull, and that is what tells
        /// a receipt from a transaction here.
        /// </summary>
        static DataRow Add(DataTable t, string idColumn, DateTime date, string vendor, decimal total, object currency)
        {
            var r = t.NewRow();
            r[idColumn] = 1L;
            r["DateIncurred"] = date;
            r["Vendor"] = vendor;
            r["Total"] = total;
            r["CurrencyCode"] = currency;
            t.Rows.Add(r);
            return r;
        }

        [Fact]
        public void FlagPossibleMatches_UsesTheMinimumAndSkipsRecordsOfTheSameKind()
        {
            var ds = Possible();
            // A receipt (FileID) in the selection, against a card transaction (TransactionID) one
            // day later with the same total and currency.
            var receipt = Add(ds.Tables["Selection"], "FileID", Day, "Café Rouge", 42m, "USD");
            var transaction = Add(ds.Tables["Items"], "TransactionID", Day.AddDays(1), "Cafe Rouge", 42m, "USD");

            // Date 0.40 x 0.49997 + total 0.45 = 0.64997; the vendor, equal once diacritics are
            // dropped, adds 0.15 only when that can still reach the minimum.
            MatchScoring.FlagPossibleMatches(ds, 0.79m);
            Assert.True((bool)receipt["PossibleMatches"]);
            // With the vendor part added, the score is about 0.7997, just under 0.80, so raising
            // the minimum by one hundredth clears the flag.
            MatchScoring.FlagPossibleMatches(ds, 0.80m);
            Assert.False((bool)receipt["PossibleMatches"]);

            // Two receipts are never matched with each other.
            transaction["TransactionID"] = DBNull.Value;
            // Moving the id to FileID turns the item into a second receipt, so even a 0.5 minimum
            // flags nothing.
            transaction["FileID"] = 2L;
            MatchScoring.FlagPossibleMatches(ds, 0.5m);
            Assert.False((bool)receipt["PossibleMatches"]);
        }

        [Fact]
        public void UpdateMatchScores_StoresScoreAndGuessedCurrency()
        {
            var ds = Possible();
            // 100 CAD against 125 with no currency, the same case as in the rate test, but read
            // from the set's ExchangeRates table.
            var receipt = Add(ds.Tables["Selection"], "FileID", Day, "Hotel", 100m, "CAD");
            var transaction = Add(ds.Tables["Items"], "TransactionID", Day, "Hotel", 125m, DBNull.Value);

            // Scores the Items rows against this one row and writes the results back into them.
            MatchScoring.UpdateMatchScores(receipt, ds);

            Assert.Equal(1m, (decimal)transaction["MatchScore"]);
            Assert.Equal("USD", transaction["GuessedCurrencyCode"]);
        }

        [Fact]
        public void ClearPossibleMatches_AddsTheColumnAndResetsEveryRow()
        {
            // A table without the flag column, to show that the call adds it.
            var t = new DataTable();
            t.Columns.Add("Vendor", typeof(string));
            t.Rows.Add("Acme");
            MatchScoring.ClearPossibleMatches(t);
            Assert.False((bool)t.Rows[0]["PossibleMatches"]);
            // The reset leaves the row Unchanged, so clearing the flags does not show up as an
            // edit.
            Assert.Equal(DataRowState.Unchanged, t.Rows[0].RowState);

            t.Rows[0]["PossibleMatches"] = true;
            MatchScoring.ClearPossibleMatches(t);
            Assert.False((bool)t.Rows[0]["PossibleMatches"]);
            // A null table is accepted without throwing.
            MatchScoring.ClearPossibleMatches(null);
        }
    }
}
