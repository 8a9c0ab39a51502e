// Stand-in for Mono.Android's Android.Content, Android.Content.PM and Android.Content.Res.
using System;
using System.Collections.Generic;
using System.IO;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics.Drawables;

namespace Android.Content
{
    public class Context : Java.Lang.Object
    {
        public const string InputMethodService = "input_method";
        public const string NotificationService = "notification";
        public const string JobSchedulerService = "jobscheduler";
        public ContentResolver ContentResolver => new ContentResolver();

        /// <summary>The app's package name (from its FileProvider authority).</summary>
        public static string DefaultPackageName { get; set; } = "com.dalbelia.obvilin2";

        Resources resources;

        public Context()
        {
        }

        public virtual Context ApplicationContext => Android.App.Application.Context;

        public virtual AssetManager Assets => AssetManager.Instance;

        public virtual Resources Resources => resources ??= new Resources(new Configuration(Resources.System.Configuration));

        public virtual string PackageName => DefaultPackageName;

        public virtual PackageManager PackageManager => PackageManager.Instance;

        public virtual Context CreateConfigurationContext(Configuration overrideConfiguration)
        {
            return new ConfigurationContext(this, new Resources(new Configuration(overrideConfiguration)));
        }

        public Drawable GetDrawable(int id)
        {
            return Resources.GetDrawable(id, null);
        }

        public string GetString(int resId)
        {
            return Resources.GetString(resId);
        }

        /// <summary>Creates the service object for the name (the input method manager); null for others.</summary>
        public virtual Java.Lang.Object GetSystemService(string name)
        {
            if (name == InputMethodService)
            {
                // Each call builds a new manager object, and any name other than these three gives
                // null, unlike Android, which hands back its system managers for many more names.
                return new Android.Views.InputMethods.InputMethodManager();
            }
            if (name == NotificationService)
            {
                return new Android.App.NotificationManager();
            }
            if (name == JobSchedulerService)
            {
                return new Android.App.Job.JobScheduler();
            }
            return null;
        }

        public virtual void StartActivity(Intent intent)
        {
            Android.App.ActivityHost.Start(this, intent, -1);
        }

        public virtual void SendBroadcast(Intent intent)
        {
            Android.App.ActivityHost.Broadcasts.Add(intent);
        }

        public virtual ComponentName StartService(Intent service)
        {
            Android.App.ActivityHost.Services.Add(service);
            Android.App.ActivityHost.RunService(service);
            // Always returns null, unlike Android, which returns the started service's
            // ComponentName.
            return null;
        }

        public virtual ComponentName StartForegroundService(Intent service)
        {
            // Only forwards to StartService, unlike Android, which expects the service to call
            // StartForeground soon after.
            return StartService(service);
        }

        public virtual bool StopService(Intent name)
        {
            Android.App.ActivityHost.Services.RemoveAll(i => i.ComponentType == name.ComponentType);
            return Android.App.ActivityHost.StopService(name.ComponentType);
        }
    }

    /// <summary>
    /// The Uri's path is opened as a local file, unlike Android, which resolves content URIs
    /// through their provider.
    /// </summary>
    public class ContentResolver : Java.Lang.Object { public System.IO.Stream OpenInputStream(Android.Net.Uri uri) { return System.IO.File.OpenRead(uri.Path); } }
    public class ContextWrapper : Context
    {
        public ContextWrapper(Context @base)
        {
            BaseContext = @base;
        }

        protected ContextWrapper()
        {
        }

        public Context BaseContext { get; private set; }

        protected virtual void AttachBaseContext(Context @base)
        {
            BaseContext = @base;
        }

        public override Context ApplicationContext => BaseContext?.ApplicationContext ?? base.ApplicationContext;

        public override Resources Resources => BaseContext?.Resources ?? base.Resources;

        public override Context CreateConfigurationContext(Configuration overrideConfiguration)
        {
            return BaseContext != null ? BaseContext.CreateConfigurationContext(overrideConfiguration) : base.CreateConfigurationContext(overrideConfiguration);
        }
    }

    // What CreateConfigurationContext returns: the base context with its own resources.
    sealed class ConfigurationContext : ContextWrapper
    {
        readonly Resources resources;

        public ConfigurationContext(Context @base, Resources resources) : base(@base)
        {
            this.resources = resources;
        }

        public override Resources Resources => resources;

        public override Context CreateConfigurationContext(Configuration overrideConfiguration)
        {
            return new ConfigurationContext(BaseContext, new Resources(new Configuration(overrideConfiguration)));
        }
    }

    public sealed class ComponentName : Java.Lang.Object
    {
        public ComponentName(string pkg, string cls)
        {
            PackageName = pkg;
            ClassName = cls;
        }

        public ComponentName(Context context, Java.Lang.Class cls)
        {
            PackageName = context.PackageName;
            ClassName = cls.Name;
            Type = cls.Type;
        }

        /// <summary>The class named (for a component given by Java.Lang.Class).</summary>
        public System.Type Type { get; }

        public string PackageName { get; }

        public string ClassName { get; }
    }

    /// <summary>An intent keeps what is set: target activity type, action, data, type, flags, and extras.</summary>
    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionGetContent = "android.intent.action.GET_CONTENT";
        public Intent SetType(string type) { Type = type; return this; }
        public Intent PutExtra(string name, Android.OS.IParcelable value) => Put(name, value);
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";
        public const string CategoryDefault = "android.intent.category.DEFAULT";

        readonly Dictionary<string, object> extras = new Dictionary<string, object>();

        public Intent()
        {
        }

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(string action, Android.Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        public Intent(Context packageContext, System.Type type)
        {
            // packageContext is ignored here, unlike Android, which takes the package name for the
            // component from it.
            ComponentType = type;
        }

        /// <summary>The activity or service class the intent names (explicit intent), or null.</summary>
        public System.Type ComponentType { get; set; }

        public string Action { get; set; }

        public Android.Net.Uri Data { get; set; }

        public string Type { get; set; }

        public ActivityFlags Flags { get; set; }

        /// <summary>The extras as put, by key.</summary>
        public IDictionary<string, object> ExtraValues => extras;

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent SetDataAndType(Android.Net.Uri data, string type)
        {
            Data = data;
            Type = type;
            return this;
        }

        Intent Put(string name, object value)
        {
            extras[name] = value;
            return this;
        }

        T Get<T>(string name, T defaultValue)
        {
            return name != null && extras.TryGetValue(name, out var value) && value is T t ? t : defaultValue;
        }

        public Intent PutExtra(string name, string value) => Put(name, value);

        public Intent PutExtra(string name, int value) => Put(name, value);

        public Intent PutExtra(string name, long value) => Put(name, value);

        public Intent PutExtra(string name, bool value) => Put(name, value);

        public Intent PutExtra(string name, double value) => Put(name, value);

        public Intent PutExtra(string name, double[] value) => Put(name, value);

        public Intent PutExtra(string name, long[] value) => Put(name, value);

        public Intent PutStringArrayListExtra(string name, IList<string> value) => Put(name, value == null ? null : new List<string>(value));

        public string GetStringExtra(string name) => Get<string>(name, null);

        public int GetIntExtra(string name, int defaultValue) => Get(name, defaultValue);

        public long GetLongExtra(string name, long defaultValue) => Get(name, defaultValue);

        public bool GetBooleanExtra(string name, bool defaultValue) => Get(name, defaultValue);

        public double[] GetDoubleArrayExtra(string name) => Get<double[]>(name, null);

        public long[] GetLongArrayExtra(string name) => Get<long[]>(name, null);

        public IList<string> GetStringArrayListExtra(string name) => Get<IList<string>>(name, null);
    }

    [Flags]
    public enum ActivityFlags
    {
        GrantReadUriPermission = 1,
        NewTask = 268435456,
        ClearTop = 67108864
    }

    public enum DialogButtonType
    {
        Neutral = -3,
        Negative = -2,
        Positive = -1
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which)
        {
            Which = which;
        }

        public int Which { get; }
    }

    public interface IDialogInterface
    {
        void Cancel();

        void Dismiss();
    }

    public interface IDialogInterfaceOnShowListener
    {
        void OnShow(IDialogInterface dialog);
    }
}

namespace Android.Content.PM
{
    public enum ScreenOrientation
    {
        Unspecified = -1,
        Landscape = 0,
        Portrait = 1
    }

    [Flags]
    public enum ConfigChanges
    {
        Orientation = 128,
        ScreenSize = 1024
    }

    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }

    [Flags]
    public enum PackageInfoFlags
    {
        MetaData = 128
    }

    public class ApplicationInfo : Java.Lang.Object
    {
        public Android.OS.Bundle MetaData { get; set; }
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string PackageName { get; set; }

        public string VersionName { get; set; }
    }

    /// <summary>Answers for this app only: its manifest meta-data and version name, which the device may set.</summary>
    public class PackageManager : Java.Lang.Object
    {
        public static PackageManager Instance { get; } = new PackageManager();

        /// <summary>The manifest's &lt;meta-data&gt; entries.</summary>
        public static Android.OS.Bundle MetaData { get; } = new Android.OS.Bundle();

        public static string VersionName { get; set; } = "1.0";

        public ApplicationInfo GetApplicationInfo(string packageName, PackageInfoFlags flags)
        {
            // packageName is ignored and this app's data is returned, unlike Android, which throws
            // NameNotFoundException for a package that is not installed.
            return new ApplicationInfo { MetaData = (flags & PackageInfoFlags.MetaData) != 0 ? MetaData : null };
        }

        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            // Any packageName is echoed back with this app's version, unlike Android, which throws
            // NameNotFoundException for a package that is not installed.
            return new PackageInfo { PackageName = packageName, VersionName = VersionName };
        }

        /// <summary>No other app is installed.</summary>
        public Intent GetLaunchIntentForPackage(string packageName)
        {
            return null;
        }
    }
}

namespace Android.Content.Res
{
    public class Configuration : Java.Lang.Object
    {
        public Configuration()
        {
        }

        public Configuration(Configuration o)
        {
            if (o != null)
            {
                // Only the locale is copied, unlike Android, which copies every field of the
                // configuration.
                Locale = o.Locale;
            }
        }

        public Java.Util.Locale Locale { get; set; } = Java.Util.Locale.Default;

        public Android.OS.LocaleList Locales => new Android.OS.LocaleList(Locale);

        public void SetLocale(Java.Util.Locale loc)
        {
            Locale = loc;
        }
    }

    /// <summary>
    /// Resource access. Texts and resource files come through hooks the device sets from the app's
    /// Resources folder; a fixed phone screen.
    /// </summary>
    public class Resources : Java.Lang.Object
    {
        /// <summary>Text of a string resource id; "" when unknown or unset.</summary>
        public static Func<int, string> TextLookup { get; set; }

        /// <summary>Path of the file behind a drawable/raw resource id; null when unknown or unset.</summary>
        public static Func<int, string> FileLookup { get; set; }

        public static Resources System { get; } = new Resources(new Configuration());

        // Platform dimensions looked up by name (GetIdentifier(name, "dimen", "android")).
        static readonly Dictionary<string, int> PlatformDimenIds = new Dictionary<string, int>
        {
            { "status_bar_height", 17104919 },
            { "navigation_bar_height", 17104920 }
        };

        static readonly Dictionary<int, int> PlatformDimenPixels = new Dictionary<int, int>
        {
            { 17104919, 63 },
            { 17104920, 126 }
        };

        public Resources(Configuration configuration)
        {
            Configuration = configuration;
        }

        public Configuration Configuration { get; private set; }

        public Android.Util.DisplayMetrics DisplayMetrics { get; private set; } = new Android.Util.DisplayMetrics();

        public string GetText(int id)
        {
            // An unknown id gives "" here, unlike Android, which throws
            // Resources.NotFoundException.
            return TextLookup?.Invoke(id) ?? "";
        }

        public string GetString(int id)
        {
            return GetText(id);
        }

        public int GetIdentifier(string name, string defType, string defPackage)
        {
            if (defPackage == "android" && defType == "dimen" && PlatformDimenIds.TryGetValue(name, out var id))
            {
                return id;
            }
            return 0;
        }

        public int GetDimensionPixelSize(int id)
        {
            // An unknown id gives 0 here, unlike Android, which throws
            // Resources.NotFoundException; the known sizes are fixed and do not follow
            // DisplayMetrics.
            return PlatformDimenPixels.TryGetValue(id, out var px) ? px : 0;
        }

        public Drawable GetDrawable(int id, Theme theme)
        {
            var path = FileLookup?.Invoke(id);
            // An unknown id gives a drawable with a null bitmap, unlike Android, which throws
            // Resources.NotFoundException.
            return new BitmapDrawable(this, path != null ? Android.Graphics.BitmapFactory.DecodeFile(path) : null);
        }

        public void UpdateConfiguration(Configuration config, Android.Util.DisplayMetrics metrics)
        {
            Configuration = config;
            if (metrics != null)
            {
                DisplayMetrics = metrics;
            }
        }

        public class Theme : Java.Lang.Object
        {
        }
    }

    public class ColorStateList : Java.Lang.Object
    {
        public ColorStateList(int[][] states, int[] colors)
        {
            States = states;
            Colors = colors;
        }

        public int[][] States { get; }

        public int[] Colors { get; }

        /// <summary>
        /// The last color is taken, unlike Android, which takes the color of the first empty state
        /// set, or else the first color.
        /// </summary>
        public int DefaultColor => Colors != null && Colors.Length > 0 ? Colors[Colors.Length - 1] : 0;

        public static ColorStateList ValueOf(Android.Graphics.Color color)
        {
            return new ColorStateList(new[] { new int[0] }, new[] { color.ToArgb() });
        }
    }

    /// <summary>Opens files from the app's Assets folder.</summary>
    public class AssetManager : Java.Lang.Object
    {
        public static AssetManager Instance { get; } = new AssetManager();

        public static string Root { get; set; } = Path.Combine(AppContext.BaseDirectory, "Assets");

        public Stream Open(string fileName)
        {
            return File.OpenRead(Path.Combine(Root, fileName));
        }
    }
}
