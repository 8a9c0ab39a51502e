// Stands in for the company's web services: main.asmx operations on expenses, their pickers, attendees and comments.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;

namespace ObviLin.Server
{
    /// <summary>
    /// Expenses (load, save with duplicate check, submit, delete, view), the look-ups of the
    /// expense form, attendees and groups, comments. Expense rows seeded before their columns
    /// existed read as: unsubmitted while their report is open, receipt total = total, rate 1.
    /// </summary>
    public partial class MainService
    {
        // ExpenseState values the app knows.
        private const int StateUnsubmitted = 0, StateFinalApproved = 3, StateSubmitted = 5;

        // A category's form: each field hidden (0), optional (1) or required (2), and its label.
        private static readonly (string Field, string Label, int State)[] categoryLabels =
        {
            ("Description", "Description", 1), ("Notes", "Notes", 1), ("DateIncurred", "Date incurred", 1),
            ("ProjectNumber", "Project", 1), ("ReceiptIncluded", "Receipt included", 1), ("Currency", "Currency", 1),
            ("ExchangeRate", "Exchange rate", 1), ("CostPerUnit", "Cost per unit", 0), ("Vendor", "Vendor", 1),
            ("Units", "Units", 0), ("PaymentType", "Payment type", 1), ("ReceiptTotal", "Receipt total", 1),
            ("Total", "Total", 1), ("Region", "Region", 0), ("PersonalExpense", "Personal expense", 1),
        };

        /// <summary>A column's value, or the fallback when the row has no such column or a null.</summary>
        private static T Val<T>(DataRow row, string column, T fallback = default)
        {
            if (row == null || !row.Table.Columns.Contains(column) || row.IsNull(column))
                return fallback;
            return (T)Convert.ChangeType(row[column], typeof(T), CultureInfo.InvariantCulture);
        }

        private static DataRow ByID(DataTable table, long id)
        {
            return table.AsEnumerable().FirstOrDefault(r => r.Field<long>("ID") == id);
        }

        private static List<long> IDs(string csv)
        {
            return (csv ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Select(s => long.Parse(s, CultureInfo.InvariantCulture)).ToList();
        }

        #region Expenses
        /// <summary>
        /// The expense's state: stored, or for rows without one, from its report's status.
        /// </summary>
        private int ExpenseState(DataRow e)
        {
            if (e.Table.Columns.Contains("ExpenseState") && !e.IsNull("ExpenseState"))
                return e.Field<int>("ExpenseState");
            int status = Val(ByID(store["Reports"], e.Field<long>("ReportID")), "Status", 0);
            return status == 0 ? StateUnsubmitted : status == 1 ? StateSubmitted : StateFinalApproved;
        }

        /// <summary>
        /// Who may change (edit, delete, submit) an expense: one who may author for its author,
        /// while it is open (unsubmitted or declined) in a current report.
        /// </summary>
        private bool CanEdit(DataRow user, DataRow e)
        {
            var report = ByID(store["Reports"], e.Field<long>("ReportID"));
            int state = ExpenseState(e);
            return MayAuthorFor(user, e.Field<long>("AuthorID")) && (state == StateUnsubmitted || state == Declined) && Val(report, "Status", 0) == 0;
        }

        /// <summary>
        /// The approver of a report waiting for them acts on (selects, approves, declines) its
        /// expenses still waiting; the rows send CanEdit for either rule, CanDelete for CanEdit.
        /// </summary>
        private bool Approves(DataRow user, DataRow e)
        {
            var report = ByID(store["Reports"], e.Field<long>("ReportID"));
            return Val(report, "Status", 0) == 1 && Val(report, "ApproverUserID", 0L) == user.Field<long>("ID") && ExpenseState(e) == StateSubmitted;
        }

        /// <summary>
        /// The author, the report's approver and accounting users (Permissions) see an expense.
        /// </summary>
        private bool CanView(DataRow user, DataRow e)
        {
            var report = ByID(store["Reports"], e.Field<long>("ReportID"));
            long userID = user.Field<long>("ID");
            return e.Field<long>("AuthorID") == userID || Val(report, "ApproverUserID", 0L) == userID
                || (("," + Val(user, "Permissions", "") + ",").Contains(",Accounting Rights,") && SameCompany(user, e.Field<long>("AuthorID")));
        }

        private bool SameCompany(DataRow user, long userID)
        {
            var other = store.UserByID(userID);
            return other != null && other.Field<long>("CompanyID") == user.Field<long>("CompanyID");
        }

        private DataRow ViewableExpense(DataRow user, long expenseID)
        {
            var e = ByID(store["Expenses"], expenseID);
            if (e == null || !CanView(user, e))
                throw new SoapFault($"Expense {expenseID} was not found.");
            return e;
        }

        /// <summary>
        /// Columns of an expense row as ExpenseEntity reads them. A top-level expense is its own
        /// parent (ParentID = ID), as the report list expects.
        /// </summary>
        private static DataTable ExpenseTable(string name)
        {
            return Store.NewTable(name, "ID:Int64", "ParentID:Int64", "ReportID:Int64", "ReportTitle", "CategoryID:Int64", "CategoryTitle", "ExpenseState:Byte", "DateIncurred:DateTime",
                "ProjectNumberID:Int64", "ProjectNumberTitle", "VendorID:Int64", "VendorTitle", "PaymentTypeID:Int64", "PaymentTypeTitle", "BillableSourceID:Int64", "Description",
                "ReceiptIncluded:Boolean", "ReceiptIncludedReason", "Notes", "RegionID:Int64", "RegionTitle", "TaxesTotal:Decimal", "CurrencyID:Int64", "UserCurrencyID:Int64",
                "CurrencyTitle", "CurrencyCode", "ExpenseCountryCode", "ExpenseCurrencyTitle", "ExpenseUserCountryCode", "ExpenseUserCurrencyTitle", "UserCountryCode", "CountryLetterCode",
                "ExchangeRate:Decimal", "Units:Decimal", "CostPerUnit:Decimal", "ReceiptTotal:Decimal", "Total:Decimal", "UserTotal:Decimal", "AuthorID:Int64", "PersonalExpense:Boolean",
                "DataChangedID:Int64", "IsCashAdvance:Boolean", "CanEdit:Boolean", "CanDelete:Boolean", "Unsubmitted:Boolean", "IsUnsubmitted:Boolean", "CanAuthorFor:Boolean",
                "IsDuplicate:Boolean", "CommentCount:Int64", "HasComments:Boolean", "UnitsMile:Boolean", "ShowRouteTool:Boolean", "TaxCalculations:Int32",
                "PrivateVendorPermission:Boolean", "PrivateProjectPermission:Boolean", "HasAttachments:Boolean", "Status");
        }

        private void AddExpenseRow(DataTable table, DataRow user, DataRow e)
        {
            long id = e.Field<long>("ID");
            var report = ByID(store["Reports"], e.Field<long>("ReportID"));
            var author = store.UserByID(e.Field<long>("AuthorID"));
            var category = ByID(store["Categories"], e.Field<long>("CategoryID"));
            var currency = store.CurrencyByID(e.Field<long>("CurrencyID"));
            var userCurrency = store.CurrencyByID(author.Field<long>("DefaultCurrencyID"));
            var project = ByID(store["Projects"], Val(e, "ProjectNumberID", 0L));
            var paymentType = ByID(store["PaymentTypes"], Val(e, "PaymentTypeID", 0L));
            var region = ByID(store["Regions"], Val(e, "RegionID", 0L));
            int state = ExpenseState(e);
            bool open = state == StateUnsubmitted || state == Declined, canEdit = CanEdit(user, e);
            bool own = e.Field<long>("AuthorID") == user.Field<long>("ID");
            long comments = store["Comments"].AsEnumerable().Count(c => c.Field<long>("ItemID") == id && !c.Field<bool>("IsReport"));
            decimal total = e.Field<decimal>("Total");
            decimal taxes = store["ExpenseTaxes"].AsEnumerable().Where(t => t.Field<long>("ExpenseID") == id).Sum(t => t.Field<decimal>("Value"));
            string permissions = "," + Val(user, "Permissions", "") + ",";

            table.Rows.Add(id, Val(e, "ParentID", 0L) > 0 ? e["ParentID"] : id, e["ReportID"], report?["ReportTitle"], e["CategoryID"], category?["CategoryTitle"] ?? "",
                (byte)state, e["DateIncurred"], Val(e, "ProjectNumberID", 0L), project?["ProjectNumberTitle"] ?? "", Val(e, "VendorID", 0L), Val(e, "VendorTitle", ""),
                Val(e, "PaymentTypeID", 0L), paymentType?["PaymentTypeTitle"] ?? "", Val(e, "BillableSourceID", 0L), Val(e, "Description", ""),
                Val(e, "ReceiptIncluded", true), Val<string>(e, "ReceiptIncludedReason"), Val<string>(e, "Notes"), Val(e, "RegionID", 0L), region?["RegionTitle"] ?? "", taxes,
                e["CurrencyID"], userCurrency["ID"], currency["CurrencyTitle"], currency["CountryLetterCode"], currency["CountryLetterCode"], currency["CurrencyTitle"],
                userCurrency["CountryLetterCode"], userCurrency["CurrencyTitle"], userCurrency["CountryLetterCode"], userCurrency["CountryLetterCode"],
                Val(e, "ExchangeRate", 1m), Val(e, "Units", 0m), Val(e, "CostPerUnit", 0m), Val(e, "ReceiptTotal", total), total, total, e["AuthorID"],
                Val(e, "PersonalExpense", false), Val(e, "DataChangedID", 1L), Val(e, "IsCashAdvance", false), canEdit || Approves(user, e), canEdit, open, open, own,
                Duplicates(e).Any(), comments, comments > 0, Val(category, "UnitsMile", false), Val(category, "ShowRouteTool", false), Val(category, "TaxCalculations", 0),
                permissions.Contains(",Private Vendors,"), permissions.Contains(",Private Project Numbers,"),
                store["Files"].AsEnumerable().Any(f => f.Field<long>("ExpenseID") == id), States[state]);
        }

        private DataTable ExpensesOf(DataRow user, long reportID, string name = "Expenses")
        {
            var table = ExpenseTable(name);
            foreach (var e in store["Expenses"].AsEnumerable().Where(e => e.Field<long>("ReportID") == reportID).OrderBy(e => e.Field<DateTime>("DateIncurred")).ThenBy(e => e.Field<long>("ID")))
                AddExpenseRow(table, user, e);
            return SplitFamilies(table);
        }

        private DataTable OneReport(long reportID, string name)
        {
            var report = ByID(store["Reports"], reportID);
            var table = ReportTable(report == null ? new DataRow[0] : new[] { report }, Val(report, "Status", 0));
            table.TableName = name;
            return table;
        }

        /// <summary>
        /// Other expenses of the same author on the same day, from the same vendor (by ID, else by
        /// name), with the same total. Split children and cash advances are not compared.
        /// </summary>
        private IEnumerable<DataRow> Duplicates(DataRow e)
        {
            if (Val(e, "IsCashAdvance", false) || Val(e, "ParentID", 0L) > 0)
                return Enumerable.Empty<DataRow>();
            long id = e.Field<long>("ID"), vendorID = Val(e, "VendorID", 0L);
            string vendor = Val(e, "VendorTitle", "");
            return store["Expenses"].AsEnumerable().Where(o => o.Field<long>("ID") != id
                && o.Field<long>("AuthorID") == e.Field<long>("AuthorID")
                && o.Field<DateTime>("DateIncurred").Date == e.Field<DateTime>("DateIncurred").Date
                && o.Field<decimal>("Total") == e.Field<decimal>("Total")
                && !Val(o, "IsCashAdvance", false) && Val(o, "ParentID", 0L) <= 0
                && (vendorID > 0 && Val(o, "VendorID", 0L) == vendorID || vendor != "" && string.Equals(Val(o, "VendorTitle", ""), vendor, StringComparison.OrdinalIgnoreCase)));
        }

        private DataTable DuplicateTable(string name, DataRow user, IEnumerable<DataRow> expenses)
        {
            var table = Store.NewTable(name, "ID:Int64", "ExpenseID:Int64", "TrackingID:Int64", "CanView:Boolean", "ReportID:Int64", "ReportTitle", "CategoryTitle", "VendorTitle",
                "DateIncurred:DateTime", "UserTotal:Decimal", "Total:Decimal", "Description", "AuthorID:Int64", "UserCurrency");
            foreach (var e in expenses)
            {
                var report = ByID(store["Reports"], e.Field<long>("ReportID"));
                var author = store.UserByID(e.Field<long>("AuthorID"));
                table.Rows.Add(e["ID"], e["ID"], Val(report, "TrackingID", 0L), CanView(user, e), e["ReportID"], report?["ReportTitle"],
                    ByID(store["Categories"], e.Field<long>("CategoryID"))?["CategoryTitle"] ?? "", Val(e, "VendorTitle", ""), e["DateIncurred"], e["Total"], e["Total"],
                    Val(e, "Description", ""), e["AuthorID"], store.CurrencyByID(author.Field<long>("DefaultCurrencyID"))["CountryLetterCode"]);
            }
            return table;
        }

        /// <summary>
        /// The category's form settings as CategoryEntity reads them.
        /// </summary>
        private DataTable DefaultsTable(string name, long categoryID)
        {
            var c = ByID(store["Categories"], categoryID);
            var table = Store.NewTable(name, "CategoryTitle", "DefaultPayTypeID:Int64", "DefaultCostPerUnit:Decimal", "DefaultPersonalExpense:Int32", "TaxCalculations:Int32",
                "TaxSelectionLocked:Boolean", "UnitsMile:Boolean", "ShowRouteTool:Boolean", "ShowAttendeeTool:Boolean");
            if (c == null)
                return table;
            bool route = Val(c, "ShowRouteTool", false);
            var values = new List<object> { c["CategoryTitle"], Val(c, "DefaultPayTypeID", 0L), Val(c, "DefaultCostPerUnit", 0m), Val(c, "DefaultPersonalExpense", 2),
                Val(c, "TaxCalculations", 0), Val(c, "TaxSelectionLocked", false), Val(c, "UnitsMile", false), route, Val(c, "ShowAttendeeTool", false) };
            foreach (var (field, label, state) in categoryLabels)
            {
                table.Columns.Add("Label" + field);
                table.Columns.Add("Label" + field + "State", typeof(int));
                values.Add(Val(c, "Label" + field, label));
                values.Add(Val(c, "Label" + field + "State", route && (field == "Units" || field == "CostPerUnit") ? 1 : state));
            }
            table.Rows.Add(values.ToArray());
            return table;
        }

        private DataTable ExpenseTaxTable(string name, DataRow e, bool checkedOnly)
        {
            long id = e.Field<long>("ID");
            var saved = store["ExpenseTaxes"].AsEnumerable().Where(t => t.Field<long>("ExpenseID") == id).ToList();
            var country = store.CurrencyByID(e.Field<long>("CurrencyID")).Field<long>("CountryID");
            var table = TaxTable(name);
            foreach (var t in TaxesFor(e.Field<long>("CategoryID"), country))
            {
                var s = saved.FirstOrDefault(x => x.Field<long>("TaxID") == t.Field<long>("ID"));
                if (s != null || !checkedOnly)
                    table.Rows.Add(t["ID"], t["TaxTitle"], t["TaxRate"], s?["Value"] ?? 0m, s != null, t["CountryID"], t["MaximumValue"]);
            }
            return table;
        }

        private DataTable GLCodeTable(string name, DataRow e)
        {
            var table = Store.NewTable(name, "GLCodeID:Int64", "GLCodeTitle", "GLCodeDescription", "Locked:Boolean", "GLCodeSegmentID:Int64", "GLCodeSegmentTitle");
            foreach (var g in store["ExpenseGLCodes"].AsEnumerable().Where(g => g.Field<long>("ExpenseID") == e.Field<long>("ID")))
            {
                var segment = ByID(store["GLSegments"], g.Field<long>("GLSegmentID"));
                var code = ByID(store["GLCodes"], g.Field<long>("GLCodeID"));
                table.Rows.Add(g["GLCodeID"], code?["GLCodeTitle"] ?? "", code?["GLCodeDescription"] ?? "", segment?["Locked"] ?? false, g["GLSegmentID"], segment?["GLSegmentTitle"] ?? "");
            }
            return table;
        }

        private DataTable ExpenseAttendeeTable(DataRow e)
        {
            var table = Store.NewTable("Attendees", "ID:Int64", "ItemType:Int32", "Name", "Private:Boolean", "UserID:Int64");
            foreach (var a in store["ExpenseAttendees"].AsEnumerable().Where(a => a.Field<long>("ExpenseID") == e.Field<long>("ID")))
            {
                var attendee = ByID(store["Attendees"], a.Field<long>("AttendeeID"));
                if (attendee != null)
                    table.Rows.Add(attendee["ID"], 1, attendee["Name"], attendee["Private"], attendee["UserID"]);
            }
            return table;
        }

        /// <summary>
        /// "Policies": a row when the expense's total goes past its category's PolicyLimit.
        /// </summary>
        private DataTable PolicyTable(DataRow e)
        {
            var table = Store.NewTable("Policies", "ID:Int64", "OutOfPolicyMessage");
            var category = ByID(store["Categories"], e.Field<long>("CategoryID"));
            decimal limit = Val(category, "PolicyLimit", 0m);
            if (limit > 0 && e.Field<decimal>("Total") > limit)
                table.Rows.Add(category["ID"], $"{category["CategoryTitle"]} is limited to {limit.ToString("N2", CultureInfo.InvariantCulture)} per expense.");
            return table;
        }

        /// <summary>
        /// The expense for the edit form: "Main", its taxes with the category's others, regions,
        /// GL codes, category defaults, policies and attendees.
        /// </summary>
        public DataSet emView_Expense_Modify(string Token, long ExpenseID)
        {
            var user = store.UserByToken(Token);
            var e = ViewableExpense(user, ExpenseID);
            var main = ExpenseTable("Main");
            AddExpenseRow(main, user, e);
            long country = store.CurrencyByID(e.Field<long>("CurrencyID")).Field<long>("CountryID");
            var (_, taxRegions, regions) = TaxTables(e.Field<long>("CategoryID"), country);
            var glCodes = GLCodeTable("GLCodesEdit", e);
            var glView = glCodes.Copy();
            glView.TableName = "GLCodesView";
            return Store.Reply(main, ExpenseTaxTable("Taxes", e, false), taxRegions, regions, glView, glCodes, DefaultsTable("Defaults", e.Field<long>("CategoryID")),
                PolicyTable(e), ExpenseAttendeeTable(e));
        }

        /// <summary>
        /// The expense read-only: "Main", its GL codes, checked taxes, category defaults,
        /// policies, attendees and approvers.
        /// </summary>
        public DataSet emView_Expense(string Token, long ExpenseID)
        {
            var user = store.UserByToken(Token);
            var e = ViewableExpense(user, ExpenseID);
            var main = ExpenseTable("Main");
            AddExpenseRow(main, user, e);
            return Store.Reply(main, GLCodeTable("GLCodes", e), ExpenseTaxTable("Taxes", e, true), DefaultsTable("Defaults", e.Field<long>("CategoryID")), PolicyTable(e), ExpenseAttendeeTable(e),
                ApproverTable(e));
        }

        /// <summary>
        /// Adds (ExpenseID 0) or changes an expense, saved by AuthorID (the app sends its signed-in
        /// user), who must be allowed to author for the report's author. Totals, ParentID and
        /// IsCashAdvance are stored as sent; a split may not take its family past the parent's
        /// total. A possible duplicate or a total past the category's limit stops the save (ID 0)
        /// unless IgnoreDuplicates / IgnorePolicies; then "DuplicateExpenses" / "Policies" list
        /// them. Submit submits it too. "Expenses": the saved expense.
        /// </summary>
        public DataSet emAddChange_ExpenseItem3(string Token, long ExpenseID, bool IsCashAdvance, long VendorID, long CategoryID, decimal Total, bool ReceiptIncluded,
            string ReceiptIncludedReason, long CurrencyID, string GLCodeList, string AttendeeList, long PaymentTypeID, decimal ExchangeRate, decimal ReceiptTotal, decimal Units,
            decimal CostPerUnit, int ApprovalCount, long LastApproverID, long ReportID, long BillableSourceID, long ParentID, long AuthorID, DateTime DateIncurred,
            long ProjectNumberID, string Description, string Notes, long RegionID, bool PersonalExpense, bool IgnorePolicies, bool IgnoreDuplicates, long LastDataChangedID,
            bool Submit, string TaxList, string AttachmentList, string dsItems)
        {
            var user = store.UserByToken(Token);
            var expenses = store["Expenses"];
            var report = ByID(store["Reports"], ReportID);
            if (report == null || !SameCompany(user, report.Field<long>("AuthorUserID")))
                throw new SoapFault("Please select a report.");
            if (report.Field<int>("Status") != 0)
                throw new SoapFault("The report has been submitted; its expenses can no longer be changed.");
            if (!MayAuthorFor(SameCompanyUser(user, AuthorID), report.Field<long>("AuthorUserID")))
                throw new SoapFault("You may not add or change expenses of this report.");
            if (CategoryID <= 0 && !IsCashAdvance)
                throw new SoapFault("Please select a category.");
            if (CategoryID > 0 && ByID(store["Categories"], CategoryID) == null)
                throw new SoapFault($"Category {CategoryID} was not found.");
            if (store.CurrencyByID(CurrencyID) == null)
                throw new SoapFault("Please select a currency.");

            DataRow e;
            if (ExpenseID > 0)
            {
                e = ByID(expenses, ExpenseID);
                if (e == null || !CanEdit(user, e))
                    throw new SoapFault($"Expense {ExpenseID} cannot be changed.");
                if (LastDataChangedID > 0 && LastDataChangedID != Val(e, "DataChangedID", 1L))
                    throw new SoapFault("This expense was changed in the meantime. Please open it again.");
            }
            else
            {
                e = expenses.NewRow();
                e["ID"] = Store.NextID(expenses);
                e["AuthorID"] = report["AuthorUserID"];
            }

            var vendor = ByID(store["Vendors"], VendorID);
            var values = new Dictionary<string, object>
            {
                ["ReportID"] = ReportID, ["CategoryID"] = CategoryID, ["CurrencyID"] = CurrencyID, ["DateIncurred"] = DateIncurred.Date,
                ["VendorID"] = VendorID, ["VendorTitle"] = vendor?["VendorTitle"] ?? (VendorID > 0 ? DBNull.Value : (object)""),
                ["Description"] = Description ?? "", ["Total"] = Total, ["ReceiptTotal"] = ReceiptTotal, ["ExchangeRate"] = ExchangeRate, ["Units"] = Units,
                ["CostPerUnit"] = CostPerUnit, ["PaymentTypeID"] = PaymentTypeID, ["ProjectNumberID"] = ProjectNumberID, ["Notes"] = (object)Notes ?? DBNull.Value,
                ["RegionID"] = RegionID, ["PersonalExpense"] = PersonalExpense, ["ReceiptIncluded"] = ReceiptIncluded,
                ["ReceiptIncludedReason"] = (object)ReceiptIncludedReason ?? DBNull.Value, ["ExpenseState"] = Submit ? StateSubmitted : StateUnsubmitted,
                ["SubmittedDate"] = Submit ? DateTime.UtcNow : DBNull.Value,
                ["ParentID"] = ParentID > 0 ? ParentID : DBNull.Value, ["IsCashAdvance"] = IsCashAdvance, ["BillableSourceID"] = BillableSourceID,
                ["DataChangedID"] = Val(e, "DataChangedID", 0L) + 1,
            };
            if (vendor == null && (VendorID > 0 || VendorID == Val(e, "VendorID", 0L)))
                values["VendorTitle"] = Val(e, "VendorTitle", "");

            // Splits add up to at most their parent's total (MainSplit.cs).
            decimal splits = SplitsOf(ParentID > 0 ? ParentID : e.Field<long>("ID")).Where(s => s != e).Sum(s => s.Field<decimal>("Total")) + (ParentID > 0 ? Total : 0m);
            if (splits > 0 && splits > (ParentID > 0 ? Val(ByID(expenses, ParentID), "Total", 0m) : Total))
                throw new SoapFault("The splits would add up to more than the expense's total.");

            // The duplicate and policy checks run on the values sent, before anything is stored.
            var probe = expenses.Clone().NewRow();
            probe.ItemArray = e.ItemArray;
            foreach (var v in values)
                probe[v.Key] = v.Value;
            var duplicates = IgnoreDuplicates ? new List<DataRow>() : Duplicates(probe).ToList();
            var policies = PolicyTable(probe);
            if (IgnorePolicies)
                policies.Clear();
            if (duplicates.Count > 0 || policies.Rows.Count > 0)
            {
                var id = Store.NewTable("ExpenseID", "ID:Int64");
                id.Rows.Add(0L);
                return Store.Reply(id, policies, DuplicateTable("DuplicateExpenses", user, duplicates), ExpensesOf(user, ReportID));
            }

            foreach (var v in values)
                e[v.Key] = v.Value;
            if (e.RowState == DataRowState.Detached)
                expenses.Rows.Add(e);
            long expenseID = e.Field<long>("ID");

            var taxes = store["ExpenseTaxes"];
            foreach (var t in taxes.AsEnumerable().Where(t => t.Field<long>("ExpenseID") == expenseID).ToList())
                taxes.Rows.Remove(t);
            var pairs = (TaxList ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i + 1 < pairs.Length; i += 2)
                taxes.Rows.Add(expenseID, long.Parse(pairs[i], CultureInfo.InvariantCulture), decimal.Parse(pairs[i + 1], CultureInfo.InvariantCulture));

            // GL codes come one per segment, in the order the segments are listed.
            var gl = store["ExpenseGLCodes"];
            foreach (var g in gl.AsEnumerable().Where(g => g.Field<long>("ExpenseID") == expenseID).ToList())
                gl.Rows.Remove(g);
            foreach (var codeID in IDs(GLCodeList).Where(c => c > 0))
            {
                var code = ByID(store["GLCodes"], codeID);
                if (code != null)
                    gl.Rows.Add(expenseID, code["GLSegmentID"], codeID);
            }

            // A group's ID stands for its members.
            var attendees = store["ExpenseAttendees"];
            foreach (var a in attendees.AsEnumerable().Where(a => a.Field<long>("ExpenseID") == expenseID).ToList())
                attendees.Rows.Remove(a);
            var attendeeIDs = new List<long>();
            foreach (var id in IDs(AttendeeList))
            {
                if (ByID(store["Attendees"], id) != null)
                    attendeeIDs.Add(id);
                else
                    attendeeIDs.AddRange(store["AttendeeGroupMembers"].AsEnumerable().Where(m => m.Field<long>("GroupID") == id).Select(m => m.Field<long>("AttendeeID")));
            }
            foreach (var id in attendeeIDs.Distinct())
                attendees.Rows.Add(expenseID, id);

            foreach (var fileID in IDs(AttachmentList))
            {
                var file = ByID(store["Files"], fileID);
                if (file != null && file.Field<long>("UserID") == e.Field<long>("AuthorID"))
                    file["ExpenseID"] = expenseID;
            }

            var result = Store.NewTable("ExpenseID", "ID:Int64");
            result.Rows.Add(expenseID);
            // "Expenses": the saved expense alone; callers post comments to row 0 and submit the list.
            var saved = ExpenseTable("Expenses");
            AddExpenseRow(saved, user, e);
            return Store.Reply(result, policies, saved);
        }

        /// <summary>
        /// Submits the given expenses (each at the version the client saw); "Expenses" and
        /// "Report": the report afterwards.
        /// </summary>
        public DataSet emSubmit_Expenses(string Token, string ExpenseIDs, string ExpenseChangeIDs)
        {
            var user = store.UserByToken(Token);
            var ids = IDs(ExpenseIDs);
            var changes = IDs(ExpenseChangeIDs);
            var rows = ids.Select(id => ByID(store["Expenses"], id)).ToList();
            for (int i = 0; i < ids.Count; i++)
            {
                if (rows[i] == null || !CanEdit(user, rows[i]))
                    throw new SoapFault($"Expense {ids[i]} cannot be submitted.");
                if (i < changes.Count && changes[i] > 0 && changes[i] != Val(rows[i], "DataChangedID", 1L))
                    throw new SoapFault("An expense was changed in the meantime. Please reload the report.");
            }
            foreach (var e in rows)
                SetState(e, StateSubmitted, null);
            long reportID = rows.Count > 0 ? rows[0].Field<long>("ReportID") : 0;
            return Store.Reply(ExpensesOf(user, reportID), OneReport(reportID, "Report"));
        }

        /// <summary>
        /// Deletes the given expenses with their split children, taxes, GL codes, attendees and
        /// comments; their receipts go back to the wallet. "Expenses" and "Report": the report
        /// afterwards.
        /// </summary>
        public DataSet emDelete_Expenses(string Token, string ExpenseIDs)
        {
            var user = store.UserByToken(Token);
            var expenses = store["Expenses"];
            var ids = IDs(ExpenseIDs);
            var rows = ids.Select(id => ByID(expenses, id)).ToList();
            for (int i = 0; i < ids.Count; i++)
                if (rows[i] == null || !CanEdit(user, rows[i]))
                    throw new SoapFault($"Expense {ids[i]} cannot be deleted.");
            long reportID = rows.Count > 0 ? rows[0].Field<long>("ReportID") : 0;
            var all = rows.Concat(expenses.AsEnumerable().Where(c => ids.Contains(Val(c, "ParentID", 0L)))).Distinct().ToList();
            var allIDs = all.Select(e => e.Field<long>("ID")).ToList();
            foreach (var (table, column) in new[] { ("ExpenseTaxes", "ExpenseID"), ("ExpenseGLCodes", "ExpenseID"), ("ExpenseAttendees", "ExpenseID") })
                foreach (var r in store[table].AsEnumerable().Where(r => allIDs.Contains(r.Field<long>(column))).ToList())
                    store[table].Rows.Remove(r);
            foreach (var c in store["Comments"].AsEnumerable().Where(c => !c.Field<bool>("IsReport") && allIDs.Contains(c.Field<long>("ItemID"))).ToList())
                store["Comments"].Rows.Remove(c);
            foreach (var f in store["Files"].AsEnumerable().Where(f => allIDs.Contains(f.Field<long>("ExpenseID"))))
                f["ExpenseID"] = 0L;
            foreach (var e in all)
                expenses.Rows.Remove(e);
            return Store.Reply(ExpensesOf(user, reportID), OneReport(reportID, "Report"));
        }

        /// <summary>
        /// "ReportDetails": the report; "Expenses": its expenses.
        /// </summary>
        public DataSet emGet_Expenses(string Token, long ReportID)
        {
            var user = store.UserByToken(Token);
            var report = ByID(store["Reports"], ReportID);
            if (report == null || !SameCompany(user, report.Field<long>("AuthorUserID")))
                throw new SoapFault($"Report {ReportID} was not found.");
            return Store.Reply(OneReport(ReportID, "ReportDetails"), ExpensesOf(user, ReportID));
        }

        /// <summary>
        /// "Attachments": the files of the report's expenses; "Folder": the report's folder.
        /// </summary>
        public DataSet emGet_ReportAttachmentsWithTravel(string Token, long ReportID)
        {
            var user = store.UserByToken(Token);
            var expenseIDs = store["Expenses"].AsEnumerable().Where(e => e.Field<long>("ReportID") == ReportID).Select(e => e.Field<long>("ID")).ToList();
            var table = FileTable("Attachments", store["Files"].AsEnumerable().Where(f => expenseIDs.Contains(f.Field<long>("ExpenseID"))));
            var folder = Store.NewTable("Folder", "FolderName");
            folder.Rows.Add("Report" + ReportID);
            return Store.Reply(table, folder);
        }

        private DataTable FileTable(string name, IEnumerable<DataRow> files)
        {
            var table = Store.NewTable(name, "ID:Int64", "PID:Int64", "ExpenseID:Int64", "UserID:Int64", "Filename", "mime", "URL_Scale1", "URL_Scale2");
            foreach (var f in files)
                table.Rows.Add(f["ID"], f["ID"], f["ExpenseID"], f["UserID"], f["Filename"], f["mime"], FileURL(store.UserByID(f.Field<long>("UserID")), f, 1), FileURL(store.UserByID(f.Field<long>("UserID")), f, 2));
            return table;
        }

        /// <summary>
        /// "Files": the expense's receipts.
        /// </summary>
        public DataSet emGet_ExpenseFiles(string Token, long ExpenseID)
        {
            var user = store.UserByToken(Token);
            ViewableExpense(user, ExpenseID);
            return Store.Reply(FileTable("Files", store["Files"].AsEnumerable().Where(f => f.Field<long>("ExpenseID") == ExpenseID)));
        }

        /// <summary>
        /// Attaches the author's wallet receipts to the expense.
        /// </summary>
        public bool emSet_FilesExpenseID(string Token, long ReportID, string FileIDs, long ExpenseID)
        {
            var user = store.UserByToken(Token);
            var e = ByID(store["Expenses"], ExpenseID);
            if (e == null || !CanEdit(user, e))
                throw new SoapFault($"Expense {ExpenseID} cannot be changed.");
            bool any = false;
            foreach (var id in IDs(FileIDs))
            {
                var file = ByID(store["Files"], id);
                if (file != null && file.Field<long>("UserID") == e.Field<long>("AuthorID"))
                {
                    file["ExpenseID"] = ExpenseID;
                    any = true;
                }
            }
            return any;
        }

        /// <summary>
        /// "Expense": the expense; "DuplicateExpenses": its possible duplicates.
        /// </summary>
        public DataSet emFind_Duplicates_ByExpenseID(string Token, long ExpenseID)
        {
            var user = store.UserByToken(Token);
            var e = ViewableExpense(user, ExpenseID);
            return Store.Reply(DuplicateTable("Expense", user, new[] { e }), DuplicateTable("DuplicateExpenses", user, Duplicates(e)));
        }
        #endregion

        #region Comments
        /// <summary>
        /// "Comments" on a report or an expense, oldest first, new (1) those by others not sent to
        /// the user before (CommentsSent); "Info": locked once the report is approved.
        /// </summary>
        public DataSet emGet_Comments(string Token, long ID, bool IsReport)
        {
            var user = store.UserByToken(Token);
            var report = CommentedReport(user, ID, IsReport);
            var sent = store["CommentsSent"];
            var table = Store.NewTable("Comments", "UserID:Int64", "UserName", "DateTime:DateTime", "Comment", "IsNewComment:Int32");
            foreach (var c in store["Comments"].AsEnumerable().Where(c => c.Field<long>("ItemID") == ID && c.Field<bool>("IsReport") == IsReport).OrderBy(c => c.Field<DateTime>("DateTime")))
            {
                bool isNew = c.Field<long>("UserID") != user.Field<long>("ID")
                    && !sent.AsEnumerable().Any(s => s.Field<long>("CommentID") == c.Field<long>("ID") && s.Field<long>("UserID") == user.Field<long>("ID"));
                if (isNew)
                    sent.Rows.Add(c["ID"], user["ID"]);
                table.Rows.Add(c["UserID"], Store.UserName(store.UserByID(c.Field<long>("UserID"))), c["DateTime"], c["Comment"], isNew ? 1 : 0);
            }
            var info = Store.NewTable("Info", "CommentsLocked:Boolean");
            info.Rows.Add(report.Field<int>("Status") == 2);
            return Store.Reply(table, info);
        }

        public bool emAdd_Comments(string Token, long ID, string Comment, bool IsReport)
        {
            var user = store.UserByToken(Token);
            var report = CommentedReport(user, ID, IsReport);
            if (string.IsNullOrWhiteSpace(Comment))
                throw new SoapFault("Please enter a comment.");
            if (report.Field<int>("Status") == 2)
                throw new SoapFault("Comments are closed for this report.");
            AddComment(user, ID, IsReport, Comment);
            return true;
        }

        private void AddComment(DataRow user, long id, bool isReport, string comment)
        {
            var comments = store["Comments"];
            comments.Rows.Add(Store.NextID(comments), id, isReport, user["ID"], DateTime.UtcNow, comment.Trim());
        }

        private DataRow CommentedReport(DataRow user, long id, bool isReport)
        {
            var report = ByID(store["Reports"], isReport ? id : ViewableExpense(user, id).Field<long>("ReportID"));
            if (report == null || !SameCompany(user, report.Field<long>("AuthorUserID")))
                throw new SoapFault($"Report {id} was not found.");
            return report;
        }
        #endregion

        #region Look-ups of the expense form
        private static DataTable PageInfo(long total, long pageStart, long shown, long pageLength, string search, string requestID)
        {
            var table = Store.NewTable("PageInfo", "TotalRows:Int64", "PageRequestID", "SearchString", "PageStart:Int64", "Paged:Boolean", "PageLength:Int32", "PageNumber:Int32",
                "FirstItem:Int32", "LastItem:Int32", "TotalItems:Int32");
            int length = (int)Math.Max(pageLength, 1);
            table.Rows.Add(total, requestID ?? "", search ?? "", pageStart, true, length, (int)(pageStart / length) + 1, (int)pageStart + 1, (int)(pageStart + shown), (int)total);
            return table;
        }

        private static List<DataRow> Page(IEnumerable<DataRow> rows, bool paged, long pageStart, long pageLength)
        {
            return paged ? rows.Skip((int)pageStart).Take((int)pageLength).ToList() : rows.ToList();
        }

        private static bool Matches(DataRow row, string column, string search)
        {
            return string.IsNullOrWhiteSpace(search) || (row.Field<string>(column) ?? "").Contains(search.Trim(), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>Tables[0]: the company's categories.</summary>
        public DataSet emGet_Categories(string Token, long AuthorID, long ExpenseID)
        {
            var user = store.UserByToken(Token);
            var table = Store.NewTable("Categories", "ID:Int64", "CategoryTitle", "ShowRouteTool:Boolean", "UnitsMile:Boolean", "ShowAttendeeTool:Boolean");
            foreach (var c in store["Categories"].AsEnumerable().Where(c => c.Field<long>("CompanyID") == user.Field<long>("CompanyID")).OrderBy(c => c.Field<string>("CategoryTitle")))
                table.Rows.Add(c["ID"], c["CategoryTitle"], Val(c, "ShowRouteTool", false), Val(c, "UnitsMile", false), Val(c, "ShowAttendeeTool", false));
            return Store.Reply(table);
        }

        /// <summary>Tables[0] row 0: the category's form settings.</summary>
        public DataSet emGet_Category_Defaults(string Token, long CategoryID)
        {
            store.UserByToken(Token);
            var table = DefaultsTable("Defaults", CategoryID);
            if (table.Rows.Count == 0)
                throw new SoapFault($"Category {CategoryID} was not found.");
            return Store.Reply(table);
        }

        /// <summary>
        /// Tables[0]: the vendors of the category (or of every category), the company's and the
        /// author's private ones, matching the search; Tables[1]: the page.
        /// </summary>
        public DataSet emGet_Category_Vendors_Search(string Token, long CategoryID, long UserID, long ExpenseID, long VendorID, long CurrentSelectionID, string SearchString,
            bool Paged, long PageStart, long PageLength, string PageRequestID)
        {
            var user = store.UserByToken(Token);
            long authorID = UserID > 0 ? UserID : user.Field<long>("ID");
            var rows = store["Vendors"].AsEnumerable().Where(v => v.Field<long>("CompanyID") == user.Field<long>("CompanyID")
                && (v.Field<long>("CategoryID") == 0 || v.Field<long>("CategoryID") == CategoryID)
                && (v.Field<long>("PrivateUserID") == 0 || v.Field<long>("PrivateUserID") == authorID)
                && Matches(v, "VendorTitle", SearchString)).OrderBy(v => v.Field<string>("VendorTitle")).ToList();
            var page = Page(rows, Paged, PageStart, PageLength);
            var table = Store.NewTable("Vendors", "ID:Int64", "VendorTitle");
            foreach (var v in page)
                table.Rows.Add(v["ID"], v["VendorTitle"]);
            return Store.Reply(table, PageInfo(rows.Count, PageStart, page.Count, PageLength, SearchString, PageRequestID));
        }

        /// <summary>A new vendor of the category, private to the author when asked; its ID.</summary>
        public long emAdd_Private_Vendor_FromEditor(string Token, long CategoryID, string VendorTitle, long AuthorID, bool AddToPrivate)
        {
            var user = store.UserByToken(Token);
            if (string.IsNullOrWhiteSpace(VendorTitle))
                throw new SoapFault("Please enter a vendor name.");
            var vendors = store["Vendors"];
            long id = Store.NextID(vendors);
            vendors.Rows.Add(id, user["CompanyID"], CategoryID, VendorTitle.Trim(), AddToPrivate ? (AuthorID > 0 ? AuthorID : user.Field<long>("ID")) : 0L);
            return id;
        }

        /// <summary>Tables[0]: the company's and the author's projects matching; Tables[1]: the page.</summary>
        public DataSet emGet_ProjectNumbers_List_Search(string Token, long AuthorID, long ExpenseID, long ProjectID, long CurrentSelectionID, string SearchString,
            bool Paged, long PageStart, long PageLength, string PageRequestID)
        {
            var user = store.UserByToken(Token);
            long authorID = AuthorID > 0 ? AuthorID : user.Field<long>("ID");
            var rows = store["Projects"].AsEnumerable().Where(p => p.Field<long>("CompanyID") == user.Field<long>("CompanyID")
                && (p.Field<long>("PrivateUserID") == 0 || p.Field<long>("PrivateUserID") == authorID)
                && Matches(p, "ProjectNumberTitle", SearchString)).OrderBy(p => p.Field<string>("ProjectNumberTitle")).ToList();
            var page = Page(rows, Paged, PageStart, PageLength);
            var table = Store.NewTable("Projects", "ID:Int64", "ProjectNumberTitle");
            foreach (var p in page)
                table.Rows.Add(p["ID"], p["ProjectNumberTitle"]);
            return Store.Reply(table, PageInfo(rows.Count, PageStart, page.Count, PageLength, SearchString, PageRequestID));
        }

        public long emAdd_Private_Project_FromEditor(string Token, string ProjectTitle, long AuthorID, bool AddToPrivate)
        {
            var user = store.UserByToken(Token);
            if (string.IsNullOrWhiteSpace(ProjectTitle))
                throw new SoapFault("Please enter a project name.");
            var projects = store["Projects"];
            long id = Store.NextID(projects);
            projects.Rows.Add(id, user["CompanyID"], ProjectTitle.Trim(), AddToPrivate ? (AuthorID > 0 ? AuthorID : user.Field<long>("ID")) : 0L);
            return id;
        }

        /// <summary>
        /// Tables[0]: the GL segments of the category (or of every category) with their default
        /// code.
        /// </summary>
        public DataSet emGet_GL_Segment_Primary(string Token, long UserID, long CategoryID)
        {
            var user = store.UserByToken(Token);
            var table = Store.NewTable("Segments", "ID:Int64", "GLSegmentTitle", "GLDefaultValue:Int64", "GLDefaultTitle", "GLCodeDescription", "Locked:Boolean");
            foreach (var s in store["GLSegments"].AsEnumerable().Where(s => s.Field<long>("CompanyID") == user.Field<long>("CompanyID")
                && (s.Field<long>("CategoryID") == 0 || s.Field<long>("CategoryID") == CategoryID)).OrderBy(s => s.Field<long>("ID")))
            {
                var code = ByID(store["GLCodes"], s.Field<long>("GLDefaultValue"));
                table.Rows.Add(s["ID"], s["GLSegmentTitle"], code == null ? 0L : code["ID"], code?["GLCodeTitle"] ?? "", code?["GLCodeDescription"], s["Locked"]);
            }
            return Store.Reply(table);
        }

        /// <summary>Tables[0]: the segment's codes matching (title or description); Tables[1]: the page.</summary>
        public DataSet emGet_GL_Code_ByGLSegmentID_Search(string Token, long GLSegmentID, string UserGLCodeList, long CategoryID, long CurrentSelectionID, string SearchString,
            bool Paged, long PageStart, long PageLength, string PageRequestID)
        {
            store.UserByToken(Token);
            var rows = store["GLCodes"].AsEnumerable().Where(c => c.Field<long>("GLSegmentID") == GLSegmentID
                && (Matches(c, "GLCodeTitle", SearchString) || Matches(c, "GLCodeDescription", SearchString))).OrderBy(c => c.Field<string>("GLCodeTitle")).ToList();
            var page = Page(rows, Paged, PageStart, PageLength);
            var table = Store.NewTable("GLCodes", "ID:Int64", "GLCodeTitle", "GLCodeDescription");
            foreach (var c in page)
                table.Rows.Add(c["ID"], c["GLCodeTitle"], c["GLCodeDescription"] ?? "");
            return Store.Reply(table, PageInfo(rows.Count, PageStart, page.Count, PageLength, SearchString, PageRequestID));
        }

        /// <summary>Tables[0]: the company's payment types.</summary>
        public DataSet emGet_Payment_Type_List(string Token, long PaymentTypeID, long ExpenseID)
        {
            var user = store.UserByToken(Token);
            var table = Store.NewTable("PaymentTypes", "ID:Int64", "PaymentTypeTitle");
            foreach (var p in store["PaymentTypes"].AsEnumerable().Where(p => p.Field<long>("CompanyID") == user.Field<long>("CompanyID")).OrderBy(p => p.Field<long>("ID")))
                table.Rows.Add(p["ID"], p["PaymentTypeTitle"]);
            return Store.Reply(table);
        }

        /// <summary>Tables[0]: the currencies; Tables[1]: the user's own.</summary>
        public DataSet emGet_Currencies(string Token, long UserID)
        {
            var user = store.UserByToken(Token);
            var owner = UserID > 0 ? SameCompanyUser(user, UserID) : user;
            var table = Store.NewTable("Currencies", "ID:Int64", "CountryID:Int64", "CountryLetterCode", "CurrencyTitle", "Popular:Boolean");
            foreach (var c in store["Currencies"].AsEnumerable().OrderBy(c => c.Field<long>("ID")))
                table.Rows.Add(c["ID"], c["CountryID"], c["CountryLetterCode"], c["CurrencyTitle"], c["Popular"]);
            var own = store.CurrencyByID(owner.Field<long>("DefaultCurrencyID"));
            var mine = Store.NewTable("UserCurrency", "ID:Int64", "CountryID:Int64", "CountryLetterCode", "CurrencyTitle", "DefaultCurrencyID:Int64");
            mine.Rows.Add(own["ID"], own["CountryID"], own["CountryLetterCode"], own["CurrencyTitle"], own["ID"]);
            return Store.Reply(table, mine);
        }

        /// <summary>
        /// The rate on RateDate ("yyyy-MM-dd"), see ExchangeRate.
        /// </summary>
        public string erGet_Exchange_Rate(string Token, string RateDate, long FromCurrencyID, long ToCurrencyID)
        {
            store.UserByToken(Token);
            if (!DateTime.TryParse(RateDate, CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
                throw new SoapFault($"RateDate: \"{RateDate}\" is not a date.", true);
            if (store.CurrencyByID(FromCurrencyID) == null || store.CurrencyByID(ToCurrencyID) == null)
                throw new SoapFault("Unknown currency.");
            return ExchangeRate(date, FromCurrencyID, ToCurrencyID).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The rate of the latest date on or before the date, else of the reverse pair inverted;
        /// 1 between a currency and itself.
        /// </summary>
        private decimal ExchangeRate(DateTime date, long fromCurrencyID, long toCurrencyID)
        {
            if (fromCurrencyID == toCurrencyID)
                return 1;
            decimal? Rate(long from, long to) => store["ExchangeRates"].AsEnumerable()
                .Where(r => r.Field<long>("FromCurrencyID") == from && r.Field<long>("ToCurrencyID") == to && r.Field<DateTime>("RateDate") <= date)
                .OrderByDescending(r => r.Field<DateTime>("RateDate")).Select(r => (decimal?)r.Field<decimal>("Rate")).FirstOrDefault();
            var rate = Rate(fromCurrencyID, toCurrencyID);
            if (rate == null && Rate(toCurrencyID, fromCurrencyID) is decimal reverse && reverse != 0)
                rate = Math.Round(1 / reverse, 6);
            if (rate == null)
                throw new SoapFault("No exchange rate is known for these currencies on " + date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + ".");
            return rate.Value;
        }

        private static DataTable TaxTable(string name)
        {
            return Store.NewTable(name, "ID:Int64", "TaxTitle", "TaxRate:Decimal", "Value:Decimal", "Checked:Boolean", "CountryID:Int64", "MaximumValue:Decimal");
        }

        private IEnumerable<DataRow> TaxesFor(long categoryID, long countryID)
        {
            return store["Taxes"].AsEnumerable().Where(t => t.Field<long>("CountryID") == countryID
                && (t.Field<long>("CategoryID") == 0 || t.Field<long>("CategoryID") == categoryID)).OrderBy(t => t.Field<long>("ID"));
        }

        private (DataTable Taxes, DataTable TaxRegions, DataTable Regions) TaxTables(long categoryID, long countryID)
        {
            var taxes = TaxTable("Taxes");
            var taxRegions = Store.NewTable("TaxRegions", "TaxID:Int64", "RegionID:Int64");
            var regions = Store.NewTable("Regions", "ID:Int64", "RegionTitle");
            var taxIDs = new List<long>();
            foreach (var t in TaxesFor(categoryID, countryID))
            {
                taxes.Rows.Add(t["ID"], t["TaxTitle"], t["TaxRate"], 0m, t["Checked"], t["CountryID"], t["MaximumValue"]);
                taxIDs.Add(t.Field<long>("ID"));
            }
            var links = store["TaxRegions"].AsEnumerable().Where(l => taxIDs.Contains(l.Field<long>("TaxID"))).ToList();
            foreach (var l in links)
                taxRegions.Rows.Add(l["TaxID"], l["RegionID"]);
            foreach (var r in store["Regions"].AsEnumerable().Where(r => links.Any(l => l.Field<long>("RegionID") == r.Field<long>("ID"))).OrderBy(r => r.Field<string>("RegionTitle")))
                regions.Rows.Add(r["ID"], r["RegionTitle"]);
            return (taxes, taxRegions, regions);
        }

        /// <summary>The category's taxes in the country, their regions and the region names.</summary>
        public DataSet emGet_Taxes(string Token, long CategoryID, long CountryID)
        {
            store.UserByToken(Token);
            var (taxes, taxRegions, regions) = TaxTables(CategoryID, CountryID);
            return Store.Reply(taxes, taxRegions, regions);
        }
        #endregion

        #region Attendees
        private bool Visible(DataRow user, DataRow item)
        {
            return item.Field<long>("CompanyID") == user.Field<long>("CompanyID") && (!item.Field<bool>("Private") || item.Field<long>("UserID") == user.Field<long>("ID"));
        }

        private DataRow VisibleAttendee(DataRow user, long id)
        {
            var a = ByID(store["Attendees"], id);
            if (a == null || !Visible(user, a))
                throw new SoapFault($"Attendee {id} was not found.");
            return a;
        }

        private DataRow VisibleGroup(DataRow user, long id)
        {
            var g = ByID(store["AttendeeGroups"], id);
            if (g == null || !Visible(user, g))
                throw new SoapFault($"Group {id} was not found.");
            return g;
        }

        /// <summary>The attendee's value of each of the company's fields, in field order.</summary>
        private DataTable FieldValueTable(string name, DataRow user, long attendeeID)
        {
            var table = Store.NewTable(name, "ID:Int64", "FieldID:Int64", "FieldName", "FieldValue", "FieldState:Int32", "Order:Int32");
            foreach (var f in store["AttendeeFields"].AsEnumerable().Where(f => f.Field<long>("CompanyID") == user.Field<long>("CompanyID")).OrderBy(f => f.Field<int>("Order")))
            {
                var v = store["AttendeeFieldValues"].AsEnumerable().FirstOrDefault(v => v.Field<long>("AttendeeID") == attendeeID && v.Field<long>("FieldID") == f.Field<long>("ID"));
                table.Rows.Add(attendeeID, f["ID"], f["Name"], v?["FieldValue"] ?? "", f["State"], f["Order"]);
            }
            return table;
        }

        /// <summary>
        /// Tables[0]: the attendees (ItemType 1) and groups (2) the user sees, by name; ViewType
        /// 1 company, 2 personal; SearchType 1 attendees, 2 groups; pages from 1. Tables[1]: the
        /// attendees' field values; Tables[2]: the groups' members.
        /// </summary>
        public DataSet emAttendee_Search_Simple(string Token, string Search, int ViewType, int SearchType, int PageNumber, int PageLength)
        {
            var user = store.UserByToken(Token);
            bool Wanted(DataRow r, string column) => Visible(user, r) && Matches(r, column, Search)
                && (ViewType == 0 || (ViewType == 2) == r.Field<bool>("Private"));
            var items = new List<(long ID, int Type, string Name, bool Private, long UserID)>();
            if (SearchType != 2)
                items.AddRange(store["Attendees"].AsEnumerable().Where(a => Wanted(a, "Name")).Select(a => (a.Field<long>("ID"), 1, a.Field<string>("Name"), a.Field<bool>("Private"), a.Field<long>("UserID"))));
            if (SearchType != 1)
                items.AddRange(store["AttendeeGroups"].AsEnumerable().Where(g => Wanted(g, "GroupName")).Select(g => (g.Field<long>("ID"), 2, g.Field<string>("GroupName"), g.Field<bool>("Private"), g.Field<long>("UserID"))));
            int length = PageLength > 0 ? PageLength : 20;
            var page = items.OrderBy(i => i.Name, StringComparer.OrdinalIgnoreCase).Skip((Math.Max(PageNumber, 1) - 1) * length).Take(length).ToList();

            var table = Store.NewTable("Attendees", "ID:Int64", "ItemType:Int32", "Name", "Private:Boolean", "UserID:Int64");
            var values = FieldValueTable("Values", user, -1);
            values.Rows.Clear();
            var members = Store.NewTable("Members", "GroupID:Int64", "AttendeeID:Int64", "AttendeeName", "Private:Boolean");
            foreach (var i in page)
            {
                table.Rows.Add(i.ID, i.Type, i.Name, i.Private, i.UserID);
                if (i.Type == 1)
                    values.Merge(FieldValueTable("Values", user, i.ID));
                else
                    foreach (var m in store["AttendeeGroupMembers"].AsEnumerable().Where(m => m.Field<long>("GroupID") == i.ID))
                    {
                        var a = ByID(store["Attendees"], m.Field<long>("AttendeeID"));
                        if (a != null && Visible(user, a))
                            members.Rows.Add(i.ID, a["ID"], a["Name"], a["Private"]);
                    }
            }
            return Store.Reply(table, values, members);
        }

        /// <summary>
        /// "Attendee", its "Values" (every field, blank for a new attendee, ID 0) and its "Groups".
        /// </summary>
        public DataSet emAttendee_GetAttendee(string Token, long AttendeeID)
        {
            var user = store.UserByToken(Token);
            var table = Store.NewTable("Attendee", "ID:Int64", "ItemType:Int32", "Name", "Private:Boolean", "UserID:Int64");
            var groups = Store.NewTable("Groups", "ID:Int64", "GroupName", "Private:Boolean");
            if (AttendeeID > 0)
            {
                var a = VisibleAttendee(user, AttendeeID);
                table.Rows.Add(a["ID"], 1, a["Name"], a["Private"], a["UserID"]);
                foreach (var m in store["AttendeeGroupMembers"].AsEnumerable().Where(m => m.Field<long>("AttendeeID") == AttendeeID))
                {
                    var g = ByID(store["AttendeeGroups"], m.Field<long>("GroupID"));
                    if (g != null && Visible(user, g))
                        groups.Rows.Add(g["ID"], g["GroupName"], g["Private"]);
                }
            }
            else
                table.Rows.Add(0L, 1, "", true, user["ID"]);
            return Store.Reply(table, FieldValueTable("Values", user, AttendeeID), groups);
        }

        /// <summary>"Group" and its "Members" (a new group, ID 0, has none).</summary>
        public DataSet emAttendee_GetGroup(string Token, long GroupID)
        {
            var user = store.UserByToken(Token);
            var table = Store.NewTable("Group", "ID:Int64", "GroupName", "Private:Boolean");
            var members = Store.NewTable("Members", "AttendeeID:Int64", "Name", "Private:Boolean");
            if (GroupID > 0)
            {
                var g = VisibleGroup(user, GroupID);
                table.Rows.Add(g["ID"], g["GroupName"], g["Private"]);
                foreach (var m in store["AttendeeGroupMembers"].AsEnumerable().Where(m => m.Field<long>("GroupID") == GroupID))
                {
                    var a = ByID(store["Attendees"], m.Field<long>("AttendeeID"));
                    if (a != null && Visible(user, a))
                        members.Rows.Add(a["ID"], a["Name"], a["Private"]);
                }
            }
            else
                table.Rows.Add(0L, "", true);
            return Store.Reply(table, members);
        }

        /// <summary>
        /// Adds (ID 0) or changes an attendee: its name, the values of the named fields and the
        /// groups it belongs to. Returns its ID.
        /// </summary>
        public long emAttendee_UpdateAttendee_Simple(string Token, long AttendeeID, string AttendeeName, bool PrivateAttendee, List<string> FieldNames, List<string> FieldValues,
            List<string> GroupIDs)
        {
            var user = store.UserByToken(Token);
            if (string.IsNullOrWhiteSpace(AttendeeName))
                throw new SoapFault("Please enter the attendee's name.");
            var attendees = store["Attendees"];
            var a = AttendeeID > 0 ? VisibleAttendee(user, AttendeeID) : attendees.Rows.Add(Store.NextID(attendees), user["CompanyID"], "", false, user["ID"]);
            a["Name"] = AttendeeName.Trim();
            a["Private"] = PrivateAttendee;
            long id = a.Field<long>("ID");

            var values = store["AttendeeFieldValues"];
            FieldNames ??= new List<string>();
            for (int i = 0; i < FieldNames.Count; i++)
            {
                var field = store["AttendeeFields"].AsEnumerable().FirstOrDefault(f => f.Field<long>("CompanyID") == user.Field<long>("CompanyID") && f.Field<string>("Name") == FieldNames[i]);
                if (field == null)
                    continue;
                var v = values.AsEnumerable().FirstOrDefault(v => v.Field<long>("AttendeeID") == id && v.Field<long>("FieldID") == field.Field<long>("ID"))
                    ?? values.Rows.Add(id, field["ID"], "");
                v["FieldValue"] = FieldValues != null && i < FieldValues.Count ? FieldValues[i] ?? "" : "";
            }

            var members = store["AttendeeGroupMembers"];
            foreach (var m in members.AsEnumerable().Where(m => m.Field<long>("AttendeeID") == id).ToList())
                members.Rows.Remove(m);
            foreach (var groupID in (GroupIDs ?? new List<string>()).Select(long.Parse).Distinct())
            {
                VisibleGroup(user, groupID);
                members.Rows.Add(groupID, id);
            }
            return id;
        }

        /// <summary>Adds (ID 0) or changes a group and its members. Returns its ID.</summary>
        public long emAttendee_UpdateGroup_Simple(string Token, long GroupID, string GroupName, bool PrivateGroup, List<string> MemberIDs)
        {
            var user = store.UserByToken(Token);
            if (string.IsNullOrWhiteSpace(GroupName))
                throw new SoapFault("Please enter the group's name.");
            var groups = store["AttendeeGroups"];
            var g = GroupID > 0 ? VisibleGroup(user, GroupID) : groups.Rows.Add(Store.NextID(groups), user["CompanyID"], "", false, user["ID"]);
            g["GroupName"] = GroupName.Trim();
            g["Private"] = PrivateGroup;
            long id = g.Field<long>("ID");

            var members = store["AttendeeGroupMembers"];
            foreach (var m in members.AsEnumerable().Where(m => m.Field<long>("GroupID") == id).ToList())
                members.Rows.Remove(m);
            foreach (var attendeeID in (MemberIDs ?? new List<string>()).Select(long.Parse).Distinct())
            {
                VisibleAttendee(user, attendeeID);
                members.Rows.Add(id, attendeeID);
            }
            return id;
        }

        /// <summary>Deletes an attendee with its field values and memberships.</summary>
        public bool emAttendee_DeleteAttendee(string Token, long AttendeeID)
        {
            var user = store.UserByToken(Token);
            var a = VisibleAttendee(user, AttendeeID);
            foreach (var table in new[] { "AttendeeFieldValues", "AttendeeGroupMembers" })
                foreach (var r in store[table].AsEnumerable().Where(r => r.Field<long>("AttendeeID") == AttendeeID).ToList())
                    store[table].Rows.Remove(r);
            store["Attendees"].Rows.Remove(a);
            return true;
        }

        /// <summary>Deletes a group; its members stay.</summary>
        public bool emAttendee_DeleteGroup(string Token, long GroupID)
        {
            var user = store.UserByToken(Token);
            var g = VisibleGroup(user, GroupID);
            foreach (var r in store["AttendeeGroupMembers"].AsEnumerable().Where(r => r.Field<long>("GroupID") == GroupID).ToList())
                store["AttendeeGroupMembers"].Rows.Remove(r);
            store["AttendeeGroups"].Rows.Remove(g);
            return true;
        }
        #endregion
    }
}
