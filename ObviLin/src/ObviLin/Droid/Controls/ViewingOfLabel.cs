/*
 * Builds a light grey banner with a tinted person icon at its start and a text label beside it.
 * Show replaces the text and makes the banner visible at once, with no fade. Hide collapses it
 * again.
 */
using System;
using Android.Content;
using Android.Views;
using Android.Widget;
using ObviLin.Droid.Common;
using SharedCode;

namespace ObviLin.Droid.Controls
{
	/// <summary>
	/// Banner naming the user whose data the page shows. It starts hidden; a tap runs the callback,
	/// which lets the user pick another person.
	/// </summary>
	class ViewingOfLabel : RelativeLayout
	{
		/// <summary>
		/// Kept as a field so Show can replace the text after construction.
		/// </summary>
		TextView label;

		public ViewingOfLabel(Context context, Action callback) : base(context)
		{
			Id = View.GenerateViewId();
			// Gone rather than Invisible, so a hidden banner takes up no space in its parent's
			// layout.
			Visibility = ViewStates.Gone;
			SetBackgroundColor(Colour.C_F5F5F5.AndroidColor);

			var margin = Tools.ConvertDpToPixel(10);
			var imageSize = Tools.ConvertDpToPixel(20);
			var image = new ImageView(context);
			// The image needs its own id because the label's EndOf rule refers to it; without one
			// the label would not be placed after the icon.
			image.Id = View.GenerateViewId();
			image.SetImageResource(Resource.Drawable.icon_person_profile);
			image.ImageTintList = PTools.GetColorStateList(Colour.C_585D66.AndroidColor);
			var imageParams = new RelativeLayout.LayoutParams(imageSize, imageSize);
			imageParams.AddRule(LayoutRules.AlignParentStart);
			imageParams.AddRule(LayoutRules.CenterVertical);
			// There is no end margin, because the label's 10 dp padding already provides the gap
			// between icon and text.
			imageParams.SetMargins(margin, margin, 0, margin);
			image.LayoutParameters = imageParams;
			AddView(image);

			label = new TextView(context);
			label.SetTextColor(Colour.C_2B2B2B.AndroidColor);
			label.SetTextSize(Android.Util.ComplexUnitType.Sp, 14);
			label.SetPadding(margin, margin, margin, margin);
			// The label fills the width left after the icon, and its wrapped height plus padding
			// sets the banner's height.
			var labelParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
			labelParams.AddRule(LayoutRules.EndOf, image.Id);
			labelParams.AddRule(LayoutRules.CenterVertical);
			label.LayoutParameters = labelParams;
			AddView(label);

			Click += (s, e) =>
			{
				callback?.Invoke();
			};
		}

		/// <summary>
		/// Calling Show again while the banner is visible only updates the text.
		/// </summary>
		public void Show(string text)
		{
			label.Text = text;
			Visibility = ViewStates.Visible;
		}

		public void Hide()
		{
			Visibility = ViewStates.Gone;
		}
	}
}
