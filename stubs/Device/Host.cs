// Stands in for the phone's system side: the app's process, its activity stack and lifecycle, its resources, and the other apps it asks for (camera, gallery, browser).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Views;

namespace ObviLin.Device
{
    /// <summary>One activity on the stack, with what the system keeps about it.</summary>
    sealed class Record
    {
        public Activity Activity;
        public Activity Caller;
        public int RequestCode = -1;
        public bool NoHistory;
        public bool Started;
        public bool Resumed;
        public IMenu Menu;
        public string MenuKey;
        public readonly List<Action> PendingResults = new List<Action>();
    }

    /// <summary>A request another app answers (camera, gallery): the caller waits for its result.</summary>
    sealed class ExternalRequest
    {
        public Activity Caller;
        public Intent Intent;
        public int RequestCode;
    }

    /// <summary>
    /// The host's part, run on the UI thread: creates the [Application] and the MainLauncher
    /// activity, and moves activities through their lifecycle as Android's activity manager does.
    /// </summary>
    sealed class Host
    {
        readonly UiThread ui;
        readonly Assembly app;
        Application application;

        public readonly List<Record> Stack = new List<Record>();

        /// <summary>Lines to show once with the next screen (opened links, crashes).</summary>
        public readonly List<string> Notes = new List<string>();

        public ExternalRequest External;

        /// <summary>How many activity starts the app has asked for.</summary>
        public int Starts;

        public Host(UiThread ui, Assembly app)
        {
            this.ui = ui;
            this.app = app;
        }

        public Record Top => Stack.Count > 0 ? Stack[Stack.Count - 1] : null;

        public void InstallHooks()
        {
            ActivityHost.Post = action => ui.Enqueue(action);
            ActivityHost.Start = (from, intent, requestCode) =>
            {
                Starts++;
                ui.Enqueue(() => StartActivity(from, intent, requestCode));
            };
            ActivityHost.Finished = activity => ui.Enqueue(() => FinishActivity(activity));
            // Every permission is granted here without asking, through the UI queue; on Android
            // the user sees a dialog and may deny any of them.
            ActivityHost.RequestPermissions = (activity, permissions, requestCode) => ui.Enqueue(() =>
                activity.OnRequestPermissionsResult(requestCode, permissions, permissions.Select(p => Permission.Granted).ToArray()));
        }

        /// <summary>Starts the app from the launcher: the application, then the MainLauncher activity.</summary>
        public void Launch()
        {
            var appType = app.GetTypes().FirstOrDefault(t => t.GetCustomAttribute<ApplicationAttribute>() != null && typeof(Application).IsAssignableFrom(t));
            if (appType == null)
            {
                throw new DeviceException("the app has no [Application] class");
            }
            var ctor = appType.GetConstructor(Type.EmptyTypes);
            application = ctor != null
                ? (Application)ctor.Invoke(null)
                : (Application)Activator.CreateInstance(appType, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer }, null);
            application.OnCreate();

            var launcher = app.GetTypes().FirstOrDefault(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            if (launcher == null)
            {
                throw new DeviceException("the app has no MainLauncher activity");
            }
            var intent = new Intent(application, launcher) { Action = "android.intent.action.MAIN" };
            intent.AddFlags(ActivityFlags.NewTask);
            StartActivity(application, intent, -1);
        }

        /// <summary>An activity for a deep link: the one whose intent filter names the URL's host.</summary>
        public Type DeepLinkTarget(Android.Net.Uri uri)
        {
            return app.GetTypes().FirstOrDefault(t => t.GetCustomAttributes<IntentFilterAttribute>().Any(f =>
                (f.DataHosts ?? new[] { f.DataHost }).Contains(uri.Host) && (f.DataScheme == null || f.DataScheme == uri.Scheme)));
        }

        Record Find(Activity activity)
        {
            return Stack.FirstOrDefault(r => r.Activity == activity);
        }

        public void StartActivity(Context from, Intent intent, int requestCode)
        {
            var caller = from as Activity ?? (requestCode >= 0 ? Top?.Activity : null);
            var type = intent.ComponentType;
            if (type == null)
            {
                StartExternal(caller, intent, requestCode);
                return;
            }
            // A component type that is not an Activity only leaves a note; Android's startActivity
            // throws ActivityNotFoundException for it.
            if (!typeof(Activity).IsAssignableFrom(type))
            {
                Notes.Add("started: " + type.Name);
                return;
            }

            var leaving = Top;
            if (leaving != null && leaving.Resumed)
            {
                Pause(leaving);
            }

            // ClearTop: the activities above an instance of the class go, and (standard launch
            // mode) the instance itself is finished and made anew with the new intent.
            var cleared = new List<Record>();
            // The SingleTop flag and the manifest launch mode are not consulted, so the cleared
            // instance is always made anew; on Android those keep it and pass the intent to
            // OnNewIntent.
            if ((intent.Flags & ActivityFlags.ClearTop) != 0)
            {
                int i = Stack.FindLastIndex(r => r.Activity.GetType() == type);
                if (i >= 0)
                {
                    cleared.AddRange(Stack.Skip(i));
                    Stack.RemoveRange(i, Stack.Count - i);
                }
            }

            var activity = (Activity)Activator.CreateInstance(type, true);
            var attribute = type.GetCustomAttribute<ActivityAttribute>();
            var record = new Record
            {
                Activity = activity,
                Caller = requestCode >= 0 ? caller : null,
                RequestCode = requestCode,
                NoHistory = attribute?.NoHistory == true
            };
            Stack.Add(record);
            ActivityHost.Attach(activity, application, intent);
            if (!string.IsNullOrEmpty(attribute?.Label))
            {
                // The manifest label is the activity's first title.
                activity.Title = AppResources.Label(attribute.Label);
            }
            if (attribute != null && attribute.ScreenOrientation != 0)
            {
                activity.RequestedOrientation = attribute.ScreenOrientation;
            }
            ActivityHost.DispatchCreate(activity, null);
            if (Find(activity) == null)
            {
                return;
            }
            Start(record);
            Resume(record);

            foreach (var r in cleared)
            {
                Destroy(r);
            }
            if (leaving != null && !cleared.Contains(leaving) && Find(leaving.Activity) != null)
            {
                Stop(leaving);
                if (leaving.NoHistory)
                {
                    Stack.Remove(leaving);
                    Destroy(leaving);
                }
            }
        }

        void StartExternal(Activity caller, Intent intent, int requestCode)
        {
            bool answerable = intent.Action == Android.Provider.MediaStore.ActionImageCapture || intent.Action == Intent.ActionGetContent || intent.Action == "android.intent.action.PICK";
            if (requestCode >= 0 && answerable && caller != null)
            {
                // Another app comes to the front: the caller pauses and stops until it answers.
                External = new ExternalRequest { Caller = caller, Intent = intent, RequestCode = requestCode };
                var top = Top;
                if (top != null && top.Resumed)
                {
                    Pause(top);
                    Stop(top);
                }
                return;
            }
            // Any other implicit intent reaches no app here and only leaves a note; Android opens
            // the matching app or throws ActivityNotFoundException when none matches.
            Notes.Add("opened: " + (intent.Action ?? "") + " " + (intent.Data?.ToString() ?? intent.Type ?? ""));
        }

        /// <summary>The other app answers (a picked file) or is left with Back (no data).</summary>
        public void AnswerExternal(Result result, Intent data)
        {
            var request = External;
            External = null;
            var record = Find(request.Caller);
            if (record == null)
            {
                return;
            }
            record.PendingResults.Add(() => ActivityHost.DispatchActivityResult(request.Caller, request.RequestCode, result, data));
            if (record == Top)
            {
                Start(record);
                Resume(record);
            }
        }

        public void FinishActivity(Activity activity)
        {
            var record = Find(activity);
            if (record == null)
            {
                return;
            }
            bool wasTop = record == Top;
            if (record.Resumed)
            {
                Pause(record);
            }
            Stack.Remove(record);
            if (record.Caller != null && record.RequestCode >= 0)
            {
                var caller = Find(record.Caller);
                if (caller != null)
                {
                    caller.PendingResults.Add(() => ActivityHost.DispatchActivityResult(record.Caller, record.RequestCode, activity.ResultCode, activity.ResultData));
                }
            }
            if (wasTop && Top != null && External == null)
            {
                Start(Top);
                Resume(Top);
            }
            Destroy(record);
        }

        void Start(Record r)
        {
            if (r.Started)
            {
                return;
            }
            r.Started = true;
            ActivityHost.DispatchStart(r.Activity);
        }

        void Resume(Record r)
        {
            // Results come in after the start and before the resume.
            while (r.PendingResults.Count > 0)
            {
                var deliver = r.PendingResults[0];
                r.PendingResults.RemoveAt(0);
                deliver();
            }
            if (r.Resumed || Find(r.Activity) == null)
            {
                return;
            }
            r.Resumed = true;
            ActivityHost.DispatchResume(r.Activity);
            // Android makes the options menu as the activity resumes, before any work waiting on the queue.
            OptionsMenu(r);
        }

        void Pause(Record r)
        {
            r.Resumed = false;
            ActivityHost.DispatchPause(r.Activity);
        }

        void Stop(Record r)
        {
            if (!r.Started)
            {
                return;
            }
            r.Started = false;
            ActivityHost.DispatchStop(r.Activity);
        }

        void Destroy(Record r)
        {
            if (r.Resumed)
            {
                Pause(r);
            }
            Stop(r);
            ActivityHost.DispatchDestroy(r.Activity);
            foreach (var dialog in ActivityHost.Dialogs.ToArray())
            {
                if (dialog.Context == r.Activity)
                {
                    dialog.Dismiss();
                }
            }
        }

        /// <summary>The app is closed: each activity from the top is destroyed; dialogs and toasts go.</summary>
        public void Shutdown()
        {
            External = null;
            while (Stack.Count > 0)
            {
                var r = Top;
                Stack.Remove(r);
                Destroy(r);
            }
            ActivityHost.Dialogs.Clear();
            Android.Widget.Toast.LastShown = null;
            ActivityHost.StopServices();
            Android.Gms.Location.FusedLocationProviderClient.Callbacks.Clear();
        }

        /// <summary>
        /// The options menu of the top activity, made again (as invalidateOptionsMenu does) when the
        /// shown fragments that add to it change.
        /// </summary>
        public IMenu OptionsMenu(Record r)
        {
            var fragments = MenuFragments(r.Activity);
            string key = string.Join(",", fragments.Select(f => f.GetHashCode()));
            if (r.Menu == null || r.MenuKey != key)
            {
                var menu = new MenuBuilder(r.Activity);
                r.Activity.OnCreateOptionsMenu(menu);
                foreach (var f in fragments)
                {
                    f.OnCreateOptionsMenu(menu, new MenuInflater(r.Activity));
                }
                r.Menu = menu;
                r.MenuKey = key;
            }
            if (r.Activity is AndroidX.AppCompat.App.AppCompatActivity compat && compat.SupportActionBar.Toolbar != null)
            {
                compat.SupportActionBar.Toolbar.ActionBarMenu = r.Menu;
            }
            return r.Menu;
        }

        public static List<AndroidX.Fragment.App.Fragment> MenuFragments(Activity activity)
        {
            var list = new List<AndroidX.Fragment.App.Fragment>();
            if (activity is AndroidX.Fragment.App.FragmentActivity fa)
            {
                list.AddRange(fa.SupportFragmentManager.Fragments.Where(f => f.HasOptionsMenu && !f.IsHidden));
            }
            return list;
        }
    }

    /// <summary>The app's resources: texts from values/strings.xml through Resource.String's names; files by id.</summary>
    static class AppResources
    {
        static readonly Dictionary<int, string> Names = new Dictionary<int, string>();

        public static string Folder { get; private set; }

        public static void Load(Assembly app)
        {
            Folder = FindFolder();
            if (Folder != null)
            {
                AssetManager.Root = Path.Combine(Path.GetDirectoryName(Folder), "Assets");
                LoadMetaData(Path.Combine(Path.GetDirectoryName(Folder), "Properties", "AndroidManifest.xml"));
            }
            var texts = new Dictionary<int, string>();
            var byName = new Dictionary<string, string>();
            var xml = Folder == null ? null : Path.Combine(Folder, "values", "strings.xml");
            if (xml != null && File.Exists(xml))
            {
                foreach (var e in XDocument.Load(xml).Root.Elements("string"))
                {
                    byName[(string)e.Attribute("name")] = Unescape(e.Value);
                }
            }
            var resource = app.GetType("ObviLin.Droid.Resource");
            var strings = resource?.GetNestedType("String");
            stringType = strings;
            if (strings != null)
            {
                foreach (var f in strings.GetFields(BindingFlags.Public | BindingFlags.Static))
                {
                    if (f.FieldType == typeof(int) && byName.TryGetValue(f.Name, out var text))
                    {
                        texts[(int)f.GetValue(null)] = text;
                    }
                }
            }
            var files = new Dictionary<int, string>();
            foreach (var kind in new[] { "Drawable", "Mipmap", "Raw" })
            {
                var type = resource?.GetNestedType(kind);
                if (type == null)
                {
                    continue;
                }
                foreach (var f in type.GetFields(BindingFlags.Public | BindingFlags.Static))
                {
                    if (f.FieldType != typeof(int))
                    {
                        continue;
                    }
                    int id = (int)f.GetValue(null);
                    Names[id] = f.Name;
                    var path = FindFile(kind.ToLowerInvariant(), f.Name);
                    if (path != null)
                    {
                        files[id] = path;
                    }
                }
            }
            // An id with no text gives an empty string and one with no file gives null, where
            // Android's Resources throws NotFoundException.
            Resources.TextLookup = id => texts.TryGetValue(id, out var t) ? t : "";
            Resources.FileLookup = id => files.TryGetValue(id, out var p) ? p : null;
        }

        static Type stringType;

        // The manifest's <application> meta-data, which PackageManager.GetApplicationInfo hands out.
        static void LoadMetaData(string manifest)
        {
            if (!File.Exists(manifest))
            {
                return;
            }
            XNamespace android = "http://schemas.android.com/apk/res/android";
            foreach (var e in XDocument.Load(manifest).Root.Descendants("application").Elements("meta-data"))
            {
                PackageManager.MetaData.PutString((string)e.Attribute(android + "name"), (string)e.Attribute(android + "value"));
            }
        }

        /// <summary>A manifest label: "@string/name" is that string's text.</summary>
        public static string Label(string label)
        {
            if (!label.StartsWith("@string/", StringComparison.Ordinal))
            {
                return label;
            }
            var field = stringType?.GetField(label.Substring(8));
            return field == null ? label : Resources.TextLookup((int)field.GetValue(null));
        }

        /// <summary>The resource name of a drawable id, or null.</summary>
        public static string Name(int id)
        {
            return Names.TryGetValue(id, out var name) ? name : null;
        }

        static string FindFile(string kind, string name)
        {
            if (Folder == null)
            {
                return null;
            }
            // The first folder whose name starts with the kind and holds the file wins, without
            // Android's choice by screen density or other qualifiers.
            foreach (var dir in Directory.GetDirectories(Folder, kind + "*"))
            {
                var file = Directory.GetFiles(dir, name + ".*").FirstOrDefault();
                if (file != null)
                {
                    return file;
                }
            }
            return null;
        }

        // Beside the program (copied by the build), else the app's folder in the repository.
        static string FindFolder()
        {
            var here = Path.Combine(AppContext.BaseDirectory, "Resources");
            if (File.Exists(Path.Combine(here, "values", "strings.xml")))
            {
                return here;
            }
            for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
            {
                var candidate = Path.Combine(dir.FullName, "ObviLin", "src", "ObviLin", "Droid", "Resources");
                if (Directory.Exists(candidate))
                {
                    return candidate;
                }
            }
            return null;
        }

        // Android's string escapes: \' \" \n \t \\ and \@ \?, and surrounding double quotes.
        static string Unescape(string s)
        {
            s = s.Trim();
            if (s.Length >= 2 && s[0] == '"' && s[s.Length - 1] == '"')
            {
                s = s.Substring(1, s.Length - 2);
            }
            var b = new System.Text.StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] == '\\' && i + 1 < s.Length)
                {
                    char c = s[++i];
                    b.Append(c == 'n' ? '\n' : c == 't' ? '\t' : c);
                }
                else
                {
                    b.Append(s[i]);
                }
            }
            return b.ToString();
        }
    }
}
