/*
 * Shows the user's personal trips in a portrait-only Android activity. A hint banner, a header row
 * and a RecyclerView are stacked under the toolbar, and the list is filled from
 * LocationController.GetPersonalTrip. Tapping a row opens EditDrivePage. SideAction acts on one
 * trip: it deletes it, moves it to expenses after snapping it to roads, or opens EditExpensePage
 * with the snapped trip. Results from both edit pages come back through OnActivityResult, which
 * removes or reloads the affected rows. Whenever the last row goes, Populate rebuilds the adapter
 * and shows the empty-state message.
 */
using System;
using Android.App;
using Android.Content.PM;
using Android.OS;
using AndroidX.AppCompat.App;
using AndroidX.RecyclerView.Widget;
using Android.Widget;
using Android.Content;
using SharedCode;
using ObviLin.Droid.Controls;
using System.Collections.Generic;
using System.Linq;
using AndroidX.AppCompat.Widget;
using Android.Views;
using SharedCode.Controller;

namespace ObviLin.Droid.Activities;

[Activity(Theme = "@style/AppTheme", ConfigurationChanges = global::Android.Content.PM.ConfigChanges.ScreenSize | global::Android.Content.PM.ConfigChanges.Orientation, ScreenOrientation = global::Android.Content.PM.ScreenOrientation.Portrait)]
internal class DrivePersonalPage : CommonActivityWithToolbar
{
    #region Variables

    public DriveHeadView headView;
    LocationController locationController;
    PersonalDriveAdapter adapter;
    RecyclerView dataListView;
    /// <summary>
    /// Kept so that Populate can pass the same bundle to every adapter it builds, including
    /// rebuilds long after OnCreate.
    /// </summary>
    Bundle savedInstanceState;

    #endregion Variables

    #region Lifecycle

    protected override void OnCreate(Bundle savedInstanceState)
    {
        base.OnCreate(savedInstanceState);

        this.savedInstanceState = savedInstanceState;
        locationController = new LocationController();

        SupportActionBar.SetTitle(Resource.String.Personal);

        var hintView = new TextView(this)
        {
            Id = View.GenerateViewId(),
        };
        hintView.SetBackgroundColor(Colour.C_FEDB72.AndroidColor);
        hintView.SetTextColor(Colour.C_2B2B2B.AndroidColor);
        hintView.SetPadding(Dp10, Dp10, Dp10, Dp10);

        var hintViewParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
        // The views form a chain: hint under the toolbar, header under the hint, list under the
        // header down to the bottom. Each view gets a generated Id so the next one's rule can
        // point at it.
        hintViewParams.AddRule(LayoutRules.Below, toolbar.Id);
        hintView.LayoutParameters = hintViewParams;
        hintView.SetText(Resource.String.DriveHint_Personal);

        rootLayout.AddView(hintView);

        headView = new DriveHeadView(this, true)
        {
            Id = View.GenerateViewId(),
        };

        var headViewParam = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, Tools.ConvertDpToPixel(40f));
        headViewParam.AddRule(LayoutRules.Below, hintView.Id);
        headView.LayoutParameters = headViewParam;

        rootLayout.AddView(headView);

        dataListView = new RecyclerView(this);

        var dataListViewParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
        dataListViewParams.AddRule(LayoutRules.Below, headView.Id);
        dataListViewParams.AddRule(LayoutRules.AlignParentBottom);
        dataListView.LayoutParameters = dataListViewParams;

        // Index 0 makes the list the first child drawn, so the views added earlier are drawn over
        // it; its position still comes from its layout rules.
        rootLayout.AddView(dataListView, 0);

        var layoutManger = new LinearLayoutManager(this);
        dataListView.SetLayoutManager(layoutManger);

        dataListView.SetBackgroundColor(Colour.C_FAFAFA.AndroidColor);

        Populate();
    }

    protected override void OnActivityResult(int requestCode, [global::Android.Runtime.GeneratedEnum] Result resultCode, Intent data)
    {
        // A cancelled edit page or one without extras gives a null or non-Ok result, which leaves
        // the list untouched.
        if (requestCode == REQUEST_EditDrivePage && resultCode == Result.Ok && data != null)
        {
            var needUpdateParent = data.GetBooleanExtra(KEY_NeedUpdateParent, false);
            if (needUpdateParent)
            {
                var id = data.GetStringExtra(KEY_ID);
                var action = data.GetStringExtra(KEY_Action);

                // Only the action "delete" removes the row; any other action re-reads all personal
                // trips and rebinds the row with that id.
                if (action == "delete")
                {
                    adapter.DeleteItem(new List<string>() { id });

                    // Once the last row is gone, Populate builds a fresh adapter, which hides the
                    // header and shows the no-data message.
                    if (adapter.dataList.Count == 0)
                    {
                        Populate();
                    }
                }
                else
                {
                    //Get new data in case trip is updated.
                    adapter.dataList = locationController.GetPersonalTrip();
                    adapter.ReloadItem(id);
                }
            }
        }
        else if (requestCode == REQUEST_EditExpensePage && resultCode == Result.Ok && data != null)
        {
            // Any result from the expense page that asks for a parent update removes that trip
            // from this list, whatever the action.
            var needUpdateParent = data.GetBooleanExtra(KEY_NeedUpdateParent, false);
            if (needUpdateParent)
            {
                var id = data.GetStringExtra(KEY_ID);
                adapter.DeleteItem(new List<string>() { id });

                if (adapter.dataList.Count == 0)
                {
                    Populate();
                }
            }
        }

        base.OnActivityResult(requestCode, resultCode, data);
    }

    #endregion Lifecycle

    #region Methods

    /// <summary>
    /// Builds a new adapter on every call, replacing the old one. HideNoData runs first so that a
    /// message from an earlier empty state does not stay on screen.
    /// </summary>
    void Populate()
    {
        HideNoData();

        var dataList = locationController.GetPersonalTrip();

        adapter = new PersonalDriveAdapter(dataList, savedInstanceState);
        adapter.RowClick += (s, e) =>
        {
            var intent = new Intent(this, typeof(EditDrivePage));
            intent.PutExtra(KEY_ID, e.ID);
            StartActivityForResult(intent, REQUEST_EditDrivePage);
        };
        dataListView.SetAdapter(adapter);

        // A null list makes the lifted comparison false, so it is handled like an empty one. Swipe
        // handling is attached only when there are rows.
        if (dataList?.Count > 0)
        {
            headView.Visibility = ViewStates.Visible;

            var sidAction = new ItemTouchHelper(new DriveSwipeCallback(adapter, this));
            sidAction.AttachToRecyclerView(dataListView);
        }
        else
        {
            headView.Visibility = ViewStates.Gone;
            ShowNoData(Resource.String.drv_EmptyPersonalTrip);
        }
    }

    /// <summary>
    /// The callback gets true only when the trip was deleted or categorized and its rows were
    /// removed. Every other outcome passes false.
    /// </summary>
    public async void SideAction(TripEntity trip, SideActionType sideActionType, Action<bool> callback)
    {
        try
        {
            if (sideActionType == SideActionType.Right)
            {
                // The row is removed only when the controller reports a successful delete; the
                // callback gets the same flag either way.
                locationController.DeleteTrip(trip.ID, (bool b) =>
                {
                    if (b)
                    {
                        adapter.DeleteItem(new List<string>() { trip.ID });
                        if (adapter.dataList.Count == 0)
                        {
                            Populate();
                        }
                    }
                    callback?.Invoke(b);
                });
            }
            else if (sideActionType == SideActionType.Left)
            {
                // The trip has to be snapped to roads before it can be moved to business trips; if
                // snapping fails, an alert is shown and the swipe is reported as not done.
                var result = await Session.LocManager.SnapToRoad(trip, new Loading(this));
                if (result)
                {
                    locationController.CategorizeTrip(trip, TripType.Expense, list =>
                    {
                        if (list != null)
                        {
                            // CategorizeTrip may hand back several trips, and each returned ID is
                            // removed from the list. A null list counts as a failure.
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
                    Popup.Alert(Resource.String.drv_SnapToRoadNoData);
                    callback?.Invoke(false);
                }
            }
            else if (sideActionType == SideActionType.LeftPlus)
            {
                var result = await Session.LocManager.SnapToRoad(trip, new Loading(this));
                if (result)
                {
                    var intent = new Intent(this, typeof(EditExpensePage));
                    intent.PutExtra(KEY_Trip, Newtonsoft.Json.JsonConvert.SerializeObject(trip));
                    StartActivityForResult(intent, REQUEST_EditExpensePage);
                    // This passes false because the trip stays listed until EditExpensePage
                    // returns through OnActivityResult.
                    callback?.Invoke(false);
                }
                else
                {
                    Popup.Alert(Resource.String.drv_SnapToRoadNoData);
                    callback?.Invoke(false);
                }
            }
        }
        catch (Exception e)
        {
            // Any exception from snapping or the controller calls shows an error and reports the
            // action as not done.
            Popup.Error(e);
            callback?.Invoke(false);
        }

        // Runs once the try/catch ends, whichever branch ran. The delete branch's callback may
        // still be pending at this point.
        headView.ChangeLabelColor(true);
    }

    #endregion Methods
}

/// <summary>
/// Adapter for the personal list, where every row uses the trip view type.
/// </summary>
class PersonalDriveAdapter : DriveAdapter
{
    public PersonalDriveAdapter(List<TripEntity> dataList, Bundle savedInstanceState) : base(dataList, savedInstanceState)
    {
    }

    public override int GetItemViewType(int position)
    {
        return TYPE_TRIP;
    }

    /// <summary>
    /// A null list yields zero rows rather than an exception.
    /// </summary>
    public override int ItemCount => dataList?.Count ?? 0;
}
