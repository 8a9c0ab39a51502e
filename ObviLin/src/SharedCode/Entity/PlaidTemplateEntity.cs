/*
 * A plain data holder with no behaviour: a template name and the PlaidID of the account it
 * configures, three long IDs for reimbursement and settlement, and flags for card ownership,
 * hidden transactions, administrator visibility and automatic expensing.
 */
namespace SharedCode.Entity
{
    /// <summary>
    /// Settings of one Plaid-linked bank account: how its transactions are billed and expensed.
    /// </summary>
    public class PlaidTemplateEntity : BaseEntity
    {
        public long PlaidID { get; set; }
        public string TemplateName { get; set; }
        public bool PersonalCard { get; set; }
        public bool AllowHiddenTransactions { get; set; }
        public long ReimburseCompanyID { get; set; }
        public long ReimburseEmployeeID { get; set; }
        public long NoSettlementID { get; set; }
        public bool MarkExpensePersonal { get; set; }
        public bool AdminSeesAllTransactions { get; set; }
        public bool AutoExpense { get; set; }
        public int AutoExpensePostingDay { get; set; }
        public bool AccountOwnerFilter { get; set; }
        public bool Transaction_Administrator { get; set; }
    }
}
