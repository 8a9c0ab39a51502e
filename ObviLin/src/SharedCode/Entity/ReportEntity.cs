/*
 * Carries an expense report's summary for lists and detail views: identifiers, titles, counts,
 * comment and approval flags, amounts with currency codes, author names and auto-expense
 * permissions. Three members are derived for display. ReportTitle2 falls back to a localized
 * default when the title is missing, and GetTrackingIDString splits the tracking number into
 * groups of three. UserName joins the author's first and last names.
 */
using System;

namespace SharedCode.Entity
{
    public class ReportEntity : BaseEntity
    {
		public long ID { get; set; }
        public long ReportID { get; set; }
        public String ReportTitle { get; set; }
		/// <summary>
		/// Null and empty titles both use the Lang.Text fallback; a title made only of spaces is
		/// kept as it is.
		/// </summary>
		public String ReportTitle2 { get { return !String.IsNullOrEmpty(ReportTitle) ? ReportTitle : Lang.Text("m_548"); } }
        public int ExpenseCount { get; set; }

		public decimal UserTotal { get; set; }
        public string CountryLetterCode { get; set; }
        public int ItemCount { get; set; }
        public int CommentCount { get; set; }
        public int NewCommentCount { get; set; }
        public bool RequiresEdit { get; set; }
        public bool UserReportComplete { get; set; }
        public bool IsDeclined { get; set; }
        public bool IsApproved { get; set; }
        public bool HasComments { get; set; }
        public bool HasNewComments { get; set; }
        public bool HasAttachments { get; set; }
        public long TrackingID { get; set; }
        
        public string Summary { get; set; }
        public int NeedsAttention { get; set; }
        
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public decimal Total { get; set; }
        public decimal UserCashAdvance { get; set; }
        public decimal CompanyPaidDirect { get; set; }
        public decimal PaidByEmployee { get; set; }
        public decimal Settlement { get; set; }
        public string CurrencyCode { get; set; }

        
        public string UserCurrency { get; set; }

        public long AuthorUserID { get; set; }
        public string UserFirstName { get; set; }
        public string UserLastName { get; set; }
        public int PolicyIcon { get; set; }
        public int DaysPending { get; set; }
		public String SubmittedBy { get; set; }
		public bool AutoExpense { get; set; }
		public bool AutoexpeseAutoSubmit { get; set; }
        public bool AutoExpenseAllowSubmission { get; set; }
        public DateTime AutoExpenseAllowSubmissionDate { get; set; }
        public bool AutoExpenseAllowAdd { get; set; }
        public bool AutoExpenseAllowDelete { get; set; }
        public bool IsAccounting { get; set; }
        public bool CanAuthor { get; set; }
        public DateTime WorkFlowDate { get; set; }
        public int ViewType { get; set; }

        public String GetTrackingIDString()
        {
            // Custom numeric format that pads to nine digits with dashes, e.g. 12345 gives
            // "000-012-345". Extra digits go to the first group, so 1234567890 gives
            // "1234-567-890".
            return this.TrackingID.ToString("000-000-000");
        }
        /// <summary>
        /// Null parts become empty, so a missing last name leaves a trailing space, e.g. "Ann ".
        /// </summary>
        public String UserName { get { return UserFirstName + " " + UserLastName; } }
    }
}
