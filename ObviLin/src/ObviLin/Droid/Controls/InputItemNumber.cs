/*
 * Builds a plain number field on InputItem: a right-aligned numeric EditText with a units label
 * inside its end. It follows the same edit cycle as the currency field but with no formatting or
 * rounding. Focus shows the bare number, each keystroke is normalised by KeepEditing and parsed
 * into currentValue, and losing focus writes currentValue.ToString() back. Code sets
 * setValueNoEvent before every write to txt.Text so TextChanged skips that one event.
 * originalValue, fixed at construction, decides the changed flag.
 */
using System;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using SharedCode;
using static Android.Widget.TextView;
using View = Android.Views.View;

namespace ObviLin.Droid.Controls
{
    class InputItemNumber : InputItem
    {
        /// <summary>
        /// Both constructors forward to InitInputItemNumber; they differ only in whether the
        /// caption is given as text or as a resource id.
        /// </summary>
        public InputItemNumber(Context context, string name, bool isMandatory = false, bool hidden = false,
            decimal value = 0, string units = "", ValidateType validateType = ValidateType.Number,
            Action actionAfterValidate = null, Action<EditText, bool, InputItem> setActiveItem = null,
            InputType inputType = InputType.Empty, Action<decimal> afterEditing = null, bool showBottomLine = true)
            : base(context, name, isMandatory, hidden, validateType, actionAfterValidate, inputType)
        {
            InitInputItemNumber(context, value, units, setActiveItem, afterEditing, showBottomLine);
        }

        public InputItemNumber(Context context, int nameResId, bool isMandatory = false, bool hidden = false,
            decimal value = 0, string units = "", ValidateType validateType = ValidateType.Number,
            Action actionAfterValidate = null, Action<EditText, bool, InputItem> setActiveItem = null,
            InputType inputType = InputType.Empty, Action<decimal> afterEditing = null, bool showBottomLine = true) 
            : base(context, nameResId, isMandatory, hidden, validateType, actionAfterValidate, inputType)
        {
            InitInputItemNumber(context, value, units, setActiveItem, afterEditing, showBottomLine);
        }

        private void InitInputItemNumber(Context context, decimal value, string units, 
            Action<EditText, bool, InputItem> setActiveItem, Action<decimal> afterEditing, bool showBottomLine)
        {
            currentValue = value;
            originalValue = value;
            this.setActiveItem = setActiveItem;

            txt = new EditText(context);
            txt.Id = GenerateViewId();
            var txtLayout = new RelativeLayout.LayoutParams(LayoutParams.MatchParent, inputHeight);
            txtLayout.AddRule(LayoutRules.Below, label.Id);
            txtLayout.SetMargins(paddingLeft, innerGap, paddingRight, 0); 
            txt.LayoutParameters = txtLayout;
            txt.Background = ripple;
            txt.SetSingleLine();
            txt.SetTextColor(Colour.C_2B2B2B.AndroidColor);
            txt.SetTextSize(ComplexUnitType.Dip, textSize);
            txt.TextAlignment = TextAlignment.TextEnd;
            txt.SetRawInputType(Android.Text.InputTypes.ClassNumber | Android.Text.InputTypes.NumberFlagDecimal);
            txt.ImeOptions = Android.Views.InputMethods.ImeAction.Done;
            AddView(txt);

            lbl = new TextView(context);
            lbl.Id = GenerateViewId();
            lbl.Text = units;
            lbl.SetTextColor(Colour.C_2B2B2B.AndroidColor);
            lbl.SetTextSize(ComplexUnitType.Dip, textSize);
            lbl.Gravity = GravityFlags.CenterVertical;
            txtLayout = new RelativeLayout.LayoutParams(LayoutParams.WrapContent, inputHeight);
            txtLayout.AddRule(LayoutRules.AlignTop, txt.Id);
            txtLayout.AddRule(LayoutRules.AlignBottom, txt.Id);
            txtLayout.AddRule(LayoutRules.AlignEnd, txt.Id);
            lbl.LayoutParameters = txtLayout;
            lbl.SetPadding(0, 0, innerGap, 0);
            AddView(lbl);
            // The label's width is known only after layout, so each layout change pads txt on the
            // right by that width plus innerGap to keep digits clear of the units.
            lbl.LayoutChange += (s, e) =>
            {
                txt.SetPadding(0, 0, lbl.Width + innerGap, 0);
            };

            // Before the first layout lbl.Width is zero, so this first padding reserves only
            // innerGap until the LayoutChange handler runs.
            txt.SetPadding(0, 0, lbl.Width + innerGap, 0);

            // A set flag marks a change made by code and is consumed here. Typed changes are
            // normalised, validated, compared with originalValue and passed to afterEditing.
            txt.TextChanged += (s, e) =>
            {
                if (setValueNoEvent)
                {
                    setValueNoEvent = false;
                    return;
                }

                KeepEditing();
                Validate(currentValue);
                changed = (GetValue() != originalValue);
                afterEditing?.Invoke(GetValue());
            };

            txt.FocusChange += (s, e) =>
            {
                if (!e.HasFocus)
                {
                    DoneEditing();
                }
                else
                {
                    StartEditing();
                }
            };

            // Tapping a field that already has focus raises no focus change, so this call resets
            // it to the bare number as well.
            txt.Click += (s, e) =>
            {
                StartEditing();
            };

            txt.EditorAction += (object sender, EditorActionEventArgs e) =>
            {
                if (e.ActionId == ImeAction.Done)
                {
                    // Clearing focus triggers DoneEditing through FocusChange; the soft keyboard
                    // is hidden afterwards.
                    txt.ClearFocus();
                    InputMethodManager imm = (InputMethodManager)context.GetSystemService(Context.InputMethodService);
                    imm.HideSoftInputFromWindow(txt.WindowToken, HideSoftInputFlags.None);
                }
            };

            if (showBottomLine)
                SetBottomLine(txt.Id);
            else
                bottomLine.Visibility = ViewStates.Gone;

            Validate(currentValue);
            SetValue(currentValue, units);
        }

        /// <summary>
        /// Zero is shown as an empty field so typing starts fresh. Any other value is shown in
        /// full, trailing zeros included, so 12.50 stays 12.50.
        /// </summary>
        private void StartEditing()
        {
            setValueNoEvent = true;

            if (currentValue == decimal.Zero)
            {
                txt.Text = "";
            }
            else
            {
                txt.Text = currentValue.ToString();
            }

            txt.SetSelection(txt.Text.Length);
            setActiveItem?.Invoke(txt, false, this);
        }

        private void KeepEditing()
        {
            string t = txt.Text.Trim();

            // Because the regex counts runs of minus signs, one run makes the value negative and
            // two runs make it positive: "--3" gives -3 and "-3-" gives 3. ".5" becomes 0.5.
            if (string.IsNullOrEmpty(t))
            {
                t = "";
            }
            else
            {
                var regex = new System.Text.RegularExpressions.Regex("-+");
                int minusQuantity = regex.Matches(txt.Text).Count;
                t = t.Replace("-", "");
                if (t.StartsWith(".") || t.StartsWith(",")) t = "0" + t;
                if (minusQuantity == 1) t = "-" + t;
            }

            // Text that cannot be parsed, such as a lone minus, leaves currentValue at zero.
            decimal.TryParse(t, out currentValue);

            // Text ending in a separator is kept as typed so the fraction can follow. Otherwise
            // the field is rewritten with the normalised string, and the flag hides that rewrite
            // from TextChanged.
            if (!txt.Text.EndsWith(".") && !txt.Text.EndsWith(","))
            {
                setValueNoEvent = true;
                txt.Text = t;
            }

            txt.SetSelection(txt.Text.Length);
        }

        /// <summary>
        /// Unlike SetValue and StartEditing, this writes a zero back as "0" rather than leaving the
        /// field empty.
        /// </summary>
        private void DoneEditing()
        {
            setValueNoEvent = true;
            txt.Text = currentValue.ToString();
        }

        public decimal GetValue()
        {
            return currentValue;
        }

        /// <summary>
        /// Setting a value from code updates the text, units and validation but not originalValue;
        /// leaving out units clears the label.
        /// </summary>
        public void SetValue(decimal s, string units = "")
        {
            setValueNoEvent = true;
            txt.Text = s == decimal.Zero ? "" : s.ToString();
            lbl.Text = units;
            txt.SetSelection(txt.Text.Length);
            currentValue = s;
            Validate(s);
        }

        public EditText txt;
        private TextView lbl;
        private decimal currentValue;
        private decimal originalValue;
        /// <summary>
        /// One-shot flag: set just before code assigns txt.Text and cleared by the next
        /// TextChanged.
        /// </summary>
        private bool setValueNoEvent;

        private Action<EditText, bool, InputItem> setActiveItem;
    }
}
