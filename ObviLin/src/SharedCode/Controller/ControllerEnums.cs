namespace SharedCode.Controller
{
    /// <summary>
    /// Unknown is the default value 0, so an unset unit reads as Unknown.
    /// </summary>
    public enum DistanceUnitType
    {
        Unknown,
        Kilometer,
        Mile,
    }

    public enum MyReportViewType
    {
        Current,
        Submitted,
        Approved,
    }

    public enum ReportType
    {
        Self,
        Approving,
    }

    /// <summary>
    /// None is 0, the default for a value that has not been set.
    /// </summary>
    public enum TransactionType
    {
        None,
        Personal,
        CashAdvance,
        CashAdvanceReturn,
        /// <summary>
        /// A deleted transaction; it stays in the trash until restored to None.
        /// </summary>
        Regular,
    }

    /// <summary>
    /// Unknown is 0, so a trip whose type was never set reads as Unknown.
    /// </summary>
    public enum TripType
    {
        Unknown,
        Expense,
        Personal,
    }

    public enum VerifyType
    {
        Receipt,
        Expense,
        Transaction,
        Travel,
    }

    /// <summary>
    /// Records where the wallet screen was opened from; ReadOnly, at 0, is the default.
    /// </summary>
    public enum WalletActionType
    {
        ReadOnly,
        FromLinkedExpense,
        FromLinkedCashAdv,
        FromNewExpense,
        FromNewCashAdv,
        FromWallet,
        FromTrash,
        /// <summary>
        /// Names the receipt fields use for the same values: read-only, or opened from a new or
        /// a saved expense, split or cash advance.
        /// </summary>
        None = ReadOnly,
        Pick = FromNewExpense,
        Enter = FromNewExpense,
        Select = FromLinkedExpense,
        Tag = FromLinkedExpense,
        New = FromNewCashAdv,
        Update = FromLinkedCashAdv,
    }
}
