using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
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

        static DataRow Row(DataTable table, string column, object value) => table.AsEnumerable().Single(r => Equals(r[column], value));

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
            Assert.Contains("web: https://login.harbourline.example/authorize?", phone.Screen());

            phone.Open("https://app.obvilin.com/app/public/login_openid.aspx?code=jweber-7731&state=s1");

            var screen = SkipIntro(phone);
            Assert.StartsWith("== MainPage", screen);
            Assert.Contains("Welcome, Jonas Weber", screen);
            Assert.Equal(1, app.Devices("jonas.weber@harbourline.example"));
        }

        [Fact]
        public void SamlSignIn_TakesTheProvidersResponseThroughTheMaster()
        {
            using var phone = app.NewPhone();
            phone.Type("Email", "amara.okafor@northgate.example");
            phone.Tap("Next");
            phone.Tap("Continue");
            var url = phone.Screen().Split('\n').Single(l => l.Trim().StartsWith("web: ")).Trim().Substring(5);
            Assert.StartsWith("https://sso.northgate.example/saml/redirect?SAMLRequest=", url);
            Assert.Contains("&Signature=", url);

            // The identity provider posts its response to the web app's return page.
            var query = HttpUtility.ParseQueryString(new Uri(url).Query);
            string relayState = query["RelayState"], requestID = RequestID(query["SAMLRequest"]);
            Post(relayState, SamlResponse(requestID, "https://sso.northgate.example/saml", "amara.okafor@northgate.example"));
            Assert.Single(app.Table("SamlResponses").Select("RelayState = '" + relayState + "'"));

            phone.Open("https://app.obvilin.com/app/public/login_SAML.aspx");

            var screen = SkipIntro(phone);
            Assert.Contains("Welcome, Amara Okafor", screen);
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
                Assert.Contains("At least 10 characters/At least one uppercase letter/At least one special character", phone.Screen());
                Assert.Equal("Nair2023!", Row(app.Table("Users"), "EmailAddress", priya)["Password"]);
                phone.Tap("OK");

                phone.Type("New password", "Harbour2025!x");
                phone.Type("Confirm new password", "Harbour2025!x");
                phone.Menu("Save");
                Assert.Contains("Your password has been changed.", phone.Screen());
                Assert.Equal("Harbour2025!x", Row(app.Table("Users"), "EmailAddress", priya)["Password"]);
            }

            using var again = app.SignedIn(priya, "Harbour2025!x");
            Assert.StartsWith("== MainPage", again.Screen());
            Assert.DoesNotContain("expired", again.Screen());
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
            phone.Tap("tom.reid@maplefield.example");

            Assert.Contains("Welcome, Tom Reid", SkipIntro(phone));
            Assert.Equal(1, app.Devices("tom.reid@maplefield.example"));
        }

        [Fact]
        public void Impersonation_FromAQrCodeShowsTheBannerAndEndsBackAtTheFirstUser()
        {
            using var phone = app.SignedIn("support.desk@obvilin.example", "Desk2024");
            phone.Tap("Settings");
            phone.Tap("Switch User");
            phone.Menu("Move");
            phone.Scan("IMP-13005-4Q7Z");
            phone.Tap("Act on behalf of");

            var screen = SkipIntro(phone);
            Assert.Contains("Acting on behalf of another user", screen);
            Assert.Contains("Welcome, Maria Lopez", screen);
            Assert.True((bool)Row(app.Table("ImpersonationTokens"), "Token", "IMP-13005-4Q7Z")["Used"]);

            phone.Long("Acting on behalf of another user");
            phone.Tap("End proxy");

            screen = SkipIntro(phone);
            Assert.Contains("Welcome, Support Desk", screen);
            Assert.DoesNotContain("Acting on behalf", screen);
        }

        [Fact]
        public void SetPassword_RefusesAWrongCurrentPasswordAndAReusedOneAndKeepsTheSystemDefault()
        {
            var store = new Store();
            var main = new MainService(store);
            string priya = store.NewToken(store.UserByEmail("priya.nair@maplefield.example"));

            var wrong = main.spSet_Password(priya, "Nair2024!", "Harbour2025!x").Tables[0].Rows[0];
            Assert.True((bool)wrong["Errors"]);
            Assert.Equal("The current password is not correct.", wrong["ErrorText"]);

            // Reuse is refused without a text: the app shows its own message then.
            var reused = main.spSet_Password(priya, "Nair2023!", "Nair2022!old").Tables[0].Rows[0];
            Assert.True((bool)reused["Errors"]);
            Assert.Equal("", reused["ErrorText"]);
            Assert.True((bool)reused["PasswordAllowReuse"]);

            // A company without a policy of its own: 8 characters, lower, upper and a number.
            string tom = store.NewToken(store.UserByEmail("tom.reid@maplefield.example"));
            Assert.True((bool)main.spGet_PasswordPolicy(tom).Tables[0].Rows[0]["PasswordUseSystemDefault"]);
            Assert.Equal("The new password must have an uppercase letter, a number.", main.spSet_Password(tom, "Reid2024", "reidreidreid").Tables[0].Rows[0]["ErrorText"]);
            Assert.False((bool)main.spSet_Password(tom, "Reid2024", "Reid2025").Tables[0].Rows[0]["Errors"]);
        }

        [Fact]
        public void SingleSignOn_AcceptsOnlyWhatTheProviderConfirmed()
        {
            var store = new Store();
            var auth = new AuthenticationService(store);
            var master = new MasterService(store);

            // OpenID: the code must be a subject of an OpenID company on this server.
            Assert.NotEqual("", auth.RequestToken_OpenID("app.receipts-app.example", "code=jweber-7731&state=a").Tables[0].Rows[0]["Token"]);
            Assert.Throws<SoapFault>(() => auth.RequestToken_OpenID("app.receipts-app.example", "code=amara.okafor@northgate.example"));
            Assert.Throws<SoapFault>(() => auth.RequestToken_OpenID("other.example", "code=jweber-7731"));

            // SAML: the response must answer the request, come from the company's provider and
            // name the user; a request is used once.
            const string endpoint = "https://sso.northgate.example/saml/post";
            auth.Get_SSO_SAML_AuthRequestEncoded("ID_1", "https://app.obvilin.com/app/public/login_SAML.aspx", endpoint, false, false, "");
            string other = SamlResponse("ID_1", "https://sso.northgate.example/saml", "jweber-7731");
            Assert.Throws<SoapFault>(() => auth.RequestToken_SAML("13002", "en", other, "R", "R", "ID_1", "amara.okafor@northgate.example", "app.obvilin.com"));
            string good = SamlResponse("ID_1", "https://sso.northgate.example/saml", "amara.okafor@northgate.example");
            Assert.Throws<SoapFault>(() => auth.RequestToken_SAML("13002", "en", good, "R", "R", "ID_1", "amara.okafor@northgate.example", "app.obvilin.com"));
            auth.Get_SSO_SAML_AuthRequestEncoded("ID_2", "https://app.obvilin.com/app/public/login_SAML.aspx", endpoint, false, false, "");
            Assert.Throws<SoapFault>(() => auth.RequestToken_SAML("13002", "en", good, "R", "R", "ID_2", "amara.okafor@northgate.example", "app.obvilin.com"));
            Assert.Throws<SoapFault>(() => auth.Get_SSO_SAML_AuthRequestEncoded("ID_3", "x", "https://elsewhere.example/saml", false, false, ""));
            auth.Get_SSO_SAML_AuthRequestEncoded("ID_4", "https://app.obvilin.com/app/public/login_SAML.aspx", endpoint, false, false, "");
            good = SamlResponse("ID_4", "https://sso.northgate.example/saml", "amara.okafor@northgate.example");
            Assert.NotEqual("", auth.RequestToken_SAML("13002", "en", good, "R", "R", "ID_4", "amara.okafor@northgate.example", "app.obvilin.com").Tables[0].Rows[0]["Token"]);

            // An impersonation code works once.
            Assert.Equal("app.receipts-app.example", master.Impersonation_GetSingleUseTokenInfo("IMP-13005-4Q7Z").Tables["Info"].Rows[0]["ServerAddress"]);
            Assert.Throws<SoapFault>(() => master.Impersonation_GetSingleUseTokenInfo("IMP-13005-4Q7Z"));
            Assert.Throws<SoapFault>(() => master.Impersonation_GetSingleUseTokenInfo("IMP-13005-USED"));
        }

        /// <summary>The ID of a base64 AuthnRequest, deflated as the redirect binding sends it.</summary>
        static string RequestID(string encoded)
        {
            using var inflate = new DeflateStream(new MemoryStream(Convert.FromBase64String(encoded)), CompressionMode.Decompress);
            return (string)XElement.Load(inflate).Attribute("ID");
        }

        static string SamlResponse(string inResponseTo, string issuer, string nameID)
        {
            XNamespace p = "urn:oasis:names:tc:SAML:2.0:protocol", a = "urn:oasis:names:tc:SAML:2.0:assertion";
            var response = new XElement(p + "Response", new XAttribute("InResponseTo", inResponseTo),
                new XElement(a + "Issuer", issuer),
                new XElement(p + "Status", new XElement(p + "StatusCode", new XAttribute("Value", "urn:oasis:names:tc:SAML:2.0:status:Success"))),
                new XElement(a + "Assertion", new XElement(a + "Subject", new XElement(a + "NameID", nameID))));
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(response.ToString()));
        }

        static void Post(string relayState, string samlResponse)
        {
            using var http = new HttpClient();
            var form = new FormUrlEncodedContent(new Dictionary<string, string> { { "SAMLResponse", samlResponse }, { "RelayState", relayState } });
            http.PostAsync("https://app.receipts-app.example/app/public/login_SAML.aspx", form).Result.EnsureSuccessStatusCode();
        }
    }
}
