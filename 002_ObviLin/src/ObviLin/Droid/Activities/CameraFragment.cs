using System;
using Android.App;
using SharedCode;

namespace ObviLin.Droid.Activities
{	
	/// <summary>
	/// Handles the camera-permission answer. A denial offers to open system settings, and the other
	/// action does nothing.
	/// </summary>
	class CameraFragmentPermissionResultCallback : Java.Lang.Object, AndroidX.Activity.Result.IActivityResultCallback
	{
		public void OnActivityResult(Java.Lang.Object p0)
		{
			// The answer arrives as a boxed Java boolean, so it is unboxed before the test.
			if (!(bool)p0)
			{
				SharedCode.Popup.Alert2(SharedCode.Lang.Text(Resource.String.m_434), SharedCode.Popup.AlertAction(SharedCode.Lang.Text(Resource.String.m_253), () =>
				{
					SharedCode.Tools.GoToSystemSettings();
				}), SharedCode.Popup.AlertAction(SharedCode.Lang.Text(Resource.String.m_142), () =>
				{

				}, null, SharedCode.ActionStyle.Destructive), "", false);
			}
		}
	}
	

	/// <summary>
	/// Passes a picked item's URI to the fragment only when the picker returned Ok with data.
	/// Cancellations are ignored.
	/// </summary>
	class CameraFragmentSelectPictureResultCallback : Java.Lang.Object, AndroidX.Activity.Result.IActivityResultCallback
	{
		readonly CameraFragment fpage;
		public CameraFragmentSelectPictureResultCallback(CameraFragment fpage)
		{
			this.fpage = fpage;
		}

		public void OnActivityResult(Java.Lang.Object p0)
		{
			AndroidX.Activity.Result.ActivityResult result = (AndroidX.Activity.Result.ActivityResult)p0;
			if (result.ResultCode == (int)Result.Ok && result.Data != null)
			{
				fpage.SelectPicture(result.Data.Data);
			}
		}
	}
}
