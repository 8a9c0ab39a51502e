/*
 * Gathers what verification needs about one item, which may be an expense, report, transaction,
 * file or trip. The nullable IDs show which links are present. Flat fields for display sit beside
 * match data and the full entities once they are loaded. GetReceiptEntity returns the loaded
 * receiptEntity when there is one; otherwise it builds a ReceiptEntity from the flat file fields.
 */
using SharedCode.Controller;
using System;
using System.Collections.Generic;

namespace SharedCode.Entity
{
    public class VerifyDataEntity : BaseEntity
    {
        //ws properties
        public long? ExpenseID { get; set; }
        public long? ReportID { get; set; }
        public long? TransactionID { get; set; }
        public long? FileID { get; set; }
        public long? TravelID { get; set; }
        public long UserID { get; set; }
        public long? TransactionIcon { get; set; }
        public int TransactionType { get; set; }
        public String TransactionTemplateName { get; set; }
        public String TransactionIconURL { get; set; }
        public string InstitutionID { get; set; }
        public string InstitutionName { get; set; }
        public String ReportTitle { get; set; }
        public String CategoryTitle { get; set; }
        public String ExpenseDetails { get; set; }
        public String FileName { get; set; }
        public string mime { get; set; }

        public long PID { get; set; }
        public DateTime DateIncurred { get; set; }
        public String Vendor { get; set; }
        public decimal? Total { get; set; }
        public decimal? Tax1 { get; set; }
        public decimal? Tax2 { get; set; }
		public String CurrencyCode { get; set; }
		public bool IsUserCurrency { get; set; }

        /// <summary>
        /// Of these three image URLs, only Scale1 and Scale2 carry over into a built receipt.
        /// </summary>
        public String URL_Scale0 { get; set; }
        public String URL_Scale1 { get; set; }
        public String URL_Scale2 { get; set; }
        public bool HasAttachments { get; set; }
        public String FolderName { get; set; }

        //Travel
        public int TripType { get; set; }
        public String TripName { get; set; }
        public String IconCode { get; set; }

        //usage
        public string GuessedCurrencyCode { get; set; }
        public float MatchScore { get; set; }
        public bool PossibleMatches { get; set; }
        public ExpenseEntity expenseEntity { get; set; }
        public TransactionEntity transactionEntity { get; set; }
        public ReceiptEntity receiptEntity { get; set; }
        public VerifyMatchEntity MatchEntity { get; set; }

        public ReceiptEntity GetReceiptEntity()
        {
            if (this.receiptEntity == null)
            {
                // The built receipt is not cached, so each call without receiptEntity creates a
                // new object. FileID must have a value, or reading Value throws
                // InvalidOperationException. A null Total becomes 0 through GetValueOrDefault, and
                // the tax values, URL_Scale0 and FolderName are not copied.
                ReceiptEntity entity = new ReceiptEntity
                {
                    ID = this.FileID.Value,
                    mime = this.mime,
                    PID = this.PID,
                    URL_Scale1 = this.URL_Scale1,
                    URL_Scale2 = this.URL_Scale2,
                    Filename = this.FileName,
                    Vendor = this.Vendor,
                    DateIncurred = this.DateIncurred,
                    Total = this.Total.GetValueOrDefault()
                };
                return entity;
            }
            else
            {
                return this.receiptEntity;
            }
            
        }
    }
}
