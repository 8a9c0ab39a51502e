// Stands in for the company's web services: main.asmx's card transactions, their trash and the Plaid bank links.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Microsoft.AspNetCore.Http;

namespace ObviLin.Server
{
    /// <summary>
    /// Transactions: a card or bank line of a user; open while ExpenseID is 0, in the trash while
    /// TransactionType is 1 (personal) or 4 (deleted). Plaid: the bank accounts a user linked, each
    /// with its template. PlaidAuthoring: whom a user lets link banks on their behalf. BankAccounts:
    /// the accounts each user holds at the banks the link page offers.
    /// </summary>
    public partial class MainService
    {
        /// <summary>Transaction types that put a transaction in the trash.</summary>
        private static readonly int[] TrashTypes = { 1, 4 };

        #region Transactions
        /// <summary>
        /// "Transactions": the user's open transactions; "CompanySettings": whether they may be
        /// changed and whether the company uses Plaid.
        /// </summary>
        public DataSet trGetTransactionsByUser(string Token, long UserID)
        {
            var user = store.UserByToken(Token);
            var owner = SameCompanyUser(user, UserID);
            var company = store.CompanyOf(owner);
            var settings = Store.NewTable("CompanySettings", "AllowTransactionModifications:Boolean", "PlaidEnabled:Boolean");
            settings.Rows.Add(company["AllowTransactionModifications"], company["PlaidEnabled"] as bool? == true);
            return Store.Reply(TransactionTable(owner, false), settings);
        }

        /// <summary>
        /// "Transactions": the user's trash.
        /// </summary>
        public DataSet trGetTransactionsPersonal(string Token, long UserID)
        {
            var user = store.UserByToken(Token);
            return Store.Reply(TransactionTable(SameCompanyUser(user, UserID), true));
        }

        /// <summary>
        /// Deletes every transaction in the user's trash.
        /// </summary>
        public bool trDeleteTransactionsPersonal(string Token, long UserID)
        {
            var user = store.UserByToken(Token);
            long ownerID = SameCompanyUser(user, UserID).Field<long>("ID");
            foreach (var t in OpenTransactions(ownerID, true).ToList())
                store["Transactions"].Rows.Remove(t);
            return true;
        }

        private IEnumerable<DataRow> OpenTransactions(long userID, bool trash)
        {
            return store["Transactions"].AsEnumerable().Where(t => t.Field<long>("UserID") == userID && t.Field<long>("ExpenseID") == 0
                && TrashTypes.Contains(t.Field<int>("TransactionType")) == trash);
        }

        private DataTable TransactionTable(DataRow owner, bool trash)
        {
            var table = Store.NewTable("Transactions", "ID:Int64", "UserID:Int64", "UserName", "DateIncurred:DateTime", "Vendor", "ReceiptTotal:Decimal", "Total:Decimal",
                "TransactionIcon:Int32", "TransactionIconURL", "TransactionType:Int32", "ReceiptTotalCountryLetterCode", "TotalCountryLetterCode", "AllowHiddenTransactions:Boolean",
                "InstitutionID", "InstitutionName", "AccountName");
            foreach (var t in OpenTransactions(owner.Field<long>("ID"), trash).OrderByDescending(t => t.Field<DateTime>("DateIncurred")).ThenBy(t => t.Field<long>("ID")))
            {
                var link = PlaidOf(t);
                table.Rows.Add(t["ID"], owner["ID"], Store.UserName(owner), t["DateIncurred"], t["Vendor"], 0m, t["Total"], 0, DBNull.Value, t["TransactionType"], DBNull.Value,
                    t["CurrencyCode"], link?["AllowHiddenTransactions"] ?? false, link?["InstitutionID"] ?? DBNull.Value, link?["InstitutionName"] ?? DBNull.Value, link?["AccountName"] ?? DBNull.Value);
            }
            return table;
        }

        /// <summary>
        /// The bank link a transaction came through, null for one from a card feed.
        /// </summary>
        private DataRow PlaidOf(DataRow transaction)
        {
            if (!transaction.Table.Columns.Contains("PlaidID") || transaction.IsNull("PlaidID"))
                return null;
            return store["Plaid"].AsEnumerable().FirstOrDefault(p => p.Field<long>("ID") == transaction.Field<long>("PlaidID"));
        }
        #endregion

        #region Plaid bank links
        /// <summary>
        /// "Plaid": the bank accounts the token user linked.
        /// </summary>
        public DataSet trGetPlaidList(string Token)
        {
            var user = store.UserByToken(Token);
            var table = Store.NewTable("Plaid", "PlaidID:Int64", "InstitutionID", "InstitutionName", "AccountName", "LastLogDate:DateTime");
            foreach (var p in store["Plaid"].AsEnumerable().Where(p => p.Field<long>("UserID") == user.Field<long>("ID")).OrderBy(p => p.Field<long>("ID")))
                table.Rows.Add(p["ID"], p["InstitutionID"], p["InstitutionName"], p["AccountName"], p["LastLogDate"]);
            return Store.Reply(table);
        }

        /// <summary>
        /// The URL of the stand-in's link page (PlaidLinkEndpoint) for a new link (PlaidID 0) or to
        /// log in to the bank of an existing one again; nothing changes until the page completes.
        /// </summary>
        public string trGetPlaidLinkURL(string Token, long PlaidID, bool IsWebView)
        {
            var user = store.UserByToken(Token);
            if (!PlaidAllowed(user))
                throw new SoapFault("Bank linking is not enabled for your company.");
            if (PlaidID != 0)
                OwnPlaid(user, PlaidID);
            return "https://" + store.CompanyOf(user)["AppAddress"] + PlaidLinkEndpoint.Path + "?PlaidID=" + PlaidID + "&webview=" + (IsWebView ? "1" : "0") + "&Token=" + Token;
        }

        /// <summary>
        /// Removes the link; its transactions stay as they are.
        /// </summary>
        public bool trDeletePlaid(string Token, long PlaidID)
        {
            var user = store.UserByToken(Token);
            var link = OwnPlaid(user, PlaidID);
            foreach (var t in store["Transactions"].AsEnumerable().Where(t => PlaidOf(t) == link).ToList())
                t["PlaidID"] = DBNull.Value;
            store["Plaid"].Rows.Remove(link);
            return true;
        }

        /// <summary>
        /// Tables[0] row 0: the link's template.
        /// </summary>
        public DataSet trGetPlaidTemplate(string Token, long PlaidID)
        {
            var user = store.UserByToken(Token);
            var link = OwnPlaid(user, PlaidID);
            var table = Store.NewTable("Template", "PlaidID:Int64", "TemplateName", "AllowHiddenTransactions:Boolean", "PersonalCard:Boolean", "ReimburseCompanyID:Int64",
                "ReimburseEmployeeID:Int64", "NoSettlementID:Int64", "MarkExpensePersonal:Boolean", "AdminSeesAllTransactions:Boolean", "AutoExpense:Boolean",
                "AutoExpensePostingDay:Int32", "AccountOwnerFilter:Boolean", "Transaction_Administrator:Boolean");
            table.Rows.Add(link["ID"], link["TemplateName"], link["AllowHiddenTransactions"], link["PersonalCard"], link["ReimburseCompanyID"], link["ReimburseEmployeeID"],
                link["NoSettlementID"], link["MarkExpensePersonal"], link["AdminSeesAllTransactions"], link["AutoExpense"], link["AutoExpensePostingDay"], link["AccountOwnerFilter"],
                user["IsPlaidAdmin"]);
            return Store.Reply(table);
        }

        /// <summary>
        /// Saves the link's template. Payment types (0 = none) must be the company's; the posting
        /// day is 1 to 31.
        /// </summary>
        public bool trUpdatePlaidTemplate2(string Token, long PlaidID, string TemplateName, bool AllowHiddenTransactions, bool PersonalCard, long ReimburseCompanyID,
            long ReimburseEmployeeID, long NoSettlementID, bool MarkExpensePersonal, bool AdminSeesAllTransactions, bool AutoExpense, int AutoExpensePostingDay, bool AccountOwnerFilter)
        {
            var user = store.UserByToken(Token);
            var link = OwnPlaid(user, PlaidID);
            if (string.IsNullOrWhiteSpace(TemplateName))
                throw new SoapFault("The template name is empty.");
            if (AutoExpensePostingDay < 1 || AutoExpensePostingDay > 31)
                throw new SoapFault($"Posting day {AutoExpensePostingDay} is not a day of the month.");
            foreach (long id in new[] { ReimburseCompanyID, ReimburseEmployeeID, NoSettlementID })
                if (id != 0 && !store["PaymentTypes"].AsEnumerable().Any(p => p.Field<long>("ID") == id && p.Field<long>("CompanyID") == user.Field<long>("CompanyID")))
                    throw new SoapFault($"Payment type {id} was not found.");
            link["TemplateName"] = TemplateName.Trim();
            link["AllowHiddenTransactions"] = AllowHiddenTransactions;
            link["PersonalCard"] = PersonalCard;
            link["ReimburseCompanyID"] = ReimburseCompanyID;
            link["ReimburseEmployeeID"] = ReimburseEmployeeID;
            link["NoSettlementID"] = NoSettlementID;
            link["MarkExpensePersonal"] = MarkExpensePersonal;
            link["AdminSeesAllTransactions"] = AdminSeesAllTransactions;
            link["AutoExpense"] = AutoExpense;
            link["AutoExpensePostingDay"] = AutoExpensePostingDay;
            link["AccountOwnerFilter"] = AccountOwnerFilter;
            return true;
        }

        /// <summary>
        /// "UserAuthoring": the users who author for the token user, and whether each may link
        /// banks for them.
        /// </summary>
        public DataSet trGetPlaidAuthoringList(string Token)
        {
            var user = store.UserByToken(Token);
            var table = Store.NewTable("UserAuthoring", "ID:Int64", "UserName", "EmailAddress", "AllowPlaid:Boolean");
            foreach (var a in store["PlaidAuthoring"].AsEnumerable().Where(a => a.Field<long>("UserID") == user.Field<long>("ID")).OrderBy(a => a.Field<long>("ID")))
            {
                var author = store.UserByID(a.Field<long>("AuthorUserID"));
                table.Rows.Add(a["ID"], Store.UserName(author), author["EmailAddress"], a["AllowPlaid"]);
            }
            return Store.Reply(table);
        }

        public bool trUpdatePlaidAuthoring(string Token, long UserAuthoringID, bool AllowPlaid)
        {
            var user = store.UserByToken(Token);
            var row = store["PlaidAuthoring"].AsEnumerable().FirstOrDefault(a => a.Field<long>("ID") == UserAuthoringID && a.Field<long>("UserID") == user.Field<long>("ID"))
                ?? throw new SoapFault($"Authoring user {UserAuthoringID} was not found.");
            row["AllowPlaid"] = AllowPlaid;
            return true;
        }

        private DataRow OwnPlaid(DataRow user, long plaidID)
        {
            return store["Plaid"].AsEnumerable().FirstOrDefault(p => p.Field<long>("ID") == plaidID && p.Field<long>("UserID") == user.Field<long>("ID"))
                ?? throw new SoapFault($"Bank link {plaidID} was not found.");
        }

        /// <summary>
        /// Whether the user's company has turned Plaid on and does not hide it.
        /// </summary>
        private bool PlaidAllowed(DataRow user)
        {
            var company = store.CompanyOf(user);
            return company["PlaidEnabled"] as bool? == true && !company.Field<bool>("HidePlaid");
        }
        #endregion
    }

    /// <summary>
    /// The stand-in's link page, in place of the bank's: it lists the accounts the user holds
    /// (BankAccounts), or the account of the existing link, and an exit to the app. Following an
    /// account (Account=ID) completes the flow: the account is linked, or the existing link logged
    /// in again, and the page returns to the app with obvilin://plaidlinkexitandrefresh.
    /// </summary>
    public static class PlaidLinkEndpoint
    {
        public const string Path = "/plaid/link";

        public static IResult Page(HttpRequest request, Store store)
        {
            var q = request.Query;
            lock (store)
            {
                DataRow user;
                try
                {
                    user = store.UserByToken(q["Token"]);
                }
                catch (SoapFault e)
                {
                    return Results.Text(e.Message);
                }
                long.TryParse(q["PlaidID"], out long plaidID);
                var links = store["Plaid"];
                var link = links.AsEnumerable().FirstOrDefault(p => p.Field<long>("ID") == plaidID && p.Field<long>("UserID") == user.Field<long>("ID"));
                if (plaidID != 0 && link == null)
                    return Results.Text($"Bank link {plaidID} was not found.");
                var accounts = store["BankAccounts"].AsEnumerable().Where(a => a.Field<long>("UserID") == user.Field<long>("ID")
                    && (link == null || a.Field<string>("InstitutionID") == link.Field<string>("InstitutionID") && a.Field<string>("AccountName") == link.Field<string>("AccountName"))).ToList();
                if (!long.TryParse(q["Account"], out long accountID))
                    return Results.Content("<html><body>" + string.Concat(accounts.Select(a => $"<p><a href=\"{Path}{request.QueryString}&Account={a["ID"]}\">{a["InstitutionName"]}: {a["AccountName"]}</a></p>"))
                        + "<p><a href=\"obvilin://plaidlinkexit\">Exit</a></p></body></html>", "text/html");
                var account = accounts.FirstOrDefault(a => a.Field<long>("ID") == accountID);
                if (account == null)
                    return Results.Text($"Account {accountID} was not found.");
                if (link == null)
                {
                    link = links.NewRow();
                    link["ID"] = Store.NextID(links);
                    link["UserID"] = user["ID"];
                    link["InstitutionID"] = account["InstitutionID"];
                    link["InstitutionName"] = account["InstitutionName"];
                    link["AccountName"] = account["AccountName"];
                    link["TemplateName"] = account["InstitutionName"];
                    foreach (var column in new[] { "AllowHiddenTransactions", "PersonalCard", "MarkExpensePersonal", "AdminSeesAllTransactions", "AutoExpense", "AccountOwnerFilter" })
                        link[column] = false;
                    foreach (var column in new[] { "ReimburseCompanyID", "ReimburseEmployeeID", "NoSettlementID" })
                        link[column] = 0L;
                    link["AutoExpensePostingDay"] = 1;
                    links.Rows.Add(link);
                }
                link["LastLogDate"] = DateTime.UtcNow;
                return Results.Redirect("obvilin://plaidlinkexitandrefresh");
            }
        }
    }
}
