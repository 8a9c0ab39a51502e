// Stands in for the company's web services: main.asmx, the expense data of the token user's company.
using System;
using System.Data;
using System.Linq;

namespace ObviLin.Server
{
    /// <summary>
    /// Every operation takes the session token first.
    /// </summary>
    public partial class MainService
    {
        private readonly Store store;

        public MainService(Store store)
        {
            this.store = store;
        }

        /// <summary>
        /// A user of the token user's company; a fault for any other.
        /// </summary>
        private DataRow SameCompanyUser(DataRow user, long userID)
        {
            var other = store.UserByID(userID);
            if (other == null || other.Field<long>("CompanyID") != user.Field<long>("CompanyID"))
                throw new SoapFault($"User {userID} was not found.");
            return other;
        }

        #region Session, user, settings
        /// <summary>
        /// "CurrencyList": the company's currencies, the user's own first.
        /// </summary>
        public DataSet spGet_MyCurrencyList(string Token)
        {
            var user = store.UserByToken(Token);
            var table = Store.NewTable("CurrencyList", "ID:Int64", "CurrencyCode", "CurrencyTitle");
            foreach (var c in store["Currencies"].AsEnumerable().OrderBy(c => c.Field<long>("ID") == user.Field<long>("DefaultCurrencyID") ? 0 : 1).ThenBy(c => c.Field<long>("ID")))
                table.Rows.Add(c["ID"], c["CountryLetterCode"], c["CurrencyTitle"]);
            return Store.Reply(table);
        }

        /// <summary>
        /// "PasswordStatus": expired when the company's maximum age (days, 0 = none) has passed
        /// since the last change; an update is required then or when the user is marked for it.
        /// </summary>
        public DataSet spGet_PasswordStatus(string Token)
        {
            var user = store.UserByToken(Token);
            int maximumAge = store.CompanyOf(user).Field<int>("PasswordMaximumAge");
            bool expired = maximumAge > 0 && user.Field<DateTime>("PasswordChanged").AddDays(maximumAge) < DateTime.UtcNow;

            var table = Store.NewTable("PasswordStatus", "PasswordUpdateRequired:Boolean", "PasswordExpired:Boolean");
            table.Rows.Add(expired || user.Field<bool>("MustChangePassword"), expired);
            return Store.Reply(table);
        }

        /// <summary>
        /// "Misc": the company's imaging and matching settings and what the user may author.
        /// </summary>
        public DataSet emGet_ExpenseManager_Info(string Token)
        {
            var user = store.UserByToken(Token);
            var company = store.CompanyOf(user);
            var table = Store.NewTable("Misc", "ImagingEnabled:Boolean", "ImagingRecognitionEnabled:Boolean", "CanAuthor:Boolean", "CanAuthorForSelf:Boolean", "MinimumMatch:Decimal", "SubmitCompletedOnly:Boolean");
            table.Rows.Add(company["ImagingEnabled"], company["ImagingRecognitionEnabled"], user["CanAuthor"], user["CanAuthorForSelf"], company["MinimumMatch"], company["SubmitCompletedOnly"]);
            return Store.Reply(table);
        }

        /// <summary>
        /// The user's open items of a kind: 1 card transactions neither expensed nor marked
        /// (TransactionType 0), 2 wallet receipts not attached to an expense and not in the trash,
        /// 3 travel bookings neither expensed, hidden nor cancelled.
        /// </summary>
        public long emGetItemCount(string Token, long UserID, int ItemType)
        {
            var user = store.UserByToken(Token);
            long userID = SameCompanyUser(user, UserID).Field<long>("ID");
            switch (ItemType)
            {
                case 1:
                    return store["Transactions"].AsEnumerable().Count(t => t.Field<long>("UserID") == userID && t.Field<long>("ExpenseID") == 0 && t.Field<int>("TransactionType") == 0);
                case 2:
                    return store["Files"].AsEnumerable().Count(f => f.Field<long>("UserID") == userID && f.Field<long>("ExpenseID") == 0 && f.IsNull("FlaggedForDeletion"));
                case 3:
                    return store["Travel"].AsEnumerable().Count(t => t.Field<long>("UserID") == userID && t.Field<long>("ExpenseID") == 0 && !t.Field<bool>("Hidden") && !t.Field<bool>("Cancelled"));
                default:
                    throw new SoapFault($"Unknown item type {ItemType}.");
            }
        }
        #endregion

        #region Reports
        /// <summary>
        /// "Reports": the user's own reports; ViewType 0 open (Status 0), 1 submitted, 2 approved.
        /// </summary>
        public DataSet emGet_Reports_Self(string Token, int ViewType)
        {
            var user = store.UserByToken(Token);
            var reports = store["Reports"].AsEnumerable().Where(r => r.Field<long>("AuthorUserID") == user.Field<long>("ID") && r.Field<int>("Status") == ViewType);
            return Store.Reply(ReportTable(reports, ViewType));
        }

        /// <summary>
        /// "Reports": the submitted reports waiting for the user's approval.
        /// </summary>
        public DataSet emGet_Reports_Approving(string Token)
        {
            var user = store.UserByToken(Token);
            var reports = store["Reports"].AsEnumerable().Where(r => r.Field<int>("Status") == 1 && r.Field<long>("ApproverUserID") == user.Field<long>("ID"));
            return Store.Reply(ReportTable(reports, 1));
        }

        /// <summary>
        /// One row per report, with its expenses counted and summed from Expenses, and what the
        /// viewer (by default the author) may do with it (MainReports.cs); NeedsAttention 1 while
        /// the viewer has expenses in it to act on (CanEdit, Approves in MainExpenses.cs).
        /// </summary>
        private DataTable ReportTable(System.Collections.Generic.IEnumerable<DataRow> reports, int viewType, DataRow viewer = null)
        {
            var table = Store.NewTable("Reports", "ID:Int64", "ReportID:Int64", "ReportTitle", "ExpenseCount:Int32", "ItemCount:Int32", "UserTotal:Decimal", "CountryLetterCode",
                "AuthorUserID:Int64", "UserFirstName", "UserLastName", "SubmittedBy", "DaysPending:Int32", "TrackingID:Int64", "IsDeclined:Boolean", "IsApproved:Boolean", "ViewType:Int32",
                "Summary", "UserReportComplete:Boolean", "CanAuthor:Boolean", "IsAccounting:Boolean", "NeedsAttention:Int32", "RequiresEdit:Boolean");
            foreach (var r in reports.OrderBy(r => r.Field<long>("ID")))
            {
                var author = store.UserByID(r.Field<long>("AuthorUserID"));
                var expenses = store["Expenses"].AsEnumerable().Where(e => e.Field<long>("ReportID") == r.Field<long>("ID") && !IsSplit(e)).ToList();
                var currency = store.CurrencyByID(author.Field<long>("DefaultCurrencyID"));
                int daysPending = r.IsNull("SubmittedDate") ? 0 : (int)(DateTime.UtcNow - r.Field<DateTime>("SubmittedDate")).TotalDays;
                table.Rows.Add(r["ID"], r["ID"], r["ReportTitle"], expenses.Count, expenses.Count, expenses.Sum(e => e.Field<decimal>("Total")), currency["CountryLetterCode"],
                    author["ID"], author["FirstName"], author["LastName"], Store.UserName(author), daysPending, r["TrackingID"], r["IsDeclined"], r.Field<int>("Status") == 2, viewType,
                    r.Table.Columns.Contains("Summary") ? r["Summary"] : DBNull.Value, r.Field<int>("Status") > 0, MayAuthorFor(viewer ?? author, author.Field<long>("ID")), IsAccounting(viewer ?? author),
                    expenses.Any(e => CanEdit(viewer ?? author, e) || Approves(viewer ?? author, e)) ? 1 : 0, false);
            }
            return table;
        }
        #endregion

        #region Look-ups
        /// <summary>
        /// Tables[0]: the company's categories.
        /// </summary>
        public DataSet emGet_CategoryList(string Token)
        {
            var user = store.UserByToken(Token);
            var table = Store.NewTable("Categories", "ID:Int64", "CategoryTitle", "ShowRouteTool:Boolean", "UnitsMile:Boolean", "DefaultCostPerUnit:Decimal");
            foreach (var c in store["Categories"].AsEnumerable().Where(c => c.Field<long>("CompanyID") == user.Field<long>("CompanyID")))
                table.Rows.Add(c["ID"], c["CategoryTitle"], c["ShowRouteTool"], c["UnitsMile"], c["DefaultCostPerUnit"]);
            return Store.Reply(table);
        }
        #endregion

        #region Logging
        /// <summary>
        /// Keeps the app's error report in Errors.
        /// </summary>
        public bool logAdd_Error(string Token, string DeviceType, string AppVersion, string LanguageID, string ErrorTime, string ErrorMessage, string StackTrace, string RequestBody, string Others)
        {
            var user = store.UserByToken(Token);
            var errors = store["Errors"];
            errors.Rows.Add(Store.NextID(errors), user["ID"], DeviceType, AppVersion, LanguageID, ErrorTime, ErrorMessage, StackTrace, RequestBody, Others, DateTime.UtcNow);
            return true;
        }
        #endregion
    }
}
