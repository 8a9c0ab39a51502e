/*
 * Looks up localized text from the app's Android string resources, by resource name through
 * reflection on Resource.String or by resource id. It also formats dates, times, durations, file
 * sizes and distance units for display. The date and time formatters hand the value to Java date
 * formatting with GetCurrentLocale, which follows Session.LanguageID when it is set and the device
 * locale otherwise. SetCurrentLanguage writes that session value, and GetDeviceLanguageID suggests
 * a first value, limited to the keys of Constant.LanguageDic. Lookup failures are logged through
 * DbController instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using SharedCode.Entity;
using System.Globalization;
using SharedCode.Controller;
using System.Linq;
using ObviLin.Droid;

using Android.OS;
using Android.Animation;
using Android.Views;
using Android.Widget;
using Android.Runtime;
using Android.Text;
using Android.Text.Style;
using Android.Content.PM;
using Android.Content;
using Android.App;

namespace SharedCode
{
    public static class Lang
	{

		/// <summary>
		/// Number format that differs from the defaults only in its "." currency decimal separator.
		/// </summary>
		public static NumberFormatInfo NFI;

        // String resource ids, for calls that take a resource id.
        public static int DONE => Resource.String.done;
        public static int CANCEL => Resource.String.cancel;
        public static int CHANGE_NOT_SAVE_WARNING => Resource.String.change_not_save_warning;
        public static int PLAID_AUTOEXPENSE_WARNING => Resource.String.plaid_autoexpense_warning;
        public static int M_303 => Resource.String.m_303;
        public static int M_321 => Resource.String.m_321;
        public static int M_341 => Resource.String.m_341;
        public static int M_699 => Resource.String.m_699;
        public static int M_702 => Resource.String.m_702;
        public static int M_705 => Resource.String.m_705;
        public static int M_706 => Resource.String.m_706;
        public static int M_709 => Resource.String.m_709;
        public static int M_710 => Resource.String.m_710;
        public static int M_712 => Resource.String.m_712;

        // String resource names, kept in tables and turned into text later with Text(key).
        public const string CamQuality1_Text = "CamQuality1_Text";
        public const string CamQuality1_DescText = "CamQuality1_DescText";
        public const string CamQuality2_Text = "CamQuality2_Text";
        public const string CamQuality2_DescText = "CamQuality2_DescText";
        public const string CamQuality3_Text = "CamQuality3_Text";
        public const string CamQuality3_DescText = "CamQuality3_DescText";
        public const string DistanceUnitMetricLong = "m_528";
        public const string DistanceUnitImperialLong = "m_529";

        static Lang()
        {
            NFI = new NumberFormatInfo();
            NFI.CurrencyDecimalSeparator = ".";
        }

        public static void SetLanguage(string languageId)
        {
        }

        public static string GetDeviceLanguageID()
        {
            var lId = "";
            // From BuildVersionCodes.N on, Android exposes a list of locales and the first one is
            // the preferred one; older versions have a single Locale.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.N)
            {
                lId = Android.Content.Res.Resources.System.Configuration.Locales.Get(0) + "";
            }
            else
            {
                lId = Android.Content.Res.Resources.System.Configuration.Locale + "";
            }

			// The locale's string form joins language and country with '_'. "fr_CA" is the only
			// one that keeps its country, as "fr-CA"; any other is cut to its language, so "de_DE"
			// becomes "de". The result is returned only if Constant.LanguageDic has it, and "en"
			// otherwise.
			if (lId == "fr_CA")
			{
				lId = "fr-CA";
			}
			else
			{
				lId = lId.Split("_")[0];
			}

            if (Constant.LanguageDic.ContainsKey(lId))
            {
                return lId;
            }

            return "en";
        }

        public static void SetCurrentLanguage(string languageId)
        {
            try
            {
                // Later formatting calls pick up the new value through GetCurrentLocale. A failure
                // is logged together with the id instead of being thrown.
                Session.LanguageID = languageId;
            }
            catch (Exception ex)
            {
                DbController.AddError(string.Format("SetCurrentLanguage - languageId[{0}] - {1}", languageId, ex));
            }
        }

        public static string Text(string key, params object[] arr)
        {
            try
            {
                // Turns the name into an id by reading the static field of the same name on
                // Resource.String. For an unknown name GetField returns null and the read throws;
                // the catch logs it and returns "".
                var type = typeof(global::ObviLin.Droid.Resource.String);
                var fieldInfo = type.GetField(key);
                int resId = (int)fieldInfo.GetValue(null);
                var rStr = global::Xamarin.Essentials.Platform.AppContext.Resources.GetText(resId);
                // A resource with empty text returns the key itself, so the caller sees the name
                // and not a blank.
                if (rStr == "")
                {
                    return key;
                }
                // string.Format runs only when arguments are given, so text with literal braces
                // comes back unchanged when there are none.
                if (arr.Length > 0)
                {
                    return string.Format(rStr, arr);
                }
                else
                {
                    return rStr;
                }
            }
            catch (Exception ex)
            {
                DbController.AddError(ex);
                DbController.AddError("Lang.Text(" + key + ")");
            }

            return "";
        }
        
        /// <summary>
        /// The text of the string resource named key, or fallback when there is none.
        /// </summary>
        public static string Get(string key, string fallback)
        {
            // Text returns "" only when the lookup or formatting threw, because empty resource
            // text yields the key. So the fallback covers unknown names, not empty strings.
            var text = Text(key);
            return text == "" ? fallback : text;
        }

        public static string Text(int key, params object[] arr)
        {
            try
            {
                // Uses MainApplication.CurrentContext. When that is null or the text is empty, the
                // id is returned as decimal digits.
                var Str = MainApplication.CurrentContext?.Resources.GetText(key);
                if (string.IsNullOrEmpty(Str))
                {
                    return key + "";
                }
                if (arr.Length > 0)
                {
                    return string.Format(Str, arr);
                }
                else
                {
                    return Str;
                }
            }
            catch (Exception ex)
            {
                DbController.AddError(ex);
                DbController.AddError(string.Format("Error Text - {0}", key));
            }

            return "";
        }

        public static SpannableString SpannableText(int key, Android.Graphics.Color color, int font, Android.Graphics.Color colorRange, int fontRange,
                                                    bool bold, params object[] arr)
        {
            // Formats first and then removes the <b> and </b> markers, recording where each marked
            // run lands in the stripped text; "</ b>" is changed to "</b>" first. Example: "Pay
            // <b>5</b> now" splits into "Pay " and "5</b> now", which gives "Pay 5 now" with the
            // range [4,5].
            string Str = SharedCode.Lang.Text(key, arr);
            Str = Str.Replace("</ b>", "</b>");
            var boldRange = new List<int[]>();
            var fullStr = "";
            foreach (var part in Str.Split("<b>"))
            {
                if (part.IndexOf("</b>") >= 0)
                {
                    var insideStr = part.Split("</b>");
                    boldRange.Add(new int[] {fullStr.Length, fullStr.Length + insideStr[0].Length});
                    fullStr += insideStr[0];
                    fullStr += insideStr[1];
                }
                else
                {
                    fullStr += part;
                }
            }

            var sStr = new SpannableString(fullStr);
            // The base color and size cover the whole text. The marked ranges then get colorRange
            // and fontRange on top, plus bold when asked. The true flag on AbsoluteSizeSpan makes
            // both sizes dip.
            sStr.SetSpan(new ForegroundColorSpan(color), 0, fullStr.Length, SpanTypes.ExclusiveExclusive);
            sStr.SetSpan(new AbsoluteSizeSpan(font, true), 0, fullStr.Length, SpanTypes.ExclusiveExclusive);
            foreach (var range in boldRange)
            {
                sStr.SetSpan(new ForegroundColorSpan(colorRange), range[0], range[1], SpanTypes.ExclusiveExclusive);
                sStr.SetSpan(new AbsoluteSizeSpan(fontRange, true), range[0], range[1], SpanTypes.ExclusiveExclusive);
                if (bold)
                {
                    sStr.SetSpan(new StyleSpan(Android.Graphics.TypefaceStyle.Bold), range[0], range[1], SpanTypes.ExclusiveExclusive);
                }
            }

            return sStr;
        }
        
        public static string TranslateStatus(string s)
        {
            // Known status strings must match exactly to get their resource; any unknown status is
            // returned unchanged.
            if (s == "Approved")
            {
                return SharedCode.Lang.Text(Resource.String.m_656);
            }
            else if (s == "Edit required")
            {
                return SharedCode.Lang.Text(Resource.String.m_1048);
            }
            else if (s == "Unsubmitted")
            {
                return SharedCode.Lang.Text(Resource.String.m_1049);
            }
            else if (s == "Declined")
            {
                return SharedCode.Lang.Text(Resource.String.m_1050);
            }
            else if (s == "In progress")
            {
                return SharedCode.Lang.Text(Resource.String.m_1051);
            }
            else if (s == "Requires your attention")
            {
                return SharedCode.Lang.Text(Resource.String.m_1052);
            }
            else if (s == "Approved & Reconciled")
            {
                return SharedCode.Lang.Text(Resource.String.m_1053);
            }
            else if (s == "Pending final review")
            {
                return SharedCode.Lang.Text(Resource.String.m_1054);
            }
            else if (s.StartsWith("With"))
            {
                // For a status starting with "With", the second space-separated word becomes the
                // format argument; "With manager" passes "manager".
                return SharedCode.Lang.Text(Resource.String.m_1055, s.Split(' ')[1]);
            }
            else
            {
                return s;
            }
        }

        public static string Date(DateTime? date)
        {
            if (date != null)
            {
                // An Unspecified value with a time of day is treated as UTC. An Unspecified
                // midnight stays a plain date and takes the calendar branch below.
                if (date.Value.Kind == DateTimeKind.Unspecified && (date.Value.Hour != 0 || date.Value.Minute != 0 || date.Value.Second != 0))
                {
                    date = DateTime.SpecifyKind(date.Value, DateTimeKind.Utc);
                }
                var dateFormat = Java.Text.DateFormat.GetDateInstance(Java.Text.DateFormat.Long, SharedCode.Lang.GetCurrentLocale());
                string datestr = "";
                if (date.Value.Kind == DateTimeKind.Local)
                {
                    // 621355968000000000 is the tick count of 1970-01-01 UTC. Subtracting it and
                    // dividing by 10000 ticks per millisecond gives the epoch milliseconds that
                    // Java Date expects. Local values are converted to UTC first.
                    datestr = dateFormat.Format(new Java.Util.Date((date.Value.ToUniversalTime().Ticks - 621355968000000000L) / 10000L));
                }
                else
                {
                    if (date.Value.Hour == 0 && date.Value.Minute == 0 && date.Value.Second == 0)
                    {
                        // A midnight value is rebuilt as a calendar date in the device zone, so
                        // the same day shows in every zone. Java months count from 0, hence Month
                        // - 1.
                        var dt = Java.Util.Calendar.Instance;
                        dt.Set(date.Value.Year, date.Value.Month - 1, date.Value.Day);
                        datestr = dateFormat.Format(dt.Time);
                    }
                    else
                    {
                        datestr = dateFormat.Format(new Java.Util.Date((date.Value.Ticks - 621355968000000000L) / 10000L));
                    }
                }

                return datestr;
            }
            return "";
        }

        public static string Time(DateTime date)
        {
            // Unlike Date, this treats every Unspecified value as UTC, midnight included.
            if (date.Kind == DateTimeKind.Unspecified)
            {
                date = DateTime.SpecifyKind(date, DateTimeKind.Utc);
            }

            string datestr;
            if (date.Kind == DateTimeKind.Local)
            {
                // Long date plus short time, with the same epoch-millisecond conversion as Date.
                datestr = Java.Text.DateFormat.GetDateTimeInstance(Java.Text.DateFormat.Long, Java.Text.DateFormat.Short,
                                                               SharedCode.Lang.GetCurrentLocale()).Format(new Java.Util.Date((date.ToUniversalTime().Ticks - 621355968000000000L) / 10000L));
            }
            else
            {
                datestr = Java.Text.DateFormat.GetDateTimeInstance(Java.Text.DateFormat.Long, Java.Text.DateFormat.Short,
                                                               SharedCode.Lang.GetCurrentLocale()).Format(new Java.Util.Date((date.Ticks - 621355968000000000L) / 10000L));
            }

            return datestr;
        }

        public static string TimeOnly(DateTime date)
        {
            if (date.Kind == DateTimeKind.Unspecified)
            {
                date = DateTime.SpecifyKind(date, DateTimeKind.Utc);
            }

            string timestr;
            if (date.Kind == DateTimeKind.Local)
            {
                // Short time only; a Local value is converted to UTC before the epoch conversion.
                timestr = Java.Text.DateFormat.GetTimeInstance(Java.Text.DateFormat.Short, SharedCode.Lang.GetCurrentLocale()).Format(new Java.Util.Date((date.ToUniversalTime().Ticks - 621355968000000000L) / 10000L));
            }
            else
            {
                timestr = Java.Text.DateFormat.GetTimeInstance(Java.Text.DateFormat.Short, SharedCode.Lang.GetCurrentLocale()).Format(new Java.Util.Date((date.Ticks - 621355968000000000L) / 10000L));
            }

            return timestr;
        }

        public static string ShortMonth(DateTime date)
        {
            // Same Unspecified rule as Date: only values with a time of day become UTC.
            if (date.Kind == DateTimeKind.Unspecified && (date.Hour != 0 || date.Minute != 0 || date.Second != 0))
            {
                date = DateTime.SpecifyKind(date, DateTimeKind.Utc);
            }

            string str;
            if (date.Kind == DateTimeKind.Local)
            {                
                // The "MMM" pattern gives the locale's abbreviated month name.
                str = new Java.Text.SimpleDateFormat("MMM", SharedCode.Lang.GetCurrentLocale()).Format(new Java.Util.Date((date.ToUniversalTime().Ticks - 621355968000000000L) / 10000L));
            }
            else
            {
                str = new Java.Text.SimpleDateFormat("MMM", SharedCode.Lang.GetCurrentLocale()).Format(new Java.Util.Date((date.Ticks - 621355968000000000L) / 10000L));
            }
            return str;
        }

        public static string ShortMonth(int month)
        {
            var now = DateTime.UtcNow;
            // Midnight on day 2, left Unspecified, is formatted as a UTC instant, so a zone offset
            // of less than a day still falls in the same month. A month outside 1 to 12 makes the
            // DateTime constructor throw.
            var d = new DateTime(now.Year, month, 2);
            return ShortMonth(d);
        }
        
        public static string DayOfWeek(DateTime date)
        {
            if (date.Kind == DateTimeKind.Unspecified && (date.Hour != 0 || date.Minute != 0 || date.Second != 0))
            {
                date = DateTime.SpecifyKind(date, DateTimeKind.Utc);
            }

            string str;
            if (date.Kind == DateTimeKind.Local)
            {                
                // The "EEEE" pattern gives the full weekday name.
                str = new Java.Text.SimpleDateFormat("EEEE", SharedCode.Lang.GetCurrentLocale()).Format(new Java.Util.Date((date.ToUniversalTime().Ticks - 621355968000000000L) / 10000L));
            }
            else
            {
                str = new Java.Text.SimpleDateFormat("EEEE", SharedCode.Lang.GetCurrentLocale()).Format(new Java.Util.Date((date.Ticks - 621355968000000000L) / 10000L));
            }

            return str;
        }
        
        public static string TimePeriod(DateTime start, DateTime end)
        {
            var dif = end - start;
            // Fractional seconds are cut off before the rounding in the overload.
            return TimePeriod((int)dif.TotalSeconds);
        }

        public static string TimePeriod(double seconds)
        {
            var str = "";
            // Seconds round up to whole minutes. Below 120 minutes it shows minutes with the m_519
            // text; otherwise it shows hours, rounded up, with m_520. Example: 3700 s is 62
            // minutes, giving "(62 ...)"; 7300 s is 122 minutes, about 2.03 hours, giving "(3
            // ...)".
            var minutes = Math.Ceiling(seconds / 60);

            if (minutes < 120)
            {
                str = string.Format("({0} {1})", (int)Math.Ceiling(minutes), Text("m_519"));
            }
            else
            {
                str = string.Format("({0} {1})", (int)Math.Ceiling(minutes / 60), Text("m_520"));
            }

            return str;
        }

        public static string FileSize(int size)
        {
            string str;
            // Uses steps of 1000, moves to the next unit at 800, and rounds up. Example: 799 gives
            // "799 B", 1500 gives "2 KB", and 800000 gives "1 MB".
            if (size < 800)
            {
                str = string.Format("{0} B", size);
            }
            else if (size >= 800 && size < 800000)
            {
                str = string.Format("{0} KB", Math.Ceiling(size /1000d));
            }
            else
            {
                str = string.Format("{0} MB", Math.Ceiling(size / 1000d / 1000));
            }
            return str;
        }
        
        public static string DistanceUnits(DistanceUnitType type = DistanceUnitType.Unknown, bool fullName = false)
        {
            string str;
            // An explicit Kilometer or Mile wins. Otherwise a Session.DistanceUnit of 2 selects
            // the mile keys and any other value the kilometer keys. fullName picks m_528 or m_529,
            // the same keys as DistanceUnitMetricLong and DistanceUnitImperialLong, over the short
            // drv_ keys.
            switch (type)
            {
                case DistanceUnitType.Kilometer:
                    str = fullName ? Text("m_528") : Text("drv_UnitKm");
                    break;

                case DistanceUnitType.Mile:
                    str = fullName ? Text("m_529") : Text("drv_UnitMi");
                    break;

                default:
                    if (fullName)
                    {
                        str = Session.DistanceUnit == 2 ? Text("m_529") : Text("m_528");
                    }
                    else
                    {
                        str = Session.DistanceUnit == 2 ? Text("drv_UnitMi") : Text("drv_UnitKm");
                    }
                    break;
            }

            return str;
        }

        public static string DistanceUnits(string units)
        {
            // Only an exact, case-sensitive "km" or "mi" is matched; anything else, null included,
            // uses the session default.
            if (!string.IsNullOrEmpty(units) && units == "km")
            {
                return DistanceUnits(DistanceUnitType.Kilometer);
            }
            else if (!string.IsNullOrEmpty(units) && units == "mi")
            {
                return DistanceUnits(DistanceUnitType.Mile);
            }

            return DistanceUnits();
        }
        
        public static string DistanceUnits(bool isMile)
        {
            if (isMile)
            {
                return DistanceUnits(DistanceUnitType.Mile);
            }
            else
            {
                return DistanceUnits(DistanceUnitType.Kilometer);
            }
        }
        
        public static List<LanguageEntity> GetLanguageList()
        {
            var list = new List<LanguageEntity>();
            foreach (var item in Constant.LanguageDic.Values)
            {
                // Writes the translated name onto the entities held in Constant.LanguageDic, so
                // they keep it after the call; the list is then sorted by that name.
                item.LanguageNameTranslated = SharedCode.Lang.Text(item.LanguageNameKey);
                list.Add(item);
            }

            list = list.OrderBy(w => w.LanguageNameTranslated).ToList();

            return list;
        }


        public static Java.Util.Locale GetCurrentLocale()
        {
            // With no session language, the device's first locale is used. Otherwise "fr-CA"
            // becomes Locale("fr", "CA") and "en" becomes Locale("en", "").
            if (string.IsNullOrEmpty(Session.LanguageID))
            {
                if (Build.VERSION.SdkInt >= BuildVersionCodes.N)
                {
                    return Android.Content.Res.Resources.System.Configuration.Locales.Get(0);
                }
                return Android.Content.Res.Resources.System.Configuration.Locale;
            }
            else
            {
                var l = Session.LanguageID.Split("-");
                var locale = new Java.Util.Locale(l[0], l.Length > 1 ? l[1] : "");
                return locale;
            }
        }        
    }
}
