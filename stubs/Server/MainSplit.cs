// Stands in for the company's web services: main.asmx operations on split expenses, billable sources and cash advances.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace ObviLin.Server
{
    /// <summary>
    /// A split is an expense row whose ParentID names the expense it divides; the parent keeps
    /// its total, and its splits may add up to at most that total. A cash advance is an expense
    /// row with IsCashAdvance set, its totals signed: positive for an advance, negative for a
    /// return. Both are saved by emAddChange_ExpenseItem3 (MainExpenses.cs).
    /// </summary>
    public partial class MainService
    {
        private static bool IsSplit(DataRow e)
        {
            return Val(e, "ParentID", 0L) > 0 && Val(e, "ParentID", 0L) != e.Field<long>("ID");
        }

        private IEnumerable<DataRow> SplitsOf(long parentID)
        {
            return store["Expenses"].AsEnumerable().Where(e => IsSplit(e) && e.Field<long>("ParentID") == parentID).OrderBy(e => e.Field<long>("ID"));
        }

        /// <summary>Who a split is billed to: its billable source, else the company.</summary>
        private string BillTo(DataRow e)
        {
            var source = ByID(store["BillableSources"], Val(e, "BillableSourceID", 0L));
            if (source != null)
                return source.Field<string>("BillableSourceTitle");
            return store.CompanyOf(store.UserByID(e.Field<long>("AuthorID"))).Field<string>("CompanyName");
        }

        /// <summary>
        /// Adds BillTo and BillableSourceTitle to a list of expenses, names cash advances by their
        /// sign in CategoryTitle, and puts each split right after its parent, as the report list
        /// draws them.
        /// </summary>
        private DataTable SplitFamilies(DataTable table)
        {
            table.Columns.Add("BillTo");
            table.Columns.Add("BillableSourceTitle");
            var rows = table.AsEnumerable().ToList();
            foreach (var row in rows)
            {
                var e = ByID(store["Expenses"], row.Field<long>("ID"));
                row["BillTo"] = e == null ? "" : BillTo(e);
                row["BillableSourceTitle"] = ByID(store["BillableSources"], row.Field<long>("BillableSourceID"))?["BillableSourceTitle"] ?? "";
                if (row.Field<bool>("IsCashAdvance"))
                    row["CategoryTitle"] = row.Field<decimal>("Total") < 0 ? "Cash advance return" : "Cash advance";
            }
            var ordered = table.Clone();
            foreach (var parent in rows.Where(r => r.Field<long>("ParentID") == r.Field<long>("ID") || !rows.Any(p => p.Field<long>("ID") == r.Field<long>("ParentID"))))
            {
                ordered.ImportRow(parent);
                foreach (var split in rows.Where(r => r != parent && r.Field<long>("ParentID") == parent.Field<long>("ID")))
                    ordered.ImportRow(split);
            }
            return ordered;
        }

        /// <summary>
        /// A split to edit (ExpenseID) or a new one of ParentID: "Main" with ExpenseTotal (the
        /// parent's total) and ExpenseRemaining (what its splits leave of it), its "Taxes",
        /// "GLCodesEdit", the category's "Defaults" (none for a new split, whose category the user
        /// picks) and "Policies".
        /// </summary>
        public DataSet emGet_Split(string Token, long ExpenseID, long ParentID)
        {
            var user = store.UserByToken(Token);
            var expenses = store["Expenses"];
            DataRow split = null;
            if (ExpenseID > 0)
            {
                split = ViewableExpense(user, ExpenseID);
                if (!IsSplit(split))
                    throw new SoapFault($"Expense {ExpenseID} is not a split.");
                ParentID = split.Field<long>("ParentID");
            }
            var parent = ViewableExpense(user, ParentID);
            if (IsSplit(parent) || Val(parent, "IsCashAdvance", false))
                throw new SoapFault("Only an expense can be split.");
            if (ExpenseID <= 0)
            {
                if (!CanEdit(user, parent))
                    throw new SoapFault($"Expense {ParentID} cannot be split.");
                split = expenses.NewRow();
                foreach (var column in new[] { "ReportID", "AuthorID", "CurrencyID", "DateIncurred", "ExchangeRate", "VendorID", "VendorTitle", "Description" })
                    split[column] = parent[column];
                split["ID"] = 0L;
                split["ParentID"] = ParentID;
                split["CategoryID"] = 0L;
                split["Total"] = 0m;
                split["ReceiptTotal"] = 0m;
                split["Units"] = 0m;
                split["CostPerUnit"] = 0m;
            }

            var main = ExpenseTable("Main");
            AddExpenseRow(main, user, split);
            decimal parentTotal = parent.Field<decimal>("Total");
            main.Columns.Add("ExpenseTotal", typeof(decimal));
            main.Columns.Add("ExpenseTotal_User", typeof(decimal));
            main.Columns.Add("ExpenseRemaining", typeof(decimal));
            main.Columns.Add("BillableSourceTitle");
            main.Columns.Add("PrivateBillableSourcesPermission", typeof(bool));
            var row = main.Rows[0];
            row["HasAttachments"] = ExpenseID > 0 && (bool)row["HasAttachments"];
            row["ExpenseTotal"] = parentTotal;
            row["ExpenseTotal_User"] = parentTotal;
            row["ExpenseRemaining"] = parentTotal - SplitsOf(ParentID).Sum(s => s.Field<decimal>("Total"));
            row["BillableSourceTitle"] = ByID(store["BillableSources"], Val(split, "BillableSourceID", 0L))?["BillableSourceTitle"] ?? "";
            row["PrivateBillableSourcesPermission"] = ("," + Val(user, "Permissions", "") + ",").Contains(",Private Billable Sources,");

            long categoryID = split.Field<long>("CategoryID");
            var defaults = categoryID > 0 ? DefaultsTable("Defaults", categoryID) : Store.NewTable("Defaults", "CategoryTitle");
            return Store.Reply(main, ExpenseTaxTable("Taxes", split, false), GLCodeTable("GLCodesEdit", split), defaults, PolicyTable(split));
        }

        /// <summary>
        /// Gives each target expense the splits of FromExpenseID, in the same shares of its own
        /// total (the last split takes what rounding leaves), with their categories, billable
        /// sources, projects and GL codes; splits the target had before are replaced.
        /// </summary>
        public bool emCopy_SplitAllocation(string Token, long FromExpenseID, string ToExpenseIDs)
        {
            var user = store.UserByToken(Token);
            var from = ViewableExpense(user, FromExpenseID);
            var splits = SplitsOf(FromExpenseID).ToList();
            decimal fromTotal = from.Field<decimal>("Total");
            if (splits.Count == 0 || fromTotal == 0)
                throw new SoapFault($"Expense {FromExpenseID} has no splits to copy.");
            var targets = IDs(ToExpenseIDs).Distinct().Select(id => ByID(store["Expenses"], id)).ToList();
            if (targets.Count == 0 || targets.Any(t => t == null || t.Field<long>("ID") == FromExpenseID || !CanEdit(user, t) || IsSplit(t) || Val(t, "IsCashAdvance", false)))
                throw new SoapFault("The split can only be copied to other expenses you may change.");

            var expenses = store["Expenses"];
            var gl = store["ExpenseGLCodes"];
            foreach (var target in targets)
            {
                long targetID = target.Field<long>("ID");
                var old = SplitsOf(targetID).Select(s => s.Field<long>("ID")).ToList();
                foreach (var r in gl.AsEnumerable().Where(g => old.Contains(g.Field<long>("ExpenseID"))).ToList())
                    gl.Rows.Remove(r);
                foreach (var r in expenses.AsEnumerable().Where(e => old.Contains(e.Field<long>("ID"))).ToList())
                    expenses.Rows.Remove(r);

                decimal total = target.Field<decimal>("Total"), receiptTotal = Val(target, "ReceiptTotal", total);
                decimal totalLeft = total, receiptLeft = receiptTotal;
                for (int i = 0; i < splits.Count; i++)
                {
                    var s = splits[i];
                    decimal share = s.Field<decimal>("Total") / fromTotal;
                    bool last = i == splits.Count - 1;
                    decimal t = last ? totalLeft : Math.Round(total * share, 2);
                    decimal rt = last ? receiptLeft : Math.Round(receiptTotal * share, 2);
                    totalLeft -= t;
                    receiptLeft -= rt;

                    var copy = expenses.NewRow();
                    foreach (var column in new[] { "ReportID", "AuthorID", "CurrencyID", "DateIncurred", "ExchangeRate", "VendorID", "VendorTitle" })
                        copy[column] = target[column];
                    foreach (var column in new[] { "CategoryID", "BillableSourceID", "ProjectNumberID", "Description", "Notes", "PersonalExpense" })
                        copy[column] = s[column];
                    long id = Store.NextID(expenses);
                    copy["ID"] = id;
                    copy["ParentID"] = targetID;
                    copy["Total"] = t;
                    copy["ReceiptTotal"] = rt;
                    copy["Units"] = 1m;
                    copy["CostPerUnit"] = rt;
                    copy["ReceiptIncluded"] = true;
                    copy["ReceiptIncludedReason"] = "";
                    copy["PaymentTypeID"] = 0L;
                    copy["RegionID"] = 0L;
                    copy["IsCashAdvance"] = false;
                    copy["ExpenseState"] = StateUnsubmitted;
                    copy["DataChangedID"] = 1L;
                    expenses.Rows.Add(copy);
                    foreach (var g in gl.AsEnumerable().Where(g => g.Field<long>("ExpenseID") == s.Field<long>("ID")).ToList())
                        gl.Rows.Add(id, g["GLSegmentID"], g["GLCodeID"]);
                }
                target["DataChangedID"] = Val(target, "DataChangedID", 1L) + 1;
            }
            return true;
        }

        /// <summary>
        /// Tables[0]: the company's billable sources and the author's private ones, matching the
        /// search; Tables[1]: the page.
        /// </summary>
        public DataSet emGet_BillableSources_List_Search(string Token, long AuthorID, long ExpenseID, long BillableSourceID, long CurrentSelectionID, string SearchString,
            bool Paged, long PageStart, long PageLength, string PageRequestID)
        {
            var user = store.UserByToken(Token);
            long authorID = AuthorID > 0 ? AuthorID : user.Field<long>("ID");
            var rows = store["BillableSources"].AsEnumerable().Where(b => b.Field<long>("CompanyID") == user.Field<long>("CompanyID")
                && (b.Field<long>("PrivateUserID") == 0 || b.Field<long>("PrivateUserID") == authorID)
                && Matches(b, "BillableSourceTitle", SearchString)).OrderBy(b => b.Field<string>("BillableSourceTitle")).ToList();
            var page = Page(rows, Paged, PageStart, PageLength);
            var table = Store.NewTable("BillableSources", "ID:Int64", "BillableSourceTitle");
            foreach (var b in page)
                table.Rows.Add(b["ID"], b["BillableSourceTitle"]);
            return Store.Reply(table, PageInfo(rows.Count, PageStart, page.Count, PageLength, SearchString, PageRequestID));
        }

        /// <summary>A new billable source, private to the author when asked; its ID.</summary>
        public long emAdd_Private_BillableSource_FromEditor(string Token, string BillableSourceTitle, long AuthorID, bool AddToPrivate)
        {
            var user = store.UserByToken(Token);
            if (string.IsNullOrWhiteSpace(BillableSourceTitle))
                throw new SoapFault("Please enter a billable source name.");
            var sources = store["BillableSources"];
            long id = Store.NextID(sources);
            sources.Rows.Add(id, user["CompanyID"], BillableSourceTitle.Trim(), AddToPrivate ? (AuthorID > 0 ? AuthorID : user.Field<long>("ID")) : 0L);
            return id;
        }

        /// <summary>
        /// A cash advance to edit (ExpenseID) or a new one of the report (no amount yet, in the
        /// author's currency): "CashAdvance" with CashAdvanceRemaining, the report's advances
        /// less its returns; "Approvers" (MainReports.cs).
        /// </summary>
        public DataSet emGet_CashAdvance(string Token, long ExpenseID, long ReportID)
        {
            var user = store.UserByToken(Token);
            DataRow e;
            if (ExpenseID > 0)
            {
                e = ViewableExpense(user, ExpenseID);
                if (!Val(e, "IsCashAdvance", false))
                    throw new SoapFault($"Expense {ExpenseID} is not a cash advance.");
                ReportID = e.Field<long>("ReportID");
            }
            else
            {
                var author = user;
                var r = ByID(store["Reports"], ReportID);
                if (r != null)
                {
                    if (!SameCompany(user, r.Field<long>("AuthorUserID")))
                        throw new SoapFault($"Report {ReportID} was not found.");
                    author = store.UserByID(r.Field<long>("AuthorUserID"));
                }
                e = store["Expenses"].NewRow();
                e["ID"] = 0L;
                e["ReportID"] = ReportID;
                e["AuthorID"] = author["ID"];
                e["CategoryID"] = 0L;
                e["CurrencyID"] = author["DefaultCurrencyID"];
                e["DateIncurred"] = DateTime.Today;
                e["ExchangeRate"] = 1m;
                e["Total"] = 0m;
                e["ReceiptTotal"] = 0m;
                e["IsCashAdvance"] = true;
            }

            var table = ExpenseTable("CashAdvance");
            AddExpenseRow(table, user, e);
            table.Columns.Add("CashAdvanceRemaining", typeof(decimal));
            table.Rows[0]["HasAttachments"] = ExpenseID > 0 && (bool)table.Rows[0]["HasAttachments"];
            table.Rows[0]["CashAdvanceRemaining"] = store["Expenses"].AsEnumerable()
                .Where(c => c.Field<long>("ReportID") == ReportID && Val(c, "IsCashAdvance", false)).Sum(c => c.Field<decimal>("Total"));
            return Store.Reply(table, ApproverTable(e));
        }
    }
}
