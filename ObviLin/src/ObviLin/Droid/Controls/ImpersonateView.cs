/*
 * Floating green badge with a white person icon and a column holding a label, Session.UserName and
 * Session.UserEmail, which are read once in the constructor. A tap toggles lite mode, which hides
 * the column and makes the background 60% opaque. The mode is kept in Session.ImpersonateModeLite,
 * so each new instance starts in the stored mode. A long press opens a confirmation popup whose
 * destructive action calls UserController.EndImpersonation.
 */
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Graphics.Drawable;
using ObviLin.Droid.Common;
using SharedCode;
using SharedCode.Controller;

namespace ObviLin.Droid.Controls
{
	class ImpersonateView : RelativeLayout
	{
		LinearLayout linear;
		static bool liteMode;

		public ImpersonateView(Context context) : base(context)
		{
			var margin = Tools.ConvertDpToPixel(10);
			var imageSize = Tools.ConvertDpToPixel(40);
			var image = new ImageView(context);
			// The generated Id lets the text column be positioned with EndOf.
			image.Id = View.GenerateViewId();
			image.SetImageResource(Resource.Drawable.icon_person_profile);
			image.ImageTintList = PTools.GetColorStateList(Color.White);
			var imageParams = new RelativeLayout.LayoutParams(imageSize, imageSize);
			imageParams.AddRule(LayoutRules.AlignParentStart);
			imageParams.AddRule(LayoutRules.CenterVertical);
			imageParams.SetMargins(margin, margin, margin, margin);
			image.LayoutParameters = imageParams;
			this.AddView(image);
			
			linear = new LinearLayout(context);
			linear.Orientation = Orientation.Vertical;
			var linearParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
			linearParams.AddRule(LayoutRules.EndOf, image.Id);
			// The left margin is 0 because the image already has a right margin.
			linearParams.SetMargins(0, margin, margin, margin);
			linear.LayoutParameters = linearParams;
			this.AddView(linear);

			var label = new TextView(context);
			label.SetText(Resource.String.ProxyOperation);
			label.SetTextSize(Android.Util.ComplexUnitType.Sp, 16);
			label.SetTextColor(Color.White);
			label.SetSingleLine(true);
			linear.AddView(label);
			
			var userName = new TextView(context);
			userName.Text = Session.UserName;
			userName.SetTextSize(Android.Util.ComplexUnitType.Sp, 16);
			userName.SetTextColor(Color.White);
			userName.SetSingleLine(true);
			linear.AddView(userName);
			
			var emailAddress = new TextView(context);
			emailAddress.Text = Session.UserEmail;
			emailAddress.SetTextSize(Android.Util.ComplexUnitType.Sp, 16);
			emailAddress.SetTextColor(Color.White);
			emailAddress.SetSingleLine(true);
			linear.AddView(emailAddress);

			Background = PTools.GetRoundCornerBackground(Colour.C_3BC658.AndroidColor, 4);
			base.Click += (s, e) =>
			{
				Toggle();
			};

			base.LongClick += (s, e) =>
			{
				// Impersonation ends only if the destructive action in the popup is chosen.
				Popup.Alert2(Resource.String.EndProxyOperationConfirm,
					Popup.AlertAction(Resource.String.EndProxyOperation, () =>
					{
						var UserController = new UserController();
						UserController.EndImpersonation();
					}, ActionStyle.Destructive), null, 0, true);
			};

			// The high elevation draws the badge above siblings with lower elevation in the same
			// parent.
			Elevation = 100f;

			// The stored mode is applied last, after the full-mode setup, overriding its
			// visibility and background.
			if (Session.ImpersonateModeLite)
			{
				linear.Visibility = ViewStates.Gone;
				Background = PTools.GetRoundCornerBackground(Colour.C_3BC658.Alpha(0.6f).AndroidColor, 4);
			}
		}


		/// <summary>
		/// Toggle flips the Session flag, and each branch sets the column visibility and background
		/// to match the new mode.
		/// </summary>
		public void Toggle()
		{
			if (Session.ImpersonateModeLite)
			{
				linear.Visibility = ViewStates.Visible;
				Session.ImpersonateModeLite = false;
				Background = PTools.GetRoundCornerBackground(Colour.C_3BC658.AndroidColor, 4);
			}
			else
			{
				linear.Visibility = ViewStates.Gone;
				Session.ImpersonateModeLite = true;
				Background = PTools.GetRoundCornerBackground(Colour.C_3BC658.Alpha(0.6f).AndroidColor, 4);
			}
		}
	}
}
