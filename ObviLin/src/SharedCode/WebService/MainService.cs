/*
 * Wraps a set of remote SOAP 1.2 operations as async methods that all share one endpoint and one
 * XML namespace. Each operation method follows the same order: it seeds a name-to-value map from
 * the session token with InitParameters, adds its arguments with Fields.Add, calls
 * SendSOAP12Request with the operation name, and then converts the returned object. Most methods
 * hand back the reply DataSet untouched. A few turn table rows into entity objects, lists or
 * key-value pairs. Scalar replies are cast to string or parsed with bool.Parse, long.Parse,
 * long.TryParse or Convert.ToDecimal. The only shared state is the readonly namespace field plus
 * Session.UserToken and Session.WebServer, both read fresh on every call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Xml.Serialization;
using SharedCode.Entity;
using System.Threading.Tasks;

namespace SharedCode.WebService
{
    /// <summary>
    /// Has no mutable fields of its own. The endpoint and token come from Session each time a
    /// method runs, so a change to Session.WebServer or Session.UserToken applies to the next
    /// request without creating a new instance.
    /// </summary>
    internal class MainService : SoapService, ISoapService
    {
        /// <summary>
        /// Passed as the namespace argument of every SendSOAP12Request call in this class, so a
        /// change here moves every operation at once.
        /// </summary>
        private readonly string wsNameSpace = "https://soap-host.example/epWebServices";

        /// <summary>
        /// Builds the endpoint on every call by putting the scheme before Session.WebServer and the
        /// fixed service path after it. There is no validation: a null WebServer is concatenated as
        /// an empty string, so nothing fails here and any problem shows up only when the request is
        /// sent.
        /// </summary>
        public string GetURL()
        {
            return "https://" + Session.WebServer + "/epwebservices/main.asmx";
        }
        
        /// <summary>
        /// Each parameter is forwarded under a key spelled exactly like the parameter, in
        /// declaration order, as its raw CLR value. DateIncurred is the only one reformatted first,
        /// and the method adds one extra fixed entry. The reply DataSet is returned unchanged, so
        /// callers read any saved IDs or messages from its tables themselves.
        /// </summary>
        public async Task<DataSet> emAddChange_ExpenseItem3(
            long ExpenseID,
            bool IsCashAdvance,
            long VendorID,
            long CategoryID,
            decimal Total,
            bool ReceiptIncluded,
            string ReceiptIncludedReason,
            long CurrencyID,
            string GLCodeList,
            string AttendeeList,
            long PaymentTypeID,
            decimal ExchangeRate,
            decimal ReceiptTotal,
            decimal Units,
            decimal CostPerUnit,
            int ApprovalCount,
            long LastApproverID,
            long ReportID,
            long BillableSourceID,
            long ParentID,
            long AuthorID,
            DateTime DateIncurred,
            long ProjectNumberID,
            string Description,
            string Notes,
            long RegionID,
            bool PersonalExpense,
            bool IgnorePolicies,
            bool IgnoreDuplicates,
            long LastDataChangedID,
            bool Submit,
            string TaxList,
            string AttachmentList
            )
        {
            // Every operation starts from this map, so the token is always part of the request.
            // Dictionary.Add throws ArgumentException on a duplicate key, so any name added below
            // must not repeat a key InitParameters already placed.
            Dictionary<string, object> Fields = InitParameters(Session.UserToken);
            
            Fields.Add("ExpenseID", ExpenseID);
            Fields.Add("IsCashAdvance", IsCashAdvance);
            Fields.Add("VendorID", VendorID);
            Fields.Add("CategoryID", CategoryID);
            Fields.Add("Total", Total);
            Fields.Add("ReceiptIncluded", ReceiptIncluded);
            Fields.Add("ReceiptIncludedReason", ReceiptIncludedReason);
            Fields.Add("CurrencyID", CurrencyID);
            Fields.Add("GLCodeList", GLCodeList);
            Fields.Add("AttendeeList", AttendeeList);
            Fields.Add("PaymentTypeID", PaymentTypeID);
            Fields.Add("ExchangeRate", ExchangeRate);
            Fields.Add("ReceiptTotal", ReceiptTotal);
            Fields.Add("Units", Units);
            Fields.Add("CostPerUnit", CostPerUnit);
            Fields.Add("ApprovalCount", ApprovalCount);
            Fields.Add("LastApproverID", LastApproverID);
            Fields.Add("ReportID", ReportID);
            Fields.Add("BillableSourceID", BillableSourceID);
            Fields.Add("ParentID", ParentID);
            Fields.Add("AuthorID", AuthorID);
            // The date goes through ToSOAPDate before it is added, while every other value in this
            // map is added as-is. logAdd_Error uses the different helper ToSOAPDateTime2 for its
            // timestamp, so the two formats should not be swapped.
            Fields.Add("DateIncurred", DateIncurred.ToSOAPDate());
            Fields.Add("ProjectNumberID", ProjectNumberID);
            Fields.Add("Description", Description);
            Fields.Add("Notes", Notes);
            Fields.Add("RegionID", RegionID);
            Fields.Add("PersonalExpense", PersonalExpense);
            Fields.Add("IgnorePolicies", IgnorePolicies);
            Fields.Add("IgnoreDuplicates", IgnoreDuplicates);
            Fields.Add("LastDataChangedID", LastDataChangedID);
            Fields.Add("Submit", Submit);
            Fields.Add("TaxList", TaxList);
            Fields.Add("AttachmentList", AttachmentList);
            // This entry does not come from any parameter; every call sends the same constant
            // value, and callers cannot override it.
            Fields.Add("dsItems", "");

            // The operation-name string must match the remote method name exactly; it is the only
            // thing that tells the calls apart besides the map. The trailing 0 and true are the
            // same constants that almost every method here passes. The two logging methods pass
            // their own flag in the last position instead.
            var result = await SendSOAP12Request(GetURL(), wsNameSpace, Fields, "emAddChange_ExpenseItem3", 0, true);

            // A direct cast: a reply of any other type throws InvalidCastException, while a null
            // reply passes through as a null DataSet for the caller to handle.
            return (DataSet)result;

        }

        /// <summary>
        /// Forwards the report fields the caller supplies but always adds UserReportComplete
        /// itself, so this path cannot mark a report complete.
        /// </summary>
        public async Task<DataSet> emAddChange_Report_Mobile(
            long ReportID,
            long AuthorID,
            string ReportTitle,
            string Summary,
            string ReportFields
            )
        {
            Dictionary<string, object> Fields = InitParameters(Session.UserToken);

            Fields.Add("ReportID", ReportID);
            Fields.Add("AuthorID", AuthorID);
            Fields.Add("ReportTitle", ReportTitle);
            Fields.Add("Summary", Summary);
            // Hard-coded false rather than a parameter; to send true, this method's signature and
            // this line would both need to change.
            Fields.Add("UserReportComplete", false);
            Fields.Add("ReportFields", ReportFields);

            var result = await SendSOAP12Request(GetURL(), wsNameSpace, Fields, "emAddChange_Report_Mobile", 0, true);

            return (DataSet)result;
        }

        /// <summary>
        /// Unlike most methods, it unwraps the reply: it takes the table named Files and turns it
        /// into a list of long values through Tools.CreateListFromTable.
        /// </summary>
        public async Task<List<long>> emFile_Delete(
            long ReportID,
            string FileIDs,
            bool SendToWallet
            )
        {
            Dictionary<string, object> Fields = InitParameters(Session.UserToken);

            Fields.Add("ReportID", ReportID);
            Fields.Add("FileIDs", FileIDs);
            Fields.Add("SendToWallet", SendToWallet);

            var result = await SendSOAP12Request(GetURL(), wsNameSpace, Fields, "emFile_Delete", 0, true);

            var dsFiles = (DataSet)result;

            // The lookup is by table name. DataTableCollection returns null for a missing name,
            // and that null is what CreateListFromTable would receive.
            return Tools.CreateListFromTable<long>(dsFiles.Tables["Files"]);
        }

        /// <summary>
        /// Wallet variant of file deletion, keyed by UserID instead of ReportID. It returns the raw
        /// DataSet rather than a list of IDs.
        /// </summary>
        public async Task<DataSet> emFile_Delete_Wallet(
            long UserID,
            string FileIDs
            )
        {
            Dictionary<string, object> Fields = InitParameters(Session.UserToken);

            Fields.Add("UserID", UserID);
            Fields.Add("FileIDs", FileIDs);

            var result = await SendSOAP12Request(GetURL(), wsNameSpace, Fields, "emFile_Delete_Wallet", 0, true);

            return (DataSet)result;
        }

        /// <summary>
        /// The three Incorrect flags are sent alongside the file and user IDs. The reply is a
        /// string that is parsed into a bool.
        /// </summary>
        public async Task<bool> emFile_Reread_Wallet(
            long UserID,
            long FileID,
            bool IncorrectDateIncurred,
            bool IncorrectVendor,
            bool IncorrectTotal
            )
        {
            Dictionary<string, object> Fields = InitParameters(Session.UserToken);

            Fields.Add("UserID", UserID);
            Fields.Add("FileID", FileID);
            Fields.Add("IncorrectDateIncurred", IncorrectDateIncurred);
            Fields.Add("IncorrectVendor", IncorrectVendor);
            Fields.Add("IncorrectTotal", IncorrectTotal);

            var result = await SendSOAP12Request(GetURL(), wsNameSpace, Fields, "emFile_Reread_Wallet", 0, true);

            // bool.Parse ignores case and surrounding whitespace. "True" and " false " parse, but
            // "1" or "yes" throw FormatException, and a null reply throws ArgumentNullException.
            return bool.Parse((string)result);
        }

        /// <summary>
        /// Returns the expense itself and its candidate duplicates as a named tuple built from two
        /// tables in one reply. Columns are renamed before mapping so that both tables expose
        /// UserCurrencyCode.
        /// </summary>
        public async Task<(DuplicateExpenseEntity Expense, List<DuplicateExpenseEntity> DuplicateExpense)> emFind_Duplicates_ByExpenseID(
            long ExpenseID
            )
        {
            Dictionary<string, object> Fields = InitParameters(Session.UserToken);

            Fields.Add("ExpenseID", ExpenseID);

            var result = await SendSOAP12Request(GetURL(), wsNameSpace, Fields, "emFind_Duplicates_ByExpenseID", 0, true);

            var output = (DataSet)result;

            // Renames the column in place on the reply's own table. If the Expense table or its
            // UserCurrency column is absent, the indexer yields null and this assignment throws
            // NullReferenceException.
            output.Tables["Expense"].Columns["UserCurrency"].ColumnName = "UserCurrencyCode";
            // The same rename on the duplicates table, so both mapped objects read the currency
            // from a column with the same name.
            output.Tables["DuplicateExpenses"].Columns["UserCurrency"].ColumnName = "UserCurrencyCode";


            // Only the first row is used. An empty Expense table makes Rows[0] throw
            // IndexOutOfRangeException, and extra rows are ignored.
            var item = Tools.CreateItemFromRow<DuplicateExpenseEntity>(output.Tables["Expense"].Rows[0]);
            // Both ID and ExpenseID are overwritten with the requested ID, so the returned item is
            // keyed by the argument whatever those fields held after mapping.
            item.ID = ExpenseID;
            item.ExpenseID = ExpenseID;

            // Every row of DuplicateExpenses becomes one list entry. An empty table gives whatever
            // CreateListFromTable returns for zero rows.
            var list = Tools.CreateListFromTable<DuplicateExpenseEntity>(output.Tables["DuplicateExpenses"]);

            return (item, list);
        }

        /// <summary>
        /// Maps the first row of the first reply table into one CategoryEntity.
        /// </summary>
        public async Task<CategoryEntity> emGet_Category_Defaults(
            long CategoryID
            )
        {
            Dictionary<string, object> Fields = InitParameters(Session.UserToken);

            Fields.Add("CategoryID", CategoryID);

            var result = await SendSOAP12Request(GetURL(), wsNameSpace, Fields, "emGet_Category_Defaults", 0, true);

            var output = (DataSet)result;

            // Selects the table by position, not by name, so the reply's table order matters. A
            // reply with no rows throws IndexOutOfRangeException.
            var item = Tools.CreateItemFromRow<CategoryEntity>(output.Tables[0].Rows[0]);

            return item;
        }

        /// <summary>
        /// The reply is cast straight to string; a null reply gives a null URL. GetRedirectURL,
        /// IsMap and Scale are forwarded without any local effect.
        /// </summary>
        public async Task<string> emGet_FileAttachmentURL(
            long ReportID,
            long FileID,
            long Scale,
            bool IsMap,
            bool GetRedirectURL
            )
        {
            Dictionary<string, object> Fields = InitParameters(Session.UserToken);

            Fields.Add("ReportID", ReportID);
            Fields.Add("FileID", FileID);
            Fields.Add("Scale", Scale);
            Fields.Add("IsMap", IsMap);
            Fields.Add("GetRedirectURL", GetRedirectURL);

            var result = await SendSOAP12Request(GetURL(), wsNameSpace, Fields, "emGet_FileAttachmentURL", 0, true);

            return (string)result;
        }

        /// <summary>
        /// Returns the attachment tables untouched; the WithTravel variant below differs only in
        /// the operation name it calls.
        /// </summary>
        public async Task<DataSet> emGet_ReportAttachments(
            long ReportID
            )
        {
            Dictionary<string, object> Fields = InitParameters(Session.UserToken);

            Fields.Add("ReportID", ReportID);

            var result = await SendSOAP12Request(GetURL(), wsNameSpace, Fields, "emGet_ReportAttachments", 0, true);

            return (DataSet)result;
        }

        /// <summary>
        /// Same single ReportID parameter and raw DataSet result as emGet_ReportAttachments, but a
        /// different remote operation.
        /// </summary>
        public async Task<DataSet> emGet_ReportAttachmentsWithTravel(
            long ReportID
            )
        {
            Dictionary<string, object> Fields = InitParameters(Session.UserToken);

            Fields.Add("ReportID", ReportID);

            var result = await SendSOAP12Request(GetURL(), wsNameSpace, Fields, "emGet_ReportAttachmentsWithTravel", 0, true);

            return (DataSet)result;
        }

        /// <summary>
        /// Same shape as emGet_FileAttachmentURL except that the first key is UserID instead of
        /// ReportID. This is the wallet counterpart for files not tied to a report.
        /// </summary>
        public async Task<string> emGet_WalletFileURL(
            long UserID,
            long FileID,
            long Scale,
            bool IsMap,
            bool GetRedirectURL
            )
        {
            Dictionary<string, object> Fields = InitParameters(Session.UserToken);

            Fields.Add("UserID", UserID);
            Fields.Add("FileID", FileID);
            Fields.Add("Scale", Scale);
            Fields.Add("IsMap", IsMap);
            Fields.Add("GetRedirectURL", GetRedirectURL);

            var result = await SendSOAP12Request(GetURL(), wsNameSpace, Fields, "emGet_WalletFileURL", 0, true);

            return (string)result;
        }

        /// <summary>
        /// DeletedItems is forwarded as a bool and the raw DataSet is returned, so filtering by
        /// deleted state happens on the remote side.
        /// </summary>
        public async Task<DataSet> emGet_ReceiptWallet(
            long UserID,
            bool DeletedItems
            )
        {
            Dictionary<string, object> Fields = InitParameters(Session.UserToken);

            Fields.Add("UserID", UserID);
            Fields.Add("DeletedItems", DeletedItems);

            var result = await SendSOAP12Request(GetURL(), wsNameSpace, Fields, "emGet_ReceiptWallet", 0, true);

            return (DataSet)result;
        }

        /// <summary>
        /// Sends only the token-seeded map and maps every row of the first reply table into a
        /// CategoryEntity, in reply order.
        /// </summary>
        public async Task<List<CategoryEntity>> emGet_CategoryList()
        {
            Dictionary<string, object> Fields = InitParameters(Session.UserToken);

            var result = await SendSOAP12Request(GetURL(), wsNameSpace, Fields, "emGet_CategoryList", 0, true);

            var output = (DataSet)result;

            return Tools.CreateListFromTable<CategoryEntity>(output.Tables[0]);
        }

        /// <summary>
        /// Returns the reply string as the upload URL, with no parsing or validation.
        /// </summary>
        public async Task<string> emGet_FileUploadURL_BindExpense(
            long ExpenseID
            )
        {
            Dictionary<string, object> Fields = InitParameters(Session.UserToken);

            Fields.Add("ExpenseID", ExpenseID);

            var result = await SendSOAP12Request(GetURL(), wsNameSpace, Fields, "emGet_FileUploadURL_BindExpense", 0, true);

            return (string)result;
        }

        /// <summary>
        /// Unlike the generic Tools mappers, it fills each GLCodeEntity field by field from named
        /// columns. The column names differ from the property names, and this loop is where that
        /// mapping lives.
        /// </summary>
        public async Task<List<GLCodeEntity>> emGet_GL_Segment_Primary(
            long UserID,
            long CategoryID
            )
        {
            Dictionary<string, object> Fields = InitParameters(Session.UserToken);

            Fields.Add("UserID", UserID);
            Fields.Add("CategoryID", CategoryID);

            var result = await SendSOAP12Request(GetURL(), wsNameSpace, Fields, "emGet_GL_Segment_Primary", 0, true);

            var output = (DataSet)result;

            var list = new List<GLCodeEntity>();
            // One entity per row of the first table, in reply order; an empty table returns an
            // empty list.
            foreach (DataRow item in output.Tables[0].Rows)
            {
                var en = new GLCodeEntity();
                // An unboxing cast: the column must hold an Int64 exactly. An Int32 value or
                // DBNull throws InvalidCastException.
                en.GLCodeSegmentID = (long)item["ID"];
                en.GLCodeSegmentTitle = (string)item["GLSegmentTitle"];
                // The segment's default value becomes GLCodeID. For example, a row with ID 5 and
                // GLDefaultValue 12 yields GLCodeSegmentID 5 and GLCodeID 12.
                en.GLCodeID = (long)item["GLDefaultValue"];
                en.GLCodeTitle = (string)item["GLDefaultTitle"];
                // The only field here that goes through NullToString; every other column is cast
                // directly, so a null in those columns throws.
                en.GLCodeDescription = item["GLCodeDescription"].NullToString();
                // Locked must arrive as a boxed bool. DBNull throws InvalidCastException, just as
                // it does for the long and string casts above.
                en.Locked = (bool)item["Locked"];
                list.Add(en);
            }
            return list;
        }

        /// <summary>
        /// No parameters besides the token. Every row of the first table is mapped into a
        /// ReportEntity.
        /// </summary>
        public async Task<List<ReportEntity>> emGet_Recent_ReportID()
        {
            Dictionary<string, object> Fields = InitParameters(Session.UserToken);

            var result = await SendSOAP12Request(GetURL(), wsNameSpace, Fields, "emGet_Recent_ReportID", 0, true);

            var output = (DataSet)result;

            return Tools.CreateListFromTable<ReportEntity>(output.Tables[0]);
        }

        /// <summary>
        /// Raw DataSet for one report; callers pick tables out of it themselves.
        /// </summary>
        public async Task<DataSet> emGet_Report(
            long ReportID
            )
        {
            Dictionary<string, object> Fields = InitParameters(Session.UserToken);

            Fields.Add("ReportID", ReportID);

            var result = await SendSOAP12Request(GetURL(), wsNameSpace, Fields, "emGet_Report", 0, true);

            return (DataSet)result;
        }

        /// <summary>
        /// Both IDs are forwarded as given; the DataSet returned is whatever the remote operation
        /// sends for that pair.
        /// </summary>
        public async Task<DataSet> emGet_Taxes(
            long CategoryID,
            long CountryID
            )
        {
            Dictionary<string, object> Fields = InitParameters(Session.UserToken);

            Fields.Add("CategoryID", CategoryID);
            Fields.Add("CountryID", CountryID);

            var result = await SendSOAP12Request(GetURL(), wsNameSpace, Fields, "emGet_Taxes", 0, true);

            return (DataSet)result;
        }

        /// <summary>
        /// Returns the wallet upload URL string for the given user unchanged.
        /// </summary>
        public async Task<string> emGet_WalletUploadURL(
            long UserID
            )
        {
            Dictionary<string, object> Fields = InitParameters(Session.UserToken);

            Fields.Add("UserID", UserID);

            var result = await SendSOAP12Request(GetURL(), wsNameSpace, Fields, "emGet_WalletUploadURL", 0, true);

            return (string)result;
        }

        /// <summary>
        /// FileIDs is one string, so several files can be bound to ExpenseID in a single call. The
        /// result is parsed with bool.Parse and follows the same throw rules.
        /// </summary>
        public async Task<bool> emSet_FilesExpenseID(
            long ReportID,
            string FileIDs,
            long ExpenseID
            )
        {
            Dictionary<string, object> Fields = InitParameters(Session.UserToken);

            Fields.Add("ReportID", ReportID);
            Fields.Add("FileIDs", FileIDs);
            Fields.Add("ExpenseID", ExpenseID);

            var result = await SendSOAP12Request(GetURL(), wsNameSpace, Fields, "emSet_FilesExpenseID", 0, true);

            return bool.Parse((string)result);
        }

        /// <summary>
        /// Same single ExpenseID input as emView_Expense further down, but calls a different remote
        /// operation.
        /// </summary>
        public async Task<DataSet> emView_Expense_Modify(
            long ExpenseID
            )
        {
            Dictionary<string, object> Fields = InitParameters(Session.UserToken);

            Fields.Add("ExpenseID", ExpenseID);

            var result = await SendSOAP12Request(GetURL(), wsNameSpace, Fields, "emView_Expense_Modify", 0, true);

            return (DataSet)result;
        }

        /// <summary>
        /// Token-only request returning the raw DataSet.
        /// </summary>
        public async Task<DataSet> spGet_MyCurrencyList()
        {
            Dictionary<string, object> Fields = InitParameters(Session.UserToken);

            var result = await SendSOAP12Request(GetURL(), wsNameSpace, Fields, "spGet_MyCurrencyList", 0, true);

            return (DataSet)result;
        }

        /// <summary>
        /// Token-only request; the DataSet goes back to the caller uninterpreted.
        /// </summary>
        public async Task<DataSet> spGet_PasswordStatus()
        {
            Dictionary<string, object> Fields = InitParameters(Session.UserToken);

            var result = await SendSOAP12Request(GetURL(), wsNameSpace, Fields, "spGet_PasswordStatus", 0, true);

            return (DataSet)result;
        }

        /// <summary>
        /// Token-only request returning the policy tables unchanged.
        /// </summary>
        public async Task<DataSet> spGet_PasswordPolicy()
        {
            Dictionary<string, object> Fields = InitParameters(Session.UserToken);

            var result = await SendSOAP12Request(GetURL(), wsNameSpace, Fields, "spGet_PasswordPolicy", 0, true);

            return (DataSet)result;
        }

        /// <summary>
        /// Both passwords are placed in the map as plain string values with no local check. Any
        /// rejection comes back inside the returned DataSet.
        /// </summary>
        public async Task<DataSet> spSet_Password(
            string OldPassword,
            string NewPassword
            )
        {
            Dictionary<string, object> Fields = InitParameters(Session.UserToken);

            Fields.Add("OldPassword", OldPassword);
            Fields.Add("NewPassword", NewPassword);

            var result = await SendSOAP12Request(GetURL(), wsNameSpace, Fields, "spSet_Password", 0, true);

            return (DataSet)result;
        }

        /// <summary>
        /// ViewType is an int forwarded unchanged; this class gives its values no meaning.
        /// </summary>
        public async Task<DataSet> emGet_Reports_Self(
            int ViewType
            )
        {
            Dictionary<string, object> Fields = InitParameters(Session.UserToken);

            Fields.Add("ViewType", ViewType);

            var result = await SendSOAP12Request(GetURL(), wsNameSpace, Fields, "emGet_Reports_Self", 0, true);

            return (DataSet)result;
        }

        /// <summary>
        /// Token-only request for the approving list, returned as a raw DataSet.
        /// </summary>
        public async Task<DataSet> emGet_Reports_Approving()
        {
            Dictionary<string, object> Fields = InitParameters(Session.UserToken);

            var result = await SendSOAP12Request(GetURL(), wsNameSpace, Fields, "emGet_Reports_Approving", 0, true);

            return (DataSet)result;
        }

        /// <summary>
        /// PageNumber and PageLength pass through as ints with no range check, so zero or negative
        /// values reach the remote side as-is.
        /// </summary>
        public async Task<DataSet> emGet_Reports_Approved(
            int PageNumber,
            int PageLength
            )
        {
            Dictionary<string, object> Fields = InitParameters(Session.UserToken);

            Fields.Add("PageNumber", PageNumber);
            Fields.Add("PageLength", PageLength);

            var result = await SendSOAP12Request(GetURL(), wsNameSpace, Fields, "emGet_Reports_Approved", 0, true);

            return (DataSet)result;
        }

        /// <summary>
        /// Shares the paged-search parameters (CurrentSelectionID, SearchString, Paged, PageStart,
        /// PageLength, PageRequestID) with the vendor, project and billable-source searches below.
        /// The paging values are longs here, not ints as in emGet_Reports_Approved.
        /// </summary>
        public async Task<DataSet> emGet_GL_Code_ByGLSegmentID_Search(
            long GLSegmentID,
            string UserGLCodeList,
            long CategoryID,
            long CurrentSelectionID,
            string SearchString,
            bool Paged,
            long PageStart,
            long PageLength,
            string PageRequestID
            )
        {
            Dictionary<string, object> Fields = InitParameters(Session.UserToken);

            Fields.Add("GLSegmentID", GLSegmentID);
            Fields.Add("UserGLCodeList", UserGLCodeList);
            Fields.Add("CategoryID", CategoryID);
            Fields.Add("CurrentSelectionID", CurrentSelectionID);
            Fields.Add("SearchString", SearchString);
            Fields.Add("Paged", Paged);
            Fields.Add("PageStart", PageStart);
            Fields.Add("PageLength", PageLength);
            Fields.Add("PageRequestID", PageRequestID);

            var result = await SendSOAP12Request(GetURL(), wsNameSpace, Fields, "emGet_GL_Code_ByGLSegmentID_Search", 0, true);

            return (DataSet)result;
        }

        /// <summary>
        /// Raw DataSet of authoring reports for the given UserID.
        /// </summary>
        public async Task<DataSet> emGet_ReportList_Authoring(
            long UserID
            )
        {
            Dictionary<string, object> Fields = InitParameters(Session.UserToken);

            Fields.Add("UserID", UserID);

            var result = await SendSOAP12Request(GetURL(), wsNameSpace, Fields, "emGet_ReportList_Authoring", 0, true);

            return (DataSet)result;
        }

        /// <summary>
        /// Sends every matching ID together in one request, including NewReportTitle, and returns
        /// the raw reply.
        /// </summary>
        public async Task<DataSet> emMatch(
            long AuthorID,
            long ReportID,
            string NewReportTitle,
            long ExpenseID,
            long TransactionID,
            long FileID,
            long TravelID,
            string GuessedCurrency
            )
        {
            Dictionary<string, object> Fields = InitParameters(Session.UserToken);

            Fields.Add("AuthorID", AuthorID);
            Fields.Add("ReportID", ReportID);
            Fields.Add("NewReportTitle", NewReportTitle);
            Fields.Add("ExpenseID", ExpenseID);
            Fields.Add("TransactionID", TransactionID);
            Fields.Add("FileID", FileID);
            Fields.Add("TravelID", TravelID);
            Fields.Add("GuessedCurrency", GuessedCurrency);

            var result = await SendSOAP12Request(GetURL(), wsNameSpace, Fields, "emMatch", 0, true);

            return (DataSet)result;
        }

        /// <summary>
        /// ItemIDs is added as a List&lt;long&gt; and ItemType as the enum value itself, not as a
        /// joined string or an int. How they are written into the request is left to
        /// SendSOAP12Request.
        /// </summary>
        public async Task<DataSet> emGet_PossibleMatches(
            long AuthorID,
            List<long> ItemIDs,
            PossibleMatchesItemTypeEnum ItemType
            )
        {
            Dictionary<string, object> Fields = InitParameters(Session.UserToken);

            Fields.Add("AuthorID", AuthorID);
            Fields.Add("ItemIDs", ItemIDs);
            Fields.Add("ItemType", ItemType);

            var result = await SendSOAP12Request(GetURL(), wsNameSpace, Fields, "emGet_PossibleMatches", 0, true);

            return (DataSet)result;
        }

        /// <summary>
        /// Paged search over users; SortOrder and ItemType are ints forwarded unchanged.
        /// </summary>
        public async Task<DataSet> emGetList_UsersAuthoringCount(
            long CurrentSelectionID,
            string SearchString,
            int ItemType,
            bool Paged,
            long PageStart,
            long PageLength,
            string PageRequestID,
            int SortOrder
            )
        {
            Dictionary<string, object> Fields = InitParameters(Session.UserToken);

            Fields.Add("CurrentSelectionID", CurrentSelectionID);
            Fields.Add("SearchString", SearchString);
            Fields.Add("ItemType", ItemType);
            Fields.Add("Paged", Paged);
            Fields.Add("PageStart", PageStart);
            Fields.Add("PageLength", PageLength);
            Fields.Add("PageRequestID", PageRequestID);
            Fields.Add("SortOrder", SortOrder);
            
            var result = await SendSOAP12Request(GetURL(), wsNameSpace, Fields, "emGetList_UsersAuthoringCount", 0, true);

            return (DataSet)result;
        }

        /// <summary>
        /// The keys keep the lower-case spellings viewFlag and periodYear. Keys are matched by the
        /// exact string, so they must keep this casing.
        /// </summary>
        public async Task<DataSet> spGet_StartPageData4Pie(
            string viewFlag,
            int periodYear
            )
        {
            Dictionary<string, object> Fields = InitParameters(Session.UserToken);

            Fields.Add("viewFlag", viewFlag);
            Fields.Add("periodYear", periodYear);

            var result = await SendSOAP12Request(GetURL(), wsNameSpace, Fields, "spGet_StartPageData4Pie", 0, true);

            return (DataSet)result;
        }

        /// <summary>
        /// Token-only request returning the raw DataSet.
        /// </summary>
        public async Task<DataSet> spGet_MyPendingReports()
        {
            Dictionary<string, object> Fields = InitParameters(Session.UserToken);

            var result = await SendSOAP12Request(GetURL(), wsNameSpace, Fields, "spGet_MyPendingReports", 0, true);

            return (DataSet)result;
        }

        /// <summary>
        /// Token-only request; same pattern as spGet_MyPendingReports with a different operation
        /// name.
        /// </summary>
        public async Task<DataSet> spGet_ReportsToApprove()
        {
            Dictionary<string, object> Fields = InitParameters(Session.UserToken);

            var result = await SendSOAP12Request(GetURL(), wsNameSpace, Fields, "spGet_ReportsToApprove", 0, true);

            return (DataSet)result;
        }

        /// <summary>
        /// Token-only request returning chart data as a raw DataSet.
        /// </summary>
        public async Task<DataSet> spGet_AveDays4Bar()
        {
            Dictionary<string, object> Fields = InitParameters(Session.UserToken);

            var result = await SendSOAP12Request(GetURL(), wsNameSpace, Fields, "spGet_AveDays4Bar", 0, true);

            return (DataSet)result;
        }

        /// <summary>
        /// Token-only request returning chart data as a raw DataSet.
        /// </summary>
        public async Task<DataSet> spGet_MyExpense4Bar()
        {
            Dictionary<string, object> Fields = InitParameters(Session.UserToken);

            var result = await SendSOAP12Request(GetURL(), wsNameSpace, Fields, "spGet_MyExpense4Bar", 0, true);

            return (DataSet)result;
        }

        /// <summary>
        /// DeclineComment is sent whether Approve is true or false; this method does not drop it on
        /// approval.
        /// </summary>
        public async Task<DataSet> emApproveDecline_Report(
            long ReportID,
            bool Approve,
            string DeclineComment
            )
        {
            Dictionary<string, object> Fields = InitParameters(Session.UserToken);

            Fields.Add("ReportID", ReportID);
            Fields.Add("Approve", Approve);
            Fields.Add("DeclineComment", DeclineComment);

            var result = await SendSOAP12Request(GetURL(), wsNameSpace, Fields, "emApproveDecline_Report", 0, true);

            return (DataSet)result;
        }

        /// <summary>
        /// Expense and change IDs travel as strings, so several items can be approved or declined
        /// in one call.
        /// </summary>
        public async Task<DataSet> emApproveDecline_Expenses(
            string ExpenseIDs,
            string ExpenseChangeIDs,
            bool Approve,
            string DeclineComment
            )
        {
            Dictionary<string, object> Fields = InitParameters(Session.UserToken);

            Fields.Add("ExpenseIDs", ExpenseIDs);
            Fields.Add("ExpenseChangeIDs", ExpenseChangeIDs);
            Fields.Add("Approve", Approve);
            Fields.Add("DeclineComment", DeclineComment);

            var result = await SendSOAP12Request(GetURL(), wsNameSpace, Fields, "emApproveDecline_Expenses", 0, true);

            return (DataSet)result;
        }

        /// <summary>
        /// Deletes the expenses listed in the ExpenseIDs string and returns the reply tables.
        /// </summary>
        public async Task<DataSet> emDelete_Expenses(
            string ExpenseIDs
            )
        {
            Dictionary<string, object> Fields = InitParameters(Session.UserToken);

            Fields.Add("ExpenseIDs", ExpenseIDs);

            var result = await SendSOAP12Request(GetURL(), wsNameSpace, Fields, "emDelete_Expenses", 0, true);

            return (DataSet)result;
        }

        /// <summary>
        /// Raw DataSet for one TravelID.
        /// </summary>
        public async Task<DataSet> tvGetTravel(
            long TravelID
            )
        {
            Dictionary<string, object> Fields = InitParameters(Session.UserToken);

            Fields.Add("TravelID", TravelID);

            var result = await SendSOAP12Request(GetURL(), wsNameSpace, Fields, "tvGetTravel", 0, true);

            return (DataSet)result;
        }

        /// <summary>
        /// ShowHidden is forwarded so the remote side decides whether hidden items are included.
        /// </summary>
        public async Task<DataSet> tvGetTravelList(
            long AuthorID,
            bool ShowHidden
            )
        {
            Dictionary<string, object> Fields = InitParameters(Session.UserToken);

            Fields.Add("AuthorID", AuthorID);
            Fields.Add("ShowHidden", ShowHidden);

            var result = await SendSOAP12Request(GetURL(), wsNameSpace, Fields, "tvGetTravelList", 0, true);

            return (DataSet)result;
        }

        /// <summary>
        /// Hidden sets the state for every ID in TravelIDs in one request. The reply string goes
        /// through bool.Parse.
        /// </summary>
        public async Task<bool> tvHideTravel(
            string TravelIDs,
            bool Hidden
            )
        {
            Dictionary<string, object> Fields = InitParameters(Session.UserToken);

            Fields.Add("TravelIDs", TravelIDs);
            Fields.Add("Hidden", Hidden);

            var result = await SendSOAP12Request(GetURL(), wsNameSpace, Fields, "tvHideTravel", 0, true);

            return bool.Parse((string)result);
        }

        /// <summary>
        /// Token-only request returning the URL string unchanged.
        /// </summary>
        public async Task<string> emGet_TravelURL()
        {
            Dictionary<string, object> Fields = InitParameters(Session.UserToken);

            var result = await SendSOAP12Request(GetURL(), wsNameSpace, Fields, "emGet_TravelURL", 0, true);

            return (string)result;
        }

        /// <summary>
        /// Same as emGet_TravelURL but calls the mobile operation name.
        /// </summary>
        public async Task<string> emGet_TravelURLMobile()
        {
            Dictionary<string, object> Fields = InitParameters(Session.UserToken);

            var result = await SendSOAP12Request(GetURL(), wsNameSpace, Fields, "emGet_TravelURLMobile", 0, true);

            return (string)result;
        }

        /// <summary>
        /// Summary view of one report; the detail and graph methods below take the same input and
        /// differ only in the operation called.
        /// </summary>
        public async Task<DataSet> emGet_ReportView_Summary(
            long ReportID
            )
        {
            Dictionary<string, object> Fields = InitParameters(Session.UserToken);

            Fields.Add("ReportID", ReportID);

            var result = await SendSOAP12Request(GetURL(), wsNameSpace, Fields, "emGet_ReportView_Summary", 0, true);

            return (DataSet)result;
        }

        /// <summary>
        /// Same input as the summary view, different remote operation.
        /// </summary>
        public async Task<DataSet> emGet_ReportView_Detail(
            long ReportID
            )
        {
            Dictionary<string, object> Fields = InitParameters(Session.UserToken);

            Fields.Add("ReportID", ReportID);

            var result = await SendSOAP12Request(GetURL(), wsNameSpace, Fields, "emGet_ReportView_Detail", 0, true);

            return (DataSet)result;
        }

        /// <summary>
        /// Same input as the summary view, different remote operation.
        /// </summary>
        public async Task<DataSet> emGet_ReportView_Graph(
            long ReportID
            )
        {
            Dictionary<string, object> Fields = InitParameters(Session.UserToken);

            Fields.Add("ReportID", ReportID);

            var result = await SendSOAP12Request(GetURL(), wsNameSpace, Fields, "emGet_ReportView_Graph", 0, true);

            return (DataSet)result;
        }

        /// <summary>
        /// The Language string is forwarded without a format check, and the reply DataSet is
        /// returned.
        /// </summary>
        public async Task<DataSet> logSet_UserLanguage(
            string Language
            )
        {
            Dictionary<string, object> Fields = InitParameters(Session.UserToken);

            Fields.Add("Language", Language);

            var result = await SendSOAP12Request(GetURL(), wsNameSpace, Fields, "logSet_UserLanguage", 0, true);

            return (DataSet)result;
        }

        /// <summary>
        /// Token-only request returning the raw DataSet.
        /// </summary>
        public async Task<DataSet> emGet_ExpenseManager_Info()
        {
            Dictionary<string, object> Fields = InitParameters(Session.UserToken);

            var result = await SendSOAP12Request(GetURL(), wsNameSpace, Fields, "emGet_ExpenseManager_Info", 0, true);

            return (DataSet)result;
        }

        /// <summary>
        /// Like emDelete_Expenses, it takes the IDs as one string and returns the reply tables.
        /// </summary>
        public async Task<DataSet> emDelete_Reports(
            string ReportIDs
            )
        {
            Dictionary<string, object> Fields = InitParameters(Session.UserToken);

            Fields.Add("ReportIDs", ReportIDs);

            var result = await SendSOAP12Request(GetURL(), wsNameSpace, Fields, "emDelete_Reports", 0, true);

            return (DataSet)result;

        }

        /// <summary>
        /// Single-report request returning the raw DataSet.
        /// </summary>
        public async Task<DataSet> emClose_Report(
            long ReportID
            )
        {
            Dictionary<string, object> Fields = InitParameters(Session.UserToken);

            Fields.Add("ReportID", ReportID);

            var result = await SendSOAP12Request(GetURL(), wsNameSpace, Fields, "emClose_Report", 0, true);

            return (DataSet)result;

        }

        /// <summary>
        /// Raw DataSet of the expenses for one ReportID.
        /// </summary>
        public async Task<DataSet> emGet_Expenses(
            long ReportID
            )
        {
            Dictionary<string, object> Fields = InitParameters(Session.UserToken);

            Fields.Add("ReportID", ReportID);

            var result = await SendSOAP12Request(GetURL(), wsNameSpace, Fields, "emGet_Expenses", 0, true);

            return (DataSet)result;
        }

        /// <summary>
        /// IsReport tells the remote side whether ID refers to a report or to another item; the
        /// same pair is used by emAdd_Comments.
        /// </summary>
        public async Task<DataSet> emGet_Comments(
            long ID,
            bool IsReport
            )
        {
            Dictionary<string, object> Fields = InitParameters(Session.UserToken);

            Fields.Add("ID", ID);
            Fields.Add("IsReport", IsReport);

            var result = await SendSOAP12Request(GetURL(), wsNameSpace, Fields, "emGet_Comments", 0, true);

            return (DataSet)result;
        }

        /// <summary>
        /// Uses the same ID and IsReport pair as emGet_Comments, plus the comment text. Success is
        /// read by bool.Parse, so an unexpected reply throws instead of returning false.
        /// </summary>
        public async Task<bool> emAdd_Comments(
            long ID,
            string Comment,
            bool IsReport
            )
        {
            Dictionary<string, object> Fields = InitParameters(Session.UserToken);

            Fields.Add("ID", ID);
            Fields.Add("Comment", Comment);
            Fields.Add("IsReport", IsReport);

            var result = await SendSOAP12Request(GetURL(), wsNameSpace, Fields, "emAdd_Comments", 0, true);

            return bool.Parse((string)result);
        }
        /// <summary>
        /// Raw DataSet for one expense, through a different operation than emView_Expense_Modify.
        /// </summary>
        public async Task<DataSet> emView_Expense(
            long ExpenseID
            )
        {
            Dictionary<string, object> Fields = InitParameters(Session.UserToken);

            Fields.Add("ExpenseID", ExpenseID);

            var result = await SendSOAP12Request(GetURL(), wsNameSpace, Fields, "emView_Expense", 0, true);

            return (DataSet)result;
        }

        /// <summary>
        /// Both ExpenseID and ParentID are forwarded as given; this method adds no defaults.
        /// </summary>
        public async Task<DataSet> emGet_Split(
            long ExpenseID,
            long ParentID
            )
        {
            Dictionary<string, object> Fields = InitParameters(Session.UserToken);

            Fields.Add("ExpenseID", ExpenseID);
            Fields.Add("ParentID", ParentID);

            var result = await SendSOAP12Request(GetURL(), wsNameSpace, Fields, "emGet_Split", 0, true);

            return (DataSet)result;
        }

        /// <summary>
        /// Forwards the expense and report IDs and returns the raw reply.
        /// </summary>
        public async Task<DataSet> emGet_CashAdvance(
            long ExpenseID,
            long ReportID
            )
        {
            Dictionary<string, object> Fields = InitParameters(Session.UserToken);

            Fields.Add("ExpenseID", ExpenseID);
            Fields.Add("ReportID", ReportID);

            var result = await SendSOAP12Request(GetURL(), wsNameSpace, Fields, "emGet_CashAdvance", 0, true);

            return (DataSet)result;
        }


        /// <summary>
        /// Counterpart of emFile_Delete_Wallet with the same two inputs and a raw DataSet result.
        /// </summary>
        public async Task<DataSet> emFile_UnDelete_Wallet(
                   long UserID,
                   string FileIDs
                   )
        {
            Dictionary<string, object> Fields = InitParameters(Session.UserToken);

            Fields.Add("UserID", UserID);
            Fields.Add("FileIDs", FileIDs);

            var result = await SendSOAP12Request(GetURL(), wsNameSpace, Fields, "emFile_UnDelete_Wallet", 0, true);

            return (DataSet)result;
        }

        /// <summary>
        /// Rotation, the new name and the password are sent together in one edit. The bool result
        /// comes from bool.Parse and follows its throw rules.
        /// </summary>
        public async Task<bool> emFile_Edit(
            long ReportID,
            long FileID,
            int Rotation,
            string NewFileName,
            string FilePassword
            )
        {
            Dictionary<string, object> Fields = InitParameters(Session.UserToken);

            Fields.Add("ReportID", ReportID);
            Fields.Add("FileID", FileID);
            Fields.Add("Rotation", Rotation);
            Fields.Add("NewFileName", NewFileName);
            Fields.Add("FilePassword", FilePassword);

            var result = await SendSOAP12Request(GetURL(), wsNameSpace, Fields, "emFile_Edit", 0, true);

            return bool.Parse((string)result);
        }


        /// <summary>
        /// Same edit as emFile_Edit, but keyed by UserID instead of ReportID for wallet files.
        /// </summary>
        public async Task<bool> emFile_Edit_Wallet(
            long UserID,
            long FileID,
            int Rotation,
            string NewFileName,
            string FilePassword
            )
        {
            Dictionary<string, object> Fields = InitParameters(Session.UserToken);

            Fields.Add("UserID", UserID);
            Fields.Add("FileID", FileID);
            Fields.Add("Rotation", Rotation);
            Fields.Add("NewFileName", NewFileName);
            Fields.Add("FilePassword", FilePassword);

            var result = await SendSOAP12Request(GetURL(), wsNameSpace, Fields, "emFile_Edit_Wallet", 0, true);

            return bool.Parse((string)result);
        }

        /// <summary>
        /// The values are forwarded unchanged and the reply string is parsed with bool.Parse.
        /// </summary>
        public async Task<bool> emFile_MoveToWallet(
            string UserID,
            string FileIDs,
            long NewUserID
            )
        {
            Dictionary<string, object> Fields = InitParameters(Session.UserToken);

            Fields.Add("UserID", UserID);
            Fields.Add("FileIDs", FileIDs);
            Fields.Add("NewUserID", NewUserID);

            var result = await SendSOAP12Request(GetURL(), wsNameSpace, Fields, "emFile_MoveToWallet", 0, true);

            return bool.Parse((string)result);
        }

        /// <summary>
        /// Raw DataSet listing the wallet email addresses for a user.
        /// </summary>
        public async Task<DataSet> emGet_WalletEmailAddress_List(
            long UserID
            )
        {
            Dictionary<string, object> Fields = InitParameters(Session.UserToken);

            Fields.Add("UserID", UserID);

            var result = await SendSOAP12Request(GetURL(), wsNameSpace, Fields, "emGet_WalletEmailAddress_List", 0, true);

            return (DataSet)result;
        }

        /// <summary>
        /// Forwards the new address string without local validation and returns the reply tables.
        /// </summary>
        public async Task<DataSet> emGet_WalletEmailAddress_Add(
            long UserID,
            string NewEmailAddress
            )
        {
            Dictionary<string, object> Fields = InitParameters(Session.UserToken);

            Fields.Add("UserID", UserID);
            Fields.Add("NewEmailAddress", NewEmailAddress);

            var result = await SendSOAP12Request(GetURL(), wsNameSpace, Fields, "emGet_WalletEmailAddress_Add", 0, true);

            return (DataSet)result;
        }
        


        /// <summary>
        /// Keyed only by EmailAddressID; no user ID is sent with it.
        /// </summary>
        public async Task<DataSet> emGet_WalletEmailAddress_Delete(
            long EmailAddressID
            )
        {
            Dictionary<string, object> Fields = InitParameters(Session.UserToken);

            Fields.Add("EmailAddressID", EmailAddressID);

            var result = await SendSOAP12Request(GetURL(), wsNameSpace, Fields, "emGet_WalletEmailAddress_Delete", 0, true);

            return (DataSet)result;
        }

        /// <summary>
        /// Same single EmailAddressID input as the delete call, with a different operation name.
        /// </summary>
        public async Task<DataSet> emGet_WalletEmailAddress_ResendValidationEmail(
            long EmailAddressID
            )
        {
            Dictionary<string, object> Fields = InitParameters(Session.UserToken);

            Fields.Add("EmailAddressID", EmailAddressID);

            var result = await SendSOAP12Request(GetURL(), wsNameSpace, Fields, "emGet_WalletEmailAddress_ResendValidationEmail", 0, true);

            return (DataSet)result;
        }

        /// <summary>
        /// Forwards AuthorID and ExpenseID together; the raw DataSet is returned.
        /// </summary>
        public async Task<DataSet> emGet_Categories(
            long AuthorID,
            long ExpenseID
            )
        {
            Dictionary<string, object> Fields = InitParameters(Session.UserToken);

            Fields.Add("AuthorID", AuthorID);
            Fields.Add("ExpenseID", ExpenseID);

            var result = await SendSOAP12Request(GetURL(), wsNameSpace, Fields, "emGet_Categories", 0, true);

            return (DataSet)result;
        }

        /// <summary>
        /// Uses the paged-search parameter set plus category, user, expense and vendor IDs, and
        /// returns the raw page.
        /// </summary>
        public async Task<DataSet> emGet_Category_Vendors_Search(
            long CategoryID,
            long UserID,
            long ExpenseID,
            long VendorID,
            long CurrentSelectionID,
            string SearchString,
            bool Paged,
            long PageStart,
            long PageLength,
            string PageRequestID
            )
        {
            Dictionary<string, object> Fields = InitParameters(Session.UserToken);

            Fields.Add("CategoryID", CategoryID);
            Fields.Add("UserID", UserID);
            Fields.Add("ExpenseID", ExpenseID);
            Fields.Add("VendorID", VendorID);
            Fields.Add("CurrentSelectionID", CurrentSelectionID);
            Fields.Add("SearchString", SearchString);
            Fields.Add("Paged", Paged);
            Fields.Add("PageStart", PageStart);
            Fields.Add("PageLength", PageLength);
            Fields.Add("PageRequestID", PageRequestID);

            var result = await SendSOAP12Request(GetURL(), wsNameSpace, Fields, "emGet_Category_Vendors_Search", 0, true);

            return (DataSet)result;
        }

        /// <summary>
        /// The reply is parsed with long.Parse. For example, "42" becomes 42, while an empty,
        /// non-numeric or out-of-range reply throws instead of giving 0, unlike the TryParse
        /// methods further down.
        /// </summary>
        public async Task<long> emAdd_Private_Vendor_FromEditor(
            long CategoryID,
            string VendorTitle,
            long AuthorID,
            bool AddToPrivate
            )
        {
            Dictionary<string, object> Fields = InitParameters(Session.UserToken);

            Fields.Add("CategoryID", CategoryID);
            Fields.Add("VendorTitle", VendorTitle);
            Fields.Add("AuthorID", AuthorID);
            Fields.Add("AddToPrivate", AddToPrivate);

            var result = await SendSOAP12Request(GetURL(), wsNameSpace, Fields, "emAdd_Private_Vendor_FromEditor", 0, true);

            return long.Parse((string)result);
        }

        /// <summary>
        /// Same long.Parse handling as the vendor method: a reply that is not a number throws.
        /// </summary>
        public async Task<long> emAdd_Private_Project_FromEditor(
            string ProjectTitle,
            long AuthorID,
            bool AddToPrivate
            )
        {
            Dictionary<string, object> Fields = InitParameters(Session.UserToken);

            Fields.Add("ProjectTitle", ProjectTitle);
            Fields.Add("AuthorID", AuthorID);
            Fields.Add("AddToPrivate", AddToPrivate);

            var result = await SendSOAP12Request(GetURL(), wsNameSpace, Fields, "emAdd_Private_Project_FromEditor", 0, true);

            return long.Parse((string)result);
        }

        /// <summary>
        /// Same pattern and long.Parse behaviour as the project and vendor additions.
        /// </summary>
        public async Task<long> emAdd_Private_BillableSource_FromEditor(
            string BillableSourceTitle,
            long AuthorID,
            bool AddToPrivate
            )
        {
            Dictionary<string, object> Fields = InitParameters(Session.UserToken);

            Fields.Add("BillableSourceTitle", BillableSourceTitle);
            Fields.Add("AuthorID", AuthorID);
            Fields.Add("AddToPrivate", AddToPrivate);

            var result = await SendSOAP12Request(GetURL(), wsNameSpace, Fields, "emAdd_Private_BillableSource_FromEditor", 0, true);
            
            return long.Parse((string)result);
        }

        /// <summary>
        /// Reduces the first reply table to ID and title pairs. A List is used instead of a
        /// Dictionary, so row order and any repeated IDs are kept.
        /// </summary>
        public async Task<List<KeyValuePair<long, string>>> emGet_Payment_Type_List(
            long PaymentTypeID,
            long ExpenseID
            )
        {
            Dictionary<string, object> Fields = InitParameters(Session.UserToken);

            Fields.Add("PaymentTypeID", PaymentTypeID);
            Fields.Add("ExpenseID", ExpenseID);

            var result = await SendSOAP12Request(GetURL(), wsNameSpace, Fields, "emGet_Payment_Type_List", 0, true);

            var output = (DataSet)result;

            var list = new List<KeyValuePair<long, string>>();
            foreach (DataRow item in output.Tables[0].Rows)
            {
                // Both casts unbox directly: ID must be Int64 and PaymentTypeTitle a string. A
                // DBNull in either column throws InvalidCastException.
                list.Add(new KeyValuePair<long, string>((long)item["ID"], (string)item["PaymentTypeTitle"]));
            }

            return list;
        }
        /// <summary>
        /// Paged project-number search with the shared paging parameters, returning the raw
        /// DataSet.
        /// </summary>
        public async Task<DataSet> emGet_ProjectNumbers_List_Search(
            long AuthorID,
            long ExpenseID,
            long ProjectID,
            long CurrentSelectionID,
            string SearchString,
            bool Paged,
            long PageStart,
            long PageLength,
            string PageRequestID
            )
        {
            Dictionary<string, object> Fields = InitParameters(Session.UserToken);

            Fields.Add("AuthorID", AuthorID);
            Fields.Add("ExpenseID", ExpenseID);
            Fields.Add("ProjectID", ProjectID);
            Fields.Add("CurrentSelectionID", CurrentSelectionID);
            Fields.Add("SearchString", SearchString);
            Fields.Add("Paged", Paged);
            Fields.Add("PageStart", PageStart);
            Fields.Add("PageLength", PageLength);
            Fields.Add("PageRequestID", PageRequestID);

            var result = await SendSOAP12Request(GetURL(), wsNameSpace, Fields, "emGet_ProjectNumbers_List_Search", 0, true);

            return (DataSet)result;

        }

        /// <summary>
        /// Raw DataSet of currencies for the given UserID.
        /// </summary>
        public async Task<DataSet> emGet_Currencies(
            long UserID)
        {
            Dictionary<string, object> Fields = InitParameters(Session.UserToken);

            Fields.Add("UserID", UserID);
            
            var result = await SendSOAP12Request(GetURL(), wsNameSpace, Fields, "emGet_Currencies", 0, true);

            return (DataSet)result;
        }

        /// <summary>
        /// Submits the listed expenses and changes in one call and returns the reply tables.
        /// </summary>
        public async Task<DataSet> emSubmit_Expenses(
            string ExpenseIDs,
            string ExpenseChangeIDs
            )
        {
            Dictionary<string, object> Fields = InitParameters(Session.UserToken);

            Fields.Add("ExpenseIDs", ExpenseIDs);
            Fields.Add("ExpenseChangeIDs", ExpenseChangeIDs);

            var result = await SendSOAP12Request(GetURL(), wsNameSpace, Fields, "emSubmit_Expenses", 0, true);

            return (DataSet)result;
        }

        /// <summary>
        /// Paged billable-source search with the same paging fields as the other searches.
        /// </summary>
        public async Task<DataSet> emGet_BillableSources_List_Search(
            long AuthorID,
            long ExpenseID,
            long BillableSourceID,
            long CurrentSelectionID,
            string SearchString,
            bool Paged,
            long PageStart,
            long PageLength,
            string PageRequestID
            )
        {
            Dictionary<string, object> Fields = InitParameters(Session.UserToken);

            Fields.Add("AuthorID", AuthorID);
            Fields.Add("ExpenseID", ExpenseID);
            Fields.Add("BillableSourceID", BillableSourceID);
            Fields.Add("CurrentSelectionID", CurrentSelectionID);
            Fields.Add("SearchString", SearchString);
            Fields.Add("Paged", Paged);
            Fields.Add("PageStart", PageStart);
            Fields.Add("PageLength", PageLength);
            Fields.Add("PageRequestID", PageRequestID);

            var result = await SendSOAP12Request(GetURL(), wsNameSpace, Fields, "emGet_BillableSources_List_Search", 0, true);

            return (DataSet)result;
        }

        /// <summary>
        /// Same two ID-string inputs as emSubmit_Expenses, sent to the reassign operation.
        /// </summary>
        public async Task<DataSet> emReassign_Expenses(
            string ExpenseIDs,
            string ExpenseChangeIDs
            )
        {
            Dictionary<string, object> Fields = InitParameters(Session.UserToken);

            Fields.Add("ExpenseIDs", ExpenseIDs);
            Fields.Add("ExpenseChangeIDs", ExpenseChangeIDs);

            var result = await SendSOAP12Request(GetURL(), wsNameSpace, Fields, "emReassign_Expenses", 0, true);

            return (DataSet)result;
        }

        /// <summary>
        /// The input list is added as a List&lt;string&gt;, and the reply is cast back to
        /// List&lt;string&gt;. Any other reply type throws InvalidCastException.
        /// </summary>
        public async Task<List<string>> emGetTranslation_AutoDetectLanguage(
            List<string> Text
            )
        {
            Dictionary<string, object> Fields = InitParameters(Session.UserToken);

            Fields.Add("Text", Text);

            var result = await SendSOAP12Request(GetURL(), wsNameSpace, Fields, "emGetTranslation_AutoDetectLanguage", 0, true);

            return (List<string>)result;
        }

        /// <summary>
        /// Forwards the URL string as a parameter to the remote operation and returns its string
        /// reply.
        /// </summary>
        public async Task<string> mtGetGoogleDirection(
            string URL
            )
        {
            Dictionary<string, object> Fields = InitParameters(Session.UserToken);

            Fields.Add("URL", URL);

            var result = await SendSOAP12Request(GetURL(), wsNameSpace, Fields, "mtGetGoogleDirection", 0, true);

            return (string)result;
        }

        /// <summary>
        /// Sends one error record, with the timestamp reformatted by ToSOAPDateTime2 and every
        /// other field added as a plain string.
        /// </summary>
        public async Task<bool> logAdd_Error(string DeviceType, string AppVersion, string LanguageID, DateTime ErrorTime, string ErrorMessage, string StackTrace, string RequestBody, string Others, bool saveErrorLog = true)
        {
            Dictionary<string, object> Fields = InitParameters(Session.UserToken);

            Fields.Add("DeviceType", DeviceType);
            Fields.Add("AppVersion", AppVersion);
            Fields.Add("LanguageID", LanguageID);
            // ToSOAPDateTime2, not the ToSOAPDate helper the expense and exchange-rate calls use.
            Fields.Add("ErrorTime", ErrorTime.ToSOAPDateTime2());
            Fields.Add("ErrorMessage", ErrorMessage);
            Fields.Add("StackTrace", StackTrace);
            Fields.Add("RequestBody", RequestBody);
            Fields.Add("Others", Others);

            // The caller's saveErrorLog is forwarded in the last position, where the other methods
            // pass a constant true. Its default value of true makes the call match them when the
            // argument is omitted.
            var result = await SendSOAP12Request(GetURL(), wsNameSpace, Fields, "logAdd_Error", 0, saveErrorLog);

            return bool.Parse((string)result);
        }

        /// <summary>
        /// Same last-argument forwarding as logAdd_Error, and its reply is parsed with bool.Parse.
        /// </summary>
        public async Task<bool> logUploadDiagnosticData(string DeviceUUID, string Data, bool saveErrorLog = true)
        {
            Dictionary<string, object> Fields = InitParameters(Session.UserToken);

            Fields.Add("DeviceUUID", DeviceUUID);
            Fields.Add("Data", Data);

            var result = await SendSOAP12Request(GetURL(), wsNameSpace, Fields, "logUploadDiagnosticData", 0, saveErrorLog);

            return bool.Parse((string)result);
        }

        /// <summary>
        /// Token-only request returning the raw DataSet.
        /// </summary>
        public async Task<DataSet> spGet_Settings_Documents_Store()
        {
            Dictionary<string, object> Fields = InitParameters(Session.UserToken);

            var result = await SendSOAP12Request(GetURL(), wsNameSpace, Fields, "spGet_Settings_Documents_Store", 0, true);

            return (DataSet)result;
        }

        /// <summary>
        /// Scale is always sent as the constant 0, not taken from a parameter, unlike the other URL
        /// methods that accept Scale.
        /// </summary>
        public async Task<string> spGet_HostedDocumentURL(
            long FileID
            )
        {
            Dictionary<string, object> Fields = InitParameters(Session.UserToken);

            Fields.Add("FileID", FileID);
            Fields.Add("Scale", 0);

            var result = await SendSOAP12Request(GetURL(), wsNameSpace, Fields, "spGet_HostedDocumentURL", 0, true);

            return (string)result;
        }

        /// <summary>
        /// Raw DataSet of the files linked to one expense.
        /// </summary>
        public async Task<DataSet> emGet_ExpenseFiles(
            long ExpenseID
            )
        {
            Dictionary<string, object> Fields = InitParameters(Session.UserToken);

            Fields.Add("ExpenseID", ExpenseID);

            var result = await SendSOAP12Request(GetURL(), wsNameSpace, Fields, "emGet_ExpenseFiles", 0, true);

            return (DataSet)result;
        }

        /// <summary>
        /// Single-report request returning the reply tables.
        /// </summary>
        public async Task<DataSet> emDuplicate_Report(long ReportID)
        {
            Dictionary<string, object> Fields = InitParameters(Session.UserToken);

            Fields.Add("ReportID", ReportID);

            var result = await SendSOAP12Request(GetURL(), wsNameSpace, Fields, "emDuplicate_Report", 0, true);

            return (DataSet)result;
        }

        /// <summary>
        /// ParentID and TargetReportID default to 0, so omitting them sends 0 for both, not leaving
        /// them out of the request.
        /// </summary>
        public async Task<DataSet> emDuplicate_Expenses(
            string ExpenseIDs,
            long ParentID = 0,
            long TargetReportID = 0
            )
        {
            Dictionary<string, object> Fields = InitParameters(Session.UserToken);

            Fields.Add("ExpenseIDs", ExpenseIDs);
            Fields.Add("ParentID", ParentID);
            Fields.Add("TargetReportID", TargetReportID);

            var result = await SendSOAP12Request(GetURL(), wsNameSpace, Fields, "emDuplicate_Expenses", 0, true);

            return (DataSet)result;
        }

        /// <summary>
        /// ToExpenseIDs is one string, so one source expense can be copied to several targets. The
        /// result goes through bool.Parse.
        /// </summary>
        public async Task<bool> emCopy_SplitAllocation(
            long FromExpenseID,
            string ToExpenseIDs
            )
        {
            Dictionary<string, object> Fields = InitParameters(Session.UserToken);

            Fields.Add("FromExpenseID", FromExpenseID);
            Fields.Add("ToExpenseIDs", ToExpenseIDs);

            var result = await SendSOAP12Request(GetURL(), wsNameSpace, Fields, "emCopy_SplitAllocation", 0, true);

            return bool.Parse((string)result);
        }

        /// <summary>
        /// Token-only request returning the raw DataSet.
        /// </summary>
        public async Task<DataSet> trGetPlaidList()
        {
            Dictionary<string, object> Fields = InitParameters(Session.UserToken);

            var result = await SendSOAP12Request(GetURL(), wsNameSpace, Fields, "trGetPlaidList", 0, true);

            return (DataSet)result;
        }

        /// <summary>
        /// IsWebView is always sent as true; callers have no way to send false through this method.
        /// </summary>
        public async Task<string> trGetPlaidLinkURL(long PlaidID)
        {
            Dictionary<string, object> Fields = InitParameters(Session.UserToken);

            Fields.Add("PlaidID", PlaidID);
            Fields.Add("IsWebView", true);

            var result = await SendSOAP12Request(GetURL(), wsNameSpace, Fields, "trGetPlaidLinkURL", 0, true);

            return (string)result;
        }

        /// <summary>
        /// The reply string goes through bool.Parse, so an unexpected reply throws.
        /// </summary>
        public async Task<bool> trDeletePlaid(long PlaidID)
        {
            Dictionary<string, object> Fields = InitParameters(Session.UserToken);

            Fields.Add("PlaidID", PlaidID);

            var result = await SendSOAP12Request(GetURL(), wsNameSpace, Fields, "trDeletePlaid", 0, true);

            return bool.Parse((string)result);
        }

        /// <summary>
        /// Keyed by UserID only; the result is parsed with bool.Parse.
        /// </summary>
        public async Task<bool> trDeleteTransactionsPersonal(long UserID)
        {
            Dictionary<string, object> Fields = InitParameters(Session.UserToken);

            Fields.Add("UserID", UserID);

            var result = await SendSOAP12Request(GetURL(), wsNameSpace, Fields, "trDeleteTransactionsPersonal", 0, true);

            return bool.Parse((string)result);
        }

        /// <summary>
        /// Raw DataSet of transactions for a user; trGetTransactionsPersonal below takes the same
        /// input but calls a different operation.
        /// </summary>
        public async Task<DataSet> trGetTransactionsByUser(long UserID)
        {
            Dictionary<string, object> Fields = InitParameters(Session.UserToken);

            Fields.Add("UserID", UserID);

            var result = await SendSOAP12Request(GetURL(), wsNameSpace, Fields, "trGetTransactionsByUser", 0, true);

            return (DataSet)result;
        }
        /// <summary>
        /// Same input as trGetTransactionsByUser, with a different remote operation name.
        /// </summary>
        public async Task<DataSet> trGetTransactionsPersonal(long UserID)
        {
            Dictionary<string, object> Fields = InitParameters(Session.UserToken);

            Fields.Add("UserID", UserID);

            var result = await SendSOAP12Request(GetURL(), wsNameSpace, Fields, "trGetTransactionsPersonal", 0, true);

            return (DataSet)result;
        }
        /// <summary>
        /// Token-only request returning the raw DataSet.
        /// </summary>
        public async Task<DataSet> trGetPlaidAuthoringList()
        {
            Dictionary<string, object> Fields = InitParameters(Session.UserToken);

            var result = await SendSOAP12Request(GetURL(), wsNameSpace, Fields, "trGetPlaidAuthoringList", 0, true);
            
            return (DataSet)result;
        }

        /// <summary>
        /// Sends one authoring ID with its AllowPlaid flag and parses the reply with bool.Parse.
        /// </summary>
        public async Task<bool> trUpdatePlaidAuthoring(long UserAuthoringID, bool AllowPlaid)
        {
            Dictionary<string, object> Fields = InitParameters(Session.UserToken);

            Fields.Add("UserAuthoringID", UserAuthoringID);
            Fields.Add("AllowPlaid", AllowPlaid);

            var result = await SendSOAP12Request(GetURL(), wsNameSpace, Fields, "trUpdatePlaidAuthoring", 0, true);

            return bool.Parse((string)result);
        }

        /// <summary>
        /// Raw DataSet for one template ID.
        /// </summary>
        public async Task<DataSet> trGetPlaidTemplate(long PlaidID)
        {
            Dictionary<string, object> Fields = InitParameters(Session.UserToken);

            Fields.Add("PlaidID", PlaidID);

            var result = await SendSOAP12Request(GetURL(), wsNameSpace, Fields, "trGetPlaidTemplate", 0, true);

            return (DataSet)result;
        }

        /// <summary>
        /// All template settings are sent together in one call. The three nullable IDs may be null,
        /// and that null is placed in the map as-is.
        /// </summary>
        public async Task<bool> trUpdatePlaidTemplate2(long PlaidID, string TemplateName, bool AllowHiddenTransactions, bool PersonalCard, long? ReimburseCompanyID, long? ReimburseEmployeeID, long? NoSettlementID, bool MarkExpensePersonal, bool AdminSeesAllTransactions, bool AutoExpense, int AutoExpensePostingDay, bool AccountOwnerFilter)
        {
            Dictionary<string, object> Fields = InitParameters(Session.UserToken);

            Fields.Add("PlaidID", PlaidID);
            Fields.Add("TemplateName", TemplateName);
            Fields.Add("AllowHiddenTransactions", AllowHiddenTransactions);
            Fields.Add("PersonalCard", PersonalCard);
            // Dictionary allows null values, so a null long? is stored here without error. How it
            // is serialized is left to SendSOAP12Request.
            Fields.Add("ReimburseCompanyID", ReimburseCompanyID);
            Fields.Add("ReimburseEmployeeID", ReimburseEmployeeID);
            Fields.Add("NoSettlementID", NoSettlementID);
            Fields.Add("MarkExpensePersonal", MarkExpensePersonal);
            Fields.Add("AdminSeesAllTransactions", AdminSeesAllTransactions);
            Fields.Add("AutoExpense", AutoExpense);
            // AutoExpensePostingDay is forwarded without a range check.
            Fields.Add("AutoExpensePostingDay", AutoExpensePostingDay);
            Fields.Add("AccountOwnerFilter", AccountOwnerFilter);

            var result = await SendSOAP12Request(GetURL(), wsNameSpace, Fields, "trUpdatePlaidTemplate2", 0, true);

            return bool.Parse((string)result);
        }

        /// <summary>
        /// RateDate uses ToSOAPDate like DateIncurred. The rate comes back as text and is converted
        /// to decimal locally.
        /// </summary>
        public async Task<decimal> erGet_Exchange_Rate(DateTime RateDate, long FromCurrencyID, long ToCurrencyID)
        {
            Dictionary<string, object> Fields = InitParameters(Session.UserToken);

            Fields.Add("RateDate", RateDate.ToSOAPDate());
            Fields.Add("FromCurrencyID", FromCurrencyID);
            Fields.Add("ToCurrencyID", ToCurrencyID);

            var result = await SendSOAP12Request(GetURL(), wsNameSpace, Fields, "erGet_Exchange_Rate", 0, true);

            var output = (string)result;

            // Parsing with en-US keeps the period as the decimal separator whatever the device
            // culture: "1.2345" gives 1.2345 and "1,234.5" gives 1234.5. A null reply makes
            // Convert.ToDecimal return 0, while non-numeric text throws FormatException.
            return Convert.ToDecimal((output), new System.Globalization.CultureInfo("en-US"));
        }

        /// <summary>
        /// The reply is returned as a raw string; this method does not parse it.
        /// </summary>
        public async Task<string> spGet_PersonalData()
        {
            Dictionary<string, object> Fields = InitParameters(Session.UserToken);

            var result = await SendSOAP12Request(GetURL(), wsNameSpace, Fields, "spGet_PersonalData", 0, true);

            return (string)result;
        }

        /// <summary>
        /// Uses long.TryParse, so any reply that does not parse gives 0. A failed call and a real
        /// count of zero look the same to the caller.
        /// </summary>
        public async Task<long> emGetItemCount(long UserID, int ItemType)
        {
            Dictionary<string, object> Fields = InitParameters(Session.UserToken);

            Fields.Add("UserID", UserID);
            Fields.Add("ItemType", ItemType);

            var result = await SendSOAP12Request(GetURL(), wsNameSpace, Fields, "emGetItemCount", 0, true);

            // TryParse sets output to 0 on failure, which is the value returned when parsing
            // fails.
            long.TryParse((string)result, out long output);

            return output;
        }

        /// <summary>
        /// Ints for view type, search type and paging are forwarded unchanged; the raw result page
        /// is returned.
        /// </summary>
        public async Task<DataSet> emAttendee_Search_Simple(
            string Search,
            int ViewType,
            int SearchType,
            int PageNumber,
            int PageLength
            )
        {
            Dictionary<string, object> Fields = InitParameters(Session.UserToken);

            Fields.Add("Search", Search);
            Fields.Add("ViewType", ViewType);
            Fields.Add("SearchType", SearchType);
            Fields.Add("PageNumber", PageNumber);
            Fields.Add("PageLength", PageLength);

            var result = await SendSOAP12Request(GetURL(), wsNameSpace, Fields, "emAttendee_Search_Simple", 0, true);

            return (DataSet)result;
        }

        /// <summary>
        /// FieldNames and FieldValues are separate lists sent side by side, so callers must keep
        /// them the same length and in matching order. This method does not check that. The
        /// returned ID falls back to 0 when the reply is not numeric.
        /// </summary>
        public async Task<long> emAttendee_UpdateAttendee_Simple(
            long AttendeeID,
            string AttendeeName,
            bool PrivateAttendee,
            List<string> FieldNames,
            List<string> FieldValues,
            List<string> GroupIDs
            )
        {
            Dictionary<string, object> Fields = InitParameters(Session.UserToken);

            Fields.Add("AttendeeID", AttendeeID);
            Fields.Add("AttendeeName", AttendeeName);
            Fields.Add("PrivateAttendee", PrivateAttendee);
            // The three lists are added as List<string> objects, not joined into strings.
            Fields.Add("FieldNames", FieldNames);
            Fields.Add("FieldValues", FieldValues);
            Fields.Add("GroupIDs", GroupIDs);

            var result = await SendSOAP12Request(GetURL(), wsNameSpace, Fields, "emAttendee_UpdateAttendee_Simple", 0, true);

            // Same TryParse fallback as emGetItemCount: a reply that does not parse becomes 0.
            long.TryParse((string)result, out long output);

            return output;
        }

        /// <summary>
        /// MemberIDs travels as a List&lt;string&gt;. The result ID uses the TryParse fallback of
        /// 0.
        /// </summary>
        public async Task<long> emAttendee_UpdateGroup_Simple(
            long GroupID,
            string GroupName,
            bool PrivateGroup,
            List<string> MemberIDs
            )
        {
            Dictionary<string, object> Fields = InitParameters(Session.UserToken);

            Fields.Add("GroupID", GroupID);
            Fields.Add("GroupName", GroupName);
            Fields.Add("PrivateGroup", PrivateGroup);
            Fields.Add("MemberIDs", MemberIDs);

            var result = await SendSOAP12Request(GetURL(), wsNameSpace, Fields, "emAttendee_UpdateGroup_Simple", 0, true);

            long.TryParse((string)result, out long output);

            return output;
        }

        /// <summary>
        /// Raw DataSet for one attendee.
        /// </summary>
        public async Task<DataSet> emAttendee_GetAttendee(
            long AttendeeID
            )
        {
            Dictionary<string, object> Fields = InitParameters(Session.UserToken);

            Fields.Add("AttendeeID", AttendeeID);

            var result = await SendSOAP12Request(GetURL(), wsNameSpace, Fields, "emAttendee_GetAttendee", 0, true);

            return (DataSet)result;
        }

        /// <summary>
        /// Token-only request for attendee field definitions, returned as a raw DataSet.
        /// </summary>
        public async Task<DataSet> emAttendee_GetFields()
        {
            Dictionary<string, object> Fields = InitParameters(Session.UserToken);

            var result = await SendSOAP12Request(GetURL(), wsNameSpace, Fields, "emAttendee_GetFields", 0, true);

            return (DataSet)result;
        }

        /// <summary>
        /// bool.Parse is used here, not TryParse, so an unexpected reply throws rather than
        /// reporting false.
        /// </summary>
        public async Task<bool> emAttendee_DeleteAttendee(
            long AttendeeID
            )
        {
            Dictionary<string, object> Fields = InitParameters(Session.UserToken);

            Fields.Add("AttendeeID", AttendeeID);

            var result = await SendSOAP12Request(GetURL(), wsNameSpace, Fields, "emAttendee_DeleteAttendee", 0, true);

            return bool.Parse((string)result);
        }

        /// <summary>
        /// Raw DataSet for one group, matching emAttendee_GetAttendee in shape.
        /// </summary>
        public async Task<DataSet> emAttendee_GetGroup(
            long GroupID
            )
        {
            Dictionary<string, object> Fields = InitParameters(Session.UserToken);

            Fields.Add("GroupID", GroupID);

            var result = await SendSOAP12Request(GetURL(), wsNameSpace, Fields, "emAttendee_GetGroup", 0, true);

            return (DataSet)result;
        }

        /// <summary>
        /// Same bool.Parse handling as emAttendee_DeleteAttendee, keyed by GroupID.
        /// </summary>
        public async Task<bool> emAttendee_DeleteGroup(
            long GroupID
            )
        {
            Dictionary<string, object> Fields = InitParameters(Session.UserToken);

            Fields.Add("GroupID", GroupID);

            var result = await SendSOAP12Request(GetURL(), wsNameSpace, Fields, "emAttendee_DeleteGroup", 0, true);

            return bool.Parse((string)result);
        }
    }
}
