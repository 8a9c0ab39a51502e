/*
 * Covers sign-in against the fixture's server. A good password lands on the main page with the
 * server's report and transaction counts and registers one device. A wrong password keeps the
 * sign-in page and shows the server's message. Forgot password adds a reset row, and logging out
 * removes the device.
 */
using System.Linq;
using Xunit;

namespace ObviLin.Tests
{
    /// <summary>
    /// Sharing the app fixture means these tests run one at a time alongside the other classes in
    /// the collection.
    /// </summary>
    [Collection("app")]
    public class SignInTests
    {
        const string Sam = "sam.taylor@maplefield.example";
        readonly AppFixture app;

        public SignInTests(AppFixture app) => this.app = app;

        [Fact]
        public void SignIn_LandsOnTheExpenseManagerWithTheServersCounts()
        {
            using var phone = app.SignedIn(Sam, "Taylor2024");

            var screen = phone.Screen();
            Assert.StartsWith("== MainPage", screen);
            Assert.Contains("*Expense Manager", screen);
            Assert.Contains("My Reports\n  2\n", screen);
            Assert.Contains("My Transactions\n  3\n", screen);
            Assert.Equal(1, app.Devices(Sam));
        }

        [Fact]
        public void WrongPassword_ShowsTheServersErrorAndStaysOnSignIn()
        {
            using var phone = app.NewPhone();
            phone.Type("Email", Sam);
            phone.Tap("Next");
            // This differs from the seeded password, so the server refuses it.
            phone.Type("Password", "Taylor2025");
            phone.Tap("Log in");

            var screen = phone.Screen();
            Assert.StartsWith("== LoginPage", screen);
            Assert.Contains("Incorrect email or password.", screen);
        }

        [Fact]
        public void ForgotPassword_IsSentToTheServer()
        {
            using var phone = app.NewPhone();
            phone.Type("Email", "li.chen@maplefield.example");
            phone.Tap("Next");
            phone.Tap("Forgot password?");

            Assert.Contains("Check your e-mail for a link to reset your password.", phone.Screen());
            Assert.Contains(app.Table("PasswordResets").Rows.Cast<System.Data.DataRow>(), r => (string)r["EmailAddress"] == "li.chen@maplefield.example");
        }

        [Fact]
        public void LogOut_ReturnsToSignInAndRemovesTheDevice()
        {
            const string anna = "anna.berg@maplefield.example";
            using var phone = app.SignedIn(anna, "Berg2024");
            Assert.Equal(1, app.Devices(anna));

            phone.Tap("Settings");
            phone.Tap("Log out");
            // Log out is tapped twice before the sign-in page returns; the user's device count
            // then drops from one to zero.
            phone.Tap("Log out");

            Assert.StartsWith("== LoginPage", phone.Screen());
            Assert.Equal(0, app.Devices(anna));
        }
    }
}
