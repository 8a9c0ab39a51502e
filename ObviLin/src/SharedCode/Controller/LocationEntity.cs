/*
 * Describes one recorded location sample as a row of the LocationStore table through sqlite-net
 * attributes. The string ID is the primary key, so each row needs a distinct ID. TripID is a plain
 * string column with no declared relation to another table.
 */
using System;
using SQLite;

namespace SharedCode.Controller
{
    [TableAttribute("LocationStore")]
    public class LocationEntity
    {
        public LocationEntity()
        {
        }
        /// <summary>
        /// The key is a caller-supplied string, so two rows given the same ID clash on the key.
        /// </summary>
        [PrimaryKey]
        public string ID { get; set; }
        public DateTime Timestamp { get; set; }
        public double Altitude { get; set; }
        public double Longitude { get; set; }
        public double Latitude { get; set; }
        public double Course { get; set; }
        public double Speed { get; set; }
        public int Type { get; set; }
        public bool IsGPS { get; set; }
        public string TripID { get; set; }
        public DateTime ArrivalTime { get; set; }
        public DateTime LeaveTime { get; set; }
        public DateTime SystemTime { get; set; }
        public double Accuracy { get; set; }
        public bool IsCalculatedPoint { get; set; }
        public int MustUse { get; set; }
    }
}
