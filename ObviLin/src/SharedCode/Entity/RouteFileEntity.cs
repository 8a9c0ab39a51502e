/*
 * Holds one route built from a TripEntity or from key=value lines, and writes it back with
 * GetRouteFileString using the same keys. Markers keeps start, waypoint and end points as
 * "lat,long" pairs joined by "|". Waypoints keeps the middle names joined by "|". RouteCoordinates
 * keeps the path as ";"-joined pairs beside its Route encoding. GetMarkerList and GetWaypointsList
 * zip those strings back into lists. Distance is in the unit named by Units, which SetUnits fills
 * from Session.DistanceUnit; SetDistance and GetDistanceInMeter convert from and to meters.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using SharedCode.Controller;

namespace SharedCode.Entity
{
    public class RouteFileEntity : BaseEntity
    {
        public long ID { get; set; } = 0;
        public string Start { get; set; }
        public string Waypoints { get; set; }
        public string End { get; set; }
        public double Distance { get; set; }
        public string Units { get; set; }
        public bool RoundTrip { get; set; } = false;
        public string Markers { get; set; }
        public string Route { get; set; }
        public string RouteCoordinates { get; set; }

        /// <summary>
        /// A new empty route takes its unit from the session at creation.
        /// </summary>
        public RouteFileEntity() => SetUnits();

        /// <summary>
        /// Collapses ";;" in the trip's SnappedPoints in place, so the caller's trip changes too.
        /// Markers always has start and end, with WaypointCoordinate between them only when
        /// present; Route and RouteCoordinates both come from the cleaned points.
        /// </summary>
        public RouteFileEntity(TripEntity trip)
        {
            trip.SnappedPoints = trip.SnappedPoints?.Replace(";;", ";");
            Start = trip.StartLocationName;
            Waypoints = trip.WaypointName;
            End = trip.EndLocationName;
            Distance = Extension.Meter2LocaleDistance(trip.Distance, "");
            RoundTrip = trip.RoundTrip;
            Markers = trip.StartLatitude.ToString(Lang.NFI) + "," + trip.StartLongitude.ToString(Lang.NFI)
                + (string.IsNullOrEmpty(trip.WaypointCoordinate) ? "" : "|" + trip.WaypointCoordinate)
                + "|" + trip.EndLatitude.ToString(Lang.NFI) + "," + trip.EndLongitude.ToString(Lang.NFI);
            Route = GooglePoints.Encode(trip.SnappedPoints);
            RouteCoordinates = trip.SnappedPoints;
            SetUnits();
        }

        /// <summary>
        /// Splits each line at its first "=": lines with none or with an empty key, such as the
        /// "[Route]" header, are skipped. Keys match case-insensitively and unknown keys are
        /// ignored. Units comes only from the lines, so it stays null without a units line.
        /// </summary>
        public RouteFileEntity(string[] lines)
        {
            foreach (var line in lines)
            {
                var index = line.IndexOf("=");

                if (index <= 0) { continue; }

                var key = line[..index];
                switch (key.ToLower())
                {
                    case "start": Start = line[(index + 1)..].Base64Decode(); break;
                    case "waypoints":
                        Waypoints = line[(index + 1)..].Base64Decode();
                        // CRLF-separated names are folded into the "|" form the other methods
                        // split on.
                        if (Waypoints?.IndexOf("\r\n") > -1)
                        {
                            Waypoints = Waypoints.Replace("\r\n", "|");
                        }
                        break;
                    case "end": End = line[(index + 1)..].Base64Decode(); break;
                    case "distance":
                        var val = line[(index + 1)..];
                        // Tries invariant formatting first, then swaps the decimal mark; "12,5"
                        // retries as "12.5". If every attempt fails the
                        // distance stays 0.
                        if (!double.TryParse(val, NumberStyles.Float, CultureInfo.InvariantCulture, out var dbl))
                        {
                            if (val.IndexOf(".") > -1)
                            {
                                // This retry parses under the current culture, so it only helps
                                // where comma is the decimal mark.
                                double.TryParse(val.Replace(".", ","), out dbl);
                            }
                            else if (val.IndexOf(",") > -1)
                            {
                                double.TryParse(val.Replace(",", "."), NumberStyles.Float, CultureInfo.InvariantCulture, out dbl);
                            }
                        }
                        Distance = dbl;
                        break;
                    case "units": Units = line[(index + 1)..]; break;
                    // bool.Parse accepts "True" or "False" in any case and throws FormatException
                    // otherwise; GetRouteFileString writes exactly those words.
                    case "roundtrip": RoundTrip = bool.Parse(line[(index + 1)..]); break;
                    case "markers": Markers = line[(index + 1)..]; break;
                    case "route": Route = line[(index + 1)..]; break;
                    case "route_coordinates": RouteCoordinates = line[(index + 1)..]; break;
                }
            }
        }

        /// <summary>
        /// Writes one key per line under a "[Route]" header, the same keys the string[] constructor
        /// reads; en-US general format for Distance lets the invariant first parse succeed.
        /// </summary>
        public string GetRouteFileString()
        {
            var sb = new StringBuilder();
            sb.AppendLine("[Route]");
            sb.AppendLine("start=" + Start.Base64Encode());//必須
            sb.AppendLine("waypoints=" + Waypoints?.Base64Encode());
            sb.AppendLine("end=" + End.Base64Encode())  ;//必須
            sb.AppendLine("distance=" + Distance.ToString("G", CultureInfo.CreateSpecificCulture("en-US")));

            sb.AppendLine("units=" + Units);
            sb.AppendLine(string.Format("roundTrip={0}", RoundTrip));
            sb.AppendLine("markers=" + Markers);
            sb.AppendLine("route=" + Route);

            var coords = "";
            // Coordinates with no "." are taken as written with comma decimal marks, so each ";"
            // item must split into four parts: "3,4567,112,3456" becomes "3.4567,112.3456". Items
            // of other lengths are dropped and the trailing ";" is cut.
            if (!string.IsNullOrWhiteSpace(RouteCoordinates) && RouteCoordinates.IndexOf(".") == -1)
            {
                foreach (var item in RouteCoordinates.Split(";"))
                {
                    var vals = item.Split(",");
                    if (vals.Length == 4)
                    {
                        coords = coords + vals[0] + "." + vals[1] + "," + vals[2] + "." + vals[3] + ";";//3,4567;112,3456
                    }
                }
                coords = coords[..^1];//3.4567,112.3456
            }

            // coords is empty when RouteCoordinates is blank or already holds points, and then
            // RouteCoordinates is written unchanged.
            sb.AppendLine("route_coordinates=" + (coords.Length == 0 ? RouteCoordinates : coords));//3.4567,112.3456
            return sb.ToString();
        }

        /// <summary>
        /// Collapsing "||" rewrites Markers itself, so this getter changes stored state; each
        /// "lat,long" entry goes through Extension.DoubleParse, and null Markers gives null rather
        /// than an empty list.
        /// </summary>
        public List<(double Latitude, double Longitude)> GetMarkerList()
        {
            if (!string.IsNullOrWhiteSpace(Markers))
            {
                Markers = Markers.Replace("||", "|");
            }
            return Markers?.Split("|").Select(w =>
            {
                var vals = w.Split(",");//44.23335,-79.12202
                return (Extension.DoubleParse(vals[0]), Extension.DoubleParse(vals[1]));
            }).ToList();
        }

        /// <summary>
        /// The first point gets Start, the last gets End, and each middle point i gets waypoint
        /// name i-1, or "" once names run out. Markers "a|b|c|d" with Waypoints "X" give Start, X,
        /// "", End; fewer than two markers give an empty list.
        /// </summary>
        public List<(string, double, double)> GetWaypointsList()
        {
            var mlist = new List<(string, double, double)>();

            var route = GetMarkerList();
            if (route?.Count > 1)
            {
                var wps = Waypoints?.Split("|");
                mlist.Add((Start, route[0].Latitude, route[0].Longitude));
                for (int i = 1; i < route.Count - 1; i++)
                {
                    var name = "";
                    if (wps?.Length > i - 1)
                    {
                        name = wps[i - 1];
                    }

                    mlist.Add((name, route[i].Latitude, route[i].Longitude));
                }
                mlist.Add((End, route[^1].Latitude, route[^1].Longitude));
            }
            return mlist;
        }


        /// <summary>
        /// Start "A", Waypoints "B|C" and End "D" give "A → B → C → D"; empty Waypoints is skipped
        /// so no blank stop appears.
        /// </summary>
        public string GetWaypointString()
        {
            var names = Start + "|";
            if (!string.IsNullOrEmpty(Waypoints))
            {
                names = names + Waypoints + "|";
            }
            names += End;

            return string.Join(" → ", names.Split("|"));
        }


        /// <summary>
        /// Both fields come from one list, so the text path and its encoding stay in step.
        /// </summary>
        public void SetRouteCoordinates(List<CoordinateEntity> list)
        {
            RouteCoordinates = string.Join(";", list.Select(s => s.Latitude.ToString(Lang.NFI) + "," + s.Longitude.ToString(Lang.NFI)));
            Route = GooglePoints.Encode(list);
        }

        /// <summary>
        /// Reverse of SetRouteCoordinates: keeps the encoded string and rebuilds the ";"-joined
        /// points from its decoding.
        /// </summary>
        public void SetRoute(string encodedRoute)
        {
            Route = encodedRoute;
            RouteCoordinates = string.Join(";", GooglePoints.Decode(encodedRoute).Select(s => s.Latitude.ToString(Lang.NFI) + "," + s.Longitude.ToString(Lang.NFI)));
        }

        /// <summary>
        /// DistanceUnit 2 gives miles; any other value gives kilometers.
        /// </summary>
        public void SetUnits() => Units = Session.DistanceUnit == 2 ? "mi" : "km";

        /// <summary>
        /// 将维度经度数据转为String，以"|",分割多个经纬度
        /// </summary>
        /// <param name="list"></param>
        public void SetMarkers(List<CoordinateEntity> list)
        {
            Markers = string.Join("|", list.Select(s => s.Latitude.ToString(Lang.NFI) + "," + s.Longitude.ToString(Lang.NFI)));
        }

        /// <summary>
        /// 将地址名称数据转为String，以"|",连接多个地址名称
        /// </summary>
        /// <param name="list"></param>
        public void SetWaypointString(List<string> list)
        {
            Waypoints = string.Join("|", list);
        }

        /// <summary>
        /// 存储距离，单位为米
        /// </summary>
        /// <param name="distanceInMeter"></param>
        public void SetDistance(double distanceInMeter)
        {
            // Units is filled first so the right branch is chosen: 1609.344 m becomes 1 in miles,
            // and 2500 m becomes 2.5 in kilometers.
            if (string.IsNullOrEmpty(Units)) { SetUnits(); }
            Distance = Units == "mi" ? (distanceInMeter / 1000) / 1.609344 : distanceInMeter / 1000;
        }

        /// <summary>
        /// Inverse of SetDistance: 1 mi gives 1609.344 m and 2.5 km gives 2500 m; any Units other
        /// than "mi", null included, counts as kilometers.
        /// </summary>
        public double GetDistanceInMeter()
        {
            return Units == "mi" ? Distance * 1.609344 * 1000 : Distance * 1000;
        }
    }
}
