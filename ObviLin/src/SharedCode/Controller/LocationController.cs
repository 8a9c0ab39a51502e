/*
 * Stores GPS samples, trips and named places in the local SQLite database through DbController.db.
 * It labels trips by reusing saved names and matching earlier "sample" trips with the same
 * endpoints. Most spatial lookups run in two stages: a SQL box of ±LocationRegion degrees around
 * the point, then a haversine check against an 80 m or 1500 m threshold. Trips can be renamed,
 * joined, deleted together with their locations, or categorized. Categorizing a trip as an expense
 * uses popups to pick a category and a report, creates the expense and uploads a route file.
 * RequestDirections builds a directions query from coordinates and sums the returned leg
 * distances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Locations;
using Android.Util;
using Android.Widget;
using Google.Android.Material.BottomSheet;
using Google.Android.Material.Tabs;
using Java.Text;
using Java.Util;
using SharedCode.WebService;
using SQLite;
using System.Net;
using SharedCode.Entity;
using Xamarin.Essentials;

namespace SharedCode.Controller
{
	class LocationController
	{
		/// <summary>
		/// Threshold in meters used by IsVeryClose by default, by name lookup and by trip matching.
		/// Two points at most this far apart count as the same place.
		/// </summary>
		private readonly double VeryCloseMeter = 80;
		/// <summary>
		/// Looser threshold in meters, used only when IsVeryClose is called with isJoinable, as
		/// GetTripListWithJoinable does.
		/// </summary>
		private readonly double VeryCloseMeterJoinable = 1500;
		/// <summary>
		/// Half-width in degrees of the SQL prefilter box. 0.002 degrees of latitude is about 222
		/// m. The box must be wider than the meter thresholds checked afterwards, or close matches
		/// are dropped before the haversine test.
		/// </summary>
		private readonly double LocationRegion = 0.002;

        public LocationController()
		{
			
		}

		#region LocationName

		/// <summary>
		/// Picks the nearest saved place name within VeryCloseMeter; if there is none, it asks the
		/// Android Geocoder for one address. Any exception is shown through Popup.Error, and the
		/// method then returns an empty string.
		/// </summary>
		public string GetLocationNameByCoords(Context context, double lat, double lng)
        {
			try
            {
				var locationList = this.GetCloseLocation(lat, lng);
				// closeDistance starts at 999, so the first candidate under 80 m always wins and
				// later ones replace it only when nearer. For example, with candidates at 60 m and
				// 30 m, the 30 m name is returned.
				double distance, closeDistance = 999;
				string locationName = "";
				foreach (var loc in locationList)
                {
					distance = Tools.HaversineInMeter(lat, lng, loc.Latitude, loc.Longitude);
					if(distance < closeDistance && distance < this.VeryCloseMeter)
                    {
						closeDistance = distance;
						locationName = loc.Name;
                    }
                }
				// An empty name means no saved place was close enough, or the closest one had an
				// empty name; either case falls through to geocoding.
				if(locationName == "")
				{ 
                    var geocoder = new Geocoder(context);
                    var addresses = geocoder.GetFromLocation(lat, lng, 1);
                    var address = addresses[0];
                    // Uses the sub-locality in parentheses when it has text, otherwise the
                    // locality. A thoroughfare T with an empty sub-locality and locality L gives
                    // "T (L)".
                    locationName = $"{address.Thoroughfare} ({(string.IsNullOrWhiteSpace(address.SubLocality) ? address.Locality : address.SubLocality)})";
                }
                return locationName;
            }
			catch(Exception ex)
            {
				Popup.Error(ex);
            }
			return "";
        }

		/// <summary>
		/// Compares the trip with every trip that some row names as its SampleID. The first one
		/// whose start and end are both within VeryCloseMeter lends its type and names. The trip is
		/// changed only in memory, so the caller must save it; only ReplaceSampleTrip writes to the
		/// database here.
		/// </summary>
		public bool FindSampleTrip(TripEntity trip)
		{
			var sampleTrips = this.GetSampleTrip();
			foreach (var strip in sampleTrips)
			{
				if (this.IsVeryClose(strip.StartLatitude, strip.StartLongitude, trip.StartLatitude, trip.StartLongitude) && this.IsVeryClose(strip.EndLatitude, strip.EndLongitude, trip.EndLatitude, trip.EndLongitude))
				{
					trip.TripType = strip.TripType;
					trip.StartLocationName = strip.StartLocationName;
					trip.EndLocationName = strip.EndLocationName;
					// A newer matching trip becomes the sample: every row that pointed to the old
					// sample is repointed to this trip's ID, and this trip takes its own ID as
					// SampleID.
					if (trip.StartTime > strip.StartTime)
					{
						//replace sample trip
						trip.SampleID = trip.ID;
						this.ReplaceSampleTrip(trip.ID, strip.ID);
					}
					else
						trip.SampleID = strip.ID;

					// The sample's snapped route and distances are copied only when this trip has
					// no snapped points of its own and the sample does.
					if (string.IsNullOrEmpty(trip.SnappedPoints) && !string.IsNullOrEmpty(strip.SnappedPoints))
					{
						trip.SnappedPoints = strip.SnappedPoints;
						trip.SnappedDistance = strip.SnappedDistance;
						trip.Distance = strip.Distance;
						trip.APICalled = strip.APICalled;
					}
					return true;
				}
			}
			// With no match, the trip becomes its own sample. That puts its ID into
			// GetSampleTrip's SampleID subquery, so later trips can match against it.
			if (string.IsNullOrEmpty(trip.SampleID))
				trip.SampleID = trip.ID;
			return false;
		}

		/// <summary>
		/// The comparison is inclusive: a distance of exactly 80 m, or 1500 m when joinable, counts
		/// as very close.
		/// </summary>
		public bool IsVeryClose(double lat1, double lng1, double lat2, double lng2, bool isJoinable = false)
		{
			var distance = Tools.HaversineInMeter(lat1, lng1, lat2, lng2);
			if (distance <= (isJoinable ? this.VeryCloseMeterJoinable : this.VeryCloseMeter))
				return true;
			else
				return false;
		}

		/// <summary>
		/// Renames one endpoint of the trip, then every saved place within VeryCloseMeter of that
		/// endpoint, then the matching endpoints of other trips near it. GetTripByCloseLocation
		/// leaves out manual trips and trips linked to an expense, so those keep their names.
		/// Errors are shown through Popup.Error.
		/// </summary>
		public void UpdateLocationNameManually(string tripId, string name, bool isStartLocation)
        {
			try
			{
				var trip = this.GetTripByID(tripId);
				double lat, lng;
				if (isStartLocation)
				{
					trip.StartLocationName = name;
					lat = trip.StartLatitude;
					lng = trip.StartLongitude;
				}
				else
				{
					trip.EndLocationName = name;
					lat = trip.EndLatitude;
					lng = trip.EndLongitude;
				}
				this.UpdateTrip(trip);

				var locList = this.GetCloseLocation(lat, lng);
				foreach(var loc in locList)
                {
					if(this.IsVeryClose(loc.Latitude, loc.Longitude, lat, lng))
                    {
						loc.Name = name;
						// Setting SystemTime to now moves the renamed place to the front of
						// GetCloseLocation and GetRecentLocation, which both order by SystemTime
						// descending.
						loc.SystemTime = DateTime.UtcNow;
						this.UpdateLocationName(loc);
                    }
                }

				var trips = this.GetTripByCloseLocation(lat, lng);
				foreach (var t in trips)
				{
					// The edited trip was already saved above. The box query can still return it,
					// so it is skipped here.
					if(t.ID != trip.ID)
                    {
						var updateFlag = false;
						// Start and end are checked separately, so a round trip near the point
						// gets both names changed and is saved once.
						if (this.IsVeryClose(lat, lng, t.StartLatitude, t.StartLongitude))
						{
							t.StartLocationName = name;
							updateFlag = true;
						}
						if (this.IsVeryClose(lat, lng, t.EndLatitude, t.EndLongitude))
						{
							t.EndLocationName = name;
							updateFlag = true;
						}
						if (updateFlag)
							this.UpdateTrip(t);
					}
				}
			}
			catch (Exception ex)
			{
				Popup.Error(ex);
			}
		}

		/// <summary>
		/// When the session flag is set, the trip is deleted without asking. Otherwise a popup
		/// offers two destructive choices: delete, or delete and set the flag so later deletes skip
		/// the prompt. Cancel reports false to the callback.
		/// </summary>
		public void DeleteTrip(string tripId, Action<bool> callback)
        {
			if (Session.HideTripDeleteConfirm)
            {
				bool isSuccess = this.DeleteTrip(tripId);
				callback?.Invoke(isSuccess);
            }
			else
            {
				Popup.Action(Lang.Text("delete_trip"), new PopupAction[]
				{
					Popup.AlertAction(Lang.Text("m_089"), () =>
					{
						var isSuccess = this.DeleteTrip(tripId);
						callback?.Invoke(isSuccess);
					}, null, ActionStyle.Destructive),
					Popup.AlertAction(Lang.Text("m_533"), () =>
					{
						var isSuccess = this.DeleteTrip(tripId);
						Session.HideTripDeleteConfirm = true;
						callback?.Invoke(isSuccess);
					}, null, ActionStyle.Destructive)
				}, Popup.AlertAction(Lang.Text("m_061"), () =>
				{
					callback?.Invoke(false);
				}, null, ActionStyle.Cancel));
			}
        }

		#endregion

		#region Location

		/// <summary>
		/// Removes any stored point with the same timestamp and type before inserting, so a
		/// repeated sample replaces the earlier one. Each new row gets a fresh GUID, which makes
		/// InsertOrReplace act as a plain insert. When arrivalTime or leaveTime is null, the entity
		/// keeps that field's default value.
		/// </summary>
		public void AddLocation(DateTime timestamp, double altitude, double longitude, double latitude, double course, double speed
			, int type, bool isGPS, DateTime? arrivalTime, DateTime? leaveTime, double accuracy)
        {
			//find and delete repeated loc
			var localList = DbController.db.Table<LocationEntity>().Where(w => w.Timestamp == timestamp && w.Type == type).ToList();
			foreach (var loc in localList)
				DbController.db.Delete<LocationEntity>(loc.ID);
	
			//Add current loc
			var newLoc = new LocationEntity()
			{
				ID = Guid.NewGuid().ToString(),
				Timestamp = timestamp,
				Altitude = altitude,
				Longitude = longitude,
				Latitude = latitude,
				Course = course,
				Speed = speed,
				Type = type,
				IsGPS = isGPS,
				SystemTime = DateTime.UtcNow,

                Accuracy = accuracy
			};
			if (arrivalTime.HasValue)
				newLoc.ArrivalTime = arrivalTime.Value;
			if (leaveTime.HasValue)
				newLoc.LeaveTime = leaveTime.Value;
			DbController.db.InsertOrReplace(newLoc);
			
        }

		public void UpdateLocation(LocationEntity loc)
        {
			DbController.db.Update(loc);
        }
		
		/// <summary>
		/// Loads the point by primary key, sets its TripID and writes the whole row back.
		/// </summary>
		public void UpdateLocation(string id, string tripId)
        {
			var loc = DbController.db.Get<LocationEntity>(id);
			loc.TripID = tripId;
			DbController.db.Update(loc);
        }

		public void UpdateLocationMustUse(string id, int n)
        {
			var loc = DbController.db.Get<LocationEntity>(id);
			loc.MustUse = n;
			DbController.db.Update(loc);
        }

		/// <summary>
		/// Clears IsCalculatedPoint on every stored point of the trip in a single SQL statement
		/// against the LocationStore table.
		/// </summary>
		public void CleanUpForReRoute(string tripId)
        {
			DbController.db.Execute("UPDATE LocationStore SET IsCalculatedPoint = FALSE WHERE TripID = ?", tripId);
        }

		/// <summary>
		/// Returns every stored point, oldest timestamp first.
		/// </summary>
		public List<LocationEntity> GetLocationStore()
        {
			var loc = DbController.db.Table<LocationEntity>().OrderBy(v => v.Timestamp).ToList();
			return loc;
        }

		public List<LocationEntity> GetLocationByTripID(string tripId)
        {
			var loc = DbController.db.Table<LocationEntity>().Where(w => w.TripID == tripId).OrderBy(v => v.Timestamp).ToList();
			return loc;
        }

		/// <summary>
		/// Points count as unassigned only when TripID is null or empty. Points that
		/// UpdateUselessLocation marked with "0" are left out.
		/// </summary>
		public List<LocationEntity> GetUnusedLocation()
        {
			var loc = DbController.db.Table<LocationEntity>().Where(w => w.TripID == null || w.TripID == "").OrderBy(v => v.Timestamp).ToList();
			return loc;
        }

		public LocationEntity GetLastLocation()
        {
			// Returns the point with the latest timestamp, or null when the table is empty.
			var loc = DbController.db.Table<LocationEntity>().OrderBy(v => v.Timestamp).LastOrDefault();
			return loc;
        }

		public LocationEntity GetLocationByID(string id)
        {
			var loc = DbController.db.Get<LocationEntity>(id);
			return loc;
        }

		public void DeleteLocationByID(string id)
        {
			DbController.db.Delete<LocationEntity>(id);
        }

		/// <summary>
		/// Deletes the trip's points and then the trip inside one transaction. On any exception the
		/// work is rolled back, the error is shown and false is returned. The prompting DeleteTrip
		/// overload delegates here.
		/// </summary>
		public bool DeleteTrip(string id)
		{
			try
			{
				DbController.db.BeginTransaction();
				var locationList = this.GetLocationByTripID(id);
				foreach(var l in locationList)
                {
					DbController.db.Delete(l);
                }
				DbController.db.Delete<TripEntity>(id);
				DbController.db.Commit();
				return true;
			}
			catch (Exception ex)
            {
				DbController.db.Rollback();
				Popup.Error(ex);
            }
			return false;
		}

		/// <summary>
		/// The index range is inclusive at both ends and stops at the end of the list. With
		/// startIdx 3, endIdx 5 and a list of five points, only indexes 3 and 4 are marked. A
		/// TripID of "0" keeps those points out of GetUnusedLocation.
		/// </summary>
		public void UpdateUselessLocation(List<LocationEntity> locList, int startIdx, int endIdx)
        {
			for(var i = startIdx; i <= endIdx; i++)
            {
				if (i >= locList.Count)
					break;
				locList[i].TripID = "0";
				this.UpdateLocation(locList[i]);
            }
        }

		/// <summary>
		/// Distance is overwritten with the snapped distance, so both fields hold the same value
		/// afterwards.
		/// </summary>
		public void UpdateSnappedPoints(string tripId, string snappedPoints, double distance, int apiCalled)
        {
			var trip = DbController.db.Get<TripEntity>(tripId);
			if (trip != null)
            {
				trip.SnappedPoints = snappedPoints;
				trip.SnappedDistance = distance;
				trip.Distance = distance;
				trip.APICalled = apiCalled;
				DbController.db.Update(trip);
            }
		}

		#endregion

		#region Trip

		public void AddTrip(TripEntity trip)
		{
			DbController.db.Insert(trip);
		}

		public void UpdateTrip(TripEntity trip)
		{
			DbController.db.Update(trip);
		}

		/// <summary>
		/// StartTime is stored as .NET ticks. Dividing by 10^7 gives seconds since year 1, and
		/// subtracting 62135596800 shifts that to Unix seconds for SQLite's 'unixepoch'. Trips of
		/// type 2 (the value GetPersonalTrip selects) older than 60 days lose their points first,
		/// because the subquery needs those trip rows to still exist. Then the trips themselves are
		/// deleted. Last, type 0 trips of that age become type 2, so they are removed on a later
		/// run.
		/// </summary>
		public void CleanUpOldTrip()
        {
			DbController.db.Execute("DELETE FROM LocationStore WHERE TripID IN (SELECT ID FROM TripStore WHERE TripType = 2 AND DATETIME(StartTime/10000000 - 62135596800, 'unixepoch', 'localtime') < DATE('NOW', '-60 DAYS'))");
            DbController.db.Execute("DELETE FROM TripStore WHERE TripType = 2 AND DATETIME(StartTime/10000000 - 62135596800, 'unixepoch', 'localtime') < DATE('NOW', '-60 DAYS')");
			DbController.db.Execute("UPDATE TripStore SET TripType = 2 WHERE TripType = 0 AND DATETIME(StartTime/10000000 - 62135596800, 'unixepoch', 'localtime') < DATE('NOW', '-60 DAYS')");
        }

        public List<TripEntity> GetTripStore()
        {
			var trips = DbController.db.Table<TripEntity>().OrderBy(v => v.StartTime).ToList();
			return trips;
        }

		/// <summary>
		/// Newest first, excluding type 2 and any trip with a nonzero FileID.
		/// UpdateRouteFileAndCreateExpense sets FileID to -1 while it works, so the trip leaves
		/// this list at once and returns only if FileID is reset to 0.
		/// </summary>
		public List<TripEntity> GetUnknownTrip()
        {
			var trips = DbController.db.Table<TripEntity>().Where(w => w.TripType != 2 && w.FileID == 0).OrderByDescending(v => v.StartTime).ToList();
			return trips;
        }

		/// <summary>
		/// Filters the unknown list in memory rather than in SQL, so the ordering from
		/// GetUnknownTrip is kept.
		/// </summary>
		public List<TripEntity> GetUnknownTripBySampleID(string sampleId)
        {
			var list = this.GetUnknownTrip();
			return list.Where(w => w.SampleID == sampleId).ToList();
		}

		public List<TripEntity> GetPersonalTrip()
        {
			var trips = DbController.db.Table<TripEntity>().Where(w => w.TripType == 2).OrderByDescending(v => v.StartTime).ToList();
			return trips;
		}

		public TripEntity GetLastTrip()
        {
			// Returns the trip with the latest EndTime, or null when there are no trips.
			var t = DbController.db.Table<TripEntity>().OrderByDescending(v => v.EndTime).FirstOrDefault();
			return t;
        }

		public TripEntity GetTripByID(string id)
        {
			var t = DbController.db.Get<TripEntity>(id);
			return t;
		}

        public List<TripEntity> GetSampleTrip()
        {
			// A sample trip is any row whose ID appears as some row's SampleID, including trips
			// that point to themselves.
			var query = "SELECT * FROM TripStore WHERE ID IN (SELECT DISTINCT SampleID FROM TripStore)";

			var list = DbController.db.Query<TripEntity>(query);
			return list;
        }

		/// <summary>
		/// Pairs each trip's start with the next entry's end, which matches a list ordered newest
		/// first. When the two are within 1500 m, a placeholder entry flagged Joinable and holding
		/// both IDs is inserted after the first trip. Both real trips also get their JoinTripID
		/// fields set in place. For [A, B, C] where A starts near B's end, the result is [A,
		/// J(A,B), B, C]. Lists of zero or one entries are returned as the same instance.
		/// </summary>
		public List<TripEntity> GetTripListWithJoinable(List<TripEntity> list)
        {
			if (list.Count <= 1)
				return list;

			var result = new List<TripEntity>();
			for (var i = 0; i < (list.Count - 1); i++)
            {
				if (this.IsVeryClose(list[i].StartLatitude, list[i].StartLongitude, list[i + 1].EndLatitude, list[i + 1].EndLongitude, true))
				{
					list[i].JoinTripID2 = list[i + 1].ID;
					list[i + 1].JoinTripID1 = list[i].ID;

					var joinableTrip = new TripEntity()
					{
						Joinable = true,
						JoinTripID1 = list[i].ID,
						JoinTripID2 = list[i + 1].ID
					};
					result.Add(list[i]);
					result.Add(joinableTrip);
				}
				else
					result.Add(list[i]);
			}
			// The loop stops one short, so the last trip is always added here and never gets a
			// placeholder after it.
			result.Add(list[list.Count - 1]);
			return result;
        }

		/// <summary>
		/// Merges the later trip into the earlier one and deletes the later one. The earlier trip's
		/// end becomes a waypoint between the two.
		/// </summary>
		public bool JoinTrips(string tripId1, string tripId2)
        {
			try
			{
				var trip1 = this.GetTripByID(tripId1);
				var trip2 = this.GetTripByID(tripId2);

				//swap
				if (trip1.StartTime.CompareTo(trip2.StartTime) > 0)
                {
					var tempTrip = trip1;
					trip1 = trip2;
					trip2 = tempTrip;
                }

				// The name list is built from trip1's waypoints, then trip1's end name, then
				// trip2's waypoints, joined with "|". With no trip1 waypoints, an end name P and a
				// trip2 waypoint Q, the result is "P|Q".
				var locNames = new List<string>();
				if (!string.IsNullOrEmpty(trip1.WaypointName))
					locNames.Add(trip1.WaypointName);
				locNames.Add(trip1.EndLocationName);
                if (!string.IsNullOrEmpty(trip2.WaypointName))
                    locNames.Add(trip2.WaypointName);
                trip1.WaypointName = string.Join("|", locNames);

				var locCoords = new List<string>();
				if (!string.IsNullOrEmpty(trip1.WaypointCoordinate))
					locCoords.Add(trip1.WaypointCoordinate);
				// Coordinates are written as "lat,lng" with Lang.NFI, so the decimal separator
				// does not clash with the comma between them.
				locCoords.Add($"{trip1.EndLatitude.ToString(Lang.NFI)},{trip1.EndLongitude.ToString(Lang.NFI)}");
                if (!string.IsNullOrEmpty(trip2.WaypointCoordinate))
                    locCoords.Add(trip2.WaypointCoordinate);
                trip1.WaypointCoordinate = string.Join("|", locCoords);

                trip1.Distance += trip2.Distance;
				trip1.SnappedDistance += trip2.SnappedDistance;
				trip1.EndTime = trip2.EndTime;
				trip1.EndLatitude = trip2.EndLatitude;
				trip1.EndLongitude = trip2.EndLongitude;
				trip1.EndLocationName = trip2.EndLocationName;
				// The ";" is always added, even when one side has no snapped points.
				trip1.SnappedPoints = trip1.SnappedPoints + ";" + trip2.SnappedPoints;
                // The merged trip counts as a round trip when its new end lies within
                // VeryCloseMeter of its start.
                if (this.IsVeryClose(trip1.StartLatitude, trip1.StartLongitude, trip1.EndLatitude, trip1.EndLongitude))
                {
                    trip1.RoundTrip = true;
                }
				else
					trip1.RoundTrip = false;

				// Moving points, matching samples, deleting trip2 and saving trip1 run in one
				// transaction. The ReplaceSampleTrip call inside FindSampleTrip is rolled back
				// with the rest on failure.
				DbController.BeginTransaction();
				DbController.db.Execute("UPDATE LocationStore SET TripID = ? WHERE TripID = ?", trip1.ID, trip2.ID);
				this.FindSampleTrip(trip1);
				// Set after FindSampleTrip, so any type copied from a matching sample is replaced
				// by Unknown.
				trip1.TripType = (int)TripType.Unknown;
				DbController.db.Delete<TripEntity>(trip2.ID);
				this.UpdateTrip(trip1);
				DbController.Commit();
				return true;
			}
			catch (Exception ex)
            {
				DbController.Rollback();
				Popup.Error(ex);
				return false;
			}
		}

		/// <summary>
		/// The box query narrows both endpoints and sorts newest first. The first row with both
		/// ends within VeryCloseMeter is returned, or null when none qualifies.
		/// </summary>
		public TripEntity FindSameTrip(double startLat, double startLng, double endLat, double endLng)
        {
			var query = "SELECT * FROM TripStore WHERE StartLatitude > ? AND StartLatitude < ? AND StartLongitude > ? AND StartLongitude < ? " +
				"AND EndLatitude > ? AND EndLatitude < ? AND EndLongitude > ? AND EndLongitude < ? ORDER BY StartTime DESC";
			var args = new object[]
			{
				startLat - LocationRegion, startLat + LocationRegion, startLng - LocationRegion, startLng + LocationRegion,
				endLat - LocationRegion, endLat + LocationRegion, endLng - LocationRegion, endLng + LocationRegion
			};
			var list = DbController.db.Query<TripEntity>(query, args);
			foreach(var t in list)
            {
				if (IsVeryClose(startLat, startLng, t.StartLatitude, t.StartLongitude, false) && IsVeryClose(endLat, endLng, t.EndLatitude, t.EndLongitude, false))
					return t;
            }
			return null;
		}

		/// <summary>
		/// Matches a trip when either its start or its end falls inside the box. There is no meter
		/// check here, so callers must refine the result, as UpdateLocationNameManually does.
		/// </summary>
		public List<TripEntity> GetTripByCloseLocation(double lat, double lng)
		{
			var query = "SELECT * FROM TripStore WHERE (IsManual IS NULL OR IsManual = FALSE) AND (ExpenseID = 0 OR ExpenseID IS NULL) " +
				"AND ((StartLatitude > ? AND StartLatitude < ? AND StartLongitude > ? AND StartLongitude < ?) " +
				"OR (EndLatitude > ? AND EndLatitude < ? AND EndLongitude > ? AND EndLongitude < ?))";
			var args = new object[]
			{
				lat - LocationRegion, lat + LocationRegion, lng - LocationRegion, lng + LocationRegion,
				lat - LocationRegion, lat + LocationRegion, lng - LocationRegion, lng + LocationRegion
			};
			var list = DbController.db.Query<TripEntity>(query, args);
			return list;
		}

		public void ReplaceSampleTrip(string newTripId, string oldTripId)
        {
			// Repoints every trip that named the old sample, including the old sample itself if it
			// pointed to itself.
			DbController.db.Execute("UPDATE TripStore SET SampleID = ? WHERE SampleID = ?", newTripId, oldTripId);
		}

		#endregion

		#region LocationName

		/// <summary>
		/// Returns saved places inside the box, most recently touched first. Callers apply the
		/// meter threshold themselves.
		/// </summary>
		public List<LocationNameEntity> GetCloseLocation(double lat, double lng)
        {
            var query = "SELECT * FROM LocationNameStore WHERE Latitude > ? AND Latitude < ? AND Longitude > ? AND Longitude < ? ORDER BY SystemTime DESC";
            var list = DbController.db.Query<LocationNameEntity>(query, lat - LocationRegion, lat + LocationRegion, lng - LocationRegion, lng + LocationRegion);
			return list;
		}

		/// <summary>
		/// Always inserts a new row with a fresh GUID. Naming the same spot twice stores two
		/// entries.
		/// </summary>
		public void AddLocationName(double lat, double lng, string name)
        {
			var newLog = new LocationNameEntity()
			{
				ID = Guid.NewGuid().ToString(),
				Latitude = lat,
				Longitude = lng,
				Name = name,
				SystemTime = DateTime.UtcNow
			};
			DbController.db.Insert(newLog);
		}

		public void UpdateLocationName(LocationNameEntity loc)
        {
			DbController.db.Update(loc);
        }

		/// <summary>
		/// Returns up to top names, most recently touched first. On error it shows the exception
		/// and returns null, which callers must handle.
		/// </summary>
		public List<LocationNameEntity> GetRecentLocation(int top = 10)
        {
			try
			{
				return DbController.db.Table<LocationNameEntity>().OrderByDescending(w => w.SystemTime).Take(top).ToList();
			}
			catch (Exception ex)
			{
				Popup.Error(ex);
				return null;
			}
		}

		/// <summary>
		/// Detaches points before deleting the trips, so no point is left referring to a missing
		/// trip. Points marked "0" are cleared too and become unassigned again.
		/// </summary>
		public void ResetTrip()
        {
			DbController.db.Execute("UPDATE LocationStore SET TripID=null WHERE TripID is not null");
			DbController.db.Execute("Delete from TripStore");
		}

		#endregion

		#region Trip Category

		/// <summary>
		/// Personal trips are saved and returned at once. Expense trips use the session's default
		/// mileage category when it is positive, and otherwise ask the user. Any other trip type
		/// does nothing and never calls the callback. Because the method is async void, this try
		/// block is where failures after an await are handled; they are reported through a popup
		/// and a null callback.
		/// </summary>
		public async void CategorizeTrip(TripEntity trip, TripType tripType, Action<List<TripEntity>> callback)
        {
			try
			{
				//Predicted Personal
				if (tripType == TripType.Personal)
				{
					trip.TripType = (int)tripType;
					this.UpdateTrip(trip);
					callback(new List<TripEntity>() { trip });
				}

				//Predicted Expense
				else if (tripType == TripType.Expense)
				{
					//No Default Mileage Category
					if (Session.DefaultMileageCategory <= 0)
					{
						var controller = new ExpenseController();
						var categoryList = await controller.GetCategoryListForMileage();
						if (categoryList?.Count > 0)
						{
							//select show route tool category
							var rTC = categoryList.Where(w => w.ShowRouteTool).ToList();
							if(rTC?.Count == 1)
                            {
								UpdateRouteFileAndCreateExpense(trip, -1, rTC[0].ID, callback);
								return;
							}
							else if (rTC?.Count > 1)
								categoryList = rTC;

							//more than one category allow to add distance
							var actionList = new PopupAction[categoryList.Count];
							for (var i = 0; i < categoryList.Count; i++)
							{
								actionList[i] = Popup.AlertAction(categoryList[i].CategoryTitle, categoryList[i].ID, categoryId =>
									UpdateRouteFileAndCreateExpense(trip, -1, categoryId, callback)
								);
							}
							Popup.Action(Lang.Text("m_538"), actionList, Popup.AlertAction(Lang.Text("m_061"), () =>
							{
								callback?.Invoke(null);
							}, null, ActionStyle.Cancel));
						}
						else
						{
							// With no mileage category available, the user is alerted and the
							// callback receives null.
							Popup.Alert(Lang.Text("m_539"));
							callback?.Invoke(null);
						}
					}
					//use default category
					else
						UpdateRouteFileAndCreateExpense(trip, -1, Session.DefaultMileageCategory, callback);
				}
			}
			catch (Exception ex)
            {
				Popup.Error(ex);
				callback?.Invoke(null);
            }
		}

		/// <summary>
		/// A reportId of -1 means no report has been picked yet. In that case the method fetches
		/// recent reports and calls itself again with a real ID: the user's choice when there are
		/// several, the only one when there is one, or 0 when there are none. From the second call
		/// on, it marks the trip, creates the expense and uploads the route file.
		/// </summary>
		private async void UpdateRouteFileAndCreateExpense(TripEntity trip, long reportId, long categoryId, Action<List<TripEntity>> callback)
        {
			//select report
			if (reportId == -1)
			{ 
				var reportController = new ReportController();
				var reportList = await reportController.GetRecentReport(Session.UserID);
				if (reportList?.Count > 0)
				{
					//more than one report
					if (reportList.Count > 1)
					{
						var actionList = new PopupAction[reportList.Count];
						for (var i = 0; i < reportList.Count; i++)
						{
							actionList[i] = Popup.AlertAction(reportList[i].ReportTitle2, reportList[i].ID, selectedReportId =>
							{
								UpdateRouteFileAndCreateExpense(trip, selectedReportId, categoryId, callback);
							});
						}
						Popup.Action(Lang.Text("m_202"), actionList, Popup.AlertAction(Lang.Text("m_061"), () =>
						{
							callback?.Invoke(null);
						}, null, ActionStyle.Cancel));
					}
					else //only one active report
                    {
						UpdateRouteFileAndCreateExpense(trip, reportList[0].ID, categoryId, callback);
					}
				}
				else //wallet
                {
					UpdateRouteFileAndCreateExpense(trip, 0, categoryId, callback);
				}
				return;
			}

			//update route file
			trip.FileID = -1;
			this.UpdateTrip(trip);
			callback?.Invoke(new List<TripEntity> { trip });
			var floatMessage = FloatMessage.AddMessage(Lang.Text("m_540"), seconds: 0, noSpinner: true);

			//create expense
			var controller = new ExpenseController();
			var expenseId = await controller.AddExpense(trip, reportId, categoryId);
			// The new ExpenseID is saved by whichever UpdateTrip runs in the upload callback. A
			// failed upload or failed expense resets FileID to 0, which returns the trip to the
			// unknown list.
			if (expenseId > 0)
			{
				trip.ExpenseID = expenseId;
				this.UploadRouteFile(trip, fileId =>
				{
					if(fileId > 0)
                    {
						trip.FileID = fileId;
						trip.TripType = (int)TripType.Expense;
						this.UpdateTrip(trip);
						floatMessage.UpdateText(Lang.Text("m_541"), 3);
					}
					else
					{
						trip.FileID = 0;
						this.UpdateTrip(trip);
						floatMessage.UpdateText(Lang.Text("m_542"), 3, true);
					}
				});
			}
            else
            {
				trip.FileID = 0;
				this.UpdateTrip(trip);
				floatMessage.UpdateText(Lang.Text("m_542"), 3, true);
			}
		}

		#endregion

		#region Other

		/// <summary>
		/// Calls completed immediately with the existing ID when the trip already has a positive
		/// FileID; the in-progress value -1 does not skip the upload. Otherwise it posts the route
		/// text, ASCII-encoded, to an upload URL bound to the trip's expense. An error or
		/// cancellation in the completion handler gives completed(0).
		/// </summary>
		public async void UploadRouteFile(TripEntity trip, Action<long> completed)
        {
			//already uploaded before
            if (trip.FileID > 0)
            {
                completed(trip.FileID);
                return;
            }

            var emService = new MainService();
            string uploadUrl = await emService.emGet_FileUploadURL_BindExpense(trip.ExpenseID);
            var url = uploadUrl + "&ReturnFileID=1&Filename=routeinfo.route";
            using var client = new WebClient();
            try
            {
                client.UploadDataAsync(new Uri(Uri.EscapeUriString(url)), System.Text.Encoding.ASCII.GetBytes(new RouteFileEntity(trip).GetRouteFileString()));
                client.UploadDataCompleted += (s, e) =>
                {
                    if (e.Error != null || e.Cancelled)
                    {
                        completed(0);
                        return;
                    }
                    var responseString = System.Text.Encoding.UTF8.GetString(e.Result);
                    System.Console.WriteLine(responseString);
                    if (responseString.StartsWith("OK"))
                    {
                        // The ID is taken as the text after the first "=" in a reply that begins
                        // with "OK". Any other reply invokes completed with 0.
                        var fileId = responseString.Split('=')[1];
                        completed(long.Parse(fileId));
                    }
                    else
                        completed(0);
                };
            }
            catch (Exception ex)
            {
                Popup.Error(ex);
            }
        }

		/// <summary>
		/// Deletes the receipt's previous file, then uploads the new route text. A receipt with a
		/// ReportID is deleted from that report and uploaded against its expense; one without is
		/// deleted from the wallet and uploaded to the wallet URL. On an upload error, or a reply
		/// not starting with "OK", completed is not called. The loading indicator is hidden in both
		/// the handler and the catch.
		/// </summary>
		public async void UpdateRouteFile(RouteFileEntity route, ReceiptEntity receipt, Action<long> completed, Loading loading = null)
        {
            loading?.Show();
            var emService = new MainService();
            using var client = new WebClient();
            try
            {
                //delete previous file
                var uploadURL = "";
                if (receipt.ReportID.HasValue)
                {
                    await emService.emFile_Delete(receipt.ReportID.Value, receipt.ID.ToString(), false);
                    uploadURL = await emService.emGet_FileUploadURL_BindExpense(receipt.ExpenseID.Value);
                }
                else
                {
                    await emService.emFile_Delete_Wallet(Session.UserID, receipt.ID.ToString());
                    uploadURL = await emService.emGet_WalletUploadURL(Session.UserID);
                }

                //upload string
                var url = uploadURL + "&ReturnFileID=1&Filename=routeinfo.route";
                client.UploadDataAsync(new Uri(Uri.EscapeUriString(url)), System.Text.Encoding.ASCII.GetBytes(route.GetRouteFileString()));
                client.UploadDataCompleted += (s, e) =>
                {
                    loading?.Hide();
                    if (e.Error != null)
                    {
                        Popup.Error(e.Error);
                        return;
                    }
                    var responseString = System.Text.Encoding.UTF8.GetString(e.Result);
                    System.Console.WriteLine(responseString);
                    if (responseString.StartsWith("OK"))
                    {
                        var fileId = responseString.Split('=')[1];
                        completed(long.Parse(fileId));
                    }
                };
            }
            catch (Exception ex)
            {
                loading?.Hide();
                Popup.Error(ex);
            }
        }

		/// <summary>
		/// Returns (null, 0) for a null list, fewer than two points, or exactly two identical
		/// points. The first point is the origin and the last is the destination. Points in between
		/// become "via:" waypoints. Errors are logged with the URL and shown as an alert.
		/// </summary>
		public async System.Threading.Tasks.Task<(string polyLines, double distance)> RequestDirections(List<CoordinateEntity> list, DateTime? departureDate = null)
        {
			var url = "";
			try
			{
				if (list == null)
					return (null, 0);
				if (list.Count <= 2)
                {
					if (list.Count< 2 || (list[0].Latitude == list[1].Latitude && list[0].Longitude == list[1].Longitude))
						return (null, 0);
                }

				var urlBase = "origin=" + list[0].Latitude.ToString(Lang.NFI) + "," + list[0].Longitude.ToString(Lang.NFI) 
					+ "&destination=" + list[list.Count - 1].Latitude.ToString(Lang.NFI) + "," + list[list.Count - 1].Longitude.ToString(Lang.NFI);

				url = urlBase;
				var waypoints = "";
				for (var i = 1; i < list.Count - 1; i++)
				{
					// Three points produce one waypoint, "via:lat,lng|". With exactly two points
					// the loop does not run and waypoints stays empty.
					waypoints += "via:" + list[i].Latitude.ToString(Lang.NFI) + "," + list[i].Longitude.ToString(Lang.NFI) + "|";
				}
				if (waypoints.EndsWith("|"))
                {
					// Drops the trailing "|", then percent-encodes "," as %2C and "|" as %7C for
					// the query string.
					waypoints = waypoints[..^1].Replace(",", "%2C").Replace("|", "%7C");
                }

				if(waypoints != "")
					url += "&waypoints=" + waypoints;

				var emService = new MainService();
				DbController.AddLog(url);
				var response = await emService.mtGetGoogleDirection(url);
				if (!string.IsNullOrEmpty(response))
				{
					var json = Newtonsoft.Json.Linq.JObject.Parse(response);
					var status = (string)json["status"];
					// A ZERO_RESULTS status with waypoints present triggers one retry with the
					// "via:" prefixes removed. The encoded separators survive, because only the
					// prefix text is replaced.
					if (!string.IsNullOrWhiteSpace(status) && status == "ZERO_RESULTS" && list.Count > 2)
					{
                        url = urlBase + "&waypoints=" + waypoints.Replace("via:", "");
                        response = await emService.mtGetGoogleDirection(url);
                        json = Newtonsoft.Json.Linq.JObject.Parse(response);
                    }

                    //polyline
                    var polyline = (string)json.SelectToken("routes[0].overview_polyline.points");
                    //distance
                    var legs = (Newtonsoft.Json.Linq.JArray)json.SelectToken("routes[0].legs");
                    double distance = 0;
                    foreach (var leg in legs)
                    {
                        // The total is the sum of each leg's distance.value across the first
                        // route's legs.
                        distance += (double)leg.SelectToken("distance.value");
                    }
                    return (polyline, distance);
                }
			}
			catch (Exception ex)
			{
                DbController.AddError(ex, null, url);
                Popup.Alert(ex.Message);
            }
			return (null, 0);
        }

		#endregion
	}
}
