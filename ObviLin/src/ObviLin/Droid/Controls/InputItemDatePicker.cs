/*
 * Builds a form field that shows a date in a tappable TextView and edits it through a dialog
 * fragment that hosts the platform DatePickerDialog. Tapping the text shows the fragment and
 * reports the text view as the active item. When the user confirms a date, the fragment converts
 * the dialog's zero-based month into a DateTime and calls back into SetValue, which validates the
 * date, formats the text and compares it with the baseline value stored by the last init call.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using SharedCode;
using FragmentManager = AndroidX.Fragment.App.FragmentManager;
using DialogFragment = AndroidX.Fragment.App.DialogFragment;


namespace ObviLin.Droid.Controls
{
    class InputItemDatePicker : InputItem
    {
        /// <summary>
        /// Created once per field and shown again on every tap; its callback is the only route by
        /// which a picked date reaches this field.
        /// </summary>
        public DatePickerFragment datePicker;

        TextView txt;

        /// <summary>
        /// currentValue is the date on display; originalValue is set only by SetValue with init
        /// true, and the changed flag compares the two.
        /// </summary>
        DateTime? currentValue;
        DateTime? originalValue;

        Context context;

        public InputItemDatePicker(Context context, FragmentManager fragmentManager, string name, bool isMandatory = false, bool hidden = false, ValidateType validateType = ValidateType.Date, Action actionAfterValidate = null, Action<TextView, bool, InputItem> setActiveItem = null, Action<DateTime> itemSelected = null) : base(context, name, isMandatory, hidden, validateType, actionAfterValidate)
        {
            InitInputItemDatePicker(context, fragmentManager, name, 0, isMandatory, hidden, validateType, actionAfterValidate, setActiveItem, itemSelected);
        }

        public InputItemDatePicker(Context context, FragmentManager fragmentManager, int nameResId, bool isMandatory = false, bool hidden = false, ValidateType validateType = ValidateType.Date, Action actionAfterValidate = null, Action<TextView, bool, InputItem> setActiveItem = null, Action<DateTime> itemSelected = null) : base(context, nameResId, isMandatory, hidden, validateType, actionAfterValidate)
        {
            InitInputItemDatePicker(context, fragmentManager, null, nameResId, isMandatory, hidden, validateType, actionAfterValidate, setActiveItem, itemSelected);
        }

        /// <summary>
        /// Shared by both constructors; name and nameResId are accepted but not used here. The text
        /// view is placed below the base label with the base padding, and the bottom line is
        /// anchored to it last.
        /// </summary>
        void InitInputItemDatePicker(Context context, FragmentManager fragmentManager, string name, int nameResId, bool isMandatory = false, bool hidden = false, ValidateType validateType = ValidateType.Date, Action actionAfterValidate = null, Action<TextView, bool, InputItem> setActiveItem = null, Action<DateTime> itemSelected = null)
        {
            this.context = context;

            txt = new TextView(context);

            txt.Id = View.GenerateViewId();
            var layoutParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, inputHeight);
            layoutParams.AddRule(LayoutRules.Below, label.Id);
            layoutParams.SetMargins(paddingLeft, Tools.ConvertDpToPixel(5), paddingRight, 0);
            txt.LayoutParameters = layoutParams;

            txt.SetBackgroundResource(Resource.Drawable.bg_date);
            txt.SetSingleLine(true);
            txt.SetTextColor(Colour.C_2B2B2B.AndroidColor);
            txt.SetTextSize(Android.Util.ComplexUnitType.Dip, textSize);


            this.AddView(txt);

            // Each tap shows the same fragment instance under the tag datePicker, then tells the
            // owner that txt is the active item.
            txt.Click += (s, e) =>
            {
                datePicker.Show(fragmentManager, "datePicker");
                setActiveItem?.Invoke(txt, false, this);
            };

            datePicker = new DatePickerFragment();
            datePicker.callback = (d) =>
            {
                SetValue(d, false);
                itemSelected?.Invoke(d);
            };

            // Validates the still-null value, so the initial validation state reflects that no
            // date has been chosen.
            Validate(currentValue);

            SetBottomLine(txt.Id);
        }

        public DateTime? GetValue() { return currentValue; }

        /// <summary>
        /// With init true the date also becomes the baseline, so changed ends false. A picked date
        /// passes false, so changed is true whenever it differs from the baseline, including when
        /// no baseline was ever set (null).
        /// </summary>
        public void SetValue(DateTime s, bool init = false)
        {
            if (init)
                originalValue = s;

            currentValue = s;

            Validate(s);
            txt.Text = Lang.Date(s);

            this.changed = currentValue != originalValue;
        }        
    }

    /// <summary>
    /// Dialog fragment wrapping DatePickerDialog; it is its own date-set listener and forwards the
    /// result through callback.
    /// </summary>
    class DatePickerFragment : DialogFragment, DatePickerDialog.IOnDateSetListener
    {
        public Action<DateTime> callback;
        public DateTime? date = null;

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            // With no stored date the dialog opens on today. The month is passed minus one because
            // the Android picker counts months from 0 while DateTime counts from 1, e.g. March (3)
            // is passed as 2.
            if (date == null)
                date = DateTime.Now;

            DatePickerDialog dp = new DatePickerDialog(Activity, this, date.Value.Year, date.Value.Month - 1, date.Value.Day);
            dp.Window.SetBackgroundDrawable(new ColorDrawable(Android.Graphics.Color.DarkGray));
            return dp;
        }

        public void OnDateSet(Android.Widget.DatePicker view, int year, int month, int dayOfMonth)
        {
            // Reverses the shift, so picker month 11 with day 31 becomes 31 December at midnight,
            // Local kind. The date is kept, so the next opening starts on it.
            date = DateTime.SpecifyKind(new DateTime(year, month + 1, dayOfMonth), DateTimeKind.Local);
            callback?.Invoke(date.Value);
        }
    }   
}
