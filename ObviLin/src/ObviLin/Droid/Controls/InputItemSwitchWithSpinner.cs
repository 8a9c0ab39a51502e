/*
 * A form row that shows an Android Switch above or beside a Spinner with a chevron icon,
 * positioned under the base label. The spinner and chevron are visible only while the switch's
 * checked state equals showSpinnerWhenSwitchValue. SetValue drives each state change: the
 * constructors call it with init set, and switch clicks call it to recompute the changed flags,
 * visibility, switch layout, validation and bottom line. Spinner items come from SetDataList. The
 * selection handler and ShowSelectedValue treat position dataList.Count as an unselected hint
 * entry with value 0.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using SharedCode;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObviLin.Droid.Controls
{
    internal class InputItemSwitchWithSpinner : InputItem
    {
		private Switch swh;
        private Spinner spinner;
		private ImageView imgView;
		private List<KeyValuePair<long, string>> dataList;
		/// <summary>
		/// Each flag compares its control with its original value. Either one being true makes the
		/// base changed flag true.
		/// </summary>
		private bool switchChanged, spinnerChanged;
        private bool switchOriginalValue;
        private long spinnerOriginalValue;
        private long spinnerValue;
		/// <summary>
		/// The switch state that makes the spinner visible. With true, an unchecked switch hides
		/// the spinner.
		/// </summary>
		private bool showSpinnerWhenSwitchValue;
		private int placeholder;
		private Context context;

		public InputItemSwitchWithSpinner(Context context, string name, bool isMandatory = false, bool hidden = false, long spinnerValue = 0, bool switchValue = false,
			ValidateType validateType = ValidateType.Select, Action actionAfterValidate = null
			, Action spinnerAction = null, Action switchAction = null, int placeholder = 0, bool showSpinnerWhenSwitchValue = true, InputType inputType = InputType.Empty) : base(context, name, isMandatory, hidden, validateType, actionAfterValidate, inputType)
		{
			InitInputItemSwitchWithSelect(context, spinnerValue, switchValue, spinnerAction, switchAction, placeholder, showSpinnerWhenSwitchValue);
		}

		public InputItemSwitchWithSpinner(Context context, int nameResId, bool isMandatory = false, bool hidden = false, long spinnerValue = 0, bool switchValue = false,
			ValidateType validateType = ValidateType.Select, Action actionAfterValidate = null
			, Action spinnerAction = null, Action switchAction = null, int placeholder = 0, bool showSpinnerWhenSwitchValue = true, InputType inputType = InputType.Empty) : base(context, nameResId, isMandatory, hidden, validateType, actionAfterValidate, inputType)
		{
			InitInputItemSwitchWithSelect(context, spinnerValue, switchValue, spinnerAction, switchAction, placeholder, showSpinnerWhenSwitchValue);
		}

		/// <summary>
		/// The originals are stored here and stored again by the closing SetValue call with init
		/// set.
		/// </summary>
		private void InitInputItemSwitchWithSelect(Context context, long spinnerValue, bool switchValue, Action spinnerAction, Action switchAction, int placeholder, bool showSpinnerWhenSwitchValue)
		{
			spinnerOriginalValue = spinnerValue;
			this.spinnerValue = spinnerValue;
			switchOriginalValue = switchValue;
			this.showSpinnerWhenSwitchValue = showSpinnerWhenSwitchValue;
			this.context = context;
			this.placeholder = placeholder;

			swh = new Switch(context);
            swh.Id = View.GenerateViewId();

            var swRLp = new RelativeLayout.LayoutParams(
                ViewGroup.LayoutParams.WrapContent,
                ViewGroup.LayoutParams.WrapContent);
			swRLp.SetMargins(paddingLeft, 0, 0, 0);
			swRLp.AddRule(LayoutRules.Below, this.label.Id);
            swRLp.AddRule(LayoutRules.AlignParentStart);
            swh.LayoutParameters = swRLp;
            // A single empty state array makes this one track colour apply in every state.
            swh.TrackTintList = new Android.Content.Res.ColorStateList(
                    new int[][]
                        {
                            new int[] {  }
                        },
                    new int[]
                        {
                            Colour.C_AAAAAA.AndroidColor,
                        }
                    );

            swh.Gravity = GravityFlags.CenterVertical;
            swh.SetMinHeight(inputHeight);
            this.AddView(swh);

			spinner = new Spinner(context);
			spinner.Id = View.GenerateViewId();
			var spRLp = new RelativeLayout.LayoutParams(WindowManagerLayoutParams.MatchParent, inputHeight);
			spRLp.SetMargins(paddingLeft, innerGap, paddingRight, 0);
			spRLp.AddRule(LayoutRules.Below, this.label.Id);
			spRLp.AddRule(LayoutRules.AlignParentEnd);
			// The spinner fills the width from the switch's end to the parent's end.
			spRLp.AddRule(LayoutRules.EndOf, swh.Id);

			spinner.LayoutParameters = spRLp;

			spinner.Background = ripple;
			this.AddView(spinner);

			imgView = new ImageView(context);
            imgView.SetImageResource(Resource.Drawable.ic_chevron_right);
            var chevronImgLp = new RelativeLayout.LayoutParams(
                ViewGroup.LayoutParams.WrapContent,
                ViewGroup.LayoutParams.WrapContent);
			chevronImgLp.SetMargins(0, Tools.ConvertDpToPixel(8), Tools.ConvertDpToPixel(6), 0);

			// The chevron sits in the spinner's top end corner, with small dp margins.
			chevronImgLp.AddRule(LayoutRules.AlignEnd, spinner.Id);
            chevronImgLp.AddRule(LayoutRules.AlignTop, spinner.Id);
			imgView.LayoutParameters = chevronImgLp;

			this.AddView(imgView);

			spinner.ItemSelected += (s, e) => {
				// Position dataList.Count is the hint entry, so the value becomes 0. Any other
				// position maps to that item's key, so dataList must already be set.
				var view = (TextView)spinner.SelectedView;
				if (e.Position == dataList.Count)
				{
					view.SetTextColor(Colour.C_AAAAAA.AndroidColor);
					this.spinnerValue = 0;
				}
				else
				{
					view.SetTextColor(Colour.C_2B2B2B.AndroidColor);
					var selectedItem = dataList[e.Position];
					this.spinnerValue = selectedItem.Key;
				}
				// The spinner value is compared with its original and combined with the
				// switch state, so either edit counts as changed.
				spinnerChanged = this.spinnerValue != spinnerOriginalValue;
				changed = spinnerChanged || switchChanged;

				// Validate receives 1 instead of the spinner value when the spinner is gone or the
				// item is hidden. Otherwise it receives the selected key, which is 0 for the hint.
				Validate(spinner.Visibility != ViewStates.Visible || Hidden ? 1 : this.spinnerValue);

				if (spinnerAction != null)
					spinnerAction();
			};

			swh.Click += (s, e) =>
			{
				// The new checked state goes through SetValue with the current spinner value, so
				// visibility, layout and the changed flags follow the switch.
				SetValue(swh.Checked, this.spinnerValue);

				if (switchAction != null)
					switchAction();
			};	

			// Passing init forces both changed flags false and records these values as the
			// originals.
			SetValue(switchValue, spinnerValue, init: true);

			SetBottomLine(spinner.Id);
		}

        public bool GetSwitchValue()
        {
            return swh.Checked;
        }

        public long GetSpinnerValue()
        {
            return spinnerValue;
        }

        public void SetValue(bool switchValue, long spinnerValue, bool init = false, bool defaultSelectFirstItem = false)
        {
			// If spinnerValue is not a key in dataList, it is replaced by the first key. For
			// example, with keys {5, 7} a value of 3 becomes 5. A null or empty list leaves it
			// unchanged.
			if (defaultSelectFirstItem)
			{
				var existItem = dataList?.Where(w => w.Key == spinnerValue);
				if (existItem == null || existItem.Count() == 0)
				{
					if (dataList?.Count > 0)
					{
						var firsttItem = dataList.First();
						spinnerValue = firsttItem.Key;
					}
				}
			}

			swh.Checked = switchValue;
			this.spinnerValue = spinnerValue;

			// During init nothing counts as changed, whatever the originals held.
			spinnerChanged = !init && spinnerOriginalValue != spinnerValue;
			switchChanged = !init && switchOriginalValue != switchValue;
			changed = spinnerChanged || switchChanged;

			// The spinner is visible only when Checked matches the configured state. With
			// showSpinnerWhenSwitchValue true and an unchecked switch, it becomes Gone.
			spinner.Visibility = swh.Checked == showSpinnerWhenSwitchValue ? ViewStates.Visible : ViewStates.Gone;

			imgView.Visibility = spinner.Visibility;

			Validate(spinner.Visibility != ViewStates.Visible|| Hidden ? 1 : spinnerValue);

			// This runs after validation, so the init values become the baseline for later change
			// checks.
			if (init)
			{
				switchOriginalValue = switchValue;
				spinnerOriginalValue = spinnerValue;
			}

			// With the spinner gone, the switch takes the input height and the row margins below
			// the label. With the spinner shown, the switch is stretched to the spinner's top and
			// bottom.
			if (spinner.Visibility != ViewStates.Visible)
			{
				var swRLp = new RelativeLayout.LayoutParams(
					ViewGroup.LayoutParams.WrapContent,
					inputHeight);
				swRLp.SetMargins(paddingLeft, innerGap, paddingRight, 0);
				swRLp.AddRule(LayoutRules.Below, this.label.Id);
				swRLp.AddRule(LayoutRules.AlignParentStart);
				swh.LayoutParameters = swRLp;
			}
			else
			{
				var swRLp = new RelativeLayout.LayoutParams(
					ViewGroup.LayoutParams.WrapContent,
					ViewGroup.LayoutParams.WrapContent);
				swRLp.SetMargins(paddingLeft, 0, 0, 0);
				swRLp.AddRule(LayoutRules.AlignParentStart);

				swRLp.AddRule(LayoutRules.AlignTop, spinner.Id);
				swRLp.AddRule(LayoutRules.AlignBottom, spinner.Id);

				swh.LayoutParameters = swRLp;

				ShowSelectedValue();
			}

			SetBottomLine();
		}

		/// <summary>
		/// The bottom line anchors to whichever of the two controls is currently shown.
		/// </summary>
		private void SetBottomLine()
		{
			if (spinner.Visibility == ViewStates.Visible)
				SetBottomLine(spinner.Id);
			else
				SetBottomLine(swh.Id);
		}

		public void SetDataList(List<KeyValuePair<long, string>> dataList)
		{
			this.dataList = dataList;

			// The adapter receives only the display strings. Keys are recovered by position
			// through dataList.
			var _dataList = dataList.Select(s => s.Value).ToList();

			var spinnerArrayAdapter = new ArrayAdapterWithHint(context, _dataList, "", Resource.Layout.support_simple_spinner_dropdown_item);

			spinner.Adapter = spinnerArrayAdapter;
			
			// Rebuilding the adapter loses the selection, so the current spinnerValue is selected
			// again.
			ShowSelectedValue();
		}

		/// <summary>
		/// Selects the first index whose key equals spinnerValue. If there is no match, it selects
		/// dataList.Count, the hint. For example, keys {5, 7} give index 1 for value 7 and index 2
		/// for value 9. When dataList is null, nothing is selected.
		/// </summary>
		private void ShowSelectedValue()
		{
			var flag = false;
			for (var i = 0; i < dataList?.Count; i++)
			{
				if (dataList[i].Key == spinnerValue)
				{
					spinner.SetSelection(i);
					flag = true;
					break;
				}
			}

			if (!flag && dataList != null)
				spinner.SetSelection(dataList.Count());
		}
	}
}
