/*
 * Shows a tappable selector row below the base label, with an expand icon over its end, and keeps
 * the chosen value separate from the title it displays. Both constructors call
 * InitInputItemSelect, which builds the views and validates the starting value. A tap runs the
 * caller's selectAction and then passes the text view to setActiveItem; the list of choices is
 * handled by the caller. The caller sends the choice back through SetValue, which updates value
 * and title, revalidates, and recomputes the changed flag against originalValue.
 */
using System;
using Android.Content;
using Android.Views;
using Android.Widget;
using SharedCode;
using static SharedCode.Tools;

namespace ObviLin.Droid.Controls
{
    class InputItemSelect : InputItem
    {
        /// <summary>
        /// Baseline that the changed flag is compared against; only SetValue with init set replaces
        /// it after construction.
        /// </summary>
        public string originalValue;
        public string selectedValue;
        TextView txt;

        public InputItemSelect(Context context, string name, bool isMandatory = false, bool hidden = false, string value = "", 
            ValidateType validateType = ValidateType.Select, Action actionAfterValidate = null, Action<TextView, bool, InputItem> setActiveItem = null, 
            Action selectAction = null, int placeholder = 0, InputType inputType = InputType.Empty) : base(context, name, isMandatory, hidden, validateType, actionAfterValidate, inputType)
        {
            InitInputItemSelect(context, value, setActiveItem, selectAction, placeholder);
        }
        public InputItemSelect(Context context, int name, bool isMandatory = false, bool hidden = false, string value = "", 
            ValidateType validateType = ValidateType.Select, Action actionAfterValidate = null, Action<TextView, bool, InputItem> setActiveItem = null, 
            Action selectAction = null, int placeholder = 0, InputType inputType = InputType.Empty) : base(context, name, isMandatory, hidden, validateType, actionAfterValidate, inputType)
        {
            InitInputItemSelect(context, value, setActiveItem, selectAction, placeholder);
        }

        void InitInputItemSelect(Context context, string value, Action<TextView, bool, InputItem> setActiveItem, Action selectAction, int placeholder)
        {
            // The starting value is stored but no title is shown for it: the text stays empty,
            // showing the placeholder hint if any, until SetValue supplies a title.
            originalValue = value;
            selectedValue = value;

            txt = new TextView(context);
            txt.Id = View.GenerateViewId();
            RelativeLayout.LayoutParams param; ;
            param = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            param.AddRule(LayoutRules.Below, label.Id);
            param.SetMargins(paddingLeft, innerGap, paddingRight, 0);
            txt.LayoutParameters = param;

            txt.SetMinHeight(inputHeight);
            txt.SetTextColor(Colour.C_2B2B2B.AndroidColor);
            txt.SetTextSize(Android.Util.ComplexUnitType.Dip, textSize);
            txt.Background = ripple;
            txt.Gravity = GravityFlags.CenterVertical;
            // The 30 dp end padding keeps the text clear of the expand icon, which is laid over
            // the text view's end below.
            txt.SetPadding(textIndent, innerGap, ConvertDpToPixel(30), innerGap);
            AddView(txt);
            
            // A placeholder of 0 means no hint; a positive value is used as a string resource id.
            if (placeholder > 0)
            {
                txt.SetHint(placeholder);
                txt.SetHintTextColor(Colour.C_AAAAAA.AndroidColor);
            }

            ImageView img = new ImageView(context);
            img.SetImageResource(Resource.Drawable.ic_expand);
            img.SetScaleType(ImageView.ScaleType.Center);
            param = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            param.AddRule(LayoutRules.AlignEnd, txt.Id);
            param.AddRule(LayoutRules.AlignTop, txt.Id);
            param.AddRule(LayoutRules.AlignBottom, txt.Id);
            param.SetMargins(0, 0, ConvertDpToPixel(6), 0);
            img.LayoutParameters = param;
            AddView(img);

            SetBottomLine(txt.Id);
            SetOverlay(txt.Id);

            txt.Click += (s, e) =>
            {
                // selectAction runs before setActiveItem reports this item with its text view.
                selectAction?.Invoke();
                setActiveItem?.Invoke(txt, false, this);
            };

            Validate(selectedValue);
        }

        public string  GetValue()
        {
            return selectedValue;
        }

        public string GetTitle()
        {
            return txt.Text;
        }

        /// <summary>
        /// Value and title are independent, so the caller must pass a title that matches the value.
        /// </summary>
        public void SetValue(string value, string title, bool init = false)
        {
            selectedValue = value;
            txt.Text = title;
            Validate(selectedValue);
            // Example: with originalValue "A", SetValue("B", ...) gives changed true and
            // SetValue("A", ...) gives false again; with init true, changed is false and "B"
            // becomes the new baseline.
            changed = !init && originalValue != selectedValue;
            if (init)
                originalValue = value;
        }
    }
}
