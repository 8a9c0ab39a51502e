/*
 * Hosts the app's main tabs: a bottom navigation bar with four tab items around a disabled middle
 * slot, a raised camera button over that slot, and a frame above the bar where the tab fragments
 * appear. OnCreate builds the views, creates the expense manager page and selects its tab,
 * schedules the location job, then builds the other three pages on a background task. The
 * selection listener waits on that task, refreshes a page that is already attached, and hands it
 * to ShowFragment. ShowFragment hides the previous fragment and adds or shows the new one, so each
 * page keeps its state between tabs.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Widget;
using ObviLin.Droid.Controls;
using Google.Android.Material.BottomNavigation;
using Google.Android.Material.Navigation;
using SharedCode;
using SharedCode.Controller;
using SharedCode.Entity;

namespace ObviLin.Droid.Activities
{
    [Activity(Theme = "@style/AppTheme.MainPage", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize, ScreenOrientation = ScreenOrientation.Portrait)]
    class MainPage : CommonActivity, NavigationBarView.IOnItemSelectedListener
    {
        FrameLayout frameLayout;

        /// <summary>
        /// IDs are generated per instance; the listener matches tapped items against them.
        /// </summary>
        int btnDashboardId = View.GenerateViewId();
        int btnExpenseManagerdId = View.GenerateViewId();
        int btnDriveId = View.GenerateViewId();
        int btnSettingsId = View.GenerateViewId();

        DashboardPage dashboardPage;
        ExpenseManagerPage expenseManagerPage;
        DrivePage drivePage;
        SettingsPage settingsPage;
        /// <summary>
        /// Set at the end of OnCreate, after the first tab is selected, and null until then.
        /// </summary>
        Task pagesTask;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            var bottomNav = new BottomNavigationView(this);
            bottomNav.Id = View.GenerateViewId();
            var layoutParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, Tools.ConvertDpToPixel(56f));
            layoutParams.AddRule(LayoutRules.AlignParentBottom);
            bottomNav.LayoutParameters = layoutParams;

            bottomNav.SetBackgroundColor(Colour.C_3D434C.AndroidColor);

            bottomNav.LabelVisibilityMode = LabelVisibilityMode.LabelVisibilityLabeled;

            var dashboardItem = bottomNav.Menu.Add(0, btnDashboardId, 0, Resource.String.m_includes_30).SetIcon(Resource.Drawable.bot_nav_dashboard);
            dashboardItem.SetShowAsActionFlags(ShowAsAction.Always | ShowAsAction.WithText);

            var expManItem = bottomNav.Menu.Add(0, btnExpenseManagerdId, 1, Resource.String.m_414).SetIcon(Resource.Drawable.bot_nav_expense);
            expManItem.SetShowAsActionFlags(ShowAsAction.Always | ShowAsAction.WithText);

            // A disabled, untitled item at order 2 keeps the centre slot free for the camera
            // button.
            var blankItem = bottomNav.Menu.Add(0, View.GenerateViewId(), 2, null);
            blankItem.SetEnabled(false);

            var driveItem = bottomNav.Menu.Add(0, btnDriveId, 3, Resource.String.m_524).SetIcon(Resource.Drawable.bot_nav_drive);
            driveItem.SetShowAsActionFlags(ShowAsAction.Always | ShowAsAction.WithText);

            var settingsItem = bottomNav.Menu.Add(0, btnSettingsId, 4, Resource.String.m_354).SetIcon(Resource.Drawable.bot_nav_settings);
            settingsItem.SetShowAsActionFlags(ShowAsAction.Always | ShowAsAction.WithText);

            // A ColorStateList uses the first state set that matches: checked items get blue, and
            // the empty set matches every other item, giving white. With the rows swapped, every
            // item would be white.
            var states = new int[][]
            {
                new int[]{ Android.Resource.Attribute.StateChecked },
                new int[0]
            };
            var colors = new int[]
            {
                Colour.C_5CBDFF.AndroidColor,
                Colour.White.AndroidColor
            };
            var csl = new ColorStateList(states, colors);
            bottomNav.ItemIconTintList = csl;
            bottomNav.ItemTextColor = csl;

            // Elevations of 1 for the frame, 2 for the bar and 3 for the camera make the camera
            // draw over the bar.
            bottomNav.Elevation = 2f;
            bottomNav.SetOnItemSelectedListener(this);
            rootLayout.AddView(bottomNav);

            var imgCamera = new ImageView(this);
            layoutParams = new RelativeLayout.LayoutParams(Tools.ConvertDpToPixel(70f), Tools.ConvertDpToPixel(70f));
            layoutParams.AddRule(LayoutRules.CenterHorizontal);
            layoutParams.AddRule(LayoutRules.AlignTop, bottomNav.Id);
            // The negative top margin lifts the 70 dp button 21 dp above the bar's top edge.
            layoutParams.TopMargin = Tools.ConvertDpToPixel(-21f);
            imgCamera.LayoutParameters = layoutParams;
            imgCamera.Elevation = 3f;
            imgCamera.SetPadding(Dp6, Dp6, Dp6, Dp6);
            imgCamera.SetImageResource(Resource.Drawable.btn_camera);
            imgCamera.Background = Common.PTools.GetRippleBackground(Colour.C_3D434C.AndroidColor, Colour.C_666666.AndroidColor, 35);
            rootLayout.AddView(imgCamera);
            imgCamera.Click += (s, e) =>
            {
                StartActivity(new Intent(Android.App.Application.Context, typeof(CameraPage)));
            };

            frameLayout = new FrameLayout(this);
            frameLayout.Id = View.GenerateViewId();
            layoutParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            layoutParams.AddRule(LayoutRules.AlignParentTop);
            // The fragment frame stretches from the top down to the bar's top edge.
            layoutParams.AddRule(LayoutRules.Above, bottomNav.Id);
            frameLayout.LayoutParameters = layoutParams;
            frameLayout.SetBackgroundColor(Color.Red);
            frameLayout.Elevation = 1f;
            rootLayout.AddView(frameLayout);

            // Built on the UI thread before selecting its tab, because the listener uses it
            // straight away; pagesTask is still null then, so the Wait in the listener is skipped.
            expenseManagerPage = new ExpenseManagerPage();
            bottomNav.SelectedItemId = btnExpenseManagerdId;

            // Drive detection records in the background while it is on (the service stops
            // itself when it is off).
            Common.LocationJobService.Schedule(this);

            // The other pages are built off the UI thread. The handler below waits for this
            // task to finish before it uses any of them.
            pagesTask = Task.Run(() =>
            {
                // These three fields are assigned only inside the task, so any reader must wait on
                // pagesTask first.
                dashboardPage = new DashboardPage();
                settingsPage = new SettingsPage();
                drivePage = new DrivePage();
            });
        }

        bool NavigationBarView.IOnItemSelectedListener.OnNavigationItemSelected(IMenuItem item)
        {
            // Blocks the UI thread until background page construction ends; once the task has
            // finished it returns at once.
            pagesTask?.Wait();
            if (item.ItemId == btnDashboardId)
            {
                ShowFragment(dashboardPage);
                return true;
            }
            if (item.ItemId == btnExpenseManagerdId)
            {
                // Activity is null until a fragment has been added, so a page is refreshed only
                // when it was shown before.
                if (expenseManagerPage.Activity != null)
                    expenseManagerPage.RefreshBadge();
                ShowFragment(expenseManagerPage);
                return true;
            }
            if (item.ItemId == btnDriveId)
            {
                if (drivePage.Activity != null)
                {
                    drivePage.RefreshPage();
                    drivePage.RefreshPermissionView();
                }
                ShowFragment(drivePage);
                return true;
            }
            if (item.ItemId == btnSettingsId)
            {
                if (settingsPage.Activity != null)
                    settingsPage.Refresh();
                ShowFragment(settingsPage);
                return true;
            }
            // Any other ID returns false, so the bar does not mark that item as selected.
            return false;
        }

        /// <summary>
        /// The fragment currently shown; it is hidden, not removed, when another tab opens.
        /// </summary>
        AndroidX.Fragment.App.DialogFragment activeFragment;
        void ShowFragment(AndroidX.Fragment.App.DialogFragment fragment)
        {
            AndroidX.Fragment.App.FragmentTransaction transaction = SupportFragmentManager.BeginTransaction();
            if (activeFragment != null)
                transaction.Hide(activeFragment);
            // A fragment with no Activity has never been added, so it is added to the frame; later
            // visits only show it again.
            if (fragment.Activity == null)
                transaction.Add(frameLayout.Id, fragment, "");
            else
                transaction.Show(fragment);
            // Commit schedules the transaction rather than running it at once, while
            // activeFragment is updated right away.
            transaction.Commit();
            activeFragment = fragment;
        }

        /// <summary>
        /// The base handler is not called, so the back button does nothing on this page.
        /// </summary>
        public override void OnBackPressed()
        {
        }

    }
}
