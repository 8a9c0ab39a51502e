/*
 * Carries one expense: amounts, currency, lookups, permissions, lock flags, category, project and
 * currency objects, and lists of GL codes, taxes, receipts and attendees. The helper methods turn
 * those lists into strings: comma-joined IDs to send, and dash- or newline-joined text to show.
 * One helper sums checked taxes. Each list helper returns an empty string or zero for a null or
 * empty list. The submit check combines instance flags with values read from Session.
 * ConvertDuplicateExpense copies selected fields, plus two from a ReportEntity, into a
 * DuplicateExpenseEntity.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SharedCode.Entity
{
    public class ExpenseEntity : BaseEntity
    {
        /// <summary>
        /// ExpenseState values that show the status in red, as in ExpenseStateTypeEnum.
        /// </summary>
        public static class States
        {
            /// <summary>
            /// These must be compile-time constants, so ExpenseStateTypeEnum.Denied and Imported
            /// have to be constant bytes; both compare directly with ExpenseState.
            /// </summary>
            public const byte SENDBACK = ExpenseStateTypeEnum.Denied;
            public const byte SPLITTED = ExpenseStateTypeEnum.Imported;
        }

        /// <summary>
        /// ReportEntity.NeedsAttention values, as ReportNeedsAttention.
        /// </summary>
        public enum AttentionNeeded
        {
            /// <summary>
            /// HighRisk shares the number of ReportNeedsAttention.NeedsEdit, so after a cast the
            /// two compare equal.
            /// </summary>
            HighRisk = (int)ReportNeedsAttention.NeedsEdit,
        }

        public long ID { get; set; }
        public long? ParentID { get; set; }
        public long ReportID { get; set; }
        public long TransactionID { get; set; }
        public long CategoryID { get; set; }
        public string CategoryTitle { get; set; }
        /// <summary>
        /// Byte state code; MenuItemSubmitExpense treats 4 as rejected, and States names two other
        /// codes.
        /// </summary>
        public byte ExpenseState { get; set; }
        public DateTime DateIncurred { get; set; }
        public long ProjectNumberID { get; set; }
        public string ProjectNumberTitle { get; set; }
        public long VendorID { get; set; }
        public string VendorTitle { get; set; }
        public long PaymentTypeID { get; set; }
        public string PaymentTypeTitle { get; set; }
        public long BillableSourceID { get; set; }
        public string BillableSourceTitle { get; set; }
        public string Description { get; set; }
        public bool ReceiptIncluded { get; set; }
        public string ReceiptIncludedReason { get; set; }
        public string Notes { get; set; }
        public long RegionID { get; set; }
        public string RegionTitle { get; set; }
        public decimal TaxesTotal { get; set; }
        public decimal ExpenseRemaining { get; set; }
        public decimal ExpenseCPU { get; set; }
        public decimal ExpenseUnits { get; set; }
        public decimal ExpenseTotal_User { get; set; }
        public decimal ExpenseTotal { get; set; }
        public decimal ExpenseRemainingOriginal { get; set; }
        public decimal ReceiptNetTotal { get; set; }
        public bool NeedsAttention { get; set; }
        public string ReportTitle { get; set; }
        public bool UserReportComplete { get; set; }
        public long CommentCount { get; set; }
        public bool HasNewComments { get; set; }
        public long NewCommentCount { get; set; }
        public long CurrencyID { get; set; }
        public long UserCurrencyID { get; set; }
        public string ExpenseCountryCode { get; set; }
        public string ExpenseCurrencyTitle { get; set; }
        public string ExpenseUserCountryCode { get; set; }
        public string ExpenseUserCurrencyTitle { get; set; }
        public string UserCountryCode { get; set; }
        public string CurrencyTitle { get; set; }
        public decimal ExchangeRate { get; set; }
        public decimal Units { get; set; }
        public decimal CostPerUnit { get; set; }
        public decimal ReceiptTotal { get; set; }
        public decimal Total { get; set; }
        public long AuthorID { get; set; }
        public long AuthorForID { get; set; }
        public bool IsAssignedTo { get; set; }
        public int TaxCalculations { get; set; }
        public bool ShowMileageTool { get; set; }
        public bool ShowRouteTool { get; set; }
        public bool UnitsMile { get; set; }
        public bool Exported { get; set; }
        public DateTime ExportedDate { get; set; }
        public bool HardCopyReceived { get; set; }
        public DateTime HardCopyReceivedDate { get; set; }
        public bool PersonalExpense { get; set; }
        public long DataChangedID { get; set; }
        public decimal CashAdvanceRemaining { get; set; }
        public decimal CashAdvanceRemainingOriginal { get; set; }
        public bool CashAdvanceReturn { get; set; }
        public int ExpenseIcon { get; set; }
        public bool HideInitialSubmitButton { get; set; }
        public bool HideXportedButton { get; set; }
        public int CashAdvanceAddOrReturn { get; set; }

        /// <summary>
        /// 0 为非Author | 11代表Author但是未Return或者Add  | 12 代表已有Add或者Return。
        /// 非Author的可以查看Add或者Return按钮，但是无法交互操作
        /// 12代表已有Ruturn或者Add，其他类型用户无法交互操作。
        /// </summary>
        public int IsAuthorForUser { get; set; }
        public int IsAccounting { get; set; }
        public bool Unsubmitted { get; set; }
        public bool PrivateVendorPermission { get; set; }
        public bool PrivateBillableSourcesPermission { get; set; }
        public bool PrivateProjectPermission { get; set; }
        public bool AutoExpensed { get; set; }
        public DateTime CreationDate { get; set; }
        public bool CanDelete { get; set; }
        public bool CanEdit { get; set; }
        public bool CanApprove { get; set; }
        public bool CanReassign { get; set; }
        public bool IsUnsubmitted { get; set; }
        public bool IsCashAdvance { get; set; }
        /// <summary>
        /// ConvertDuplicateExpense reports UserTotal, falling back to Total when UserTotal is
        /// exactly 0.
        /// </summary>
        public decimal UserTotal { get; set; }

        /// <summary>
        /// IsTaxesValidated reads LabelRegionState from Category; a null Category lets that check
        /// pass.
        /// </summary>
        public CategoryEntity Category { get; set; }
        public ProjectEntity Project { get; set; }
        /// <summary>
        /// Must be non-null when ConvertDuplicateExpense runs, since it reads CountryLetterCode
        /// from it.
        /// </summary>
        public CurrencyEntity UserCurrency { get; set; }
        public CurrencyEntity ExpenseCurrency { get; set; }

        public string CountryLetterCode { get; set; }
        public string Status { get; set; }
        public string BillTo { get; set; }
        public bool HasComments { get; set; }
        public bool PolicyIcon { get; set; }

        /// <summary>
        /// Change expense add return button color
        /// </summary>
        public float ChangeByPercent { get; set; }
        public bool LockDateIncurred { get; set; }

        public bool LockVendor { get; set; }

        public bool LockPaymentTypes { get; set; }

        public bool LockCPU { get; set; }

        public bool LockUnits { get; set; }
        
        public bool LockTaxes { get; set; }

        public bool LockExchange { get; set; }
        public bool LockReceiptTotal { get; set; }

        public  bool LockTotal{get; set; }

        public int? TransactionIcon { get; set; }
        public int? TravelIcon { get; set; }

        public bool HasAttachments { get; set; }

        public bool ShowVerifyMatch { get; set; }

        public List<GLCodeEntity> GLCodeList { get; set; }
        public List<TaxEntity> TaxList { get; set; }

        public bool ReceiptTotalChanged { get; set; }
        public bool TotalChanged { get; set; }
        public string LabelCostPerUnit { get; set; }
        public string LabelUnits { get; set; }
        public string LabelReceiptTotal { get; set; }
        public string LabelExchangeRate { get; set; }
        public string LabelTotal { get; set; }
        public string CurrencyCode { get; set; }

        public bool CanAuthorFor { get; set; }
        public bool IsDuplicate { get; set; }
        public List<ReceiptEntity> ReceiptList { get; set; }

        public List<AttendeeEntity> AttendeeList { get; set; }
        public bool UsingTransactionTaxes { get; set; }

        /// <summary>
        /// Joins each GLCodeID with commas in list order, duplicates kept; IDs 5 and 12 give
        /// "5,12".
        /// </summary>
        public string GetGLCodeIDs()
        {
            return GLCodeList != null && GLCodeList.Count > 0
                ? string.Join(",", GLCodeList
                    .Select(s => s.GLCodeID)
                    .ToArray())
                : "";
        }

        /// <summary>
        /// Keeps one slot per GL code: a null or empty title becomes five underscores, so titles
        /// "4000", "" and "12" give "4000-_____-12" and the blank segment stays visible.
        /// </summary>
        public string GetGLCodeString()
        {

            return GLCodeList != null && GLCodeList.Count > 0
                ? string.Join("-", GLCodeList.Select(s => string.IsNullOrEmpty(s.GLCodeTitle) ? "_____" : s.GLCodeTitle).ToArray())
                : "";
        }

        /// <summary>
        /// Same join but drops empty titles, so the example above gives "4000-12"; if every title
        /// is empty the result is "".
        /// </summary>
        public string GetGLCodeStringWithoutEmpty()
        {

            return GLCodeList != null && GLCodeList.Count > 0
                ? string.Join("-", GLCodeList
                    .Where(w => !string.IsNullOrEmpty(w.GLCodeTitle))
                    .Select(s => s.GLCodeTitle)
                    .ToArray())
                : "";
        }

        /// <summary>
        /// One line per titled GL code as title, " -  ", then the description; untitled codes are
        /// skipped, and a null description leaves the text after the dash empty.
        /// </summary>
        public string GetGLCodeDetailString()
        {
            return GLCodeList != null && GLCodeList.Count > 0
                      ? string.Join("\n", GLCodeList
                          .Where(w => !string.IsNullOrEmpty(w.GLCodeTitle))
                          .Select(s => s.GLCodeTitle + " -  " + s.GLCodeDescription)
                          .ToArray())
                      : "";
        }

        /// <summary>
        /// Only taxes whose Checked equals true are sent, each as its ID then its value in one flat
        /// comma list: taxes 3 at 1.50 and 7 at 0.20 give "3,1.50,7,0.20". The value's ToString
        /// follows the current culture, so a comma decimal mark is turned into a point to keep the
        /// commas meaning separators only.
        /// </summary>
        public string GetTaxesString()
        {
            return TaxList != null && TaxList.Count > 0
                ? string.Join(
                    ",",
                    TaxList.Where(w => w.Checked == true)
                    ?.Select(s => string.Format("{0},{1}", s.ID, s.Value.ToString().Replace(",", ".")))
                    .ToArray())
                : "";
        }

        /// <summary>
        /// Comma-joins receipt IDs and leaves out any ID of zero or below; receipts 0, 8 and 9 give
        /// "8,9".
        /// </summary>
        public string GetReceiptString()
        {
            return ReceiptList != null && ReceiptList.Count > 0
                ? string.Join(",", ReceiptList.Where(w => w.ID > 0).Select(s => s.ID).ToArray())
                : "";
        }

        /// <summary>
        /// One line per checked tax: title, then the rate in the current culture's percent format
        /// when above zero (0.13 shows as 13 percent), then the value from
        /// Currency.GetCurrencyString with ExpenseCountryCode.
        /// </summary>
        public string GetTaxesDetailString()
        {
            return TaxList != null && TaxList.Count > 0
                ? string.Join("\n", TaxList
                    .Where(w => w.Checked == true)
                    .Select(s => s.TaxTitle + (s.TaxRate > 0 ? " " + s.TaxRate.ToString("P") : "") + " - " + Currency.GetCurrencyString(s.Value, ExpenseCountryCode, true, false))
                    .ToArray())
                : "";
        }

        /// <summary>
        /// Unchecked entries add 0, so checking none gives 0.
        /// </summary>
        public decimal GetTaxesTotal()
        {
            return TaxList != null && TaxList.Count > 0
                ? TaxList.Sum(s => s.Checked == true ? s.Value : 0)
                : 0;
        }

        /// <summary>
        /// Only the region rule is checked; the taxes themselves are not inspected. The result is
        /// false just when the region input is visible, the category gives region state 2 and
        /// RegionID is 0; any other state or a null Category passes.
        /// </summary>
        public bool IsTaxesValidated(bool isRegionInputHidden)
        {
            //全局隐藏region存在，即查看全局设置，隐藏规则同时判断。
            //当全局设置显示时，依据分类规则判断隐藏，分类设置为required时，需要判断是否选择region，选择region则通过。
            if (!isRegionInputHidden && Category?.LabelRegionState == 2 && RegionID == 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Names are joined with comma and space for display; a null name appears as an empty
        /// segment.
        /// </summary>
        public string GetAttendeeNameString()
        {
            return AttendeeList?.Count > 0
                ? string.Join(", ", AttendeeList.Select(s => s.Name).ToArray())
                : "";
        }

        /// <summary>
        /// Same attendees as comma-only joined IDs, in list order.
        /// </summary>
        public string GetAttendeeIDString()
        {
            return AttendeeList?.Count > 0
                ? string.Join(",", AttendeeList.Select(s => s.ID).ToArray())
                : "";
        }

        /// <summary>
        /// Delete visibility follows CanDelete with no other condition.
        /// </summary>
        public bool MenuItemDelete() => CanDelete;

        /// <summary>
        /// The parameter, not the property of the same name, decides completeness. Submit is
        /// offered to an author-for user or an accounting session, only while unsubmitted and not
        /// in state 4. The report must also be complete or Session.SubmitCompletedOnly off; with
        /// SubmitCompletedOnly on and an incomplete report it returns false.
        /// </summary>
        public bool MenuItemSubmitExpense(bool UserReportComplete)
        {
            return (
                CanAuthorFor || Session.IsAccounting)
                && IsUnsubmitted
                && ExpenseState != 4 /* not rejected */
                && (
                    UserReportComplete
                    || !Session.SubmitCompletedOnly
                );
        }

        /// <summary>
        /// Builds the summary row for a duplicate match: the report supplies TrackingID and
        /// ReportTitle, the rest comes from this expense, and CanView is always true.
        /// </summary>
        public DuplicateExpenseEntity ConvertDuplicateExpense(ReportEntity report)
        {
            var data = new DuplicateExpenseEntity
            {
                ExpenseID = ID,
                TrackingID = report.TrackingID,
                ReportTitle = report.ReportTitle,
                VendorTitle = VendorTitle,
                DateIncurred = DateIncurred,
                UserTotal = UserTotal == 0 ? Total : UserTotal,
                Description = Description,
                UserCurrencyCode = UserCurrency.CountryLetterCode,
                CanView = true
            };

            return data;
        }
    }
}
