/*
 * Turns a trip's or a route's stored coordinates into Google Maps start options that frame the
 * whole path. Coordinates arrive as a string of "lat,lng" pairs joined by ";". GetBounds reduces
 * them to their north-east and south-west corners, and GetBoundsZoomLevel fits those corners into
 * the map's pixel size with Web Mercator maths. The trip and route overloads of NewOptions centre
 * the camera on the midpoint of the corners at that zoom. The other two overloads only set a given
 * camera or lite mode.
 */
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using SharedCode;
using SharedCode.Controller;
using SharedCode.Entity;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace ObviLin.Droid.Controls
{
    public static class GoogleMapHelper
    {
        /// <summary>
        /// World size in pixels at zoom 0, which is one 256 dp tile; Zoom measures how many
        /// doublings of it the map can show.
        /// </summary>
        static float WORLD_DIM_WIDTH = Tools.ConvertDpToPixel(256);
        static float WORLD_DIM_HEIGHT = Tools.ConvertDpToPixel(256);
        /// <summary>
        /// Upper limit for any fitted zoom, so a single point or a very short path cannot push the
        /// zoom towards infinity.
        /// </summary>
        static int ZOOM_MAX = 20;

        public static GoogleMapOptions NewOptions(TripEntity trip, int mapWidth, int mapHeight, bool liteMode = false)
        {
            (var northEastCorner, var southWestCorner) = GetBounds(trip.SnappedPoints);
            LatLngBounds bounds = new LatLngBounds(southWestCorner, northEastCorner);

            float zoom = GetBoundsZoomLevel(bounds, mapWidth, mapHeight, liteMode);

            GoogleMapOptions options = new GoogleMapOptions()
                .InvokeLiteMode(liteMode)
                .InvokeCamera(new CameraPosition(new LatLng((southWestCorner.Latitude + northEastCorner.Latitude) / 2, (southWestCorner.Longitude + northEastCorner.Longitude) / 2)
                    , zoom
                    , 0
                    , 0));

            return options;
        }

        public static GoogleMapOptions NewOptions(RouteFileEntity route, int mapWidth, int mapHeight, bool liteMode = false)
        {
            if (string.IsNullOrEmpty(route.RouteCoordinates))
            {
                // Coordinates are decoded from the encoded Route only when no cache exists, and
                // are then stored back on the entity in the same ";"/"," format that GetBounds and
                // MapViewGoogle parse. Later calls reuse that string.
                IEnumerable<CoordinateEntity> cos = GooglePoints.Decode(route.Route);
                route.RouteCoordinates = string.Join(";", cos.Select(s => string.Format(CultureInfo.InvariantCulture, "{0},{1}", s.Latitude, s.Longitude)));
            }

            (var northEastCorner, var southWestCorner) = GetBounds(route.RouteCoordinates);
            LatLngBounds bounds = new LatLngBounds(southWestCorner, northEastCorner);

            float zoom = GetBoundsZoomLevel(bounds, mapWidth, mapHeight, liteMode);

            GoogleMapOptions options = new GoogleMapOptions()
                .InvokeLiteMode(liteMode)
                .InvokeCamera(new CameraPosition(new LatLng((southWestCorner.Latitude + northEastCorner.Latitude) / 2, (southWestCorner.Longitude + northEastCorner.Longitude) / 2)
                    , zoom
                    , 0
                    , 0));

            return options;
        }

        public static GoogleMapOptions NewOptions(LatLng currentLoc, float zoom)
        {
            GoogleMapOptions options = new GoogleMapOptions()
                .InvokeCamera(new CameraPosition(currentLoc
                    , zoom
                    , 0
                    , 0));

            return options;
        }

        public static GoogleMapOptions NewOptions(bool liteMode)
        {
            GoogleMapOptions options = new GoogleMapOptions()
                .InvokeLiteMode(liteMode);
            return options;
        }

        public static float GetBoundsZoomLevel(LatLngBounds bounds, float mapWidth, float mapHeight, bool liteMode)
        {
            // Without bounds there is nothing to fit, so a fixed mid-level zoom is returned.
            if (bounds == null)
                return 10;
            LatLng northEast = bounds.Northeast;
            LatLng southWest = bounds.Southwest;

            // Latitude is measured in Mercator units, where π covers the full world height, so the
            // fraction is the share of the world's height the path takes up.
            var latFraction = (LatRad(northEast.Latitude) - LatRad(southWest.Latitude)) / Math.PI;
            var lngDiff = northEast.Longitude - southWest.Longitude;
            // A negative difference means the span crosses the 180° meridian; for example NE -170
            // and SW 170 give -340 + 360 = 20°, a fraction of 20/360.
            var lngFraction = ((lngDiff < 0) ? (lngDiff + 360) : lngDiff) / 360;

            var latZoom = Zoom(mapHeight, WORLD_DIM_HEIGHT, latFraction);
            var lngZoom = Zoom(mapWidth, WORLD_DIM_WIDTH, lngFraction);

            // The tighter axis wins. For a single point both fractions are 0, each Zoom becomes
            // +infinity, and the result is capped at 20.
            float zoom = (float)Math.Min(Math.Min(latZoom, lngZoom), ZOOM_MAX);
            if (liteMode)
            {
                // Lite mode renders whole zoom levels only, so the value is rounded down (13.7
                // becomes 13). Interactive maps are zoomed out 5% instead, which leaves a margin
                // around the path (14.0 becomes 13.3).
                zoom = (float)Math.Floor(zoom);
            }
            else
            {
                zoom *= 0.95f;
            }

            return zoom;
        }

        private static double LatRad(double lat)
        {
            double sin = Math.Sin(lat * Math.PI / 180);
            // Mercator y for the latitude. At ±90° the sine is ±1 and the log goes to ±infinity,
            // so it is clamped to ±π and then halved.
            double radX2 = Math.Log((1 + sin) / (1 - sin)) / 2;
            return Math.Max(Math.Min(radX2, Math.PI), -Math.PI) / 2;
        }

        private static double Zoom(float mapPx, float worldPx, double fraction)
        {
            // This is log2 of how many times wider the map is than the part of the world it must
            // show. For example, with mapPx 1024, worldPx 512 and fraction 0.25, the result is
            // log2(8) = 3.
            return Math.Log(mapPx / worldPx / fraction) / Math.Log(2);
        }

        public static (LatLng northEastCorner, LatLng southWestCorner) GetBounds(string points)
        {
            // An empty string yields two (0,0) corners: a zero-size box at 0,0 that
            // GetBoundsZoomLevel caps at zoom 20.
            if (string.IsNullOrEmpty(points))
                return (new Android.Gms.Maps.Model.LatLng(0, 0), new Android.Gms.Maps.Model.LatLng(0, 0));

            // Sentinels outside every valid latitude and longitude, so the first parsed point
            // replaces both the minimum and the maximum.
            double minLatitude = 999, minLongitude = 999;
            double maxLatitude = -999, maxLongitude = -999;
            string[] latLongs = points.Split(";");
            foreach (string latLongStr in latLongs)
            {
                string[] latLong = latLongStr.Split(",");
                double latitude = latLong[0].DoubleParse();
                double longtitude = latLong[1].DoubleParse();

                if (latitude < minLatitude)
                    minLatitude = latitude;
                if (latitude > maxLatitude)
                    maxLatitude = latitude;

                if (longtitude < minLongitude)
                    minLongitude = longtitude;
                if (longtitude > maxLongitude)
                    maxLongitude = longtitude;
            }

            // The north-east (maximum) corner comes first.
            return (new Android.Gms.Maps.Model.LatLng(maxLatitude, maxLongitude), new Android.Gms.Maps.Model.LatLng(minLatitude, minLongitude));
        }
    }
}
