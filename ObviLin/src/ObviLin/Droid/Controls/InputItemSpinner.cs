/*
 * Provides a form field built on an Android Spinner whose options are id/text pairs, with a
 * placeholder row shown when no option is selected. ArrayAdapterWithHint appends the placeholder
 * as an extra last item but reports one fewer item, so the placeholder can be displayed but is not
 * offered in the drop-down; position dataList.Count therefore means no selection. SetDataList
 * supplies the list that the selection handler and ShowSelectedValue index into. The handler maps
 * the chosen position back to an id (0 for the placeholder), updates changed against the baseline
 * id, validates, and notifies callers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Widget;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using SharedCode;
using android = Android;
using SharedCode.Entity;




namespace ObviLin.Droid.Controls
{
    class InputItemSpinner : InputItem
    {
        public Spinner spinner;
        
        Context context;
        /// <summary>
        /// Option ids and texts in display order; spinner positions index straight into it.
        /// </summary>
        List<KeyValuePair<long, string>> dataList;
        /// <summary>
        /// currentValue is the selected option's id, 0 for the placeholder; originalValue is the
        /// baseline for changed, taken from the constructor argument and from SetValue with init
        /// true.
        /// </summary>
        long currentValue;
        long originalValue;
        string placeholder;

        public InputItemSpinner(Context context, string name, bool isMandatory = false, bool hidden = false, long value = 0, ValidateType validateType = ValidateType.Select, Action actionAfterValidate = null, Action<View, bool, InputItem> setActiveItem = null, Action loadDataList = null, string placeholder = "", Action<long> itemSelected = null, InputType inputType = InputType.Empty) : base(context, name, isMandatory, hidden, validateType, actionAfterValidate, inputType)
        {
            InitInputItemSpinner(context, value, loadDataList, placeholder, itemSelected, setActiveItem);
        }

        public InputItemSpinner(Context context, int nameResId, bool isMandatory = false, bool hidden = false, long value = 0, ValidateType validateType = ValidateType.Select, Action actionAfterValidate = null, Action<View, bool, InputItem> setActiveItem = null, Action loadDataList = null, string placeholder = "", Action<long> itemSelected = null, InputType inputType = InputType.Empty) : base(context, nameResId, isMandatory, hidden, validateType, actionAfterValidate, inputType)
        {
            InitInputItemSpinner(context, value, loadDataList, placeholder, itemSelected, setActiveItem);
        }

        void InitInputItemSpinner(Context context, long value, Action loadDataList = null, string placeholder = "", Action<long> itemSelected = null, Action<View, bool, InputItem> setActiveItem = null)
        {
            originalValue = value;

            this.context = context;
            this.placeholder = placeholder;

            spinner = new Spinner(context);
            spinner.Id = View.GenerateViewId();
            var layoutParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, inputHeight);
            layoutParams.AddRule(LayoutRules.Below, label.Id);
            layoutParams.SetMargins(paddingLeft, Tools.ConvertDpToPixel(5), paddingRight, 0);
            spinner.LayoutParameters = layoutParams;

            GradientDrawable gradient = new GradientDrawable(GradientDrawable.Orientation.TopBottom, new int[] { (int)android.Graphics.Color.White, (int)android.Graphics.Color.White });
            gradient.SetStroke(Tools.ConvertDpToPixel(1), Colour.C_DDDDDD.AndroidColor);
            gradient.SetCornerRadius(Tools.ConvertDpToPixel(4));
            spinner.Background = gradient;

            // Android also raises this after a SetSelection call that changes the position, so
            // selecting in code also updates changed and invokes itemSelected.
            spinner.ItemSelected += (s, e) =>
            {
                var position = e.Position;
                TextView item = (TextView)spinner.SelectedView;
                // The position one past the last option is the placeholder, e.g. position 3 with
                // three options; it gives id 0 and grey text. SelectedView may be null, hence the
                // null checks.
                if (position == dataList.Count)
                {
                    item?.SetTextColor(Colour.C_AAAAAA.AndroidColor);
                    currentValue = 0;
                }
                else
                {
                    if (item != null)
                        item.SetTextColor(Colour.C_2B2B2B.AndroidColor);
                    var it = dataList[position];
                    currentValue = it.Key;
                }

                setActiveItem?.Invoke(spinner, false, this);
                this.changed = currentValue != originalValue;
                Validate(currentValue);
                itemSelected?.Invoke(currentValue);
            };

            AddView(spinner);

            ImageView icon = new ImageView(context);
            icon.SetImageResource(Resource.Drawable.ic_arrow_drop_down_30);
            layoutParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            layoutParams.AddRule(LayoutRules.AlignEnd, spinner.Id);
            layoutParams.AddRule(LayoutRules.AlignTop, spinner.Id);
            layoutParams.SetMargins(0, Tools.ConvertDpToPixel(8), Tools.ConvertDpToPixel(6), 0);
            icon.LayoutParameters = layoutParams;
            AddView(icon);

            SetBottomLine(spinner.Id);
        }

        /// <summary>
        /// Replaces the options and the adapter, then reselects currentValue; the placeholder given
        /// to the constructor becomes the final adapter item.
        /// </summary>
        public void SetDataList(List<KeyValuePair<long, string>> dataList, bool defaultSelect = true)
        {
            this.dataList = dataList;

            List<string> sl = dataList.Select(s => s.Value).ToList();
            ArrayAdapterWithHint adapter = new ArrayAdapterWithHint(context, sl, placeholder);
            spinner.Adapter = adapter;

            ShowSelectedValue(defaultSelect);
        }

        public long GetValue() 
        {
            return currentValue;
        }

        /// <summary>
        /// With defaultSelectFirstItem, an id not found in the list falls back to the first
        /// option's id, e.g. id 9 with options 4 and 7 selects 4; with an empty or unset list the
        /// id is kept. init makes the result the new baseline and clears changed.
        /// </summary>
        public void SetValue(long id, bool init = false, bool defaultSelectFirstItem = false, bool defaultSelect = true)
        {
            IEnumerable<KeyValuePair<long, string>> item = dataList?.Where(w => w.Key == id);
            if (defaultSelectFirstItem)
            {
                if (item == null || item.Count() == 0)
                {
                    if (dataList?.Count > 0)
                    {
                        var it = dataList.First();
                        currentValue = it.Key;
                    }
                    else
                        currentValue = id;
                }
                else
                    currentValue = id;
            }
            else
                currentValue = id;

            if (init)
            {
                originalValue = currentValue;
                changed = false;
            }

            Validate(currentValue);

            ShowSelectedValue(defaultSelect);
        }

        /// <summary>
        /// Selects the first position whose id equals currentValue. If none matches and
        /// defaultSelect is true, it selects position Count, the placeholder; with defaultSelect
        /// false the spinner stays where it was.
        /// </summary>
        void ShowSelectedValue(bool defaultSelect = true)
        {
            bool valueExists = false;
            for (int i = 0; i < dataList?.Count; i++)
            {
                if (dataList[i].Key == currentValue)
                {
                    spinner.SetSelection(i);
                    valueExists = true;
                    break;
                }
            }

            if (!valueExists && defaultSelect)
            {
                // With no list set, position 0 is selected.
                spinner.SetSelection(dataList?.Count ?? 0);
            }
        }

        public override void Disable()
        {
            base.Disable();
            spinner.Enabled = false;
        }

        public override void Enable()
        {
            base.Enable();
            spinner.Enabled = true;
        }
    }

    /// <summary>
    /// Adapter that keeps the placeholder as an extra last item; the reduced Count leaves it out of
    /// the drop-down while selecting that index can still show it.
    /// </summary>
    class ArrayAdapterWithHint : ArrayAdapter
    {
        string hint;

        public ArrayAdapterWithHint(Context context, List<string> dataList, string hint, int layout = 2131492994) : base(context, layout)
        {
            this.hint = hint;
            AddAll(dataList);
            Add(hint);
        }

        public override int Count => base.Count - 1;
    }
}
