using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Gms.Maps.Model;

namespace SharedCode.Controller
{
    /// <summary>
    /// Turns the recorded GPS points into trips and routes trips along roads; kept in
    /// Session.LocManager.
    /// </summary>
    public class LocationManager
    {
        private readonly LocationController locationController = new LocationController();
        private readonly object findLock = new object();

        /// <summary>
        /// Builds trips from the unused points. A stop (a point of type 1, where the phone stood
        /// still after driving) ends a trip and is its last point; so does a pause of more than
        /// Constant.TimerDelay seconds. Points after the last stop or pause wait until that pause
        /// has passed. Runs that move less than 80 m, and points less accurate than
        /// Constant.AccuracyThreshold, are marked used and dropped.
        /// </summary>
        public void FindDriveTrip()
        {
            lock (findLock)
            {
                var all = locationController.GetUnusedLocation();
                var bad = all.Where(w => w.Accuracy > Constant.AccuracyThreshold).ToList();
                locationController.UpdateUselessLocation(bad, 0, bad.Count - 1);
                var points = all.Where(w => w.Accuracy <= Constant.AccuracyThreshold).ToList();
                var start = 0;
                for (var i = 1; i <= points.Count; i++)
                {
                    var ended = points[i - 1].Type == 1 || (i == points.Count
                        ? (DateTime.UtcNow - points[i - 1].SystemTime).TotalSeconds > Constant.TimerDelay
                        : (points[i].Timestamp - points[i - 1].Timestamp).TotalSeconds > Constant.TimerDelay);
                    if (!ended)
                        continue;
                    var run = points.GetRange(start, i - start);
                    start = i;
                    double distance = 0;
                    for (var j = 1; j < run.Count; j++)
                        distance += Tools.HaversineInMeter(run[j - 1].Latitude, run[j - 1].Longitude, run[j].Latitude, run[j].Longitude);
                    if (run.Count < 2 || locationController.IsVeryClose(run[0].Latitude, run[0].Longitude, run[^1].Latitude, run[^1].Longitude) && distance < 80)
                    {
                        locationController.UpdateUselessLocation(run, 0, run.Count - 1);
                        continue;
                    }
                    var trip = new TripEntity
                    {
                        ID = Guid.NewGuid().ToString(),
                        StartTime = run[0].Timestamp,
                        EndTime = run[^1].Timestamp,
                        IsDrive = true,
                        IsGPS = true,
                        StartLatitude = run[0].Latitude,
                        StartLongitude = run[0].Longitude,
                        EndLatitude = run[^1].Latitude,
                        EndLongitude = run[^1].Longitude,
                        Distance = distance,
                        AverageSpeed = distance / Math.Max(1, (run[^1].Timestamp - run[0].Timestamp).TotalSeconds),
                        MaxLat = run.Max(m => m.Latitude),
                        MaxLng = run.Max(m => m.Longitude),
                        MinLat = run.Min(m => m.Latitude),
                        MinLng = run.Min(m => m.Longitude),
                    };
                    if (!locationController.FindSampleTrip(trip))
                    {
                        trip.StartLocationName = locationController.GetLocationNameByCoords(null, trip.StartLatitude, trip.StartLongitude);
                        trip.EndLocationName = locationController.GetLocationNameByCoords(null, trip.EndLatitude, trip.EndLongitude);
                    }
                    // Until the trip is routed (APICalled 0), the maps draw the recorded points
                    // dotted.
                    if (string.IsNullOrEmpty(trip.SnappedPoints))
                        trip.SnappedPoints = string.Join(";", run.Select(s => s.Latitude.ToString(Lang.NFI) + "," + s.Longitude.ToString(Lang.NFI)));
                    locationController.AddTrip(trip);
                    run.ForEach(f => locationController.UpdateLocation(f.ID, trip.ID));
                }
            }
        }

        /// <summary>
        /// Routes the trip along roads through its recorded points (or its start and end for a
        /// manual trip) once (APICalled counts the calls), and stores the route and distance.
        /// True when the trip has a route.
        /// </summary>
        public async Task<bool> SnapToRoad(TripEntity trip, Loading loading = null)
        {
            if (trip.APICalled > 0 && !string.IsNullOrEmpty(trip.SnappedPoints))
                return true;
            try
            {
                loading?.Show();
                var list = locationController.GetLocationByTripID(trip.ID).Select(s => new CoordinateEntity(s.Latitude, s.Longitude)).ToList();
                if (list.Count < 2)
                    list = new List<CoordinateEntity> { new CoordinateEntity(trip.StartLatitude, trip.StartLongitude), new CoordinateEntity(trip.EndLatitude, trip.EndLongitude) };
                // Google takes at most 23 waypoints, so the points in between are thinned evenly.
                if (list.Count > 25)
                    list = Enumerable.Range(0, 25).Select(i => list[i * (list.Count - 1) / 24]).ToList();
                var (polyLines, distance) = await locationController.RequestDirections(list, trip.StartTime);
                loading?.Hide();
                if (string.IsNullOrEmpty(polyLines))
                    return false;
                // Stored decoded, as "lat,lng;lat,lng", the form the maps read.
                trip.SnappedPoints = string.Join(";", GooglePoints.Decode(polyLines).Select(s => s.Latitude.ToString(Lang.NFI) + "," + s.Longitude.ToString(Lang.NFI)));
                trip.SnappedDistance = distance;
                trip.Distance = distance;
                trip.APICalled++;
                locationController.UpdateSnappedPoints(trip.ID, trip.SnappedPoints, distance, trip.APICalled);
                return true;
            }
            catch (Exception ex)
            {
                loading?.Hide();
                DbController.AddError(ex);
                return false;
            }
        }

        public Task<(string polyLines, double distance)> RequestDirections(List<LatLng> wayPoints)
        {
            return locationController.RequestDirections(wayPoints.Select(s => new CoordinateEntity(s.Latitude, s.Longitude)).ToList());
        }
    }
}
