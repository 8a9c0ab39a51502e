/*
 * Static helpers shared by the Android screens and services. They cover constant ids, permission
 * checks and a browser launcher. They also map a transaction icon enum to a drawable resource,
 * load asset bitmaps, and build solid, rounded, outlined and ripple backgrounds. The ripple
 * builders reuse GetRoundCornerBackground for their content layer. The class holds no state beyond
 * its readonly constants.
 */
using System;
using Android;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using SharedCode;

namespace ObviLin.Droid.Common
{
	public static class PTools
	{
		/// <summary>
		/// Action of the broadcast that LocationJobService sends from OnStopJob.
		/// </summary>
		public static readonly string RESTART_INTENT = "obvilin.restarter";
		public static readonly string CHANNEL_ID = "obvilin.com.channel";
		/// <summary>
		/// Also used by LocationJobService.Schedule as the job id.
		/// </summary>
		public static readonly int NOTIFICATION_ID = 1337;

		public static bool HasPushNotificationPermission(Android.Content.Context context)
		{
			// Reads the app-level notification switch and gives false if no manager is obtained.
			return NotificationManagerCompat.From(context)?.AreNotificationsEnabled() ?? false;
		}

		public static void OpenURL(Android.Content.Context context, string link)
		{
			try
			{
				// The returned task is not awaited, so the catch only sees exceptions thrown
				// before the call returns its task.
				Xamarin.Essentials.Browser.OpenAsync(link, Xamarin.Essentials.BrowserLaunchMode.SystemPreferred);
			}
			catch (Exception ex)
			{
				Popup.Alert(ex.Message);
			}
		}

		public static int GetCCImageID(TransactionTemplateIconEnum? t, int plaidResId)
		{
			// A null icon gives the generic transaction icon, and a listed value maps to its own
			// drawable. Any other value falls through to the generic credit card image.
			if(t != null)
			{
				if (t == TransactionTemplateIconEnum.AMEX) return Resource.Drawable.AMEX;
				if (t == TransactionTemplateIconEnum.VISA) return Resource.Drawable.VISA;
				if (t == TransactionTemplateIconEnum.MASTERCARD) return Resource.Drawable.MASTERCARD;
				if (t == TransactionTemplateIconEnum.DISCOVER) return Resource.Drawable.DISCOVER;
				if (t == TransactionTemplateIconEnum.DINERS) return Resource.Drawable.DINERS;
				if (t == TransactionTemplateIconEnum.JCB) return Resource.Drawable.JCB;
				if (t == TransactionTemplateIconEnum.HSBC) return Resource.Drawable.HSBC;
				// A positive plaidResId overrides the default Plaid image; zero or negative keeps
				// the default.
				if (t == TransactionTemplateIconEnum.Plaid) return plaidResId <= 0 ? Resource.Drawable.PLAID : plaidResId;
				if (t == TransactionTemplateIconEnum.Keybank) return Resource.Drawable.Keybank;
				if (t == TransactionTemplateIconEnum.AMEX2) return Resource.Drawable.AMEX2;
				if (t == TransactionTemplateIconEnum.VISA2) return Resource.Drawable.VISA2;
				if (t == TransactionTemplateIconEnum.Mastercard2) return Resource.Drawable.Mastercard2;
				if (t == TransactionTemplateIconEnum.Discover2) return Resource.Drawable.Discover2;
				if (t == TransactionTemplateIconEnum.DinersClub2) return Resource.Drawable.DinersClub2;
				if (t == TransactionTemplateIconEnum.JCB2) return Resource.Drawable.JCB2;
				if (t == TransactionTemplateIconEnum.HSBC2) return Resource.Drawable.HSBC2;
				if (t == TransactionTemplateIconEnum.Keybank2) return Resource.Drawable.Keybank2;
				if (t == TransactionTemplateIconEnum.CreditCard2) return Resource.Drawable.CreditCard2;
				if (t == TransactionTemplateIconEnum.CreditCard3) return Resource.Drawable.CreditCard3;
				if (t == TransactionTemplateIconEnum.CreditCard4) return Resource.Drawable.CreditCard4;
				if (t == TransactionTemplateIconEnum.CreditCard5) return Resource.Drawable.CreditCard5;
				if (t == TransactionTemplateIconEnum.CreditCard6) return Resource.Drawable.CreditCard6;
				if (t == TransactionTemplateIconEnum.CreditCard7) return Resource.Drawable.CreditCard7;
				if (t == TransactionTemplateIconEnum.AmerisBank) return Resource.Drawable.AmerisBank;
				if (t == TransactionTemplateIconEnum.AmerisBank2) return Resource.Drawable.AmerisBank2;
				if (t == TransactionTemplateIconEnum.BankofAmerica) return Resource.Drawable.BankofAmerica;
				if (t == TransactionTemplateIconEnum.BankofAmerica2) return Resource.Drawable.BankofAmerica2;
				if (t == TransactionTemplateIconEnum.Barclays) return Resource.Drawable.Barclays;
				if (t == TransactionTemplateIconEnum.Barclays2) return Resource.Drawable.Barclays2;
				if (t == TransactionTemplateIconEnum.CentralBank) return Resource.Drawable.CentralBank;
				if (t == TransactionTemplateIconEnum.CentralBank2) return Resource.Drawable.CentralBank2;
				if (t == TransactionTemplateIconEnum.Chase) return Resource.Drawable.Chase;
				if (t == TransactionTemplateIconEnum.Chase2) return Resource.Drawable.Chase2;
				if (t == TransactionTemplateIconEnum.Citibank) return Resource.Drawable.Citibank;
				if (t == TransactionTemplateIconEnum.Citibank2) return Resource.Drawable.Citibank2;
				if (t == TransactionTemplateIconEnum.ObviLin) return Resource.Drawable.ObviLin;
				if (t == TransactionTemplateIconEnum.ObviLin2) return Resource.Drawable.ObviLin2;
				if (t == TransactionTemplateIconEnum.FirstHorizon) return Resource.Drawable.FirstHorizon;
				if (t == TransactionTemplateIconEnum.FirstHorizon2) return Resource.Drawable.FirstHorizon2;
				if (t == TransactionTemplateIconEnum.WellsFargo) return Resource.Drawable.WellsFargo;
				if (t == TransactionTemplateIconEnum.WellsFargo2) return Resource.Drawable.WellsFargo2;
				if (t == TransactionTemplateIconEnum.Jefferson) return Resource.Drawable.Jefferson;
				if (t == TransactionTemplateIconEnum.Jefferson2) return Resource.Drawable.Jefferson2;
				if (t == TransactionTemplateIconEnum.CPX) return Resource.Drawable.CPX;
				if (t == TransactionTemplateIconEnum.CPX2) return Resource.Drawable.CPX2;
				return Resource.Drawable.credit_card;
			}
			else return Resource.Drawable.transaction_icon;
		}

		public static Bitmap GetAssets(string path)
		{
			// The path is relative to the app's assets folder.
			System.IO.Stream istr = Android.App.Application.Context.Assets.Open(path);
			return BitmapFactory.DecodeStream(istr);
		}

		public static bool HasAlwaysPermission(Context context)
		{
			bool hasAlwaysPermission = false;
			// Fine location is needed in every case. From Android 10 on, background location and
			// activity recognition must also be granted; on older versions fine location alone
			// counts as always-on.
			if (ContextCompat.CheckSelfPermission(context, Manifest.Permission.AccessFineLocation) == Permission.Granted)
			{
				if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.Q)
				{
					if (ContextCompat.CheckSelfPermission(context, Manifest.Permission.AccessBackgroundLocation) == Permission.Granted
						&& ContextCompat.CheckSelfPermission(context, Manifest.Permission.ActivityRecognition) == Permission.Granted)
					{
						hasAlwaysPermission = true;
					}
				}
				else
				{
					hasAlwaysPermission = true;
				}
			}

			return hasAlwaysPermission;
		}

		public static ColorStateList GetColorStateList(Android.Graphics.Color color)
		{
			// One empty state set matches every view state, so the list yields this one color
			// whatever the state.
			return new ColorStateList(new int[][] {
				new int[] {}
			}, new int[] { color });
		}

		public static GradientDrawable GetRoundCornerBackground(Android.Graphics.Color color, int radius = 4)
		{
			// The same start and end color gives a solid fill, and the radius is taken in dp and
			// converted to pixels.
			GradientDrawable bg = new GradientDrawable(GradientDrawable.Orientation.TopBottom, new int[] { color, color });
			bg.SetCornerRadius((float)Tools.ConvertDpToPixel(radius));
			return bg;
		}

		public static GradientDrawable GetRoundCornerBackground(Android.Graphics.Color color, Android.Graphics.Color strokeColor, int radius = 4)
		{
			GradientDrawable bg = new GradientDrawable(GradientDrawable.Orientation.TopBottom, new int[] { color, color });
			bg.SetCornerRadius((float)Tools.ConvertDpToPixel(radius));
			// The outline is 1 dp wide.
			bg.SetStroke(Tools.ConvertDpToPixel(1), strokeColor);
			return bg;
		}

		public static RippleDrawable GetRippleBackground(Android.Graphics.Color bgColor, Android.Graphics.Color rippleColor, int radius = 4)
		{
			var rounded = GetRoundCornerBackground(bgColor, radius) as GradientDrawable;
			// The ripple color applies in every state, and with a null mask the ripple is bounded
			// by the rounded content layer.
			RippleDrawable ripple = new RippleDrawable(new ColorStateList(new int[][] {
				new int[] {}
			}, new int[] { rippleColor }), rounded, null);
			return ripple;
		}

		public static RippleDrawable GetRippleBackground(Android.Graphics.Color bgColor, Android.Graphics.Color rippleColor, int strokeWidth, Android.Graphics.Color strokeColor, int radius = 4)
		{
			var rounded = GetRoundCornerBackground(bgColor, radius) as GradientDrawable;
			// Unlike the radius, strokeWidth is used as given in pixels and is not converted from
			// dp.
			rounded.SetStroke(strokeWidth, new ColorStateList(new int[][] {
				new int[] {}
			}, new int[] { strokeColor }));
			RippleDrawable ripple = new RippleDrawable(new ColorStateList(new int[][] {
				new int[] {}
			}, new int[] { rippleColor }), rounded, null);
			return ripple;
		}
	}
}
