using Android.App;
using Android.Content.PM;
using Android.OS;
using ObviLin.Droid.Controls;
using SharedCode;

namespace ObviLin.Droid.Activities
{
    /// <summary>
    /// About screen opened from the app version row in Settings: the version name the package
    /// reports, the device, the server this account uses and the device ID that diagnostic
    /// uploads are filed under.
    /// </summary>
    [Activity(Label = "@string/m_924", Theme = "@style/AppTheme", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize, ScreenOrientation = ScreenOrientation.Portrait)]
    class VersionPage : CommonLinearLayoutActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            this.SetTitle(Resource.String.m_924);

            layout.AddView(ViewItem.GenerateItem(this, Lang.Text(Resource.String.m_924), Tools.GetAppVersion(), 1, false));
            layout.AddView(ViewItem.GenerateItem(this, Lang.Text(Resource.String.version_device), Tools.GetDeviceType()));
            layout.AddView(ViewItem.GenerateItem(this, Lang.Text(Resource.String.version_server), Session.WebServer));
            layout.AddView(ViewItem.GenerateItem(this, Lang.Text(Resource.String.version_device_id), Tools.GetDeviceUUID()));
        }
    }
}
