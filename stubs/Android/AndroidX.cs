// Stand-in for the AndroidX libraries (Activity, AppCompat, CardView, Core, Fragment, Lifecycle, RecyclerView, SwipeRefreshLayout, ViewPager2): plain objects that keep state.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.PM;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace AndroidX.Activity
{
    public class ComponentActivity : global::Android.App.Activity
    {
        /// <summary>
        /// Lifecycle here is an empty object that tracks no state and takes no observers, unlike
        /// AndroidX, whose Lifecycle reports the owner's current state and notifies registered
        /// observers as it changes.
        /// </summary>
        global::AndroidX.Lifecycle.Lifecycle lifecycle;

        public global::AndroidX.Lifecycle.Lifecycle Lifecycle
        {
            get { return lifecycle ?? (lifecycle = new global::AndroidX.Lifecycle.Lifecycle()); }
        }
    }
}

namespace AndroidX.Activity.Result
{
    public class ActivityResult : Java.Lang.Object
    {
        public ActivityResult(int resultCode, Intent data)
        {
            ResultCode = resultCode;
            Data = data;
        }

        public int ResultCode { get; }
        public Intent Data { get; }
    }

    public interface IActivityResultCallback
    {
        void OnActivityResult(Java.Lang.Object result);
    }

    // Launch starts the activity or the permission request through the fragment's host; the
    // answer comes back to the callback through FragmentActivity.
    public class ActivityResultLauncher : Java.Lang.Object
    {
        readonly global::AndroidX.Fragment.App.Fragment fragment;

        internal ActivityResultLauncher(global::AndroidX.Fragment.App.Fragment fragment, Contract.ActivityResultContract contract, IActivityResultCallback callback)
        {
            this.fragment = fragment;
            Contract = contract;
            Callback = callback;
        }

        public Contract.ActivityResultContract Contract { get; }
        public IActivityResultCallback Callback { get; }

        /// <summary>
        /// The contract is never consulted in this stub: only an Intent input starts anything, and
        /// any other input, such as a permission name, does nothing. In AndroidX the contract turns
        /// any input into the request and parses the result.
        /// </summary>
        public void Launch(Java.Lang.Object input)
        {
            var host = fragment.Activity;
            if (host != null && input is Intent intent)
            {
                host.LaunchForResult(intent, this);
            }
        }

        public void Launch(string[] input)
        {
            var host = fragment.Activity;
            if (host != null)
            {
                host.LaunchPermissions(input, this);
            }
        }
    }
}

namespace AndroidX.Activity.Result.Contract
{
    public abstract class ActivityResultContract : Java.Lang.Object
    {
    }

    public class ActivityResultContracts : Java.Lang.Object
    {
        public class RequestMultiplePermissions : ActivityResultContract
        {
        }

        public class RequestPermission : ActivityResultContract { }
        public class StartActivityForResult : ActivityResultContract
        {
        }
    }
}

namespace AndroidX.AppCompat.App
{
    using AndroidX.AppCompat.Widget;

    public class AppCompatActivity : global::AndroidX.Fragment.App.FragmentActivity
    {
        ActionBar supportActionBar;

        public ActionBar SupportActionBar
        {
            // This getter never gives null in this stub. On Android, SupportActionBar is null when
            // the theme provides no action bar and no toolbar has been set.
            get { return supportActionBar ?? (supportActionBar = new ActionBar(this, null)); }
        }

        public void SetSupportActionBar(Toolbar toolbar)
        {
            supportActionBar = new ActionBar(this, toolbar);
        }
    }

    // The bar keeps its title; with a toolbar the title is the toolbar's.
    public class ActionBar : Java.Lang.Object
    {
        readonly Context context;
        string title;

        internal ActionBar(Context context, Toolbar toolbar)
        {
            this.context = context;
            Toolbar = toolbar;
        }

        public Toolbar Toolbar { get; }

        public string Title
        {
            get { return Toolbar != null ? Toolbar.Title : title; }
            set
            {
                if (Toolbar != null)
                    Toolbar.Title = value;
                else
                    title = value;
            }
        }

        public string Subtitle { get; set; }
        public View CustomView { get; private set; }
        public bool DisplayShowCustomEnabled { get; private set; }
        public bool DisplayShowTitleEnabled { get; private set; } = true;

        public void SetTitle(string title)
        {
            Title = title;
        }

        public void SetTitle(int resId)
        {
            Title = context.GetString(resId);
        }

        /// <summary>As on Android, the custom view goes into the toolbar, shown while DisplayShowCustomEnabled.</summary>
        public void SetCustomView(View view, LayoutParams layoutParams)
        {
            view.LayoutParameters = layoutParams;
            if (CustomView != null)
                Toolbar?.RemoveView(CustomView);
            CustomView = view;
            view.Visibility = DisplayShowCustomEnabled ? ViewStates.Visible : ViewStates.Gone;
            Toolbar?.AddView(view);
        }

        public void SetDisplayShowCustomEnabled(bool showCustom)
        {
            DisplayShowCustomEnabled = showCustom;
            if (CustomView != null)
                CustomView.Visibility = showCustom ? ViewStates.Visible : ViewStates.Gone;
        }

        public void SetDisplayShowTitleEnabled(bool showTitle)
        {
            DisplayShowTitleEnabled = showTitle;
        }

        public class LayoutParams : ViewGroup.MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height)
            {
            }
        }
    }

    public class AppCompatDialog : global::Android.App.Dialog
    {
        public AppCompatDialog(Context context) : base(context)
        {
        }

        public AppCompatDialog(Context context, int theme) : base(context, theme)
        {
        }
    }

    // The dialog's content view holds the title, the message, the custom view and the buttons;
    // a button click runs its handler and closes the dialog.
    public class AlertDialog : AppCompatDialog
    {
        readonly Dictionary<int, Button> buttons = new Dictionary<int, Button>();

        protected AlertDialog(Context context) : base(context)
        {
        }

        protected AlertDialog(Context context, int theme) : base(context, theme)
        {
        }

        public Button GetButton(int whichButton)
        {
            Button button;
            return buttons.TryGetValue(whichButton, out button) ? button : null;
        }

        void Build(Builder b)
        {
            var layout = new LinearLayout(Context);
            layout.Orientation = Orientation.Vertical;
            if (b.title != null)
                SetTitle(b.title);
            else if (b.titleId != 0)
                SetTitle(b.titleId);
            if (b.message != null || b.messageId != 0)
            {
                var messageView = new TextView(Context);
                if (b.message != null) messageView.Text = b.message; else messageView.SetText(b.messageId);
                layout.AddView(messageView);
            }
            if (b.view != null)
                layout.AddView(b.view);
            var bar = new LinearLayout(Context);
            bar.Orientation = Orientation.Horizontal;
            foreach (var which in new[] { -3, -2, -1 })
            {
                Builder.ButtonSpec spec;
                if (!b.buttons.TryGetValue(which, out spec))
                    continue;
                var button = new Button(Context);
                if (spec.Text != null) button.Text = spec.Text; else button.SetText(spec.TextId);
                var handler = spec.Handler;
                int w = which;
                button.Click += (s, e) =>
                {
                    handler?.Invoke(this, new DialogClickEventArgs(w));
                    Dismiss();
                };
                buttons[which] = button;
                bar.AddView(button);
            }
            layout.AddView(bar);
            SetContentView(layout);
        }

        public class Builder : Java.Lang.Object
        {
            internal class ButtonSpec
            {
                public string Text;
                public int TextId;
                public EventHandler<DialogClickEventArgs> Handler;
            }

            readonly Context context;
            readonly int theme;
            internal string title;
            internal int titleId;
            internal string message;
            internal int messageId;
            internal View view;
            internal readonly Dictionary<int, ButtonSpec> buttons = new Dictionary<int, ButtonSpec>();

            public Builder(Context context)
            {
                this.context = context;
            }

            public Builder(Context context, int theme)
            {
                this.context = context;
                this.theme = theme;
            }

            public Builder SetTitle(string title)
            {
                this.title = title;
                return this;
            }

            public Builder SetTitle(int titleId)
            {
                title = null;
                this.titleId = titleId;
                return this;
            }

            public Builder SetMessage(string message)
            {
                this.message = message;
                return this;
            }

            public Builder SetMessage(int messageId)
            {
                message = null;
                this.messageId = messageId;
                return this;
            }

            public Builder SetView(View view)
            {
                this.view = view;
                return this;
            }

            Builder SetButton(int which, string text, int textId, EventHandler<DialogClickEventArgs> handler)
            {
                buttons[which] = new ButtonSpec { Text = text, TextId = textId, Handler = handler };
                return this;
            }

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                return SetButton(-1, text, 0, handler);
            }

            public Builder SetPositiveButton(int textId, EventHandler<DialogClickEventArgs> handler)
            {
                return SetButton(-1, null, textId, handler);
            }

            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                return SetButton(-2, text, 0, handler);
            }

            public Builder SetNegativeButton(int textId, EventHandler<DialogClickEventArgs> handler)
            {
                return SetButton(-2, null, textId, handler);
            }

            public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                return SetButton(-3, text, 0, handler);
            }

            public Builder SetNeutralButton(int textId, EventHandler<DialogClickEventArgs> handler)
            {
                return SetButton(-3, null, textId, handler);
            }

            public AlertDialog Create()
            {
                var dialog = new AlertDialog(context, theme);
                dialog.Build(this);
                return dialog;
            }
        }
    }
}

namespace AndroidX.AppCompat.Widget
{
    public class Toolbar : ViewGroup
    {
        IMenu menu;
        readonly Dictionary<int, View> itemButtons = new Dictionary<int, View>();

        // The activity's options menu while this toolbar is its support action bar (the host sets it).
        public IMenu ActionBarMenu { get; set; }

        public Toolbar(Context context) : base(context)
        {
        }

        public IMenu Menu
        {
            get { return menu ?? (menu = new MenuBuilder(Context)); }
        }

        public string Title { get; set; }
        public int NavigationIcon { get; private set; }

        public event EventHandler<MenuItemClickEventArgs> MenuItemClick;

        public void SetTitle(string title)
        {
            Title = title;
        }

        public void SetTitle(int resId)
        {
            Title = Context.GetString(resId);
        }

        /// <summary>
        /// The colour is ignored in this stub. The AndroidX Toolbar redraws its title in the given
        /// colour.
        /// </summary>
        public void SetTitleTextColor(int color)
        {
        }

        public void SetNavigationIcon(int resId)
        {
            NavigationIcon = resId;
        }

        // As on Android, where the toolbar's ActionMenuView gives each menu item's button the item's id.
        public override View FindViewById(int id)
        {
            var found = base.FindViewById(id);
            if (found == null && (menu?.FindItem(id) ?? ActionBarMenu?.FindItem(id)) != null)
            {
                if (!itemButtons.TryGetValue(id, out found))
                {
                    found = new View(Context) { Id = id };
                    itemButtons[id] = found;
                }
            }
            return found;
        }

        // For a host: a tap on a toolbar menu item.
        public bool PerformMenuItemClick(IMenuItem item)
        {
            var e = new MenuItemClickEventArgs(true, item);
            MenuItemClick?.Invoke(this, e);
            return e.Handled;
        }

        public class MenuItemClickEventArgs : EventArgs
        {
            public MenuItemClickEventArgs(bool handled, IMenuItem item)
            {
                Handled = handled;
                Item = item;
            }

            public bool Handled { get; set; }
            public IMenuItem Item { get; }
        }
    }

    public class LinearLayoutCompat : ViewGroup
    {
        public LinearLayoutCompat(Context context) : base(context)
        {
        }
    }

    public class SearchView : LinearLayoutCompat
    {
        public SearchView(Context context) : base(context)
        {
        }

        public string QueryHint { get; set; }
        public string Query { get; private set; } = "";

        public event EventHandler<QueryTextChangeEventArgs> QueryTextChange;

        public void SetQueryHint(string hint)
        {
            QueryHint = hint;
        }

        /// <summary>
        /// The submit argument is ignored in this stub; only QueryTextChange is raised. The
        /// AndroidX SearchView also submits the query when submit is true.
        /// </summary>
        public void SetQuery(string query, bool submit)
        {
            Query = query ?? "";
            QueryTextChange?.Invoke(this, new QueryTextChangeEventArgs(true, Query));
        }

        public class QueryTextChangeEventArgs : EventArgs
        {
            public QueryTextChangeEventArgs(bool handled, string newText)
            {
                Handled = handled;
                NewText = newText;
            }

            public bool Handled { get; set; }
            public string NewText { get; }
        }
    }
}

namespace AndroidX.CardView.Widget
{
    public class CardView : FrameLayout
    {
        public CardView(Context context) : base(context)
        {
        }

        public float CardElevation { get; set; }
        public float Radius { get; set; }

        /// <summary>
        /// The colour is ignored in this stub. The AndroidX CardView repaints its background with
        /// it.
        /// </summary>
        public void SetCardBackgroundColor(int color)
        {
        }
    }
}

namespace AndroidX.ConstraintLayout.Widget
{
    internal class Placeholder
    {
    }
}

namespace AndroidX.CoordinatorLayout.Widget
{
    internal class Placeholder
    {
    }
}

namespace AndroidX.Core.App
{
    public class ActivityCompat : global::AndroidX.Core.Content.ContextCompat
    {
        /// <summary>
        /// This stub always gives false. On Android the answer is true after the user has denied
        /// the permission without choosing not to be asked again.
        /// </summary>
        public static bool ShouldShowRequestPermissionRationale(global::Android.App.Activity activity, string permission)
        {
            return false;
        }
    }

    /// <summary>
    /// This builder ignores every argument and builds an empty Notification. The AndroidX builder
    /// carries the channel, title, text, icon and ongoing flag into the notification it builds.
    /// </summary>
    public class NotificationCompat : Java.Lang.Object { public class Builder : Java.Lang.Object { public Builder(Context c, string ch) { } public Builder SetContentTitle(string s) => this; public Builder SetContentText(string s) => this; public Builder SetSmallIcon(int i) => this; public Builder SetOngoing(bool b) => this; public global::Android.App.Notification Build() => new global::Android.App.Notification(); } }
    public class NotificationManagerCompat : Java.Lang.Object
    {
        public static NotificationManagerCompat From(Context context)
        {
            return new NotificationManagerCompat();
        }

        public bool AreNotificationsEnabled()
        {
            // This stub always gives true. On Android the answer is false when the user has turned
            // notifications off for the app.
            return true;
        }
    }
}

namespace AndroidX.Core.Content
{
    public class ContextCompat : Java.Lang.Object
    {
        public static Permission CheckSelfPermission(Context context, string permission)
        {
            // This stub grants every permission. On Android, Permission.Denied comes back for any
            // permission the app has not been granted.
            return Permission.Granted;
        }

        public static Drawable GetDrawable(Context context, int id)
        {
            return context.GetDrawable(id);
        }
    }

    public class FileProvider : Java.Lang.Object
    {
        public static global::Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file)
        {
            // This stub joins the authority and the bare file name without reading any configured
            // paths. AndroidX maps the file through the provider's configured roots and throws for
            // a file outside them.
            return global::Android.Net.Uri.Parse("content://" + authority + "/" + file.Name);
        }
    }
}

namespace AndroidX.Core.Content.PM
{
    internal class Placeholder
    {
    }
}

namespace AndroidX.Core.Content.Resources
{
    public class ResourcesCompat : Java.Lang.Object
    {
        public static global::Android.Graphics.Typeface GetFont(Context context, int id)
        {
            // The id is ignored in this stub, and the default typeface comes back. AndroidX loads
            // the font resource with that id.
            return global::Android.Graphics.Typeface.Default;
        }
    }
}

namespace AndroidX.Core.Graphics
{
    internal class Placeholder
    {
    }
}

namespace AndroidX.Core.Graphics.Drawable
{
    internal class Placeholder
    {
    }
}

namespace AndroidX.Core.View
{
    internal class Placeholder
    {
    }
}

namespace AndroidX.Core.Widget
{
    public class NestedScrollView : FrameLayout
    {
        public NestedScrollView(Context context) : base(context)
        {
        }
    }
}

namespace AndroidX.DrawerLayout.Widget
{
    internal class Placeholder
    {
    }
}

namespace AndroidX.Fragment.App
{
    using AndroidX.Activity.Result;
    using AndroidX.Activity.Result.Contract;

    // Keeps the fragment manager, routes results of launchers and fragments back to them, and
    // moves its fragments through the lifecycle with the activity.
    public class FragmentActivity : global::AndroidX.Activity.ComponentActivity
    {
        FragmentManager supportFragmentManager;
        readonly Dictionary<int, Action<int, Intent>> resultTargets = new Dictionary<int, Action<int, Intent>>();
        readonly Dictionary<int, Action<string[], Permission[]>> permissionTargets = new Dictionary<int, Action<string[], Permission[]>>();
        int nextRequestCode = 0xF000;

        internal int FragmentState = FragmentManager.Created;

        void MoveFragments(int state)
        {
            FragmentState = state;
            supportFragmentManager?.MoveTo(state);
        }

        public FragmentManager SupportFragmentManager
        {
            get { return supportFragmentManager ?? (supportFragmentManager = new FragmentManager(this)); }
        }

        internal void StartActivityForResult(Intent intent, int requestCode, Action<int, Intent> target)
        {
            resultTargets[requestCode] = target;
            StartActivityForResult(intent, requestCode);
        }

        internal void RequestPermissions(string[] permissions, int requestCode, Action<string[], Permission[]> target)
        {
            permissionTargets[requestCode] = target;
            RequestPermissions(permissions, requestCode);
        }

        internal void LaunchForResult(Intent intent, ActivityResultLauncher launcher)
        {
            StartActivityForResult(intent, nextRequestCode++, (resultCode, data) =>
                launcher.Callback?.OnActivityResult(new ActivityResult(resultCode, data)));
        }

        internal void LaunchPermissions(string[] permissions, ActivityResultLauncher launcher)
        {
            RequestPermissions(permissions, nextRequestCode++, (names, grants) =>
            {
                var map = new Java.Util.HashMap();
                for (int i = 0; i < names.Length; i++)
                    map.Put(names[i], i < grants.Length && grants[i] == Permission.Granted);
                launcher.Callback?.OnActivityResult(map);
            });
        }

        protected override void OnActivityResult(int requestCode, global::Android.App.Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            Action<int, Intent> target;
            if (resultTargets.TryGetValue(requestCode, out target))
            {
                resultTargets.Remove(requestCode);
                target((int)resultCode, data);
            }
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            Action<string[], Permission[]> target;
            if (permissionTargets.TryGetValue(requestCode, out target))
            {
                permissionTargets.Remove(requestCode);
                target(permissions, grantResults);
            }
        }

        protected override void OnStart()
        {
            base.OnStart();
            MoveFragments(FragmentManager.Started);
        }

        protected override void OnResume()
        {
            base.OnResume();
            MoveFragments(FragmentManager.Resumed);
        }

        protected override void OnPause()
        {
            MoveFragments(FragmentManager.Started);
            base.OnPause();
        }

        protected override void OnStop()
        {
            MoveFragments(FragmentManager.Created);
            base.OnStop();
        }

        protected override void OnDestroy()
        {
            MoveFragments(FragmentManager.None);
            base.OnDestroy();
        }
    }

    public class Fragment : Java.Lang.Object
    {
        internal int state;
        internal int containerId;
        internal FragmentManager manager;

        public Fragment()
        {
        }

        public FragmentActivity Activity { get { return manager?.Host; } }
        public Context Context { get { return Activity; } }
        public Android.Content.Res.Resources Resources { get { return Context?.Resources; } }
        public View View { get; internal set; }
        public string Tag { get; internal set; }
        public bool IsHidden { get; internal set; }
        public bool HasOptionsMenu { get; set; }

        public virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return null;
        }

        public virtual void OnViewCreated(View view, Bundle savedInstanceState)
        {
        }

        public virtual void OnStart()
        {
        }

        public virtual void OnResume()
        {
        }

        public virtual void OnPause()
        {
        }

        public virtual void OnStop()
        {
        }

        public virtual void OnDestroy()
        {
        }

        public virtual void OnSaveInstanceState(Bundle outState)
        {
        }

        public virtual void OnLowMemory()
        {
        }

        public virtual void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
        }

        public virtual bool OnOptionsItemSelected(IMenuItem item)
        {
            return false;
        }

        public virtual void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }

        public void StartActivity(Intent intent)
        {
            Activity.StartActivity(intent);
        }

        public void StartActivityForResult(Intent intent, int requestCode)
        {
            Activity.StartActivityForResult(intent, requestCode, (resultCode, data) => OnActivityResult(requestCode, resultCode, data));
        }

        public void RequestPermissions(string[] permissions, int requestCode)
        {
            Activity.RequestPermissions(permissions, requestCode, (names, grants) => OnRequestPermissionsResult(requestCode, names, grants));
        }

        public ActivityResultLauncher RegisterForActivityResult(ActivityResultContract contract, IActivityResultCallback callback)
        {
            return new ActivityResultLauncher(this, contract, callback);
        }

        // Called by the manager as the fragment comes up: the dialog of a DialogFragment is made
        // here, before the view.
        internal virtual void CreateView(ViewGroup container)
        {
            // A null inflater and a null saved state are passed here. In AndroidX, OnCreateView
            // gets the host's LayoutInflater, so code that inflates through that argument fails in
            // this stub.
            View = OnCreateView(null, container, null);
            if (View != null && container != null)
                container.AddView(View);
            if (View != null)
                OnViewCreated(View, null);
        }

        internal virtual void Started()
        {
            OnStart();
        }
    }

    public class DialogFragment : Fragment
    {
        public DialogFragment()
        {
        }

        public global::Android.App.Dialog Dialog { get; private set; }
        public bool ShowsDialog { get; set; }

        public virtual global::Android.App.Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            return new global::Android.App.Dialog(Context);
        }

        public void Show(FragmentManager manager, string tag)
        {
            ShowsDialog = true;
            manager.Add(this, 0, tag);
        }

        public void Dismiss()
        {
            Dialog?.Dismiss();
            manager?.Remove(this);
        }

        internal override void CreateView(ViewGroup container)
        {
            if (!ShowsDialog)
            {
                base.CreateView(container);
                return;
            }
            Dialog = OnCreateDialog(null);
            if (Dialog != null)
                Dialog.Dismissed = () => manager?.Remove(this);
            View = OnCreateView(null, null, null);
            if (View != null)
            {
                Dialog?.SetContentView(View);
                OnViewCreated(View, null);
            }
        }

        internal override void Started()
        {
            base.Started();
            if (ShowsDialog)
                Dialog?.Show();
        }
    }

    // Transactions run at once when committed; each fragment is brought to the state of the
    // host activity (created, started, resumed) and follows it from then on.
    public class FragmentManager : Java.Lang.Object
    {
        internal const int None = 0;
        internal const int Created = 1;
        internal const int Started = 2;
        internal const int Resumed = 3;

        readonly List<Fragment> fragments = new List<Fragment>();
        int hostState;

        internal FragmentManager(FragmentActivity host)
        {
            Host = host;
            hostState = host.FragmentState;
        }

        internal FragmentActivity Host { get; }

        public IList<Fragment> Fragments { get { return fragments.AsReadOnly(); } }

        public FragmentTransaction BeginTransaction()
        {
            return new FragmentTransaction(this);
        }

        internal void Add(Fragment fragment, int containerId, string tag)
        {
            if (fragments.Contains(fragment))
                return;
            fragment.manager = this;
            fragment.containerId = containerId;
            fragment.Tag = tag;
            fragments.Add(fragment);
            Bring(fragment, hostState);
        }

        internal void Remove(Fragment fragment)
        {
            if (!fragments.Contains(fragment))
                return;
            Bring(fragment, None);
            var parent = fragment.View?.Parent as ViewGroup;
            parent?.RemoveView(fragment.View);
            fragments.Remove(fragment);
        }

        internal void MoveTo(int state)
        {
            hostState = state;
            foreach (var fragment in fragments.ToArray())
                Bring(fragment, state);
        }

        ViewGroup FindContainer(int id)
        {
            var found = Host.ContentView?.FindViewById(id) as ViewGroup;
            foreach (var view in Host.AddedContentViews)
                found = found ?? view.FindViewById(id) as ViewGroup;
            return found;
        }

        void Bring(Fragment f, int target)
        {
            while (f.state < target)
            {
                f.state++;
                if (f.state == Created)
                {
                    f.OnCreate(null);
                    f.CreateView(f.containerId != 0 ? FindContainer(f.containerId) : null);
                }
                else if (f.state == Started)
                    f.Started();
                else if (f.state == Resumed)
                    f.OnResume();
            }
            while (f.state > target)
            {
                if (f.state == Resumed)
                    f.OnPause();
                else if (f.state == Started)
                    f.OnStop();
                else if (f.state == Created)
                    f.OnDestroy();
                f.state--;
            }
        }
    }

    public class FragmentTransaction : Java.Lang.Object
    {
        readonly FragmentManager manager;
        readonly List<Action> operations = new List<Action>();

        internal FragmentTransaction(FragmentManager manager)
        {
            this.manager = manager;
        }

        public FragmentTransaction Add(int containerViewId, Fragment fragment, string tag)
        {
            operations.Add(() => manager.Add(fragment, containerViewId, tag));
            return this;
        }

        public FragmentTransaction Replace(int containerViewId, Fragment fragment)
        {
            operations.Add(() =>
            {
                foreach (var f in new List<Fragment>(manager.Fragments))
                {
                    if (f.containerId == containerViewId && f != fragment)
                        manager.Remove(f);
                }
                manager.Add(fragment, containerViewId, null);
            });
            return this;
        }

        public FragmentTransaction Hide(Fragment fragment)
        {
            operations.Add(() =>
            {
                fragment.IsHidden = true;
                if (fragment.View != null)
                    fragment.View.Visibility = ViewStates.Gone;
            });
            return this;
        }

        public FragmentTransaction Show(Fragment fragment)
        {
            operations.Add(() =>
            {
                fragment.IsHidden = false;
                if (fragment.View != null)
                    fragment.View.Visibility = ViewStates.Visible;
            });
            return this;
        }

        public int Commit()
        {
            // Every operation runs at once inside Commit in this stub, and Commit always returns
            // 0. AndroidX schedules a committed transaction to run later on the main thread. Its
            // Commit returns the back-stack entry id, or a negative number when the transaction
            // was not added to the back stack.
            foreach (var operation in operations)
                operation();
            operations.Clear();
            return 0;
        }
    }
}

namespace AndroidX.Lifecycle
{
    public class Lifecycle : Java.Lang.Object
    {
    }
}

namespace AndroidX.RecyclerView.Widget
{
    // Keeps its adapter and layout manager and, on SetAdapter and on every Notify*, builds one
    // row per adapter item through OnCreateViewHolder/OnBindViewHolder; the rows are its
    // children.
    public class RecyclerView : ViewGroup
    {
        Adapter adapter;
        LayoutManager layoutManager;
        readonly List<ItemDecoration> decorations = new List<ItemDecoration>();
        readonly List<ViewHolder> holders = new List<ViewHolder>();
        bool building;

        public RecyclerView(Context context) : base(context)
        {
        }

        public int ItemDecorationCount { get { return decorations.Count; } }

        // The rows as built, one holder per adapter item.
        public IList<ViewHolder> ViewHolders { get { return holders.AsReadOnly(); } }

        public Adapter GetAdapter()
        {
            return adapter;
        }

        public void SetAdapter(Adapter adapter)
        {
            this.adapter?.observers.Remove(this);
            this.adapter = adapter;
            adapter?.observers.Add(this);
            Rebuild();
        }

        public LayoutManager GetLayoutManager()
        {
            return layoutManager;
        }

        public void SetLayoutManager(LayoutManager layout)
        {
            layoutManager = layout;
            if (layout != null)
                layout.recyclerView = this;
        }

        public void AddItemDecoration(ItemDecoration decor)
        {
            decorations.Add(decor);
        }

        public ItemDecoration GetItemDecorationAt(int index)
        {
            return decorations[index];
        }

        public void RemoveItemDecorationAt(int index)
        {
            decorations.RemoveAt(index);
        }

        internal void Rebuild()
        {
            if (building)
                return;
            building = true;
            try
            {
                RemoveAllViews();
                holders.Clear();
                if (adapter == null)
                    return;
                int count = adapter.ItemCount;
                for (int i = 0; i < count; i++)
                {
                    var holder = adapter.OnCreateViewHolder(this, adapter.GetItemViewType(i));
                    holder.position = i;
                    holder.ItemViewType = adapter.GetItemViewType(i);
                    adapter.OnBindViewHolder(holder, i);
                    holders.Add(holder);
                    if (holder.ItemView.Parent is ViewGroup parent)
                        parent.RemoveView(holder.ItemView);
                    AddView(holder.ItemView);
                }
            }
            finally
            {
                building = false;
            }
        }

        public abstract class Adapter : Java.Lang.Object
        {
            internal readonly List<RecyclerView> observers = new List<RecyclerView>();

            public abstract int ItemCount { get; }

            public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);

            public abstract void OnBindViewHolder(ViewHolder holder, int position);

            public virtual int GetItemViewType(int position)
            {
                return 0;
            }

            /// <summary>
            /// Every Notify* call ends here and rebuilds all rows whatever the positions passed. In
            /// AndroidX, the item and range notifications update only the affected rows.
            /// </summary>
            void Changed()
            {
                foreach (var view in observers.ToArray())
                    view.Rebuild();
            }

            public void NotifyDataSetChanged()
            {
                Changed();
            }

            public void NotifyItemChanged(int position)
            {
                Changed();
            }

            public void NotifyItemInserted(int position)
            {
                Changed();
            }

            public void NotifyItemRemoved(int position)
            {
                Changed();
            }

            public void NotifyItemRangeRemoved(int positionStart, int itemCount)
            {
                Changed();
            }
        }

        public abstract class ViewHolder : Java.Lang.Object
        {
            internal int position = -1;

            protected ViewHolder(View itemView)
            {
                ItemView = itemView;
            }

            public View ItemView { get; }
            public int ItemViewType { get; internal set; }
            public int AdapterPosition { get { return position; } }
            public int BindingAdapterPosition { get { return position; } }
            public int LayoutPosition { get { return position; } }
        }

        public abstract class LayoutManager : Java.Lang.Object
        {
            internal RecyclerView recyclerView;
        }

        public abstract class ItemDecoration : Java.Lang.Object
        {
        }
    }

    public class LinearLayoutManager : RecyclerView.LayoutManager
    {
        public const int Horizontal = 0;
        public const int Vertical = 1;

        public LinearLayoutManager(Context context)
        {
        }

        public int Orientation { get; set; } = Vertical;

        // Every row counts as visible.
        public int FindLastCompletelyVisibleItemPosition()
        {
            return recyclerView == null ? -1 : recyclerView.ViewHolders.Count - 1;
        }
    }

    public class GridLayoutManager : LinearLayoutManager
    {
        public GridLayoutManager(Context context, int spanCount) : base(context)
        {
            SpanCount = spanCount;
        }

        public int SpanCount { get; set; }
    }

    public class DividerItemDecoration : RecyclerView.ItemDecoration
    {
        public DividerItemDecoration(Context context, int orientation)
        {
        }

        public Drawable Drawable { get; set; }
    }

    // Attached to a list it keeps the callback; a host calls Swipe to swipe a row.
    public class ItemTouchHelper : RecyclerView.ItemDecoration
    {
        public const int Up = 1;
        public const int Down = 2;
        public const int Left = 4;
        public const int Right = 8;
        public const int ActionStateIdle = 0;
        public const int ActionStateSwipe = 1;
        public const int ActionStateDrag = 2;

        public ItemTouchHelper(Callback callback)
        {
            TouchCallback = callback;
        }

        public Callback TouchCallback { get; }
        public RecyclerView RecyclerView { get; private set; }

        /// <summary>As on Android, attaching to another list (or to null) first detaches the helper from its list.</summary>
        public void AttachToRecyclerView(RecyclerView recyclerView)
        {
            if (RecyclerView == recyclerView)
                return;
            for (int i = (RecyclerView?.ItemDecorationCount ?? 0) - 1; i >= 0; i--)
            {
                if (RecyclerView.GetItemDecorationAt(i) == this)
                    RecyclerView.RemoveItemDecorationAt(i);
            }
            RecyclerView = recyclerView;
            recyclerView?.AddItemDecoration(this);
        }

        /// <summary>
        /// A finger drags the row a third of the screen wide that way (the callback draws it as it
        /// moves) and lets go.
        /// </summary>
        public void Swipe(RecyclerView.ViewHolder holder, int direction)
        {
            TouchCallback.OnSelectedChanged(holder, ActionStateSwipe);
            float dX = new global::Android.Util.DisplayMetrics().WidthPixels / 3f * (direction == Left ? -1 : 1);
            TouchCallback.OnChildDraw(new global::Android.Graphics.Canvas(), RecyclerView, holder, dX, 0, ActionStateSwipe, true);
            TouchCallback.OnSwiped(holder, direction);
            TouchCallback.OnSelectedChanged(null, ActionStateIdle);
        }

        public abstract class Callback : Java.Lang.Object
        {
            public virtual bool OnMove(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder, RecyclerView.ViewHolder target)
            {
                return false;
            }

            public abstract void OnSwiped(RecyclerView.ViewHolder viewHolder, int direction);

            public virtual void OnSelectedChanged(RecyclerView.ViewHolder viewHolder, int actionState)
            {
            }

            public virtual void OnChildDraw(global::Android.Graphics.Canvas c, RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder, float dX, float dY, int actionState, bool isCurrentlyActive)
            {
            }
        }

        public abstract class SimpleCallback : Callback
        {
            protected SimpleCallback(int dragDirs, int swipeDirs)
            {
                DragDirs = dragDirs;
                SwipeDirs = swipeDirs;
            }

            public int DragDirs { get; }
            public int SwipeDirs { get; }
        }
    }
}

namespace AndroidX.SwipeRefreshLayout.Widget
{
    public class SwipeRefreshLayout : ViewGroup
    {
        public SwipeRefreshLayout(Context context) : base(context)
        {
        }
    }
}

namespace AndroidX.ViewPager2.Adapter
{
    using System.Collections.Generic;
    using AndroidX.Fragment.App;
    using AndroidX.RecyclerView.Widget;

    // Each page is a frame holding the fragment that CreateFragment gives for its position.
    public abstract class FragmentStateAdapter : RecyclerView.Adapter
    {
        readonly FragmentManager fragmentManager;
        readonly Dictionary<int, Fragment> pages = new Dictionary<int, Fragment>();

        protected FragmentStateAdapter(FragmentActivity fragmentActivity)
        {
            fragmentManager = fragmentActivity.SupportFragmentManager;
        }

        protected FragmentStateAdapter(FragmentManager fragmentManager, global::AndroidX.Lifecycle.Lifecycle lifecycle)
        {
            // The lifecycle argument is ignored in this stub. AndroidX uses it to move page
            // fragments through their lifecycle.
            this.fragmentManager = fragmentManager;
        }

        public abstract Fragment CreateFragment(int position);

        public virtual long GetItemId(int position)
        {
            return position;
        }

        public virtual bool ContainsItem(long itemId)
        {
            return itemId >= 0 && itemId < ItemCount;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var frame = new FrameLayout(parent.Context);
            frame.Id = View.GenerateViewId();
            return new FragmentViewHolder(frame);
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            Fragment old;
            if (pages.TryGetValue(position, out old))
                fragmentManager.Remove(old);
            var fragment = CreateFragment(position);
            pages[position] = fragment;
            fragmentManager.Add(fragment, 0, null);
            if (fragment.View != null)
                ((FrameLayout)holder.ItemView).AddView(fragment.View);
        }

        class FragmentViewHolder : RecyclerView.ViewHolder
        {
            public FragmentViewHolder(View itemView) : base(itemView)
            {
            }
        }
    }
}

namespace AndroidX.ViewPager2.Widget
{
    using AndroidX.RecyclerView.Widget;

    // The pages are the rows of an inner RecyclerView; changing CurrentItem raises the
    // registered page-change callbacks.
    public class ViewPager2 : ViewGroup
    {
        public const int ScrollStateIdle = 0;
        public const int ScrollStateDragging = 1;
        public const int ScrollStateSettling = 2;

        readonly RecyclerView recyclerView;
        readonly List<OnPageChangeCallback> callbacks = new List<OnPageChangeCallback>();

        public ViewPager2(Context context) : base(context)
        {
            recyclerView = new RecyclerView(context);
            AddView(recyclerView);
        }

        public RecyclerView.Adapter Adapter
        {
            get { return recyclerView.GetAdapter(); }
            set { recyclerView.SetAdapter(value); }
        }

        public int CurrentItem { get; private set; }
        public int OffscreenPageLimit { get; set; }
        public bool UserInputEnabled { get; set; } = true;
        public IPageTransformer PageTransformer { get; private set; }

        public void RegisterOnPageChangeCallback(OnPageChangeCallback callback)
        {
            callbacks.Add(callback);
        }

        public void SetPageTransformer(IPageTransformer transformer)
        {
            PageTransformer = transformer;
        }

        /// <summary>
        /// OnPageScrolled is never raised in this stub. The AndroidX ViewPager2 reports scroll
        /// offsets through it while a page moves.
        /// </summary>
        public void SetCurrentItem(int item, bool smoothScroll)
        {
            int count = Adapter?.ItemCount ?? 0;
            if (count == 0)
                return;
            item = Math.Max(0, Math.Min(item, count - 1));
            if (item == CurrentItem)
                return;
            CurrentItem = item;
            if (smoothScroll)
                foreach (var c in callbacks.ToArray()) c.OnPageScrollStateChanged(ScrollStateSettling);
            foreach (var c in callbacks.ToArray()) c.OnPageSelected(item);
            if (smoothScroll)
                foreach (var c in callbacks.ToArray()) c.OnPageScrollStateChanged(ScrollStateIdle);
        }

        public abstract class OnPageChangeCallback : Java.Lang.Object
        {
            public virtual void OnPageScrollStateChanged(int state)
            {
            }

            public virtual void OnPageScrolled(int position, float positionOffset, int positionOffsetPixels)
            {
            }

            public virtual void OnPageSelected(int position)
            {
            }
        }

        public interface IPageTransformer
        {
            void TransformPage(View page, float position);
        }
    }
}
