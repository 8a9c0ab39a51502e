/*
 * Builds Android form rows: a RelativeLayout base holding a caption, a mandatory marker image, a
 * one-pixel divider line and a half-transparent overlay, plus subclasses that add an editable text
 * box, a read-only value text or a 0–100 slider under the caption. Each subclass places its input
 * view below the caption's id, then calls SetBottomLine with that view's id so the divider sits
 * underneath it and the overlay covers it. The padding fields are set before any constructor body
 * runs, so subclasses can use them while laying out. Input values pass through a typed Validate
 * overload, which decides the validated flag and then calls Validate(bool); that call shows or
 * hides the marker and runs actionAfterValidate. Disable and Enable show or hide the overlay to
 * block input.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Widget;
using System;
using System.Linq;
using Android.Views;
using SharedCode;
using SharedCode.Controller;
using Color = Android.Graphics.Color;
#pragma warning disable CS0112

namespace ObviLin.Droid.Controls
{
    public class InputItem : RelativeLayout
    {
        /// <summary>
        /// Pixel sizes from Tools.ConvertDpToPixel, computed once per instance in field
        /// initialisers. They are ready before InitInputItem and the subclass init methods read
        /// them.
        /// </summary>
        public int paddingLeft = Tools.ConvertDpToPixel(20);
        public int paddingRight = Tools.ConvertDpToPixel(20);
        public int paddingTop = Tools.ConvertDpToPixel(15);
        public int paddingBottom = Tools.ConvertDpToPixel(15);
        public int innerGap = Tools.ConvertDpToPixel(5);
        public int currencyLabelWidth = Tools.ConvertDpToPixel(35);
        public int textIndent = Tools.ConvertDpToPixel(10);
        public int inputHeight = Tools.ConvertDpToPixel(40);
        /// <summary>
        /// A plain number, not converted. It is used as the text size in dip and also as the
        /// per-line height step in the text field's minHeight and maxHeight arithmetic.
        /// </summary>
        public int textSize = 16;

        public TextView label;
        public View bottomLine;
        public ImageView mandatory;
        public string initLabelText;
        public int initLabelTextId;
        public GradientDrawable gradient;
        public RippleDrawable ripple;
        public bool isMandatory;
        /// <summary>
        /// Holds the result of the last Validate or ValidateOverride call. It stays false until one
        /// of them runs.
        /// </summary>
        public bool validated;
        public bool hidden;
        public ValidateType validateType;
        /// <summary>
        /// Only InputItemTextField sets this. It compares the trimmed text with the value passed at
        /// init.
        /// </summary>
        public bool changed;
        public InputType inputType;
        public Action actionAfterValidate;

        /// <summary>
        /// Added last in InitInputItem and stays Gone until Disable. Its empty Click handler makes
        /// it clickable, so taps on it are consumed and do not reach the views below.
        /// </summary>
        private View overlay;
        private Context context;

        /// <summary>
        /// Gone rather than Invisible, so a hidden row takes no space in its parent.
        /// </summary>
        public bool Hidden
        {
            get => hidden;
            set
            {
                hidden = value;
                Visibility = hidden ? ViewStates.Gone : ViewStates.Visible;
            }
        }

        public InputItem(Context context, string name, bool isMandatory = false, bool hidden = false, ValidateType validateType = ValidateType.Null, Action actionAfterValidate = null, InputType inputType = InputType.Empty) : base(context)
        {
            InitInputItem(context, name, 0, isMandatory, hidden, validateType, actionAfterValidate, inputType);
        }

        public InputItem(Context context, int nameResId, bool isMandatory = false, bool hidden = false, ValidateType validateType = ValidateType.Null, Action actionAfterValidate = null, InputType inputType = InputType.Empty) : base(context)
        {
            InitInputItem(context, null, nameResId, isMandatory, hidden, validateType, actionAfterValidate, inputType);
        }

        /// <summary>
        /// Shared by both constructors, which differ only in passing a caption string or a resource
        /// id (0 for none). The overlay is created last, after SetBottomLine() has run with no id.
        /// That order only works because the no-id path never touches the overlay.
        /// </summary>
        private void InitInputItem(Context context, string name, int nameId, bool isMandatory, bool hidden, ValidateType validateType, Action actionAfterValidate, InputType inputType)
        {
            this.context = context;
            // A white-to-white gradient acts as a solid background that can take a stroke and
            // rounded corners. Subclasses use it through the ripple.
            gradient = new GradientDrawable(GradientDrawable.Orientation.TopBottom, new int[] { (int)Color.White, (int)Color.White });
            gradient.SetStroke(Tools.ConvertDpToPixel(1), Colour.C_DDDDDD.AndroidColor);
            gradient.SetCornerRadius(Tools.ConvertDpToPixel(4));
            // A ColorStateList with one empty state set matches every state, so the ripple always
            // uses this one colour. The null mask means the ripple is bounded by the gradient
            // content.
            ripple = new RippleDrawable(new Android.Content.Res.ColorStateList(new int[][] { new int[] { } }, new int[] { (int)Colour.C_EEEEEE.AndroidColor }), gradient, null);
            Hidden = hidden;

            this.isMandatory = isMandatory;
            this.validateType = validateType;
            this.actionAfterValidate = actionAfterValidate;
            this.inputType = inputType;
            initLabelText = name;
            initLabelTextId = nameId;
            Id = GenerateViewId();

            LayoutParameters = new LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent);
            label = new TextView(context);
            // initLabelText and initLabelTextId are already stored, so for the resource-id
            // constructor (name null) SetLabel falls through to initLabelTextId.
            SetLabel(name, nameId);
            label.SetTextColor(Colour.C_2B2B2B.AndroidColor);
            label.Id = GenerateViewId();
            var paramLabel = new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);
            paramLabel.SetMargins(paddingLeft, paddingTop, 0, 0);
            // AlignTop is added without an anchor id.
            paramLabel.AddRule(LayoutRules.AlignTop);
            label.LayoutParameters = paramLabel;
            AddView(label);

            mandatory = new ImageView(context);
            mandatory.SetImageResource(Resource.Drawable.input_mandatory);
            var paramMandatory = new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);
            paramMandatory.SetMargins(0, 0, paddingRight, 0);
            // The marker sits at the right edge, bottom-aligned with the caption. It starts
            // Invisible rather than Gone, so showing it on a failed validation does not shift the
            // layout.
            paramMandatory.AddRule(LayoutRules.AlignParentEnd);
            paramMandatory.AddRule(LayoutRules.AlignBottom, label.Id);
            mandatory.LayoutParameters = paramMandatory;
            mandatory.Visibility = ViewStates.Invisible;
            AddView(mandatory);

            bottomLine = new View(context);
            bottomLine.Id = GenerateViewId();
            bottomLine.SetBackgroundColor(Colour.C_DDDDDD.AndroidColor);
            // Called with no id, so the line gets no Below rule yet. Subclasses call it again with
            // their input view's id.
            SetBottomLine();
            AddView(bottomLine);

            overlay = new View(context);
            overlay.Click += delegate { };
            overlay.Visibility = ViewStates.Gone;
            overlay.SetBackgroundColor(Colour.White.Alpha(.4f).AndroidColor);
            AddView(overlay);
        }

        /// <summary>
        /// With resId &gt; 0, places the divider below that view, paddingBottom further down. It
        /// also stretches the overlay to that view's top and bottom, inset by the row's side
        /// paddings. With 0, only the line's size and top margin are set and the overlay is left
        /// unchanged.
        /// </summary>
        public void SetBottomLine(int resId = 0)
        {
            var paramLine = new LayoutParams(ViewGroup.LayoutParams.MatchParent, Tools.ConvertDpToPixel(1));
            paramLine.SetMargins(0, paddingBottom, 0, 0);
            if (resId > 0)
            {
                paramLine.AddRule(LayoutRules.Below, resId);
            }
            bottomLine.LayoutParameters = paramLine;

            if (resId > 0)
            {
                var p = new LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent);
                p.SetMargins(paddingLeft, innerGap, paddingRight, 0);
                p.AddRule(LayoutRules.AlignTop, resId);
                p.AddRule(LayoutRules.AlignBottom, resId);
                overlay.LayoutParameters = p; ;
            }
        }

        /// <summary>
        /// Unlike SetBottomLine, fits the overlay exactly to the four edges of the given view, with
        /// no margins. A resId of 0 or less does nothing.
        /// </summary>
        public void SetOverlay(int resId = 0)
        {
            if (resId > 0)
            {
                var p = new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);
                p.AddRule(LayoutRules.AlignTop, resId);
                p.AddRule(LayoutRules.AlignBottom, resId);
                p.AddRule(LayoutRules.AlignStart, resId);
                p.AddRule(LayoutRules.AlignEnd, resId);
                overlay.LayoutParameters = p;
            }
        }

        /// <summary>
        /// BringToFront is needed because subclass input views are added after the overlay and
        /// would otherwise draw over it and receive the taps.
        /// </summary>
        public virtual void Disable()
        {
            if (overlay != null)
            {
                overlay.BringToFront();
                overlay.Visibility = ViewStates.Visible;
            }
        }

        public virtual void Enable()
        {
            if (overlay != null)
            {
                overlay.Visibility = ViewStates.Gone;
            }
        }

        public void SetDisable(bool b)
        {
            if (b)
            {
                Disable();
            }
            else
            {
                Enable();
            }
        }

        public string GetName()
        {
            return label.Text;
        }

        /// <summary>
        /// textId is only consulted when text is non-empty: SetLabel("x", 5) uses resource 5, and
        /// SetLabel("x") shows "x". Calling it with no text restores the caption given at
        /// construction.
        /// </summary>
        public void SetLabel(string text = null, int textId = 0)
        {
            if (!string.IsNullOrEmpty(text))
            {
                if (textId > 0)
                {
                    label.SetText(textId);
                }
                else
                {
                    label.Text = text;
                }
            }
            else
            {
                if (initLabelTextId > 0)
                {
                    label.SetText(initLabelTextId);
                }
                else
                {
                    label.Text = initLabelText;
                }
            }
        }

        /// <summary>
        /// Only mandatory rows with a validation type are checked; everything else counts as valid.
        /// The input is trimmed first, so "  " fails EmptyText. A type not handled here, such as
        /// Date or Number, leaves validated as it was before the call. In every case Validate(bool)
        /// runs last.
        /// </summary>
        public bool Validate(string stringValue)
        {
            if (isMandatory && validateType != ValidateType.Null)
            {
                stringValue = stringValue?.Trim();
                if (validateType == ValidateType.EmptyText)
                {
                    validated = !string.IsNullOrEmpty(stringValue);
                }
                else if (validateType == ValidateType.Select)
                {
                    // A select row reports "0" for no choice: "0" and "" fail, "3" passes.
                    validated = !string.IsNullOrEmpty(stringValue) && stringValue != "0";
                }
                else if (validateType == ValidateType.GLCode)
                {
                    // Any list item equal to 0 fails: "0,4", "4,0" and "4,0,7" fail. "4,05" and
                    // "40" pass, and a lone "0" also passes because it matches none of the three
                    // patterns.
                    validated = !string.IsNullOrEmpty(stringValue) && !stringValue.StartsWith("0,") && !stringValue.EndsWith(",0") && stringValue.IndexOf(",0,") < 0 ? true : false;
                }
                else if (validateType == ValidateType.Email)
                {
                    validated = Tools.IsValidEmail(stringValue);
                }
            }
            else
            {
                validated = true;
            }

            return Validate(validated);
        }

        /// <summary>
        /// A mandatory Select row needs a positive id: 0 and -1 fail, 7 passes.
        /// </summary>
        public bool Validate(long value)
        {
            if (isMandatory && validateType == ValidateType.Select)
            {
                validated = value > 0;
            }
            else
            {
                validated = true;
            }

            return Validate(validated);
        }

        public bool Validate(DateTime? dateValue)
        {
            if (isMandatory && validateType == ValidateType.Date)
            {
                validated = dateValue != null;
            }
            else
            {
                validated = true;
            }
            return Validate(validated);
        }

        /// <summary>
        /// Only zero fails for a mandatory Number row. Negative values such as -3 pass.
        /// </summary>
        public bool Validate(decimal value)
        {
            if (isMandatory && validateType == ValidateType.Number)
            {
                validated = value != 0;
            }
            else
            {
                validated = true;
            }
            return Validate(validated);
        }

        /// <summary>
        /// Every typed overload ends here. actionAfterValidate runs on every call, even when the
        /// result has not changed, and it can run from TextChanged while the user types.
        /// </summary>
        public bool Validate(bool validated)
        {
            mandatory.Visibility = validated ? ViewStates.Invisible : ViewStates.Visible;
            this.validated = validated;
            actionAfterValidate?.Invoke();
            return validated;
        }

        /// <summary>
        /// Sets the flag and the marker like Validate(bool), but does not call actionAfterValidate.
        /// </summary>
        public void ValidateOverride(bool validated)
        {
            this.validated = validated;
            mandatory.Visibility = validated ? ViewStates.Invisible : ViewStates.Visible;
        }
    }

    /// <summary>
    /// A text row whose EditText sits under the caption. It revalidates and recomputes changed on
    /// every edit, and reports taps through setActiveItem.
    /// </summary>
    public class InputItemTextField : InputItem
    {
        public EditText txt;

        private string originalValue;
        private Context context;

        public InputItemTextField(Context context, string name, bool isMandatory = false, bool hidden = false, string value = "", ValidateType validateType = ValidateType.EmptyText, Action actionAfterValidate = null, Action<EditText, bool, InputItem> setActiveItem = null, bool showBottomLine = true, Action afterEditing = null, bool allowMultiLine = true, int minLines = 1, string placeholder = "") : base(context, name, isMandatory, hidden, validateType, actionAfterValidate, InputType.Empty)
        {
            InitInputItemTextField(context, value, setActiveItem, showBottomLine, afterEditing, allowMultiLine, minLines, placeholder, 0);
        }

        public InputItemTextField(Context context, int nameResId, bool isMandatory = false, bool hidden = false, string value = "", ValidateType validateType = ValidateType.EmptyText, Action actionAfterValidate = null, Action<EditText, bool, InputItem> setActiveItem = null, bool showBottomLine = true, Action afterEditing = null, bool allowMultiLine = true, int minLines = 1, int placeholderResId = 0) : base(context, nameResId, isMandatory, hidden, validateType, actionAfterValidate, InputType.Empty)
        {
            InitInputItemTextField(context, value, setActiveItem, showBottomLine, afterEditing, allowMultiLine, minLines, "", placeholderResId);
        }

        /// <summary>
        /// originalValue is stored before any text is set, so the first SetValue compares against
        /// it.
        /// </summary>
        private void InitInputItemTextField(Context context, string value, Action<EditText, bool, InputItem> setActiveItem, bool showBottomLine, Action afterEditing, bool allowMultiLine, int minLines, string placeholder, int placeholderResId)
        {
            originalValue = value;
            this.context = context;

            // Values below 1 are raised to 1, so the height arithmetic never yields less than one
            // line.
            if (minLines < 1)
            {
                minLines = 1;
            }

            // Adds one textSize step per line over a one-line height. Example: minLines 3 gives
            // inputHeight - 16 + 48 = inputHeight + 32. The maximum allows six lines (inputHeight
            // + 80), unless minLines is larger, in which case it equals minHeight.
            var minHeight = inputHeight - textSize + textSize * minLines;
            var maxHeight = Math.Max(inputHeight - textSize + textSize * 6, minHeight);

            txt = new EditText(context);
            txt.Id = GenerateViewId();
            var paramTxt = new LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent);
            paramTxt.AddRule(LayoutRules.Below, label.Id);
            paramTxt.SetMargins(paddingLeft, innerGap, paddingRight, 0);
            txt.LayoutParameters = paramTxt;
            txt.SetMinHeight(minHeight);
            txt.SetMaxHeight(maxHeight);
            txt.SetTextColor(Colour.C_2B2B2B.AndroidColor);
            txt.SetTextSize(Android.Util.ComplexUnitType.Dip, textSize);
            txt.Background = ripple;
            txt.SetPadding(textIndent, innerGap, Tools.ConvertDpToPixel(30), innerGap);
            txt.SetHintTextColor(Colour.C_AAAAAA.AndroidColor);
            // A placeholder resource id wins over the placeholder string. The string constructor
            // always passes id 0.
            if (placeholderResId > 0)
            {
                txt.SetHint(placeholderResId);
            }
            else if (!string.IsNullOrEmpty(placeholder))
            {
                txt.Hint = placeholder;
            }
            if (allowMultiLine)
            {
                txt.SetSingleLine(false);
                txt.Gravity = GravityFlags.CenterVertical;
            }
            else
            {
                txt.SetSingleLine(true);
                txt.Gravity = GravityFlags.CenterVertical;
            }

            AddView(txt);

            // Subscribed before the initial SetValue below, so setting the start text already
            // fires this handler. Validation and afterEditing therefore run once during
            // construction.
            txt.TextChanged += delegate
            {
                Validate(txt.Text);
                changed = txt.Text.Trim() != originalValue;
                afterEditing?.Invoke();
            };
            txt.Click += delegate
            {
                setActiveItem?.Invoke(txt, false, this);
            };

            if (showBottomLine)
            {
                SetBottomLine(txt.Id);
            }
            else
            {
                bottomLine.Visibility = ViewStates.Gone;
            }

            // The empty-value path still validates, so a mandatory empty field shows its marker as
            // soon as it is built.
            if (!string.IsNullOrWhiteSpace(value))
            {
                SetValue(value, true);
            }
            else
            {
                Validate(txt.Text);
            }
        }

        public string GetValue()
        {
            return txt.Text;
        }

        /// <summary>
        /// init = true makes s the new baseline, so changed becomes false for that text. Setting
        /// txt.Text also triggers the TextChanged handler, which validates again and calls
        /// afterEditing.
        /// </summary>
        public void SetValue(string s, bool init = false)
        {
            if (init)
            {
                originalValue = s;
            }

            txt.Text = s;
            Validate(s);
            changed = txt.Text.Trim() != originalValue;
        }

        /// <summary>
        /// Adds a caption below the edit box, right-aligned with it. With clickAction it gets the
        /// link colour and an underline; without one it uses the normal text colour and has no
        /// handler.
        /// </summary>
        public void AddTextView(int nameResId, Action clickAction = null)
        {
            TextView newLabel = new TextView(context);
            newLabel.Id = GenerateViewId();
            newLabel.SetText(nameResId);
            if (clickAction != null)
            {
                newLabel.SetTextColor(Colour.C_5CBDFF.AndroidColor);
                newLabel.PaintFlags |= Android.Graphics.PaintFlags.UnderlineText;
                newLabel.Click += delegate
                {
                    clickAction.Invoke();
                };
            }
            else
            {
                newLabel.SetTextColor(Colour.C_2B2B2B.AndroidColor);
            }
            LayoutParams paramNewLabel = new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);
            paramNewLabel.AddRule(LayoutRules.Below, txt.Id);
            paramNewLabel.AddRule(LayoutRules.AlignEnd, txt.Id);
            paramNewLabel.SetMargins(0, Tools.ConvertDpToPixel(5), 0, 0);
            newLabel.LayoutParameters = paramNewLabel;
            AddView(newLabel);

            // Moves the bottom line below the added caption so the line stays the lowest element
            // of the row, and keeps the overlay over the edit box.
            SetBottomLine(newLabel.Id);
            SetOverlay(txt.Id);
        }
    }

    /// <summary>
    /// A read-only row: the value shows as bold, right-aligned text under the caption, with no
    /// validation hook.
    /// </summary>
    public class InputItemLabel : InputItem
    {
        private TextView txt;
        private Context context;

        public InputItemLabel(Context context, string name, bool isMandatory = false, bool hidden = false, string value = "", ValidateType validateType = ValidateType.EmptyText, Action actionAfterValidate = null, bool showBottomLine = true) : base(context, name, isMandatory, hidden, validateType, actionAfterValidate, InputType.Empty)
        {
            InitInputItemLabel(context, value, showBottomLine);
        }

        public InputItemLabel(Context context, int name, bool isMandatory = false, bool hidden = false, string value = "", ValidateType validateType = ValidateType.EmptyText, Action actionAfterValidate = null, bool showBottomLine = true) : base(context, name, isMandatory, hidden, validateType, actionAfterValidate, InputType.Empty)
        {
            InitInputItemLabel(context, value, showBottomLine);
        }

        private void InitInputItemLabel(Context context, string value, bool showBottomLine)
        {
            this.context = context;

            txt = new TextView(context);
            txt.Id = GenerateViewId();
            var paramTxt = new LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent);
            paramTxt.AddRule(LayoutRules.Below, label.Id);
            paramTxt.AddRule(LayoutRules.AlignParentEnd);
            // The extra textIndent on the right lines the value text up with the indented text of
            // the other row types.
            paramTxt.SetMargins(paddingLeft, innerGap, paddingRight + textIndent, 0);
            txt.LayoutParameters = paramTxt;
            txt.TextAlignment = TextAlignment.TextEnd;
            txt.SetTextColor(Colour.C_5CBDFF.AndroidColor);
            txt.SetTextSize(Android.Util.ComplexUnitType.Dip, textSize);
            txt.SetTypeface(Typeface.Default, TypefaceStyle.Bold);
            txt.SetBackgroundColor(Color.Transparent);

            AddView(txt);

            if (showBottomLine)
            {
                SetBottomLine(txt.Id);
            }
            else
            {
                bottomLine.Visibility = ViewStates.Gone;
            }
        }

        /// <summary>
        /// Only sets the text. No Validate overload runs, so validated and the marker are not
        /// updated.
        /// </summary>
        public void SetValue(string s)
        {
            txt.Text = s;
        }
    }

    /// <summary>
    /// A percentage row: a SeekBar from 0 to 100 with a fixed-width label on its right showing the
    /// value as "N %". Values are passed in and out as fractions from 0 to 1.
    /// </summary>
    class InputItemSlider : InputItem
    {
        private SeekBar slider;
        private TextView lbl;
        private Context context;
        /// <summary>
        /// When true, the next ProgressChanged skips afterEditing and then clears the flag, so a
        /// programmatic SetValue(x, true) does not report as a user edit.
        /// </summary>
        private bool init;

        public InputItemSlider(Context context, string name, bool isMandatory = false, bool hidden = false, float value = 0, ValidateType validateType = ValidateType.Null, Action actionAfterValidate = null, Action<View, bool, InputItem> setActiveItem = null, Action<float> afterEditing = null, InputType inputType = InputType.Empty) : base(context, name, isMandatory, hidden, validateType, actionAfterValidate, inputType)
        {
            InitInputItemSlider(context, value, setActiveItem, afterEditing);
        }

        public InputItemSlider(Context context, int name, bool isMandatory = false, bool hidden = false, float value = 0, ValidateType validateType = ValidateType.Null, Action actionAfterValidate = null, Action<View, bool, InputItem> setActiveItem = null, Action<float> afterEditing = null, InputType inputType = InputType.Empty) : base(context, name, isMandatory, hidden, validateType, actionAfterValidate, inputType)
        {
            InitInputItemSlider(context, value, setActiveItem, afterEditing);
        }

        private void InitInputItemSlider(Context context, float value, Action<View, bool, InputItem> setActiveItem, Action<float> afterEditing)
        {
            this.context = context;

            slider = new SeekBar(context);
            slider.Id = GenerateViewId();
            slider.ProgressBackgroundTintList = new Android.Content.Res.ColorStateList(new int[][] { new int[] { } }, new int[] { (int)Colour.C_AAAAAA.AndroidColor });
            slider.SetPadding(textIndent, 0, textIndent, 0);
            // The SeekBar Min setter needs API level 26, so on older devices it can throw. The
            // error is logged through DbController.AddError and Max is skipped, but ProgressBar's
            // default maximum is already 100.
            try
            {
                slider.Min = 0;
                slider.Max = 100;
            }
            catch (Exception e)
            {
                DbController.AddError(e);
            }
            AddView(slider);

            lbl = new TextView(context);
            lbl.Id = GenerateViewId();
            lbl.SetTextColor(Colour.C_2B2B2B.AndroidColor);
            lbl.SetTextSize(Android.Util.ComplexUnitType.Dip, textSize);
            lbl.TextAlignment = TextAlignment.TextEnd;
            lbl.Gravity = GravityFlags.CenterVertical;
            AddView(lbl);

            // The value label is 55 dp wide, vertically aligned with the slider and pinned to the
            // right. The slider fills the space from the left edge up to the label.
            var paramLbl = new LayoutParams(Tools.ConvertDpToPixel(55), LayoutParams.WrapContent);
            paramLbl.AddRule(LayoutRules.AlignTop, slider.Id);
            paramLbl.AddRule(LayoutRules.AlignBottom, slider.Id);
            paramLbl.AddRule(LayoutRules.AlignParentEnd);
            paramLbl.SetMargins(0, 0, paddingRight + textIndent, 0);
            lbl.LayoutParameters = paramLbl;

            var paramText = new LayoutParams(LayoutParams.WrapContent, inputHeight);
            paramText.AddRule(LayoutRules.Below, label.Id);
            paramText.AddRule(LayoutRules.AlignParentStart);
            paramText.AddRule(LayoutRules.StartOf, lbl.Id);
            paramText.SetMargins(paddingLeft, innerGap, innerGap, 0);
            slider.LayoutParameters = paramText;

            SetBottomLine(slider.Id);

            slider.StartTrackingTouch += delegate
            {
                setActiveItem?.Invoke(slider, false, this);
            };

            // The "0 %" format multiplies by 100, so a progress of 37 gives GetValue() 0.37 and
            // the text "37 %".
            slider.ProgressChanged += delegate
            {
                lbl.Text = GetValue().ToString("0 %");
                if (!init)
                {
                    afterEditing?.Invoke(GetValue());
                }
                else
                {
                    init = false;
                }
            };

            // init is left false here, so if the starting value moves the progress, afterEditing
            // fires during construction.
            SetValue(value);
        }

        public float GetValue()
        {
            //Fudge so that proper fraction is returned
            return (float)slider.Progress / 100f;
        }

        /// <summary>
        /// The fraction is scaled and truncated: 0.5 becomes 50 and 0.555 becomes 55. SeekBar
        /// clamps values outside its range. The label is also set directly because ProgressChanged
        /// does not fire when the progress stays the same.
        /// </summary>
        public void SetValue(float value, bool init = false)
        {
            var p = (int)(value * 100);
            this.init = init;
            slider.SetProgress(p, true);
            lbl.Text = GetValue().ToString("0 %");
        }
    }
}
