/*
 * Holds a company's single sign-on settings and the values of one sign-in exchange. The first
 * group holds stored settings: method, password fallback, authentication and web addresses, and
 * SAML endpoints with options to compress, sign or redirect the request. The second group carries
 * per-request data: the built request URL and HTTP method, the encoded request and its ID, relay
 * state, user identity and language. It also holds the SAML response returned for
 * service-provider-initiated sign-in.
 */
using System;

namespace SharedCode.Entity {
    using System.Xml.Serialization;
    using System.Net.Http;
    using System.Xml.XPath;
    using System.Security.Cryptography.X509Certificates;
    public class SsoEntity : BaseEntity {

        #region db properties
        public String AuthenticationMethod { get; set; }
        public bool AllowPasswordFallback { get; set; }
        public String AuthenticationURL { get; set; }
        public bool SAMLCompressRequest { get; set; }
        public String SAMLPostEndpoint { get; set; }
        public String SAMLRedirectEndpoint { get; set; }
        public bool SAMLSignRequest { get; set; }
        public bool SAMLUseRedirect { get; set; }
        public String WebAppServerAddress { get; set; }
        #endregion

        #region non-db stuff
        public String SAMLRequestURL { get; set; }
        public String SAMLRequestHttpMethod { get; set; }
        public String AuthRequestEncoded { get; set; }
        public String AuthRequestID { get; set; }
        public String RelayState { get; set; }
        public String UserID { get; set; }
        public String EmailAddress { get; set; }
        public String Language { get; set; }

        //following two used for SP-initiated SSO
        public String SAMLResponse { get; set; }
        public String RelayStateResponse { get; set; }
        #endregion
    }
}
