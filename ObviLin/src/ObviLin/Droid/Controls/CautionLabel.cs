/*
 * Provides a warning banner that its screen fills with plain or styled text through Show and
 * removes again with Hide. The click handler reads the callback field at tap time, so a callback
 * assigned after construction is also used.
 */
using System;
using Android.Content;
using Android.Text;
using Android.Views;
using Android.Widget;
using SharedCode;

namespace ObviLin.Droid.Controls
{
	/// <summary>
	/// Yellow warning banner. It starts hidden and takes no space until Show; a tap runs callback
	/// when one is set.
	/// </summary>
	class CautionLabel : RelativeLayout
	{
		public Action callback;
		TextView label;

		public CautionLabel(Context context, Action callback = null) : base(context)
		{
			this.callback = callback;
			// A generated ID lets sibling views in a RelativeLayout be placed relative to the
			// banner.
			Id = View.GenerateViewId();
			Visibility = ViewStates.Gone;
			SetBackgroundColor(Colour.C_FEDB72.AndroidColor);

			var padding = Tools.ConvertDpToPixel(10);
			label = new TextView(context);
			label.SetTextColor(Colour.C_2B2B2B.AndroidColor);
			label.SetTextSize(Android.Util.ComplexUnitType.Sp, 14);
			label.SetPadding(padding, padding, padding, padding);
			label.LayoutParameters = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
			AddView(label);

			Click += (s, e) =>
			{
				this.callback?.Invoke();
			};
		}

		public void Show(string text)
		{
			label.Text = text;
			Visibility = ViewStates.Visible;
		}

		public void Show(SpannableString text)
		{
			// TextFormatted keeps the spans of the given string, such as colours and sizes.
			label.TextFormatted = text;
			Visibility = ViewStates.Visible;
		}

		public void Hide()
		{
			Visibility = ViewStates.Gone;
		}
	}
}
