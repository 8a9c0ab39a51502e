// Stands in for the company's web services: main.asmx report operations (my reports, report detail, submission, approval).
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text.Json;

namespace ObviLin.Server
{
    /// <summary>
    /// Reports.Status: 0 current (open, or declined back to the author), 1 submitted (waiting for
    /// ApproverUserID), 2 approved. Expenses.ExpenseState follows the app's ExpenseState: 0
    /// unsubmitted, 1 approved, 2 declined, 3 final approved, 5 submitted; a row without one takes
    /// it from its report's status.
    /// </summary>
    public partial class MainService
    {
        const int Unsubmitted = 0, Approved = 1, Declined = 2, FinalApproved = 3, Submitted = 5;
        // The Status text of each ExpenseState.
        static readonly string[] States = { "Unsubmitted", "Approved", "Declined", "Final approved", "Edit required", "Submitted", "On hold" };

        #region Reports
        /// <summary>
        /// "Report" row0 (title, summary, author; empty for ReportID 0), "ReportFieldSettings"
        /// (the company's custom fields) and "ReportFields" (the report's values).
        /// </summary>
        public DataSet emGet_Report(string Token, long ReportID)
        {
            var user = store.UserByToken(Token);
            var head = Store.NewTable("Report", "ID:Int64", "ReportTitle", "Summary", "AuthorUserID:Int64");
            var values = Store.NewTable("ReportFields", "ID:Int64", "ValueText", "ValueDate:DateTime");
            if (ReportID == 0)
            {
                head.Rows.Add(0L, "", "", 0L);
            }
            else
            {
                var r = VisibleReport(user, ReportID);
                head.Rows.Add(r["ID"], r["ReportTitle"], r["Summary"], r["AuthorUserID"]);
                foreach (var v in store["ReportFieldValues"].AsEnumerable().Where(v => v.Field<long>("ReportID") == ReportID))
                    values.Rows.Add(v["FieldID"], v["ValueText"], v["ValueDate"]);
            }
            var settings = Store.NewTable("ReportFieldSettings", "ID:Int64", "FieldTitle", "FieldType:Int32");
            foreach (var f in store["ReportFieldSettings"].AsEnumerable().Where(f => f.Field<long>("CompanyID") == user.Field<long>("CompanyID")).OrderBy(f => f.Field<long>("ID")))
                settings.Rows.Add(f["ID"], f["FieldTitle"], f["FieldType"]);
            return Store.Reply(head, settings, values);
        }

        /// <summary>
        /// Creates (ReportID 0) or changes a current report; ReportFields is a JSON array of
        /// {ID, ValueText, ValueDate} or "null". Tables[0].Rows[0][0]: the report's ID.
        /// </summary>
        public DataSet emAddChange_Report_Mobile(string Token, long ReportID, long AuthorID, string ReportTitle, string Summary, bool UserReportComplete, string ReportFields)
        {
            var user = store.UserByToken(Token);
            var reports = store["Reports"];
            DataRow r;
            if (ReportID == 0)
            {
                var author = SameCompanyUser(user, AuthorID);
                if (!MayAuthorFor(user, author.Field<long>("ID")))
                    throw new SoapFault($"You may not create reports for {Store.UserName(author)}.");
                r = reports.NewRow();
                r["ID"] = Store.NextID(reports);
                r["AuthorUserID"] = author["ID"];
                r["Status"] = 0;
                r["IsDeclined"] = false;
                r["ApproverUserID"] = author["ApproverUserID"];
                r["TrackingID"] = reports.AsEnumerable().Max(x => x.Field<long>("TrackingID")) + 1;
                reports.Rows.Add(r);
            }
            else
            {
                r = AuthorableReport(user, ReportID);
            }
            r["ReportTitle"] = ReportTitle ?? "";
            r["Summary"] = Summary ?? "";

            var values = store["ReportFieldValues"];
            if (!string.IsNullOrEmpty(ReportFields) && ReportFields != "null")
            {
                foreach (var f in JsonDocument.Parse(ReportFields).RootElement.EnumerateArray())
                {
                    long fieldID = f.GetProperty("ID").GetInt64();
                    var text = f.TryGetProperty("ValueText", out var t) && t.ValueKind == JsonValueKind.String ? t.GetString() : null;
                    object date = f.TryGetProperty("ValueDate", out var d) && d.ValueKind == JsonValueKind.String ? DateTime.Parse(d.GetString(), CultureInfo.InvariantCulture) : DBNull.Value;
                    var v = values.AsEnumerable().FirstOrDefault(x => x.Field<long>("ReportID") == r.Field<long>("ID") && x.Field<long>("FieldID") == fieldID);
                    if (v == null)
                        values.Rows.Add(r["ID"], fieldID, text, date);
                    else
                    {
                        v["ValueText"] = (object)text ?? DBNull.Value;
                        v["ValueDate"] = date;
                    }
                }
            }
            var table = Store.NewTable("Report", "ID:Int64");
            table.Rows.Add(r["ID"]);
            return Store.Reply(table);
        }

        /// <summary>
        /// Deletes current reports that hold no expenses.
        /// </summary>
        public DataSet emDelete_Reports(string Token, string ReportIDs)
        {
            var user = store.UserByToken(Token);
            var list = Ids(ReportIDs).Select(id => AuthorableReport(user, id)).ToList();
            foreach (var r in list)
                if (ReportExpenses(r.Field<long>("ID")).Any())
                    throw new SoapFault($"The report \"{r["ReportTitle"]}\" still holds expenses.");
            foreach (var r in list)
            {
                foreach (var v in store["ReportFieldValues"].AsEnumerable().Where(v => v.Field<long>("ReportID") == r.Field<long>("ID")).ToList())
                    v.Delete();
                r.Delete();
            }
            store.Data.AcceptChanges();
            return Store.Reply(Store.NewTable("Reports", "ID:Int64"));
        }

        /// <summary>
        /// A new current report with the same title, summary, fields and unsubmitted copies of
        /// the expenses.
        /// </summary>
        public DataSet emDuplicate_Report(string Token, long ReportID)
        {
            var user = store.UserByToken(Token);
            var source = VisibleReport(user, ReportID);
            if (!MayAuthorFor(user, source.Field<long>("AuthorUserID")))
                throw new SoapFault("You may not copy this report.");
            var reports = store["Reports"];
            var copy = reports.NewRow();
            copy.ItemArray = source.ItemArray;
            copy["ID"] = Store.NextID(reports);
            copy["Status"] = 0;
            copy["IsDeclined"] = false;
            copy["SubmittedDate"] = DBNull.Value;
            copy["TrackingID"] = reports.AsEnumerable().Max(x => x.Field<long>("TrackingID")) + 1;
            foreach (var c in new[] { "DeclineComment", "ApprovedDate" })
                copy[c] = DBNull.Value;
            reports.Rows.Add(copy);
            foreach (var v in store["ReportFieldValues"].AsEnumerable().Where(v => v.Field<long>("ReportID") == ReportID).ToList())
                store["ReportFieldValues"].Rows.Add(copy["ID"], v["FieldID"], v["ValueText"], v["ValueDate"]);
            foreach (var e in ReportExpenses(ReportID).ToList())
                CopyExpense(e, copy.Field<long>("ID"));
            return Store.Reply(ReportTable(new[] { copy }, 0, user));
        }

        /// <summary>
        /// Submits a current report with at least one expense to the author's approver: it leaves
        /// the author's current list for the submitted one and enters the approver's list.
        /// </summary>
        public DataSet emClose_Report(string Token, long ReportID)
        {
            var user = store.UserByToken(Token);
            var r = AuthorableReport(user, ReportID);
            var expenses = ReportExpenses(ReportID).ToList();
            if (expenses.Count == 0)
                throw new SoapFault("A report without expenses cannot be submitted.");
            Submit(r);
            foreach (var e in expenses.Where(e => State(e) != FinalApproved && State(e) != Approved))
                SetState(e, Submitted, null);
            return Store.Reply(ReportTable(new[] { r }, 1, user));
        }

        /// <summary>
        /// The approver approves (Status 2, every expense final-approved) or declines (back to
        /// the author's current list, expenses declined; a reason is required, kept as a comment
        /// on the report) a submitted report.
        /// </summary>
        public DataSet emApproveDecline_Report(string Token, long ReportID, bool Approve, string DeclineComment)
        {
            var user = store.UserByToken(Token);
            var r = ApprovingReport(user, ReportID);
            if (!Approve && string.IsNullOrWhiteSpace(DeclineComment))
                throw new SoapFault("Please give a reason for declining.");
            foreach (var e in ReportExpenses(ReportID))
                if (Approve)
                    SetState(e, FinalApproved, null);
                else if (State(e) == Submitted)
                    SetState(e, Declined, DeclineComment);
            Settle(r, !Approve, DeclineComment);
            if (!Approve)
                AddComment(user, ReportID, true, DeclineComment);
            return Store.Reply(ReportTable(new[] { r }, 1, user));
        }

        /// <summary>
        /// "Reports": the reports the user approved, newest first, one page; "Paging" row0.
        /// </summary>
        public DataSet emGet_Reports_Approved(string Token, int PageNumber, int PageLength)
        {
            var user = store.UserByToken(Token);
            var all = store["Reports"].AsEnumerable().Where(r => r.Field<int>("Status") == 2 && r.Field<long>("ApproverUserID") == user.Field<long>("ID"))
                .OrderByDescending(r => r.IsNull("ApprovedDate") ? DateTime.MinValue : r.Field<DateTime>("ApprovedDate")).ThenByDescending(r => r.Field<long>("ID")).ToList();
            PageNumber = Math.Max(PageNumber, 1);
            PageLength = PageLength > 0 ? PageLength : 20;
            var page = all.Skip((PageNumber - 1) * PageLength).Take(PageLength).ToList();
            var reports = ReportTable(Enumerable.Empty<DataRow>(), 2, user);
            foreach (var r in page)
                reports.ImportRow(ReportTable(new[] { r }, 2, user).Rows[0]);
            var paging = Store.NewTable("Paging", "PageNumber:Int32", "PageLength:Int32", "FirstItem:Int32", "LastItem:Int32", "TotalItems:Int32");
            int first = (PageNumber - 1) * PageLength;
            paging.Rows.Add(PageNumber, PageLength, first + 1, first + page.Count, all.Count);
            return Store.Reply(reports, paging);
        }

        /// <summary>
        /// "ReportDetails" row0 (totals and who paid), "Categories" (count and total per
        /// category), "Approvers" (the report's approver).
        /// </summary>
        public DataSet emGet_ReportView_Summary(string Token, long ReportID)
        {
            var user = store.UserByToken(Token);
            var r = VisibleReport(user, ReportID);
            var author = store.UserByID(r.Field<long>("AuthorUserID"));
            var expenses = CountedExpenses(ReportID).ToList();
            decimal total = expenses.Sum(e => e.Field<decimal>("Total"));
            decimal advance = ReportExpenses(ReportID).Where(e => Val(e, "IsCashAdvance", false)).Sum(e => e.Field<decimal>("Total"));
            string currency = (string)store.CurrencyByID(author.Field<long>("DefaultCurrencyID"))["CountryLetterCode"];

            var details = Store.NewTable("ReportDetails", "ID:Int64", "ReportTitle", "Summary", "FirstName", "LastName", "Total:Decimal", "UserCashAdvance:Decimal", "CompanyPaidDirect:Decimal",
                "PaidByEmployee:Decimal", "Settlement:Decimal", "CurrencyCode", "UserCurrency");
            details.Rows.Add(r["ID"], r["ReportTitle"], r["Summary"], author["FirstName"], author["LastName"], total, advance, 0m, total, total - advance, currency, currency);

            var approvers = Store.NewTable("Approvers", "UserID:Int64", "FirstName", "LastName", "ApprovalCount:Int64", "DateTime:DateTime", "IsAccounting:Boolean");
            var approver = store.UserByID(r.Field<long>("ApproverUserID"));
            if (approver != null)
                approvers.Rows.Add(approver["ID"], approver["FirstName"], approver["LastName"], r.Field<int>("Status") == 2 ? 1L : 0L,
                    r.IsNull("ApprovedDate") ? (object)DBNull.Value : r["ApprovedDate"], IsAccounting(approver));
            return Store.Reply(details, CategoryTable(expenses), approvers);
        }

        /// <summary>
        /// "Reports" row0 and "Expenses" with the amounts of each expense, by category.
        /// </summary>
        public DataSet emGet_ReportView_Detail(string Token, long ReportID)
        {
            var user = store.UserByToken(Token);
            var r = VisibleReport(user, ReportID);
            var expenses = ReportExpenseTable(user, r, ReportExpenses(ReportID));
            var sorted = expenses.Clone();
            foreach (var e in expenses.AsEnumerable().OrderBy(e => e.Field<string>("CategoryTitle")).ThenBy(e => e.Field<long>("ID")))
                sorted.ImportRow(e);
            return Store.Reply(ReportTable(new[] { r }, r.Field<int>("Status"), user), sorted);
        }

        /// <summary>
        /// "Report" row0 and "Categories" with each category's share of the total.
        /// </summary>
        public DataSet emGet_ReportView_Graph(string Token, long ReportID)
        {
            var user = store.UserByToken(Token);
            var r = VisibleReport(user, ReportID);
            var head = ReportTable(new[] { r }, r.Field<int>("Status"), user);
            head.TableName = "Report";
            head.Columns.Add("UserCurrency");
            head.Rows[0]["UserCurrency"] = head.Rows[0]["CountryLetterCode"];
            return Store.Reply(head, CategoryTable(CountedExpenses(ReportID).ToList()));
        }

        /// <summary>
        /// Tables[0]: the users the user may author for (self, and the company's users with
        /// CanAuthor), matching SearchString, with their open items of ItemType (see emGetItemCount;
        /// 0 counts none).
        /// </summary>
        public DataSet emGetList_UsersAuthoringCount(string Token, long CurrentSelectionID, string SearchString, int ItemType, bool Paged, long PageStart, long PageLength, string PageRequestID, int SortOrder)
        {
            var user = store.UserByToken(Token);
            var table = Store.NewTable("Users", "ID:Int64", "UserName", "FirstName", "LastName", "EmailAddress", "Disabled:Boolean", "ItemCount:Int64");
            var users = store["Users"].AsEnumerable().Where(u => MayAuthorFor(user, u.Field<long>("ID"))
                && (string.IsNullOrEmpty(SearchString) || Store.UserName(u).Contains(SearchString, StringComparison.OrdinalIgnoreCase)))
                .OrderBy(u => u.Field<long>("ID") == user.Field<long>("ID") ? 0 : 1).ThenBy(u => Store.UserName(u)).ToList();
            foreach (var u in Paged ? users.Skip((int)PageStart).Take((int)PageLength) : users)
                table.Rows.Add(u["ID"], Store.UserName(u), u["FirstName"], u["LastName"], u["EmailAddress"], false, ItemType == 0 ? 0 : emGetItemCount(Token, u.Field<long>("ID"), ItemType));
            return Store.Reply(table);
        }
        #endregion

        #region Expenses of a report
        /// <summary>
        /// Unsubmitted copies of the expenses in TargetReportID (0: their own report).
        /// </summary>
        public DataSet emDuplicate_Expenses(string Token, string ExpenseIDs, long ParentID, long TargetReportID)
        {
            var user = store.UserByToken(Token);
            var list = Ids(ExpenseIDs).Select(id => ExpenseByID(id)).ToList();
            var copies = new List<DataRow>();
            foreach (var e in list)
            {
                var target = AuthorableReport(user, TargetReportID > 0 ? TargetReportID : e.Field<long>("ReportID"));
                copies.Add(CopyExpense(e, target.Field<long>("ID")));
            }
            return Store.Reply(ReportExpenseTable(user, ReportOf(copies[0]), copies));
        }

        /// <summary>
        /// The approver approves or declines (a reason is required, kept as a comment on each
        /// expense) submitted expenses of a report; when none is left waiting the report is
        /// approved, or goes back to the author if any was declined. "Report" row0.
        /// </summary>
        public DataSet emApproveDecline_Expenses(string Token, string ExpenseIDs, string ExpenseChangeIDs, bool Approve, string DeclineComment)
        {
            var user = store.UserByToken(Token);
            var list = ChangedExpenses(ExpenseIDs, ExpenseChangeIDs);
            if (!Approve && string.IsNullOrWhiteSpace(DeclineComment))
                throw new SoapFault("Please give a reason for declining.");
            var r = ApprovingReport(user, list[0].Field<long>("ReportID"));
            foreach (var e in list)
                if (e.Field<long>("ReportID") != r.Field<long>("ID") || State(e) != Submitted)
                    throw new SoapFault($"The expense {e["ID"]} is not waiting for your approval.");
            foreach (var e in list)
            {
                SetState(e, Approve ? Approved : Declined, Approve ? null : DeclineComment);
                if (!Approve)
                    AddComment(user, e.Field<long>("ID"), false, DeclineComment);
            }

            var expenses = ReportExpenses(r.Field<long>("ID")).ToList();
            int waiting = expenses.Count(e => State(e) == Submitted);
            if (waiting == 0)
            {
                bool declined = expenses.Any(e => State(e) == Declined);
                if (!declined)
                    expenses.ForEach(e => SetState(e, FinalApproved, null));
                Settle(r, declined, declined ? DeclineComment : null);
            }
            return Store.Reply(ReportExpenseTable(user, r, list), ReportRow(user, r));
        }
        #endregion

        #region Rules and rows
        static IEnumerable<long> Ids(string csv)
        {
            var ids = (csv ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Select(s => long.Parse(s, CultureInfo.InvariantCulture)).ToList();
            if (ids.Count == 0)
                throw new SoapFault("No items were given.", true);
            return ids;
        }

        bool IsAccounting(DataRow user)
        {
            return user.Field<string>("Permissions").Split(',').Select(p => p.Trim()).Contains("Accounting Rights");
        }

        /// <summary>
        /// Own reports when the user may author for self; anyone's of the company with CanAuthor.
        /// </summary>
        bool MayAuthorFor(DataRow user, long authorID)
        {
            var author = store.UserByID(authorID);
            return author != null && author.Field<long>("CompanyID") == user.Field<long>("CompanyID")
                && (authorID == user.Field<long>("ID") ? user.Field<bool>("CanAuthorForSelf") || user.Field<bool>("CanAuthor") : user.Field<bool>("CanAuthor"));
        }

        DataRow ReportByID(long id)
        {
            return store["Reports"].AsEnumerable().FirstOrDefault(r => r.Field<long>("ID") == id) ?? throw new SoapFault($"Report {id} was not found.");
        }

        /// <summary>
        /// A report the user authors, approves, may author, or sees with accounting rights.
        /// </summary>
        DataRow VisibleReport(DataRow user, long id)
        {
            var r = ReportByID(id);
            var author = store.UserByID(r.Field<long>("AuthorUserID"));
            if (author.Field<long>("CompanyID") != user.Field<long>("CompanyID")
                || !(MayAuthorFor(user, author.Field<long>("ID")) || r.Field<long>("ApproverUserID") == user.Field<long>("ID") || IsAccounting(user) || author.Field<long>("ID") == user.Field<long>("ID")))
                throw new SoapFault($"Report {id} was not found.");
            return r;
        }

        /// <summary>
        /// A current report the user may change.
        /// </summary>
        DataRow AuthorableReport(DataRow user, long id)
        {
            var r = VisibleReport(user, id);
            if (!MayAuthorFor(user, r.Field<long>("AuthorUserID")))
                throw new SoapFault("You may not change this report.");
            if (r.Field<int>("Status") != 0)
                throw new SoapFault($"The report \"{r["ReportTitle"]}\" is already submitted.");
            return r;
        }

        /// <summary>
        /// A submitted report waiting for this user's approval.
        /// </summary>
        DataRow ApprovingReport(DataRow user, long id)
        {
            var r = VisibleReport(user, id);
            if (r.Field<int>("Status") != 1 || r.Field<long>("ApproverUserID") != user.Field<long>("ID"))
                throw new SoapFault($"The report \"{r["ReportTitle"]}\" is not waiting for your approval.");
            return r;
        }

        void Submit(DataRow r)
        {
            var author = store.UserByID(r.Field<long>("AuthorUserID"));
            if (author.Field<long>("ApproverUserID") == 0)
                throw new SoapFault($"No approver is set for {Store.UserName(author)}.");
            r["Status"] = 1;
            r["IsDeclined"] = false;
            r["ApproverUserID"] = author["ApproverUserID"];
            r["SubmittedDate"] = DateTime.UtcNow;
            r["DeclineComment"] = DBNull.Value;
        }

        /// <summary>
        /// Ends the approver's turn: approved, or declined back to the author's current list.
        /// </summary>
        static void Settle(DataRow r, bool declined, string comment)
        {
            r["Status"] = declined ? 0 : 2;
            r["IsDeclined"] = declined;
            r["DeclineComment"] = declined ? comment : (object)DBNull.Value;
            r["ApprovedDate"] = declined ? (object)DBNull.Value : DateTime.UtcNow;
        }

        IEnumerable<DataRow> ReportExpenses(long reportID)
        {
            return store["Expenses"].AsEnumerable().Where(e => e.Field<long>("ReportID") == reportID).OrderBy(e => e.Field<long>("ID"));
        }

        /// <summary>What the summary and graph count: each expense once (a split parent, not again through its splits), no cash advances (signed apart).</summary>
        IEnumerable<DataRow> CountedExpenses(long reportID)
        {
            return ReportExpenses(reportID).Where(e => !IsSplit(e) && !Val(e, "IsCashAdvance", false));
        }

        DataRow ExpenseByID(long id)
        {
            return store["Expenses"].AsEnumerable().FirstOrDefault(e => e.Field<long>("ID") == id) ?? throw new SoapFault($"Expense {id} was not found.");
        }

        DataRow ReportOf(DataRow expense)
        {
            return ReportByID(expense.Field<long>("ReportID"));
        }

        /// <summary>
        /// The expenses of the CSV, each still at the DataChangedID the caller read.
        /// </summary>
        List<DataRow> ChangedExpenses(string ids, string changeIDs)
        {
            var list = Ids(ids).Select(id => ExpenseByID(id)).ToList();
            var changes = (changeIDs ?? "").Split(',', StringSplitOptions.TrimEntries);
            for (int i = 0; i < list.Count; i++)
                if (i >= changes.Length || changes[i] != ChangeID(list[i]).ToString(CultureInfo.InvariantCulture))
                    throw new SoapFault($"The expense {list[i]["ID"]} was changed meanwhile. Refresh and try again.");
            return list;
        }

        int State(DataRow e)
        {
            if (e.Table.Columns.Contains("ExpenseState") && !e.IsNull("ExpenseState"))
                return Convert.ToInt32(e["ExpenseState"]);
            int status = ReportOf(e).Field<int>("Status");
            return status == 1 ? Submitted : status == 2 ? FinalApproved : Unsubmitted;
        }

        static long ChangeID(DataRow e)
        {
            return e.Table.Columns.Contains("DataChangedID") && !e.IsNull("DataChangedID") ? Convert.ToInt64(e["DataChangedID"]) : 1;
        }

        static void SetState(DataRow e, int state, string comment)
        {
            e["ExpenseState"] = state;
            e["DeclineComment"] = (object)comment ?? DBNull.Value;
            e["DataChangedID"] = ChangeID(e) + 1;
            if (state == Submitted)
                e["SubmittedDate"] = DateTime.UtcNow;
        }

        DataRow CopyExpense(DataRow e, long reportID)
        {
            var expenses = store["Expenses"];
            var copy = expenses.NewRow();
            copy.ItemArray = e.ItemArray;
            copy["ID"] = Store.NextID(expenses);
            copy["ReportID"] = reportID;
            copy["ExpenseState"] = Unsubmitted;
            copy["DataChangedID"] = 0L;
            copy["DeclineComment"] = copy["SubmittedDate"] = DBNull.Value;
            if (expenses.Columns.Contains("ParentID"))
                copy["ParentID"] = DBNull.Value;
            expenses.Rows.Add(copy);
            return copy;
        }

        /// <summary>
        /// "Report" row0 as the user sees it.
        /// </summary>
        DataTable ReportRow(DataRow user, DataRow r)
        {
            var table = ReportTable(new[] { r }, r.Field<int>("Status"), user);
            table.TableName = "Report";
            return table;
        }

        /// <summary>
        /// "Expenses": one row per expense with its own amounts, category, currency, state and
        /// what the user may do with it (CanEdit, Approves in MainExpenses.cs). ParentID: a
        /// split's parent, a split parent's own ID, none for a plain expense.
        /// </summary>
        DataTable ReportExpenseTable(DataRow user, DataRow report, IEnumerable<DataRow> expenses)
        {
            var table = Store.NewTable("Expenses", "ID:Int64", "ParentID:Int64", "ReportID:Int64", "AuthorID:Int64", "CategoryID:Int64", "CategoryTitle", "VendorTitle", "Description",
                "DateIncurred:DateTime", "CurrencyID:Int64", "CountryLetterCode", "CurrencyCode", "Units:Decimal", "CostPerUnit:Decimal", "ReceiptTotal:Decimal", "ExchangeRate:Decimal",
                "Total:Decimal", "UserTotal:Decimal", "ExpenseState:Byte", "Status", "DataChangedID:Int64", "IsUnsubmitted:Boolean", "CanEdit:Boolean", "CanDelete:Boolean",
                "CanApprove:Boolean", "CanAuthorFor:Boolean", "IsCashAdvance:Boolean", "PersonalExpense:Boolean", "Notes");
            bool mayAuthor = MayAuthorFor(user, report.Field<long>("AuthorUserID"));
            foreach (var e in expenses)
            {
                int state = State(e);
                bool canEdit = CanEdit(user, e), approves = Approves(user, e);
                var category = store["Categories"].AsEnumerable().FirstOrDefault(c => c.Field<long>("ID") == e.Field<long>("CategoryID"));
                var currency = store.CurrencyByID(e.Field<long>("CurrencyID"));
                object parent = IsSplit(e) ? e["ParentID"] : SplitsOf(e.Field<long>("ID")).Any() ? e["ID"] : DBNull.Value;
                decimal total = e.Field<decimal>("Total");
                table.Rows.Add(e["ID"], parent, e["ReportID"], e["AuthorID"], e["CategoryID"], category?["CategoryTitle"], e["VendorTitle"], e["Description"],
                    e["DateIncurred"], e["CurrencyID"], currency?["CountryLetterCode"], currency?["CountryLetterCode"], Val(e, "Units", 0m), Val(e, "CostPerUnit", 0m), Val(e, "ReceiptTotal", total),
                    Val(e, "ExchangeRate", 1m), total, total, (byte)state, States[state], ChangeID(e), state == Unsubmitted || state == Declined, canEdit || approves,
                    canEdit, approves, mayAuthor, Val(e, "IsCashAdvance", false), Val(e, "PersonalExpense", false), Val<string>(e, "Notes"));
            }
            return table;
        }

        /// <summary>
        /// "Approvers" of an expense: the report's approver, dated when they approved the report,
        /// else when the expense (or its report) was submitted to them; none before then.
        /// </summary>
        DataTable ApproverTable(DataRow e)
        {
            var r = ByID(store["Reports"], e.Field<long>("ReportID"));
            var table = Store.NewTable("Approvers", "ID:Int64", "UserID:Int64", "FirstName", "LastName", "IsAccounting:Boolean", "ApprovalCount:Int64", "DateTime:DateTime");
            var approver = store.UserByID(Val(r, "ApproverUserID", 0L));
            var date = Val<object>(r, "ApprovedDate") ?? Val<object>(e, "SubmittedDate") ?? Val<object>(r, "SubmittedDate");
            if (approver != null && date != null)
                table.Rows.Add(approver["ID"], approver["ID"], approver["FirstName"], approver["LastName"], IsAccounting(approver), Val(r, "Status", 0) == 2 ? 1L : 0L, date);
            return table;
        }

        /// <summary>
        /// "Categories": count, total and share of the report's total per category.
        /// </summary>
        DataTable CategoryTable(List<DataRow> expenses)
        {
            var table = Store.NewTable("Categories", "CategoryID:Int64", "CategoryTitle", "ExpenseCount:Int64", "Total:Decimal", "Total_User:Decimal", "Percent:Double");
            decimal all = expenses.Sum(e => e.Field<decimal>("Total"));
            foreach (var g in expenses.GroupBy(e => e.Field<long>("CategoryID")).OrderBy(g => g.Key))
            {
                var category = store["Categories"].AsEnumerable().FirstOrDefault(c => c.Field<long>("ID") == g.Key);
                decimal total = g.Sum(e => e.Field<decimal>("Total"));
                table.Rows.Add(g.Key, category?["CategoryTitle"], (long)g.Count(), total, total, all == 0 ? 0 : (double)Math.Round(total * 100 / all, 2));
            }
            return table;
        }
        #endregion
    }
}
