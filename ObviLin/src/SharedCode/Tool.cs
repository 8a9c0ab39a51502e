/*
 * Static helpers for the Android app: pixel and density-independent unit conversions from the
 * system display metrics, reflection-based filling of objects from DataTable rows by matching
 * column names to property names, a rule-driven property merge between two objects, device and app
 * identification, navigation intents, a great-circle distance, and small string and file helpers.
 * The row mappers chain: CreateListFromTable and CreateDicFromTable build each item through
 * CreateItemFromRow, which delegates to SetItemFromRow. GetDeviceUUID is the only helper that
 * keeps state, a generated id saved in Preferences. CoordinateEntity is a plain latitude and
 * longitude pair.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using System.Net.Mail;
using SharedCode.Entity;
using Android.Content;
using Android.Content.Res;
using Java.Security;
using Java.Security.Cert;
using Javax.Net.Ssl;
using SharedCode.Controller;
using Xamarin.Essentials;
using Android.Util;
using Android.App;
using Android.Views;
using Android.Content.PM;
using Android.Net;
using ObviLin.Droid;
using System.IO;

namespace SharedCode
{
    public static class Tools
    {
        public static float ScreenWidth
        {
            // Screen sizes are read from Resources.System, the system-wide display metrics, and
            // converted to dp on each access.
            get => ConvertPixelToDp(Resources.System.DisplayMetrics.WidthPixels);
        }

        public static float ScreenHeight
        {
            get => ConvertPixelToDp(Resources.System.DisplayMetrics.HeightPixels);
        }

        public static float ConvertPixelToDp(int px)
        {
            // Android treats 160 dpi as the baseline where 1 dp equals 1 px, so the scale is
            // DensityDpi/160; for example 1080 px at 480 dpi divides by 3 to give 360 dp.
            return px / ((float)Resources.System.DisplayMetrics.DensityDpi / 160);
        }

        public static int ConvertDpToPixel(float dp)
        {
            // The cast truncates toward zero: 10.5 dp at 420 dpi is 10.5 × 2.625 = 27.56, returned
            // as 27 px.
            return (int)(dp * ((float)Resources.System.DisplayMetrics.DensityDpi / 160));
        }

        public static float ScreenWidthPixel
        {
            get => Resources.System.DisplayMetrics.WidthPixels;
        }

        public static float ScreenHeightPixel
        {
            get => Resources.System.DisplayMetrics.HeightPixels;
        }

        public static bool IsValidEmail(string email)
        {
            // MailAddress throws on null or malformed input, which the catch turns into false.
            try
            {
                var addr = new MailAddress(email);
                return addr.Address == email;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns an empty list for a null table; otherwise one item per row, in row order.
        /// </summary>
        public static List<T> CreateListFromTable<T>(this DataTable dt) where T : new()
        {
            List<T> list = new List<T>();
            if (dt != null)
            {
                foreach (DataRow row in dt.Rows)
                {
                    // For T of long the first column is unboxed directly, so that column must hold
                    // Int64 values; every other T is filled by property name.
                    if (typeof(T) == typeof(long))
                    {
                        T item = new T();
                        item = (T)row[0];
                        list.Add(item);
                    }
                    else
                    {
                        list.Add(CreateItemFromRow<T>(row));
                    }
                }
            }
            return list;
        }
        public static Dictionary<string, T> CreateDicFromTable<T>(DataTable dt, string key) where T : new()
        {
            Dictionary<string, T> dic = new Dictionary<string, T>();
            if (dt != null)
            {
                // Dictionary.Add throws on a repeated key value, and a DBNull key becomes an empty
                // string through ToString.
                foreach (DataRow row in dt?.Rows)
                {
                    dic.Add(row[key].ToString(), CreateItemFromRow<T>(row));
                }
            }
            return dic;
        }
        public static T CreateItemFromRow<T>(this DataRow row) where T : new()
        {
            var item = new T();
            SetItemFromRow(item, row);
            return item;
        }

        public static void SetItemFromRow<T>(T item, DataRow row) where T : new()
        {
            // Each column is matched to a public instance property of the same case-sensitive
            // name; columns without such a property are skipped.
            foreach (DataColumn c in row.Table.Columns)
            {
                PropertyInfo p = item.GetType().GetProperty(c.ColumnName);
                // DBNull cells are skipped, so the property keeps whatever value it already had.
                if (p != null && row[c] != DBNull.Value)
                {
                    // Converts to the property's type, or to the underlying type for a nullable
                    // one; for example an Int32 cell set into a long? property is converted to
                    // long first.
                    p.SetValue(item, Convert.ChangeType(row[c], Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType), null);
                }
            }
        }

        /// <summary>
        /// Copies a property from 'from' to 'to' only when the values differ and the type's rule
        /// allows it; properties of types not listed are never copied. For long, long?, byte,
        /// DateTime and string the target must hold its default (0, null, MinValue, null) unless
        /// Overwrite is true; int and int? need a 0 or null target even with Overwrite; decimal and
        /// decimal? copy on any difference; bool copies only onto false; CategoryEntity and the two
        /// lists copy only a non-null source onto a null target.
        /// </summary>
        public static void UpdateItemFromItem<T>(T from, T to, bool Overwrite = false) where T : new()
        {
            bool underModified = false;
            var lp = from.GetType().GetProperties();
            foreach (PropertyInfo pFrom in lp)
            {
                underModified = false;
                if (pFrom != null)
                {
                    if (pFrom.PropertyType == typeof(long))
                    {
                        if ((long)pFrom.GetValue(from) != (long)pFrom.GetValue(to))
                        {
                            // For example a target long of 5 and a source of 7 keep 5, unless
                            // Overwrite is true, in which case 7 is copied.
                            if ((long)pFrom.GetValue(to) == 0 || Overwrite)
                                underModified = true;
                        }
                    }
                    else if (pFrom.PropertyType == typeof(long?))
                    {
                        if ((long?)pFrom.GetValue(from) != (long?)pFrom.GetValue(to))
                        {
                            if (!((long?)pFrom.GetValue(to)).HasValue || Overwrite)
                                underModified = true;
                        }
                    }
                    else if (pFrom.PropertyType == typeof(Int32))
                    {
                        if ((Int32)pFrom.GetValue(from) != (Int32)pFrom.GetValue(to))
                        {
                            // Overwrite is not consulted for Int32, so a nonzero target Int32 is
                            // never replaced.
                            if ((Int32)pFrom.GetValue(to) == 0)
                                underModified = true;
                        }
                    }
                    else if (pFrom.PropertyType == typeof(Int32?))
                    {
                        if ((Int32?)pFrom.GetValue(from) != (Int32?)pFrom.GetValue(to))
                        {
                            if (!((Int32?)pFrom.GetValue(to)).HasValue)
                                underModified = true;
                        }
                    }
                    else if (pFrom.PropertyType == typeof(decimal))
                    {
                        if ((decimal)pFrom.GetValue(from) != (decimal)pFrom.GetValue(to))
                        {
                            // Decimals are copied on any difference, whatever the target holds or
                            // Overwrite says.
                            underModified = true;
                        }
                    }
                    else if (pFrom.PropertyType == typeof(decimal?))
                    {
                        if ((decimal?)pFrom.GetValue(from) != (decimal?)pFrom.GetValue(to))
                        {
                            underModified = true;
                        }
                    }
                    else if (pFrom.PropertyType == typeof(byte))
                    {
                        if ((byte)pFrom.GetValue(from) != (byte)pFrom.GetValue(to))
                        {
                            if ((byte)pFrom.GetValue(to) == 0 || Overwrite)
                                underModified = true;
                        }
                    }
                    else if (pFrom.PropertyType == typeof(bool))
                    {
                        if ((bool)pFrom.GetValue(from) != (bool)pFrom.GetValue(to))
                        {
                            // A target already true is never set back to false, since only a false
                            // target accepts the source value.
                            if (!(bool)pFrom.GetValue(to))
                                underModified = true;
                        }
                    }
                    else if (pFrom.PropertyType == typeof(DateTime))
                    {
                        if ((DateTime)pFrom.GetValue(from) != (DateTime)pFrom.GetValue(to))
                        {
                            var dt = (DateTime)pFrom.GetValue(to);
                            if (dt == default(DateTime) || Overwrite)
                                underModified = true;
                        }
                    }
                    else if (pFrom.PropertyType == typeof(string))
                    {
                        if ((string)pFrom.GetValue(from) != (string)pFrom.GetValue(to))
                        {
                            // An empty-string target is not null, so it is kept unless Overwrite
                            // is true.
                            if ((string)pFrom.GetValue(to) == null || Overwrite)
                                underModified = true;
                        }
                    }
                    else if (pFrom.PropertyType == typeof(CategoryEntity))
                    {
                        // Only a missing target reference is filled; an existing target object is
                        // never replaced or merged.
                        if (pFrom.GetValue(from) != null && pFrom.GetValue(to) == null)
                        {
                            underModified = true;
                        }
                    }
                    else if (pFrom.PropertyType == typeof(List<GLCodeEntity>))
                    {
                        if (pFrom.GetValue(from) != null && pFrom.GetValue(to) == null)
                        {
                            underModified = true;
                        }
                    }
                    else if (pFrom.PropertyType == typeof(List<TaxEntity>))
                    {
                        if (pFrom.GetValue(from) != null && pFrom.GetValue(to) == null)
                        {
                            underModified = true;
                        }
                    }

                    if (underModified)
                    {
                        pFrom.SetValue(to, pFrom.GetValue(from));
                    }
                    else
                    {
                        Console.WriteLine();
                    }
                }
            }
        }

        public static string GetDeviceType()
        {
            // Joins manufacturer, model, platform and OS version string with single spaces.
            return $"{Xamarin.Essentials.DeviceInfo.Manufacturer} {Xamarin.Essentials.DeviceInfo.Model} {Xamarin.Essentials.DeviceInfo.Platform} {Xamarin.Essentials.DeviceInfo.VersionString}";

        }

        public static string GetDeviceUUID()
        {
            // The id is generated once and reused from Preferences, so it stays the same until the
            // DeviceUUID preference is removed.
            var dUUID = Preferences.Get("DeviceUUID", string.Empty);
            if (string.IsNullOrEmpty(dUUID))
            {
                dUUID = Guid.NewGuid().ToString();
                Preferences.Set("DeviceUUID", dUUID);
            }

            return dUUID;
        }

        public static string GetAppVersion()
        {
            try
            {
                // VersionName is the user-facing version string from the package info of this app.
                var version = Android.App.Application.Context.PackageManager.GetPackageInfo(Android.App.Application.Context.PackageName, 0).VersionName.ToString();
                return version;
            }
            catch (Exception ex)
            {
                // Any failure is logged through DbController.AddError and reported as an empty
                // string rather than thrown.
                DbController.AddError(ex);
                return "";
            }
        }

        public static void BackToRoot()
        {
            var intent = new Intent(MainApplication.CurrentContext, typeof(LoginPage));
            // NewTask is needed because the activity is started from the application context, and
            // ClearTop finishes any activities above an existing LoginPage in that task.
            intent.AddFlags(ActivityFlags.NewTask | ActivityFlags.ClearTop);
            Xamarin.Essentials.Platform.AppContext.StartActivity(intent);
        }

        public static void GoToSystemSettings()
        {
            // The package: URI opens the system application-details screen for this app's own
            // package.
            MainApplication.CurrentContext.StartActivity(new Intent(Android.Provider.Settings.ActionApplicationDetailsSettings, Android.Net.Uri.Parse("package:" + Android.App.Application.Context.PackageName)));
        }

        public static double HaversineInMeter(double lat1, double long1, double lat2, double long2)
        {

            // convert decimal degrees to radians
            double radius = 6378137;
            // Radius, in meters, that turns the central angle into a distance; inputs are in
            // decimal degrees.
            double rad = Math.PI / 180;
            double changedLong = (long2 - long1) * rad;
            double changedLat = (lat2 - lat1) * rad;
            // haversine formula
            double haversine = Math.Pow(Math.Sin(changedLat / 2), 2) + Math.Cos(lat1 * rad) * Math.Cos(lat2 * rad) * Math.Pow(Math.Sin(changedLong / 2), 2);
            // Worked example: from (0, 0) to (0, 1) the haversine term is sin²(0.008727) ≈
            // 7.615e-5, the central angle ≈ 0.017453 rad, and the result ≈ 111,319 m.
            double halfDegree = 2 * Math.Atan2(Math.Sqrt(haversine), Math.Sqrt(1 - haversine));
            double distanceMeter = radius * halfDegree;
            return distanceMeter;
        }

        public static void RunInMainThread(Action act)
        {
        }

        public static string UppercaseFirstLetter(string val)
        {
            // Null and empty strings are returned unchanged, which also avoids indexing arr[0] on
            // an empty array.
            if (string.IsNullOrEmpty(val))
            {
                return val;
            }
            // The whole string is lowercased first, so "hELLO wORLD" becomes "Hello world", not
            // "HELLO wORLD".
            char[] arr = val.ToLower().ToCharArray();
            arr[0] = char.ToUpper(arr[0]);
            return new string(arr);
        }

        public static string ToBase64String(string filePath)
        {
            using (Stream fs = new FileStream(filePath, FileMode.Open, FileAccess.ReadWrite))
            {
                // The whole file is read into one array sized from the stream length, so memory
                // use grows with the file size; a missing file makes the FileStream constructor
                // throw.
                byte[] imgData = new byte[fs.Length];
                fs.Read(imgData, 0, (int)fs.Length);
                return Convert.ToBase64String(imgData);
            }
        }
    }

    public struct CoordinateEntity
    {
        public double Latitude;
        public double Longitude;

        /// <summary>
        /// The first argument becomes Latitude and the second Longitude.
        /// </summary>
        public CoordinateEntity(double x, double y)
        {
            Latitude = x;
            Longitude = y;
        }
    }

}
