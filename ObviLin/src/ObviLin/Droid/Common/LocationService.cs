using System;
using Android.App;
using Android.Content;
using Android.Gms.Location;
using Android.OS;
using AndroidX.Core.App;

using SharedCode;
using SharedCode.Controller;

namespace ObviLin.Droid.Common
{
	/// <summary>
	/// Foreground service started by LocationJobService: while drive detection is on, it stores
	/// the GPS points of moving stretches in LocationStore. LocationManager.FindDriveTrip later
	/// turns them into trips; a stop, or a gap of more than Constant.TimerDelay seconds between
	/// points, ends a trip.
	/// </summary>
	[Service]
	public class LocationService : Service
	{
		/// <summary>
		/// Slower than this (m/s, about 11 km/h) counts as standing or walking, and the point is
		/// not kept.
		/// </summary>
		const float MinDriveSpeed = 3f;
		const long UpdateInterval = 10000;

		FusedLocationProviderClient fusedClient;
		LocationServiceCallback callback;
		readonly LocationController locationController = new LocationController();

		public override IBinder OnBind(Intent intent)
		{
			return null;
		}

		public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
		{
			DbController.AddLog("LocationService OnStartCommand");
			// A service started with StartForegroundService must go to the foreground at once,
			// even when it stops again straight away.
			StartForeground(PTools.NOTIFICATION_ID, CreateNotification());

			if (!Session.UseGPSTracker || !PTools.HasAlwaysPermission(this))
			{
				StopSelf();
				return StartCommandResult.NotSticky;
			}

			if (callback == null)
			{
				callback = new LocationServiceCallback(this);
				fusedClient = LocationServices.GetFusedLocationProviderClient(this);
				var request = new LocationRequest.Builder(Priority.PriorityHighAccuracy, UpdateInterval).Build();
				fusedClient.RequestLocationUpdates(request, callback, Looper.MainLooper);
			}
			return StartCommandResult.Sticky;
		}

		public override void OnDestroy()
		{
			DbController.AddLog("LocationService OnDestroy");
			if (callback != null)
				fusedClient.RemoveLocationUpdates(callback);
			callback = null;
			base.OnDestroy();
		}

		Notification CreateNotification()
		{
			if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
			{
				// The service may run without any activity, so texts come from its own context.
				var channel = new NotificationChannel(PTools.CHANNEL_ID, GetString(Resource.String.m_1192), NotificationImportance.Low);
				((NotificationManager)GetSystemService(NotificationService)).CreateNotificationChannel(channel);
			}
			return new NotificationCompat.Builder(this, PTools.CHANNEL_ID)
				.SetContentTitle(GetString(Resource.String.m_1192))
				.SetContentText(GetString(Resource.String.m_1193))
				.SetSmallIcon(Resource.Drawable.ic_driving)
				.SetOngoing(true)
				.Build();
		}

		/// <summary>
		/// Keeps a point (type 0) when the phone moves at driving speed, or, without a speed
		/// reading, when it is farther than 80 m from the last kept point. The first point where
		/// it stands still after driving is kept as a stop (type 1, with its arrival time): the
		/// drive ends there, and the trips are looked for at once.
		/// </summary>
		void Record(Android.Locations.Location location)
		{
			try
			{
				if (location.Accuracy > Constant.AccuracyThreshold)
					return;

				var last = locationController.GetLastLocation();
				var moving = location.HasSpeed
					? location.Speed >= MinDriveSpeed
					: last == null || !locationController.IsVeryClose(last.Latitude, last.Longitude, location.Latitude, location.Longitude);
				var timestamp = DateTimeOffset.FromUnixTimeMilliseconds(location.Time).LocalDateTime;
				if (moving)
				{
					locationController.AddLocation(timestamp, location.Altitude, location.Longitude, location.Latitude, location.Bearing, location.Speed,
						0, true, null, null, location.Accuracy);
				}
				else if (last != null && last.Type == 0 && string.IsNullOrEmpty(last.TripID))
				{
					locationController.AddLocation(timestamp, location.Altitude, location.Longitude, location.Latitude, location.Bearing, 0,
						1, true, timestamp, null, location.Accuracy);
					Session.LocManager.FindDriveTrip();
				}
			}
			catch (Exception ex)
			{
				DbController.AddError(ex);
			}
		}

		class LocationServiceCallback : LocationCallback
		{
			readonly LocationService service;

			public LocationServiceCallback(LocationService service)
			{
				this.service = service;
			}

			public override void OnLocationResult(LocationResult result)
			{
				// Drive detection turned off in the settings ends the service.
				if (!Session.UseGPSTracker)
				{
					service.StopSelf();
					return;
				}
				foreach (var location in result.Locations)
					service.Record(location);
			}
		}
	}
}
