// Stand-in for Mono.Android's Android.App and Android.App.Job (activities, application, dialogs, services, manifest attributes).
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Android.Views
{
    public class ContextThemeWrapper : ContextWrapper
    {
        Resources overrideResources;

        public ContextThemeWrapper()
        {
        }

        public ContextThemeWrapper(Context @base, int themeResId) : base(@base)
        {
            ThemeResId = themeResId;
        }

        public int ThemeResId { get; private set; }

        /// <summary>
        /// Android throws IllegalStateException when this is called a second time or after
        /// Resources has been read; this stub has no such check and replaces any earlier override
        /// on every call.
        /// </summary>
        public virtual void ApplyOverrideConfiguration(Configuration overrideConfiguration)
        {
            overrideResources = overrideConfiguration == null ? null : new Resources(new Configuration(overrideConfiguration));
        }

        public override Resources Resources => overrideResources ?? base.Resources;
    }
}

namespace Android.App
{
    public enum Result
    {
        Canceled = 0,
        Ok = -1
    }

    /// <summary>A request to start an activity: who asked, the intent, and the request code (-1 without result).</summary>
    public sealed class ActivityRequest
    {
        public ActivityRequest(Context from, Intent intent, int requestCode)
        {
            From = from;
            Intent = intent;
            RequestCode = requestCode;
        }

        public Context From { get; }

        public Intent Intent { get; }

        public int RequestCode { get; }
    }

    /// <summary>A permission request an activity made and nobody has answered yet.</summary>
    public sealed class PermissionRequest
    {
        public PermissionRequest(Activity activity, string[] permissions, int requestCode)
        {
            Activity = activity;
            Permissions = permissions;
            RequestCode = requestCode;
        }

        public Activity Activity { get; }

        public string[] Permissions { get; }

        public int RequestCode { get; }
    }

    /// <summary>
    /// What the platform does on the app's behalf, kept for the device: started activities,
    /// permission requests, services, broadcasts, shown dialogs; and the calls into an activity's
    /// protected lifecycle. The hooks only record until a device sets them.
    /// </summary>
    public static class ActivityHost
    {
        public static readonly List<ActivityRequest> Requests = new List<ActivityRequest>();

        public static readonly List<PermissionRequest> PermissionRequests = new List<PermissionRequest>();

        public static readonly List<Intent> Services = new List<Intent>();

        // The started services, one instance per class as Android keeps them.
        static readonly Dictionary<Type, Service> running = new Dictionary<Type, Service>();
        static int startId;

        /// <summary>Starts a service as Android does, on the UI thread: made and created once, then OnStartCommand for each start.</summary>
        public static void RunService(Intent intent)
        {
            var type = intent.ComponentType;
            if (type == null || !typeof(Service).IsAssignableFrom(type))
                return;
            Post(() =>
            {
                if (!running.TryGetValue(type, out var service))
                {
                    service = (Service)Activator.CreateInstance(type, true);
                    service.AttachBase(Application.Context);
                    running[type] = service;
                    service.OnCreate();
                }
                service.OnStartCommand(intent, 0, ++startId);
            });
        }

        /// <summary>Stops the running service of that class (StopService, StopSelf): OnDestroy on the UI thread.</summary>
        public static bool StopService(Type type)
        {
            if (type == null || !running.Remove(type, out var service))
                return false;
            Post(() => service.OnDestroy());
            return true;
        }

        /// <summary>The app's process ends: every running service is destroyed.</summary>
        public static void StopServices()
        {
            foreach (var service in new List<Service>(running.Values))
                service.OnDestroy();
            running.Clear();
        }

        public static readonly List<Intent> Broadcasts = new List<Intent>();

        public static readonly List<Dialog> Dialogs = new List<Dialog>();

        public static Action<Context, Intent, int> Start { get; set; } = (from, intent, requestCode) => Requests.Add(new ActivityRequest(from, intent, requestCode));

        public static Action<Activity, string[], int> RequestPermissions { get; set; } = (activity, permissions, requestCode) => PermissionRequests.Add(new PermissionRequest(activity, permissions, requestCode));

        /// <summary>Called when an activity calls Finish().</summary>
        public static Action<Activity> Finished { get; set; } = activity => { };

        /// <summary>Runs work on the UI thread (RunOnUiThread, MainThread); runs it at once until the device queues it.</summary>
        public static Action<Action> Post { get; set; } = action => action();

        public static void Attach(Activity activity, Context baseContext, Intent intent) => activity.Attach(baseContext, intent);

        public static void DispatchCreate(Activity activity, Bundle savedInstanceState) => activity.PerformCreate(savedInstanceState);

        public static void DispatchStart(Activity activity) => activity.PerformStart();

        public static void DispatchResume(Activity activity) => activity.PerformResume();

        public static void DispatchPause(Activity activity) => activity.PerformPause();

        public static void DispatchStop(Activity activity) => activity.PerformStop();

        public static void DispatchDestroy(Activity activity) => activity.PerformDestroy();

        public static void DispatchSaveInstanceState(Activity activity, Bundle outState) => activity.PerformSaveInstanceState(outState);

        public static void DispatchActivityResult(Activity activity, int requestCode, Result resultCode, Intent data) => activity.PerformActivityResult(requestCode, resultCode, data);
    }

    public class Activity : ContextThemeWrapper
    {
        string title;

        public Activity()
        {
        }

        public virtual Intent Intent { get; set; }

        public string Title
        {
            get => title;
            set => title = value;
        }

        public void SetTitle(int titleId)
        {
            Title = Resources.GetText(titleId);
        }

        public Application Application => Application.Context as Application;

        /// <summary>The view given to SetContentView, and the views added by AddContentView.</summary>
        public View ContentView { get; private set; }

        public IList<View> AddedContentViews { get; } = new List<View>();

        public int ContentLayoutId { get; private set; }

        /// <summary>
        /// This is always null here, unlike Android, which returns the view in the window that
        /// currently holds focus.
        /// </summary>
        public virtual View CurrentFocus => null;

        public ScreenOrientation RequestedOrientation { get; set; } = ScreenOrientation.Unspecified;

        public Result ResultCode { get; private set; } = Result.Canceled;

        public Intent ResultData { get; private set; }

        public bool IsFinishing { get; private set; }

        public bool IsDestroyed { get; private set; }

        internal void Attach(Context baseContext, Intent intent)
        {
            AttachBaseContext(baseContext);
            Intent = intent;
        }

        internal void PerformCreate(Bundle savedInstanceState) => OnCreate(savedInstanceState);

        internal void PerformStart() => OnStart();

        internal void PerformResume() => OnResume();

        internal void PerformPause() => OnPause();

        internal void PerformStop() => OnStop();

        internal void PerformDestroy()
        {
            OnDestroy();
            IsDestroyed = true;
        }

        internal void PerformSaveInstanceState(Bundle outState) => OnSaveInstanceState(outState);

        internal void PerformActivityResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);

        static IEnumerable<Application.IActivityLifecycleCallbacks> Callbacks =>
            (Application.Context as Application)?.LifecycleCallbacks ?? new List<Application.IActivityLifecycleCallbacks>();

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
            foreach (var c in Callbacks) c.OnActivityCreated(this, savedInstanceState);
        }

        protected virtual void OnStart()
        {
            foreach (var c in Callbacks) c.OnActivityStarted(this);
        }

        protected virtual void OnResume()
        {
            foreach (var c in Callbacks) c.OnActivityResumed(this);
        }

        protected virtual void OnPause()
        {
            foreach (var c in Callbacks) c.OnActivityPaused(this);
        }

        protected virtual void OnStop()
        {
            foreach (var c in Callbacks) c.OnActivityStopped(this);
        }

        protected virtual void OnDestroy()
        {
            foreach (var c in Callbacks) c.OnActivityDestroyed(this);
        }

        protected virtual void OnSaveInstanceState(Bundle outState)
        {
            foreach (var c in Callbacks) c.OnActivitySaveInstanceState(this, outState);
        }

        protected virtual void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
        }

        public virtual bool OnCreateOptionsMenu(IMenu menu)
        {
            return true;
        }

        public virtual bool OnOptionsItemSelected(IMenuItem item)
        {
            return false;
        }

        public virtual void OnBackPressed()
        {
            Finish();
        }

        public virtual void OnLowMemory()
        {
        }

        public virtual void SetContentView(View view)
        {
            ContentView = view;
            ContentLayoutId = 0;
        }

        /// <summary>
        /// The layout params are dropped, while Android applies them to the content view.
        /// </summary>
        public virtual void SetContentView(View view, ViewGroup.LayoutParams @params)
        {
            SetContentView(view);
        }

        /// <summary>
        /// Nothing is inflated and ContentView becomes null, unlike Android, which inflates the
        /// layout and makes its root the content view; only the resource id is kept.
        /// </summary>
        public virtual void SetContentView(int layoutResID)
        {
            ContentView = null;
            ContentLayoutId = layoutResID;
        }

        public virtual void AddContentView(View view, ViewGroup.LayoutParams @params)
        {
            AddedContentViews.Add(view);
        }

        public void SetResult(Result resultCode)
        {
            SetResult(resultCode, null);
        }

        public void SetResult(Result resultCode, Intent data)
        {
            ResultCode = resultCode;
            ResultData = data;
        }

        public virtual void Finish()
        {
            if (IsFinishing)
            {
                return;
            }
            IsFinishing = true;
            ActivityHost.Finished(this);
        }

        public virtual void StartActivityForResult(Intent intent, int requestCode)
        {
            ActivityHost.Start(this, intent, requestCode);
        }

        public void RequestPermissions(string[] permissions, int requestCode)
        {
            ActivityHost.RequestPermissions(this, permissions, requestCode);
        }

        public void RunOnUiThread(Action action)
        {
            ActivityHost.Post(action);
        }
    }

    public class Application : ContextWrapper
    {
        static Context current;

        internal readonly List<IActivityLifecycleCallbacks> LifecycleCallbacks = new List<IActivityLifecycleCallbacks>();

        /// <summary>The newest Application made becomes Application.Context.</summary>
        public Application()
        {
            current = this;
        }

        public Application(IntPtr javaReference, JniHandleOwnership transfer) : this()
        {
        }

        /// <summary>
        /// Android gives the one application context made by the platform; this stub, when no
        /// Application exists yet, makes one, whose constructor stores it, so later calls return
        /// that same instance.
        /// </summary>
        public static Context Context => current ?? new Application();

        public virtual void OnCreate()
        {
        }

        public virtual void OnLowMemory()
        {
        }

        public void RegisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback)
        {
            LifecycleCallbacks.Add(callback);
        }

        public void UnregisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback)
        {
            LifecycleCallbacks.Remove(callback);
        }

        public interface IActivityLifecycleCallbacks
        {
            void OnActivityCreated(Activity activity, Bundle savedInstanceState);

            void OnActivityDestroyed(Activity activity);

            void OnActivityPaused(Activity activity);

            void OnActivityResumed(Activity activity);

            void OnActivitySaveInstanceState(Activity activity, Bundle outState);

            void OnActivityStarted(Activity activity);

            void OnActivityStopped(Activity activity);
        }
    }

    /// <summary>A dialog keeps its content view and title; Show/Dismiss add it to and remove it from ActivityHost.Dialogs.</summary>
    public class Dialog : Java.Lang.Object, IDialogInterface
    {
        IDialogInterfaceOnShowListener onShowListener;

        public Dialog(Context context)
        {
            Context = context;
            Window = new Window(context);
        }

        /// <summary>
        /// The theme id is ignored here, while Android styles the dialog with that theme.
        /// </summary>
        public Dialog(Context context, int themeResId) : this(context)
        {
        }

        public Context Context { get; }

        public Window Window { get; }

        public View ContentView { get; private set; }

        public string Title { get; private set; }

        public bool IsShowing { get; private set; }

        public bool CanceledOnTouchOutside { get; private set; } = true;

        public virtual void SetContentView(View view)
        {
            ContentView = view;
        }

        public virtual void SetTitle(string title)
        {
            Title = title;
        }

        public virtual void SetTitle(int titleId)
        {
            Title = Context?.Resources.GetText(titleId);
        }

        public virtual void SetCanceledOnTouchOutside(bool cancel)
        {
            CanceledOnTouchOutside = cancel;
        }

        public void SetOnShowListener(IDialogInterfaceOnShowListener listener)
        {
            onShowListener = listener;
        }

        public virtual void Show()
        {
            if (IsShowing)
            {
                return;
            }
            IsShowing = true;
            ActivityHost.Dialogs.Add(this);
            onShowListener?.OnShow(this);
        }

        /// <summary>Told when a showing dialog goes away (its DialogFragment then removes itself).</summary>
        internal Action Dismissed;

        public virtual void Dismiss()
        {
            bool wasShowing = IsShowing;
            IsShowing = false;
            ActivityHost.Dialogs.Remove(this);
            if (wasShowing)
                Dismissed?.Invoke();
        }

        public virtual void Cancel()
        {
            Dismiss();
        }
    }

    public class AlertDialog : Dialog
    {
        protected AlertDialog(Context context) : base(context)
        {
        }

        protected AlertDialog(Context context, int themeResId) : base(context, themeResId)
        {
        }

        public string Message { get; private set; }

        public View View { get; private set; }

        /// <summary>Button texts and handlers by DialogButtonType (-1 positive, -2 negative, -3 neutral).</summary>
        public IDictionary<int, KeyValuePair<string, EventHandler<DialogClickEventArgs>>> Buttons { get; } =
            new Dictionary<int, KeyValuePair<string, EventHandler<DialogClickEventArgs>>>();

        public void SetMessage(string message)
        {
            Message = message;
        }

        public void SetView(View view)
        {
            View = view;
        }

        public void SetButton(int whichButton, string text, EventHandler<DialogClickEventArgs> handler)
        {
            Buttons[whichButton] = new KeyValuePair<string, EventHandler<DialogClickEventArgs>>(text, handler);
        }

        public class Builder : Java.Lang.Object
        {
            readonly Context context;
            readonly int themeResId;
            string title;
            string message;
            View view;
            readonly Dictionary<int, KeyValuePair<string, EventHandler<DialogClickEventArgs>>> buttons =
                new Dictionary<int, KeyValuePair<string, EventHandler<DialogClickEventArgs>>>();

            public Builder(Context context)
            {
                this.context = context;
            }

            public Builder(Context context, int themeResId)
            {
                this.context = context;
                this.themeResId = themeResId;
            }

            string Text(int id) => context?.Resources.GetText(id);

            public Builder SetTitle(string title)
            {
                this.title = title;
                return this;
            }

            public Builder SetTitle(int titleId) => SetTitle(Text(titleId));

            public Builder SetMessage(string message)
            {
                this.message = message;
                return this;
            }

            public Builder SetMessage(int messageId) => SetMessage(Text(messageId));

            public Builder SetView(View view)
            {
                this.view = view;
                return this;
            }

            Builder Button(int which, string text, EventHandler<DialogClickEventArgs> handler)
            {
                buttons[which] = new KeyValuePair<string, EventHandler<DialogClickEventArgs>>(text, handler);
                return this;
            }

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) => Button((int)DialogButtonType.Positive, text, handler);

            public Builder SetPositiveButton(int textId, EventHandler<DialogClickEventArgs> handler) => Button((int)DialogButtonType.Positive, Text(textId), handler);

            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) => Button((int)DialogButtonType.Negative, text, handler);

            public Builder SetNegativeButton(int textId, EventHandler<DialogClickEventArgs> handler) => Button((int)DialogButtonType.Negative, Text(textId), handler);

            public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) => Button((int)DialogButtonType.Neutral, text, handler);

            public Builder SetNeutralButton(int textId, EventHandler<DialogClickEventArgs> handler) => Button((int)DialogButtonType.Neutral, Text(textId), handler);

            public AlertDialog Create()
            {
                var dialog = new AlertDialog(context, themeResId);
                dialog.SetTitle(title);
                dialog.SetMessage(message);
                dialog.SetView(view);
                foreach (var b in buttons)
                {
                    dialog.Buttons[b.Key] = b.Value;
                }
                return dialog;
            }
        }
    }

    /// <summary>Keeps the date shown (month zero-based, as Android); OnClick with the positive button reports it to the listener.</summary>
    public class DatePickerDialog : AlertDialog
    {
        readonly IOnDateSetListener listener;

        public DatePickerDialog(Context context, IOnDateSetListener listener, int year, int month, int dayOfMonth) : base(context)
        {
            this.listener = listener;
            DatePicker = new Android.Widget.DatePicker(context);
            UpdateDate(year, month, dayOfMonth);
        }

        public Android.Widget.DatePicker DatePicker { get; }

        public int Year { get; private set; }

        public int Month { get; private set; }

        public int DayOfMonth { get; private set; }

        /// <summary>
        /// Only the kept fields change; Android's UpdateDate also moves the DatePicker widget to
        /// the new date, but here DatePicker keeps whatever it had.
        /// </summary>
        public void UpdateDate(int year, int month, int dayOfMonth)
        {
            Year = year;
            Month = month;
            DayOfMonth = dayOfMonth;
        }

        public void OnClick(IDialogInterface dialog, int which)
        {
            if (which == (int)DialogButtonType.Positive)
            {
                // The reported date is the one kept by UpdateDate, not read from the DatePicker
                // widget as Android does, so changes made on the widget never reach the listener.
                listener?.OnDateSet(DatePicker, Year, Month, DayOfMonth);
            }
            Dismiss();
        }

        public interface IOnDateSetListener
        {
            void OnDateSet(Android.Widget.DatePicker view, int year, int month, int dayOfMonth);
        }
    }

    public abstract class Service : ContextWrapper
    {
        public Service()
        {
        }

        public virtual void OnCreate()
        {
        }

        public virtual void OnDestroy()
        {
        }

        public abstract IBinder OnBind(Intent intent);
        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId) { return StartCommandResult.Sticky; }
        /// <summary>
        /// The body is empty: Android moves the service to the foreground and shows the
        /// notification, here nothing happens and no id or notification is kept.
        /// </summary>
        public void StartForeground(int id, Notification notification) { }
        public void StopSelf() { ActivityHost.StopService(GetType()); }
        internal void AttachBase(Context context) { AttachBaseContext(context); }
    }
    public enum StartCommandResult { NotSticky = 2, Sticky = 1 }
    [System.Flags] public enum StartCommandFlags { Redelivery = 1, Retry = 2 }
    public class Notification : Java.Lang.Object { }
    public enum NotificationImportance { Low = 2 }
    public class NotificationChannel : Java.Lang.Object { public NotificationChannel(string id, string name, NotificationImportance importance) { } }
    /// <summary>
    /// No channel is kept or registered, unlike Android, where the channel is created for later
    /// notifications.
    /// </summary>
    public class NotificationManager : Java.Lang.Object { public void CreateNotificationChannel(NotificationChannel channel) { } }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public ConfigChanges ConfigurationChanges { get; set; }
        public bool Exported { get; set; }
        public string Icon { get; set; }
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public string Name { get; set; }
        public bool NoHistory { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public string Theme { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute
    {
        public bool AllowBackup { get; set; }
        public string Icon { get; set; }
        public string Label { get; set; }
        public string Name { get; set; }
        public string Theme { get; set; }
        public bool UsesCleartextTraffic { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public bool Exported { get; set; }
        public string Name { get; set; }
        public string Permission { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; }
        public bool AutoVerify { get; set; }
        public string[] Categories { get; set; }
        public string DataHost { get; set; }
        public string[] DataHosts { get; set; }
        public string DataPathPattern { get; set; }
        public string[] DataPathPatterns { get; set; }
        public string DataScheme { get; set; }
        public string[] DataSchemes { get; set; }
    }
}

namespace Android.App.Job
{
    using Android.Content;
    using Android.OS;

    public sealed class JobParameters : Java.Lang.Object
    {
        public JobParameters(int jobId)
        {
            JobId = jobId;
        }

        public int JobId { get; }
    }

    /// <summary>A job to run: its id and the JobService class that runs it.</summary>
    public sealed class JobInfo : Java.Lang.Object
    {
        JobInfo(int id, ComponentName service)
        {
            Id = id;
            Service = service;
        }

        public int Id { get; }
        public ComponentName Service { get; }

        public sealed class Builder : Java.Lang.Object
        {
            readonly int id;
            readonly ComponentName service;

            public Builder(int jobId, ComponentName jobService)
            {
                id = jobId;
                service = jobService;
            }

            public JobInfo Build()
            {
                return new JobInfo(id, service);
            }
        }
    }

    /// <summary>
    /// Runs a scheduled job at once (its conditions taken as met), on the UI thread: a new job
    /// service gets OnStartJob, and is destroyed when that returns false (the work is done). A job
    /// scheduled again while its work goes on is stopped first.
    /// </summary>
    public sealed class JobScheduler : Java.Lang.Object
    {
        public const int ResultSuccess = 1;
        static readonly Dictionary<int, (JobService service, JobParameters parameters)> working = new Dictionary<int, (JobService, JobParameters)>();

        public int Schedule(JobInfo job)
        {
            ActivityHost.Post(() =>
            {
                if (working.Remove(job.Id, out var old))
                {
                    old.service.OnStopJob(old.parameters);
                    old.service.OnDestroy();
                }
                var service = (JobService)Activator.CreateInstance(job.Service.Type, true);
                service.AttachBase(Application.Context);
                service.OnCreate();
                var parameters = new JobParameters(job.Id);
                if (service.OnStartJob(parameters))
                    working[job.Id] = (service, parameters);
                else
                    service.OnDestroy();
            });
            return ResultSuccess;
        }
    }

    public abstract class JobService : Service
    {
        public JobService()
        {
        }

        public abstract bool OnStartJob(JobParameters @params);

        public abstract bool OnStopJob(JobParameters @params);

        /// <summary>
        /// Android's JobService returns the binder the job scheduler uses to talk to it; this stub
        /// always returns null, and Schedule calls OnStartJob directly.
        /// </summary>
        public sealed override IBinder OnBind(Intent intent)
        {
            return null;
        }
    }
}
