/*
 * Lets the user search attendees for the page that opened it. The KEY_P1 text picks the title and,
 * only for AttendeePage, the toolbar menu item. The received list is kept in selectedAttendeeList,
 * and AttendeeSearchAdapter fills and filters the rows. The menu opens AttendeeEditPage with ID 0
 * and type 1 or 2. A result goes back only when returnList holds entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using ObviLin.Droid.Controls;
using Newtonsoft.Json;
using SearchView = AndroidX.AppCompat.Widget.SearchView;
using SharedCode;
using SharedCode.Entity;
using SQLite;

namespace ObviLin.Droid.Activities;

[global::Android.App.Activity(Theme = "@style/AppTheme", ConfigurationChanges = global::Android.Content.PM.ConfigChanges.Orientation | global::Android.Content.PM.ConfigChanges.ScreenSize, ScreenOrientation = global::Android.Content.PM.ScreenOrientation.Portrait)]
internal class AttendeeSearchPage : RecyclerViewActivity
{
    private AttendeeSearchAdapter adapter;
    public string pageFrom;
    public List<AttendeeEntity> selectedAttendeeList;
    public List<AttendeeEntity> returnList;
    private IMenuItem btnMenu;
    private MenuList menuList;

    public AttendeeSearchPage()
        : base(false)
    {
    }

    protected override void OnCreate(Bundle savedInstanceState)
    {
        base.OnCreate(savedInstanceState);
        pageFrom = Intent.GetStringExtra(CommonActivity.KEY_P1);
        selectedAttendeeList = Intent.GetStringArrayListExtra(CommonActivity.KEY_AttendeeList)?.Select(JsonConvert.DeserializeObject<AttendeeEntity>).ToList();
        // Any other KEY_P1 value leaves the title unset here.
        if (pageFrom == "AttendeePage")
            SetTitle(2131821380);
        else if (pageFrom == "AttendeeEditPage_1")
        {
            SetTitle(2131821391);
        }
        else if (pageFrom == "AttendeeEditPage_2")
        {
            SetTitle(2131821396);
        }
        FilterOn = true;
        menuList = new MenuList(this, toolbar.Id);
        rootLayout.AddView(menuList);
        MenuButton menuButton1 = menuList.AddButton(this, "btnNewAttendee", 2131165277, Lang.Text(2131821381));
        MenuButton menuButton2 = menuList.AddButton(this, "btnNewGroup", 2131165278, Lang.Text(2131821384));
        menuButton1.ClickAction((Action)(() => EditItem(0L, 1)));
        menuButton2.ClickAction((Action)(() => EditItem(0L, 2)));
        ((RecyclerView)dataListView).SetAdapter((RecyclerView.Adapter)(adapter = new AttendeeSearchAdapter(this)));
        adapter.PopulateTable();
    }

    public override bool OnCreateOptionsMenu(IMenu menu) {
        base.OnCreateOptionsMenu(menu);
        if (pageFrom == "AttendeePage") {
            btnMenu = menu.Add(0, View.GenerateViewId(), 1, 2131821019).SetIcon(2131165444);
            btnMenu.SetShowAsAction(ShowAsAction.Always);
        }
        return true;
    }

    public override bool OnOptionsItemSelected(IMenuItem item)
    {
        int itemId = item.ItemId;
        // btnMenu is null unless the page was opened from AttendeePage. GetValueOrDefault then
        // gives 0, and the HasValue check stops an item whose ID is 0 from toggling the menu.
        int? itemId1 = btnMenu?.ItemId;
        int valueOrDefault = itemId1.GetValueOrDefault();
        if (itemId == valueOrDefault && itemId1.HasValue)
            menuList.ToggleMenu();
        return base.OnOptionsItemSelected(item);
    }

    protected override void OnActivityResult(
        int requestCode,
        global::Android.App.Result resultCode,
        Intent data)
    {
        // The table reloads only when the edit page returned OK and set KEY_NeedUpdateParent; any
        // other result changes nothing.
        if (requestCode == CommonActivity.REQUEST_AttendeeEditPage && resultCode == global::Android.App.Result.Ok && data != null && data.GetBooleanExtra(CommonActivity.KEY_NeedUpdateParent, false))
            adapter.RefreshTable();
        base.OnActivityResult(requestCode, resultCode, data);
    }

    public override void Finish()
    {
        // With no entries SetResult is not called, so the caller gets the default canceled result
        // and AttendeePage's OK check skips any merge.
        if (returnList?.Count > 0) {
            Intent data = new Intent();
            data.PutStringArrayListExtra(CommonActivity.KEY_AttendeeList, returnList.Select(JsonConvert.SerializeObject).ToList());
            SetResult(global::Android.App.Result.Ok, data);
        }
        base.Finish();
    }

    public override bool QueryTextChange(string s)
    {
        // Each change of the search text refilters the rows through the adapter.
        adapter.FilterPopulateTable(s);
        return true;
    }

    public void EditItem(long itemId, int itemType)
    {
        Intent intent = new Intent(this, typeof(AttendeeEditPage));
        intent.PutExtra(CommonActivity.KEY_RequestID, itemId);
        intent.PutExtra(CommonActivity.KEY_P1, itemType);
        StartActivityForResult(intent, CommonActivity.REQUEST_AttendeeEditPage);
        // The menu is hidden after the edit page starts, so it is not left open behind it.
        menuList.HideMenu();
    }
}
