/*
 * Launcher activity that immediately forwards to LoginPage. Because of NoHistory it is dropped
 * from the back stack once the user leaves it, so pressing back from the next screen does not
 * return here.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Widget;
using Android.Views;
using AndroidX.AppCompat.App;
using AndroidX.RecyclerView.Widget;
using AndroidX.CardView.Widget;
using SharedCode.Controller;
using Android.Graphics;
using ObviLin.Droid.Common;
using ObviLin.Droid.Controls;
using Xamarin.Essentials;
using SharedCode;
using Android.Media;
using Newtonsoft.Json;
using Android.Content.Res;
using AndroidX.ViewPager2.Widget;
using Google.Android.Material.Tabs;
using AndroidX.Core.Widget;
using Java.Security;
using SharedCode.Entity;
using System.Threading.Tasks;
using Android.Net;

namespace ObviLin.Droid.Activities
{
    [Activity(Theme = "@style/AppTheme.Splash", MainLauncher = true, NoHistory = true, ConfigurationChanges = Android.Content.PM.ConfigChanges.ScreenSize | ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait)]
    public class SplashActivity : AppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        protected override void OnResume()
        {
            base.OnResume();

            // The start is queued on a Task instead of being called inline; because it sits in
            // OnResume, every resume of this activity starts LoginPage again.
            var task = new Task(() =>
            {
                this.StartActivity(new Intent(this, typeof(LoginPage)));
            });
            task.Start();
        }

        /// <summary>
        /// The empty override ignores the back button while the splash is showing.
        /// </summary>
        public override void OnBackPressed()
        {
        }
    }
}
