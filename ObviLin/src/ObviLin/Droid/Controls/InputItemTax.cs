/*
 * Edits an optional tax amount. A switch turns the amount on or off, a label beside it shows the
 * percentage text, and a numeric field with a currency label over its end holds the amount,
 * visible only while the switch is on. Typing runs KeepEditing, which normalizes the text into
 * currentValue. Focus or a click runs StartEditing to show the bare number, and losing focus runs
 * DoneEditing to cap the amount at maxValue and format it as currency. Code that sets the text
 * first raises setValueNoEvent, so the TextChanged handler skips that one event. Each edit or
 * switch click recomputes changed and manualChanged, then runs afterEditing and calculateTax.
 */
using System;
using Android.Content;
using Android.Text;
using Android.Views;
using Android.Widget;
using Android.Views.InputMethods;
using Android.Graphics.Drawables;
using Android.Content.Res;
using SharedCode;
using static SharedCode.Tools;

namespace ObviLin.Droid.Controls
{
    class InputItemTax : InputItem
    {
        Switch swh;
        EditText txt;
        TextView lbl;
        TextView lbl2;
        public long taxId;
        decimal currentValue;
        decimal originalValue;
        bool swhOriginalValue;
        bool swhChanged;
        bool txtChanged;
        /// <summary>
        /// Cap applied when editing ends; 0 or less means no cap.
        /// </summary>
        decimal maxValue;
        bool keepPrecision;
        string currencyCode;
        /// <summary>
        /// One-shot guard, set just before code assigns txt.Text and cleared by the TextChanged
        /// event it silences, so formatting done here is not treated as typing.
        /// </summary>
        bool setValueNoEvent = false;
        /// <summary>
        /// True after a text edit when the amount differs from originalValue or is zero; a switch
        /// click clears it and SetValue leaves it alone.
        /// </summary>
        public bool manualChanged = false;

        Context context;
        Action<EditText, bool, InputItem> setActiveItem;

        public InputItemTax(Context context, string name, bool isMandatory = false, bool hidden = false, decimal value = 0,
            bool switchValue = false, bool switchLocked = false, string percentage = "", string currencyCode = "", ValidateType validateType = ValidateType.Number,
            Action actionAfterValidate = null, Action<EditText, bool, InputItem> setActiveItem = null, bool keepPrecision = false, bool showMinus = true, InputType inputType = InputType.Empty, Action<decimal> afterEditing = null,
            bool showBottomLine = true, Action calculateTax = null, decimal maxValue = 0) : base(context, name, isMandatory, hidden, validateType, actionAfterValidate, inputType)
        {
            InitInputItemTax(context, value, switchValue, switchLocked, percentage, currencyCode, setActiveItem, keepPrecision, showMinus, afterEditing, showBottomLine, calculateTax, maxValue);
        }
        public InputItemTax(Context context, int nameResId, bool isMandatory = false, bool hidden = false, decimal value = 0, 
            bool switchValue = false, bool switchLocked = false, string percentage = "", string currencyCode = "", ValidateType validateType = ValidateType.Number,
            Action actionAfterValidate = null, Action<EditText, bool, InputItem> setActiveItem = null, bool keepPrecision = false, bool showMinus = true, InputType inputType = InputType.Empty, Action<decimal> afterEditing = null,
            bool showBottomLine = true, Action calculateTax = null, decimal maxValue = 0) : base(context, nameResId, isMandatory, hidden, validateType, actionAfterValidate, inputType)
        {
            InitInputItemTax(context, value, switchValue, switchLocked, percentage, currencyCode, setActiveItem, keepPrecision, showMinus, afterEditing, showBottomLine, calculateTax, maxValue);
        }

        void InitInputItemTax(Context context, decimal value, bool swhValue, bool swhLocked, string percentage, string currencyCode, Action<EditText, bool, InputItem> setActiveItem, bool keepPrecision, bool showMinus, Action<decimal> afterEditing,
            bool showBottomLine, Action calculateTax, decimal maxValue)
        {
            currentValue = value;
            originalValue = value;
            swhOriginalValue = swhValue;
            this.keepPrecision = keepPrecision;
            this.setActiveItem = setActiveItem;
            this.context = context;
            this.maxValue = maxValue;

            swh = new Switch(context);
            swh.Id = View.GenerateViewId();
            int[][] states = new int[][] {
                new int[] { }
            };
            int[] colors = new int[] {
                Colour.C_AAAAAA.AndroidColor,
            };
            swh.TrackTintList = new ColorStateList(states, colors);
            swh.Gravity = GravityFlags.CenterVertical;
            swh.SetMinHeight(inputHeight);
            swh.Enabled = !swhLocked;
            AddView(swh);

            lbl2 = new TextView(context);
            lbl2.Id = View.GenerateViewId();
            lbl2.Text = percentage;
            lbl2.SetTextColor(Colour.C_2B2B2B.AndroidColor);
            lbl2.SetTextSize(Android.Util.ComplexUnitType.Dip, textSize);
            lbl2.Gravity = GravityFlags.CenterVertical;
            lbl2.SetPadding(0, 0, innerGap, 0);
            AddView(lbl2);

            txt = new EditText(context);
            txt.Id = View.GenerateViewId();
            txt.Background = ripple;
            txt.SetSingleLine(true);
            txt.SetTextColor(Colour.C_2B2B2B.AndroidColor);
            txt.SetTextSize(Android.Util.ComplexUnitType.Dip, textSize);
            txt.TextAlignment = TextAlignment.TextEnd;
            txt.SetRawInputType(InputTypes.ClassNumber | InputTypes.NumberFlagDecimal);
            txt.ImeOptions = ImeAction.Done;
            AddView(txt);

            lbl = new TextView(context);
            lbl.Id = View.GenerateViewId();
            lbl.Text = string.IsNullOrEmpty(currencyCode) ? "   " : currencyCode;
            lbl.SetTextColor(Colour.C_2B2B2B.AndroidColor);
            lbl.SetTextSize(Android.Util.ComplexUnitType.Dip, textSize);
            lbl.Gravity = GravityFlags.CenterVertical;
            lbl.SetPadding(0, 0, innerGap, 0);
            AddView(lbl); ;

            RelativeLayout.LayoutParams param;
            param = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            param.AddRule(LayoutRules.AlignParentStart);
            param.AddRule(LayoutRules.AlignTop, txt.Id);
            param.AddRule(LayoutRules.AlignBottom, txt.Id);
            param.SetMargins(paddingLeft, 0, innerGap, 0);
            swh.LayoutParameters = param;

            param = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            param.AddRule(LayoutRules.EndOf, swh.Id);
            param.AddRule(LayoutRules.AlignTop, txt.Id);
            param.AddRule(LayoutRules.AlignBottom, txt.Id);
            param.SetMargins(0, 0, innerGap, 0);
            lbl2.LayoutParameters = param;

            // The field sits below the base label, between the percentage label and the parent
            // end. The switch, the percentage label and the currency label align to its top and
            // bottom, so its inputHeight sets the row height.
            param = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, inputHeight);
            param.AddRule(LayoutRules.Below, label.Id);
            param.AddRule(LayoutRules.EndOf, lbl2.Id);
            param.AddRule(LayoutRules.AlignParentEnd);
            param.SetMargins(0, innerGap, paddingRight, 0);
            txt.LayoutParameters = param;

            // The currency label is overlaid on the field's end; SetValue pads the field's end by
            // currencyLabelWidth plus innerGap so the digits do not run under it.
            param = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, inputHeight);
            param.AddRule(LayoutRules.AlignTop, txt.Id);
            param.AddRule(LayoutRules.AlignBottom, txt.Id);
            param.AddRule(LayoutRules.AlignEnd, txt.Id);
            lbl.LayoutParameters = param;

            // TextChanged
            txt.TextChanged += (s, e) =>
            {
                // A change made by code: skip this one event and clear the flag so the next
                // keystroke is handled.
                if (setValueNoEvent)
                {
                    setValueNoEvent = false;
                    return;
                }
                KeepEditing();
                Validate(currentValue);
                txtChanged = currentValue != originalValue;
                changed = txtChanged || swhChanged;
                // Example: with originalValue 5, typing 5 gives false; clearing the field parses
                // to 0 and gives true.
                manualChanged = txtChanged || currentValue == 0;
                afterEditing?.Invoke(GetValue());
                calculateTax?.Invoke();
            };

            // FocusChange
            txt.FocusChange += (s, e) =>
            {
                if (!e.HasFocus)
                {
                    DoneEditing();
                    calculateTax?.Invoke();
                    return;
                }
                StartEditing();
            };

            // Click
            txt.Click += (s, e) =>
            {
                StartEditing();
            };

            // EditorAction
            txt.EditorAction += (s, e) =>
            {
                // Clearing focus fires FocusChange, which runs DoneEditing and calculateTax.
                if (e.ActionId == ImeAction.Done)
                {
                    txt.ClearFocus();
                    var imm = (InputMethodManager)context.GetSystemService(Context.InputMethodService);
                    imm.HideSoftInputFromWindow(txt.WindowToken, 0);
                }
            };

            // Click for Switch button
            swh.Click += (s, e) =>
            {
                swhChanged = swh.Checked != swhValue;
                changed = txtChanged || swhChanged;
                txt.Visibility = swh.Checked ? ViewStates.Visible : ViewStates.Invisible;
                lbl.Visibility = txt.Visibility;
                // If the hidden field had focus, clearing it also runs DoneEditing through
                // FocusChange, so calculateTax can run twice on one click.
                if (txt.Visibility != ViewStates.Visible)
                {
                    txt.ClearFocus();
                    var imm = (InputMethodManager)context.GetSystemService(Context.InputMethodService);
                    imm.HideSoftInputFromWindow(txt.WindowToken, 0);
                }
                manualChanged = false;
                // currentValue is kept while the switch is off, so afterEditing gets the last
                // amount in both states.
                afterEditing?.Invoke(GetValue());
                calculateTax?.Invoke();
            };

            if (showBottomLine)
                SetBottomLine(txt.Id);
            else
                bottomLine.Visibility = ViewStates.Gone;

            // With the switch off, the fixed value 1 is validated instead of the amount, so the
            // hidden amount does not decide the outcome; SetValue applies the same rule.
            Validate(swhOriginalValue ? currentValue : 1);

            // Formats the starting amount and applies the switch-driven visibility; the guard flag
            // keeps this from counting as typing.
            SetValue(swhOriginalValue, currentValue, currencyCode);
        }

        void StartEditing()
        {
            setValueNoEvent = true;
            // Zero shows as an empty field; other amounts show as the plain decimal without
            // currency formatting.
            txt.Text = currentValue == 0 ? "" : currentValue.ToString();
            txt.SetSelection(txt.Text.Length);
            setActiveItem?.Invoke(txt, false, this);
            var imm = (InputMethodManager)context.GetSystemService(Context.InputMethodService);
            imm.ShowSoftInput(txt, ShowFlags.Implicit);
        }

        /// <summary>
        /// Examples: "--5" and "5-" become "-5", "-5-" becomes "5", ".5" becomes "0.5".
        /// </summary>
        void KeepEditing()
        {
            var t = txt.Text.Trim();
            if (string.IsNullOrEmpty(t))
            {
                t = "";
            }
            else
            {
                var r = new System.Text.RegularExpressions.Regex("-+");
                // Runs of minus signs are counted on the untrimmed text; exactly one run, wherever
                // it sits, makes the value negative, and none or two or more runs leave it
                // positive.
                var n = r.Matches(txt.Text).Count;
                t = t.Replace("-", "");
                if (t.StartsWith(".") || t.StartsWith(","))
                    t = "0" + t;
                if (n == 1)
                    t = "-" + t;
            }

            // A failed parse, including the empty string, leaves d at 0.
            decimal.TryParse(t, out decimal d);
            currentValue = d;

            // While the text ends with a separator it is left as typed, so "." is not rewritten to
            // "0."; currentValue still takes the parsed value.
            if (!txt.Text.EndsWith(".") && !txt.Text.EndsWith(","))
            {
                setValueNoEvent = true;
                txt.Text = t;
            }

            // Rounding comes after the text rewrite, so the field can show more decimals than
            // currentValue holds.
            if (!keepPrecision)
                currentValue = SharedCode.Currency.Round(currentValue, 2);

            txt.SetSelection(txt.Text.Length);
        }

        void DoneEditing()
        {
            // Example: with maxValue 100 and 150 typed, SetValue shows the cap, resets
            // currentValue to it and recomputes changed; with maxValue 0 the cap is skipped.
            if (maxValue > 0 && currentValue > maxValue)
            {
                SetValue(swh.Checked, SharedCode.Currency.Round(maxValue, 2), currencyCode);
                return;
            }
            setValueNoEvent = true;
            txt.Text = SharedCode.Currency.GetCurrencyString(currentValue, currencyCode, false, keepPrecision);
        }


        public decimal GetValue()
        {
            return currentValue;
        }

        /// <summary>
        /// Sets switch and amount together and recomputes txtChanged, swhChanged and changed
        /// against the construction baselines; s is not checked against maxValue, and a null
        /// currencyCode becomes empty.
        /// </summary>
        public void SetValue(bool swhValue, decimal s, string currencyCode)
        {
            if (currencyCode == null)
                currencyCode = "";
            this.currencyCode = currencyCode;

            setValueNoEvent = true;
            swh.Checked = swhValue;
            txt.Text = SharedCode.Currency.GetCurrencyString(s, currencyCode, false, keepPrecision);
            lbl.Text = currencyCode;
            txt.SetPadding(0, 0, currencyLabelWidth + innerGap, 0);
            txt.SetSelection(txt.Text.Length);

            currentValue = s;
            txtChanged = currentValue != originalValue;
            swhChanged = swhValue != swhOriginalValue;
            changed = txtChanged || swhChanged;
            txt.Visibility = swh.Checked ? ViewStates.Visible : ViewStates.Invisible;
            lbl.Visibility = txt.Visibility;
            Validate(swhValue ? s : 1);
        }

        public bool GetSwitchValue()
        {
            return swh.Checked;
        }

        public void SetTxtEnabled(bool enabled)
        {
            txt.Enabled = enabled;
        }
    }
}
