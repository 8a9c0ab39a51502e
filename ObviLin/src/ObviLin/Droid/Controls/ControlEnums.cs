namespace ObviLin.Droid.Controls
{
    /// <summary>
    /// Selects which kind of value an input control edits.
    /// </summary>
    public enum InputType
    {
        Empty,
        Units,
        CostPerUnit,
        Region,
        Taxes,
        ExchangeRate,
        ReceiptTotal,
        Total,
        ChangeByPercent,
    }

    public enum MapPointType
    {
        Start,
        Waypoint,
        End,
        Raw,
    }

    /// <summary>
    /// Whether a trip's route has been snapped to roads; stored in TripEntity.APICalled.
    /// </summary>
    public enum APIStatus
    {
        NotYetCall,
    }

    /// <summary>
    /// Selects which check a field's validation applies.
    /// </summary>
    public enum ValidateType
    {
        Null,
        EmptyText,
        Email,
        Select,
        Date,
        GLCode,
        Number,
        Taxes,
        Text = EmptyText,
    }
}
