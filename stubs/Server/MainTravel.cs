// Stands in for the company's web services: main.asmx's travel bookings and the booking site.
using System;
using System.Data;
using System.Globalization;
using System.Linq;

namespace ObviLin.Server
{
    /// <summary>
    /// Travel: the bookings the company's travel site (TravelSite 1 or 2) sent for a user, each
    /// with the booking as the site sent it (RawData). A booking is open while ExpenseID is 0.
    /// </summary>
    public partial class MainService
    {
        private static readonly string[] travelColumns =
        {
            "ID:Int64", "UserID:Int64", "TripName", "TripType:Int32", "BookingDate:DateTime", "StartDate:DateTime", "EndDate:DateTime", "Total:Decimal", "TotalTax:Decimal",
            "TotalAmount:Decimal", "CurrencyCode", "Vendor", "Units:Decimal", "ExpenseID:Int64", "Cancelled:Boolean", "IconCode", "Paid:Boolean", "Hidden:Boolean", "TravelSite:Int32",
        };

        /// <summary>
        /// "Travel": the user's open bookings, the hidden ones too when ShowHidden; "User" row 0:
        /// ShowLink, whether the company has a booking site.
        /// </summary>
        public DataSet tvGetTravelList(string Token, long AuthorID, bool ShowHidden)
        {
            var user = store.UserByToken(Token);
            long ownerID = SameCompanyUser(user, AuthorID).Field<long>("ID");
            var table = Store.NewTable("Travel", travelColumns);
            foreach (var t in store["Travel"].AsEnumerable().Where(t => t.Field<long>("UserID") == ownerID && t.Field<long>("ExpenseID") == 0 && (ShowHidden || !t.Field<bool>("Hidden")))
                .OrderByDescending(t => t.Field<DateTime>("StartDate")))
                table.Rows.Add(TravelValues(t));
            var settings = Store.NewTable("User", "ShowLink:Boolean");
            settings.Rows.Add(store.CompanyOf(user).Field<int>("TravelSite") > 0);
            return Store.Reply(table, settings);
        }

        /// <summary>
        /// "Travel" row 0: one booking of the token user's company with its raw data and travellers.
        /// </summary>
        public DataSet tvGetTravel(string Token, long TravelID)
        {
            var user = store.UserByToken(Token);
            var travel = store["Travel"].AsEnumerable().FirstOrDefault(t => t.Field<long>("ID") == TravelID
                && store.UserByID(t.Field<long>("UserID")).Field<long>("CompanyID") == user.Field<long>("CompanyID"))
                ?? throw new SoapFault($"Travel booking {TravelID} was not found.");
            var table = Store.NewTable("Travel", travelColumns.Concat(new[] { "RawData", "TravelerName" }).ToArray());
            table.Rows.Add(TravelValues(travel).Concat(new[] { travel["RawData"], travel["TravelerName"] }).ToArray());
            return Store.Reply(table);
        }

        /// <summary>
        /// Hides (or shows again) the bookings of the CSV; false when one of them is not a booking
        /// of the token user's company.
        /// </summary>
        public bool tvHideTravel(string Token, string TravelIDs, bool Hidden)
        {
            var user = store.UserByToken(Token);
            var ids = (TravelIDs ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries).Select(s => long.Parse(s.Trim(), CultureInfo.InvariantCulture)).Distinct().ToList();
            var bookings = store["Travel"].AsEnumerable().Where(t => ids.Contains(t.Field<long>("ID"))
                && store.UserByID(t.Field<long>("UserID")).Field<long>("CompanyID") == user.Field<long>("CompanyID")).ToList();
            if (ids.Count == 0 || bookings.Count != ids.Count)
                return false;
            bookings.ForEach(t => t["Hidden"] = Hidden);
            return true;
        }

        /// <summary>
        /// The company's booking site, signed in as the token user.
        /// </summary>
        public string emGet_TravelURLMobile(string Token)
        {
            var user = store.UserByToken(Token);
            int site = store.CompanyOf(user).Field<int>("TravelSite");
            if (site == 0)
                throw new SoapFault("Your company has no travel booking site.");
            return $"https://travel{site}.receipts-app.example/book?email={Uri.EscapeDataString(user.Field<string>("EmailAddress"))}";
        }

        private object[] TravelValues(DataRow t)
        {
            object Value(string column) => t.Table.Columns.Contains(column) ? t[column] : DBNull.Value;
            decimal tax = Value("TotalTax") as decimal? ?? 0;
            return new[] { t["ID"], t["UserID"], t["TripName"], t["TripType"], Value("BookingDate"), t["StartDate"], Value("EndDate"), t["Total"], tax,
                t["Total"], t["CurrencyCode"], t["Vendor"], Value("Units") as decimal? ?? 1m, t["ExpenseID"], t["Cancelled"], Value("IconCode"), Value("Paid") as bool? ?? false, t["Hidden"],
                Value("TravelSite") as int? ?? 0 };
        }
    }
}
