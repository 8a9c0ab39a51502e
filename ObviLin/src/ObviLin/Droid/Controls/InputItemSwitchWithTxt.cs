using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using AndroidX.Core.Widget;
using System;

namespace ObviLin.Droid.Controls
{
    // Input item with title, optional hint, text/number input and switch
    internal class InputItemSwitchWithTxt : InputItem
    {
        /// <summary>
        /// Text field paired with a switch. The switch shows or hides the text box, and the item is
        /// marked changed when either value differs from its original.
        /// </summary>
        private Android.Widget.Switch swh;              // Switch control
        private EditText txt;                           // Text input control
        private string txtOriginalValue;                // Original text value
        private bool swhOriginalValue;                  // Original switch value
        private bool swhChanged;                        // Switch changed flag marking item to be updated on server
        private bool txtChanged;                        // Text changed flag marking item to be updated on server
        private bool showTxtWhenSwitchValue;            // If input item should be visible with switch true/false value
        private string txtCurrentValue;                 // Text current value
        private bool setValueNoEvent;                   // Indicates whether TextChanged event should be fired
        private string lastText;                        // Last text input by user to be remembered to fill in the same text next time
        private string lastTranslation;                 // Last translation used
        private bool isTranslation;                     // Indicates whether suggestion was used
        public bool showTranslateBtn;                   // Indicates whether suggestion button should be shown
        private ImageView btnTranslate;                 // Translate button
        private Context context;

        // Constructor with constant name
        public InputItemSwitchWithTxt(Context context, string name, bool isMandatory = false, bool hidden = false,
            string txtValue = "", bool swhValue = false, ValidateType validateType = ValidateType.EmptyText, Action actionAfterValidate = null, int placeholder = 0,
            bool showTxtWhenSwitchValue = true, Action afterEditing = null, bool showTranslateBtn = false) :
            base(context, name, isMandatory, hidden, validateType, actionAfterValidate, InputType.Empty)
        {
            // Both constructors share one initializer, so layout and event wiring are the same for
            // a literal name and a resource name.
            InitInputItemSwitchWithTxt(context, txtValue, swhValue, placeholder, showTxtWhenSwitchValue, afterEditing, showTranslateBtn);
        }

        // Constructor with resource ID name
        public InputItemSwitchWithTxt(Context context, int nameResId, bool isMandatory = false, bool hidden = false,
            string txtValue = "", bool swhValue = false, ValidateType validateType = ValidateType.EmptyText, Action actionAfterValidate = null, int placeholder = 0,
            bool showTxtWhenSwitchValue = true, Action afterEditing = null, bool showTranslateBtn = false) : base(context, nameResId, isMandatory, hidden, validateType, actionAfterValidate, InputType.Empty)
        {
            // Same initializer as the literal-name constructor; only the title source differs.
            InitInputItemSwitchWithTxt(context, txtValue, swhValue, placeholder, showTxtWhenSwitchValue, afterEditing, showTranslateBtn);
        }

        // Initialize input item switch with text
        private void InitInputItemSwitchWithTxt(Context context, string txtValue, bool swhValue,
            int placeholder, bool showTxtWhenSwitchValue, Action afterEditing, bool showTranslateBtn)
        {
            // Setting local variables
            this.txtOriginalValue = txtValue ?? "";
            // Null is normalized to "" so later comparisons against trimmed text never compare
            // with null.
            this.txtCurrentValue = txtValue ?? "";
            // Baseline for the switch. SetValue with init = true replaces it, and the switch click
            // handler compares against it.
            this.swhOriginalValue = swhValue;
            this.showTxtWhenSwitchValue = showTxtWhenSwitchValue;
            this.showTranslateBtn = showTranslateBtn;
            // Kept so the click handler can reach the input method service to hide the keyboard.
            this.context = context;

            // Setting switch control
            this.swh = new Android.Widget.Switch(context);                              // Swich control
            // The generated ID is required because the text box uses EndOf this switch, and the
            // switch later uses AlignTop/AlignBottom on the text box.
            swh.Id = GenerateViewId();                                                  // Generate control ID for relation setting
            RelativeLayout.LayoutParams swhLayoutParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            swhLayoutParams.AddRule(LayoutRules.Below, label.Id);                       // Below title
            swhLayoutParams.AddRule(LayoutRules.AlignParentStart);                      // Start side of parent 
            swhLayoutParams.SetMargins(paddingLeft, 0, 0, 0);                           // Control position and size
            swh.LayoutParameters = swhLayoutParams;                                     // Control position and size
            // A single empty state array matches every state, so the track keeps one colour
            // whether checked or not.
            swh.TrackTintList = new ColorStateList(new int[][] { new int[] { } }, new int[] { SharedCode.Colour.C_AAAAAA.AndroidColor });     // Switch color
            swh.Gravity = GravityFlags.CenterVertical;                                  // Align central - vertical direction
            swh.SetMinHeight(inputHeight);                                              // Control y size
            this.AddView(swh);                                                          // Add switch child view to the layout

            // Setting text input
            var txtInputHeight = inputHeight;
            txt = new EditText(context);
            txt.Id = GenerateViewId();                                                  // Generate control ID for relation setting
            // This variable is reused for the text box, and the click handler below captures it
            // and reassigns it for the switch.
            swhLayoutParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            swhLayoutParams.AddRule(LayoutRules.Below, label.Id);                       // Below title
            swhLayoutParams.AddRule(LayoutRules.AlignParentEnd);                        // End side of parent 
            swhLayoutParams.AddRule(LayoutRules.EndOf, swh.Id);                         // After switch
            // The top margin innerGap, with no start margin, places the box just after the switch
            // with a small gap.
            swhLayoutParams.SetMargins(innerGap, innerGap, paddingRight, 0);            // Control position and size
            txt.LayoutParameters = swhLayoutParams;                                     // Control position and size
            txt.Background = ripple;                                                    // Control background
            txt.SetTextColor(SharedCode.Colour.C_2B2B2B.AndroidColor);                  // Text color
            txt.SetTextSize(Android.Util.ComplexUnitType.Dip, textSize);                // Text size
            txt.Gravity = GravityFlags.CenterVertical;                                  // Align central - vertical direction
            txt.SetMinHeight(txtInputHeight);                                           // Control y size
            // The right padding of 30 dp keeps typed text clear of the field's end area.
            txt.SetPadding(textIndent, innerGap, SharedCode.Tools.ConvertDpToPixel(30), innerGap);                                         // Control padding (left, top, right, bottom)
            // A value of 0 means no hint; only positive resource IDs are applied.
            if (placeholder > 0)
            {
                txt.SetHint(placeholder);                                               // Hint
                txt.SetHintTextColor(SharedCode.Colour.C_AAAAAA.AndroidColor);          // Hint color
            }
            this.AddView(txt);                                                          // Add text child view to the layout

            // Set text and switch value
            txt.Text = txtValue;                                                        // Initial value setup
            // This is set before the Click handler is attached, so it raises no click action.
            swh.Checked = swhValue;                                                     // Initial value setup
            // The text is visible only when the switch matches showTxtWhenSwitchValue. For
            // example, with showTxtWhenSwitchValue = false, an unchecked switch shows the text.
            txt.Visibility = swh.Checked == showTxtWhenSwitchValue ? ViewStates.Visible : ViewStates.Gone;  // Hide or show text controlbased on switch value

            // Validate
            this.Validate(txt.Visibility == ViewStates.Visible && !Hidden ? this.txtCurrentValue : "empty");   // Validate input item

            // Set bottom line position
            SetBottomLine();

            // Switch action
            swh.Click += (s, e) =>
            {
                // Compares against swhOriginalValue, which SetValue with init = true may have
                // replaced.
                swhChanged = swh.Checked != swhOriginalValue ? true : false;                                                                // Compare to original value
                // Either flag is enough to mark the item for a server update.
                changed = txtChanged || swhChanged;                                                                                         // Set item changed flag
                txt.Visibility = swh.Checked == showTxtWhenSwitchValue ? ViewStates.Visible : ViewStates.Gone;                              // Hide or show text controlbased on switch value
                // When the text is hidden or the item is Hidden, the fixed string "empty" is
                // validated instead of the user's text.
                this.Validate(txt.Visibility == ViewStates.Visible && !Hidden ? this.txtCurrentValue : "empty");                             // Validate input item

                // Hide/show text
                if (txt.Visibility != ViewStates.Visible)
                {
                    // Clear text focus
                    txt.ClearFocus();

                    // Hide keyboard
                    InputMethodManager inputMethodManager = (InputMethodManager)context.GetSystemService(Context.InputMethodService);
                    // The keyboard is dismissed explicitly because clearing focus on a control
                    // that becomes Gone does not close it.
                    inputMethodManager.HideSoftInputFromWindow(txt.WindowToken, HideSoftInputFlags.None);

                    // Move switch middle
                    swhLayoutParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, inputHeight);
                    // With the text gone, the switch gets a fixed height of inputHeight under the
                    // title, so the row keeps its height.
                    swhLayoutParams.AddRule(LayoutRules.Below, label.Id);                                       // Below title
                    swhLayoutParams.AddRule(LayoutRules.AlignParentStart);                                      // Start side of parent 
                    swhLayoutParams.SetMargins(paddingLeft, innerGap, paddingRight, 0);                         // Control position and size
                    swh.LayoutParameters = swhLayoutParams;                                                     // Control position and size
                }
                else
                {
                    swhLayoutParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                    swhLayoutParams.AddRule(LayoutRules.AlignParentStart);                                      // Start side of parent 
                    // With the text visible, aligning top and bottom to the text box centres the
                    // switch against it, even when the box grows taller.
                    swhLayoutParams.AddRule(LayoutRules.AlignTop, txt.Id);                                      // Align top with text control
                    swhLayoutParams.AddRule(LayoutRules.AlignBottom, txt.Id);                                   // Align bottom with text control
                    swhLayoutParams.SetMargins(paddingLeft, 0, 0, 0);                                           // Control position and size
                    swh.LayoutParameters = swhLayoutParams;                                                     // Control position and size
                }

                // Set bottom line position
                SetBottomLine();

                // Call action after editing
                afterEditing?.Invoke();
            };

            // Text changed listener
            txt.TextChanged += (s, e) =>
            {
                // SetValue raises this flag so that its own assignment to txt.Text is not treated
                // as a user edit. The flag is consumed by the first event.
                if (setValueNoEvent)
                {
                    setValueNoEvent = false;
                    return;
                }

                // Validation sees the raw text, including spaces, while the stored value and the
                // change check use the trimmed text.
                Validate(txt.Text);                                                                         // Validate input item
                // Trimming means "  abc " against an original of "abc" does not count as a change.
                txtChanged = (txt.Text.Trim() != txtOriginalValue);                                         // Check whether text has changed
                // GetTextValue returns this trimmed copy, not txt.Text.
                txtCurrentValue = txt.Text.Trim();                                                          // Assign current text value
                changed = txtChanged || swhChanged;                                                         // Set item changed flag

                // Call action after editing
                afterEditing?.Invoke();
            };
        }

        // Get switch value
        public bool GetSwitchValue()
        {
            return swh.Checked;
        }

        // Get text value
        public string GetTextValue()
        {
            return txtCurrentValue;
        }

        // Set value
        public void SetValue(bool swhValue, string txtValue, bool init = false)
        {
            // This must be set before txt.Text is assigned, so the TextChanged handler skips that
            // single programmatic change.
            setValueNoEvent = true;

            // Set value to controls
            swh.Checked = swhValue;                                                                         // Assign switch value
            // Stored as passed, untrimmed and possibly null, unlike values typed by the user.
            txtCurrentValue = txtValue;                                                                     // Assign text value
            txt.Text = txtValue;                                                                            // Show value

            // Set the item as changed (values not equal to original one)
            this.txtChanged = init ? false : txt.Text.Trim() != txtOriginalValue;                           // Check whether text has changed
            // With init = true both flags are cleared, so loaded values never count as user
            // changes.
            this.swhChanged = init ? false : swh.Checked != swhOriginalValue ? true : false;                // Compare to original value
            // changed is recomputed from both flags, so a later SetValue can also clear it.
            this.changed = txtChanged || swhChanged;                                                        // Set item changed flag

            // Hide/show text control
            txt.Visibility = swh.Checked == showTxtWhenSwitchValue ? ViewStates.Visible : ViewStates.Gone;  // Hide or show text controlbased on switch value

            // Validate
            Validate(txt.Visibility == ViewStates.Visible && !Hidden ? txt.Text : "empty");                 // Validate input item

            // Come from GetValues
            if (init)
            {
                // The baselines are updated only after the comparison, so an init call makes the
                // passed values the new originals for later edits.
                swhOriginalValue = swhValue;                                                                // Set up original value
                // Normalized to "" as in the initializer, so trimmed text comparisons stay
                // null-free.
                txtOriginalValue = txtValue ?? "";                                                          // Set up original value
            }

            // Hide/show text
            if (txt.Visibility != ViewStates.Visible)
            {
                // Move switch middle
                var swhLayoutParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, inputHeight);
                // Mirrors the click handler's hidden-text layout, so programmatic and user toggles
                // give the same position.
                swhLayoutParams.AddRule(LayoutRules.Below, label.Id);                                       // Below title
                swhLayoutParams.AddRule(LayoutRules.AlignParentStart);                                      // Start side of parent 
                swhLayoutParams.SetMargins(paddingLeft, innerGap, paddingRight, 0);                         // Control position and size
                swh.LayoutParameters = swhLayoutParams;                                                     // Control position and size
            }
            else
            {
                var swhLayoutParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                swhLayoutParams.AddRule(LayoutRules.AlignParentStart);                                      // Start side of parent 
                swhLayoutParams.AddRule(LayoutRules.AlignTop, txt.Id);                                      // Align top with text control
                swhLayoutParams.AddRule(LayoutRules.AlignBottom, txt.Id);                                   // Align bottom with text control
                swhLayoutParams.SetMargins(paddingLeft, 0, 0, 0);                                           // Control position and size
                swh.LayoutParameters = swhLayoutParams;                                                     // Control position and size
            }
        }

        // Set proper item bottom line position according text and switch visibility
        private void SetBottomLine()
        {
            // The item's bottom line is anchored under whichever control is the lowest visible
            // one.
            if (txt.Visibility == ViewStates.Visible)
                SetBottomLine(txt.Id);
            else
                SetBottomLine(swh.Id);
        }

    }
}
