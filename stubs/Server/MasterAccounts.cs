// Stands in for the company's web services: master.asmx, the SAML hand-over and impersonation tokens.
using System;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace ObviLin.Server
{
    public partial class MasterService
    {
        /// <summary>
        /// POST /app/public/login_SAML.aspx (the web app's page the identity provider posts to):
        /// keeps SAMLResponse under its RelayState until the app fetches it.
        /// </summary>
        public static async Task<IResult> ReceiveSamlResponse(HttpContext context, Store store)
        {
            var form = await context.Request.ReadFormAsync();
            string relayState = form["RelayState"], response = form["SAMLResponse"];
            if (string.IsNullOrEmpty(relayState) || string.IsNullOrEmpty(response))
                return Results.BadRequest("SAMLResponse and RelayState are required.");
            KeepSamlResponse(store, relayState, response);
            return Results.Content("<html><body>Signed in. You can return to the app.</body></html>", "text/html");
        }

        /// <summary>Keeps a SAMLResponse under its RelayState, in place of an earlier one.</summary>
        public static void KeepSamlResponse(Store store, string relayState, string response)
        {
            lock (store)
            {
                var responses = store["SamlResponses"];
                foreach (var old in responses.AsEnumerable().Where(r => r.Field<string>("RelayState") == relayState).ToList())
                    responses.Rows.Remove(old);
                responses.Rows.Add(relayState, response, DateTime.UtcNow);
            }
        }

        /// <summary>
        /// Tables[0]: the response posted for the relay state (no row when none came).
        /// </summary>
        public DataSet Get_SSO_SAML_AuthResponseEncoded(string RelayState)
        {
            var table = Store.NewTable("Table", "AuthResponseEncoded");
            foreach (var r in store["SamlResponses"].AsEnumerable().Where(r => r.Field<string>("RelayState") == RelayState))
                table.Rows.Add(r["AuthResponseEncoded"]);
            return Store.Reply(table);
        }

        /// <summary>
        /// Tables[0] row 0: Deleted, the number of responses removed.
        /// </summary>
        public DataSet Delete_SSO_SAML_AuthResponseEncoded(string RelayState)
        {
            var rows = store["SamlResponses"].AsEnumerable().Where(r => r.Field<string>("RelayState") == RelayState).ToList();
            foreach (var r in rows)
                store["SamlResponses"].Rows.Remove(r);
            var table = Store.NewTable("Table", "Deleted:Int32");
            table.Rows.Add(rows.Count);
            return Store.Reply(table);
        }

        /// <summary>
        /// "Info" row 0: the server and a fresh session token of the user the QR code was issued
        /// for. A code works once and until it expires.
        /// </summary>
        public DataSet Impersonation_GetSingleUseTokenInfo(string SingleUseToken)
        {
            var token = store["ImpersonationTokens"].AsEnumerable().FirstOrDefault(t => t.Field<string>("Token") == SingleUseToken?.Trim());
            if (token == null || token.Field<bool>("Used") || token.Field<DateTime>("Expires") < DateTime.UtcNow)
                throw new SoapFault("This impersonation code is not valid or has already been used.");
            token["Used"] = true;

            var user = store.UserByID(token.Field<long>("UserID"));
            var table = Store.NewTable("Info", "ServerAddress", "Token");
            table.Rows.Add(store.CompanyOf(user)["ServerAddress"], store.NewToken(user));
            return Store.Reply(table);
        }
    }
}
