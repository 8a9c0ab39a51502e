/*
 * Describes one card or bank transaction: its owner, batch, date and vendor, and the receipt and
 * converted totals with their currency codes. It also carries the icon, template,
 * hidden-transaction and match flags, plus institution and account names from Plaid.
 */
using System;

namespace SharedCode.Entity
{
    public class TransactionEntity : BaseEntity
    {
        /// <summary>
        /// TransactionType values as Controller.TransactionType: REGULAR is a deleted (trashed)
        /// transaction, BUSINESS one marked as cash advance.
        /// </summary>
        public enum TranType
        {
            /// <summary>
            /// Each member takes the integer value of a Controller.TransactionType member, so the
            /// int TransactionType property can be compared with a cast TranType. The names differ
            /// from the source names; for example, BUSINESS takes the CashAdvance value.
            /// </summary>
            PERSONAL = (int)Controller.TransactionType.Personal,
            BUSINESS = (int)Controller.TransactionType.CashAdvance,
            REGULAR = (int)Controller.TransactionType.Regular,
        }

        #region Properties
        public long ID { get; set; }
        public long BatchID { get; set; }
        public long UserID { get; set; }
        public String UserName { get; set; }
        public DateTime DateIncurred { get; set; }
        public String Vendor { get; set; }
        public decimal ReceiptTotal { get; set; }
        public decimal Total { get; set; }
        public int TransactionIcon { get; set; }
        public String TransactionIconURL { get; set; }
        public int TransactionType { get; set; }
        public String ReceiptTotalCountryLetterCode { get; set; }
        public String TotalCountryLetterCode { get; set; }
        public long TemplateID { get; set; }
        public bool AllowHiddenTransactions { get; set; }
        public long OverrideUserID { get; set; }
        public bool ShowVerifyMatch { get; set; }
        #endregion

        #region plaid
        public string InstitutionID { get; set; }
        public string InstitutionName { get; set; }
        public string AccountName { get; set; }
        #endregion
    }
}
