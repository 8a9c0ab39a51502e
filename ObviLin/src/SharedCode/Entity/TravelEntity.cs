/*
 * Internal data holder for one trip record. It carries traveler, booking details and optional
 * start and end dates. It also holds amounts with tax and a currency code, vendor and description,
 * and raw data text. By ID it links to an expense, a trip and a raw record, and it has flags such
 * as cancelled, paid and hidden. It has no logic and is visible only inside its assembly.
 */
using System;

namespace SharedCode.Entity
{
    internal class TravelEntity : BaseEntity
    {
        public long ID { get; set; }
        public long UserID { get; set; }
        public string TripName { get; set; }
        public DateTime BookingDate { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public int TripType { get; set; }
        public decimal Total { get; set; }
        public decimal TotalTax { get; set; }
        public decimal TotalAmount { get; set; }
        public string CurrencyCode { get; set; }
        public string Vendor { get; set; }
        public string TripDesc { get; set; }
        public decimal Units { get; set; }
        public DateTime CreationTime { get; set; }
        public long TravelRawID { get; set; }
        public long ExpenseID { get; set; }
        public long TripID { get; set; }
        public bool Cancelled { get; set; }
        public string RawData { get; set; }
        public string IconCode { get; set; }
        public bool Paid { get; set; }
        public bool Hidden { get; set; }
        public int TravelSite { get; set; }
        public string TravelerName { get; set; }
        public bool ShowVerifyMatch { get; set; }
    }
}
