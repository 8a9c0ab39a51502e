/*
 * Each admin operation is one SOAP 1.2 call made through SendSOAP12Request. Fields builds the
 * parameter map, starting with the session token and adding the named values, and Send posts it to
 * the admin endpoint. Each method then casts the reply: a DataSet for tables, a string for text,
 * and bool.Parse on the text for yes/no calls. A null or non-boolean reply therefore throws
 * instead of returning false.
 */
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using SharedCode.Entity;

namespace SharedCode.WebService
{
    /// <summary>
    /// Client for the admin service on the user's server: push-notification device registrations,
    /// company settings and billing, and transaction flags. Every call carries the session token.
    /// Boolean results come back as "True"/"False" text.
    /// </summary>
    class AdminService : SoapService, ISoapService
    {
        /// <summary>
        /// Used both as the XML namespace of the request elements and as the prefix of the SOAP
        /// action, giving namespace + "/" + method name.
        /// </summary>
        private readonly string wsNameSpace = "https://obvilin.com/epWebServices";

        public string GetURL()
        {
            // Rebuilt on every call from Session.WebServer, so the call goes to whatever server is
            // set at that moment, and that server must be known before the first call.
            return "https://" + Session.WebServer + "/epwebservices/admin.asmx";
        }

        private async Task<object> Send(string methodName, Dictionary<string, object> fields)
        {
            // A timeout of 0 selects Constant.ConnectionTimeout, and true makes a failure be
            // logged with the request and reply text before it is rethrown.
            return await SendSOAP12Request(GetURL(), wsNameSpace, fields, methodName, 0, true);
        }

        private Dictionary<string, object> Fields(params (string Name, object Value)[] values)
        {
            // The token is always the first entry, so a value named "Token", or any repeated name,
            // makes Dictionary.Add throw ArgumentException.
            var fields = InitParameters(Session.UserToken);
            foreach (var v in values)
                fields.Add(v.Name, v.Value);
            return fields;
        }

        #region Notifier
        public async Task<List<UserDeviceEntity>> ntGetUserDeviceByDeviceUUID(string DeviceUUID)
        {
            var ds = (DataSet)await Send("ntGetUserDeviceByDeviceUUID", Fields(("DeviceUUID", DeviceUUID)));
            // If the reply has no result, Send returns null and this line throws; otherwise the
            // rows of the first table are mapped to UserDeviceEntity objects.
            return Tools.CreateListFromTable<UserDeviceEntity>(ds.Tables[0]);
        }

        public async Task<bool> ntDeleteUserDeviceByID(string ID)
        {
            // bool.Parse accepts "True" or "False" in any letter case, but throws on null or on
            // any other text.
            return bool.Parse((string)await Send("ntDeleteUserDeviceByID", Fields(("ID", ID))));
        }

        /// <summary>
        /// DeviceID is the push token of this device.
        /// </summary>
        public async Task<bool> ntAddUserDevice(string DeviceID, string DeviceType, string DeviceUUID, bool Disabled, string AppVersion, string LanguageID)
        {
            // The bool Disabled is sent as "true" or "false"; null strings are sent as xsi:nil
            // elements.
            var fields = Fields(("DeviceID", DeviceID), ("DeviceType", DeviceType), ("DeviceUUID", DeviceUUID), ("Disabled", Disabled), ("AppVersion", AppVersion), ("LanguageID", LanguageID));
            return bool.Parse((string)await Send("ntAddUserDevice", fields));
        }

        public async Task<bool> ntUpdateDeviceLanguage(string DeviceUUID, string LanguageID)
        {
            return bool.Parse((string)await Send("ntUpdateDeviceLanguage", Fields(("DeviceUUID", DeviceUUID), ("LanguageID", LanguageID))));
        }

        public async Task<bool> ntToggleUserDeviceDisabledByID(string ID)
        {
            return bool.Parse((string)await Send("ntToggleUserDeviceDisabledByID", Fields(("ID", ID))));
        }
        #endregion

        #region Company settings
        public async Task<string> smGet_PlaidEnabledNotice()
        {
            // With no named values, only the token is sent.
            return (string)await Send("smGet_PlaidEnabledNotice", Fields());
        }

        public async Task<DataSet> smGet_Company_Info_Communications_Report_Labels()
        {
            return (DataSet)await Send("smGet_Company_Info_Communications_Report_Labels", Fields());
        }

        public async Task<bool> smChange_Company_PlaidEnabled(bool PlaidEnabled)
        {
            return bool.Parse((string)await Send("smChange_Company_PlaidEnabled", Fields(("PlaidEnabled", PlaidEnabled))));
        }

        public async Task<DataSet> GetCompanyInfo_AddressCC()
        {
            return (DataSet)await Send("GetCompanyInfo_AddressCC", Fields());
        }

        public async Task<bool> UpdateCompanyInfo_AddressCC(string Address1, string Address2, string City, string Province, string PostalCode, string Country, bool BillCreditCard,
            string CreditCardType, string CreditCardNumber, string CreditCardName, int CreditCardExpiryMonth, int CreditCardExpiryYear)
        {
            // These are the same fields that BillingEntity holds, and the expiry month and year go
            // as plain integers in invariant form.
            var fields = Fields(("Address1", Address1), ("Address2", Address2), ("City", City), ("Province", Province), ("PostalCode", PostalCode), ("Country", Country),
                ("BillCreditCard", BillCreditCard), ("CreditCardType", CreditCardType), ("CreditCardNumber", CreditCardNumber), ("CreditCardName", CreditCardName),
                ("CreditCardExpiryMonth", CreditCardExpiryMonth), ("CreditCardExpiryYear", CreditCardExpiryYear));
            return bool.Parse((string)await Send("UpdateCompanyInfo_AddressCC", fields));
        }
        #endregion

        #region Transactions
        /// <summary>
        /// TransactionIDs is a comma-separated list.
        /// </summary>
        public async Task<bool> trSetTransactionType(string TransactionIDs, int TransactionType)
        {
            // The ID list is sent as one string, unchanged; the server splits it.
            return bool.Parse((string)await Send("trSetTransactionType", Fields(("TransactionIDs", TransactionIDs), ("TransactionType", TransactionType))));
        }

        /// <summary>
        /// Tables[0] rows: ID, PaymentTypeTitle.
        /// </summary>
        public async Task<DataSet> trGet_PaymentTypes(int Account)
        {
            return (DataSet)await Send("trGet_PaymentTypes", Fields(("Account", Account)));
        }
        #endregion
    }
}
