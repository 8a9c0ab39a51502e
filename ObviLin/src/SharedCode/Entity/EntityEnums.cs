namespace SharedCode.Entity
{
    /// <summary>
    /// Stored as a byte; values follow declaration order, so inserting a member moves every later
    /// value.
    /// </summary>
    public enum ExpenseState : byte
    {
        Unsubmitted,
        Approved,
        Declined,
        FinalApproved,
        EditRequired,
        Draft = EditRequired,
        Rejected = Declined,
        Submitted = 5,
        Hold = 6,
    }

    /// <summary>
    /// Per-expense states shown as icons in report detail, compared with the byte
    /// ExpenseEntity.ExpenseState; numbered after ExpenseState.
    /// </summary>
    public static class ExpenseStateTypeEnum
    {
        public const byte Denied = (byte)ExpenseState.Declined;
        public const byte Imported = 7;
        public const byte NeedsReceipt = 8;
        public const byte HasReceiptNeedsManager = 9;
    }

    /// <summary>
    /// Requirement level of a category's expense field (CategoryEntity.Label*State).
    /// </summary>
    public enum CategoryConfigEnum
    {
        hidden = 0,
        optional = 1,
        required = 2,
    }

    /// <summary>
    /// CategoryEntity.TaxCalculations: with include the taxes are part of the entered amount.
    /// </summary>
    public enum TaxCalculationEnum
    {
        include = 1,
    }

    /// <summary>
    /// Requirement level of an attendee form field (AttendeeFieldValueEntity.FieldState), as
    /// CategoryConfigEnum.
    /// </summary>
    public static class FormBlockState
    {
        public const int Optional = (int)CategoryConfigEnum.optional;
        public const int Required = (int)CategoryConfigEnum.required;
    }

    /// <summary>
    /// ReportEntity.NeedsAttention: 0 needs nothing; NeedsEdit marks a submitted or approved
    /// report that can be submitted again.
    /// </summary>
    public enum ReportNeedsAttention
    {
        NeedsEdit = 1,
    }

    /// <summary>
    /// ReportEntity.NeedsAttention as int constants; same values as ReportNeedsAttention.
    /// </summary>
    public static class NeedsAttentionType
    {
        public const int SubmittedOrApproved = (int)ReportNeedsAttention.NeedsEdit;
    }

    /// <summary>
    /// Billing model of a Plaid template, as ids of the editor's spinner; derived from
    /// PersonalCard and AllowHiddenTransactions, not stored.
    /// </summary>
    public static class BillingType
    {
        public const long COMPANY = 1;
        public const long PERSONAL = 2;
        public const long NONE = 3;
    }

    /// <summary>
    /// Account kinds whose payment types trGet_PaymentTypes returns.
    /// </summary>
    public static class NoSettlementType
    {
        public const int NoSettlementClaimed_COMPANY = 1;
        public const int Reimbursed_COMPANY = 2;
        public const int Rembursed_EMPLOYEE_BETWEEN_EMPLOYEE = 3;
    }

    public enum ReportFieldType
    {
        Text,
        Date,
    }

    /// <summary>
    /// Numbering starts at 1, so 0 matches no trip type.
    /// </summary>
    enum TravelTripType
    {
        Air = 1,
        Hotel = 2,
        Car = 3,
        Rail = 4,
        BookingFee = 5,
    }

    /// <summary>
    /// Byte-backed with values set by declaration order; new actions belong at the end to keep
    /// existing values unchanged.
    /// </summary>
    public enum WorkflowAction : byte
    {
        Approved,
        Declined,
        Edited,
        Reassigned,
        Submitted,
        ReceiptReceived,
        Reconciled,
        Exported,
        WorkflowOverridden,
    }
}
