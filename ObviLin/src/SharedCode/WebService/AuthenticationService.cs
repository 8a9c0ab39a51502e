/*
 * Wraps the authentication web service's SOAP 1.2 operations as async methods. Each method packs
 * its arguments into a name-to-value dictionary. It passes that dictionary, the endpoint from
 * GetURL, the namespace field and the operation name to the inherited SendSOAP12Request, then
 * casts the returned object to a DataSet or a string. Password, OpenID and SAML sign-in each go
 * through a RequestToken call, and GetSessionInfo looks up session data by token.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Net.Http;
using Xamarin.Essentials;

namespace SharedCode.WebService
{
	class AuthenticationService : SoapService, ISoapService
	{
		/// <summary>
		/// The URL is rebuilt from Session.WebServer on every call, so a changed server is used
		/// from the next request on.
		/// </summary>
		public string GetURL() { return "https://" + Session.WebServer + "/epwebservices/authentication.asmx"; }

		/// <summary>
		/// Sent as the SOAP namespace with every operation in this class.
		/// </summary>
		private string wsNameSpace = "https://obvilin.com/epWebServices";

		public AuthenticationService()
		{
		}


		public async System.Threading.Tasks.Task<DataSet> GetSessionInfo(string Token)
		{
			Dictionary<string, object> param = new Dictionary<string, object>() { { "Token", Token } };
			// The cast expects a DataSet; a returned object of another type throws
			// InvalidCastException, while null passes through as null.
			return (DataSet)(await SendSOAP12Request(GetURL(), wsNameSpace, param, "GetSessionInfo"));
		}

		#region User Authentication
		public async System.Threading.Tasks.Task<DataSet> RequestToken_Password(string EmailAddress, string Password, string Language)
		{
			// The inherited InitParameters seeds the dictionary from the email and password, and
			// Language is added afterwards.
			Dictionary<string, object> param = InitParameters(EmailAddress, Password);
			param.Add("Language", Language);

			object result = await (SendSOAP12Request(GetURL(), wsNameSpace, param, "RequestToken_Password"));
			return (DataSet)result;
		}

		public async System.Threading.Tasks.Task<DataSet> RequestToken_OpenID(string ResponseQuery)
		{
			// Unlike the SSO methods, which take the server address as an argument, this method
			// reads it from Session.WebServer.
			Dictionary<string, object> param = new Dictionary<string, object>() { { "WebAppServerAddress", Session.WebServer } , { "ResponseQuery", ResponseQuery } };
			object result = await SendSOAP12Request(GetURL(), wsNameSpace, param, "RequestToken_OpenID");
			return (DataSet)result;
		}

		public async System.Threading.Tasks.Task<string> ForgotPassword(string EmailAddress)
		{
			Dictionary<string, object> param = new Dictionary<string, object>() { { "EmailAddress", EmailAddress } };
			object result = await SendSOAP12Request(GetURL(), wsNameSpace, param, "ForgotPassword");
			// The string reply is returned unchanged; its content comes entirely from the service.
			return (string)result;
		}
		#endregion

		#region SSO
		public async System.Threading.Tasks.Task<DataSet> GetAuthenticationInfo(string EmailAddress, string Language, string WebAppServerAddress)
		{
			// Platform is always sent as PlatformEnum.Mobile, whatever the caller passes.
			Dictionary<string, object> param = new Dictionary<string, object>() { { "EmailAddress", EmailAddress }, { "Language", Language }, { "WebAppServerAddress", WebAppServerAddress }, { "Platform", PlatformEnum.Mobile } };
			object result = await SendSOAP12Request(GetURL(), wsNameSpace, param, "GetAuthenticationInfo");
			return (DataSet)result;
		}

		#region SAML
		public async System.Threading.Tasks.Task<string> Get_SSO_SAML_AuthRequestEncoded(string RequestID, string RedirectURL, string DestinationURL, bool SignAuthRequest, bool CompressAuthRequest)
		{
			Dictionary<string, object> param = new Dictionary<string, object>() {
				{ "RequestID", RequestID },
				{ "RedirectURL", RedirectURL },
				{ "DestinationURL", DestinationURL },
				{ "SignAuthRequest", SignAuthRequest },
				{ "CompressAuthRequest", CompressAuthRequest },
				{ "WebAppServerAddress", "" } //SP INITIATED
			};
			object result = await SendSOAP12Request(GetURL(), wsNameSpace, param, "Get_SSO_SAML_AuthRequestEncoded");
			return (string)result;
		}

		/// <summary>
		/// Takes an encoded request, such as the string Get_SSO_SAML_AuthRequestEncoded returns,
		/// together with the relay state and the algorithm name, and returns the service's encoded
		/// signature as a string.
		/// </summary>
		public async System.Threading.Tasks.Task<string> Get_SSO_SAML_AuthRequestSignatureEncoded(string AuthRequestEncoded, string RelayState, string SignatureAlgorithm)
		{
			Dictionary<string, object> param = new Dictionary<string, object>() {
				{ "AuthRequestEncoded", AuthRequestEncoded },
				{ "RelayState", RelayState },
				{ "SignatureAlgorithm", SignatureAlgorithm },
			};
			object result = await SendSOAP12Request(GetURL(), wsNameSpace, param, "Get_SSO_SAML_AuthRequestSignatureEncoded");
			return (string)result;
		}

		/// <summary>
		/// Completes SAML sign-in by sending the encoded response with the request ID and the relay
		/// states of both legs. The values produced at the request step must therefore be kept
		/// until the response arrives.
		/// </summary>
		public async System.Threading.Tasks.Task<DataSet> RequestToken_SAML(string UserID, string Language, string AuthResponseEncoded, string RelayStateRequest, string RelayStateResponse, string AuthRequestID, string LoginEmailAddress, string WebAppServerAddress)
		{
			Dictionary<string, object> param = new Dictionary<string, object>() { 
				{ "UserID", UserID }
				,{ "Language", Language }
				,{ "AuthResponseEncoded", AuthResponseEncoded }
				,{ "RelayStateRequest", RelayStateRequest }
				,{ "RelayStateResponse", RelayStateResponse }
				,{ "AuthRequestID", AuthRequestID }
				,{ "LoginEmailAddress", LoginEmailAddress }
				,{ "WebAppServerAddress", WebAppServerAddress } };
			object result = await SendSOAP12Request(GetURL(), wsNameSpace, param, "RequestToken_SAML");
			return (DataSet)result;
		}
		#endregion SAML

		#endregion SSO
	}
}
