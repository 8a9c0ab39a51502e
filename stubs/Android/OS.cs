// Stand-in for Mono.Android's Android.OS, Android.Runtime, Android (Manifest, Resource), Android.Locations, Android.Net and Android.Provider.
using System;
using System.Collections.Generic;

namespace Android
{
    public sealed class Manifest
    {
        public sealed class Permission
        {
            public const string AccessBackgroundLocation = "android.permission.ACCESS_BACKGROUND_LOCATION";
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
            public const string ActivityRecognition = "android.permission.ACTIVITY_RECOGNITION";
            public const string Camera = "android.permission.CAMERA";
            public const string PostNotifications = "android.permission.POST_NOTIFICATIONS";
        }
    }

    /// <summary>Platform resource ids (android.R), with their platform values.</summary>
    public sealed class Resource
    {
        public sealed class Attribute
        {
            public const int ProgressBarStyleHorizontal = 16842873;
            public const int StateChecked = 16842912;
            public const int StateSelected = 16842913;
        }

        public sealed class Id
        {
            public const int Home = 16908332;
        }

        public sealed class Layout
        {
            public const int SimpleSpinnerDropDownItem = 17367049;
        }
    }
}

namespace Android.OS
{
    /// <summary>A key/value bag; values are kept as given.</summary>
    public sealed class Looper : Java.Lang.Object { public static Looper MainLooper { get; } = new Looper(); }
    public sealed class Bundle : Java.Lang.Object
    {
        readonly Dictionary<string, Java.Lang.Object> values = new Dictionary<string, Java.Lang.Object>();

        public Bundle()
        {
        }

        public Java.Lang.Object Get(string key)
        {
            return key != null && values.TryGetValue(key, out var value) ? value : null;
        }

        public void PutString(string key, string value)
        {
            // A null key throws here, because Dictionary rejects null keys. Android's Bundle
            // accepts a null key.
            values[key] = value;
        }
    }

    public sealed class LocaleList : Java.Lang.Object
    {
        readonly Java.Util.Locale[] locales;

        public LocaleList(params Java.Util.Locale[] list)
        {
            // The array is kept as given. Android's LocaleList throws on a null entry or a
            // repeated locale.
            locales = list;
        }

        public Java.Util.Locale Get(int index)
        {
            return index >= 0 && index < locales.Length ? locales[index] : null;
        }

        public override string ToString()
        {
            return "[" + string.Join(",", (object[])locales) + "]";
        }
    }

    public class Environment : Java.Lang.Object
    {
    }

    public interface IParcelable { }
    public interface IBinder
    {
    }

    public enum BuildVersionCodes
    {
        N = 24,
        O = 26,
        Q = 29,
        UpsideDownCake = 34
    }

    /// <summary>A fixed phone on Android 14.</summary>
    public class Build : Java.Lang.Object
    {
        public static string Manufacturer => "Google";

        public static string Model => "Pixel 7";

        public class VERSION : Java.Lang.Object
        {
            public static BuildVersionCodes SdkInt => BuildVersionCodes.UpsideDownCake;

            public static string Release => "14";
        }
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }

    public enum JniHandleOwnership
    {
        DoNotTransfer = 0,
        TransferLocalRef = 1,
        TransferGlobalRef = 2
    }

    /// <summary>A .NET value carried as a Java object.</summary>
    public sealed class JavaObject : Java.Lang.Object
    {
        public JavaObject(object inst)
        {
            Instance = inst;
        }

        public object Instance { get; }

        public override string ToString()
        {
            return Convert.ToString(Instance, System.Globalization.CultureInfo.InvariantCulture);
        }

        public override bool Equals(object obj)
        {
            return obj is JavaObject other && Equals(other.Instance, Instance);
        }

        public override int GetHashCode()
        {
            return Instance?.GetHashCode() ?? 0;
        }
    }
}

namespace Android.Locations
{
    public class Location : Java.Lang.Object
    {
        public Location(string provider)
        {
            Provider = provider;
        }

        public string Provider { get; }

        public double Latitude { get; set; }

        public double Longitude { get; set; }
        public long Time { get; set; }
        public double Altitude { get; set; }
        public float Bearing { get; set; }
        public float Speed { get; set; }
        /// <summary>
        /// Kept apart from Speed: setting Speed leaves this false here. Android's Location marks
        /// the speed as present once it is set.
        /// </summary>
        public bool HasSpeed { get; set; }
        public float Accuracy { get; set; }
    }

    public class Address : Java.Lang.Object
    {
        public Address(Java.Util.Locale locale)
        {
        }

        public string Locality { get; set; }

        public string SubLocality { get; set; }

        public string Thoroughfare { get; set; }

        public double Latitude { get; set; }

        public double Longitude { get; set; }
    }

    public sealed class Geocoder : Java.Lang.Object
    {
        /// <summary>Answers GetFromLocation(latitude, longitude, maxResults): by default the address of the nearest place the phone knows (Google.Places.PlaceList).</summary>
        public static Func<double, double, int, IList<Address>> Lookup { get; set; } = (lat, lng, max) =>
        {
            var p = Google.Places.PlaceList.Nearest(lat, lng);
            return new List<Address> { new Address(null) { Thoroughfare = p.Thoroughfare, SubLocality = p.SubLocality, Locality = p.Locality, Latitude = p.Latitude, Longitude = p.Longitude } };
        };

        public Geocoder(Android.Content.Context context)
        {
        }

        public IList<Address> GetFromLocation(double latitude, double longitude, int maxResults)
        {
            // With the default Lookup, maxResults is ignored and one address always comes back.
            // Android's Geocoder returns at most maxResults, possibly none, and can throw
            // IOException when its service cannot be reached.
            return Lookup(latitude, longitude, maxResults);
        }
    }
}

namespace Android.Net
{
    /// <summary>Parsed as android.net.Uri does: scheme, authority, path and query; path and query decoded.</summary>
    public abstract class Uri : Java.Lang.Object, Android.OS.IParcelable
    {
        public static Uri Parse(string uriString)
        {
            return new StringUri(uriString);
        }

        public abstract string Scheme { get; }

        public abstract string Host { get; }

        public abstract string Path { get; }

        public abstract string Query { get; }

        sealed class StringUri : Uri
        {
            readonly string text;
            readonly string scheme;
            readonly string host;
            readonly string path;
            readonly string query;

            public StringUri(string text)
            {
                // A null string is read as an empty one here. Android's Uri.parse throws on null.
                this.text = text ?? "";
                string rest = this.text;
                int hash = rest.IndexOf('#');
                if (hash >= 0)
                {
                    rest = rest.Substring(0, hash);
                }
                int colon = rest.IndexOf(':');
                int firstDelimiter = rest.IndexOfAny(new[] { '/', '?' });
                if (colon > 0 && (firstDelimiter < 0 || colon < firstDelimiter))
                {
                    scheme = rest.Substring(0, colon);
                    rest = rest.Substring(colon + 1);
                }
                bool hierarchical = scheme == null || rest.StartsWith("/");
                if (!hierarchical)
                {
                    return;
                }
                int q = rest.IndexOf('?');
                if (q >= 0)
                {
                    query = Decode(rest.Substring(q + 1));
                    rest = rest.Substring(0, q);
                }
                if (rest.StartsWith("//"))
                {
                    rest = rest.Substring(2);
                    int slash = rest.IndexOf('/');
                    string authority = slash >= 0 ? rest.Substring(0, slash) : rest;
                    rest = slash >= 0 ? rest.Substring(slash) : "";
                    int at = authority.LastIndexOf('@');
                    string hostPort = at >= 0 ? authority.Substring(at + 1) : authority;
                    int portColon = hostPort.LastIndexOf(':');
                    host = portColon >= 0 && !hostPort.EndsWith("]") ? hostPort.Substring(0, portColon) : hostPort;
                }
                path = Decode(rest);
            }

            static string Decode(string s)
            {
                return System.Uri.UnescapeDataString(s);
            }

            public override string Scheme => scheme;

            public override string Host => host;

            public override string Path => path;

            public override string Query => query;

            public override string ToString()
            {
                return text;
            }
        }
    }
}

namespace Android.Provider
{
    public sealed class MediaStore : Java.Lang.Object { public const string ActionImageCapture = "android.media.action.IMAGE_CAPTURE"; public const string ExtraOutput = "output"; }
    public sealed class Settings : Java.Lang.Object
    {
        public const string ActionApplicationDetailsSettings = "android.settings.APPLICATION_DETAILS_SETTINGS";
    }
}

namespace Android.Database
{
    internal class Placeholder
    {
    }
}

namespace Android.Media
{
    internal class Placeholder
    {
    }
}

namespace Android.Renderscripts
{
    internal class Placeholder
    {
    }
}
