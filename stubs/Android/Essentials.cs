// Stand-in for Xamarin.Essentials: preferences and secure storage in files in the app's data folder, a fixed phone, the UI thread of the platform stand-in.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        public static Context AppContext => Application.Context;

        public static Activity CurrentActivity { get; private set; }

        /// <summary>
        /// Only stores the given activity, so CurrentActivity stays that one; Xamarin.Essentials
        /// also registers lifecycle callbacks so that CurrentActivity follows whichever activity is
        /// resumed.
        /// </summary>
        public static void Init(Activity activity, Bundle bundle)
        {
            CurrentActivity = activity;
        }

        /// <summary>
        /// Does nothing with the results, unlike Xamarin.Essentials, which passes them on to
        /// complete pending Permissions requests.
        /// </summary>
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }
    }

    public static class MainThread
    {
        public static void BeginInvokeOnMainThread(Action action)
        {
            // Always hands the action to ActivityHost.Post, even when called from the UI thread;
            // Xamarin.Essentials runs the action at once in that case.
            ActivityHost.Post(action);
        }
    }

    /// <summary>Permission helpers; the app names the class only.</summary>
    public static partial class Permissions
    {
    }

    public enum BrowserLaunchMode
    {
        SystemPreferred = 0,
        External = 1
    }

    /// <summary>There is no browser: the URL is printed.</summary>
    public static class Browser
    {
        public static Task OpenAsync(string uri, BrowserLaunchMode launchMode)
        {
            Console.WriteLine("Browser: " + uri);
            return Task.CompletedTask;
        }

        public static Task OpenAsync(Uri uri, BrowserLaunchMode launchMode)
        {
            return OpenAsync(uri?.ToString(), launchMode);
        }
    }

    public readonly struct DevicePlatform
    {
        readonly string name;

        DevicePlatform(string name)
        {
            this.name = name;
        }

        public static DevicePlatform Android { get; } = new DevicePlatform("Android");

        public override string ToString()
        {
            return name;
        }
    }

    /// <summary>The fixed phone of Android.OS.Build.</summary>
    public static class DeviceInfo
    {
        public static string Manufacturer => Build.Manufacturer;

        public static string Model => Build.Model;

        public static DevicePlatform Platform => DevicePlatform.Android;

        public static string VersionString => Build.VERSION.Release;
    }

    // A string map kept as JSON in a file of the app's data folder ($HOME), read at first use and
    // written on each change; read again when the folder changes.
    sealed class FileStore
    {
        readonly string fileName;
        readonly object gate = new object();
        string loadedPath;
        Dictionary<string, string> values;

        public FileStore(string fileName)
        {
            this.fileName = fileName;
        }

        Dictionary<string, string> Values
        {
            get
            {
                var path = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal, System.Environment.SpecialFolderOption.DoNotVerify), fileName);
                if (values == null || path != loadedPath)
                {
                    values = File.Exists(path)
                        ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) ?? new Dictionary<string, string>()
                        : new Dictionary<string, string>();
                    loadedPath = path;
                }
                return values;
            }
        }

        void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(loadedPath));
            File.WriteAllText(loadedPath, JsonSerializer.Serialize(values));
        }

        public string Get(string key)
        {
            lock (gate)
            {
                return Values.TryGetValue(key, out var value) ? value : null;
            }
        }

        public bool Contains(string key)
        {
            lock (gate)
            {
                return Values.ContainsKey(key);
            }
        }

        public void Set(string key, string value)
        {
            lock (gate)
            {
                Values[key] = value;
                Save();
            }
        }

        public bool Remove(string key)
        {
            lock (gate)
            {
                var removed = Values.Remove(key);
                if (removed)
                {
                    Save();
                }
                return removed;
            }
        }

        public void Clear()
        {
            lock (gate)
            {
                Values.Clear();
                Save();
            }
        }
    }

    /// <summary>Kept in preferences.json in the app's data folder.</summary>
    public static class Preferences
    {
        static readonly FileStore Store = new FileStore("preferences.json");
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        public static bool ContainsKey(string key) => Store.Contains(key);

        public static void Remove(string key) => Store.Remove(key);

        public static void Clear() => Store.Clear();

        static T Read<T>(string key, T defaultValue, Func<string, T> parse)
        {
            var text = Store.Get(key);
            if (text == null)
            {
                return defaultValue;
            }
            try
            {
                return parse(text);
            }
            catch (FormatException)
            {
                return defaultValue;
            }
            catch (OverflowException)
            {
                return defaultValue;
            }
        }

        public static string Get(string key, string defaultValue) => Store.Get(key) ?? defaultValue;

        public static bool Get(string key, bool defaultValue) => Read(key, defaultValue, bool.Parse);

        public static int Get(string key, int defaultValue) => Read(key, defaultValue, s => int.Parse(s, Inv));

        public static long Get(string key, long defaultValue) => Read(key, defaultValue, s => long.Parse(s, Inv));

        public static double Get(string key, double defaultValue) => Read(key, defaultValue, s => double.Parse(s, Inv));

        public static float Get(string key, float defaultValue) => Read(key, defaultValue, s => float.Parse(s, Inv));

        /// <summary>Kept as DateTime.ToBinary, so the kind survives.</summary>
        public static DateTime Get(string key, DateTime defaultValue) => Read(key, defaultValue, s => DateTime.FromBinary(long.Parse(s, Inv)));

        /// <summary>Setting null removes the key.</summary>
        public static void Set(string key, string value)
        {
            if (value == null)
            {
                Store.Remove(key);
            }
            else
            {
                Store.Set(key, value);
            }
        }

        public static void Set(string key, bool value) => Store.Set(key, value.ToString(Inv));

        public static void Set(string key, int value) => Store.Set(key, value.ToString(Inv));

        public static void Set(string key, long value) => Store.Set(key, value.ToString(Inv));

        public static void Set(string key, double value) => Store.Set(key, value.ToString("R", Inv));

        public static void Set(string key, float value) => Store.Set(key, value.ToString("R", Inv));

        public static void Set(string key, DateTime value) => Store.Set(key, value.ToBinary().ToString(Inv));
    }

    /// <summary>Kept in securestorage.json in the app's data folder.</summary>
    public static class SecureStorage
    {
        /// <summary>
        /// Values are kept as plain JSON text, unlike Xamarin.Essentials, which encrypts them with
        /// a key from the Android KeyStore.
        /// </summary>
        static readonly FileStore Store = new FileStore("securestorage.json");

        public static Task<string> GetAsync(string key)
        {
            if (string.IsNullOrWhiteSpace(key))
            {
                throw new ArgumentNullException(nameof(key));
            }
            return Task.FromResult(Store.Get(key));
        }

        public static Task SetAsync(string key, string value)
        {
            if (string.IsNullOrWhiteSpace(key))
            {
                throw new ArgumentNullException(nameof(key));
            }
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }
            Store.Set(key, value);
            return Task.CompletedTask;
        }

        public static bool Remove(string key) => Store.Remove(key);

        public static void RemoveAll() => Store.Clear();
    }
}
