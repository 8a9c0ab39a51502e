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
