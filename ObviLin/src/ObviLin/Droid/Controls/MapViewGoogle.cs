/*
 * A Google MapView that draws either a recorded trip or a route file, with coloured pin markers,
 * and then moves the camera to fit the drawing. The public ShowRoute overloads and MoveToLocation
 * only store what to show, then call the private ShowRoute. That method starts the asynchronous
 * map load while no GoogleMap exists. OnMapReady, and OnMapLoaded for non-lite maps, call it again
 * once the map is usable, and it then clears and redraws everything from the stored fields. The
 * trip, the file and myLoc therefore act as shared state that decides what the next redraw shows.
 */
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Graphics;
using ObviLin.Droid;
using SharedCode;
using SharedCode.Controller;
using SharedCode.Entity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObviLin.Droid.Controls
{
    class MapViewGoogle : MapView, IOnMapReadyCallback, GoogleMap.IOnMapLoadedCallback
    {
        /// <summary>
        /// Pin bitmaps are static and built on the first Init, so every instance of the view shares
        /// one set.
        /// </summary>
        static Bitmap markerStartPoint;
        static Bitmap markerEndPoint;
        static Bitmap markerWayPoint;

        static readonly GoogleMapOptions defaultOptions = new GoogleMapOptions();

        /// <summary>
        /// Kept for OnCreate, which the private ShowRoute calls only when it starts loading the
        /// map.
        /// </summary>
        Android.OS.Bundle savedInstanceState;
        GoogleMapOptions options;

        // Data
        GoogleMap map = null;
        TripEntity trip = null;
        RouteFileEntity file = null;
        int paddingTop = 0;
        bool showLabel = false;
        /// <summary>
        /// A camera target held back until the map exists. While it is set, the private ShowRoute
        /// uses it instead of fitting the route bounds.
        /// </summary>
        LatLng myLoc = null;
        float myLocZoom = 0f;

        static readonly int markerSize = Tools.ConvertDpToPixel(34);

        LocationController locationController;

        /// <summary>
        /// Initialize
        /// </summary>
        /// <param name="context"></param>
        /// <param name="options"></param>
        public MapViewGoogle(Android.Content.Context context, GoogleMapOptions options) : base(context, options)
        {
            this.options = options;
            Init();
        }

        public MapViewGoogle(Android.Content.Context context) : base(context, defaultOptions)
        {
            options = defaultOptions;
            Init();
        }

        void Init()
        {
            // The view itself does not take clicks.
            Clickable = false;

            locationController = new LocationController();

            if (markerStartPoint == null) { markerStartPoint = GetMapPinImage(Colour.MapPointStart.AndroidColor); }
            if (markerEndPoint == null) { markerEndPoint = GetMapPinImage(Colour.MapPointEnd.AndroidColor); }
            if (markerWayPoint == null) { markerWayPoint = GetMapPinImage(Colour.MapPointWaypoint.AndroidColor); }
        }

        Bitmap GetMapPinImage(Color color)
        {
            // The pin is drawn on a square markerSize canvas. A white disc is painted first so the
            // pin's inner area shows white.
            Bitmap bmp = Bitmap.CreateBitmap(markerSize, markerSize, Android.Graphics.Bitmap.Config.Argb8888);
            Android.Graphics.Canvas canvas = new Android.Graphics.Canvas(bmp);

            Paint p = new Paint();
            p.SetStyle(Paint.Style.Fill);
            p.Color = Android.Graphics.Color.White;
            // With integer division, a 34 px marker gives a disc centred at (17, 11) with radius
            // 8, in the pin's head.
            canvas.DrawCircle(markerSize / 2, markerSize / 3, markerSize / 4, p);

            Bitmap b = Android.Graphics.BitmapFactory.DecodeResource(Resources, Resource.Drawable.maps_location);
            b = Bitmap.CreateScaledBitmap(b, markerSize, markerSize, true);

            p = new Paint();
            // SrcIn keeps the drawable's alpha shape but replaces its pixels with the given
            // colour, so one resource yields all three pin colours.
            p.SetColorFilter(new PorterDuffColorFilter(color, PorterDuff.Mode.SrcIn));
            canvas.DrawBitmap(b, 0, 0, p);

            return bmp;
        }

        public LatLng GetCenterPosition()
        {
            // Returns null until OnMapReady has assigned the map.
            if (map == null)
                return null;

            var MapCenter = map.CameraPosition.Target;
            return MapCenter;
        }

        public void MoveToLocation(LatLng loc, float zoom = 0f, int paddingTop = 0)
        {
            if (map != null)
            {
                // A zoom of 0 or less keeps the current zoom and padding and only pans.
                if (zoom <= 0)
                {
                    map.AnimateCamera(CameraUpdateFactory.NewLatLng(loc));
                }
                else
                {
                    map.SetPadding(0, paddingTop, 0, 0);
                    map.AnimateCamera(CameraUpdateFactory.NewLatLngZoom(loc, zoom));
                }
                // The request was applied directly, so any pending target is dropped and later
                // redraws fit route bounds again.
                myLoc = null;
            }
            else
            {
                myLoc = loc;
                myLocZoom = zoom;
                this.paddingTop = paddingTop;
                // The location is stored first, so the map load started here ends up applying it
                // through the myLoc branch of ShowRoute.
                ShowRoute();
            }
        }

        public void OnMapReady(GoogleMap googleMap)
        {
            DbController.AddLog("OnMapReady");

            map = googleMap;

            map.UiSettings.CompassEnabled = true;
            map.UiSettings.MapToolbarEnabled = false;
            map.UiSettings.SetAllGesturesEnabled(true);

            // When it's in the Fragment
            OnResume();

            // LiteMode is a nullable bool, and null counts as not lite.
            if (options.LiteMode != null && (bool)options.LiteMode)
            {
                // Lite maps are drawn at once; other maps wait for OnMapLoaded before drawing.
                ShowRoute();
                return;
            }

            map.SetOnMapLoadedCallback(this);
        }

        public void OnMapLoaded()
        {
            ShowRoute();
        }

        public void ShowRoute(string tripId, Android.OS.Bundle savedInstanceState = null, int paddingTop = 0, bool showLabel = false)
        {
            this.savedInstanceState = savedInstanceState;
            this.paddingTop = paddingTop;
            this.showLabel = showLabel;
            trip = locationController.GetTripByID(tripId);
            // Only one source is shown at a time; clearing the other one tells the private
            // ShowRoute which branch to take.
            file = null;

            ShowRoute();
        }

        public void ShowRoute(RouteFileEntity file, Android.OS.Bundle savedInstanceState = null, int paddingTop = 0, bool showLabel = false)
        {
            this.savedInstanceState = savedInstanceState;
            this.paddingTop = paddingTop;
            this.showLabel = showLabel;
            this.file = file;
            trip = null;

            ShowRoute();
        }

        private void ShowRoute()
        {
            try
            {
                // On the first call the map is created and fetched asynchronously. The fields set
                // beforehand are rendered when OnMapReady or OnMapLoaded calls back into this
                // method.
                if (map == null)
                {
                    OnCreate(savedInstanceState);
                    GetMapAsync(this);
                    return;
                }

                // Every call redraws from scratch, so markers and lines from an earlier trip or
                // file do not remain.
                map.Clear();

                LatLng[] points = null;
                LatLngBounds bounds = null;
                LatLng southWestCorner = null;
                LatLng northEastCorner = null;
                if (trip != null)
                {
                    if (!string.IsNullOrEmpty(trip.SnappedPoints))
                    {
                        points = trip.SnappedPoints.Split(";").Select(s =>
                        {
                            string[] latLong = s.Split(",");
                            return new LatLng(latLong[0].DoubleParse(), latLong[1].DoubleParse());
                        }).ToArray();
                        PolylineOptions polyOptions = new PolylineOptions().Add(points)
                            .InvokeColor((int)Colour.Blue.Alpha(0.4f).AndroidColor)
                            .InvokeWidth(Tools.ConvertDpToPixel(4));
                        // A trip whose API status is still NotYetCall is drawn dotted, with 18 px
                        // gaps, while other trips get a solid line.
                        if (trip.APICalled == (int)APIStatus.NotYetCall)
                        {
                            polyOptions.InvokePattern(new List<PatternItem>()
                            {
                                new Dot()  // 点線
                                , new Gap(18) // 間隔
                            });
                        }
                        map.AddPolyline(polyOptions);
                    }

                    // 出発ポイント
                    MarkerOptions startPoint = new MarkerOptions()
                        .SetPosition(new LatLng(trip.StartLatitude, trip.StartLongitude))
                        .SetIcon(BitmapDescriptorFactory.FromBitmap(markerStartPoint));
                    map.AddMarker(startPoint);

                    // 到着ポイント
                    MarkerOptions endPoint = new MarkerOptions()
                        .SetPosition(new LatLng(trip.EndLatitude, trip.EndLongitude))
                        .SetIcon(BitmapDescriptorFactory.FromBitmap(markerEndPoint));
                    map.AddMarker(endPoint);

                    map.SetPadding(0, paddingTop, 0, 0);

                    // Normalise
                    (northEastCorner, southWestCorner) = GoogleMapHelper.GetBounds(trip.SnappedPoints);
                    bounds = new LatLngBounds(southWestCorner, northEastCorner);
                }
                else if (file != null)
                {
                    if (!string.IsNullOrEmpty(file.RouteCoordinates))
                    {
                        points = file.RouteCoordinates.Split(";").Select(s =>
                        {
                            string[] latLong = s.Split(",");
                            return new LatLng(latLong[0].DoubleParse(), latLong[1].DoubleParse());
                        }).ToArray();
                    }
                    else if (!string.IsNullOrEmpty(file.Route))
                    {
                        points = GooglePoints.Decode(file.Route).Select(s => new LatLng(s.Latitude, s.Longitude)).ToArray();
                        // As in GoogleMapHelper, the decoded points are cached on the entity, here
                        // formatted with Lang.NFI.
                        file.RouteCoordinates = string.Join(";", points.Select(s => s.Latitude.ToString(Lang.NFI) + "," + s.Longitude.ToString(Lang.NFI)));
                    }
                    
                    PolylineOptions polyOptions = new PolylineOptions().Add(points)
                        .InvokeColor((int)Colour.Blue.Alpha(0.5f).AndroidColor)
                        .InvokeWidth(Tools.ConvertDpToPixel(2));
                    map.AddPolyline(polyOptions);

                    List<(string point, double latitude, double longitude)> list = file.GetWaypointsList();
                    for (int i = 0; i < list.Count; i++)
                    {
                        // The first waypoint gets the start pin, the last gets the end pin, and
                        // the rest get the waypoint pin; a list of one item shows only a start
                        // pin.
                        MarkerOptions marker = new MarkerOptions()
                            .SetPosition(new LatLng(list[i].latitude, list[i].longitude))
                            .SetIcon(BitmapDescriptorFactory.FromBitmap(
                                i == 0 ? markerStartPoint :
                                    i == list.Count - 1 ? markerEndPoint :
                                        markerWayPoint));
                        if (showLabel)
                        {
                            marker.SetTitle(list[i].point);
                        }
                        map.AddMarker(marker);
                    }

                    map.SetPadding(0, paddingTop, 0, 0);

                    // Normalise
                    (northEastCorner, southWestCorner) = GoogleMapHelper.GetBounds(file.RouteCoordinates);
                    bounds = new LatLngBounds(southWestCorner, northEastCorner);
                }
                else if (myLoc != null)
                {
                    map.SetPadding(0, paddingTop, 0, 0);
                    map.AnimateCamera(CameraUpdateFactory.NewLatLngZoom(myLoc, myLocZoom));
                }

                if (myLoc == null)
                {
                    // Before layout Width is 0, so the zoom cannot be computed from view size. The
                    // bounds update with 20 px of padding is used instead.
                    if (Width > 0)
                    {
                        // The top padding is subtracted from the height so that the fitted path
                        // stays below any overlay covering the top of the map.
                        float zoom = GoogleMapHelper.GetBoundsZoomLevel(bounds, Width, Height - paddingTop, options.LiteMode != null && (bool)options.LiteMode);
                        // Centring on the midpoint of the corners with an explicit zoom gives the
                        // same framing as GoogleMapHelper.NewOptions.
                        CameraUpdate cu = CameraUpdateFactory.NewLatLngZoom(new LatLng((southWestCorner.Latitude + northEastCorner.Latitude) / 2, (southWestCorner.Longitude + northEastCorner.Longitude) / 2), zoom);

                        map.AnimateCamera(cu);
                    }
                    else
                    {
                        CameraUpdate cu = CameraUpdateFactory.NewLatLngBounds(bounds, 20);
                        map.AnimateCamera(cu);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure while drawing or moving the camera is shown as an error popup
                // instead of propagating.
                Popup.Error(ex);
            }
        }

        public void ShowPoint(LatLng loc, MapPointType type)
        {
            // This adds a single marker without clearing the map, so the map must already be
            // ready. A type outside the three kinds keeps the default marker icon.
            MarkerOptions point = new MarkerOptions()
                .SetPosition(loc);
            if (type == MapPointType.Start) { point.SetIcon(BitmapDescriptorFactory.FromBitmap(markerStartPoint)); }
            else if (type == MapPointType.End) { point.SetIcon(BitmapDescriptorFactory.FromBitmap(markerEndPoint)); }
            else if (type == MapPointType.Waypoint) { point.SetIcon(BitmapDescriptorFactory.FromBitmap(markerWayPoint)); }
            map.AddMarker(point);
        }

        public void Clear()
        {
            map.Clear();
        }

        public void SetPaddongTop(int padding)
        {
            // The new padding is only stored and takes effect on the next ShowRoute or
            // MoveToLocation.
            if (padding != paddingTop)
            {
                paddingTop = padding;
            }
        }
    }
}
