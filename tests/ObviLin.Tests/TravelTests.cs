/*
 * Walks one traveller's seeded bookings through My Travel. The list shows each booking's dates,
 * status and price, and a booking opens as a receipt built from the travel site's data. Creating
 * an expense files the booking in a report and drops it from the list, and a swipe hides a booking
 * by setting its Hidden flag. Travel reads one Travel row by ID.
 */
using System.Data;
using System.Linq;
using ObviLin.Server;
using Xunit;

namespace ObviLin.Tests
{
    [Collection("app")]
    public class TravelTests
    {
        const string Noor = "noor.haddad@maplefield.example";
        readonly AppFixture app;

        public TravelTests(AppFixture app) => this.app = app;

        DataRow Travel(long id) => app.Table("Travel").Select("ID = " + id)[0];

        [Fact]
        public void MyTravel_ListsOpensTheReceipt_CreatesAnExpense_AndHides()
        {
            using var phone = app.SignedIn(Noor, "Haddad2024");
            phone.Tap("My Travel");
            var screen = phone.Screen();
            Assert.Contains("Rideau Grand Hotel | May 6, 2025 - May 8, 2025 | Booked | $578.00 CAD", screen);
            Assert.Contains("Air Canada | May 6, 2025 - May 8, 2025 | Paid | $486.30 CAD", screen);
            // A third seeded booking is not listed at all.
            Assert.DoesNotContain("Corridor Rail", screen);

            // The receipt the code generates from the second travel site's raw data.
            phone.Tap("Rideau Grand Hotel");
            screen = phone.Screen();
            Assert.StartsWith("== TravelDetailPage", screen);
            Assert.Contains("Trip - Ottawa", screen);
            Assert.Contains("RGH-558201", screen);
            Assert.Contains("1 Rideau Street, Ottawa, ON, CA", screen);
            Assert.Contains("2 days", screen);

            phone.Menu("Menu");
            phone.Tap("Create expense");
            phone.Tap("Ottawa workshop");
            Assert.StartsWith("== MyTravelPage", phone.Screen());
            Assert.DoesNotContain("Rideau Grand Hotel", phone.Screen());
            // The travel row now points at the new expense, which holds the booking's price in the
            // chosen report.
            var expense = app.Table("Expenses").Select("ID = " + Travel(11002)["ExpenseID"])[0];
            Assert.Equal(11001L, expense["ReportID"]);
            Assert.Equal(578.00m, expense["Total"]);

            // The first travel site's round trip: the destination is where the traveller stayed.
            phone.Tap("Air Canada");
            screen = phone.Screen();
            Assert.Contains("Trip - Ottawa", screen);
            Assert.Contains("Flight - Toronto to Ottawa", screen);
            Assert.Contains("Air Canada #463 (AC463)", screen);
            Assert.Contains("Noor Haddad", screen);
            phone.Back();

            phone.Swipe("Air Canada", false);
            // Unlike on My Transactions, swiping with false here hides the booking instead of
            // filing it.
            Assert.DoesNotContain("Air Canada", phone.Screen());
            Assert.True((bool)Travel(11001)["Hidden"]);
        }
    }
}
