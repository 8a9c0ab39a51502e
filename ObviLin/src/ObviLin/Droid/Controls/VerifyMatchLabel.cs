using System;
using Android.Content;
using Android.Views;
using Android.Widget;
using SharedCode;

namespace ObviLin.Droid.Controls
{
	/// <summary>
	/// Green banner with the number of possible matches, in the colours of VerifyMatchButton. It
	/// starts hidden; a tap runs the callback, which opens the match page.
	/// </summary>
	class VerifyMatchLabel : RelativeLayout
	{
		TextView label;

		public VerifyMatchLabel(Context context, Action callback) : base(context)
		{
			Id = View.GenerateViewId();
			Visibility = ViewStates.Gone;
			SetBackgroundColor(Colour.C_D5FFBF.AndroidColor);

			var margin = Tools.ConvertDpToPixel(10);
			var imageSize = Tools.ConvertDpToPixel(20);
			var image = new ImageView(context);
			image.Id = View.GenerateViewId();
			image.SetImageResource(Resource.Drawable.radar);
			image.SetScaleType(ImageView.ScaleType.FitXy);
			var imageParams = new RelativeLayout.LayoutParams(imageSize, imageSize);
			imageParams.AddRule(LayoutRules.AlignParentStart);
			imageParams.AddRule(LayoutRules.CenterVertical);
			imageParams.SetMargins(margin, margin, 0, margin);
			image.LayoutParameters = imageParams;
			AddView(image);

			label = new TextView(context);
			label.SetTextColor(Colour.C_2B2B2B.AndroidColor);
			label.SetTextSize(Android.Util.ComplexUnitType.Sp, 14);
			label.SetPadding(margin, margin, margin, margin);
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
		/// A count of 0 hides the banner. With animate, a hidden banner fades in.
		/// </summary>
		public void Show(int count, bool animate)
		{
			if (count <= 0)
			{
				Hide();
				return;
			}
			label.Text = count == 1 ? Lang.Text(Resource.String.verify_match_count_one) : Lang.Text(Resource.String.verify_match_count, count);
			if (animate && Visibility != ViewStates.Visible)
			{
				Alpha = 0f;
				Visibility = ViewStates.Visible;
				Animate().Alpha(1f).SetDuration(300).Start();
			}
			else
			{
				Visibility = ViewStates.Visible;
			}
		}

		public void Hide()
		{
			Visibility = ViewStates.Gone;
		}
	}
}
