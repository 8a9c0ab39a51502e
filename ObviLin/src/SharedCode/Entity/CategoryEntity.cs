/*
 * Holds one expense category's settings as plain properties: captions and state codes for each
 * expense field, defaults for payment type, cost per unit and personal expense, tool switches and
 * tax options, plus totals and counts. Its one method picks the distance unit text from UnitsMile.
 */
namespace SharedCode.Entity
{
    public class CategoryEntity : BaseEntity
    {
        public long ID { get; set; }
        public string CategoryTitle { get; set; }
        public long CompanyID { get; set; }
        /// <summary>
        /// Each Label string here has a matching Label...State integer further down for the same
        /// field name.
        /// </summary>
        public string LabelDescription { get; set; }
        public string LabelNotes { get; set; }
        public string LabelDateIncurred { get; set; }
        public string LabelProjectNumber { get; set; }
        public string LabelReceiptIncluded { get; set; }
        public string LabelCurrency { get; set; }
        public string LabelExchangeRate { get; set; }
        public string LabelCostPerUnit { get; set; }
        public string LabelVendor { get; set; }
        public string LabelUnits { get; set; }
        public string LabelPaymentType { get; set; }
        public string LabelReceiptTotal { get; set; }
        public string LabelTotal { get; set; }
        public string LabelRegion { get; set; }
        /// <summary>
        /// ExpenseEntity.IsTaxesValidated treats LabelRegionState 2 as needing a region when the
        /// region input is shown, so an expense with RegionID 0 fails that check.
        /// </summary>
        public int LabelDescriptionState { get; set; }
        public int LabelNotesState { get; set; }
        public int LabelDateIncurredState { get; set; }
        public int LabelProjectNumberState { get; set; }
        public int LabelReceiptIncludedState { get; set; }
        public int LabelCurrencyState { get; set; }
        public int LabelExchangeRateState { get; set; }
        public int LabelCostPerUnitState { get; set; }
        public int LabelVendorState { get; set; }
        public int LabelUnitsState { get; set; }
        public int LabelPaymentTypeState { get; set; }
        public int LabelReceiptTotalState { get; set; }
        public int LabelTotalState { get; set; }
        public int LabelRegionState { get; set; }
        public int LabelPersonalExpenseState { get; set; }
        public long DefaultPayTypeID { get; set; }
        public decimal DefaultCostPerUnit { get; set; }
        public int DefaultPersonalExpense { get; set; }
        public int IconIndex { get; set; }
        public int TaxCalculations { get; set; }
        public bool FlaggedForDeletion { get; set; }
        public bool ShowMileageTool { get; set; }
        public bool ShowRouteTool { get; set; }
        public bool ShowAttendeeTool { get; set; }
        public bool TaxSelectionLocked { get; set; }
        /// <summary>
        /// ExpenseCount, Total, Total_User and Percent carry aggregate figures; nothing in this
        /// class computes them.
        /// </summary>
        public long ExpenseCount { get; set; }
        public decimal Total { get; set; }

        public decimal Total_User { get; set; }

        public double Percent { get; set; }

        public bool UnitsMile { get; set; }

        /// <summary>
        /// Returns "mi" when UnitsMile is true and "km" otherwise, the same strings
        /// RouteFileEntity.SetUnits stores in Units.
        /// </summary>
        public string GetRouteUnits()
        {
            return UnitsMile ? "mi" : "km";
        }
    }
}
