// Stand-in for Android.Widget (Mono.Android): widgets that keep their text, state and children and raise their events.
using System;
using System.Collections;
using System.Collections.Generic;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Text.Method;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;

namespace Android.Widget
{
    public enum Orientation
    {
        Horizontal = 0,
        Vertical = 1
    }

    public enum LayoutRules
    {
        LeftOf = 0,
        RightOf = 1,
        Above = 2,
        Below = 3,
        AlignBaseline = 4,
        AlignLeft = 5,
        AlignTop = 6,
        AlignRight = 7,
        AlignBottom = 8,
        AlignParentLeft = 9,
        AlignParentTop = 10,
        AlignParentRight = 11,
        AlignParentBottom = 12,
        CenterInParent = 13,
        CenterHorizontal = 14,
        CenterVertical = 15,
        StartOf = 16,
        EndOf = 17,
        AlignStart = 18,
        AlignEnd = 19,
        AlignParentStart = 20,
        AlignParentEnd = 21
    }

    public enum ToastLength
    {
        Short = 0,
        Long = 1
    }

    public class TextView : View
    {
        string text = "";
        Java.Lang.ICharSequence textFormatted;

        public TextView(Context context) : base(context)
        {
        }

        public TextView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        /// <summary>Setting the text raises TextChanged, as Android's text watchers are told of every change.</summary>
        public string Text
        {
            get => text;
            set => SetTextCore(value, null);
        }

        public Java.Lang.ICharSequence TextFormatted
        {
            get => textFormatted ?? new SpannableString(text);
            set => SetTextCore(value?.ToString(), value);
        }

        void SetTextCore(string value, Java.Lang.ICharSequence formatted)
        {
            string before = text;
            text = value ?? "";
            textFormatted = formatted;
            TextChanged?.Invoke(this, new TextChangedEventArgs(text, 0, before.Length, text.Length));
            OnTextSet();
        }

        internal virtual void OnTextSet()
        {
        }

        public string Hint { get; set; }
        public GravityFlags Gravity { get; set; } = GravityFlags.Top | GravityFlags.Start;
        public ImeAction ImeOptions { get; set; }
        public InputTypes InputType { get; set; } = InputTypes.ClassText;
        public IKeyListener KeyListener { get; set; }
        public ITransformationMethod TransformationMethod { get; set; }
        public PaintFlags PaintFlags { get; set; }
        public BreakStrategy BreakStrategy { get; set; }
        public Typeface Typeface { get; set; }
        public float TextSize { get; set; } = 14;
        public int MaxLines { get; private set; } = int.MaxValue;

        public event EventHandler<TextChangedEventArgs> TextChanged;
        public event EventHandler<EditorActionEventArgs> EditorAction;

        public void SetText(string text) { Text = text; }
        public void SetText(string text, BufferType type) { Text = text; }
        public void SetText(Java.Lang.ICharSequence text, BufferType type) { TextFormatted = text; }
        public void SetText(int resid) { Text = Context.Resources.GetText(resid); }

        public void SetHint(string hint) { Hint = hint; }
        public void SetHint(int resid) { Hint = Context.Resources.GetText(resid); }

        /// <summary>The keyboard's action key: tells the EditorAction listeners.</summary>
        public virtual void OnEditorAction(ImeAction actionCode)
        {
            EditorAction?.Invoke(this, new EditorActionEventArgs(false, actionCode));
        }

        /// <summary>
        /// These setters keep nothing in this stub, so color, caps, spacing, height and compound
        /// drawables cannot be read back; on Android they change how the view draws its text.
        /// </summary>
        public void SetAllCaps(bool allCaps) { }
        public void SetTextColor(Color color) { }
        public void SetTextColor(ColorStateList colors) { }
        public void SetHintTextColor(Color color) { }
        public void SetHintTextColor(ColorStateList colors) { }
        /// <summary>
        /// The unit is ignored: TextSize keeps the number as given, whereas Android converts it by
        /// the unit and reports the size in pixels.
        /// </summary>
        public void SetTextSize(ComplexUnitType unit, float size) { TextSize = size; }
        public void SetTypeface(Typeface tf) { Typeface = tf; }
        /// <summary>
        /// The style argument is dropped here; Android applies it to the typeface, faking bold or
        /// italic when the face lacks them.
        /// </summary>
        public void SetTypeface(Typeface tf, TypefaceStyle style) { Typeface = tf; }
        /// <summary>
        /// Only MaxLines is set here; Android's setLines fixes both the minimum and the maximum
        /// line count to that number.
        /// </summary>
        public void SetLines(int lines) { MaxLines = lines; }
        public void SetMaxLines(int maxLines) { MaxLines = maxLines; }
        public void SetSingleLine() { MaxLines = 1; }
        public void SetSingleLine(bool singleLine) { MaxLines = singleLine ? 1 : int.MaxValue; }
        public void SetLineSpacing(float add, float mult) { }
        public void SetMaxHeight(int maxPixels) { }
        public void SetMinHeight(int minPixels) { }
        public void SetRawInputType(InputTypes type) { InputType = type; }
        public void SetCompoundDrawablesWithIntrinsicBounds(int left, int top, int right, int bottom) { }

        public class BufferType : Java.Lang.Object
        {
            BufferType()
            {
            }

            public static BufferType Normal { get; } = new BufferType();
            public static BufferType Spannable { get; } = new BufferType();
            public static BufferType Editable { get; } = new BufferType();
        }

        public class EditorActionEventArgs : EventArgs
        {
            public EditorActionEventArgs(bool handled, ImeAction actionId)
            {
                Handled = handled;
                ActionId = actionId;
            }
            public bool Handled { get; set; }
            public ImeAction ActionId { get; }
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context)
        {
            Focusable = true;
            Clickable = true;
        }

        public int SelectionStart { get; private set; }
        public int SelectionEnd { get; private set; }

        public void SetSelection(int index) { SelectionStart = SelectionEnd = index; }
        public void SetSelection(int start, int stop) { SelectionStart = start; SelectionEnd = stop; }

        internal override void OnTextSet()
        {
            SelectionStart = SelectionEnd = 0;
        }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context)
        {
            Clickable = true;
        }
    }

    public class CompoundButton : Button
    {
        bool isChecked;

        public CompoundButton(Context context) : base(context)
        {
        }

        public ColorStateList ButtonTintList { get; set; }

        public virtual bool Checked
        {
            get => isChecked;
            set
            {
                if (isChecked == value)
                    return;
                isChecked = value;
                CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
            }
        }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        public virtual void Toggle() { Checked = !Checked; }

        /// <summary>A tap toggles the state first, then tells the click listeners, as Android does.</summary>
        public override bool PerformClick()
        {
            Toggle();
            base.PerformClick();
            // The result is always true here; Android returns whether a click listener ran.
            return true;
        }

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked) { IsChecked = isChecked; }
            public bool IsChecked { get; }
        }
    }

    public class CheckBox : CompoundButton
    {
        public CheckBox(Context context) : base(context)
        {
        }
    }

    public class Switch : CompoundButton
    {
        public Switch(Context context) : base(context)
        {
        }

        public ColorStateList TrackTintList { get; set; }
        public ColorStateList ThumbTintList { get; set; }
    }

    public class RadioButton : CompoundButton
    {
        public RadioButton(Context context) : base(context)
        {
        }

        public override bool Checked
        {
            get => base.Checked;
            set
            {
                base.Checked = value;
                if (value && Parent is RadioGroup group)
                    group.ChildChecked(this);
            }
        }

        // A radio button is checked by a tap but not unchecked.
        public override void Toggle()
        {
            if (!Checked)
                Checked = true;
        }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context)
        {
        }

        public ColorStateList ImageTintList { get; set; }
        public Drawable Drawable { get; private set; }
        public Bitmap Bitmap { get; private set; }
        public int ImageResource { get; private set; }
        ScaleType scaleType = ScaleType.FitCenter;

        public void SetImageResource(int resId)
        {
            ImageResource = resId;
            Bitmap = null;
            Drawable = null;
        }

        public void SetImageBitmap(Bitmap bm)
        {
            Bitmap = bm;
            ImageResource = 0;
            Drawable = null;
        }

        public void SetImageDrawable(Drawable drawable)
        {
            Drawable = drawable;
            ImageResource = 0;
            Bitmap = null;
        }

        public ScaleType GetScaleType() { return scaleType; }
        public void SetScaleType(ScaleType scaleType) { this.scaleType = scaleType; }
        /// <summary>
        /// Both color filters are ignored here; Android tints the drawn image with them.
        /// </summary>
        public void SetColorFilter(Color color) { }
        public void SetColorFilter(ColorFilter cf) { }

        public sealed class ScaleType : Java.Lang.Object
        {
            readonly string name;

            ScaleType(string name)
            {
                this.name = name;
            }

            public static ScaleType Center { get; } = new ScaleType("CENTER");
            public static ScaleType CenterCrop { get; } = new ScaleType("CENTER_CROP");
            public static ScaleType CenterInside { get; } = new ScaleType("CENTER_INSIDE");
            public static ScaleType FitCenter { get; } = new ScaleType("FIT_CENTER");
            public static ScaleType FitEnd { get; } = new ScaleType("FIT_END");
            public static ScaleType FitStart { get; } = new ScaleType("FIT_START");
            public static ScaleType FitXy { get; } = new ScaleType("FIT_XY");
            public static ScaleType Matrix { get; } = new ScaleType("MATRIX");

            public override string ToString() { return name; }
        }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context)
        {
        }

        public Orientation Orientation { get; set; } = Orientation.Horizontal;
        public float WeightSum { get; set; }
        public GravityFlags Gravity { get; private set; }

        public void SetGravity(GravityFlags gravity) { Gravity = gravity; }

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height)
            {
            }

            public LayoutParams(int width, int height, float weight) : base(width, height)
            {
                Weight = weight;
            }

            public LayoutParams(ViewGroup.LayoutParams source) : base(source)
            {
            }

            public GravityFlags Gravity { get; set; } = (GravityFlags)(-1);
            public float Weight { get; set; }
        }
    }

    public class SearchView : LinearLayout
    {
        public SearchView(Context context) : base(context)
        {
        }

        public string QueryHint { get; private set; }
        public string Query { get; private set; } = "";

        public event EventHandler<QueryTextChangeEventArgs> QueryTextChange;

        public void SetQueryHint(string hint) { QueryHint = hint; }

        /// <summary>Typing into the box: the query changes and QueryTextChange is raised.</summary>
        public void SetQuery(string query, bool submit)
        {
            // The submit argument is ignored: no submit listener is told, whereas on Android true
            // submits the query after setting it.
            Query = query ?? "";
            QueryTextChange?.Invoke(this, new QueryTextChangeEventArgs(false, Query));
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

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context)
        {
        }

        public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public GravityFlags Gravity { get; private set; }

        public void SetGravity(GravityFlags gravity) { Gravity = gravity; }

        public new class LayoutParams : MarginLayoutParams
        {
            public const int True = -1;

            readonly int[] rules = new int[22];

            public LayoutParams(int width, int height) : base(width, height)
            {
            }

            public LayoutParams(ViewGroup.LayoutParams source) : base(source)
            {
            }

            public void AddRule(LayoutRules verb) { rules[(int)verb] = True; }
            public void AddRule(LayoutRules verb, int subject) { rules[(int)verb] = subject; }
            public void RemoveRule(LayoutRules verb) { rules[(int)verb] = 0; }
            public int GetRule(LayoutRules verb) { return rules[(int)verb]; }
            public int[] GetRules() { return rules; }
        }
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context)
        {
        }

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height)
            {
            }

            public LayoutParams(int width, int height, GravityFlags gravity) : base(width, height)
            {
                Gravity = gravity;
            }

            public GravityFlags Gravity { get; set; } = (GravityFlags)(-1);
        }
    }

    public class AbsoluteLayout : ViewGroup
    {
        public AbsoluteLayout(Context context) : base(context)
        {
        }
    }

    public class ScrollView : FrameLayout
    {
        public ScrollView(Context context) : base(context)
        {
        }
    }

    public class HorizontalScrollView : FrameLayout
    {
        public HorizontalScrollView(Context context) : base(context)
        {
        }
    }

    public class DatePicker : FrameLayout
    {
        public DatePicker(Context context) : base(context)
        {
        }
    }

    public class TableLayout : LinearLayout
    {
        public TableLayout(Context context) : base(context)
        {
            Orientation = Orientation.Vertical;
        }

        public bool ShrinkAllColumns { get; set; }
        public bool StretchAllColumns { get; set; }

        /// <summary>
        /// Nothing is kept here, so no column stretches; Android marks the column stretchable for
        /// layout.
        /// </summary>
        public void SetColumnStretchable(int columnIndex, bool isStretchable) { }
    }

    public class TableRow : LinearLayout
    {
        public TableRow(Context context) : base(context)
        {
        }

        public new class LayoutParams : LinearLayout.LayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height)
            {
            }

            public LayoutParams(int column) : base(MatchParent, WrapContent)
            {
                Column = column;
            }

            public int Column { get; set; } = -1;
        }
    }

    public class RadioGroup : LinearLayout
    {
        public RadioGroup(Context context) : base(context)
        {
            Orientation = Orientation.Vertical;
        }

        public int CheckedRadioButtonId { get; private set; } = -1;

        internal void ChildChecked(RadioButton button)
        {
            CheckedRadioButtonId = button.Id;
            for (int i = 0; i < ChildCount; i++)
                if (GetChildAt(i) is RadioButton other && other != button)
                    other.Checked = false;
        }

        public void Check(int id)
        {
            // An id with no RadioButton behind it changes nothing here; on Android, check(-1)
            // clears the group's selection.
            if (FindViewById(id) is RadioButton button)
                button.Checked = true;
        }
    }

    public class ProgressBar : View
    {
        int progress;

        public ProgressBar(Context context) : base(context)
        {
        }

        public ProgressBar(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        /// <summary>
        /// Lowering Max leaves a larger Progress as it is here; Android's setMax pulls the progress
        /// down to the new maximum.
        /// </summary>
        public int Max { get; set; } = 100;
        public int Min { get; set; }
        public bool Indeterminate { get; set; }
        public ColorStateList IndeterminateTintList { get; set; }
        public ColorStateList ProgressTintList { get; set; }
        public ColorStateList ProgressBackgroundTintList { get; set; }

        public int Progress
        {
            get => progress;
            set => SetProgressCore(value, false);
        }

        public void SetProgress(int progress, bool animate) { SetProgressCore(progress, false); }

        internal void SetProgressCore(int value, bool fromUser)
        {
            value = Math.Max(Min, Math.Min(Max, value));
            if (value == progress)
                return;
            progress = value;
            OnProgressSet(fromUser);
        }

        internal virtual void OnProgressSet(bool fromUser)
        {
        }
    }

    public class AbsSeekBar : ProgressBar
    {
        public AbsSeekBar(Context context) : base(context)
        {
        }
    }

    public class SeekBar : AbsSeekBar
    {
        public SeekBar(Context context) : base(context)
        {
        }

        public event EventHandler<ProgressChangedEventArgs> ProgressChanged;
        public event EventHandler<StartTrackingTouchEventArgs> StartTrackingTouch;
        public event EventHandler<StopTrackingTouchEventArgs> StopTrackingTouch;

        /// <summary>A user drags the thumb to a value: start, change, stop, as Android reports it.</summary>
        public void Drag(int progress)
        {
            StartTrackingTouch?.Invoke(this, new StartTrackingTouchEventArgs(this));
            SetProgressCore(progress, true);
            StopTrackingTouch?.Invoke(this, new StopTrackingTouchEventArgs(this));
        }

        internal override void OnProgressSet(bool fromUser)
        {
            ProgressChanged?.Invoke(this, new ProgressChangedEventArgs(this, Progress, fromUser));
        }

        public class ProgressChangedEventArgs : EventArgs
        {
            public ProgressChangedEventArgs(SeekBar seekBar, int progress, bool fromUser)
            {
                SeekBar = seekBar;
                Progress = progress;
                FromUser = fromUser;
            }
            public SeekBar SeekBar { get; }
            public int Progress { get; }
            public bool FromUser { get; }
        }

        public class StartTrackingTouchEventArgs : EventArgs
        {
            public StartTrackingTouchEventArgs(SeekBar seekBar) { SeekBar = seekBar; }
            public SeekBar SeekBar { get; }
        }

        public class StopTrackingTouchEventArgs : EventArgs
        {
            public StopTrackingTouchEventArgs(SeekBar seekBar) { SeekBar = seekBar; }
            public SeekBar SeekBar { get; }
        }
    }

    public class VideoView : SurfaceView
    {
        public VideoView(Context context) : base(context)
        {
        }

        public string VideoPath { get; private set; }
        public bool IsPlaying { get; private set; }

        /// <summary>
        /// No member raises Completion and Start plays nothing, so IsPlaying stays true once set;
        /// on Android playback runs and Completion is raised when it ends.
        /// </summary>
        public event EventHandler Completion;

        public void SetVideoPath(string path) { VideoPath = path; }
        public void Start() { IsPlaying = true; }
    }

    public interface IAdapter
    {
        int Count { get; }
        long GetItemId(int position);
        View GetView(int position, View convertView, ViewGroup parent);
    }

    public interface ISpinnerAdapter : IAdapter
    {
    }

    public abstract class BaseAdapter : Java.Lang.Object, ISpinnerAdapter
    {
        public abstract int Count { get; }
        public abstract long GetItemId(int position);
        public abstract View GetView(int position, View convertView, ViewGroup parent);
    }

    public class ArrayAdapter : BaseAdapter, IFilterable
    {
        readonly Context context;
        readonly int resource;
        protected readonly List<object> items = new List<object>();

        public ArrayAdapter(Context context, int resource)
        {
            this.context = context;
            this.resource = resource;
        }

        public ArrayAdapter(Context context, int resource, IList objects) : this(context, resource)
        {
            foreach (var o in objects)
                items.Add(o);
        }

        public Context Context => context;
        public int DropDownViewResource { get; private set; }

        public override int Count => items.Count;
        public override long GetItemId(int position) { return position; }

        /// <summary>
        /// Adding or clearing tells no observer here; Android's ArrayAdapter calls
        /// notifyDataSetChanged so attached views refresh.
        /// </summary>
        public void Add(object @object) { items.Add(@object); }
        public void AddAll(ICollection collection)
        {
            foreach (var o in collection)
                items.Add(o);
        }
        public void Clear() { items.Clear(); }

        public void SetDropDownViewResource(int resource) { DropDownViewResource = resource; }

        /// <summary>A row is a TextView showing the item's text; positions past Count still show their item.</summary>
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // An out-of-range position gives null here, where Android's ArrayAdapter throws an
            // index exception.
            if (position < 0 || position >= items.Count)
                return null;
            // The resource id from the constructor is not inflated: a row is a plain TextView,
            // whereas Android inflates that layout and finds its text field.
            var tv = convertView as TextView ?? new TextView(context);
            tv.Text = items[position]?.ToString();
            return tv;
        }

        /// <summary>
        /// No filter is given here; Android's ArrayAdapter returns a filter that keeps items whose
        /// text, or a word of it, starts with the constraint.
        /// </summary>
        public virtual Filter Filter => null;
    }

    public class ArrayAdapter<T> : ArrayAdapter
    {
        public ArrayAdapter(Context context, int textViewResourceId) : base(context, textViewResourceId)
        {
        }

        public ArrayAdapter(Context context, int textViewResourceId, IList<T> objects) : base(context, textViewResourceId, (IList)new List<T>(objects))
        {
        }

        public ArrayAdapter(Context context, int textViewResourceId, T[] objects) : base(context, textViewResourceId, objects)
        {
        }

        public void Add(T @object) { base.Add(@object); }
        public T GetItem(int position) { return (T)items[position]; }
    }

    public interface IFilterable
    {
        Filter Filter { get; }
    }

    /// <summary>Filters at once on the calling thread: PerformFiltering, then PublishResults.</summary>
    public abstract class Filter : Java.Lang.Object
    {
        protected Filter()
        {
        }

        protected abstract FilterResults PerformFiltering(Java.Lang.ICharSequence constraint);
        protected abstract void PublishResults(Java.Lang.ICharSequence constraint, FilterResults results);

        public void InvokeFilter(Java.Lang.ICharSequence constraint)
        {
            var results = PerformFiltering(constraint);
            PublishResults(constraint, results);
        }

        public void InvokeFilter(string constraint)
        {
            InvokeFilter(constraint == null ? null : new Java.Lang.String(constraint));
        }

        public class FilterResults : Java.Lang.Object
        {
            public FilterResults()
            {
            }

            public int Count { get; set; }
            public Java.Lang.Object Values { get; set; }
        }
    }

    public class AdapterView : ViewGroup
    {
        IAdapter adapter;
        int selected = -1;
        int notified = -1;
        bool notifyPending;
        View selectedView;

        public AdapterView(Context context) : base(context)
        {
        }

        /// <summary>Setting an adapter with items selects the first, as Android's next layout does.</summary>
        public IAdapter Adapter
        {
            get => adapter;
            set
            {
                adapter = value;
                selected = -1;
                notified = -1;
                selectedView = null;
                RemoveAllViews();
                if (adapter != null && adapter.Count > 0)
                    SetSelection(0);
            }
        }

        public int SelectedItemPosition => selected;
        public View SelectedView => selectedView;
        public int Count => adapter?.Count ?? 0;

        public event EventHandler<ItemSelectedEventArgs> ItemSelected;

        /// <summary>
        /// Selects a position and shows its row. As on Android, ItemSelected is raised later on the
        /// UI queue (at the next layout), once, and only if the position differs from the last one told.
        /// </summary>
        public virtual void SetSelection(int position)
        {
            // Without items, Android's next layout resets the selection and tells no one.
            if (position == selected || adapter == null || adapter.Count == 0)
                return;
            selected = position;
            RemoveAllViews();
            selectedView = adapter?.GetView(position, null, this);
            if (selectedView != null)
                AddView(selectedView);
            if (!notifyPending)
            {
                notifyPending = true;
                Android.App.ActivityHost.Post(NotifySelection);
            }
        }

        void NotifySelection()
        {
            notifyPending = false;
            if (selected == notified)
                return;
            notified = selected;
            ItemSelected?.Invoke(this, new ItemSelectedEventArgs(this, selectedView, selected, selected));
        }

        public class ItemSelectedEventArgs : EventArgs
        {
            public ItemSelectedEventArgs(AdapterView parent, View view, int position, long id)
            {
                Parent = parent;
                View = view;
                Position = position;
                Id = id;
            }
            public AdapterView Parent { get; }
            public View View { get; }
            public int Position { get; }
            public long Id { get; }
        }
    }

    public class AbsSpinner : AdapterView
    {
        public AbsSpinner(Context context) : base(context)
        {
        }
    }

    public class Spinner : AbsSpinner
    {
        public Spinner(Context context) : base(context)
        {
        }
    }

    /// <summary>A toast is not drawn; the last one shown is kept in LastShown for the host to print.</summary>
    public class Toast : Java.Lang.Object
    {
        Toast(Context context, string text, ToastLength duration)
        {
            Context = context;
            Text = text;
            Duration = duration;
        }

        public static Toast LastShown { get; set; }

        public Context Context { get; }
        public string Text { get; private set; }
        public ToastLength Duration { get; set; }

        public static Toast MakeText(Context context, string text, ToastLength duration)
        {
            return new Toast(context, text, duration);
        }

        public static Toast MakeText(Context context, int resId, ToastLength duration)
        {
            return new Toast(context, context.Resources.GetText(resId), duration);
        }

        public void SetText(string s) { Text = s; }

        public void Show()
        {
            LastShown = this;
        }

        public void Cancel()
        {
            if (LastShown == this)
                LastShown = null;
        }
    }
}
