/*
 * Extends ExpenseEntity with an expense ID, a tracking number, a view permission flag and the
 * user's currency code.
 */
using SharedCode.Entity;

namespace SharedCode.Entity
{
    public class DuplicateExpenseEntity : ExpenseEntity
    {
        public long ExpenseID { get; set; }
        public long TrackingID { get; set; }
        public bool CanView { get; set; }
        public string UserCurrencyCode { get; set; }
    }
}
