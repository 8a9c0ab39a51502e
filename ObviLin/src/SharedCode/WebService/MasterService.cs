using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;

namespace SharedCode.WebService
{
    /// <summary>
    /// Client for the master directory service on the fixed master host. It is called before the
    /// user's own server is known, so it sends no session token.
    /// </summary>
    class MasterService : SoapService, ISoapService
    {
        private readonly string wsNameSpace = "https://obvilin.com/epWebServices";

        public string GetURL()
        {
            return "https://" + Constant.MasterServerAddress + "/epwebservices/master.asmx";
        }

        /// <summary>
        /// Tables[0].Rows[0]: ServerAddress and AppAddress of the user's server.
        /// </summary>
        public async Task<DataSet> GetServerAddress(string EmailAddress)
        {
            var param = new Dictionary<string, object>() { { "EmailAddress", EmailAddress } };
            return (DataSet)await SendSOAP12Request(GetURL(), wsNameSpace, param, "GetServerAddress");
        }

        public async Task<DataSet> Get_SSO_SAML_AuthResponseEncoded(string RelayState)
        {
            var param = new Dictionary<string, object>() { { "RelayState", RelayState } };
            return (DataSet)await SendSOAP12Request(GetURL(), wsNameSpace, param, "Get_SSO_SAML_AuthResponseEncoded");
        }

        public async Task<DataSet> Delete_SSO_SAML_AuthResponseEncoded(string RelayState)
        {
            var param = new Dictionary<string, object>() { { "RelayState", RelayState } };
            return (DataSet)await SendSOAP12Request(GetURL(), wsNameSpace, param, "Delete_SSO_SAML_AuthResponseEncoded");
        }

        /// <summary>
        /// "Info" row 0: ServerAddress and Token of the user to impersonate.
        /// </summary>
        public async Task<DataSet> Impersonation_GetSingleUseTokenInfo(string SingleUseToken)
        {
            var param = new Dictionary<string, object>() { { "SingleUseToken", SingleUseToken } };
            return (DataSet)await SendSOAP12Request(GetURL(), wsNameSpace, param, "Impersonation_GetSingleUseTokenInfo");
        }

        /// <summary>
        /// "BackgroundInfo" row 0: URL, Expiry, Description.
        /// </summary>
        public async Task<DataSet> GetBackground()
        {
            return (DataSet)await SendSOAP12Request(GetURL(), wsNameSpace, new Dictionary<string, object>(), "GetBackground");
        }
    }
}
