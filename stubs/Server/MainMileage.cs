// Stands in for the company's web services: main.asmx operations of mileage (routes between points).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.Json;

namespace ObviLin.Server
{
    /// <summary>
    /// Routes run as in a city of square blocks: from each point first north or south, then east
    /// or west, to the next. (Route files go up through the upload URLs of MainWallet.cs.)
    /// </summary>
    public partial class MainService
    {
        /// <summary>
        /// The directions service's JSON for URL's origin, destination and waypoints ("lat,lng",
        /// waypoints "|"-separated, "via:" for points the route passes without stopping): the
        /// route's encoded polyline and one leg per stop with its distance in metres.
        /// ZERO_RESULTS for a route that goes nowhere.
        /// </summary>
        public string mtGetGoogleDirection(string Token, string URL)
        {
            store.UserByToken(Token);
            var query = (URL ?? "").Split('&', StringSplitOptions.RemoveEmptyEntries).Select(p => p.Split('=', 2))
                .ToDictionary(p => p[0], p => Uri.UnescapeDataString(p.Length > 1 ? p[1] : ""));
            if (!query.TryGetValue("origin", out var origin) || !query.TryGetValue("destination", out var destination))
                throw new SoapFault("origin and destination are required.", true);

            // Each point, and whether a leg ends there.
            var points = new List<(double Lat, double Lng, bool Stop)> { Point(origin, true) };
            if (query.TryGetValue("waypoints", out var waypoints))
                foreach (var w in waypoints.Split('|', StringSplitOptions.RemoveEmptyEntries))
                    points.Add(w.StartsWith("via:") ? Point(w.Substring(4), false) : Point(w, true));
            points.Add(Point(destination, true));

            var path = new List<(double Lat, double Lng)> { (points[0].Lat, points[0].Lng) };
            var legs = new List<double>();
            double leg = 0;
            for (int i = 1; i < points.Count; i++)
            {
                var corner = (points[i].Lat, points[i - 1].Lng);
                leg += Meters(path[^1], corner) + Meters(corner, (points[i].Lat, points[i].Lng));
                path.Add(corner);
                path.Add((points[i].Lat, points[i].Lng));
                if (points[i].Stop)
                {
                    legs.Add(Math.Round(leg));
                    leg = 0;
                }
            }
            if (legs.Sum() == 0)
                return JsonSerializer.Serialize(new { status = "ZERO_RESULTS", routes = Array.Empty<object>() });

            return JsonSerializer.Serialize(new
            {
                status = "OK",
                routes = new[]
                {
                    new
                    {
                        overview_polyline = new { points = Encode(path) },
                        legs = legs.Select(d => new { distance = new { value = d, text = (d / 1000).ToString("0.#", CultureInfo.InvariantCulture) + " km" } }).ToArray()
                    }
                }
            });
        }

        private static (double Lat, double Lng, bool Stop) Point(string text, bool stop)
        {
            var parts = text.Split(',');
            if (parts.Length != 2 || !double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var lat)
                || !double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var lng))
                throw new SoapFault($"Not a point: {text}.", true);
            return (lat, lng, stop);
        }

        private static double Meters((double Lat, double Lng) a, (double Lat, double Lng) b)
        {
            double r = Math.PI / 180, dLat = (b.Lat - a.Lat) * r, dLng = (b.Lng - a.Lng) * r;
            double h = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) + Math.Cos(a.Lat * r) * Math.Cos(b.Lat * r) * Math.Sin(dLng / 2) * Math.Sin(dLng / 2);
            return 6371000 * 2 * Math.Atan2(Math.Sqrt(h), Math.Sqrt(1 - h));
        }

        // The encoded polyline format: each coordinate in 1e-5 degrees, as the change from the
        // previous one, zig-zag signed, in 5-bit groups offset by 63.
        private static string Encode(IEnumerable<(double Lat, double Lng)> path)
        {
            var b = new StringBuilder();
            long lastLat = 0, lastLng = 0;
            foreach (var p in path)
            {
                long lat = (long)Math.Round(p.Lat * 1e5), lng = (long)Math.Round(p.Lng * 1e5);
                foreach (var delta in new[] { lat - lastLat, lng - lastLng })
                {
                    long v = delta < 0 ? ~(delta << 1) : delta << 1;
                    while (v >= 0x20)
                    {
                        b.Append((char)((0x20 | (v & 0x1f)) + 63));
                        v >>= 5;
                    }
                    b.Append((char)(v + 63));
                }
                lastLat = lat;
                lastLng = lng;
            }
            return b.ToString();
        }
    }
}
