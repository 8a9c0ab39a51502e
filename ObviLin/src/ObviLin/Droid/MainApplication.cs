using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using SharedCode.Controller;

namespace ObviLin.Droid
{
	/// <summary>
	/// The application: creates the local database tables and keeps the foreground activity, its
	/// context and its root view for SharedCode (popups, float messages, language).
	/// </summary>
	[Application]
	public class MainApplication : Application, Application.IActivityLifecycleCallbacks
	{
		public static Activity CurrenyActivity;
		public static Context CurrentContext;
		public static View CurrentView;

		/// <summary>
		/// Activities not yet finished, oldest first.
		/// </summary>
		static readonly List<Activity> activities = new List<Activity>();

		public MainApplication(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer)
		{
		}

		public override void OnCreate()
		{
			base.OnCreate();
			RegisterActivityLifecycleCallbacks(this);
			DbController.Init();
		}

		static void SetCurrent(Activity activity)
		{
			CurrenyActivity = activity;
			CurrentContext = activity;
			// Pages keep their views in rootLayout; a fragment page sets CurrentView itself.
			if (activity is CommonActivity page && page.rootLayout != null)
			{
				CurrentView = page.rootLayout;
			}
		}

		/// <summary>
		/// Called by a closing activity: the activity below it becomes the current one.
		/// </summary>
		public static void SetLastPreviousContext()
		{
			activities.Remove(CurrenyActivity);
			if (activities.Count > 0)
			{
				SetCurrent(activities[activities.Count - 1]);
			}
		}

		public void OnActivityCreated(Activity activity, Bundle savedInstanceState)
		{
			activities.Add(activity);
			SetCurrent(activity);
		}

		public void OnActivityStarted(Activity activity)
		{
			SetCurrent(activity);
		}

		public void OnActivityResumed(Activity activity)
		{
			SetCurrent(activity);
		}

		public void OnActivityPaused(Activity activity)
		{
		}

		public void OnActivityStopped(Activity activity)
		{
		}

		public void OnActivitySaveInstanceState(Activity activity, Bundle outState)
		{
		}

		public void OnActivityDestroyed(Activity activity)
		{
			activities.Remove(activity);
		}
	}
}
