/*
 * Hosts CameraFragment full screen in portrait. It reads the upload target and user from the
 * intent extras, places the fragment in a black container, and returns the uploaded file id to the
 * caller.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Gms.Tasks;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using AndroidX.Fragment.App;
using AndroidX.Lifecycle;
using Java.IO;
using Java.Util;
using Java.Util.Concurrent;
using Xamarin.Essentials;
using SharedCode;

namespace ObviLin.Droid.Activities
{
	[Activity(Theme = "@style/AppTheme.Fullscreen", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize, ScreenOrientation = ScreenOrientation.Portrait)]
	class CameraPage : CommonActivity
	{
		public bool uploadToExpense = false;
		public long expenseId = 0;
		public long userId = 0;

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			uploadToExpense = this.Intent.GetBooleanExtra(KEY_UpdateToExpense, false);
			expenseId = this.Intent.GetLongExtra(KEY_ExpenseID, 0);
			// userId falls back to the session's user when the caller passes none.
			userId = this.Intent.GetLongExtra(KEY_UserID, Session.UserID);

			FrameLayout cameraView = new FrameLayout(this);
			cameraView.Id = View.GenerateViewId();
			RelativeLayout.LayoutParams parentParams = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.MatchParent);
			cameraView.LayoutParameters = parentParams;
			cameraView.SetBackgroundColor(Color.Black);
			// Elevation 1 raises the container above sibling views in rootLayout that have none.
			cameraView.Elevation = 1;
			rootLayout.AddView(cameraView);

			// On recreation the fragment manager restores the fragment itself, so adding it again
			// would stack a second copy.
			if (savedInstanceState == null)
				SupportFragmentManager.BeginTransaction().Replace(cameraView.Id, CameraFragment.NewInstance(this)).Commit();
		}

		/// <summary>
		/// Called by CameraFragment after a successful upload; the caller reads the id under KEY_ID
		/// with Result.Ok.
		/// </summary>
		public void Finish(string fileId)
		{
			Intent data = new Intent();
			data.PutExtra(CommonActivity.KEY_ID, fileId);
			SetResult(Result.Ok, data);
			Finish();
		}
	}
}
