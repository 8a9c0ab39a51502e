/*
 * Base Android activity that keeps screens in portrait and applies the session's chosen language
 * whenever it differs from the device language. AttachBaseContext wraps the incoming context with
 * that locale before the activity uses it. ApplyOverrideConfiguration sets the same locale again,
 * but only on SDK levels 21 to 25. Finish records the previous context through MainApplication
 * before the activity closes.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Java.Lang;
using SharedCode;

namespace ObviLin.Droid
{
    class BaseActivity : AndroidX.AppCompat.App.AppCompatActivity
    {
		protected override void OnCreate(Bundle savedInstanceState)
		{
			RequestedOrientation = ScreenOrientation.Portrait;
			base.OnCreate(savedInstanceState);
			Xamarin.Essentials.Platform.Init(this, savedInstanceState);
		}

        protected override void AttachBaseContext(Context @base)
        {
			base.AttachBaseContext(UpdateBaseContextLocale(@base));
		}

		public override void ApplyOverrideConfiguration(Configuration overrideConfiguration)
		{
			// Only SDK 21 to 25 reach the body. Inside it, the N check splits that range: 24 and
			// 25 use SetLocale, while 21 to 23 assign the Locale property.
			if ((int)Android.OS.Build.VERSION.SdkInt >= 21 &&
				(int)Android.OS.Build.VERSION.SdkInt <= 25 &&
                !string.IsNullOrEmpty(Session.LanguageID) &&
                Session.LanguageID != Lang.GetDeviceLanguageID())
            {
				if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.N)
				{
					overrideConfiguration.SetLocale(Lang.GetCurrentLocale());
				}
				else
				{
					overrideConfiguration.Locale = Lang.GetCurrentLocale();
				}
			}
			base.ApplyOverrideConfiguration(overrideConfiguration);
		}

		private Context UpdateBaseContextLocale(Context context)
		{
			if (!string.IsNullOrEmpty(Session.LanguageID) &&
                Session.LanguageID != Lang.GetDeviceLanguageID())
            {
				// On N and later, a new configuration context is built and returned. Before N, the
				// existing resources are updated in place and the original context is returned.
				if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.N)
				{
					var config = context.Resources.Configuration;
					config.SetLocale(Lang.GetCurrentLocale());
					return context.CreateConfigurationContext(config);
				}
				else
				{
					var resources = context.Resources;
					var config = resources.Configuration;
					config.Locale = Lang.GetCurrentLocale();
					resources.UpdateConfiguration(config, resources.DisplayMetrics);
				}
				return context;
			}
			return context;
		}

		public override void Finish()
		{
			MainApplication.SetLastPreviousContext();
			base.Finish();
		}
	}
}
