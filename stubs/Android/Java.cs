// Stand-in for the Java namespaces of Mono.Android (Java.Lang, Java.IO, Java.Text, Java.Util, Javax.Net.Ssl ...).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Java.Lang
{
    /// <summary>The Java class of a .NET type (Class.FromType).</summary>
    public sealed class Class : Object
    {
        Class(System.Type type)
        {
            Type = type;
        }

        public System.Type Type { get; }

        public string Name => Type.FullName;

        public static Class FromType(System.Type type)
        {
            return new Class(type);
        }
    }

    public interface ICharSequence
    {
        string ToString();
    }

    /// <summary>Root of every stand-in Java class. Boxed .NET values travel as Android.Runtime.JavaObject.</summary>
    public class Object : IDisposable
    {
        public Object()
        {
        }

        public override string ToString()
        {
            return GetType().FullName + "@" + GetHashCode().ToString("x");
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        static object Unwrap(Object value)
        {
            if (value is Android.Runtime.JavaObject wrapped)
            {
                return wrapped.Instance;
            }
            return value;
        }

        public static implicit operator Object(string value)
        {
            return value == null ? null : new String(value);
        }

        public static implicit operator Object(bool value)
        {
            return new Android.Runtime.JavaObject(value);
        }

        public static implicit operator Object(int value)
        {
            return new Android.Runtime.JavaObject(value);
        }

        public static explicit operator string(Object value)
        {
            return value?.ToString();
        }

        public static explicit operator bool(Object value)
        {
            return Convert.ToBoolean(Unwrap(value));
        }

        public static explicit operator int(Object value)
        {
            return Convert.ToInt32(Unwrap(value));
        }
    }

    public sealed class String : Object, ICharSequence
    {
        readonly string value;

        public String(string value)
        {
            this.value = value ?? "";
        }

        public override string ToString()
        {
            return value;
        }

        public override bool Equals(object obj)
        {
            return obj is String other && other.value == value;
        }

        public override int GetHashCode()
        {
            return value.GetHashCode();
        }
    }

    public class Throwable : System.Exception
    {
        public Throwable()
        {
        }

        public Throwable(string message) : base(message)
        {
        }
    }

    public class Exception : Throwable
    {
        public Exception()
        {
        }

        public Exception(string message) : base(message)
        {
        }
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public string Name => System.IO.Path.GetFileName(Path);

        public override string ToString()
        {
            return Path;
        }
    }
}

namespace Java.Util
{
    public class Locale : Java.Lang.Object
    {
        public Locale(string language, string country)
        {
            Language = (language ?? "").ToLowerInvariant();
            Country = (country ?? "").ToUpperInvariant();
        }

        /// <summary>
        /// Fixed to en-US here, where Android takes the device locale.
        /// </summary>
        public static Locale Default { get; set; } = new Locale("en", "US");

        public string Language { get; }

        public string Country { get; }

        internal CultureInfo Culture
        {
            get
            {
                try
                {
                    return CultureInfo.GetCultureInfo(Country == "" ? Language : Language + "-" + Country);
                }
                catch (CultureNotFoundException)
                {
                    return CultureInfo.InvariantCulture;
                }
            }
        }

        public override string ToString()
        {
            return Country == "" ? Language : Language + "_" + Country;
        }
    }

    /// <summary>A point in time as milliseconds since 1970-01-01 UTC.</summary>
    public class Date : Java.Lang.Object
    {
        public Date(long time)
        {
            Time = time;
        }

        public long Time { get; }

        internal DateTime ToLocalDateTime()
        {
            return DateTimeOffset.FromUnixTimeMilliseconds(Time).LocalDateTime;
        }

        public override string ToString()
        {
            return ToLocalDateTime().ToString("ddd MMM dd HH:mm:ss yyyy", CultureInfo.InvariantCulture);
        }
    }

    public class Calendar : Java.Lang.Object
    {
        DateTime value = DateTime.Now;

        public static Calendar Instance => new Calendar();

        /// <summary>Month is zero-based as in Java; the time of day is kept.</summary>
        public void Set(int year, int month, int date)
        {
            // A month or day past its range rolls over. Set(y, 1, 31) starts at the first of the
            // second month, adds 30 days and lands in the third month, as lenient Java does.
            value = new DateTime(year, 1, 1, value.Hour, value.Minute, value.Second, value.Millisecond, DateTimeKind.Local)
                .AddMonths(month).AddDays(date - 1);
        }

        public Date Time => new Date(new DateTimeOffset(value).ToUnixTimeMilliseconds());
    }

    public abstract class AbstractMap : Java.Lang.Object
    {
        readonly Dictionary<object, Java.Lang.Object> map = new Dictionary<object, Java.Lang.Object>();

        static object KeyOf(Java.Lang.Object key)
        {
            if (key is Android.Runtime.JavaObject wrapped)
            {
                return wrapped.Instance;
            }
            return key is Java.Lang.String ? key.ToString() : key;
        }

        public virtual Java.Lang.Object Get(Java.Lang.Object key)
        {
            return key != null && map.TryGetValue(KeyOf(key), out var value) ? value : null;
        }

        public virtual Java.Lang.Object Put(Java.Lang.Object key, Java.Lang.Object value)
        {
            var old = Get(key);
            map[KeyOf(key)] = value;
            keys.Remove(key);
            keys.Add(key);
            return old;
        }

        readonly List<Java.Lang.Object> keys = new List<Java.Lang.Object>();

        public virtual ICollection<Java.Lang.Object> KeySet()
        {
            // A copy in the order of each key's latest Put, since Put moves a re-put key to the
            // end; Java's KeySet is a live view, and HashMap keeps no order.
            return keys.ToArray();
        }
    }

    public class HashMap : AbstractMap
    {
        public HashMap()
        {
        }
    }
}

namespace Java.Text
{
    /// <summary>Formats in the device time zone with the locale's .NET culture.</summary>
    public abstract class DateFormat : Java.Lang.Object
    {
        public string Format(Java.Util.Date date)
        {
            return FormatDate(date);
        }

        protected abstract string FormatDate(Java.Util.Date date);

        public const int Full = 0;
        public const int Long = 1;
        public const int Medium = 2;
        public const int Short = 3;

        public static DateFormat GetDateInstance(int style, Java.Util.Locale locale)
        {
            return new StyleDateFormat(style, -1, locale);
        }

        public static DateFormat GetTimeInstance(int style, Java.Util.Locale locale)
        {
            return new StyleDateFormat(-1, style, locale);
        }

        public static DateFormat GetDateTimeInstance(int dateStyle, int timeStyle, Java.Util.Locale locale)
        {
            return new StyleDateFormat(dateStyle, timeStyle, locale);
        }

        sealed class StyleDateFormat : DateFormat
        {
            readonly int dateStyle;
            readonly int timeStyle;
            readonly Java.Util.Locale locale;

            public StyleDateFormat(int dateStyle, int timeStyle, Java.Util.Locale locale)
            {
                this.dateStyle = dateStyle;
                this.timeStyle = timeStyle;
                this.locale = locale ?? Java.Util.Locale.Default;
            }

            /// <summary>
            /// Patterns come from the .NET culture's DateTimeFormatInfo, not from Java's locale
            /// data.
            /// </summary>
            protected override string FormatDate(Java.Util.Date date)
            {
                var culture = locale.Culture;
                var dtf = culture.DateTimeFormat;
                string datePattern = null;
                switch (dateStyle)
                {
                    case Full: datePattern = dtf.LongDatePattern; break;
                    case Long: datePattern = LongPattern(dtf); break;
                    case Medium: datePattern = LongPattern(dtf).Replace("MMMM", "MMM"); break;
                    case Short: datePattern = dtf.ShortDatePattern; break;
                }
                string timePattern = null;
                switch (timeStyle)
                {
                    case Full:
                    case Long: timePattern = dtf.LongTimePattern + " zzz"; break;
                    case Medium: timePattern = dtf.LongTimePattern; break;
                    case Short: timePattern = dtf.ShortTimePattern; break;
                }
                string pattern = datePattern != null && timePattern != null
                    ? datePattern + (locale.Language == "en" ? " 'at' " : " ") + timePattern
                    : datePattern ?? timePattern;
                return date.ToLocalDateTime().ToString(pattern, culture);
            }

            // Java's LONG date has no weekday: "January 5, 2024" in English.
            static string LongPattern(DateTimeFormatInfo dtf)
            {
                var pattern = dtf.LongDatePattern.Replace("dddd", "").Trim(' ', ',', '.').Trim();
                return pattern.Replace("yyyy", "y").Replace("y", "yyyy");
            }
        }
    }

    public class SimpleDateFormat : DateFormat
    {
        readonly string pattern;
        readonly Java.Util.Locale locale;

        public SimpleDateFormat(string pattern, Java.Util.Locale locale)
        {
            this.pattern = pattern;
            this.locale = locale ?? Java.Util.Locale.Default;
        }

        protected override string FormatDate(Java.Util.Date date)
        {
            return date.ToLocalDateTime().ToString(ToNetPattern(pattern), locale.Culture);
        }

        // Turns the Java pattern letters the app uses (y M d E H h m s a) into .NET ones.
        static string ToNetPattern(string javaPattern)
        {
            var sb = new StringBuilder();
            int i = 0;
            while (i < javaPattern.Length)
            {
                char c = javaPattern[i];
                int n = 1;
                while (i + n < javaPattern.Length && javaPattern[i + n] == c)
                {
                    n++;
                }
                switch (c)
                {
                    case 'E': sb.Append(n >= 4 ? "dddd" : "ddd"); break;
                    case 'a': sb.Append("tt"); break;
                    case 'y': sb.Append(n == 2 ? "yy" : "yyyy"); break;
                    case '\'': sb.Append(new string('\'', n)); break;
                    default:
                        // Any other letter, such as z or S, is quoted and printed as itself,
                        // whereas Java's SimpleDateFormat reads it as a zone, a millisecond or
                        // another field.
                        if (char.IsLetter(c) && "MdHhms".IndexOf(c) < 0)
                        {
                            sb.Append('\'').Append(c, n).Append('\'');
                        }
                        else
                        {
                            sb.Append(c, n);
                        }
                        break;
                }
                i += n;
            }
            var result = sb.ToString();
            // A single letter alone would be a .NET standard format, so "%" forces the custom
            // meaning: "d" becomes "%d", the day number.
            return result.Length == 1 ? "%" + result : result;
        }
    }
}

namespace Java.Security
{
    internal class Placeholder
    {
    }
}

namespace Java.Security.Cert
{
    internal class Placeholder
    {
    }
}

namespace Java.Sql
{
    internal class Placeholder
    {
    }
}

namespace Java.Util.Concurrent
{
    internal class Placeholder
    {
    }
}

namespace Javax.Net.Ssl
{
    internal class Placeholder
    {
    }
}
