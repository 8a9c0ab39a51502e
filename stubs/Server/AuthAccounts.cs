// Stands in for the company's web services: authentication.asmx, single sign-on by OpenID and SAML.
using System;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Xml.Linq;
using Microsoft.AspNetCore.Http;

namespace ObviLin.Server
{
    /// <summary>
    /// The identity providers are stand-ins too: their pages are not shown. An OpenID provider
    /// returns to the app's login_openid.aspx with code = the user's subject at the provider
    /// (Users.SsoSubject); a SAML provider posts its response to login_SAML.aspx, which hands it to
    /// the master (MasterService.ReceiveSamlResponse).
    /// </summary>
    public partial class AuthenticationService
    {
        public const string NotConfirmed = "The identity provider did not confirm this sign-in.";

        private static readonly XNamespace samlp = "urn:oasis:names:tc:SAML:2.0:protocol";
        private static readonly XNamespace saml = "urn:oasis:names:tc:SAML:2.0:assertion";
        private static readonly byte[] signingKey = Encoding.UTF8.GetBytes("obvilin-standin-saml-key");

        /// <summary>
        /// "SSO": the SAML settings of the company, as ParamName/ParamValue rows.
        /// </summary>
        private static DataTable SamlParameters(DataRow company)
        {
            var table = Store.NewTable("SSO", "ParamName", "ParamValue");
            table.Rows.Add("saml_use_redirect", company.Field<bool>("SamlUseRedirect").ToString());
            table.Rows.Add("saml_redirect_endpoint", company["SamlRedirectEndpoint"]);
            table.Rows.Add("saml_post_endpoint", company["SamlPostEndpoint"]);
            table.Rows.Add("saml_sign_request", company.Field<bool>("SamlSignRequest").ToString());
            table.Rows.Add("saml_compress_request", company.Field<bool>("SamlCompressRequest").ToString());
            return table;
        }

        /// <summary>
        /// Row 0: Token for the user the OpenID provider confirmed (code = subject) on a company of
        /// this server that signs in by OpenID.
        /// </summary>
        public DataSet RequestToken_OpenID(string WebAppServerAddress, string ResponseQuery)
        {
            var query = HttpUtility.ParseQueryString(ResponseQuery ?? "");
            if (!string.IsNullOrEmpty(query["error"]))
                throw new SoapFault("The sign-in was cancelled at the identity provider (" + query["error"] + ").");
            var user = store["Users"].AsEnumerable().FirstOrDefault(u => !string.IsNullOrEmpty(query["code"]) && u.Field<string>("SsoSubject") == query["code"]);
            if (user == null || store.CompanyOf(user).Field<string>("AuthenticationMethod") != "OpenID" || store.CompanyOf(user).Field<string>("ServerAddress") != WebAppServerAddress)
                throw new SoapFault(NotConfirmed);

            var table = Store.NewTable("Table", "Token");
            table.Rows.Add(store.NewToken(user));
            return Store.Reply(table);
        }

        /// <summary>
        /// The AuthnRequest for a company's SAML endpoint, deflated when asked, in base64; kept in
        /// SamlRequests so the response can be matched to it.
        /// </summary>
        public string Get_SSO_SAML_AuthRequestEncoded(string RequestID, string RedirectURL, string DestinationURL, bool SignAuthRequest, bool CompressAuthRequest, string WebAppServerAddress)
        {
            if (string.IsNullOrEmpty(DestinationURL) || !store["Companies"].AsEnumerable().Any(c => c.Field<string>("AuthenticationMethod") == "SAML"
                && (c.Field<string>("SamlRedirectEndpoint") == DestinationURL || c.Field<string>("SamlPostEndpoint") == DestinationURL)))
                throw new SoapFault("No identity provider is set up for " + DestinationURL + ".");

            var request = new XElement(samlp + "AuthnRequest",
                new XAttribute(XNamespace.Xmlns + "samlp", samlp.NamespaceName), new XAttribute(XNamespace.Xmlns + "saml", saml.NamespaceName),
                new XAttribute("ID", RequestID), new XAttribute("Version", "2.0"), new XAttribute("IssueInstant", DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ")),
                new XAttribute("Destination", DestinationURL), new XAttribute("AssertionConsumerServiceURL", RedirectURL),
                new XElement(saml + "Issuer", "https://app.obvilin.com"));
            store["SamlRequests"].Rows.Add(RequestID, DestinationURL, RedirectURL, DateTime.UtcNow);

            var bytes = Encoding.UTF8.GetBytes(request.ToString(SaveOptions.DisableFormatting));
            if (CompressAuthRequest)
            {
                var buffer = new MemoryStream();
                using (var deflate = new DeflateStream(buffer, CompressionLevel.Optimal))
                    deflate.Write(bytes, 0, bytes.Length);
                bytes = buffer.ToArray();
            }
            return Convert.ToBase64String(bytes);
        }

        /// <summary>
        /// The redirect binding's signature over SAMLRequest, RelayState and SigAlg (all already
        /// URL-encoded); the stand-in signs with an HMAC key rather than an RSA certificate.
        /// </summary>
        public string Get_SSO_SAML_AuthRequestSignatureEncoded(string AuthRequestEncoded, string RelayState, string SignatureAlgorithm)
        {
            using (var hmac = new HMACSHA256(signingKey))
                return Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes("SAMLRequest=" + AuthRequestEncoded + "&RelayState=" + RelayState + "&SigAlg=" + SignatureAlgorithm)));
        }

        /// <summary>
        /// GET /saml/signin?login=NameID: the sign-in at a seeded SAML provider, followed from its page
        /// (the Referer: its redirect endpoint with SAMLRequest and RelayState). For a user of the
        /// provider's company it posts the response to the request's return page (kept as
        /// login_SAML.aspx keeps it) and redirects there.
        /// </summary>
        public static IResult SamlProviderSignIn(HttpContext context, Store store)
        {
            var page = context.Request.GetTypedHeaders().Referer;
            var query = HttpUtility.ParseQueryString(page?.Query ?? "");
            string login = context.Request.Query["login"], relayState = query["RelayState"];
            XElement request;
            try
            {
                var bytes = Convert.FromBase64String(query["SAMLRequest"] ?? "");
                try
                {
                    using var inflate = new DeflateStream(new MemoryStream(bytes), CompressionMode.Decompress);
                    request = XElement.Load(inflate);
                }
                catch (Exception)
                {
                    request = XElement.Parse(Encoding.UTF8.GetString(bytes));
                }
            }
            catch (Exception)
            {
                return Results.BadRequest("No SAMLRequest on the page this came from.");
            }

            string endpoint = page.GetLeftPart(UriPartial.Path);
            DataRow user;
            lock (store)
                user = store["Users"].AsEnumerable().FirstOrDefault(u => !string.IsNullOrEmpty(login) && u.Field<string>("SsoSubject") == login
                    && store.CompanyOf(u).Field<string>("SamlRedirectEndpoint") == endpoint);
            if (user == null || string.IsNullOrEmpty(relayState))
                return Results.BadRequest("The identity provider does not know " + login + ".");

            var response = new XElement(samlp + "Response", new XAttribute("InResponseTo", (string)request.Attribute("ID")),
                new XElement(saml + "Issuer", store.CompanyOf(user)["IdentityProvider"]),
                new XElement(samlp + "Status", new XElement(samlp + "StatusCode", new XAttribute("Value", "urn:oasis:names:tc:SAML:2.0:status:Success"))),
                new XElement(saml + "Assertion", new XElement(saml + "Subject", new XElement(saml + "NameID", login))));
            MasterService.KeepSamlResponse(store, relayState, Convert.ToBase64String(Encoding.UTF8.GetBytes(response.ToString())));
            return Results.Redirect((string)request.Attribute("AssertionConsumerServiceURL"));
        }

        /// <summary>
        /// Row 0: Token when the response answers the pending request (InResponseTo), comes from the
        /// company's provider (Issuer), succeeded, and names the signing-in user (NameID =
        /// SsoSubject). The request is used up either way.
        /// </summary>
        public DataSet RequestToken_SAML(string UserID, string Language, string AuthResponseEncoded, string RelayStateRequest, string RelayStateResponse, string AuthRequestID, string LoginEmailAddress, string WebAppServerAddress)
        {
            var request = store["SamlRequests"].AsEnumerable().FirstOrDefault(r => r.Field<string>("RequestID") == AuthRequestID);
            if (request == null || RelayStateRequest != RelayStateResponse)
                throw new SoapFault("This sign-in request is unknown or was already used.");
            store["SamlRequests"].Rows.Remove(request);

            var user = store.UserByEmail(LoginEmailAddress);
            XElement response;
            try
            {
                response = XElement.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(AuthResponseEncoded ?? "")));
            }
            catch (Exception)
            {
                throw new SoapFault(NotConfirmed);
            }
            if (user == null || user["ID"].ToString() != UserID || store.CompanyOf(user).Field<string>("AuthenticationMethod") != "SAML"
                || (string)response.Attribute("InResponseTo") != AuthRequestID
                || (string)response.Element(saml + "Issuer") != store.CompanyOf(user).Field<string>("IdentityProvider")
                || (string)response.Element(samlp + "Status")?.Element(samlp + "StatusCode")?.Attribute("Value") != "urn:oasis:names:tc:SAML:2.0:status:Success"
                || response.Descendants(saml + "NameID").Select(n => n.Value).FirstOrDefault() != user.Field<string>("SsoSubject"))
                throw new SoapFault(NotConfirmed);

            if (!string.IsNullOrEmpty(Language))
                user["LanguageID"] = Language;
            var table = Store.NewTable("Table", "Token");
            table.Rows.Add(store.NewToken(user));
            return Store.Reply(table);
        }
    }
}
