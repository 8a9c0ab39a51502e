/*
 * A TextView for empty-state messages: grey, centred text from a string resource, with 10 dp side
 * padding.
 */
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

using AlertDialog = Android.App.AlertDialog;

namespace ObviLin.Droid.Controls
{
	class BackgroundViewNoData : TextView
    {
		public BackgroundViewNoData(Context context, int textId) : base(context)
		{
			SetText(textId);
			SetTextColor(SharedCode.Colour.C_585D66.AndroidColor);
			TextAlignment = TextAlignment.Center;
			var padding = SharedCode.Tools.ConvertDpToPixel(10);
			SetPadding(padding, 0, padding, 0);
			RelativeLayout.LayoutParams p1 = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
			p1.AddRule(LayoutRules.CenterInParent);
		}
	}
}
