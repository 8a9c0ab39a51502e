/*
 * Drives a signed-in phone through the dashboard, home tiles, first-start intros and billing
 * reminder, and checks each screen against figures computed from the store's tables. Because the
 * phone reads the same Store the fixture exposes, expected totals, counts and names are derived
 * here from the same rows rather than written as constants. Links the app opens are captured from
 * console output by Browsed. The last test draws a Microcharts donut straight onto a SkiaSharp
 * bitmap, without the app.
 */
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using ObviLin.Device;
using ObviLin.Server;
using Xunit;

namespace ObviLin.Tests
{
    [Collection("app")]
    public class DashboardTests
    {
        const string Anna = "anna.berg@maplefield.example";
        const string Nora = "nora.quinn@maplefield.example";
        const string Ravi = "ravi.patel@maplefield.example";
        const string Eli = "eli.moreau@maplefield.example";
        readonly AppFixture app;

        public DashboardTests(AppFixture app) => this.app = app;

        /// <summary>
        /// Uses the invariant culture so the expected text does not depend on the machine's locale:
        /// 1234.5m becomes "$1,234.50".
        /// </summary>
        static string Money(decimal amount) => "$" + amount.ToString("#,##0.00", CultureInfo.InvariantCulture);

        /// <summary>What the app sends to the browser while the action runs.</summary>
        static string Browsed(Action action)
        {
            // The app reports each link it opens as a "Browser: <url>" line on standard output, so
            // swapping Console.Out captures exactly what the action opened.
            var before = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try
            {
                action();
            }
            finally
            {
                // Restored in finally so a failing tap does not leave later output going to this
                // discarded writer.
                Console.SetOut(before);
            }
            return output.ToString();
        }

        /// <summary>
        /// Indexing [0] throws when no user has this e-mail, so a mistyped constant fails here
        /// rather than later.
        /// </summary>
        long UserID(string email) => (long)app.Table("Users").Select("EmailAddress = '" + email + "'")[0]["ID"];

        /// <summary>An expense's total in Canadian dollars: Owen Hart's US dollars at this year's rate (seed.dashboard.json).</summary>
        decimal Cad(DataRow e) => (long)e["AuthorID"] == UserID("owen.hart@maplefield.example") ? Math.Round((decimal)e["Total"] * 1.38m, 2) : (decimal)e["Total"];

        [Fact]
        public void Dashboard_ApproverSeesTheCompanysCategoryTotalsAndTheReportsWaiting()
        {
            // SignedIn has already dismissed the first intro, so the phone starts on the main
            // page.
            using var phone = app.SignedIn(Anna, "Berg2024");
            phone.Tap("Dashboard");

            // Submitted or approved reports of the company, expenses of this calendar year.
            var company = app.Table("Users").Select("CompanyID = 1").Select(u => (long)u["ID"]).ToList();
            // Status 1 and up are the submitted and approved reports; drafts (0) are left out of
            // the year-to-date figures.
            var reports = app.Table("Reports").Select("Status >= 1").Where(r => company.Contains((long)r["AuthorUserID"])).Select(r => (long)r["ID"]).ToList();
            // The year check uses UtcNow, so expenses incurred in a previous calendar year are
            // excluded from every category.
            var categories = app.Table("Expenses").AsEnumerable()
                .Where(e => reports.Contains((long)e["ReportID"]) && ((DateTime)e["DateIncurred"]).Year == DateTime.UtcNow.Year)
                .GroupBy(e => (long)e["CategoryID"]).ToList();
            var screen = phone.Screen();
            Assert.Contains("Submitted Amount YTD", screen);
            // The calendar-year total is the sum of every category, each expense converted by Cad:
            // a 100.00 expense by the US-dollar author counts as 138.00.
            Assert.Contains("Calendar Year\n  " + Money(categories.Sum(g => g.Sum(Cad))) + "\n", screen);
            foreach (var g in categories)
            {
                string title = (string)app.Table("Categories").Select("ID = " + g.Key)[0]["CategoryTitle"];
                Assert.Contains("  " + title + "\n", screen);
                // Each category's own converted total must also appear on its own line.
                Assert.Contains("  " + Money(g.Sum(Cad)) + "\n", screen);
            }

            // This icon switches the dashboard to the list of reports waiting on a decision.
            phone.Tap("icon_submittedamt");
            var waiting = app.Table("Reports").Select("Status = 1 AND ApproverUserID = " + UserID(Anna));
            screen = phone.Screen();
            Assert.Contains("Reports Requiring Approval", screen);
            // The count of Status 1 reports naming this user as approver appears under "Total".
            Assert.Contains("Total\n  " + waiting.Length + "\n", screen);
            foreach (var r in waiting)
            {
                var author = app.Table("Users").Select("ID = " + r["AuthorUserID"])[0];
                Assert.Contains("  " + author["FirstName"] + " " + author["LastName"] + "\n", screen);
            }

            // The other view lists Anna's own pending reports instead: she has none.
            phone.Menu("Switch User");
            screen = phone.Screen();
            // Guards the seed data: the empty-state text below is only correct while this user has
            // no pending reports of her own.
            Assert.Empty(app.Table("Reports").Select("Status = 1 AND AuthorUserID = " + UserID(Anna)));
            Assert.Contains("My Pending Reports", screen);
            Assert.Contains("No pending reports", screen);
            Assert.DoesNotContain("Reports Requiring Approval", screen);
        }

        [Fact]
        public void Dashboard_UserSeesOwnPendingReportsAndOpensACompanyDocument()
        {
            // This user has no approval rights, so the dashboard opens on her own expense types.
            using var phone = app.SignedIn(Nora, "Quinn2024");
            phone.Tap("Dashboard");
            Assert.Contains("My Expense Types", phone.Screen());

            phone.Tap("icon_submittedamt");
            // Single throws unless exactly one pending report exists, which the "Total 1" line
            // below relies on.
            var pending = app.Table("Reports").Select("Status = 1 AND AuthorUserID = " + UserID(Nora)).Single();
            // Summed without Cad, as this user's expenses are already in the company currency.
            decimal total = app.Table("Expenses").Select("ReportID = " + pending["ID"]).Sum(e => (decimal)e["Total"]);
            var screen = phone.Screen();
            Assert.Contains("  " + pending["ReportTitle"] + "\n  " + Money(total) + "\n", screen);
            // The totals block shows the report count and then the amount.
            Assert.Contains("Total\n  1\n  " + Money(total) + "\n", screen);

            phone.Tap("icon_workdocs");
            Assert.Contains("Travel policy", phone.Screen());
            // A document with a Filename is a stored file, unlike the link-only "Travel policy"
            // entry.
            var file = app.Table("Documents").Select("CompanyID = 1 AND Filename IS NOT NULL")[0];
            // A stored file opens in the browser under the documents path with its ID.
            Assert.Contains("Browser: https://app.receipts-app.example/documents/" + file["ID"] + "/", Browsed(() => phone.Tap((string)file["Filename"])));
            // A link document opens its own URL instead.
            Assert.Contains("Browser: https://maplefield.example/policies/travel", Browsed(() => phone.Tap("Travel policy")));
        }

        [Fact]
        public void Home_ShowsTheTilesTheRightsAllowWithTheServersBadges()
        {
            // An approver's home screen shows the Approve Reports tile with the server's count of
            // reports waiting on him.
            using (var phone = app.SignedIn(Ravi, "Patel2024"))
            {
                int waiting = app.Table("Reports").Select("Status = 1 AND ApproverUserID = " + UserID(Ravi)).Length;
                Assert.Contains("Approve Reports\n  " + waiting + "\n", phone.Screen());
            }
            using (var phone = app.SignedIn(Nora, "Quinn2024"))
            {
                var screen = phone.Screen();
                // The My Reports badge counts the user's draft reports (Status 0).
                Assert.Contains("My Reports\n  " + app.Table("Reports").Select("Status = 0 AND AuthorUserID = " + UserID(Nora)).Length + "\n", screen);
                Assert.Contains("My Travel", screen);
                // Without approval rights the tile is not shown at all.
                Assert.DoesNotContain("Approve Reports", screen);
            }
        }

        [Fact]
        public void Intros_OpenTheirLinksAndTheReceiptReaderFollowsOnceTheFirstIsDismissed()
        {
            // NewPhone clears preferences and secure storage, so this is a true first start.
            using (var phone = app.NewPhone())
            {
                phone.Type("Email", Ravi);
                phone.Tap("Next");
                phone.Type("Password", "Patel2024");
                phone.Tap("Log in");
                Assert.StartsWith("== IntroKnowledgeCenterPage", phone.Screen());
                Assert.Contains("Browser: https://support.example", Browsed(() => phone.Tap("[image]")));
                // Ticking this before "Got it" is what keeps the first intro from showing on the
                // next start.
                phone.Tap("Don't show me this again");
                phone.Tap("Got it");
                Assert.StartsWith("== MainPage", phone.Screen());
            }

            // The next start signs in again by itself and shows the second intro.
            using (var phone = new Phone())
            {
                // Built directly instead of through NewPhone, so the saved sign-in and intro
                // choice from the block above survive.
                phone.Start();
                Assert.StartsWith("== IntroAIReceiptReaderPage", phone.Screen());
                Assert.Contains("Browser: https://media.example/receipt-reader-intro.mp4", Browsed(() => phone.Tap("[image]")));
                phone.Tap("Got it");
                Assert.StartsWith("== MainPage", phone.Screen());
            }
        }

        [Fact]
        public void Billing_ReminderOpensBillingAndAValidCardEndsIt()
        {
            using (var phone = app.SignedIn(Eli, "Moreau2024"))
            {
                // This seeded company's card needs updating, so the reminder appears after
                // sign-in.
                Assert.Contains("Please make sure the company credit card on file is up to date.", phone.Screen());
                phone.Tap("Update now");
                // The form is prefilled from the stored billing row: name and a masked card
                // number.
                Assert.Contains("input \"\": Eli Moreau", phone.Screen());
                Assert.Contains("input \"\": ************1111", phone.Screen());

                // A required field left empty: the page keeps Save disabled.
                phone.Type("Name on Card", "");
                // With Save disabled, the device refuses the menu tap with an exception naming the
                // disabled state.
                Assert.Contains("disabled", Assert.Throws<DeviceException>(() => phone.Menu("Save")).Message);

                phone.Type("Name on Card", "Eli J. Moreau");
                // Typed with spaces; the stored number below has none, and the stored type reads
                // MasterCard.
                phone.Type("Card Number", "5555 4444 3333 4444");
                phone.Type("Expiration", "0929");
                // The page formats the four typed digits as MM/YY, stored below as month 9 and
                // year 2029.
                Assert.Contains("input \"MM/YY\": 09/29", phone.Screen());
                phone.Menu("Save");
                Assert.Contains("Thanks! Your card information is up to date.", phone.Screen());
            }

            var billing = app.Table("Billing").Select("CompanyID = 4000").Single();
            Assert.Equal("5555444433334444", billing["CreditCardNumber"]);
            Assert.Equal("MasterCard", billing["CreditCardType"]);
            Assert.Equal("Eli J. Moreau", billing["CreditCardName"]);
            Assert.Equal((9, 2029), ((int)billing["CreditCardExpiryMonth"], (int)billing["CreditCardExpiryYear"]));
            // The address was not on the form and keeps its stored value after the card is saved.
            Assert.Equal("88 Granville Street", billing["Address1"]);

            // Signing in again after a valid card, the reminder no longer appears.
            using (var phone = app.SignedIn(Eli, "Moreau2024"))
                Assert.DoesNotContain("Update now", phone.Screen());
        }

        [Fact]
        public void DonutChart_DrawsEachCategoryAsItsShareOfTheRing()
        {
            // Values 300 and 100 give shares of 75% and 25% of the ring.
            var chart = new Microcharts.DonutChart
            {
                Entries = new[]
                {
                    new Microcharts.Entry(300) { Label = "Airfare", Color = SkiaSharp.SKColors.Red },
                    new Microcharts.Entry(100) { Label = "Taxi", Color = SkiaSharp.SKColors.Blue },
                },
                BackgroundColor = SkiaSharp.SKColors.White,
                Margin = 15,
                Scale = 0.7f,
            };
            using var bitmap = new SkiaSharp.SKBitmap(400, 400);
            using (var canvas = new SkiaSharp.SKCanvas(bitmap))
                chart.Draw(canvas, 400, 400);

            // Clockwise from the top: three quarters red, then the last quarter (top left) blue.
            Assert.Equal(SkiaSharp.SKColors.Red, bitmap.GetPixel(217, 105));
            // Straight below the centre is half-way round clockwise, still inside the red three
            // quarters.
            Assert.Equal(SkiaSharp.SKColors.Red, bitmap.GetPixel(200, 297));
            // Up and left of the centre lies in the final quarter, drawn blue.
            Assert.Equal(SkiaSharp.SKColors.Blue, bitmap.GetPixel(131, 131));
            // The centre is the hole of the donut and keeps the background colour.
            Assert.Equal(SkiaSharp.SKColors.White, bitmap.GetPixel(200, 200));
        }
    }
}
