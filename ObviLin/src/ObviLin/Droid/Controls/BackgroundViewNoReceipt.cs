/*
 * Builds an empty-receipt placeholder that fills its parent. A centred block holds a message above
 * a 120 dp rounded card, and the card contains an icon and a second line of text. Tapping the card
 * runs the supplied action.
 */
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.CardView.Widget;
using System;

namespace ObviLin.Droid.Controls
{
	class BackgroundViewNoReceipt : RelativeLayout
    {
		/// <summary>
		/// The click action is invoked on every tap of the card, so a null action throws only when
		/// the card is tapped.
		/// </summary>
		public BackgroundViewNoReceipt(Context context, System.Action click) : base(context)
		{
			RelativeLayout.LayoutParams p1 = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
			LayoutParameters = p1;
			var padding = SharedCode.Tools.ConvertDpToPixel(20);

			// Wrapper centred in the placeholder, with 20 dp margins on both sides so the text
			// does not touch the screen edges.
			RelativeLayout root = new RelativeLayout(context);
			p1 = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
			p1.AddRule(LayoutRules.CenterInParent);
			p1.SetMargins(padding, 0, padding, 0);
			root.LayoutParameters = p1;

			var noDataTextView = new TextView(context);
			noDataTextView.Id = View.GenerateViewId();
			noDataTextView.SetText(SharedCode.U.P19636);
			noDataTextView.SetTextColor(SharedCode.Colour.C_585D66.AndroidColor);
			noDataTextView.TextAlignment = TextAlignment.Center;
			noDataTextView.SetTextSize(Android.Util.ComplexUnitType.Dip, 18);
			// The 20 dp bottom padding sets the gap between the message and the card placed below
			// it.
			noDataTextView.SetPadding(0, 0, 0, padding);
			p1 = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
			p1.AddRule(LayoutRules.CenterHorizontal);
			noDataTextView.LayoutParameters = p1;
			root.AddView(noDataTextView);

			RelativeLayout rl = new RelativeLayout(context);
			rl.Id = View.GenerateViewId();
			var color = SharedCode.Colour.C_ACACAC;
			// A top-to-bottom gradient from color.Lighten(0.9f) to color.Lighten(0.7f), edged by a
			// 1 dp stroke in the lower colour and rounded by 12 dp.
			var cardDrawable = new GradientDrawable(GradientDrawable.Orientation.TopBottom, new int[] { (int)color.Lighten(0.9f).AndroidColor,(int)color.Lighten(0.7f).AndroidColor });
			cardDrawable.SetStroke(SharedCode.Tools.ConvertDpToPixel(1), color.Lighten(0.7f).AndroidColor);
			cardDrawable.SetCornerRadius(SharedCode.Tools.ConvertDpToPixel(12));
			// A single empty state set matches every state, so the ripple always uses
			// color.Lighten(0.3f). The null mask lets the ripple take the card drawable's shape.
			ColorStateList stateList = new ColorStateList(new int[][] { new int[] { } }, new int[] { (int)color.Lighten(0.3f).AndroidColor });
			RippleDrawable ripple = new RippleDrawable(stateList, cardDrawable, null);
			rl.Background = ripple;

			// Square card of 120 dp. The derived sizes follow from it: the icon is 0.5 × 120 = 60
			// dp and its top margin is 0.15 × 120 = 18 dp.
			int NoDataBackgroundWidth = SharedCode.Tools.ConvertDpToPixel(120);
			var lp = new RelativeLayout.LayoutParams(NoDataBackgroundWidth, NoDataBackgroundWidth);
			lp.AddRule(LayoutRules.CenterHorizontal);
			lp.AddRule(LayoutRules.Below, noDataTextView.Id);
			rl.LayoutParameters = lp;

			var noDataImageView = new ImageView(context);
			noDataImageView.Id = View.GenerateViewId();
			noDataImageView.SetImageResource(Resource.Drawable.no_receipt);
			var dataImageSize = (int)(NoDataBackgroundWidth * 0.5);
			lp = new RelativeLayout.LayoutParams(dataImageSize, dataImageSize);
			lp.AddRule(LayoutRules.AlignParentTop);
			lp.AddRule(LayoutRules.CenterHorizontal);
			lp.SetMargins(0, (int)(NoDataBackgroundWidth * 0.15), 0, 0);
			noDataImageView.LayoutParameters = lp;
			// An empty state set again tints the icon in the same colour for every state.
			noDataImageView.ImageTintList = new ColorStateList(new[] { new int[0] }, new[] { (int)SharedCode.Colour.C_666666.AndroidColor });
			rl.AddView(noDataImageView);

			TextView noDataWarning = new TextView(context);
			noDataWarning.SetTextColor(SharedCode.Colour.C_666666.AndroidColor);
			noDataWarning.SetTextSize(Android.Util.ComplexUnitType.Dip, 16);
			noDataWarning.SetText(SharedCode.U.P01162);
			lp = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
			// Placed below the icon and stretched across the card, with 10 dp side margins, so the
			// text wraps and stays centred.
			lp.AddRule(LayoutRules.Below, noDataImageView.Id);
			lp.AddRule(LayoutRules.AlignParentBottom);
			lp.AddRule(LayoutRules.AlignParentStart);
			lp.AddRule(LayoutRules.AlignParentEnd);
			lp.SetMargins(SharedCode.Tools.ConvertDpToPixel(10), 0, SharedCode.Tools.ConvertDpToPixel(10), 0);
			noDataWarning.LayoutParameters = lp;
			noDataWarning.Gravity = GravityFlags.CenterHorizontal;
			noDataWarning.TextAlignment = TextAlignment.Center;
			rl.AddView(noDataWarning);

			root.AddView(rl);
			this.AddView(root);

			// Only the card responds to taps; the message above it does not.
			rl.Click += (s, e) => { click.Invoke(); };
		}
	}
}
