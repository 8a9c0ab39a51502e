/*
 * Stores the app's local data in one shared SQLite connection. It covers saved user accounts,
 * error and log records, place-search history, trips and their recorded locations, and it can pack
 * the database file into a zip for export. Init must run before the other methods so the tables
 * exist. Every method goes through the static db connection, so transactions opened with
 * BeginTransaction cover whatever calls follow on that connection until Commit or Rollback.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Newtonsoft.Json;
using SQLite;
using Xamarin.Essentials;

namespace SharedCode.Controller
{
    static class DbController
    {
        /// <summary>
        /// Opened when the class is first used; the true flag makes sqlite-net store DateTime
        /// values as ticks, which the raw SQL in GetLocationsByDays4Send depends on.
        /// </summary>
        public static readonly SQLiteConnection db = new SQLiteConnection(DbPath, true);
        static string DbPath
        {
            get
            {
                var docFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
                return Path.Combine(docFolder, "expense.db");
            }
        }
        /// <summary>
        /// Returns the path of a fresh zip holding a copy of the database file, or null after
        /// logging the failure through AddError, so callers must check for null.
        /// </summary>
        public static string GetCompressedDbPath()
        {
            try
            {
                string compressedPath = DbPath.Replace("expense.db", "expense.zip");
                // ZipFile.Open in Create mode will not open an existing file, so any earlier
                // archive has to go first.
                if (File.Exists(compressedPath))
                {
                    File.Delete(compressedPath); //remove previous
                }

                using (ZipArchive zArchive = ZipFile.Open(compressedPath, ZipArchiveMode.Create))
                {
                    zArchive.CreateEntryFromFile(DbPath, Path.GetFileName(DbPath), CompressionLevel.Optimal);
                }

                return compressedPath;
            }
            catch (Exception ex)
            {
                AddError(ex);
            }

            return null;
        }
        /// <summary>
        /// These wrappers act on the shared connection, so each BeginTransaction needs a matching
        /// Commit or Rollback.
        /// </summary>
        public static void BeginTransaction()
        {
            db.BeginTransaction();
        }
        public static void Commit()
        {
            db.Commit();
        }
        public static void Rollback()
        {
            db.Rollback();
        } 
        /// <summary>
        /// CreateTable leaves existing tables and their rows in place, so calling this on every
        /// start is harmless.
        /// </summary>
        public static void Init()
        {
            try
            {
                db.CreateTable<UserLocalEntity>();
                db.CreateTable<LocationEntity>();
                db.CreateTable<LocationNameEntity>();
                db.CreateTable<TripEntity>();
                db.CreateTable<ErrorEntity>();
                db.CreateTable<LoggingEntity>();
                db.CreateTable<SearchHistoryEntity>();
            }
            catch (Exception ex)
            {
                // Failures only reach the console, since AddError needs the ErrorEntity table this
                // method creates.
                Console.WriteLine(ex.Message);
            }
        } 

        #region UserLocal
        public static void InsertUserLocal(string emailAddress, string password, string userName)
        {
            // Clears any earlier row and secure-storage password for this address, so saving the
            // same address again replaces it rather than duplicating it.
            DeleteUserLocal(emailAddress);
            // The password is kept in secure storage, not in this database, which is also zipped
            // for export.
            UserLocalEntity entity = new UserLocalEntity
            {
                EmailAddress = emailAddress,
                UserName = userName
            };
            db.InsertOrReplace(entity);
            // Blocks until the value is written; a null password is stored as an empty string.
            SecureStorage.SetAsync("UserLocal_" + emailAddress, password ?? "").GetAwaiter().GetResult();
        }

        public static List<UserLocalEntity> GetUserLocalStore()
        {
            var list = db.Table<UserLocalEntity>()?.OrderBy(v => v.UserName).ThenBy(v => v.EmailAddress).ToList();
            // Each password comes from secure storage under "UserLocal_" plus the address, and the
            // column value is kept only when nothing is stored there.
            list?.ForEach(v => v.Password = SecureStorage.GetAsync("UserLocal_" + v.EmailAddress).GetAwaiter().GetResult() ?? v.Password);
            return list;
        }

        public static void DeleteUserLocal(string emailAddress)
        {
            // Delete matches on the primary key, so only EmailAddress needs to be set.
            UserLocalEntity entity = new UserLocalEntity();
            entity.EmailAddress = emailAddress;
            db.Delete(entity);
            SecureStorage.Remove("UserLocal_" + emailAddress);
        }
        #endregion

        #region log
        public static void AddLog(string log)
        {
            LoggingEntity entity = new LoggingEntity
            {
                ID = Guid.NewGuid().ToString(),
                SystemTime = DateTime.UtcNow,
                Log = log
            };
            db.Insert(entity);
        }
        public static void AddError(Exception ex, string url = null, string requestMessage = null, string responseMessage = null, string functionName = null, bool crashed = false)
        {
            // Timeouts are dropped unless they caused a crash, so they never reach the error
            // table.
            if (!crashed &&
                ex is TimeoutException)
            {
                //ignore all time out
                return;
            }
            ErrorEntity entity = new ErrorEntity();
            entity.ID = Guid.NewGuid().ToString();
            entity.SystemTime = DateTime.UtcNow;
            // A crashed InvalidOperationException with message "x" gives "[Crashed]
            // System.InvalidOperationException : x".
            entity.ErrorMessage = $"{(crashed ? "[Crashed] " : "")}{ex.GetType()} : {ex.Message}";
            entity.StackTrace = ex.StackTrace;
            entity.Url = url;
            entity.RequestMessage = requestMessage;
            entity.ResponseMessage = responseMessage;
            entity.FunctionName = functionName;
            entity.AppVersion = Tools.GetAppVersion();
            // Only the first inner exception is appended; deeper ones are not recorded.
            if (ex.InnerException != null)
            {
                entity.ErrorMessage += " : " + ex.InnerException.Message;
                entity.StackTrace += "\n\n" + ex.InnerException.StackTrace;
            }

            db.Insert(entity);
        }
        public static void AddError(string errorMessage)
        {
            ErrorEntity entity = new ErrorEntity
            {
                ID = Guid.NewGuid().ToString(),
                SystemTime = DateTime.UtcNow,
                ErrorMessage = errorMessage,
                AppVersion = Tools.GetAppVersion(),
            };
            db.Insert(entity);
        }
        public static List<ErrorEntity> GetErrorList()
        {
            // Only the 30 newest errors are returned.
            return db.Table<ErrorEntity>().OrderByDescending(w => w.SystemTime).Take(30).ToList();
        }
        public static ErrorEntity GetError(string id)
        {
            return db.Get<ErrorEntity>(id);
        }

        public static List<LoggingEntity> GetLogList()
        {
            // Returns every log, oldest first, while GetLogList4Send returns the 40 newest, newest
            // first.
            return db.Table<LoggingEntity>().OrderBy(w => w.SystemTime).ToList();
        }
        public static List<LoggingEntity> GetLogList4Send()
        {
            return db.Table<LoggingEntity>().OrderByDescending(w => w.SystemTime).Take(40).ToList();
        }
        public static void DeleteAllLogs()
        {
            db.DeleteAll<LoggingEntity>();
        }
        public static void DeleteAllLocations()
        {
            db.DeleteAll<LocationEntity>();
        }
        #endregion

        #region search history
        public static List<SearchHistoryEntity> GetSearchHistory(string value = null)
        {
            // With no search text, returns the 10 most recent entries; otherwise returns up to 10
            // whose name or address contains the text, ignoring case.
            if(string.IsNullOrEmpty(value))
            {
                return db.Table<SearchHistoryEntity>().OrderByDescending(w => w.SystemTime).Take(10).ToList();
            }
            value = value.ToLower();
            return db.Table<SearchHistoryEntity>().Where(w => w.Name.ToLower().Contains(value) || w.Address.ToLower().Contains(value)).OrderByDescending(w => w.SystemTime).Take(10).ToList();
        }
        public static void AddSearchHistory(SearchHistoryEntity entity)
        {
            // The caller's entity gets the new timestamp even when an existing row is updated
            // instead.
            entity.SystemTime = DateTime.UtcNow;
            if (string.IsNullOrEmpty(entity.ID))
            {
                // Without an ID, a row for the same PlaceID is reused, so searching a place twice
                // refreshes one entry.
                var exist = db.Table<SearchHistoryEntity>()?.Where(w => w.PlaceID == entity.PlaceID)?.FirstOrDefault();
                if (exist != null)
                {
                    exist.Name = entity.Name;
                    exist.SystemTime = entity.SystemTime;
                    exist.Address = entity.Address;
                    exist.Longitude = entity.Longitude;
                    exist.Latitude = entity.Latitude;
                    db.Update(exist);
                    entity = exist;
                }
                else
                {
                    entity.ID = Guid.NewGuid().ToString();
                    db.Insert(entity);
                }
            }
            else
            {
                db.Update(entity);
            }
        }
        #endregion

        #region trip and location
        public static List<TripEntity> GetTripList4Send()
        {
            // Picks the 40 newest trips not yet marked as sent, treating NULL as not sent.
            return db.Query<TripEntity>("SELECT * FROM TripStore WHERE Sent IS FALSE OR Sent IS NULL ORDER BY StartTime DESC LIMIT 40");
        }

        public static string GetLocationsByTrip4Send(string TripID)
        {
            var arryList = db.Query<LocationEntity>("SELECT * FROM LocationStore WHERE TripID = ? ORDER BY Timestamp", TripID);
            string JsonStr = "";
            foreach (var item in arryList)
            {
                // Each location is followed by a comma and nothing wraps the list, so two
                // locations give "{...},{...}," and none give an empty string.
                JsonStr += Newtonsoft.Json.JsonConvert.SerializeObject(item) + ",";
            }
            return JsonStr;

        }
        public static string GetLocationsByDays4Send(int days)
        {
            // SystemTime ticks are scaled and offset so they compare with strftime('%s'); DATE
            // gives midnight, so days = 7 includes everything since the start of the day seven
            // days back.
            var arryList = db.Query<LocationEntity>($"SELECT * FROM LocationStore WHERE (SystemTime/10000000 - 62135596800) >= CAST(STRFTIME('%s', DATE('now', '-{days} days')) AS BIGINT) ORDER BY SystemTime"); //INSTEAD OF datetime('now', '-7 day') < SystemTime
            // Unlike GetLocationsByTrip4Send, this returns a proper JSON array, "[]" when nothing
            // matches.
            return Newtonsoft.Json.JsonConvert.SerializeObject(arryList);
        }
        #endregion
    }
}
