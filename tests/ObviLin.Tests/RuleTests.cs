/*
 * Tests the shared helpers directly, with no phone or server involved. A DataTable is turned into
 * entities by matching column names to properties. Amounts are rounded and formatted by currency,
 * e-mail strings are checked, distances are measured and converted, a route file is read under a
 * comma-decimal culture, and fields are copied between two entities. Each test builds its own
 * input inline.
 */
using System;
using System.Data;
using SharedCode;
using SharedCode.Entity;
using Xunit;

namespace ObviLin.Tests
{
    /// <summary>
    /// The app's own rules that the jobs rest on: rows of the web services' DataSets become
    /// entities, amounts are rounded and shown by currency, e-mail addresses are checked before
    /// sign-in, and trip distances are measured.
    /// </summary>
    public class RuleTests
    {
        [Fact]
        public void Rows_BecomeEntitiesByColumnName()
        {
            // The columns differ in type: ID is an int column read into a long property,
            // DateIncurred is a string parsed into a DateTime, and NotAProperty matches no
            // property, so the conversion must skip it rather than fail.
            var t = new DataTable();
            t.Columns.Add("ID", typeof(int));
            t.Columns.Add("ParentID", typeof(long));
            t.Columns.Add("VendorTitle", typeof(string));
            t.Columns.Add("DateIncurred", typeof(string));
            t.Columns.Add("NotAProperty", typeof(string));
            t.Rows.Add(7, 3L, "Acme", "2026-03-10", "x");
            t.Rows.Add(8, DBNull.Value, DBNull.Value, "2026-03-11", "y");

            var list = t.CreateListFromTable<ExpenseEntity>();

            Assert.Equal(7L, list[0].ID);
            Assert.Equal(3L, list[0].ParentID);
            Assert.Equal("Acme", list[0].VendorTitle);
            Assert.Equal(new DateTime(2026, 3, 10), list[0].DateIncurred);
            // DBNull leaves the property as it was.
            Assert.Null(list[1].ParentID);
            Assert.Null(list[1].VendorTitle);
            // A list of ids takes each row's first column.
            Assert.Equal(new long[] { 3 }, Ids(3L).CreateListFromTable<long>());
        }

        /// <summary>
        /// Builds a one-column, one-row table of longs, so that a list of a primitive type can be
        /// read from each row's first column.
        /// </summary>
        static DataTable Ids(long id)
        {
            var t = new DataTable();
            t.Columns.Add("ID", typeof(long));
            t.Rows.Add(id);
            return t;
        }

        [Fact]
        public void Amounts_RoundAwayFromZeroAndShowInTheCurrencysCulture()
        {
            // 2.345 lies exactly halfway. Rounding away from zero gives 2.35, where banker's
            // rounding would give 2.34; likewise 2.5 at zero places gives 3, not 2.
            Assert.Equal(2.35m, Currency.Round(2.345m, 2));
            Assert.Equal(-2.35m, Currency.Round(-2.345m, 2));
            Assert.Equal(3m, Currency.Round(2.5m, 0));

            Assert.Equal("$1,234.50", Currency.GetCurrencyString(1234.5m, "USD"));
            Assert.Equal("$1,234.50 USD", Currency.GetCurrencyString(1234.5m, "USD", showCurrencyCode: true));
            Assert.Equal("$1.125", Currency.GetCurrencyString(1.125m, "USD", keepPrecision: true));
            // The euro format groups with dots and puts the symbol after a non-breaking space,
            // which Replace turns into a plain space so the literal matches.
            Assert.Equal("1.234,50 €", Currency.GetCurrencyString(1234.5m, "EUR").Replace('\u00a0', ' '));
        }

        [Fact]
        public void EmailAddresses_AreCheckedAsTyped()
        {
            Assert.True(Tools.IsValidEmail("sam.taylor@maplefield.example"));
            Assert.False(Tools.IsValidEmail("Sam <sam.taylor@maplefield.example>"));
            Assert.False(Tools.IsValidEmail("sam.taylor"));
            Assert.False(Tools.IsValidEmail(""));
        }

        /// <summary>
        /// The expected value is 2π × 6378137 / 360 ≈ 111319.49 m, compared to one decimal place.
        /// </summary>
        [Fact]
        public void Distance_IsMeasuredOnTheEarthsSurface()
        {
            // A degree of latitude on the 6378137 m sphere.
            Assert.Equal(111319.5, Tools.HaversineInMeter(0, 0, 1, 0), 1);
            Assert.Equal(0, Tools.HaversineInMeter(43.65, -79.38, 43.65, -79.38));
        }

        [Fact]
        public void Distance_InAGivenUnit_IgnoresTheUnitTheSettingsShow()
        {
            // The phone's locale (US) shows miles; a per-km category still counts kilometres.
            Assert.Equal(5.952, 5952.0.Meter2LocaleDistance("km"), 3);
            // 5952 / 1000 = 5.952 km, and 5952 / 1609.344 ≈ 3.698 mi, each compared to three
            // places.
            Assert.Equal(3.698, 5952.0.Meter2LocaleDistance("mi"), 3);
        }

        [Fact]
        public void RouteFile_WrittenWithDecimalPoints_ReadsTheSameUnderACommaCulture()
        {
            // The culture is saved here so the finally block can restore it for whatever runs next
            // on this thread.
            var culture = System.Globalization.CultureInfo.CurrentCulture;
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                // Under a culture with a comma as decimal separator, "12.5" would not parse as
                // 12.5 with that culture, so these asserts show the entity reads numbers with a
                // fixed decimal point. Markers are pipe-separated latitude,longitude pairs.
                var route = new RouteFileEntity(new[] { "[Route]", "distance=12.5", "markers=43.6453,-79.3806|43.6534,-79.3841" });
                Assert.Equal(12.5, route.Distance);
                Assert.Equal((43.6453, -79.3806), route.GetMarkerList()[0]);
            }
            finally
            {
                System.Globalization.CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void UpdateItemFromItem_FillsAnEmptyDateAndOverwritesOnlyWhenAsked()
        {
            var loaded = new ExpenseEntity { DateIncurred = new DateTime(2025, 4, 1) };
            var empty = new ExpenseEntity();
            Tools.UpdateItemFromItem(loaded, empty);
            Assert.Equal(new DateTime(2025, 4, 1), empty.DateIncurred);

            var dated = new ExpenseEntity { DateIncurred = new DateTime(2025, 3, 1) };
            // Without the third argument an existing date is kept; passing true overwrites it.
            Tools.UpdateItemFromItem(loaded, dated);
            Assert.Equal(new DateTime(2025, 3, 1), dated.DateIncurred);
            Tools.UpdateItemFromItem(loaded, dated, true);
            Assert.Equal(new DateTime(2025, 4, 1), dated.DateIncurred);
        }
    }
}
