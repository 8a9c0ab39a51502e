/*
 * Builds and runs the drive screen. OnCreate lays out a toolbar, a permission banner, a header and
 * a trip RecyclerView in rootLayout, wires the dropdown menu buttons, and loads trips through
 * RefreshPage while a FindDriveTrip search runs in the background. The banner's message is tracked
 * in permissionViewType: RefreshPermissionView sets it on resume and after permission results, and
 * the banner's click handler reads it. Trips come back from child pages through OnActivityResult2
 * and are acted on directly through SideAction. Both paths remove rows from the adapter or reload
 * them, using LocationController to categorise trips and rebuild the list, and call Populate once
 * the list is empty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Provider;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using AndroidX.Core.App;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using AndroidX.ViewPager2.Widget;
using Java.IO;
using Newtonsoft.Json;
using static Android.Views.ViewGroup;
using static AndroidX.RecyclerView.Widget.RecyclerView;
using static ObviLin.Droid.CommonActivity;
using Android.Gms.Vision;
using Android.Media;
using AndroidX.Core.Content;
using Android.Content.Res;
using ObviLin.Droid.Common;
using ObviLin.Droid.Controls;
using SharedCode;
using SharedCode.Controller;
using SharedCode.Entity;
using ObviLin.Droid.Common;
using Debug = System.Diagnostics.Debug;
using Path = System.IO.Path;
using File = System.IO.File;
using Stream = System.IO.Stream;


namespace ObviLin.Droid.Activities
{
    [Activity(Theme = "@style/AppTheme", ConfigurationChanges = Android.Content.PM.ConfigChanges.ScreenSize | Android.Content.PM.ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait)]
    partial class DrivePage : CommonFragmentActivity
    {
        /// <summary>
        /// Dropdown of secondary actions whose buttons are created once in OnCreate; the toolbar
        /// menu item toggles it.
        /// </summary>
        MenuList menuList;
        IMenuItem btnAdd, btnMenu;
        MenuButton btnNewDrive;
        TextView permissionView;
        public DriveHeadView headView;
        /// <summary>
        /// Which banner message is showing: 0 hidden, 1 missing always-on location permission, 2
        /// GPS tracker turned off. Only RefreshPermissionView writes it, and the banner click
        /// handler reads it.
        /// </summary>
        int permissionViewType = 0;
        LocationController locationController;

        DriveAdapter adapter;
        ItemTouchHelper helper;
        RecyclerView dataListView;
        Bundle savedInstanceState;
        AndroidX.AppCompat.Widget.Toolbar toolbar;



        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);


            this.savedInstanceState = savedInstanceState;

            locationController = new LocationController();
            // Runs before RefreshPage below, so the trip list is built after the controller's
            // cleanup.
            locationController.CleanUpOldTrip();

            toolbar = new AndroidX.AppCompat.Widget.Toolbar(Context);
            // Generated ids let the RelativeLayout Below rules further down stack each later view
            // under this one.
            toolbar.Id = View.GenerateViewId();
            toolbar.LayoutParameters = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            toolbar.SetTitleTextColor((int)Android.Graphics.Color.White);
            toolbar.SetBackgroundColor(Colour.C_5CBDFF.AndroidColor);
            toolbar.SetTitle(Resource.String.most_page_drive);
            rootLayout.AddView(toolbar);
            ((AndroidX.AppCompat.App.AppCompatActivity)Activity).SetSupportActionBar(toolbar);
            HasOptionsMenu = true;

            var permissionViewPadding = Tools.ConvertDpToPixel(10);
            permissionView = new TextView(Context);
            permissionView.Id = View.GenerateViewId();
            permissionView.SetBackgroundColor(Colour.C_E90006.AndroidColor);
            permissionView.SetTextColor(Android.Graphics.Color.White);
            permissionView.SetPadding(permissionViewPadding, permissionViewPadding, permissionViewPadding, permissionViewPadding);
            // Starts hidden; RefreshPermissionView, called from OnResume, decides whether a
            // message is needed.
            permissionView.Visibility = ViewStates.Gone;
            var rlp = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            rlp.AddRule(LayoutRules.Below, toolbar.Id);
            permissionView.LayoutParameters = rlp;
            rootLayout.AddView(permissionView);




            headView = new DriveHeadView(Context);
            headView.Id = View.GenerateViewId();
            rlp = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, Tools.ConvertDpToPixel(40));
            rlp.AddRule(LayoutRules.Below, permissionView.Id);
            headView.LayoutParameters = rlp;
            rootLayout.AddView(headView);




            dataListView = new RecyclerView(Context);
            dataListView.Id = View.GenerateViewId();
            rlp = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            rlp.AddRule(LayoutRules.Below, headView.Id);
            rlp.AddRule(LayoutRules.AlignParentBottom);
            dataListView.LayoutParameters = rlp;
            // Inserted at index 0 so it is drawn first and the menu list added afterwards draws
            // over it. The Below and AlignParentBottom rules make it fill the space from the
            // header to the bottom.
            rootLayout.AddView(dataListView, 0);
            var layoutManager = new LinearLayoutManager(Context);
            dataListView.SetLayoutManager(layoutManager);
            dataListView.SetBackgroundColor(Colour.C_FAFAFA.AndroidColor);




            menuList = new MenuList(Context, toolbar.Id);
            rootLayout.AddView(menuList);
            // btnNewDrive is kept as a field because the toolbar add item reuses its click action.
            btnNewDrive = menuList.AddButton(Context, "btnNewDrive", Resource.Drawable.icoAdd, Lang.Text(Resource.String.Drive_NewManualDrive), false, false, false);
            var btnPersonalTrip = menuList.AddButton(Context, "btnPersonalTrip", Resource.Drawable.icoTotal, Lang.Text(Resource.String.Drive_PersonalTrip), false, false, false);
            menuList.AddSeparator(Context);
            var btnDefaultCategory = menuList.AddButton(Context, "btnDefaultCategory", Resource.Drawable.icoCategory, Lang.Text(Resource.String.Drive_DefaultCat), false, false, false);





            var btnDebug = menuList.AddButton(Context, "btnDebug", Resource.Drawable.icoLogs, "Debug", true, false, false);
            var btnFindTrip = menuList.AddButton(Context, "btnFindTrip", Resource.Drawable.icoLogs, "Find Trip", true, false, false);
            var btnReset = menuList.AddButton(Context, "btnReset", Resource.Drawable.icoLogs, "**RESET**", true, false, false);
            // The debug entries above always pass true as the fifth argument. This one passes true
            // except when the session email ends in one of the two listed domains, where it passes
            // false.
            var btnNewDriveForDemo = menuList.AddButton(Context, "btnNewDriveForDemo", Resource.Drawable.icoAdd, "Create Demo Trips", !(Session.UserEmail.EndsWith("@company.example") || Session.UserEmail.EndsWith("@companydemo.example")), false, false);



            btnNewDrive.ClickAction(() =>
            {
                // From Android N up, the manual-drive editor opens directly. On older versions it
                // opens only when PTools reports the always-on location permission; otherwise a
                // forced permission request is made, which still does nothing until
                // VisitedDrivePage is set.
                if (Build.VERSION.SdkInt >= BuildVersionCodes.N)
                {
                    var intent = new Intent(Activity, typeof(EditDrivePage));
                    StartActivityForResult2(intent, REQUEST_EditDrivePage);
                }
                else
                {
                    if (PTools.HasAlwaysPermission(Context))
                    {
                        var intent = new Intent(Activity, typeof(EditDrivePage));
                        StartActivityForResult2(intent, REQUEST_EditDrivePage);
                    }
                    else
                    {
                        RequestLocationPermission(true);
                    }
                }
            });

            btnPersonalTrip.ClickAction(() =>
            {
                var intent = new Intent(Activity, typeof(DrivePersonalPage));
                StartActivityForResult2(intent, REQUEST_DrivePersonalPage);
            });

            btnDefaultCategory.ClickAction(() =>
            {
                var intent = new Intent(Activity, typeof(SelectCategoryPage));
                intent.PutExtra(KEY_SelectedID, Session.DefaultMileageCategory);
                intent.PutExtra(KEY_ForMileage, true);
                StartActivityForResult2(intent, REQUEST_SelectCategoryPage);
            });

            btnFindTrip.ClickAction(() =>
            {
                return;
            });

            btnReset.ClickAction(() =>
            {
                return;
            });

            btnDebug.ClickAction(() =>
            {
                return;
            });

            btnNewDriveForDemo.ClickAction(() =>
            {
                // Trips are created only after the user confirms in the alert, and the menu is
                // closed afterwards.
                Popup.Alert2("Create demo trips?", Popup.AlertAction("Create", () =>
                {
                    CreateDemoTrips();
                    menuList.HideMenu();
                }), null, String.Empty, true);
            });



            permissionView.Click += (s, e) =>
            {
                // Type 1 offers the system settings screen to grant the permission, and type 2
                // opens ShowIntro3. Type 0 means the banner is hidden, so no branch runs.
                if (permissionViewType == 1)
                {
                    Popup.Alert2(
                        Lang.Text(Resource.String.Dialog_ReqLocPermission),
                        Popup.AlertAction(Lang.Text(Resource.String.Dialog_Common_Settings), () =>
                        {
                            Tools.GoToSystemSettings();
                        }),
                        Popup.AlertAction(Lang.Text(Resource.String.Generic_Cancel), () =>
                        {
                        }, null, ActionStyle.Destructive),
                        "",
                        false
                    );
                }
                else if (permissionViewType == 2)
                {
                    ShowIntro3();
                }

            };

            // RefreshPage fills the list first; the trip search then runs on a thread-pool thread
            // so OnCreate is not blocked by it.
            RefreshPage();

            Task.Run(() =>
            {
                Session.LocManager.FindDriveTrip();
            });
            // The intro is shown only on the first visit; RequestLocationPermission also returns
            // early until VisitedDrivePage is set.
            if (!Session.VisitedDrivePage)
            {
                ShowIntro1();
            }
        }

        public override void OnResume()
        {
            base.OnResume();
            // Runs on every return to the page, including after the settings screen opened from
            // the banner, so the banner always reflects the current permission and tracker state.
            RefreshPermissionView();
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            // btnAddId is a fixed id, while the menu item gets a generated one.
            // OnOptionsItemSelected compares the clicked id against both stored items.
            btnAdd = menu.Add(0, btnAddId, 0, Resource.String.Generic_Add).SetIcon(Resource.Drawable.icoNav_addIcon);
            btnAdd.SetShowAsAction(Android.Views.ShowAsAction.Always);

            btnMenu = menu.Add(0, View.GenerateViewId(), 1, Resource.String.Generic_Menu).SetIcon(Resource.Drawable.icoNav_menuIcon);
            btnMenu.SetShowAsAction(Android.Views.ShowAsAction.Always);

            menuList.ShowBadgeOnBar(btnMenu);

            base.OnCreateOptionsMenu(menu, inflater);
        }
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == btnAdd?.ItemId)
            {
                // Runs the same action as the New Drive menu entry, including its Android-version
                // permission check.
                btnNewDrive.ClickAction();
            }
            else if (item.ItemId == btnMenu.ItemId)
            {
                menuList.ToggleMenu();
            }
            return base.OnOptionsItemSelected(item);
        }

        public override void OnActivityResult2(int requestCode, int resultCode, Intent data)
        {
            // Every branch requires an Ok result with data, so a cancelled or data-less return
            // leaves the list unchanged.
            if (requestCode == REQUEST_EditExpensePage && resultCode == (int)Result.Ok && data != null)
            {
                var needUpdateParent = data.GetBooleanExtra(KEY_NeedUpdateParent, false);
                if (needUpdateParent)
                {
                    var tripID = data.GetStringExtra(KEY_ID);
                    // Removes the row for the trip id returned by the expense editor.
                    adapter.DeleteItem(new List<string> { tripID });
                }
            }
            else if (requestCode == REQUEST_DrivePersonalPage && resultCode == (int)Result.Ok && data != null)
            {
                var needUpdateParent = data.GetBooleanExtra(KEY_NeedUpdateParent, false);
                if (needUpdateParent)
                {
                    // Rebuilds the whole list from the controller and redraws every row, because
                    // the personal page can change any number of trips.
                    adapter.dataList = locationController.GetTripListWithJoinable(locationController.GetUnknownTrip());
                    adapter.NotifyDataSetChanged();
                }
            }
            else if (requestCode == REQUEST_SelectCategoryPage && resultCode == (int)Result.Ok && data != null)
            {
                var cat = JsonConvert.DeserializeObject<CategoryEntity>(data.GetStringExtra(KEY_Category) ?? "");
                // Stores the chosen category id as the default for mileage; the selection page was
                // opened with the current default preselected.
                Session.DefaultMileageCategory = (int)cat.ID;
            }
            else if (requestCode == REQUEST_EditDrivePage && resultCode == (int)Result.Ok && data != null)
            {
                var needUpdateParent = data.GetBooleanExtra(KEY_NeedUpdateParent, false);
                if (needUpdateParent)
                {
                    var tripID = data.GetStringExtra(KEY_ID);
                    var action = data.GetStringExtra(KEY_Action);
                    // A deleted trip is removed in place, and Populate runs once no rows remain.
                    // Any other action rebuilds the list data and redraws only the returned trip.
                    if (action == "delete")
                    {
                        adapter.DeleteItem(new List<string> { tripID });
                        if (adapter.dataList.Count == 0)
                        {
                            Populate();
                        }
                    }
                    else
                    {
                        adapter.dataList = locationController.GetTripListWithJoinable(locationController.GetUnknownTrip());
                        adapter.ReloadItem(tripID);
                    }
                }
            }
        }

        public override void OnRequestPermissionsResult2(Dictionary<string, bool> result)
        {
            DbController.AddLog("OnRequestPermissionsResult");
            RefreshPermissionView();
        }

        public void RefreshPermissionView()
        {
            // Checks run in priority order, so a missing always-on permission hides the
            // GPS-tracker message; type 2 appears only once that permission is held.
            if (!PTools.HasAlwaysPermission(Context))
            {
                permissionView.SetText(Resource.String.Dialog_Common_Req_Loc_Action_Always);
                permissionView.Visibility = ViewStates.Visible;
                permissionViewType = 1;
            }
            else if (!Session.UseGPSTracker)
            {
                permissionView.SetText(Resource.String.Common_AddTripExplanationText);
                permissionView.Visibility = ViewStates.Visible;
                permissionViewType = 2;
            }
            else
            {
                permissionView.Visibility = ViewStates.Gone;
                permissionViewType = 0;
            }
        }

        public void RequestLocationPermission(bool force = false)
        {
            // Does nothing until the page's first visit has been recorded.
            if (!Session.VisitedDrivePage) return;
            // ShouldShowRequestPermissionRationale is false when a permission was never asked, is
            // granted, or is permanently denied. A false value here is what puts a permission in
            // the request list.
            bool bAccessFineLocation = ActivityCompat.ShouldShowRequestPermissionRationale(Activity, "android.permission.ACCESS_FINE_LOCATION");
            // Below Android Q, activity recognition and background location are not runtime
            // permissions, so they count as true and are never requested.
            bool bActivityRecognition = Build.VERSION.SdkInt < BuildVersionCodes.Q || ActivityCompat.ShouldShowRequestPermissionRationale(Activity, "android.permission.ACTIVITY_RECOGNITION");
            bool bAccessBackgroundLocation = Build.VERSION.SdkInt < BuildVersionCodes.Q || ActivityCompat.ShouldShowRequestPermissionRationale(Activity, "android.permission.ACCESS_BACKGROUND_LOCATION");

            DbController.AddLog($"Build.VERSION.SdkInt = {Build.VERSION.SdkInt}");
            DbController.AddLog($"bAccessFineLocation = {bAccessFineLocation}");
            DbController.AddLog($"bActivityRecognition = {bActivityRecognition}");
            DbController.AddLog($"bAccessBackgroundLocation = {bAccessBackgroundLocation}");

            var arr = new List<string>();
            // force adds fine location even when a rationale would be shown.
            if (!bAccessFineLocation || force)
            {
                arr.Add("android.permission.ACCESS_FINE_LOCATION");
            }
            if (!bActivityRecognition)
            {
                arr.Add("android.permission.ACTIVITY_RECOGNITION");
            }

            // Example on Android Q or later: fine false, recognition true and background false
            // give [fine, background] and one request. If all three are true, no request is sent,
            // even when force has added fine location.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.Q)
            {
                if (!bAccessFineLocation || !bAccessBackgroundLocation || !bActivityRecognition)
                {
                    if (!bAccessBackgroundLocation)
                    {
                        arr.Add("android.permission.ACCESS_BACKGROUND_LOCATION");
                    }
                    RequestPermissions2(arr.ToArray(), REQUEST_PERMISSION);
                }
            }
            else
            {
                // Before Q only fine location can be in the list, and force alone is enough to
                // send the request.
                if (!bAccessFineLocation || !bActivityRecognition || force)
                {
                    RequestPermissions2(arr.ToArray(), REQUEST_PERMISSION);
                }
            }
        }

        /// <summary>
        /// Applies the chosen action to one trip. The callback reports true when rows were removed
        /// and false when the trip stays in the list.
        /// </summary>
        public async void SideAction(TripEntity trip, SideActionType sideActionType, Action<bool> callback)
        {
            try
            {
                if (sideActionType == SideActionType.Right)
                {
                    // Right marks the trip Personal. The controller hands back the changed trips,
                    // possibly several, and each returned ID is removed from the list; a null list
                    // counts as failure.
                    locationController.CategorizeTrip(trip, TripType.Personal, (list) =>
                    {
                        if (list != null)
                        {
                            adapter.DeleteItem(list.Select(s => s.ID).ToList());
                            if (adapter.dataList.Count == 0)
                            {
                                Populate();
                            }
                            callback?.Invoke(true);
                        }
                        else
                        {
                            callback?.Invoke(false);
                        }
                    });
                }
                else if (sideActionType == SideActionType.Left)
                {
                    // Left first snaps the trip to roads while a loading indicator shows. If that
                    // fails, the trip is not categorised and the no-address error appears instead.
                    if (await Session.LocManager.SnapToRoad(trip, new Loading(Context)))
                    {
                        locationController.CategorizeTrip(trip, TripType.Expense, (list) =>
                        {
                            if (list != null)
                            {
                                adapter.DeleteItem(list.Select(s => s.ID).ToList());
                                if (adapter.dataList.Count == 0)
                                {
                                    Populate();
                                }
                                callback?.Invoke(true);
                            }
                            else
                            {
                                callback?.Invoke(false);
                            }
                        });
                    }
                    else
                    {
                        Popup.Alert(Resource.String.ApiError_CannotSaveNoAddress);
                        callback?.Invoke(false);
                    }
                }
                else if (sideActionType == SideActionType.LeftPlus)
                {
                    // LeftPlus opens the expense editor with the snapped trip serialised as JSON.
                    // The callback gets false because the row stays until OnActivityResult2
                    // removes it.
                    if (await Session.LocManager.SnapToRoad(trip, new Loading(Context)))
                    {
                        var intent = new Intent(Activity, typeof(EditExpensePage));
                        intent.PutExtra(KEY_Trip, JsonConvert.SerializeObject(trip));
                        StartActivityForResult2(intent, REQUEST_EditExpensePage);
                        callback?.Invoke(false);
                    }
                    else
                    {
                        Popup.Alert(Resource.String.ApiError_CannotSaveNoAddress);
                        callback?.Invoke(false);
                    }
                }
                // Reached after every action type that did not throw, whether or not the trip was
                // removed.
                headView.ChangeLabelColor(true);
            }
            catch (Exception e)
            {
                // In this async void method the caller cannot catch errors, so any exception,
                // including one from the awaited snap, is shown here and reported as not removed.
                Popup.Error(e);
                callback?.Invoke(false);
            }
        }
    }
}
