/*
 * Builds three modal dialogs on AndroidX AlertDialog and rates passwords. Each dialog fragment
 * creates its builder, content view and buttons in OnCreateDialog. It keeps the created dialog in
 * a field so click handlers can toggle the positive button, and it disables that button in OnShow
 * until a valid entry or selection exists. The selection dialogs take PopupAction items: the radio
 * list runs the callbacks of the last tapped item on OK, and the checkbox list passes every
 * checked SelectID. PasswordStrength turns character classes and length into bits of entropy, then
 * maps those bits to a bar fraction, a strength label and a crack-time text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

using Android.Content;
using Android.OS;

using AndroidX.AppCompat.App;
using AndroidX.Fragment.App;

using SharedCode.Entity;

using Google.Android.Material.BottomSheet;

using Tools = SharedCode.Tools;
using ObviLin.Droid;
using Android.Graphics;
using ObviLin.Droid.Controls;
using Android.Views;
using Android.Widget;
using Google.Android.Material.Slider;


namespace SharedCode
{
	// 寫一個客製對話視窗, 可回傳輸入的 Edit Text 文字
	public class EditTextDialogFragment : DialogFragment, IDialogInterfaceOnShowListener
	{
		/// <summary>
		/// State captured by the constructor and read later, when OnCreateDialog builds the dialog.
		/// </summary>
		string title;
		string msg;
		Action<string> action1;
		Action action2;
		string action1Title;
		string action2Title;
		string defaultValue;
		string placeholder;
		bool mandatory;

		KeyboardType keyboardType;

		public EditTextDialogFragment(string title, string msg, Action<string> action1, string action1Title = "", Action action2 = null, string action2Title = "", string defaultValue = "", string placeholder = "", bool mandatory = false, KeyboardType keyboardType = KeyboardType.Null)
		{
			this.title = title;
			this.msg = msg;
			this.action1 = action1;
			this.action2 = action2;
			// Empty or null button titles fall back to localized default texts, so both buttons
			// always get a label.
			this.action1Title = string.IsNullOrEmpty(action1Title) ? Lang.Text("m_183") : action1Title;
			this.action2Title = string.IsNullOrEmpty(action2Title) ? Lang.Text("m_061") : action2Title;
			this.defaultValue = defaultValue;
			this.placeholder = placeholder;
			this.mandatory = mandatory;

			this.keyboardType = keyboardType;
		}

		ObviLin.Droid.Controls.InputItemTextField txt;
		AlertDialog dialog;

		public override Android.App.Dialog OnCreateDialog(Bundle savedInstanceState)
		{
			AlertDialog.Builder builder = new AlertDialog.Builder(ObviLin.Droid.MainApplication.CurrentContext);

			if(!string.IsNullOrEmpty(title))
				builder.SetTitle(title);
			if(!string.IsNullOrEmpty(msg))
				builder.SetMessage(msg);

			Android.Widget.LinearLayout layout = new Android.Widget.LinearLayout(Activity);
			layout.Orientation = Android.Widget.Orientation.Vertical;
			// The validation callback runs whenever the field revalidates. It may fire before the
			// dialog field is assigned, hence the null check. After that it keeps the positive
			// button enabled only while the input passes validation. The Email keyboard type
			// switches the field to email validation; every other type validates as plain text.
			txt = new ObviLin.Droid.Controls.InputItemTextField(Activity, "", mandatory, false, defaultValue, keyboardType == KeyboardType.Email ? ObviLin.Droid.Controls.ValidateType.Email : ObviLin.Droid.Controls.ValidateType.Text, () =>
			{
				if(dialog != null)
					dialog.GetButton((int)DialogButtonType.Positive).Enabled = txt.validated;
			}, placeholder: placeholder);
			layout.AddView(txt);

			builder.SetView(layout);

			builder.SetPositiveButton(action1Title, (s, e) =>
			{
				// Passes the field's current value to the caller's callback; action2 receives no
				// value.
				action1?.Invoke(txt.GetValue());
			});
			
			builder.SetNegativeButton(action2Title, (s, e) =>
			{
				action2?.Invoke();
			});

			dialog = builder.Create();
			dialog.SetCanceledOnTouchOutside(false);
			// Registering this fragment as show listener lets OnShow adjust the buttons once the
			// dialog is on screen.
			dialog.SetOnShowListener(this);

			return dialog;
		}
		
		public void OnShow(IDialogInterface dialog)
		{
			// For a mandatory field OK starts disabled regardless of the default value; only the
			// validation callback can enable it again.
			if (this.mandatory)
				((AlertDialog)dialog).GetButton((int)DialogButtonType.Positive).Enabled = false;
		}
	}
	
	// 寫一個客製對話視窗, 可選單一選項多重列表, 有單一或多個選項動作
	public class ActionListDialogFragment : DialogFragment, IDialogInterfaceOnShowListener
	{
		string msg;
		PopupAction[] acts;
		PopupAction cancelAction;
		PopupAction secondAction;

		/// <summary>
		/// Selection state written by the radio button click handler: the last tapped item's
		/// SelectID and its two callbacks, consumed by the OK button.
		/// </summary>
		long selectedId;

		Action<long> selectAction;
		Action clickAction;
		RadioGroup group;

		public ActionListDialogFragment(string msg, PopupAction[] acts, PopupAction secondAction, PopupAction cancelAction)
		{
			this.msg = msg;
			this.acts = acts;

			this.secondAction = secondAction;
			this.cancelAction = cancelAction;
		}

		AlertDialog dialog;

		public override Android.App.Dialog OnCreateDialog(Bundle savedInstanceState)
		{
			AlertDialog.Builder builder = new AlertDialog.Builder(ObviLin.Droid.MainApplication.CurrentContext);
			if(!string.IsNullOrEmpty(msg))
				builder.SetTitle(msg);

			int spaceSize = Tools.ConvertDpToPixel(10);
			int padding = Tools.ConvertDpToPixel(5);

			var scroll = new ScrollView(Activity);
			group = new RadioGroup(Activity);
			group.Orientation = Android.Widget.Orientation.Vertical;
			group.SetPadding(spaceSize * 2, spaceSize, spaceSize, spaceSize);
			scroll.AddView(group);

			foreach(PopupAction act in acts)
			{
				// (4) 使用者可以點的東西, 不管是用 Button 或 ImageButton / TextView 都可以
				var txt = new RadioButton(Activity);
				txt.SetTextSize(Android.Util.ComplexUnitType.Sp, 16);
				// A positive TextID names a string resource and takes precedence over the plain
				// Text.
				if(act.TextID > 0)
					txt.SetText(act.TextID);
				else
					txt.Text = act.Text;

				txt.SetPadding(0, spaceSize, 0, spaceSize);

				// Each tap overwrites the stored callbacks, so after taps on item A and then item
				// B only B's callbacks run on OK. The handler reads the dialog field, which is
				// assigned before the user can tap.
				txt.Click += (s, e) =>
				{
					selectAction = act.CallbackActionWithID;
					selectedId = act.SelectID;
					clickAction = act.CallbackAction;

					dialog.GetButton((int)DialogButtonType.Positive).Enabled = true;
				};

				group.AddView(txt);
			}

			builder.SetView(scroll);

			builder.SetPositiveButton(Resource.String.alert_ok, (s, e) =>
			{
				// Both callbacks run if the chosen item set both. With nothing tapped both are
				// null and nothing happens, and OnShow keeps OK disabled in that case anyway.
				selectAction?.Invoke(selectedId);
				clickAction?.Invoke();
			});

			// The negative button carries cancelAction when one is given; otherwise it is a close
			// button that only dismisses.
			if(cancelAction != null)
			{
				if(cancelAction.TextID > 0)
				{
					builder.SetNegativeButton(cancelAction.TextID, (s, e) =>
					{
						cancelAction.CallbackAction?.Invoke();
					});
				}
				else
				{
					builder.SetNegativeButton(cancelAction.Text, (s, e) =>
					{
						cancelAction.CallbackAction?.Invoke();
					});
				}
			}
			else
			{
				builder.SetNegativeButton(Resource.String.alert_close, (s, e) =>
				{
				});
			}

			// The neutral button exists only when a second action is supplied.
			if(secondAction != null)
			{
				if(secondAction.TextID > 0)
				{
					builder.SetNeutralButton(secondAction.TextID, (s, e) =>
					{
						secondAction.CallbackAction?.Invoke();
					});
				}
				else
				{
					builder.SetNeutralButton(secondAction.Text, (s, e) =>
					{
						secondAction.CallbackAction?.Invoke();
					});
				}
			}

			dialog = builder.Create();
			dialog.SetCanceledOnTouchOutside(false);
			dialog.SetOnShowListener(this);

			return dialog;
		}

		public void OnShow(IDialogInterface dialog)
		{
			// RadioGroup reports -1 while nothing is checked, so OK stays disabled until the first
			// tap.
			if(group != null && group.CheckedRadioButtonId <= 0)
				((AlertDialog)dialog).GetButton((int)DialogButtonType.Positive).Enabled = false;
		}
	}

	// 寫一個客製對話視窗, 可複選多重列表, 有單一或多個選項動作
	public class CheckboxListDialogFragment : DialogFragment, IDialogInterfaceOnShowListener
	{
		string msg;
		PopupAction[] acts;
		PopupAction cancelAction;

		/// <summary>
		/// Checked SelectIDs in tap order, without duplicates; this same list instance is handed to
		/// the callback.
		/// </summary>
		List<long> selectedIdList;

		Action<List<long>> selectAction;
		LinearLayout linear;

		public CheckboxListDialogFragment(string msg, PopupAction[] acts, PopupAction cancelAction, Action<List<long>> callback)
		{
			this.msg = msg;
			this.acts = acts;
			this.cancelAction = cancelAction;
			this.selectAction = callback;
			this.selectedIdList = new List<long>();
		}

		AlertDialog dialog;

		public override Android.App.Dialog OnCreateDialog(Bundle savedInstanceState)
		{
			AlertDialog.Builder builder = new AlertDialog.Builder(ObviLin.Droid.MainApplication.CurrentContext);
			if(!string.IsNullOrEmpty(msg))
				builder.SetTitle(msg);

			int spaceSize = Tools.ConvertDpToPixel(10);
			int padding = Tools.ConvertDpToPixel(5);

			var scroll = new ScrollView(Activity);
			linear = new LinearLayout(Activity);
			linear.Orientation = Android.Widget.Orientation.Vertical;
			linear.SetPadding(spaceSize * 2, spaceSize, spaceSize, spaceSize);
			scroll.AddView(linear);

			foreach(PopupAction act in acts)
			{
				// (4) 使用者可以點的東西, 不管是用 Button 或 ImageButton / TextView 都可以
				var item = new CheckBox(Activity);
				item.SetTextSize(Android.Util.ComplexUnitType.Sp, 16);
				// Only Text is used for checkbox labels; TextID is not consulted here.
				item.Text = act.Text;

				item.SetPadding(0, spaceSize, 0, spaceSize);

				item.Click += (s, e) =>
				{
					// Checked already holds the new state when Click fires, so checking adds the
					// ID if it is absent and unchecking removes it. Two items sharing a SelectID
					// share one list entry, and unchecking either of them removes it.
					if(item.Checked)
					{
						if(!selectedIdList.Contains(act.SelectID))
							selectedIdList.Add(act.SelectID);
					}
					else
					{
						selectedIdList.Remove(act.SelectID);
					}

					// OK is enabled exactly while at least one ID is selected.
					dialog.GetButton((int)DialogButtonType.Positive).Enabled = selectedIdList.Count > 0;
				};

				linear.AddView(item);
			}

			builder.SetView(scroll);

			builder.SetPositiveButton(Resource.String.alert_ok, (s, e) =>
			{
				selectAction?.Invoke(selectedIdList);
			});

			// The negative button is always a plain close here, and cancelAction goes on the
			// neutral button instead.
			builder.SetNegativeButton(Resource.String.alert_close, (s, e) =>
			{
			});

			if(cancelAction != null)
			{
				if(cancelAction.TextID > 0)
				{
					builder.SetNeutralButton(cancelAction.TextID, (s, e) =>
					{
						cancelAction.CallbackAction?.Invoke();
					});
				}
				else
				{
					builder.SetNeutralButton(cancelAction.Text, (s, e) =>
					{
						cancelAction.CallbackAction?.Invoke();
					});
				}
			}

			dialog = builder.Create();
			dialog.SetCanceledOnTouchOutside(false);
			dialog.SetOnShowListener(this);

			return dialog;
		}

		public void OnShow(IDialogInterface dialog)
		{
			// Disables OK at first show, since nothing has been checked yet.
			if(linear != null && selectedIdList.Count == 0)
				((AlertDialog)dialog).GetButton((int)DialogButtonType.Positive).Enabled = false;
		}
	}

	/// <summary>
	/// Password Strength
	/// </summary>
	public static class PasswordStrength
	{
		/// <summary>
		/// Computes the entropy of a policy's minimum password: the log2 of the summed required
		/// character pools, times the minimum length. With lower, upper and numeric required and a
		/// length of 8, the pool is 62 symbols; log2(62) ≈ 5.95, so the result is about 47.6 bits.
		/// </summary>
		public static double GetTargetEntropy(PasswordEntity pe)
		{
			int PasswordSpace = 0;

			if(pe.PasswordRequireLower == true)
				PasswordSpace = PasswordSpace + 26;

			if(pe.PasswordRequireUpper == true)
				PasswordSpace = PasswordSpace + 26;

			if(pe.PasswordRequireNumeric == true)
				PasswordSpace = PasswordSpace + 10;

			if(pe.PasswordRequireSpecial == true)
				PasswordSpace = PasswordSpace + 33;

			// With no class required the pool defaults to lowercase letters alone, which avoids
			// taking Log of 0.
			if(PasswordSpace == 0)
				PasswordSpace = 26;

			double PwMinimumEntropy = Math.Log((double)PasswordSpace, 2) * pe.PasswordMinimumLength;

			return PwMinimumEntropy;
		}

		/// <summary>
		/// Maps bits to a 0..1 fill fraction. The first 32 bits cover 0 to 0.2, and each 16-bit
		/// band up to 80 adds another 0.2 linearly. For example, 40 bits give 0.2 + 8/16 × 0.2 =
		/// 0.3.
		/// </summary>
		public static double GetEntropyBar(double entropy)
		{
			if(entropy == 0) return 0.0;
			if(entropy < 32) return (entropy / 32) * 0.2;
			if(entropy < 48) return 0.2 + ((entropy - 32) / 16) * 0.2;
			if(entropy < 64) return 0.4 + ((entropy - 48) / 16) * 0.2;
			if(entropy < 80) return 0.6 + ((entropy - 64) / 16) * 0.2;
			// With x = (entropy − 80) / 10 + 1 this equals 0.8 + (1 − 1/x) × 0.2, which rises
			// toward 1.0 without reaching it. So 80 bits give 0.8, 90 bits give 0.9 and 110 bits
			// give 0.95.
			return 0.8 + (1.0 - ((((entropy - 80) / 10) + 1) / Math.Pow((entropy - 80) / 10 + 1, 2))) * 0.2;
		}

		public static double GetEntropy(string password)
		{
			if(string.IsNullOrEmpty(password)) return 0;

			// Treats every character as drawn from the full pool of every class present. For
			// "abc1" the pool is 26 + 10 = 36; log2(36) ≈ 5.17, and times 4 characters that is
			// about 20.7 bits. A non-empty password with no character in any class gives
			// cardinality 0, and Math.Log(0) is negative infinity.
			return Math.Log((double)GetCardinality(password), 2) * password.Length;
		}

		private static int GetCardinality(string password)
		{
			int cardinality = 0;
			if(ContainsNumbers(password))
				cardinality += 10;
			if(ContainsLowerCaseChars(password))
				cardinality += 26;
			if(ContainsUpperCaseChars(password))
				cardinality += 26;
			if(ContainsSpecialCharacter(password))
				cardinality += 33;

			return cardinality;
		}

		public static bool ContainsNumbers(string s)
		{
			return new Regex(@"[\d]").IsMatch(s);
		}

		public static bool ContainsLowerCaseChars(string s)
		{
			return new Regex(@"[a-z]").IsMatch(s);
		}

		public static bool ContainsUpperCaseChars(string s)
		{
			return new Regex(@"[A-Z]").IsMatch(s);
		}

		public static bool ContainsSpecialCharacter(string s)
		{
			// The class lists 33 ASCII symbols including the space, matching the 33 added to the
			// pool.
			return new Regex(@"[`~!@#$%^&*()_\-+={[}\]|\\\:;""'<,>.?/ ]").IsMatch(s);
		}

		/// <summary>
		/// Uses the same band edges as GetEntropyBar, so the label and the bar change together;
		/// zero or negative entropy gets an empty label.
		/// </summary>
		public static string GetEntropyName(double entropy)
		{
			if(entropy <= 0) return "";
			if(entropy < 32) return Lang.Text("m_462");
			if(entropy < 48) return Lang.Text("m_463");
			if(entropy < 64) return Lang.Text("m_464");
			if(entropy < 80) return Lang.Text("m_465");
			return Lang.Text("m_466");
   		}

		private static double GetCrackSeconds(double entropy)
		{
			if(entropy > 0)
			{
				// Two to the power of the bits, divided by 350 and then by one billion. For 40
				// bits that is about 1.1e12 / 3.5e11 ≈ 3.1 seconds.
				double seconds = Math.Pow(2, entropy) / 350 / 1000000000;

				return seconds;
			}

			return 0;
		}


		/// <summary>
		/// Converts the seconds step by step into the largest fitting unit and passes the truncated
		/// count to the localized text. The units are seconds below 60, then minutes, hours, days
		/// below 7, weeks for 7 to 29 days, 30-day months below 365 days, and years otherwise.
		/// </summary>
		public static string GetCrackTimeString(double entropy)
		{
			double seconds = GetCrackSeconds(entropy);

			// Zero means no entropy, so there is no text; below one second a fixed text without a
			// number is used.
			if(seconds == 0) return "";
			if(seconds < 1) return Lang.Text("m_467");
			if(seconds < 60) return Lang.Text("m_468", (int)seconds);
			seconds = seconds / 60;
			if(seconds < 60) return Lang.Text("m_469", (int)seconds);
			seconds = seconds / 60;
			if(seconds < 24) return Lang.Text("m_470", (int)seconds);
			seconds = seconds / 24;
			if(seconds < 7) return Lang.Text("m_471", (int)seconds);
			if(seconds < 30)
			{
				seconds = seconds / 7;
				return Lang.Text("m_472", (int)seconds);
			}
			if(seconds < 365)
			{
				seconds = seconds / 30;
				return Lang.Text("m_473", (int)seconds);
			}
			seconds = seconds / 365;
			// Above 100 million years the count switches from grouped "N" formatting to scientific
			// "E" notation.
			if(seconds > 100000000)
				return Lang.Text("m_474", seconds.ToString("E"));
			else
				return Lang.Text("m_474", seconds.ToString("N"));
		}
}
}
