/*
 * Builds the app's modal prompts: plain alerts with up to three buttons, a bottom sheet that lists
 * tappable actions above a separate cancel row, and fragment dialogs for checkbox lists and text
 * entry. Each button or row is described by a PopupAction, which pairs a label (literal text or a
 * string resource id) with one of several callback shapes and the value that callback receives.
 * The AlertAction overloads build these records. SetButton turns one into an AlertDialog button
 * according to its Style, and the Action overloads all lead into one method that lays out the
 * bottom sheet by hand. Dialogs are created against the context or activity that MainApplication
 * holds at call time.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.Core.Widget;
using ObviLin.Droid;
using ObviLin.Droid.Common;
using Google.Android.Material.BottomSheet;

namespace SharedCode {
	/// <summary>
	/// SetButton uses Text when it is non-empty and falls back to TextID, while the bottom sheet
	/// does the reverse and uses TextID when it is above zero. Only the payload that matches the
	/// chosen callback is read: SelectID, SelectIDList, SelectString, or SelectID together with
	/// Value.
	/// </summary>
	public class PopupAction {
		public int TextID { get; set; }
		public string Text { get; set; }
		public Action CallbackAction { get; set; }
		public Action<long> CallbackActionWithID { get; set; }
		public Action<string> CallbackActionWithString { get; set; }
		public Action<List<long>> CallbackActionWithIDList { get; set; }
		public Action<long, int> CallbackActionWithIDValue { get; set; }
		public long SelectID { get; set; }
		public string SelectString { get; set; }
		public List<long> SelectIDList { get; set; }
		public int Value { get; set; }
		public SharedCode.ActionStyle Style { get; set; }
	}
	public static class Popup {
		/// <summary>
		/// Each overload fills in only its label, the payload and callback of its own shape, and
		/// Style. The other callbacks stay null, and that is how SetButton and the bottom sheet
		/// decide which one to call.
		/// </summary>
		public static PopupAction AlertAction(string text, long selectId, Action<long> action = null, EPColor color = null, ActionStyle actionStyle = ActionStyle.Default) {
			return new PopupAction() { Text = text, SelectID = selectId, Style = actionStyle, CallbackActionWithID = action };
		}
		public static PopupAction AlertAction(string text, List<long> selectIds, Action<List<long>> action = null, EPColor color = null, ActionStyle actionStyle = ActionStyle.Default) {
			return new PopupAction() { Text = text, SelectIDList = selectIds, Style = actionStyle, CallbackActionWithIDList = action };
		}
		public static PopupAction AlertAction(string text, Action action = null, EPColor color = null, ActionStyle actionStyle = ActionStyle.Default) {
			return new PopupAction() { Text = text, Style = actionStyle, CallbackAction = action };
		}
		public static PopupAction AlertAction(int text, long selectId, Action<long> action = null, EPColor color = null, ActionStyle actionStyle = ActionStyle.Default) {
			return new PopupAction() { TextID = text, SelectID = selectId, Style = actionStyle, CallbackActionWithID = action };
		}
		public static PopupAction AlertAction(int text, string selectId, Action<string> action = null, EPColor color = null, ActionStyle actionStyle = ActionStyle.Default) {
			return new PopupAction() { TextID = text, SelectString = selectId, Style = actionStyle, CallbackActionWithString = action };
		}
		public static PopupAction AlertAction(int text, long selectId, int value, Action<long, int> action = null, EPColor color = null, ActionStyle actionStyle = ActionStyle.Default) {
			return new PopupAction() { TextID = text, SelectID = selectId, Value = value, Style = actionStyle, CallbackActionWithIDValue = action };
		}
		public static PopupAction AlertAction(int text, List<long> selectIds, Action<List<long>> action = null, EPColor color = null, ActionStyle actionStyle = ActionStyle.Default) {
			return new PopupAction() { TextID = text, SelectIDList = selectIds, Style = actionStyle, CallbackActionWithIDList = action };
		}
		public static PopupAction AlertAction(int text, Action action = null, ActionStyle actionStyle = ActionStyle.Default) {
			return new PopupAction() { TextID = text, Style = actionStyle, CallbackAction = action };
		}

		/// <summary>
		/// Returns without showing anything when no current context is set. If no action is given,
		/// a single OK button that runs nothing is shown. The title is set even when it is empty.
		/// </summary>
		public static void Alert(string msg, PopupAction action = null, string title = "") {
			if (MainApplication.CurrentContext == null) { return; }

			var alert = new AndroidX.AppCompat.App.AlertDialog.Builder(MainApplication.CurrentContext, Resource.Style.AlertDialogTheme);
			alert.SetTitle(title);
			alert.SetMessage(msg);
			if (action == null) { action = AlertAction(Resource.String.ok); }
			alert = SetButton(alert, action, Resource.String.ok);

			Dialog d = alert.Create();
			d.Show();
		}
		/// <summary>
		/// Resource-id variant: a title id of 0 or less leaves the title unset.
		/// </summary>
		public static void Alert(int msg, PopupAction action = null, int title = 0) {
			if (MainApplication.CurrentContext == null) { return; }

			var alert = new AndroidX.AppCompat.App.AlertDialog.Builder(MainApplication.CurrentContext, Resource.Style.AlertDialogTheme);
			if (title > 0)
				alert.SetTitle(title);
			alert.SetMessage(msg);
			if (action == null) { action = AlertAction(Resource.String.ok); }
			alert = SetButton(alert, action, Resource.String.ok);

			Dialog d = alert.Create();
			d.Show();
		}

		/// <summary>
		/// Unlike Alert, this does not check for a missing current context. action1 normally takes
		/// the positive slot, and action2 takes the negative or neutral slot according to its
		/// Style.
		/// </summary>
		public static void Alert2(int msg, PopupAction action1, PopupAction action2 = null, int title = 0, bool showCancel = false) {
			var alert = new AndroidX.AppCompat.App.AlertDialog.Builder(MainApplication.CurrentContext, Resource.Style.AlertDialogTheme);
			if (title > 0)
				alert.SetTitle(title);
			alert.SetMessage(msg);

			alert = SetButton(alert, action1, Resource.String.ok);

			if (action2 != null) {
				// When both actions are left Default, action2 is moved off the positive slot,
				// where it would replace action1. With showCancel it becomes Destructive, which
				// keeps the neutral slot free for the extra cancel button. Otherwise it becomes
				// Cancel and fills the neutral slot itself. The change is written to the caller's
				// PopupAction object, so it persists if that object is reused.
				if ((action1.Style == ActionStyle.Default) && (action2 != null) && (action2.Style == ActionStyle.Default))
					action2.Style = showCancel ? ActionStyle.Destructive : ActionStyle.Cancel;
				alert = SetButton(alert, action2, Resource.String.cancel);
			}

			// A builder holds one button per slot, so the extra no-op cancel is skipped whenever
			// either action already holds the neutral slot. For example, showCancel true with two
			// Default actions gives action1 as positive, action2 as negative and this cancel
			// button as neutral.
			if (showCancel && action1.Style != ActionStyle.Cancel && action2?.Style != ActionStyle.Cancel) {
				alert.SetNeutralButton(Resource.String.cancel, delegate (object s, DialogClickEventArgs e) {
				});
			}

			Dialog d = alert.Create();
			// Tapping outside the dialog does not close it.
			d.SetCanceledOnTouchOutside(false);
			d.Show();
		}
		/// <summary>
		/// cancelable and wide are not used; the dialog never closes on an outside touch.
		/// </summary>
		public static void Alert2(string msg, PopupAction action1, PopupAction action2 = null, string title = "", bool showCancel = false, bool cancelable = true, bool wide = false) {
			// Works like the int variant, except that two Default actions always make action2
			// Cancel, even with showCancel. In that case the check below finds the neutral slot
			// taken and adds no extra cancel button. The title is set even when it is empty.
			var alert = new AndroidX.AppCompat.App.AlertDialog.Builder(MainApplication.CurrentContext, Resource.Style.AlertDialogTheme);
			alert.SetTitle(title);
			alert.SetMessage(msg);

			alert = SetButton(alert, action1, Resource.String.ok);

			if (action2 != null) {
				if ((action1.Style == ActionStyle.Default) && (action2.Style == ActionStyle.Default))
					action2.Style = ActionStyle.Cancel;
				alert = SetButton(alert, action2, Resource.String.cancel);
			}

			if (showCancel && action1.Style != ActionStyle.Cancel && action2?.Style != ActionStyle.Cancel) {
				alert.SetNeutralButton(Resource.String.cancel, delegate (object s, DialogClickEventArgs e) {
				});
			}

			Dialog d = alert.Create();
			d.SetCanceledOnTouchOutside(false);
			d.Show();
		}

		static AndroidX.AppCompat.App.AlertDialog.Builder SetButton(AndroidX.AppCompat.App.AlertDialog.Builder alert, PopupAction action, int defaultTextId) {

			string text;
			// The label is chosen in this order: non-empty Text, then TextID when above zero, then
			// the slot's default string. For example, the implicit OK action from Alert has only
			// TextID set, so Lang.Text of the ok resource is used.
			if (string.IsNullOrEmpty(action.Text)) {
				text = action.TextID > 0 ? Lang.Text(action.TextID) : Lang.Text(defaultTextId);
			} else {
				text = action.Text;
			}

			// Style picks the slot: Cancel maps to neutral, Destructive to negative, and anything
			// else to positive. Within a slot, the first non-null callback among the ID, ID-list
			// and string shapes is wired with its payload; if none is set, the plain callback is
			// used, and it may be null. CallbackActionWithIDValue is not checked here, so an
			// action that carries only that callback gets a button that runs nothing.
			if (action.Style == ActionStyle.Cancel) {
				if (action.CallbackActionWithID != null) {
					alert.SetNeutralButton(text, delegate (object s, DialogClickEventArgs e) {
						action.CallbackActionWithID(action.SelectID);
					});
				} else if (action.CallbackActionWithIDList != null) {
					alert.SetNeutralButton(text, delegate (object s, DialogClickEventArgs e) {
						action.CallbackActionWithIDList(action.SelectIDList);
					});
				} else if (action.CallbackActionWithString != null) {
					alert.SetNeutralButton(text, delegate (object s, DialogClickEventArgs e) {
						action.CallbackActionWithString(action.SelectString);
					});
				} else {
					alert.SetNeutralButton(text, delegate (object s, DialogClickEventArgs e) {
						action.CallbackAction?.Invoke();
					});
				}
			} else if (action.Style == ActionStyle.Destructive) {
				if (action.CallbackActionWithID != null) {
					alert.SetNegativeButton(text, delegate (object s, DialogClickEventArgs e) {
						action.CallbackActionWithID(action.SelectID);
					});
				} else if (action.CallbackActionWithIDList != null) {
					alert.SetNegativeButton(text, delegate (object s, DialogClickEventArgs e) {
						action.CallbackActionWithIDList(action.SelectIDList);
					});
				} else if (action.CallbackActionWithString != null) {
					alert.SetNegativeButton(text, delegate (object s, DialogClickEventArgs e) {
						action.CallbackActionWithString(action.SelectString);
					});
				} else {
					alert.SetNegativeButton(text, delegate (object s, DialogClickEventArgs e) {
						action.CallbackAction?.Invoke();
					});
				}
			} else {
				if (action.CallbackActionWithID != null) {
					alert.SetPositiveButton(text, delegate (object s, DialogClickEventArgs e) {
						action.CallbackActionWithID(action.SelectID);
					});
				} else if (action.CallbackActionWithIDList != null) {
					alert.SetPositiveButton(text, delegate (object s, DialogClickEventArgs e) {
						action.CallbackActionWithIDList(action.SelectIDList);
					});
				} else if (action.CallbackActionWithString != null) {
					alert.SetPositiveButton(text, delegate (object s, DialogClickEventArgs e) {
						action.CallbackActionWithString(action.SelectString);
					});
				} else {
					alert.SetPositiveButton(text, delegate (object s, DialogClickEventArgs e) {
						action.CallbackAction?.Invoke();
					});
				}

			}
			return alert;
		}

		/// <summary>
		/// These overloads fill the unused title or message form with an empty string or 0, and the
		/// main method uses a resource id whenever it is above zero.
		/// </summary>
		public static void Action(int msgId, PopupAction[] acts, PopupAction cancelAction = null) {
			Action("", 0, "", msgId, acts, cancelAction);
		}
		public static void Action(int titleId, int msgId, PopupAction[] acts, PopupAction cancelAction = null) {
			Action("", titleId, "", msgId, acts, cancelAction);
		}
		public static void Action(string msg, PopupAction[] acts, PopupAction cancelAction = null) {
			Action("", 0, msg, 0, acts, cancelAction);
		}
		public static void Action(string title, string msg, PopupAction[] acts, PopupAction cancelAction = null) {
			Action(title, 0, msg, 0, acts, cancelAction);
		}
		public static void Action(string title, int titleId, string msg, int msgId, PopupAction[] acts, PopupAction cancelAction = null) {
			// Builds the sheet content by hand. A scroll view holds a light-gray rounded card with
			// the title, the message and one row per action, and below it a separate card holds
			// the cancel row. acts must not be null; an empty array gives a card with no rows.
			var dialog = new BottomSheetDialog(MainApplication.CurrentContext, Resource.Style.BottomSheetTheme);

			// The dialog's own title is set here, and the same title is also shown as a text view
			// inside the content below.
			if (titleId > 0)
				dialog.SetTitle(titleId);
			else
				dialog.SetTitle(title);

			var padding = Tools.ConvertDpToPixel(10);
			var padding2 = Tools.ConvertDpToPixel(15);


			var scrollView = new NestedScrollView(dialog.Context);
			scrollView.LayoutParameters = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);

			var container = new RelativeLayout(dialog.Context);
			var params1 = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
			params1.SetMargins(padding, padding, padding, padding);
			container.LayoutParameters = params1;
			scrollView.AddView(container);

			var container2 = new RelativeLayout(dialog.Context);
			container2.Id = View.GenerateViewId();
			params1 = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
			container2.LayoutParameters = params1;
			container2.Background = PTools.GetRoundCornerBackground(Android.Graphics.Color.LightGray, 4);
			container2.SetPadding(0, padding2, 0, 0);
			container.AddView(container2);

			var titleT = new TextView(dialog.Context);
			titleT.Id = View.GenerateViewId();
			params1 = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
			titleT.LayoutParameters = params1;
			if (titleId > 0)
				titleT.SetText(titleId);
			else
				titleT.Text = title;
			titleT.SetTextSize(ComplexUnitType.Dip, 16);
			titleT.SetTypeface(Android.Graphics.Typeface.Default, Android.Graphics.TypefaceStyle.Bold);
			titleT.TextAlignment = TextAlignment.Center;
			titleT.SetPadding(padding, 0, padding, 0);
			// The title view is removed from the layout only when both title forms are empty; msgT
			// is placed Below it in either case.
			titleT.Visibility = (string.IsNullOrEmpty(title) && titleId <= 0) ? ViewStates.Gone : ViewStates.Visible;
			container2.AddView(titleT);

			var msgT = new TextView(dialog.Context);
			msgT.Id = View.GenerateViewId();
			params1 = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
			params1.AddRule(LayoutRules.Below, titleT.Id);
			msgT.LayoutParameters = params1;
			if (msgId > 0)
				msgT.SetText(msgId);
			else
				msgT.Text = msg;
			msgT.SetTextSize(ComplexUnitType.Dip, 16);
			msgT.TextAlignment = TextAlignment.Center;
			msgT.SetPadding(padding, 0, padding, padding2);
			container2.AddView(msgT);

			var itemLayout = new LinearLayout(dialog.Context);
			params1 = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
			params1.AddRule(LayoutRules.Below, msgT.Id);
			itemLayout.LayoutParameters = params1;
			itemLayout.Orientation = Orientation.Vertical;
			container2.AddView(itemLayout);

			for (int i = 0; i < acts.Length; i++) {
				// A 1 px divider goes above every row, including the first, where it separates the
				// rows from the message.
				var divider = new View(dialog.Context);
				params1 = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, 1);
				divider.LayoutParameters = params1;
				divider.SetBackgroundColor(Colour.C_666666.AndroidColor);
				itemLayout.AddView(divider);

				var itemT = new TextView(dialog.Context);
				params1 = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
				itemT.LayoutParameters = params1;
				itemT.SetPadding(padding, padding2, padding, padding2);
				// Only the last row gets 4 dp ripple corners, so it matches the rounded bottom of
				// the card.
				itemT.Background = PTools.GetRippleBackground(Android.Graphics.Color.LightGray, Colour.C_5CBDFF.AndroidColor, i == acts.Length - 1 ? 4 : 0);
				if (acts[i].TextID > 0)
					itemT.SetText(acts[i].TextID);
				else
					itemT.Text = acts[i].Text;
				itemT.SetTextSize(ComplexUnitType.Dip, 18);
				itemT.SetTextColor(acts[i].Style == ActionStyle.Destructive ? Android.Graphics.Color.Red : Android.Graphics.Color.DodgerBlue);
				itemT.TextAlignment = TextAlignment.Center;
				// Copying into a loop-local variable gives each handler its own action. Capturing
				// i instead would leave every handler reading the final index, acts.Length, after
				// the loop ends.
				var act = acts[i];
				// Every non-null callback on the action is invoked with its payload, in this
				// order, and then the sheet is dismissed. A row with no callback only dismisses
				// the sheet.
				itemT.Click += delegate (object sender, EventArgs e) {
					act.CallbackAction?.Invoke();
					act.CallbackActionWithID?.Invoke(act.SelectID);
					act.CallbackActionWithIDList?.Invoke(act.SelectIDList);
					act.CallbackActionWithIDValue?.Invoke(act.SelectID, act.Value);
					act.CallbackActionWithString?.Invoke(act.SelectString);
					dialog.Dismiss();
				};
				itemLayout.AddView(itemT);
			}

			//취소 버튼
			var container3 = new RelativeLayout(dialog.Context);
			// The cancel card is placed Below container2, with a 20 dp gap between them.
			params1 = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
			params1.AddRule(LayoutRules.Below, container2.Id);
			params1.TopMargin = padding * 2;
			container3.LayoutParameters = params1;
			container3.Background = PTools.GetRoundCornerBackground(Colour.C_FAFAFA.AndroidColor, 4);
			container.AddView(container3);

			var cancelT = new TextView(dialog.Context);
			params1 = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
			cancelT.LayoutParameters = params1;
			cancelT.SetPadding(padding, padding2, padding, padding2);
			cancelT.Background = PTools.GetRippleBackground(Colour.C_FAFAFA.AndroidColor, Colour.C_5CBDFF.AndroidColor, 4);
			if (cancelAction != null) {
				if (cancelAction.TextID > 0)
					cancelT.SetText(cancelAction.TextID);
				else
					cancelT.Text = cancelAction.Text;
			} else
				cancelT.SetText(Resource.String.cancel);
			cancelT.SetTextSize(ComplexUnitType.Dip, 18);
			cancelT.SetTypeface(Android.Graphics.Typeface.Default, Android.Graphics.TypefaceStyle.Bold);
			cancelT.SetTextColor(cancelAction?.Style == ActionStyle.Destructive ? Android.Graphics.Color.Red : Android.Graphics.Color.DodgerBlue);
			cancelT.TextAlignment = TextAlignment.Center;
			// Only the plain CallbackAction of cancelAction runs here, and its other callback
			// shapes are ignored. The sheet is dismissed whether or not cancelAction is given.
			cancelT.Click += delegate (object sender, EventArgs e) {
				cancelAction?.CallbackAction?.Invoke();
				dialog.Dismiss();
			};
			container3.AddView(cancelT);


			dialog.SetContentView(scrollView);
			dialog.Show();
		}
		public static void CheckboxDialog(string msg, PopupAction[] acts, Action<List<long>> callback, PopupAction cancelAction = null) {
			var a = new CheckboxListDialogFragment(msg, acts, cancelAction, callback);
			// When the current activity is not an AppCompatActivity, the fragment is built but
			// never shown, so the callback never runs.
			if (MainApplication.CurrenyActivity is AppCompatActivity) a.Show(((AppCompatActivity)MainApplication.CurrenyActivity).SupportFragmentManager, "CheckboxListDialogFragment");
		}
		public static void TextField2(string title, string msg, Action<string> action1, string action1Title, ActionStyle action1Style = ActionStyle.Default, Action action2 = null, string action2Title = null, ActionStyle action2Style = ActionStyle.Destructive, string defaultValue = null, string placeholder = null, bool mandatory = false, KeyboardType keyboardType = KeyboardType.Null, bool cancelable = true) {

			// The action1 and action2 style arguments and cancelable are not passed to the fragment.
			var a = new EditTextDialogFragment(title, msg, action1, action1Title, action2, action2Title, defaultValue, placeholder, mandatory, keyboardType);
			// As in CheckboxDialog, the dialog is shown only when the current activity is an
			// AppCompatActivity.
			if (MainApplication.CurrenyActivity is AppCompatActivity) a.Show(((AppCompatActivity)MainApplication.CurrenyActivity).SupportFragmentManager, "EditTextDialogFragment");

		}

		public static void Error(Exception e) {
			// The error is recorded through DbController.AddError even when Alert shows nothing
			// because no context is set.
			Popup.Alert(e.Message);
			SharedCode.Controller.DbController.AddError(e);
		}
	}
}
