// Stands in for the company's web services: authentication.asmx, sign-in and the session's user.
using System;
using System.Data;
using System.Linq;

namespace ObviLin.Server
{
    public partial class AuthenticationService
    {
        public const int MaxFailedLogins = 5;
        public const string UnknownEmail = "No account was found for this e-mail address.";

        /// <summary>
        /// The permission titles the client knows, each with the users' column that grants it.
        /// </summary>
        public static readonly string[] PermissionTitles =
        {
            "Expense Manager", "Accounting Rights", "Private Vendors", "Private Project Numbers", "Private Billable Sources",
            "Private Attendees", "Split Expenses", "Imaging Upload", "Settings Manager",
        };

        private readonly Store store;

        public AuthenticationService(Store store)
        {
            this.store = store;
        }

        /// <summary>
        /// Row 0: CompanyStatus (null when the company may sign in, otherwise the text shown) and
        /// how the user signs in.
        /// </summary>
        public DataSet GetAuthenticationInfo(string EmailAddress, string Language, string WebAppServerAddress, string Platform)
        {
            var table = Store.NewTable("Table", "CompanyStatus", "AuthenticationMethod", "AllowPasswordFallback:Boolean", "AuthenticationURL", "UserID", "EmailAddress", "Language");
            var user = store.UserByEmail(EmailAddress);
            if (user == null)
            {
                table.Rows.Add(UnknownEmail, DBNull.Value, false, DBNull.Value, DBNull.Value, DBNull.Value, DBNull.Value);
            }
            else
            {
                var company = store.CompanyOf(user);
                table.Rows.Add(company["CompanyStatus"], company["AuthenticationMethod"], company["AllowPasswordFallback"], company["AuthenticationURL"],
                    user["ID"].ToString(), user["EmailAddress"], string.IsNullOrEmpty(Language) ? user["LanguageID"] : Language);
                if (company["AuthenticationMethod"] as string == "SAML")
                    return Store.Reply(table, SamlParameters(company));
            }
            return Store.Reply(table);
        }

        /// <summary>
        /// Row 0: Token ("" when refused) and ReachFailedCountLimit. After MaxFailedLogins wrong
        /// passwords in a row the account is locked until the server restarts.
        /// </summary>
        public DataSet RequestToken_Password(string EmailAddress, string Password, string Language)
        {
            var table = Store.NewTable("Table", "Token", "ReachFailedCountLimit:Boolean");
            var user = store.UserByEmail(EmailAddress);
            if (user == null)
            {
                table.Rows.Add("", false);
            }
            else if (user.Field<int>("FailedLogins") >= MaxFailedLogins)
            {
                table.Rows.Add("", true);
            }
            else if (user.Field<string>("Password") == Password)
            {
                user["FailedLogins"] = 0;
                if (!string.IsNullOrEmpty(Language))
                    user["LanguageID"] = Language;
                table.Rows.Add(store.NewToken(user), false);
            }
            else
            {
                user["FailedLogins"] = user.Field<int>("FailedLogins") + 1;
                table.Rows.Add("", user.Field<int>("FailedLogins") >= MaxFailedLogins);
            }
            return Store.Reply(table);
        }

        /// <summary>
        /// "OK" once the reset is recorded (PasswordResets), otherwise the text to show.
        /// </summary>
        public string ForgotPassword(string EmailAddress)
        {
            var user = store.UserByEmail(EmailAddress);
            if (user == null)
                return UnknownEmail;
            store["PasswordResets"].Rows.Add(user["ID"], user["EmailAddress"], DateTime.UtcNow);
            return "OK";
        }

        /// <summary>
        /// "Session" (the user), "Permissions" (one row per known title) and "Misc" (company
        /// settings and the user's approver flag).
        /// </summary>
        public DataSet GetSessionInfo(string Token)
        {
            var user = store.UserByToken(Token);
            var company = store.CompanyOf(user);
            var currency = store.CurrencyByID(user.Field<long>("DefaultCurrencyID"));

            var session = Store.NewTable("Session", "UserID:Int64", "DefaultCurrencyID:Int64", "CurrencyCountryID:Int64", "UserName", "CompanyGUID", "EmailAddress", "Token");
            session.Rows.Add(user["ID"], user["DefaultCurrencyID"], currency["CountryID"], Store.UserName(user), company["CompanyGUID"], user["EmailAddress"], Token);

            var granted = user.Field<string>("Permissions").Split(',').Select(p => p.Trim()).ToList();
            var permissions = Store.NewTable("Permissions", "PermissionTitle", "PermissionValue:Boolean");
            foreach (var title in PermissionTitles)
                permissions.Rows.Add(title, granted.Contains(title));

            var misc = Store.NewTable("Misc", "IsApprover:Boolean", "AllowCashAdvance:Boolean", "AllowTransactionModifications:Boolean", "GDPR_Enabled:Boolean", "TravelSite:Int32",
                "IsPlaidAdmin:Boolean", "ShowPlaidIntro:Boolean", "CreditCardReminder:Boolean", "CreditCardMandatory:Boolean", "CreditCardNotice", "HidePlaid:Boolean", "WhiteLabel_LoginLogoURL");
            misc.Rows.Add(user["IsApprover"], company["AllowCashAdvance"], company["AllowTransactionModifications"], company["GDPR_Enabled"], company["TravelSite"],
                user["IsPlaidAdmin"], company["ShowPlaidIntro"], company["CreditCardReminder"], company["CreditCardMandatory"], company["CreditCardNotice"], company["HidePlaid"],
                company["WhiteLabel_LoginLogoURL"]);

            return Store.Reply(session, permissions, misc);
        }
    }
}
