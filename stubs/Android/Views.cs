// Stand-in for Android.Views and Android.Views.InputMethods (Mono.Android): views that keep what the code sets.
using System;
using System.Collections.Generic;
using System.Threading;
using Android.Animation;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Util;

namespace Android.Views
{
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8
    }

    [Flags]
    public enum GravityFlags
    {
        NoGravity = 0,
        CenterHorizontal = 1,
        Left = 3,
        Right = 5,
        FillHorizontal = 7,
        CenterVertical = 16,
        Center = 17,
        Top = 48,
        Bottom = 80,
        FillVertical = 112,
        Fill = 119,
        Start = 8388611,
        End = 8388613
    }

    public enum TextAlignment
    {
        Inherit = 0,
        Gravity = 1,
        TextStart = 2,
        TextEnd = 3,
        Center = 4,
        ViewStart = 5,
        ViewEnd = 6
    }

    public enum LayoutDirection
    {
        Ltr = 0,
        Rtl = 1,
        Inherit = 2,
        Locale = 3
    }

    public enum OverScrollMode
    {
        Always = 0,
        IfContentScrolls = 1,
        Never = 2
    }

    public enum FeedbackConstants
    {
        LongPress = 0,
        VirtualKey = 1,
        KeyboardTap = 3
    }

    [Flags]
    public enum ShowAsAction
    {
        Never = 0,
        IfRoom = 1,
        Always = 2,
        WithText = 4,
        CollapseActionView = 8
    }

    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
        Move = 2,
        Cancel = 3,
        Outside = 4,
        PointerDown = 5,
        PointerUp = 6,
        Mask = 255
    }

    public interface IViewParent
    {
        IViewParent Parent { get; }
    }

    public class View : Java.Lang.Object
    {
        static int nextGeneratedId = 1;

        Context context;
        bool clickable;
        bool enabled = true;

        public View(Context context)
        {
            this.context = context;
        }

        public View(Context context, IAttributeSet attrs) : this(context)
        {
        }

        public View(Context context, IAttributeSet attrs, int defStyleAttr) : this(context)
        {
        }

        public static int GenerateViewId()
        {
            // Ids run 1, 2, 3 and on with no upper bound, where Android's generator wraps back to
            // 1 after 0x00FFFFFF so as not to reach the range of resource ids.
            return Interlocked.Increment(ref nextGeneratedId) - 1;
        }

        public Context Context => context;
        public Resources Resources => context?.Resources;

        public int Id { get; set; } = -1;
        public Java.Lang.Object Tag { get; set; }
        public string ContentDescription { get; set; }
        public ViewStates Visibility { get; set; } = ViewStates.Visible;
        public virtual bool Enabled { get => enabled; set => enabled = value; }
        public bool Clickable { get => clickable; set => clickable = value; }
        public bool LongClickable { get; set; }
        public bool Focusable { get; set; }
        public bool HapticFeedbackEnabled { get; set; }
        public bool ClipToOutline { get; set; }
        public ViewGroup.LayoutParams LayoutParameters { get; set; }
        public IViewParent Parent { get; internal set; }

        public View RootView
        {
            get
            {
                View v = this;
                while (v.Parent is View p)
                    v = p;
                return v;
            }
        }

        public Drawable Background { get; set; }
        public ColorStateList BackgroundTintList { get; set; }
        public ColorStateList ForegroundTintList { get; set; }
        public float Alpha { get; set; } = 1;
        public float Elevation { get; set; }
        public float Rotation { get; set; }
        public float ScaleX { get; set; } = 1;
        public float ScaleY { get; set; } = 1;
        public float TranslationX { get; set; }
        public float TranslationY { get; set; }
        public LayoutDirection LayoutDirection { get; set; }
        public OverScrollMode OverScrollMode { get; set; }
        public TextAlignment TextAlignment { get; set; }

        // No layout is done: positions and sizes stay 0 unless the code moves the view.
        public int Left { get; protected set; }
        public int Top { get; protected set; }
        public int Right { get; protected set; }
        public int Bottom { get; protected set; }
        public int Width => Right - Left;
        public int Height => Bottom - Top;
        public int ScrollX { get; private set; }
        public int ScrollY { get; private set; }

        float x, y, z;
        public float GetX() { return x; }
        public float GetY() { return y; }
        public void SetX(float x) { this.x = x; }
        public void SetY(float y) { this.y = y; }
        public void SetZ(float z) { this.z = z; }

        public void GetLocationOnScreen(int[] location)
        {
            // Only the view's own X and Y are reported, where Android adds the offsets of every
            // parent and any translation to give the true place on the screen.
            location[0] = (int)x;
            location[1] = (int)y;
        }

        /// <summary>
        /// Always null, so it reads as a view not attached to a window, which on Android gives null
        /// too.
        /// </summary>
        public IBinder WindowToken => null;

        public bool IsFocused { get; private set; }
        public bool HasFocus => IsFocused;

        public event EventHandler Click
        {
            add { click += value; Clickable = true; }
            remove { click -= value; }
        }
        EventHandler click;

        public event EventHandler<LongClickEventArgs> LongClick
        {
            add { longClick += value; LongClickable = true; }
            remove { longClick -= value; }
        }
        EventHandler<LongClickEventArgs> longClick;

        public event EventHandler<FocusChangeEventArgs> FocusChange;
        public event EventHandler<LayoutChangeEventArgs> LayoutChange;
        public event EventHandler<ScrollChangeEventArgs> ScrollChange;

        /// <summary>Raises Click as a tap on the view does; false if nothing listens.</summary>
        public virtual bool PerformClick()
        {
            if (click == null)
                return false;
            click(this, EventArgs.Empty);
            return true;
        }

        public virtual bool PerformLongClick()
        {
            if (longClick == null)
                return false;
            var e = new LongClickEventArgs(true);
            longClick(this, e);
            return e.Handled;
        }

        public bool RequestFocus()
        {
            // Focus is taken even when Focusable is false, other views keep theirs, and the result
            // is true, where Android declines a view that can't take focus, returns false, and
            // moves focus away from the view that held it.
            if (!IsFocused)
            {
                IsFocused = true;
                FocusChange?.Invoke(this, new FocusChangeEventArgs(true));
            }
            return true;
        }

        public virtual void ClearFocus()
        {
            if (IsFocused)
            {
                IsFocused = false;
                FocusChange?.Invoke(this, new FocusChangeEventArgs(false));
            }
        }

        public virtual bool OnTouchEvent(MotionEvent e)
        {
            // A click fires on any Up event, with no Down needed first, and LongClickable isn't
            // counted as clickable here, unlike Android, which also consumes touches for
            // long-clickable views.
            if (Enabled && Clickable && e.Action == MotionEventActions.Up)
                PerformClick();
            return Clickable;
        }

        public bool Post(Action action)
        {
            // Posted work goes to the UI thread's queue, as RunOnUiThread's does.
            Android.App.ActivityHost.Post(action);
            return true;
        }

        /// <summary>
        /// Always reports true, where Android returns false when HapticFeedbackEnabled is off.
        /// </summary>
        public bool PerformHapticFeedback(FeedbackConstants feedbackConstant) { return true; }

        public ViewPropertyAnimator Animate() { return new ViewPropertyAnimator(this); }

        public void BringToFront()
        {
            if (Parent is ViewGroup g)
                g.MoveToFront(this);
        }

        public void ScrollTo(int x, int y)
        {
            int oldX = ScrollX, oldY = ScrollY;
            ScrollX = x;
            ScrollY = y;
            ScrollChange?.Invoke(this, new ScrollChangeEventArgs(x, y, oldX, oldY));
        }

        public virtual View FindViewById(int id)
        {
            // A view whose Id is still the default -1 matches a search for -1, where Android's
            // lookup returns null for that id.
            return Id == id ? this : null;
        }

        public T FindViewById<T>(int id) where T : View
        {
            return FindViewById(id) as T;
        }

        public void SetBackground(Drawable background) { Background = background; }
        public void SetBackgroundColor(Color color) { Background = new ColorDrawable(color); }
        /// <summary>
        /// These setters keep nothing: the background isn't changed and padding and minimum sizes
        /// aren't stored, and the invalidate and layout calls do no work, where Android applies
        /// each of them.
        /// </summary>
        public void SetBackgroundResource(int resid) { }
        public void SetPadding(int left, int top, int right, int bottom) { }
        public void SetMinimumWidth(int minWidth) { }
        public void SetMinimumHeight(int minHeight) { }
        public void Invalidate() { }
        public void PostInvalidate() { }
        public void RequestLayout() { }

        public virtual void Draw(Canvas canvas)
        {
            // Only OnDraw and the children are drawn; Android's Draw also paints the background
            // and the foreground.
            OnDraw(canvas);
            DispatchDraw(canvas);
        }

        protected virtual void OnDraw(Canvas canvas) { }
        protected virtual void DispatchDraw(Canvas canvas) { }

        public class FocusChangeEventArgs : EventArgs
        {
            public FocusChangeEventArgs(bool hasFocus) { HasFocus = hasFocus; }
            public bool HasFocus { get; }
        }

        public class LongClickEventArgs : EventArgs
        {
            public LongClickEventArgs(bool handled) { Handled = handled; }
            public bool Handled { get; set; }
        }

        public class LayoutChangeEventArgs : EventArgs
        {
        }

        public class ScrollChangeEventArgs : EventArgs
        {
            public ScrollChangeEventArgs(int scrollX, int scrollY, int oldScrollX, int oldScrollY)
            {
                ScrollX = scrollX;
                ScrollY = scrollY;
                OldScrollX = oldScrollX;
                OldScrollY = oldScrollY;
            }
            public int ScrollX { get; }
            public int ScrollY { get; }
            public int OldScrollX { get; }
            public int OldScrollY { get; }
        }
    }

    public class ViewGroup : View, IViewParent
    {
        readonly List<View> children = new List<View>();

        public ViewGroup(Context context) : base(context)
        {
        }

        public ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public int ChildCount => children.Count;
        public LayoutTransition LayoutTransition { get; set; }

        public View GetChildAt(int index)
        {
            return index >= 0 && index < children.Count ? children[index] : null;
        }

        public virtual void AddView(View child)
        {
            AddView(child, -1);
        }

        public virtual void AddView(View child, int index)
        {
            if (child.Parent != null)
                throw new InvalidOperationException("The specified child already has a parent. You must call removeView() on the child's parent first.");
            // An index past the end adds the child at the end, where Android throws an
            // IndexOutOfBoundsException.
            if (index < 0 || index > children.Count)
                children.Add(child);
            else
                children.Insert(index, child);
            child.Parent = this;
        }

        public virtual void AddView(View child, LayoutParams @params)
        {
            child.LayoutParameters = @params;
            AddView(child, -1);
        }

        public virtual void AddView(View child, int index, LayoutParams @params)
        {
            child.LayoutParameters = @params;
            AddView(child, index);
        }

        public virtual void RemoveView(View view)
        {
            if (children.Remove(view))
                view.Parent = null;
        }

        public virtual void RemoveViewAt(int index)
        {
            RemoveView(children[index]);
        }

        public virtual void RemoveViews(int start, int count)
        {
            for (int i = 0; i < count; i++)
                RemoveViewAt(start);
        }

        public virtual void RemoveAllViews()
        {
            foreach (var child in children)
                child.Parent = null;
            children.Clear();
        }

        public int IndexOfChild(View child)
        {
            return children.IndexOf(child);
        }

        internal void MoveToFront(View child)
        {
            if (children.Remove(child))
                children.Add(child);
        }

        public override View FindViewById(int id)
        {
            if (Id == id)
                return this;
            foreach (var child in children)
            {
                var found = child.FindViewById(id);
                if (found != null)
                    return found;
            }
            return null;
        }

        public void SetClipChildren(bool clipChildren) { }
        public void SetClipToPadding(bool clipToPadding) { }

        protected override void DispatchDraw(Canvas canvas)
        {
            foreach (var child in children.ToArray())
                if (child.Visibility == ViewStates.Visible)
                    child.Draw(canvas);
        }

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int FillParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public LayoutParams(LayoutParams source) : this(source.Width, source.Height)
            {
            }

            public int Width { get; set; }
            public int Height { get; set; }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height) : base(width, height)
            {
            }

            public MarginLayoutParams(LayoutParams source) : base(source)
            {
            }

            public int LeftMargin { get; set; }
            public int TopMargin { get; set; }
            public int RightMargin { get; set; }
            public int BottomMargin { get; set; }
            /// <summary>
            /// Start and end are treated as left and right whatever the LayoutDirection, where
            /// Android keeps them apart and resolves them for right-to-left layouts.
            /// </summary>
            public int MarginStart { get => LeftMargin; set => LeftMargin = value; }
            public int MarginEnd { get => RightMargin; set => RightMargin = value; }

            public void SetMargins(int left, int top, int right, int bottom)
            {
                LeftMargin = left;
                TopMargin = top;
                RightMargin = right;
                BottomMargin = bottom;
            }
        }
    }

    public interface ISurfaceHolder { void AddCallback(ISurfaceHolderCallback callback); }
    public interface ISurfaceHolderCallback { void SurfaceCreated(ISurfaceHolder holder); void SurfaceChanged(ISurfaceHolder holder, Android.Graphics.Format format, int width, int height); void SurfaceDestroyed(ISurfaceHolder holder); }
    public class SurfaceView : View
    {
        /// <summary>
        /// The holder drops callbacks, so SurfaceCreated, SurfaceChanged and SurfaceDestroyed never
        /// run, unlike Android, which calls them as the surface comes and goes.
        /// </summary>
        class H : ISurfaceHolder { public void AddCallback(ISurfaceHolderCallback c) { } }
        public ISurfaceHolder Holder { get; } = new H();
        public SurfaceView(Context context) : base(context)
        {
        }
    }

    public class WindowManagerLayoutParams : ViewGroup.LayoutParams
    {
        public WindowManagerLayoutParams() : base(MatchParent, MatchParent)
        {
        }
    }

    public class Window : Java.Lang.Object
    {
        public Window(Context context)
        {
            Context = context;
        }

        public Context Context { get; }
        public Drawable BackgroundDrawable { get; private set; }

        public void SetBackgroundDrawable(Drawable drawable) { BackgroundDrawable = drawable; }
    }

    /// <summary>Animates at once: each value is applied when it is set, and Start() reports start and end.</summary>
    public class ViewPropertyAnimator : Java.Lang.Object
    {
        readonly View view;
        Animator.IAnimatorListener listener;

        internal ViewPropertyAnimator(View view)
        {
            this.view = view;
        }

        public ViewPropertyAnimator Alpha(float value) { view.Alpha = value; return this; }
        public ViewPropertyAnimator ScaleX(float value) { view.ScaleX = value; return this; }
        public ViewPropertyAnimator ScaleY(float value) { view.ScaleY = value; return this; }
        public ViewPropertyAnimator X(float value) { view.SetX(value); return this; }
        public ViewPropertyAnimator Y(float value) { view.SetY(value); return this; }
        public ViewPropertyAnimator XBy(float value) { view.SetX(view.GetX() + value); return this; }
        public ViewPropertyAnimator YBy(float value) { view.SetY(view.GetY() + value); return this; }
        public ViewPropertyAnimator SetDuration(long duration) { return this; }
        public ViewPropertyAnimator SetListener(Animator.IAnimatorListener listener) { this.listener = listener; return this; }

        public void Start()
        {
            // The listener is told only when Start is called and gets null for the animator;
            // Android starts the animation on its own even without Start and passes the animator.
            listener?.OnAnimationStart(null);
            listener?.OnAnimationEnd(null);
        }
    }

    public class LayoutInflater : Java.Lang.Object
    {
        protected LayoutInflater(Context context)
        {
            Context = context;
        }

        public static LayoutInflater From(Context context)
        {
            return new LayoutInflater(context);
        }

        public Context Context { get; }
    }

    public class MenuInflater : Java.Lang.Object
    {
        public MenuInflater(Context context)
        {
        }
    }

    public interface IMenu
    {
        IMenuItem Add(int groupId, int itemId, int order, int titleRes);
        IMenuItem Add(int groupId, int itemId, int order, string title);
        IMenuItem FindItem(int id);
        IMenuItem GetItem(int index);
        int Size();
        void Clear();
    }

    public interface IMenuItem
    {
        int ItemId { get; }
        string Title { get; }
        Drawable Icon { get; }
        bool IsEnabled { get; }
        bool IsVisible { get; }
        bool IsChecked { get; }
        View ActionView { get; }
        IMenuItem SetActionView(View view);
        IMenuItem SetEnabled(bool enabled);
        IMenuItem SetChecked(bool @checked);
        IMenuItem SetIcon(int iconRes);
        IMenuItem SetIcon(Drawable icon);
        IMenuItem SetVisible(bool visible);
        IMenuItem SetShowAsActionFlags(ShowAsAction actionEnum);
        void SetShowAsAction(ShowAsAction actionEnum);
    }

    /// <summary>The menu an activity fills in OnCreateOptionsMenu (Android's own is internal).</summary>
    public class MenuBuilder : Java.Lang.Object, IMenu
    {
        readonly Context context;
        readonly List<MenuItemImpl> items = new List<MenuItemImpl>();

        public MenuBuilder(Context context)
        {
            this.context = context;
        }

        public IMenuItem Add(int groupId, int itemId, int order, int titleRes)
        {
            return Add(groupId, itemId, order, context?.Resources?.GetText(titleRes));
        }

        public IMenuItem Add(int groupId, int itemId, int order, string title)
        {
            var item = new MenuItemImpl(context, itemId, order, title);
            int i = 0;
            while (i < items.Count && items[i].Order <= order)
                i++;
            items.Insert(i, item);
            return item;
        }

        public IMenuItem FindItem(int id)
        {
            return items.Find(m => m.ItemId == id);
        }

        public IMenuItem GetItem(int index) { return items[index]; }
        public int Size() { return items.Count; }
        public void Clear() { items.Clear(); }

        class MenuItemImpl : Java.Lang.Object, IMenuItem
        {
            readonly Context context;

            public MenuItemImpl(Context context, int itemId, int order, string title)
            {
                this.context = context;
                ItemId = itemId;
                Order = order;
                Title = title;
            }

            public int ItemId { get; }
            public int Order { get; }
            public string Title { get; }
            public Drawable Icon { get; private set; }
            public int IconRes { get; private set; }
            public bool IsEnabled { get; private set; } = true;
            public bool IsVisible { get; private set; } = true;
            public bool IsChecked { get; private set; }
            public View ActionView { get; private set; }
            public ShowAsAction ShowAsAction { get; private set; }

            public IMenuItem SetActionView(View view) { ActionView = view; return this; }
            public IMenuItem SetEnabled(bool enabled) { IsEnabled = enabled; return this; }
            public IMenuItem SetChecked(bool @checked) { IsChecked = @checked; return this; }
            public IMenuItem SetIcon(int iconRes) { IconRes = iconRes; Icon = context?.GetDrawable(iconRes); return this; }
            public IMenuItem SetIcon(Drawable icon) { Icon = icon; return this; }
            public IMenuItem SetVisible(bool visible) { IsVisible = visible; return this; }
            public IMenuItem SetShowAsActionFlags(ShowAsAction actionEnum) { ShowAsAction = actionEnum; return this; }
            public void SetShowAsAction(ShowAsAction actionEnum) { ShowAsAction = actionEnum; }
        }
    }

    public class MotionEvent : Java.Lang.Object
    {
        readonly float x, y;

        MotionEvent(MotionEventActions action, float x, float y)
        {
            Action = action;
            this.x = x;
            this.y = y;
        }

        public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, int metaState)
        {
            // The times and meta state are dropped; the event has one pointer, and any pointer
            // index reads it, where Android throws for an index out of range.
            return new MotionEvent(action, x, y);
        }

        public MotionEventActions Action { get; }
        public int PointerCount => 1;
        public int GetPointerId(int pointerIndex) { return pointerIndex; }
        public float GetX() { return x; }
        public float GetX(int pointerIndex) { return x; }
        public float GetY() { return y; }
        public float GetY(int pointerIndex) { return y; }
    }

    public class GestureDetector : Java.Lang.Object
    {
        public GestureDetector(Context context, IOnGestureListener listener)
        {
        }

        public event EventHandler<DoubleTapEventArgs> DoubleTap;

        /// <summary>
        /// No gesture is ever detected: false is returned and DoubleTap is never raised.
        /// </summary>
        public bool OnTouchEvent(MotionEvent e) { return false; }

        public interface IOnGestureListener
        {
        }

        public interface IOnDoubleTapListener
        {
        }

        public class SimpleOnGestureListener : Java.Lang.Object, IOnGestureListener, IOnDoubleTapListener
        {
        }

        public class DoubleTapEventArgs : EventArgs
        {
            public DoubleTapEventArgs(bool handled, MotionEvent e)
            {
                Handled = handled;
                Event = e;
            }
            public bool Handled { get; set; }
            public MotionEvent Event { get; }
        }
    }
}

namespace Android.Views.InputMethods
{
    public enum ImeAction
    {
        ImeNull = 0,
        None = 1,
        Go = 2,
        Search = 3,
        Send = 4,
        Next = 5,
        Done = 6,
        Previous = 7
    }

    [Flags]
    public enum HideSoftInputFlags
    {
        None = 0,
        ImplicitOnly = 1,
        NotAlways = 2
    }

    [Flags]
    public enum ShowFlags
    {
        Implicit = 1,
        Forced = 2
    }

    /// <summary>There is no keyboard: showing and hiding are accepted and ignored.</summary>
    public class InputMethodManager : Java.Lang.Object
    {
        public bool IsAcceptingText => false;

        public bool HideSoftInputFromWindow(Android.OS.IBinder windowToken, HideSoftInputFlags flags) { return false; }

        public bool ShowSoftInput(Android.Views.View view, ShowFlags flags) { return false; }
    }
}

namespace Android.Views.Animations
{
    internal class Placeholder
    {
    }
}

namespace Android.Views.Accessibility
{
    internal class Placeholder
    {
    }
}
