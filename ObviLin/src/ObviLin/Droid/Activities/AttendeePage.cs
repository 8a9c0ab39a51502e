/*
 * Shows the attendee list received as JSON strings and lets the user delete entries by tap, swipe
 * or multi-select. It adds entries picked in AttendeeSearchPage, which is sent the current list.
 * dataList is shared with the adapter, so deletions change it in place. A merge instead replaces
 * it, and PopulateTable then builds a fresh adapter and swipe helper. Finish returns the current
 * list, serialized again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using ObviLin.Droid.Controls;
using Newtonsoft.Json;
using SharedCode;
using SharedCode.Entity;

namespace ObviLin.Droid.Activities;

[Activity(Label = "@string/m_738",Theme = "@style/AppTheme",ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize,ScreenOrientation = ScreenOrientation.Portrait)]
internal class AttendeePage : RecyclerViewActivity
{
	private MenuList menuList;

	private IMenuItem btnAddInBar;

	private IMenuItem btnMenu;

	private MenuButton btnAdd;

	private List<AttendeeEntity> dataList;

	private AttendeeAdapter adapter;

	private ItemTouchHelper itemTouchHelper;

	public AttendeePage()
		: base()
	{
	}

	protected override void OnCreate(Bundle savedInstanceState)
	{
		base.OnCreate(savedInstanceState);
		// dataList is null when the intent has no such extra; the adapter and Finish both accept a
		// null list.
		dataList = Intent.GetStringArrayListExtra(CommonActivity.KEY_AttendeeList)?.Select(JsonConvert.DeserializeObject<AttendeeEntity>).ToList();
		SetTitle(2131821374);
		menuList = new MenuList(this, ((Android.Views.View)toolbar).Id);
		rootLayout.AddView(menuList);
		btnAdd = menuList.AddButton(this, "btnAdd", 2131165420, Lang.Text("m_405"));
		// The delete button starts hidden; RefreshMenuList shows it once any ID is selected.
		MenuButton menuButton = menuList.AddButton(this, "btnDelete", 2131165381, Lang.Text("m_089"), hide: true);
		menuList.AddSeparator(this);
		// The four callbacks show or hide the adapter's checkboxes and select or unselect all
		// rows. Showing and hiding also reset the title.
		menuList.InitSelectButton(this, delegate
			{
				adapter.ShowCheckBox();
				RefreshTitle();
			}, delegate
			{
				adapter.HideCheckBox();
				RefreshTitle();
			}, delegate
			{
				adapter.SelectAll();
			}, delegate
			{
				adapter.UnselectAll();
			});
		btnAdd.ClickAction(delegate
		{
			Intent intent = new Intent(this, typeof(AttendeeSearchPage));
			intent.PutExtra(CommonActivity.KEY_P1, "AttendeePage");
			Intent intent2 = intent;
			string key = CommonActivity.KEY_AttendeeList;
			List<AttendeeEntity> list = dataList;
			// The current list is read by the search page into selectedAttendeeList; a null list
			// sends a null extra.
			intent2.PutStringArrayListExtra(key, (list != null) ? list.Select((AttendeeEntity s) => JsonConvert.SerializeObject(s)).ToList() : null);
			StartActivityForResult(intent, CommonActivity.REQUEST_AttendeeSearchPage);
		});
		menuButton.ClickAction(delegate
		{
			adapter.DeleteAttendee(adapter.SelectedIDs);
		});
		// PopulateTable runs after menuList exists, because it ends in RefreshMenuList, which
		// looks up btnDelete.
		PopulateTable();
	}

	public override bool OnCreateOptionsMenu(IMenu menu)
	{
		base.OnCreateOptionsMenu(menu);
		// Item IDs are generated, so they are kept in fields for OnOptionsItemSelected to compare
		// against.
		btnAddInBar = menu.Add(0, View.GenerateViewId(), 0, 2131820875).SetIcon(2131165420);
		btnAddInBar.SetShowAsAction(ShowAsAction.Always);
		btnMenu = menu.Add(0, View.GenerateViewId(), 1, 2131821019).SetIcon(2131165444);
		btnMenu.SetShowAsAction(ShowAsAction.Always);
		return true;
	}

	public override bool OnOptionsItemSelected(IMenuItem item)
	{
		if (item.ItemId == btnAddInBar.ItemId)
		{
			btnAdd.ClickAction();
		}
		else if (item.ItemId == btnMenu.ItemId)
		{
			menuList.ToggleMenu();
		}
		return base.OnOptionsItemSelected(item);
	}

	protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
	{
		base.OnActivityResult(requestCode, resultCode, data);
		if (requestCode == CommonActivity.REQUEST_AttendeeSearchPage && resultCode == Result.Ok && data != null)
		{
			// Example: with Ann(1) listed and Ann(1), Bo(2) returned, only Bo is added. The list
			// is then sorted by Name into a new list object, and a new adapter is built.
			List<AttendeeEntity> list = (from s in data.GetStringArrayListExtra(CommonActivity.KEY_AttendeeList).Select(JsonConvert.DeserializeObject<AttendeeEntity>)
				select s).ToList();
			if (list?.Count > 0)
			{
				if (dataList == null)
				{
					dataList = new List<AttendeeEntity>();
				}
				foreach (AttendeeEntity item in list)
				{
					if (dataList.Where((AttendeeEntity w) => w.ID == item.ID).Count() == 0)
					{
						dataList.Add(item);
					}
				}
				dataList = (from w in dataList
					orderby w.Name
					select w).ToList();
				PopulateTable();
			}
		}
	}

	public override void Finish()
	{
		Intent intent = new Intent();
		// The result is OK even when nothing changed.
		intent.PutStringArrayListExtra(CommonActivity.KEY_AttendeeList, dataList?.Select(JsonConvert.SerializeObject).ToList());
		SetResult(Result.Ok, intent);
		base.Finish();
	}

	public void PopulateTable()
	{
		HideNoData();
		// A new adapter is built each time, so select mode and SelectedIDs start over after a
		// merge.
		adapter = new AttendeeAdapter(dataList, RefreshTitle, RefreshMenuList);
		adapter.page = this;
		dataListView.SetAdapter(adapter);
		if (dataList?.Count > 0)
		{
			// The helper of the previous load is detached: it holds the old adapter.
			itemTouchHelper?.AttachToRecyclerView(null);
			itemTouchHelper = new ItemTouchHelper(new AttendeeSwipeCallback(adapter, this));
			itemTouchHelper.AttachToRecyclerView(dataListView);
			HideNoData();
		}
		else
		{
			ShowNoData(2131821377);
		}
		// With the new adapter's empty selection, this hides the delete button.
		RefreshMenuList();
	}

	public void RefreshTitle()
	{
		// Example: three selected gives the first title text formatted with "3", and one selected
		// gives the second. No selection, or select mode off, restores the default title.
		if (adapter?.selectMode == true && adapter.SelectedIDs.Count > 0)
		{
			if (adapter.SelectedIDs.Count > 1)
			{
				SupportActionBar.Title = Lang.Text(2131821379, adapter.SelectedIDs.Count.ToString());
			}
			else if (adapter.SelectedIDs.Count == 1)
			{
				SupportActionBar.Title = Lang.Text(2131821378, adapter.SelectedIDs.Count.ToString());
			}
		}
		else
		{
			SupportActionBar.Title = Lang.Text(2131821374);
		}
	}

	public override void RefreshMenuList()
	{
		// When adapter is null the lifted comparison is false, so the button shows; it is hidden
		// only for an existing empty selection.
		menuList.GetBtn("btnDelete").Hidden = adapter?.SelectedIDs.Count == 0;
		RefreshTitle();
	}
}
