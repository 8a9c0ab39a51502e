/*
 * Maps a trip to the TripStore table and builds a readable route label from its place names. Start
 * and end coordinates, bounds, distance and encoded path strings are stored as plain columns. The
 * three [Ignore] members are not stored, so a loaded row has them at their defaults.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SQLite;

namespace SharedCode.Controller
{
    [TableAttribute("TripStore")]
    public class TripEntity
    {
        public TripEntity()
        {
        }

        [PrimaryKey]
        public string ID { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public bool IsDrive { get; set; }
        public double StartLongitude { get; set; }
        public double StartLatitude { get; set; }
        public double EndLongitude { get; set; }
        public double EndLatitude { get; set; }
        public double AverageSpeed { get; set; }
        public double Distance { get; set; }
        public string SnappedPoints { get; set; }
        public double SnappedDistance { get; set; }
        public string StartLocationName { get; set; }
        public string EndLocationName { get; set; }
        public int APICalled { get; set; }
        public int TripType { get; set; }
        public string SampleID { get; set; }
        public bool IsManual { get; set; }
        public long FileID { get; set; }
        public long ExpenseID { get; set; }
        public string WaypointName { get; set; }
        public string WaypointCoordinate { get; set; }
        public bool RoundTrip { get; set; }
        public bool IsGPS { get; set; }
        public string GooglePolyline { get; set; }
        public double MaxLat { get; set; }
        public double MaxLng { get; set; }
        public double MinLat { get; set; }
        public double MinLng { get; set; }
        public bool Sent { get; set; }

        /// <summary>
        /// These three read back as false and null after a load.
        /// </summary>
        [Ignore]
        public bool Joinable { get; set; }
        [Ignore]
        public string JoinTripID1 { get; set; }
        [Ignore]
        public string JoinTripID2 { get; set; }

        /// <summary>
        /// Joins the start name, each '|'-separated waypoint and the end name with arrows; for
        /// example, StartLocationName "A", WaypointName "B|C" and EndLocationName "D" give "A → B →
        /// C → D".
        /// </summary>
        public string GetWaypointString()
        {
            // Example expected output : "Start → Waypoint 1 → Waypoint 2 → End"

            var locList = new List<string>();
            locList.Add(StartLocationName);
            // A null or empty WaypointName adds nothing, giving "A → D"; null start or end names
            // join as empty text.
            if (!string.IsNullOrEmpty(WaypointName))
            {
                locList.AddRange(WaypointName.Split("|"));
            }
            locList.Add(EndLocationName);

            return string.Join(" → ", locList);
        }
    }
}
