/*
 * Shows short messages as Material snackbars on MainApplication.CurrentView. AddMessage wraps the
 * text in a FloatMessageItem, whose constructor shows a long snackbar at once. UpdateText then
 * edits that snackbar or posts a new short one. Exceptions in either step go to
 * DbController.AddError instead of reaching the caller.
 */
using System;
using System.Collections.Generic;
using SharedCode.Controller;

namespace SharedCode {
	public static class FloatMessage {
		private static List<FloatMessageItem> messageList;

		public static void Init() {
		}

		public static FloatMessageItem AddMessage(string str, int seconds = 3, bool noSpinner = false) {
			var item = new FloatMessageItem(str);
			return item;
		}

		public static void RemoveMessage(FloatMessageItem item) {
		}

	}

	public class FloatMessageItem {
		private readonly Google.Android.Material.Snackbar.Snackbar snack;

		/// <summary>
		/// If Make throws, snack stays null; UpdateText's read of snack.IsShown then fails inside
		/// its own try and is logged as well.
		/// </summary>
		public FloatMessageItem(string str) {
			try {
				snack = Google.Android.Material.Snackbar.Snackbar.Make(ObviLin.Droid.MainApplication.CurrentView, str, Google.Android.Material.Snackbar.Snackbar.LengthLong);
				snack.Show();
			}
			catch (Exception e) {
				DbController.AddError(e);
			}
		}

		/// <summary>
		/// Reuses the snackbar only while it is still visible; otherwise it shows a new short one.
		/// removeInSeconds, backgroundColor and type are not used.
		/// </summary>
		public void UpdateText(string str, int removeInSeconds = 0, bool isFailed = false, EPColor backgroundColor = null, FloatMessageType type = FloatMessageType.BOTTOM) {
			try {
				if (snack.IsShown) {
					snack.SetText(str);
					if (isFailed) {
						snack.SetBackgroundTint((int)Android.Graphics.Color.Red);
					}
				}
				else {
					// Only the first snackbar is kept in snack, so once it is hidden every later
					// call builds another.
					var snack2 = Google.Android.Material.Snackbar.Snackbar.Make(ObviLin.Droid.MainApplication.CurrentView, str, Google.Android.Material.Snackbar.Snackbar.LengthShort);
					if (isFailed) {
						snack2.SetBackgroundTint((int)Android.Graphics.Color.Red);
					}
					snack2.Show();
				}
			}
			catch (Exception ex) {
				DbController.AddError(ex);
			}
		}

	}
}
