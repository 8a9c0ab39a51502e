// Stand-in for Google Play services (Android.Gms.*: common, location, maps, tasks, vision): plain objects that keep state; no map is drawn and no camera runs.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Widget;

namespace Android.Gms.Auth
{
    internal class Placeholder
    {
    }
}

namespace Android.Gms.Common
{
    public class ConnectionResult : Java.Lang.Object
    {
        public const int Success = 0;
        public const int ServiceMissing = 1;
    }

    public class GoogleApiAvailability : Java.Lang.Object
    {
        public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();

        /// <summary>
        /// Always reports Success, while Play services reports the real state of the device.
        /// </summary>
        public int IsGooglePlayServicesAvailable(Context context)
        {
            return ConnectionResult.Success;
        }

        public global::Android.App.Dialog GetErrorDialog(global::Android.App.Activity activity, int errorCode, int requestCode)
        {
            return new global::Android.App.Dialog(activity);
        }
    }
}

namespace Android.Gms.Common.Images
{
    public class Size : Java.Lang.Object { public Size(int w, int h) { Width = w; Height = h; } public int Width { get; } public int Height { get; } }
}

namespace Android.Gms.Common.Apis
{
    internal class Placeholder
    {
    }
}

namespace Android.Gms.Location
{
    // The last known location is whatever a host sets; a host gives new fixes to the registered callbacks.
    public class FusedLocationProviderClient : Java.Lang.Object
    {
        public static global::Android.Locations.Location LastLocation { get; set; }

        public static readonly System.Collections.Generic.List<LocationCallback> Callbacks = new System.Collections.Generic.List<LocationCallback>();

        /// <summary>
        /// Callbacks is static, so every client shares one list. Both methods return null, while
        /// Play services returns a Task.
        /// </summary>
        public Android.Gms.Tasks.Task RequestLocationUpdates(LocationRequest request, LocationCallback callback, global::Android.OS.Looper looper) { Callbacks.Add(callback); return null; }
        public Android.Gms.Tasks.Task RemoveLocationUpdates(LocationCallback callback) { Callbacks.Remove(callback); return null; }
        public System.Threading.Tasks.Task<global::Android.Locations.Location> GetLastLocationAsync()
        {
            return System.Threading.Tasks.Task.FromResult(LastLocation);
        }
    }

    /// <summary>
    /// The priority and interval are ignored, and the built request carries no settings.
    /// </summary>
    public class LocationRequest : Java.Lang.Object { public class Builder : Java.Lang.Object { public Builder(int priority, long interval) { } public LocationRequest Build() { return new LocationRequest(); } } }
    public class Priority : Java.Lang.Object { public const int PriorityHighAccuracy = 100; }
    public class LocationResult : Java.Lang.Object { public System.Collections.Generic.IList<global::Android.Locations.Location> Locations { get; } = new System.Collections.Generic.List<global::Android.Locations.Location>(); }
    public class LocationCallback : Java.Lang.Object { public virtual void OnLocationResult(LocationResult result) { } }
    public class LocationServices : Java.Lang.Object
    {
        public static FusedLocationProviderClient GetFusedLocationProviderClient(Context context)
        {
            return new FusedLocationProviderClient();
        }
    }
}

namespace Android.Gms.Maps
{
    using Android.Gms.Maps.Model;

    public interface IOnMapReadyCallback
    {
        void OnMapReady(GoogleMap googleMap);
    }

    public class GoogleMapOptions : Java.Lang.Object
    {
        public bool? LiteMode { get; private set; }
        public CameraPosition Camera { get; private set; }

        public GoogleMapOptions InvokeLiteMode(bool enabled)
        {
            LiteMode = enabled;
            return this;
        }

        public GoogleMapOptions InvokeCamera(CameraPosition camera)
        {
            Camera = camera;
            return this;
        }
    }

    // The map is ready at once: GetMapAsync calls back before it returns.
    public class MapView : FrameLayout
    {
        public MapView(Context context, GoogleMapOptions options) : base(context)
        {
            Options = options;
        }

        public GoogleMapOptions Options { get; }
        public GoogleMap Map { get; private set; }

        public void GetMapAsync(IOnMapReadyCallback callback)
        {
            if (Map == null)
                Map = new GoogleMap(Options?.Camera);
            callback.OnMapReady(Map);
        }

        /// <summary>
        /// The lifecycle methods here do nothing, while the real MapView forwards each of them to
        /// the map it hosts.
        /// </summary>
        public void OnCreate(Bundle savedInstanceState)
        {
        }

        public void OnStart()
        {
        }

        public void OnResume()
        {
        }

        public void OnPause()
        {
        }

        public void OnStop()
        {
        }

        public void OnDestroy()
        {
        }

        public void OnLowMemory()
        {
        }

        public void OnSaveInstanceState(Bundle outState)
        {
        }
    }

    public class GoogleMap : Java.Lang.Object
    {
        readonly List<Marker> markers = new List<Marker>();
        readonly List<Polyline> polylines = new List<Polyline>();

        internal GoogleMap(CameraPosition camera)
        {
            CameraPosition = camera ?? new CameraPosition(new LatLng(0, 0), 0, 0, 0);
        }

        public CameraPosition CameraPosition { get; private set; }
        public UiSettings UiSettings { get; } = new UiSettings();
        public IList<Marker> Markers { get { return markers.AsReadOnly(); } }
        public IList<Polyline> Polylines { get { return polylines.AsReadOnly(); } }
        public int[] Padding { get; private set; } = new int[4];

        public Marker AddMarker(MarkerOptions options)
        {
            var marker = new Marker(options);
            markers.Add(marker);
            return marker;
        }

        public Polyline AddPolyline(PolylineOptions options)
        {
            var polyline = new Polyline(options);
            polylines.Add(polyline);
            return polyline;
        }

        public void Clear()
        {
            markers.Clear();
            polylines.Clear();
        }

        /// <summary>
        /// The camera jumps to the new position at once with no animation, and no callback is
        /// called.
        /// </summary>
        public void AnimateCamera(CameraUpdate update)
        {
            var target = update.Target ?? CameraPosition.Target;
            float zoom = update.Zoom ?? CameraPosition.Zoom;
            CameraPosition = new CameraPosition(target, zoom, CameraPosition.Tilt, CameraPosition.Bearing);
        }

        // The map counts as loaded as soon as the callback is set.
        public void SetOnMapLoadedCallback(IOnMapLoadedCallback callback)
        {
            callback?.OnMapLoaded();
        }

        public void SetPadding(int left, int top, int right, int bottom)
        {
            Padding = new[] { left, top, right, bottom };
        }

        public interface IOnMapLoadedCallback
        {
            void OnMapLoaded();
        }
    }

    public class UiSettings : Java.Lang.Object
    {
        public bool CompassEnabled { get; set; }
        public bool MapToolbarEnabled { get; set; }
        public bool AllGesturesEnabled { get; private set; }

        public void SetAllGesturesEnabled(bool enabled)
        {
            AllGesturesEnabled = enabled;
        }
    }

    public class CameraUpdate : Java.Lang.Object
    {
        internal CameraUpdate(LatLng target, float? zoom)
        {
            Target = target;
            Zoom = zoom;
        }

        public LatLng Target { get; }
        public float? Zoom { get; }
    }

    public class CameraUpdateFactory : Java.Lang.Object
    {
        public static CameraUpdate NewLatLng(LatLng latLng)
        {
            return new CameraUpdate(latLng, null);
        }

        public static CameraUpdate NewLatLngZoom(LatLng latLng, float zoom)
        {
            return new CameraUpdate(latLng, zoom);
        }

        /// <summary>
        /// Moves only to the centre of the bounds, keeps the zoom and ignores the padding, unlike
        /// Maps, which picks a zoom that fits the whole box.
        /// </summary>
        public static CameraUpdate NewLatLngBounds(LatLngBounds bounds, int padding)
        {
            return new CameraUpdate(bounds.Center, null);
        }
    }
}

namespace Android.Gms.Maps.Model
{
    public class LatLng : Java.Lang.Object
    {
        public LatLng(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }
        public double Longitude { get; }

        public override string ToString()
        {
            return "lat/lng: (" + Latitude + "," + Longitude + ")";
        }
    }

    public class LatLngBounds : Java.Lang.Object
    {
        public LatLngBounds(LatLng southwest, LatLng northeast)
        {
            Southwest = southwest;
            Northeast = northeast;
        }

        public LatLng Southwest { get; }
        public LatLng Northeast { get; }

        public LatLng Center
        {
            get { return new LatLng((Southwest.Latitude + Northeast.Latitude) / 2, (Southwest.Longitude + Northeast.Longitude) / 2); }
        }
    }

    public class CameraPosition : Java.Lang.Object
    {
        public CameraPosition(LatLng target, float zoom, float tilt, float bearing)
        {
            Target = target;
            Zoom = zoom;
            Tilt = tilt;
            Bearing = bearing;
        }

        public LatLng Target { get; }
        public float Zoom { get; }
        public float Tilt { get; }
        public float Bearing { get; }
    }

    public class BitmapDescriptor : Java.Lang.Object
    {
        internal BitmapDescriptor(Bitmap bitmap)
        {
            Bitmap = bitmap;
        }

        public Bitmap Bitmap { get; }
    }

    public class BitmapDescriptorFactory : Java.Lang.Object
    {
        public static BitmapDescriptor FromBitmap(Bitmap image)
        {
            return new BitmapDescriptor(image);
        }
    }

    public class MarkerOptions : Java.Lang.Object
    {
        public LatLng Position { get; private set; }
        public string Title { get; private set; }
        public BitmapDescriptor Icon { get; private set; }

        public MarkerOptions SetPosition(LatLng position)
        {
            Position = position;
            return this;
        }

        public MarkerOptions SetTitle(string title)
        {
            Title = title;
            return this;
        }

        public MarkerOptions SetIcon(BitmapDescriptor icon)
        {
            Icon = icon;
            return this;
        }
    }

    public class Marker : Java.Lang.Object
    {
        /// <summary>
        /// The icon from the options is not kept.
        /// </summary>
        internal Marker(MarkerOptions options)
        {
            Position = options.Position;
            Title = options.Title;
        }

        public LatLng Position { get; set; }
        public string Title { get; set; }
    }

    public class PatternItem : Java.Lang.Object
    {
    }

    public class Dot : PatternItem
    {
    }

    public class Gap : PatternItem
    {
        public Gap(float length)
        {
            Length = length;
        }

        public float Length { get; }
    }

    public class PolylineOptions : Java.Lang.Object
    {
        readonly List<LatLng> points = new List<LatLng>();

        public IList<LatLng> Points { get { return points; } }
        public int Color { get; private set; }
        public float Width { get; private set; }
        public IList<PatternItem> Pattern { get; private set; }

        public PolylineOptions Add(params LatLng[] points)
        {
            if (points != null)
                this.points.AddRange(points);
            return this;
        }

        public PolylineOptions InvokeColor(int color)
        {
            Color = color;
            return this;
        }

        public PolylineOptions InvokeWidth(float width)
        {
            Width = width;
            return this;
        }

        public PolylineOptions InvokePattern(IList<PatternItem> pattern)
        {
            Pattern = pattern;
            return this;
        }
    }

    public class Polyline : Java.Lang.Object
    {
        /// <summary>
        /// Only the points are copied; colour, width and pattern are dropped.
        /// </summary>
        internal Polyline(PolylineOptions options)
        {
            Points = new List<LatLng>(options.Points);
        }

        public IList<LatLng> Points { get; }
    }
}

namespace Android.Gms.Tasks
{
    public interface IOnSuccessListener
    {
        void OnSuccess(Java.Lang.Object result);
    }

    public interface IOnFailureListener
    {
        void OnFailure(Java.Lang.Exception e);
    }

    public interface IOnCompleteListener
    {
        void OnComplete(Task task);
    }

    // A task calls its listeners when it completes, or at once if it already has.
    public class Task : Java.Lang.Object
    {
        readonly List<IOnSuccessListener> successListeners = new List<IOnSuccessListener>();
        readonly List<IOnFailureListener> failureListeners = new List<IOnFailureListener>();
        readonly List<IOnCompleteListener> completeListeners = new List<IOnCompleteListener>();

        internal Task()
        {
        }

        public bool IsComplete { get; private set; }
        public bool IsSuccessful { get { return IsComplete && Exception == null; } }
        public Java.Lang.Object Result { get; private set; }
        public Java.Lang.Exception Exception { get; private set; }

        /// <summary>
        /// Listeners run on the calling thread, at once if the task is already complete, and the
        /// activity is ignored. Play services posts them to the main thread and drops
        /// activity-scoped listeners when the activity stops.
        /// </summary>
        public Task AddOnSuccessListener(global::Android.App.Activity activity, IOnSuccessListener listener)
        {
            if (IsComplete)
            {
                if (IsSuccessful) listener.OnSuccess(Result);
            }
            else
                successListeners.Add(listener);
            return this;
        }

        public Task AddOnFailureListener(global::Android.App.Activity activity, IOnFailureListener listener)
        {
            if (IsComplete)
            {
                if (!IsSuccessful) listener.OnFailure(Exception);
            }
            else
                failureListeners.Add(listener);
            return this;
        }

        public Task AddOnCompleteListener(global::Android.App.Activity activity, IOnCompleteListener listener)
        {
            if (IsComplete)
                listener.OnComplete(this);
            else
                completeListeners.Add(listener);
            return this;
        }

        internal void Complete(Java.Lang.Object result, Java.Lang.Exception exception)
        {
            if (IsComplete)
                return;
            IsComplete = true;
            Result = result;
            Exception = exception;
            if (exception == null)
                foreach (var l in successListeners) l.OnSuccess(result);
            else
                foreach (var l in failureListeners) l.OnFailure(exception);
            foreach (var l in completeListeners) l.OnComplete(this);
            successListeners.Clear();
            failureListeners.Clear();
            completeListeners.Clear();
        }
    }

    public class TaskCompletionSource : Java.Lang.Object
    {
        public Task Task { get; } = new Task();

        /// <summary>
        /// A second SetResult or SetException is silently ignored, unlike Play services, which
        /// throws.
        /// </summary>
        public void SetResult(Java.Lang.Object result)
        {
            Task.Complete(result, null);
        }

        public void SetException(Java.Lang.Exception e)
        {
            Task.Complete(null, e);
        }
    }
}

namespace Android.Gms.Vision
{
    public enum CameraFacing
    {
        Back = 0,
        Front = 1,
    }

    public abstract class Detector : Java.Lang.Object
    {
        // The detector that last got a processor: a host gives it what the camera sees.
        public static Detector Current { get; private set; }

        /// <summary>
        /// Always true, while in Play services it is false until the detector's native parts are
        /// ready.
        /// </summary>
        public virtual bool IsOperational { get { return true; } }
        public IProcessor Processor { get; private set; }

        public void SetProcessor(IProcessor processor)
        {
            Processor = processor;
            Current = this;
        }

        public interface IProcessor
        {
            void ReceiveDetections(Detections detections);
            void Release();
        }

        // The items seen in one frame, by id.
        public class Detections : Java.Lang.Object
        {
            public Detections(IDictionary<int, Java.Lang.Object> items)
            {
                DetectedItems = items;
            }

            public IDictionary<int, Java.Lang.Object> DetectedItems { get; }
        }
    }

    // Keeps one tracker per item id: new ids get a tracker from the factory, ids no longer seen
    // are reported missing and done.
    public class MultiProcessor : Java.Lang.Object, Detector.IProcessor
    {
        readonly IFactory factory;
        readonly Dictionary<int, Tracker> trackers = new Dictionary<int, Tracker>();

        MultiProcessor(IFactory factory)
        {
            this.factory = factory;
        }

        public void ReceiveDetections(Detector.Detections detections)
        {
            foreach (var pair in detections.DetectedItems)
            {
                Tracker tracker;
                if (!trackers.TryGetValue(pair.Key, out tracker))
                {
                    tracker = factory.Create(pair.Value);
                    trackers[pair.Key] = tracker;
                    tracker.OnNewItem(pair.Key, pair.Value);
                }
                tracker.OnUpdate(detections, pair.Value);
            }
            // An id that is missing from one frame is reported missing and done at once. The real
            // MultiProcessor first waits a few frames (three by default) before calling OnDone.
            foreach (var id in new List<int>(trackers.Keys))
            {
                if (detections.DetectedItems.ContainsKey(id))
                    continue;
                trackers[id].OnMissing(detections);
                trackers[id].OnDone();
                trackers.Remove(id);
            }
        }

        public void Release()
        {
            foreach (var tracker in trackers.Values)
                tracker.OnDone();
            trackers.Clear();
        }

        public interface IFactory
        {
            Tracker Create(Java.Lang.Object item);
        }

        public class Builder : Java.Lang.Object
        {
            readonly IFactory factory;

            public Builder(IFactory factory)
            {
                this.factory = factory;
            }

            public MultiProcessor Build()
            {
                return new MultiProcessor(factory);
            }
        }
    }

    public class Tracker : Java.Lang.Object
    {
        public Tracker()
        {
        }

        public virtual void OnNewItem(int id, Java.Lang.Object item)
        {
        }

        public virtual void OnUpdate(Detector.Detections detections, Java.Lang.Object item)
        {
        }

        public virtual void OnMissing(Detector.Detections detections)
        {
        }

        public virtual void OnDone()
        {
        }
    }

    public class CameraSource : Java.Lang.Object
    {
        CameraSource(Detector detector)
        {
            Detector = detector;
        }

        public Detector Detector { get; }
        /// <summary>
        /// No camera is opened. The preview size and facing are fixed, whatever the builder was
        /// given.
        /// </summary>
        public CameraSource Start(global::Android.Views.ISurfaceHolder holder) { return this; }
        public void Stop() { }
        public global::Android.Gms.Common.Images.Size PreviewSize { get; } = new global::Android.Gms.Common.Images.Size(640, 480);
        public CameraFacing CameraFacing { get; } = CameraFacing.Back;
        public bool Released { get; private set; }

        public void Release()
        {
            Released = true;
            Detector?.Processor?.Release();
        }

        public class Builder : Java.Lang.Object
        {
            readonly Detector detector;

            public Builder(Context context, Detector detector)
            {
                this.detector = detector;
            }

            /// <summary>
            /// This and the following builder setters ignore their arguments.
            /// </summary>
            public Builder SetRequestedPreviewSize(int width, int height)
            {
                return this;
            }

            public Builder SetFacing(CameraFacing facing)
            {
                return this;
            }

            public Builder SetAutoFocusEnabled(bool autoFocusEnabled)
            {
                return this;
            }

            public Builder SetRequestedFps(float fps)
            {
                return this;
            }

            public CameraSource Build()
            {
                return new CameraSource(detector);
            }
        }
    }
}

namespace Android.Gms.Vision.Barcodes
{
    public enum BarcodeFormat
    {
        AllFormats = 0,
        QrCode = 256,
    }

    public class Barcode : Java.Lang.Object
    {
        public string RawValue { get; set; }
        public string DisplayValue { get; set; }
        public Rect BoundingBox { get; set; }
    }

    public class BarcodeDetector : Detector
    {
        BarcodeDetector(BarcodeFormat formats)
        {
            Formats = formats;
        }

        public BarcodeFormat Formats { get; }

        public class Builder : Java.Lang.Object
        {
            BarcodeFormat formats;

            public Builder(Context context)
            {
            }

            public Builder SetBarcodeFormats(BarcodeFormat formats)
            {
                this.formats = formats;
                return this;
            }

            public BarcodeDetector Build()
            {
                return new BarcodeDetector(formats);
            }
        }
    }
}

namespace Com.Google.Android.Gms.Maps.Model
{
    internal class Placeholder
    {
    }
}
