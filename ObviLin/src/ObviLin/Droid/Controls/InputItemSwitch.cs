/*
 * Wraps a switch placed below the base label and tracks whether the user has moved it away from
 * its baseline value. Both constructors call InitInputItemSwitch, which builds the switch, marks
 * the item validated without running Validate, and hooks a click handler that recomputes changed
 * and then runs afterEditing.
 */
using System;
using Android.Content;
using Android.Views;
using Android.Widget;
using Android.Content.Res;
using SharedCode;
using static SharedCode.Tools;

namespace ObviLin.Droid.Controls
{
    class InputItemSwitch : InputItem
    {
        Switch swh;
        bool originalValue;

        public InputItemSwitch (Context context, string name, bool isMandatory = false, bool hidden = false, bool value = false, ValidateType validateType = ValidateType.Null, 
            Action actionAfterValidate = null, Action afterEditing = null) : base(context, name, isMandatory, hidden, validateType, actionAfterValidate)
        {
            InitInputItemSwitch(context, value, afterEditing);
        }
        
        public InputItemSwitch(Context context, int nameResId, bool isMandatory = false, bool hidden = false, bool value = false, ValidateType validateType = ValidateType.Null, 
            Action actionAfterValidate = null, Action afterEditing = null) : base(context, nameResId, isMandatory, hidden, validateType, actionAfterValidate)
        {
            InitInputItemSwitch(context, value, afterEditing);
        }

        void InitInputItemSwitch(Context context, bool value, Action afterEditing)
        {
            originalValue = value;

            swh = new Switch(context);
            swh.Id = View.GenerateViewId();
            swh.Checked = value;
            RelativeLayout.LayoutParams param;
            param = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, inputHeight);
            param.AddRule(LayoutRules.Below, label.Id);
            param.AddRule(LayoutRules.AlignParentStart);
            param.SetMargins(paddingLeft, innerGap, paddingRight, 0);
            swh.LayoutParameters = param;
            // A single empty state set matches every state, so the track stays grey whether the
            // switch is checked, unchecked or disabled.
            int[][] states = new int[][] {
                new int[] { }
            };
            int[] colors = new int[] {
                Colour.C_AAAAAA.AndroidColor,
            };
            swh.TrackTintList = new ColorStateList(states, colors); 
            AddView(swh);
            SetBottomLine(swh.Id);

            // changed is recomputed only here, on a click; SetValue sets Checked without touching
            // changed.
            swh.Click += (s, e) =>
            {
                changed = swh.Checked != originalValue;
                afterEditing?.Invoke();
            };
            validated = true;
        }

        public bool GetValue()
        {
            return swh.Checked;
        }

        /// <summary>
        /// With init true the new value also becomes the baseline for later clicks. Example:
        /// SetValue(true, true), then a click to off, gives changed true.
        /// </summary>
        public void SetValue(bool value, bool init)
        {
            if (init)
                originalValue = value;
            swh.Checked = value;
        }
    }
}
