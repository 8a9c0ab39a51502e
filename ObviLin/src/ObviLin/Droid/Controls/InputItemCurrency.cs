/*
 * Builds a currency amount field on InputItem: a right-aligned numeric EditText with the currency
 * code in a label inside its end. While the field has focus it shows the bare number. Each
 * keystroke passes through KeepEditing, which normalises the text, parses it into currentValue and
 * rounds it unless keepPrecision is set. Losing focus replaces the text with the output of
 * Currency.GetCurrencyString. Code sets setValueNoEvent before it writes txt.Text, so the
 * TextChanged handler skips that one event. When a selectAction is given, an overlay takes the
 * taps and none of the editing handlers are attached.
 */
using System;
using System.Linq;
using Android.Content;
using Android.Graphics.Drawables;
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
    class InputItemCurrency : InputItem
    {
        /// <summary>
        /// The two constructors differ only in whether the caption is a string or a resource id;
        /// everything else goes to InitInputItemCurrency.
        /// </summary>
        public InputItemCurrency(Context context, string name, bool isMandatory = false, bool hidden = false,
            decimal value = 0, string currencyCode = "", ValidateType validateType = ValidateType.Number,
            Action actionAfterValidate = null, Action<EditText, bool, InputItem> setActiveItem = null,
            bool keepPrecision = false, bool showMinus = true, Action selectAction = null, InputType inputType = InputType.Empty,
            Action<decimal> afterEditing = null, bool showBottomLine = true)
            : base(context, name, isMandatory, hidden, validateType, actionAfterValidate, inputType)
        {
            InitInputItemCurrency(context, value, currencyCode, setActiveItem, keepPrecision, showMinus, selectAction, 
                afterEditing, showBottomLine);
        }

        public InputItemCurrency(Context context, int nameResId, bool isMandatory = false, bool hidden = false,
            decimal value = 0, string currencyCode = "", ValidateType validateType = ValidateType.Number,
            Action actionAfterValidate = null, Action<EditText, bool, InputItem> setActiveItem = null,
            bool keepPrecision = false, bool showMinus = true, Action selectAction = null, InputType inputType = InputType.Empty,
            Action<decimal> afterEditing = null, bool showBottomLine = true)
            : base(context, nameResId, isMandatory, hidden, validateType, actionAfterValidate, inputType)
        {
            InitInputItemCurrency(context, value, currencyCode, setActiveItem, keepPrecision, showMinus, selectAction, 
                afterEditing, showBottomLine);
        }

        private void InitInputItemCurrency(Context context, decimal value, string currencyCode, 
            Action<EditText, bool, InputItem> setActiveItem, bool keepPrecision, bool showMinus, Action selectAction,
            Action<decimal> afterEditing, bool showBottomLine)
        {
            // originalValue stays the value given at construction and is the baseline for the
            // changed flag; SetValue never moves it.
            currentValue = value;
            originalValue = value;
            this.keepPrecision = keepPrecision;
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
            // Asks for a numeric keyboard with a decimal separator and a Done key; the
            // EditorAction handler below handles Done.
            txt.SetRawInputType(Android.Text.InputTypes.ClassNumber | Android.Text.InputTypes.NumberFlagDecimal);
            txt.ImeOptions = Android.Views.InputMethods.ImeAction.Done;
            AddView(txt);

            lbl = new TextView(context);
            lbl.Id = GenerateViewId();
            // The placeholder lasts only until SetValue, at the end of initialisation, writes
            // currencyCode (possibly empty) into the label.
            lbl.Text = string.IsNullOrEmpty(currencyCode) ? "   " : currencyCode;
            lbl.SetTextColor(Colour.C_2B2B2B.AndroidColor);
            lbl.SetTextSize(ComplexUnitType.Dip, textSize);
            lbl.Gravity = GravityFlags.CenterVertical;
            // Aligning top, bottom and end to txt puts the label inside the field's right end;
            // SetValue pads txt on the right so that typed text stops before the label.
            txtLayout = new RelativeLayout.LayoutParams(LayoutParams.WrapContent, inputHeight);
            txtLayout.AddRule(LayoutRules.AlignTop, txt.Id);
            txtLayout.AddRule(LayoutRules.AlignBottom, txt.Id);
            txtLayout.AddRule(LayoutRules.AlignEnd, txt.Id);
            lbl.LayoutParameters = txtLayout;
            lbl.SetPadding(0, 0, innerGap, 0);
            AddView(lbl);

            if (selectAction != null)
            {
                // The overlay matches txt's bounds through four align rules and is added after it,
                // so it lies on top and gets the taps instead of the field.
                View selectView = new View(context);
                selectView.Id = GenerateViewId();
                txtLayout = new RelativeLayout.LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);
                txtLayout.AddRule(LayoutRules.AlignTop, txt.Id);
                txtLayout.AddRule(LayoutRules.AlignBottom, txt.Id);
                txtLayout.AddRule(LayoutRules.AlignStart, txt.Id);
                txtLayout.AddRule(LayoutRules.AlignEnd, txt.Id);
                selectView.LayoutParameters = txtLayout;
                AddView(selectView);
                selectView.Click += (s, e) =>
                {
                    setActiveItem?.Invoke(txt, false, this);
                    selectAction();
                };
            }
            else
            {
                // A set flag means code changed the text, so the flag is cleared and the event
                // ignored. Otherwise the typed text is normalised, validated, compared with
                // originalValue and passed to afterEditing. KeepEditing may rewrite the text
                // itself, and the nested event this raises consumes the flag that KeepEditing
                // sets.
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

                // A tap on a field that already has focus raises no focus change, so StartEditing
                // is also called here and resets the text to the bare number.
                txt.Click += (s, e) =>
                {
                    StartEditing();
                };

                txt.EditorAction += (object sender, EditorActionEventArgs e) =>
                {
                    // Clearing focus fires FocusChange and therefore DoneEditing, which formats
                    // the amount; the soft keyboard is hidden after that.
                    if (e.ActionId == ImeAction.Done)
                    {
                        txt.ClearFocus();
                        InputMethodManager imm = (InputMethodManager)context.GetSystemService(Context.InputMethodService);
                        imm.HideSoftInputFromWindow(txt.WindowToken, HideSoftInputFlags.None);
                    }
                };
            }

            if (showBottomLine)
                SetBottomLine(txt.Id);
            else
                bottomLine.Visibility = ViewStates.Gone;

            Validate(currentValue);
            SetValue(currentValue, currencyCode);
        }

        /// <summary>
        /// Zero becomes an empty field so the user types from scratch. Otherwise a fraction made
        /// only of zeros is dropped: 12.00 shows as 12, while 12.50 stays 12.50. Both separators
        /// are checked because decimal.ToString follows the current culture.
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
                string val = currentValue.ToString();
                if (val.IndexOf(".") > -1)
                {
                    var parts = val.Split(".");
                    // The fraction is checked digit by digit, so its length does not matter.
                    if (parts.Last().All(c => c == '0')) val = parts[0];
                }
                else if (val.IndexOf(",") > -1)
                {
                    var parts = val.Split(",");
                    if (parts.Last().All(c => c == '0')) val = parts[0];
                }

                txt.Text = val;
            }

            txt.SetSelection(txt.Text.Length);
            setActiveItem?.Invoke(txt, false, this);
        }

        private void KeepEditing()
        {
            // The regex counts runs of minus signs, not single signs. "--5" is one run and stays
            // negative as -5, while "-5-" has two runs and becomes 5. A leading separator gets a
            // zero in front, so ".5" parses as 0.5.
            string s = txt.Text.Trim();

            if (string.IsNullOrEmpty(s))
            {
                s = "";
            }
            else
            {
                var regex = new System.Text.RegularExpressions.Regex("-+");
                int minusQuantity = regex.Matches(txt.Text).Count;
                s = s.Replace("-", "");       
                if (s.StartsWith(".") || s.StartsWith(",")) s = "0" + s;
                if (minusQuantity == 1) s = "-" + s;
            }

            // If parsing fails, for example on a lone minus, TryParse leaves currentValue at zero.
            decimal.TryParse(s, out currentValue);

            // Text that ends in a separator is left as typed so the fraction can follow. Any other
            // text is replaced by the normalised string, with the flag set so that replacement's
            // TextChanged is skipped.
            if (!txt.Text.EndsWith(".") && !txt.Text.EndsWith(","))
            {
                setValueNoEvent = true;
                txt.Text = s;
            }

            // Only the stored value goes through Currency.Round; the shown text keeps every digit
            // that was typed.
            if (!keepPrecision)
            {
                currentValue = Currency.Round(currentValue, 2);
            }

            txt.SetSelection(txt.Text.Length);
        }

        /// <summary>
        /// The flag stops KeepEditing from parsing the formatted string back, so currentValue keeps
        /// the value parsed during editing.
        /// </summary>
        private void DoneEditing()
        {
            setValueNoEvent = true;
            txt.Text = Currency.GetCurrencyString(currentValue, currencyCode, false, keepPrecision);
        }

        public decimal GetValue()
        {
            return currentValue;
        }

        /// <summary>
        /// Sets value and currency code from code. The text is formatted as in DoneEditing, a null
        /// code counts as empty, and the right padding reserves currencyLabelWidth plus innerGap
        /// for the label. v only matters when the value validates; in that case Validate(false)
        /// follows.
        /// </summary>
        public void SetValue(decimal s, string currencyCode, bool v = true)
        {
            if (currencyCode == null) currencyCode = "";
            this.currencyCode = currencyCode;
            setValueNoEvent = true;
            txt.Text = Currency.GetCurrencyString(s, currencyCode, false, keepPrecision);
            lbl.Text = currencyCode;
            txt.SetPadding(0, 0, currencyLabelWidth + innerGap, 0);
            txt.SetSelection(txt.Text.Length);
            currentValue = s;
            Validate(s);

            if (validated && !v)
            {
                Validate(false);
            }
        }

        public EditText txt;
        private TextView lbl;
        private decimal currentValue;
        private decimal originalValue;
        private bool keepPrecision;
        private string currencyCode;
        /// <summary>
        /// One-shot flag: set just before code assigns txt.Text and cleared by the next
        /// TextChanged.
        /// </summary>
        private bool setValueNoEvent;

        private Action<EditText, bool, InputItem> setActiveItem;
    }
}
