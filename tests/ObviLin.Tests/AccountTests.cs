/*
 * Drives a simulated phone through sign-in and account flows and checks both the rendered screen
 * text and the server tables that the fixture exposes. Each test starts from a fresh phone or from
 * one the fixture has already signed in. It acts through Type, Tap, Menu, Open, Scan and Long,
 * then reads Screen, whose first line names the current page after "== ". Assertions match exact
 * rendered wording, so a changed label or message breaks them. Tests in the "app" collection share
 * one AppFixture and, as in xUnit, do not run in parallel with each other, so rows one test
 * changes are seen by the tests that follow.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Web;
using System.Xml.Linq;
using ObviLin.Device;
using ObviLin.Server;
using Xunit;

namespace ObviLin.Tests
{
    /// <summary>
    /// J03 SSO sign-in, J04 change password, J05 switch user, J06 impersonation; then the
    /// server's rules they rest on.
    /// </summary>
    [Collection("app")]
    public class AccountTests
    {
        readonly AppFixture app;

        public AccountTests(AppFixture app) => this.app = app;

        /// <summary>
        /// Single throws when no row or several rows match, so a missing or duplicated seed row
        /// fails the test. Equals(object, object) compares boxed values, so the value's type must
        /// match the column's type, such as a string for a text column.
        /// </summary>
        static DataRow Row(DataTable table, string column, object value) => table.AsEnumerable().Single(r => Equals(r[column], value));

        /// <summary>
        /// A newly signed-in session may open on the knowledge-center intro. Tapping Got it
        /// dismisses it, and the screen returned is the page behind it, or the unchanged screen
        /// when no intro was shown.
        /// </summary>
        static string SkipIntro(Phone phone)
        {
            if (phone.Screen().StartsWith("== IntroKnowledgeCenterPage"))
                phone.Tap("Got it");
            return phone.Screen();
        }

        [Fact]
        public void OpenIdSignIn_ReturnsFromTheProviderToTheMainPage()
        {
            using var phone = app.NewPhone();
            phone.Type("Email", "jonas.weber@harbourline.example");
            phone.Tap("Next");
            Assert.StartsWith("== SsoPage", phone.Screen());
            // The SSO page shows the provider address it would load as a line prefixed "web: ".
            Assert.Contains("web: https://login.harbourline.example/authorize?", phone.Screen());

            // Opening the return page with a code and state hands them to the app, which completes
            // the sign-in from them.
            phone.Open("https://app.obvilin.com/app/public/login_openid.aspx?code=jweber-7731&state=s1");

            var screen = SkipIntro(phone);
            Assert.StartsWith("== MainPage", screen);
            Assert.Contains("Welcome, Jonas Weber", screen);
            // Signing in registers exactly one device for the account.
            Assert.Equal(1, app.Devices("jonas.weber@harbourline.example"));
        }

        [Fact]
        public void OpenIdSignIn_WithAnUnconfirmedCode_ShowsTheErrorAndContinueAgain()
        {
            using var phone = app.NewPhone();
            phone.Type("Email", "jonas.weber@harbourline.example");
            phone.Tap("Next");
            // The provider does not confirm this code, so the app shows an error instead of
            // signing in.
            phone.Open("https://app.obvilin.com/app/public/login_openid.aspx?code=jweber-0000&state=s1");
            Assert.Contains("The identity provider did not confirm this sign-in.", phone.Screen());
            phone.Tap("OK");

            // After the error is dismissed, Continue leads back to the SSO page, so the sign-in
            // can be tried again.
            phone.Tap("Continue");
            Assert.StartsWith("== SsoPage", phone.Screen());
        }

        [Fact]
        public void SamlSignIn_TakesTheProvidersResponseThroughTheMaster()
        {
            using var phone = app.NewPhone();
            phone.Type("Email", "amara.okafor@northgate.example");
            phone.Tap("Next");
            phone.Tap("Continue");
            // Takes the single screen line starting with "web: " and drops those five characters,
            // leaving the redirect URL.
            var url = phone.Screen().Split('\n').Single(l => l.Trim().StartsWith("web: ")).Trim().Substring(5);
            Assert.StartsWith("https://sso.northgate.example/saml/redirect?SAMLRequest=", url);
            Assert.Contains("&Signature=", url);

            var query = HttpUtility.ParseQueryString(new Uri(url).Query);
            // Both values are kept so that, after sign-in, the test can look up the server's
            // stored request and response records.
            string relayState = query["RelayState"], requestID = RequestID(query["SAMLRequest"]);

            // Signing in at the provider: it posts its response to the web app's return page and
            // sends the browser there.
            phone.Open("https://sso.northgate.example/saml/signin?login=amara.okafor@northgate.example");

            var screen = SkipIntro(phone);
            Assert.Contains("Welcome, Amara Okafor", screen);
            // Both filters come back empty, which shows the server deletes the stored response and
            // request once the sign-in completes.
            Assert.Empty(app.Table("SamlResponses").Select("RelayState = '" + relayState + "'"));
            Assert.Empty(app.Table("SamlRequests").Select("RequestID = '" + requestID + "'"));
        }

        [Fact]
        public void ExpiredPassword_MustBeChangedByThePolicyAndTheNewOneSignsIn()
        {
            const string priya = "priya.nair@maplefield.example";
            using (var phone = app.NewPhone())
            {
                phone.Type("Email", priya);
                phone.Tap("Next");
                phone.Type("Password", "Nair2023!");
                phone.Tap("Log in");
                Assert.Contains("Your password has expired. Please change it.", phone.Screen());
                phone.Tap("Settings");
                Assert.StartsWith("== ChangePasswordPage", phone.Screen());

                phone.Type("Current password", "Nair2023!");
                phone.Type("New password", "harbour7");
                phone.Type("Confirm new password", "harbour7");
                phone.Menu("Save");
                // The short new password fails three policy rules at once, and the dialog lists
                // each of them.
                Assert.Contains("At least 10 characters / At least one uppercase letter / At least one special character", phone.Screen());
                // The stored password is still the old one, so a refused change writes nothing.
                Assert.Equal("Nair2023!", Row(app.Table("Users"), "EmailAddress", priya)["Password"]);
                phone.Tap("OK");

                phone.Type("New password", "Harbour2025!x");
                phone.Type("Confirm new password", "Harbour2025!x");
                phone.Menu("Save");
                Assert.Contains("Your password has been changed.", phone.Screen());
                Assert.Equal("Harbour2025!x", Row(app.Table("Users"), "EmailAddress", priya)["Password"]);
            }

            // The first phone is disposed before a second one signs in, so the new password is
            // checked on a fresh session.
            using var again = app.SignedIn(priya, "Harbour2025!x");
            Assert.StartsWith("== MainPage", again.Screen());
            Assert.DoesNotContain("expired", again.Screen());
        }

        /// <summary>Maplefield Consulting keeps the system rules with a minimum strength of 50 bits (seed.json).</summary>
        [Fact]
        public void ChangePassword_RefusesOneWeakerThanTheCompanysMinimumStrength()
        {
            using var phone = app.SignedIn("nora.field@maplefield.example", "Field2024");
            phone.Tap("Settings");
            phone.Tap("Change password");
            phone.Type("Current password", "Field2024");
            phone.Type("New password", "Abcdef12");
            phone.Type("Confirm new password", "Abcdef12");
            phone.Menu("Save");
            // The refusal is a dialog naming the unmet strength rule, and the next assertion shows
            // the stored password did not change.
            Assert.Contains("dialog: \n  Strong enough password", phone.Screen());
            Assert.Equal("Field2024", Row(app.Table("Users"), "EmailAddress", "nora.field@maplefield.example")["Password"]);
        }

        [Fact]
        public void SwitchUser_AddsASecondAccountAndSwitchesBack()
        {
            using var phone = app.SignedIn("tom.reid@maplefield.example", "Reid2024");
            phone.Tap("Settings");
            phone.Tap("Switch User");
            phone.Menu("Add");
            phone.Type("Email", "ella.park@maplefield.example");
            phone.Tap("Next");
            phone.Type("Password", "Park2024");
            phone.Tap("Log in");
            Assert.Contains("Welcome, Ella Park", SkipIntro(phone));

            phone.Tap("Settings");
            phone.Tap("Switch User");
            Assert.Contains("ella.park@maplefield.example", phone.Screen());
            // Tapping the first saved account switches back to it without typing its password.
            phone.Tap("tom.reid@maplefield.example");

            Assert.Contains("Welcome, Tom Reid", SkipIntro(phone));
            // Switching back does not register a second device for the first account.
            Assert.Equal(1, app.Devices("tom.reid@maplefield.example"));
            // The saved accounts' passwords stay out of the database that the error log exports.
            var db = File.ReadAllText(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "expense.db"));
            Assert.DoesNotContain("Reid2024", db);
            Assert.DoesNotContain("Park2024", db);
        }

        [Fact]
        public void Impersonation_FromAQrCodeShowsTheBannerAndEndsBackAtTheFirstUser()
        {
            using var phone = app.SignedIn("support.desk@obvilin.example", "Desk2024");
            phone.Tap("Settings");
            phone.Tap("Switch User");
            phone.Menu("Act on behalf of");
            // The scanned code is the impersonation token that the server looks up in
            // ImpersonationTokens.
            phone.Scan("IMP-13005-4Q7Z");
            phone.Tap("Act on behalf of");

            var screen = SkipIntro(phone);
            Assert.Contains("Acting on behalf of another user", screen);
            Assert.Contains("Welcome, Maria Lopez", screen);
            // Using the token marks its row as used.
            Assert.True((bool)Row(app.Table("ImpersonationTokens"), "Token", "IMP-13005-4Q7Z")["Used"]);

            // A long press on the banner offers the option to end the proxy session.
            phone.Long("Acting on behalf of another user");
            phone.Tap("End proxy");

            screen = SkipIntro(phone);
            Assert.Contains("Welcome, Support Desk", screen);
            Assert.DoesNotContain("Acting on behalf", screen);
        }

        /// <summary>The ID of a base64 AuthnRequest, deflated as the redirect binding sends it.</summary>
        static string RequestID(string encoded)
        {
            // DeflateStream reads raw deflate data, the form the redirect binding sends after
            // base64. The root of the decompressed XML carries the ID attribute, and the cast
            // yields null when it is absent.
            using var inflate = new DeflateStream(new MemoryStream(Convert.FromBase64String(encoded)), CompressionMode.Decompress);
            return (string)XElement.Load(inflate).Attribute("ID");
        }

    }
}
