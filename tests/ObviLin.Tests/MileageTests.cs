/*
 * Exercises mileage through the phone. GPS fixes fed in make recorded trips, address searches make
 * manual ones, and swipes, joins and saves turn trips into personal entries or mileage expenses.
 * Every test starts from Driver, which empties the phone's trip, location and search tables before
 * signing in, because all tests share one app. Checks read the phone's SQLite database through
 * Trips and the server tables through the fixture.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using ObviLin.Device;
using SQLite;
using Xunit;

namespace ObviLin.Tests
{
    /// <summary>
    /// Mileage (J27): trips found in the phone's GPS points, manual trips from searched places,
    /// business trips becoming mileage expenses with their route, personal trips, joined trips.
    /// </summary>
    [Collection("app")]
    public class MileageTests
    {
        const string Drew = "drew.miles@maplefield.example";
        /// <summary>
        /// IDs of the driving user and of the mileage category in the seeded data.
        /// </summary>
        const long DrewID = 12001, MileageCategory = 4;
        readonly AppFixture app;

        public MileageTests(AppFixture app) => this.app = app;

        /// <summary>Drew signed in, with no trips or points left on the phone by another test.</summary>
        Phone Driver()
        {
            // Opens the same database file that Trips reads.
            using (var db = new SQLiteConnection(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "expense.db")))
            {
                // Only tables that exist are emptied: GetTableInfo returns no columns for a
                // missing table, and a DELETE on it would fail.
                foreach (var table in new[] { "TripStore", "LocationStore", "SearchHistoryStore" })
                    if (db.GetTableInfo(table).Count > 0)
                        db.Execute("DELETE FROM " + table);
            }
            return app.SignedIn(Drew, "Miles2024");
        }

        // Union Station to Toronto City Hall, stopping there (the last fix repeated).
        static void DriveToCityHall(Phone phone)
        {
            phone.Gps(43.6453, -79.3806);
            phone.Gps(43.6490, -79.3810);
            phone.Gps(43.6534, -79.3841);
            phone.Gps(43.6534, -79.3841);
        }

        // From near City Hall on to Queen's Park, stopping there.
        static void DriveToQueensPark(Phone phone)
        {
            phone.Gps(43.6600, -79.3900);
            phone.Gps(43.6625, -79.3920);
            phone.Gps(43.6625, -79.3920);
        }

        /// <summary>
        /// Counts trips matching a raw SQL condition pasted after WHERE; the default "1" counts
        /// them all.
        /// </summary>
        static int Trips(string where = "1")
        {
            using var db = new SQLiteConnection(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "expense.db"));
            return db.ExecuteScalar<int>("SELECT COUNT(*) FROM TripStore WHERE " + where);
        }

        [Fact]
        public void Driving_LeavesATripOnTheDriveTab()
        {
            using var phone = Driver();
            DriveToCityHall(phone);
            phone.Tap("Drive");

            var screen = phone.Screen();
            // The trip is listed as its start and end street names, joined by a bar.
            Assert.Contains("Front Street West (Downtown) | Queen Street West (Downtown)", screen);
            Assert.Equal(1, Trips());
        }

        [Fact]
        public void ManualTrip_MarkedBusiness_BecomesAMileageExpenseWithItsRoute()
        {
            using var phone = Driver();
            phone.Tap("Drive");
            phone.Menu("Add");
            phone.Tap("Start address");
            phone.Type("Search address", "union");
            // The wait gives the address search time to show its results before the tap.
            phone.Wait(800);
            phone.Tap("Union Station");
            phone.Tap("End address");
            phone.Type("Search address", "casa");
            phone.Wait(800);
            phone.Tap("Casa Loma");
            // Once both ends are set, the route between them shows as 3.7 mi.
            Assert.Contains("3.7 mi", phone.Screen());

            phone.Menu("Save");
            phone.Tap("Category");
            phone.Tap("Mileage");
            phone.Menu("Save");

            // Saving returns to the trip editor, not the list.
            Assert.StartsWith("== EditDrivePage", phone.Screen());
            // The expense is found by author, category and a description naming the end place;
            // Single fails if the save made none or two.
            var expense = app.Table("Expenses").AsEnumerable().Single(e => e.Field<long>("AuthorID") == DrewID && e.Field<long>("CategoryID") == MileageCategory && e.Field<string>("Description").Contains("Casa Loma"));
            // Mileage is a per-km category: its units are kilometres though the phone shows miles.
            Assert.Equal(5.95m, Math.Round(expense.Field<decimal>("Units"), 2));
            // The route is stored as a file attached to the expense.
            var route = app.Table("Files").AsEnumerable().Single(f => f.Field<long>("ExpenseID") == expense.Field<long>("ID"));
            Assert.Equal("routeinfo.route", route["Filename"]);
            // The stored route text begins at the same point as the first GPS fix in
            // DriveToCityHall.
            Assert.Contains("route_coordinates=43.6453,-79.3806;", System.Text.Encoding.ASCII.GetString(route.Field<byte[]>("Content")));
        }

        [Fact]
        public void AddressSearch_OfTwoWords_FindsThePlace()
        {
            using var phone = Driver();
            phone.Tap("Drive");
            phone.Menu("Add");
            phone.Tap("End address");
            // Two words together must still find the place.
            phone.Type("Search address", "casa loma");
            phone.Wait(800);
            Assert.Contains("Casa Loma", phone.Screen());
        }

        [Fact]
        public void RecordedTrip_SwipedLeft_MovesToThePersonalList()
        {
            using var phone = Driver();
            DriveToCityHall(phone);
            phone.Tap("Drive");
            // True swipes left, which marks the trip personal.
            phone.Swipe("Front Street West", true);

            Assert.Contains("No drives yet", phone.Screen());
            phone.Menu("Menu");
            phone.Tap("Personal trips");
            Assert.Contains("Front Street West (Downtown) | Queen Street West (Downtown)", phone.Screen());
            // A personal trip is stored with TripType 2.
            Assert.Equal(1, Trips("TripType = 2"));
        }

        [Fact]
        public void RecordedTrip_EndRenamedWithTheDoneKey_KeepsItsNewName()
        {
            using var phone = Driver();
            DriveToCityHall(phone);
            phone.Tap("Drive");
            phone.Tap("Front Street West");
            phone.Type("End address", "Home office");
            // The Done key commits the typed name.
            phone.Done("End address");
            phone.Back();

            Assert.Contains("Front Street West (Downtown) | Home office", phone.Screen());
            // The new name is stored, not only shown.
            Assert.Equal(1, Trips("EndLocationName = 'Home office'"));
        }

        [Fact]
        public void TwoTrips_Joined_BecomeOne()
        {
            using var phone = Driver();
            DriveToCityHall(phone);
            // Two drives in a row give two trips, the second starting near where the first
            // stopped.
            DriveToQueensPark(phone);
            phone.Tap("Drive");
            // Two taps of Join merge the pair; afterwards no Join action is left on the list.
            phone.Tap("Join");
            phone.Tap("Join");

            var screen = phone.Screen();
            // The joined trip runs from the first trip's start to the second trip's end, and the
            // first trip's end becomes its waypoint.
            Assert.Contains("Front Street West (Downtown) | Wellesley Street West (Downtown)", screen);
            Assert.DoesNotContain("- Join", screen);
            Assert.Equal(1, Trips("WaypointName = 'Queen Street West (Downtown)'"));
            Assert.Equal(1, Trips());
        }

        [Fact]
        public void RecordedTrip_SwipedRight_IsRoutedAndSavedAsAnExpense()
        {
            using var phone = Driver();
            DriveToCityHall(phone);
            phone.Tap("Drive");
            // False swipes right, which routes the trip and creates an expense.
            phone.Swipe("Front Street West", false);

            Assert.Contains("Expense created", phone.Screen());
            var expense = app.Table("Expenses").AsEnumerable().Last(e => e.Field<long>("AuthorID") == DrewID);
            // The expense lands on report 12001.
            Assert.Equal(12001L, expense.Field<long>("ReportID"));
            Assert.Contains(app.Table("Files").AsEnumerable(), f => f.Field<long>("ExpenseID") == expense.Field<long>("ID") && (string)f["mime"] == "text/route");
            // The trip is marked with TripType 1, routed, and linked to the saved file.
            Assert.Equal(1, Trips("TripType = 1 AND APICalled = 1 AND FileID > 0"));
        }

        [Fact]
        public void ShortHopOrStandingStill_MakesNoTrip()
        {
            using var phone = Driver();
            // Fixes at most about 22 metres apart, ending still: too short to make a trip.
            phone.Gps(43.6453, -79.3806);
            phone.Gps(43.6455, -79.3806);
            phone.Gps(43.6455, -79.3806);
            phone.Gps(43.6455, -79.3806);
            phone.Tap("Drive");

            Assert.Contains("No drives yet", phone.Screen());
            Assert.Equal(0, Trips());
        }

        [Fact]
        public void ManualTrip_WithoutEndAddress_CannotBeSaved()
        {
            using var phone = Driver();
            phone.Tap("Drive");
            phone.Menu("Add");
            phone.Tap("Start address");
            phone.Type("Search address", "union");
            phone.Wait(800);
            phone.Tap("Union Station");

            // With no end set, the distance shows 0 mi.
            Assert.Contains("0 mi", phone.Screen());
            // The device throws when a disabled menu item is tapped, so Assert.Throws checks that
            // Save is disabled.
            var e = Assert.Throws<DeviceException>(() => phone.Menu("Save"));
            Assert.Contains("disabled", e.Message);
        }
    }
}
