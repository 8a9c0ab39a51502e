using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Text;
using Android.Widget;
using Android.Views;
using System;

namespace ObviLin.Droid.Controls
{
    // Input item with title, optional hint, select text and switch
    internal class InputItemSwitchWithSelect : InputItem 
    {
        /// <summary>
        /// Picker field paired with a switch. Tapping the text runs selectAction, and the switch
        /// shows or hides the text and its arrow. Changes are tracked against the original values.
        /// </summary>
        private Android.Widget.Switch swh;              // Switch control
        private TextView txt;                           // Text view control
        private ImageView img;                          // Image view control
        private bool switchChanged;                     // Switch changed flag marking item to be updated on server
        private bool selectChanged;                     // Text selected flag marking item to be updated on server
        private bool switchOriginalValue;               // Original switch value
        private string selectOriginalValue;             // Original text value
        private string selectedValue;                   // Currently selected value for text
        private string selectedTitle;                   // Currently selected title for text
        private bool showSelectWhenSwitchValue;         // If input item should be visible with switch true/false value
        private Context context;                        // Context

        // Constructor with constant name
        public InputItemSwitchWithSelect(Context context, string name, bool isMandatory = false, bool hidden = false,
            string selectValue = "", bool switchValue = false, ValidateType validateType = ValidateType.Select, Action actionAfterValidate = null,
            Action selectAction = null, Action switchAction = null, int placeholder = 0,
            bool showSelectWhenSwitchValue = true, InputType inputType = InputType.Empty) :
            base(context, name, isMandatory, hidden, validateType, actionAfterValidate, inputType)
        {
            InitInputItemSwitchWithSelect(context, selectValue, switchValue, selectAction, switchAction, placeholder, showSelectWhenSwitchValue);
        }

        // Constructor with resource ID name
        public InputItemSwitchWithSelect(Context context, int nameResId, bool isMandatory = false, bool hidden = false,
            string selectValue = "", bool switchValue = false, ValidateType validateType = ValidateType.Select, Action actionAfterValidate = null,
            Action selectAction = null, Action switchAction = null, int placeholder = 0,
            bool showSelectWhenSwitchValue = true, InputType inputType = InputType.Empty) : base(context, nameResId, isMandatory, hidden, validateType, actionAfterValidate, inputType)
        {
            InitInputItemSwitchWithSelect(context, selectValue, switchValue, selectAction, switchAction, placeholder, showSelectWhenSwitchValue);
        }

        // Initialize input item switch with select
        private void InitInputItemSwitchWithSelect(Context context, string selectValue, bool switchValue, Action selectAction, Action switchAction,
            int placeholder, bool showSelectWhenSwitchValue)
        {
            // Setting local variables
            this.selectOriginalValue = selectValue;
            // Unlike the text variant, null is not normalized here, so a null selectValue stays
            // null in both the value and the baseline.
            this.selectedValue = selectValue;
            this.switchOriginalValue = switchValue;
            this.showSelectWhenSwitchValue = showSelectWhenSwitchValue;
            this.context = context;

            // Setting switch control
            this.swh = new Android.Widget.Switch(context);                              // Swich control
            swh.Id = GenerateViewId();                                                  // Generate control ID for relation setting
            RelativeLayout.LayoutParams switchLayoutParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            switchLayoutParams.AddRule(LayoutRules.Below, label.Id);                    // Below title
            switchLayoutParams.AddRule(LayoutRules.AlignParentStart);                   // Start side of parent 
            switchLayoutParams.SetMargins(paddingLeft, 0, 0, 0);                        // Control position and size
            swh.LayoutParameters = switchLayoutParams;                                  // Control position and size
            // A single empty state array applies one track colour in every switch state.
            swh.TrackTintList = new ColorStateList(new int[][] { new int[] { } }, new int[] { SharedCode.Colour.C_AAAAAA.AndroidColor });
            swh.Gravity = GravityFlags.CenterVertical;                                  // Align central - vertical direction
            swh.SetMinHeight(inputHeight);                                              // Control y size
            AddView(swh);                                                               // Add switch child view to the layout

            // Setting text view
            txt = new TextView(context);
            txt.Id = GenerateViewId();                                                  // Generate control ID for relation setting
            // MatchParent combined with EndOf makes the text span from just after the switch to
            // the end margin.
            switchLayoutParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            switchLayoutParams.AddRule(LayoutRules.Below, label.Id);                    // Below title
            switchLayoutParams.AddRule(LayoutRules.AlignParentEnd);                     // End side of parent 
            switchLayoutParams.AddRule(LayoutRules.EndOf, swh.Id);                      // After switch
            switchLayoutParams.SetMargins(paddingLeft, innerGap, paddingRight, 0);      // Control position and size
            txt.LayoutParameters = switchLayoutParams;                                  // Control position and size
            txt.SetMinHeight(inputHeight);                                              // Control y size
            txt.SetTextColor(SharedCode.Colour.C_2B2B2B.AndroidColor);                  // Text color
            txt.SetTextSize(Android.Util.ComplexUnitType.Dip, textSize);                // Text size
            txt.Background = ripple;                                                    // Control background
            txt.Gravity = GravityFlags.CenterVertical;                                  // Align central - vertical direction
            // The right padding of 30 dp leaves room for the arrow image drawn over the text's
            // end.
            txt.SetPadding(textIndent, innerGap, SharedCode.Tools.ConvertDpToPixel(30), innerGap);                                         // Control padding (left, top, right, bottom)
            AddView(txt);                                                               // Add text child view to the layout

            // Setting text hint
            if (placeholder > 0)
            {
                txt.SetHint(placeholder);                                               // Hint
                txt.SetHintTextColor(SharedCode.Colour.C_AAAAAA.AndroidColor);          // Hint color
            }

            // Setting select arrow image
            img = new ImageView(context);
            // The arrow is a separate view layered over the text, not a compound drawable, so its
            // visibility is synced by hand.
            img.SetImageResource(Resource.Drawable.select_arrow);                       // Image resource
            img.SetScaleType(ImageView.ScaleType.Center);                               // Centering image
            switchLayoutParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            // AlignEnd/AlignTop/AlignBottom on txt pin the arrow inside the text's bounds, 6 dp
            // from its end.
            switchLayoutParams.AddRule(LayoutRules.AlignEnd, txt.Id);                   // Align end with txt
            switchLayoutParams.AddRule(LayoutRules.AlignTop, txt.Id);                   // Align top with txt
            switchLayoutParams.AddRule(LayoutRules.AlignBottom, txt.Id);                // Align bottom with txt
            switchLayoutParams.SetMargins(0, 0, SharedCode.Tools.ConvertDpToPixel(6), 0);                // Control position and size
            img.LayoutParameters = switchLayoutParams;                                  // Control position and size
            AddView(img);                                                               // Add image child view to the layout

            // Select action
            txt.Click += (s, e) =>
            {
                // The picker lives outside this class. The caller is expected to push the chosen
                // value and title back through SetValue.
                selectAction?.Invoke();
            };

            // Switch action
            swh.Click += (s, e) =>
            {
                // Set values to controls
                SetValue(swh.Checked, selectedValue, selectedTitle);                                                                                    // Assign switch and select values

                // Call action after editing
                switchAction?.Invoke();
            };

            // Set values to controls
            SetValue(switchValue, selectValue, "", true);                              // Assign switch and select values
        }

        // Get switch value
        public bool GetSwitchValue()
        {
            // This reflects the control's current state, not the original value.
            return swh.Checked;
        }

        // Get select value
        public string GetSelectValue()
        {
            // Returns the stored value key. This can differ from the displayed title returned by
            // GetSelectTitle.
            return selectedValue;
        }

        // Get select title
        public string GetSelectTitle()
        {
            // Reads the displayed text, not selectedTitle, so it returns whatever SetValue last
            // showed.
            return txt.Text;
        }

        // Set selected value, title and switch value to controls and variables
        public void SetValue(bool switchValue, string selectValue, string selectTitle, bool init = false)
        {
            // Set values to controls and variables
            this.swh.Checked = switchValue;                                                                         // Assign switch value
            // The switch handler re-applies selectedValue and selectedTitle with the new switch
            // state, so the selection survives a toggle.
            this.selectedValue = selectValue;                                                                       // Assign selected value
            this.selectedTitle = selectTitle;                                                                       // Assign selected title
            // Init passes "" as the title, so no title shows until a later SetValue supplies one.
            txt.Text = selectTitle;                                                                                 // Show title

            // Check whether select value or switch has been changed
            selectChanged = init ? false : selectOriginalValue != selectValue;                                      // Check whether select value has been selected by the user
            switchChanged = init ? false : swh.Checked != switchOriginalValue ? true : false;                       // Compare to original value
            // Only the value key is compared for changes. Supplying a different title with the
            // same value does not mark the item changed.
            changed = selectChanged || switchChanged;                                                               // Set item changed flag

            // Hide/show select text and arrow image 
            txt.Visibility = swh.Checked == showSelectWhenSwitchValue ? ViewStates.Visible : ViewStates.Gone;       // Hide or show select text controlbased on switch value
            // The arrow follows the text, so a hidden picker also hides its arrow.
            img.Visibility = txt.Visibility;

            // Validate
            Validate(txt.Visibility == ViewStates.Visible && !Hidden ? selectedValue : "empty");                    // Validate input item

            // Come from GetValues
            if (init)
            {
                // The baselines are updated after the comparison, so an init call makes these
                // values the originals for later edits.
                switchOriginalValue = switchValue;                                                                  // Set up original value
                selectOriginalValue = selectValue;                                                                  // Set up original value
            }

            // Hide/show text
            if (txt.Visibility != ViewStates.Visible)
            {
                // Move switch middle
                var swhLayoutParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, inputHeight);
                // With the picker gone, the switch gets a fixed height of inputHeight under the
                // title, so the row keeps its height.
                swhLayoutParams.AddRule(LayoutRules.Below, label.Id);                                       // Below title
                swhLayoutParams.AddRule(LayoutRules.AlignParentStart);                                      // Start side of parent 
                swhLayoutParams.SetMargins(paddingLeft, innerGap, paddingRight, 0);                         // Control position and size
                swh.LayoutParameters = swhLayoutParams;                                                     // Control position and size
            }
            else
            {
                // With the picker visible, the switch is aligned top and bottom to the text so the
                // two stay vertically centred together.
                var swhLayoutParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                swhLayoutParams.AddRule(LayoutRules.AlignParentStart);                                      // Start side of parent 
                swhLayoutParams.AddRule(LayoutRules.AlignTop, txt.Id);                                      // Align top with text control
                swhLayoutParams.AddRule(LayoutRules.AlignBottom, txt.Id);                                   // Align bottom with text control
                swhLayoutParams.SetMargins(paddingLeft, 0, 0, 0);                                           // Control position and size
                swh.LayoutParameters = swhLayoutParams;                                                     // Control position and size
            }

            // Set bottom line position
            SetBottomLine();
        }

        // Set proper item bottom line position according text and switch visibility
        private void SetBottomLine()
        {
            // The bottom line follows the lowest visible control: the text when shown, otherwise
            // the switch.
            if (txt.Visibility == ViewStates.Visible)
                SetBottomLine(txt.Id);
            else
                SetBottomLine(swh.Id);
        }
    }
}
