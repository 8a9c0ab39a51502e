/*
 * Builds a centered, rounded dark overlay with a horizontal progress bar and a percentage label
 * beneath it, which can later turn into a green success banner or a red error banner before
 * removing itself. The view starts invisible, so callers call Show, report progress through
 * UpdateValue (or LoadingBar.SetProgress), and finish with ShowDone, ShowError or Hide. The hidden
 * flag makes Hide act only once, so the closing timers and a tap can both reach it safely.
 */
using System;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.RecyclerView.Widget;
using ObviLin.Droid;
using ObviLin.Droid.Common;
using Java.Lang;
using Math = System.Math;
using View = Android.Views.View;
using System.Timers;
using System.Threading;

namespace SharedCode {
	public class LoadingCircle : RelativeLayout {
		ProgressBar bar;
		TextView txt;
		bool hidden;

		/// <summary>
		/// The 100% mark: UpdateValue clamps each reported value to it and divides by it.
		/// </summary>
		public long total;

		public long totalAll;
		public long n;

		public LoadingCircle(Context context, float width = 200, long total = 0, EPColor color = null) : base(context) {

			var ws = Tools.ConvertDpToPixel(10);
			var ws2 = Tools.ConvertDpToPixel(20);

			var params1 = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
			params1.AddRule(LayoutRules.CenterInParent);
			params1.SetMargins(ws2, 0, ws2, 0);
			LayoutParameters = params1;
			SetPadding(ws2, ws2 * 2, ws2, ws2 * 2);

			
			var bgc = Colour.Black.Alpha(0.8f).AndroidColor;
			// Both gradient stops are the same color, so the drawable is a flat fill whose only
			// purpose is the 4 dp rounded corners; ShowDone and ShowError rebuild it the same way
			// in other colors.
			var bg = new Android.Graphics.Drawables.GradientDrawable(Android.Graphics.Drawables.GradientDrawable.Orientation.TopBottom, new int[] { (int)bgc,(int)bgc });
			bg.SetCornerRadius(Tools.ConvertDpToPixel(4));
			Background = bg;

			Visibility = ViewStates.Invisible;

			bar = new ProgressBar(context, null, Android.Resource.Attribute.ProgressBarStyleHorizontal);
			bar.Id = View.GenerateViewId();
			params1 = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ws2);
			bar.LayoutParameters = params1;
			AddView(bar);

			txt = new TextView(context);
			txt.Id = View.GenerateViewId();
			params1 = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
			params1.AddRule(LayoutRules.CenterHorizontal);
			params1.AddRule(LayoutRules.Below, bar.Id);
			txt.LayoutParameters = params1;
			txt.SetTextSize(ComplexUnitType.Dip, 20);
			txt.SetTextColor(Android.Graphics.Color.White);
			txt.Text = "0%";
			AddView(txt);
		}

		public void UpdateValue(long value) {

			if (value > total) {
				value = total;
			}
			// Rounds up, so any partial progress shows at least 1%. For example, value 1 of total
			// 3 gives 33.33 and displays 34%, while a value above total is first cut to total and
			// shows 100%.
			var per = (int)System.Math.Ceiling((decimal)value / (decimal)total * 100);
			bar.SetProgress(per, true);
			txt.Text = string.Format("{0}%", per);
		}

		public void Show() {
			this.Visibility = ViewStates.Visible;
		}

		public void Hide() {
			if (hidden)
				return;
			hidden = true;
			this.Visibility = ViewStates.Invisible;
			// The managed wrapper of the view is disposed here, so callers must not use this
			// instance after Hide.
			this.Dispose();
		}

		public void ShowDone(Action callback) {
			bar.Visibility = ViewStates.Gone;
			txt.SetText(Resource.String.ok);

			var bgc = Colour.C_00C90A.Alpha(0.9f).AndroidColor;
			var bg = new Android.Graphics.Drawables.GradientDrawable(Android.Graphics.Drawables.GradientDrawable.Orientation.TopBottom, new int[] { (int)bgc, (int)bgc });
			bg.SetCornerRadius(Tools.ConvertDpToPixel(4));
			Background = bg;


			// AutoReset false makes the timer fire once, after 1.2 seconds. Elapsed runs on a
			// thread-pool thread, so callback is invoked off the UI thread, while Hide is posted
			// back to the view's UI thread.
			var t = new System.Timers.Timer(1200) { AutoReset = false };
			t.Elapsed += delegate (object sender, ElapsedEventArgs e) {
				t.Stop();
				callback?.Invoke();
				Post(() => Hide());
			};
			t.Start();
		}
		public void ShowError(string msg = null) {
			bar.Visibility = ViewStates.Gone;
			if (!string.IsNullOrEmpty(msg))
				txt.Text = msg;
			else
				txt.SetText(Resource.String.error);

			var bgc = Colour.C_E90006.Alpha(0.9f).AndroidColor;
			var bg = new Android.Graphics.Drawables.GradientDrawable(Android.Graphics.Drawables.GradientDrawable.Orientation.TopBottom, new int[] { (int)bgc, (int)bgc });
			bg.SetCornerRadius(Tools.ConvertDpToPixel(4));
			Background = bg;

			// Tapping the banner closes it early. Each call adds another handler, but Hide acts
			// only once.
			Click += delegate (object sender, EventArgs e) {
				Hide();
			};

			// Closes the error after 5 seconds unless it was already tapped away; Hide only acts
			// once.
			var t = new System.Timers.Timer(5000) { AutoReset = false };
			t.Elapsed += delegate (object sender, ElapsedEventArgs e) {
				t.Stop();
				Post(() => Hide());
			};
			t.Start();
		}
	}

	public class LoadingBar : LoadingCircle {
		public LoadingBar(Context context) : base(context) {

		}

		/// <summary>
		/// Forwards to UpdateValue; the constructor passes only the context, so the base defaults
		/// apply.
		/// </summary>
		public void SetProgress(long value) {
			UpdateValue(value);
		}
	}
}
