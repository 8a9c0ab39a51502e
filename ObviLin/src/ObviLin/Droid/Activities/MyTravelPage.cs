/*
 * Shows the travel bookings of the user in Session.ViewingTravelBookingsOfUserID as a list, with a
 * drop-down action menu for creating expenses from selected bookings, hiding or unhiding them,
 * opening an external travel link and switching to hidden bookings. OnCreate stacks two labels
 * under the toolbar, fits the list below them, starts Populate and wires the menu buttons.
 * Populate fetches the bookings, rebuilds the adapter and swipe helper, then asks the match
 * controller for possible matches; OnMatchesChecked marks those rows and shows a count label.
 * Child pages report back through OnActivityResult, which calls RefreshPage when their result says
 * data changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using AndroidX.RecyclerView.Widget;
using Android.Views;
using Android.OS;
using Android.Widget;
using Android.App;
using ObviLin.Droid.Common;
using ObviLin.Droid.Controls;
using Newtonsoft.Json;
using SharedCode;
using SharedCode.Controller;
using SharedCode.Entity;
using SharedCode.WebService;
using Debug = System.Diagnostics.Debug;

namespace ObviLin.Droid.Activities
{
	/// <summary>
	/// Locked to portrait, and orientation or screen-size changes are handled in place instead of
	/// recreating the activity, so the fields below keep their state across those changes.
	/// </summary>
	[Activity(Theme = "@style/AppTheme", ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize, ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    class MyTravelPage : RecyclerViewActivity
    {
        TravelController travelController;
        VerifyMatchController verifyMatchController;
        /// <summary>
        /// Assigned in OnCreate only after Populate has been started; the handlers and callbacks
        /// that use it run later.
        /// </summary>
        MenuList menuList;
        IMenuItem btnMenu;
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SupportActionBar.Title = Lang.Text("m_561");
            FilterOn = true;
            travelController = new TravelController();
            verifyMatchController = new VerifyMatchController();

            // Tapping the label opens the user picker with the currently viewed user preselected;
            // the chosen user comes back in OnActivityResult under
            // REQUEST_SelectAuthoringUserPage.
            lblViewingOf = new ViewingOfLabel(this, () =>
            {
                Intent intent = new Intent(this, typeof(SelectAuthoringUserPage));
                intent.PutExtra(CommonActivity.KEY_SelectedID, Session.ViewingTravelBookingsOfUserID);
                this.StartActivityForResult(intent, CommonActivity.REQUEST_SelectAuthoringUserPage);

                menuList.HideMenu();
            });
            // Layout chain: toolbar, then lblViewingOf, then lblVerifyMatch, then the list. Each
            // view gets its own LayoutParams object.
            RelativeLayout.LayoutParams toolbarLayoutParamsLeft = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            toolbarLayoutParamsLeft.AddRule(LayoutRules.Below, toolbar.Id);
            lblViewingOf.LayoutParameters = toolbarLayoutParamsLeft;
            rootLayout.AddView(lblViewingOf);

            lblVerifyMatch = new VerifyMatchLabel(this, () =>
            {
                // verifyData is set only by OnMatchesChecked, so before a match check finishes, or
                // when it returns null, a tap does nothing.
                if (verifyData?.Count > 0)
                {
                    ShowVerifyMatchPage(verifyData.Select(v => v.TravelID.Value).ToList());
                }               
            });
            toolbarLayoutParamsLeft = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            toolbarLayoutParamsLeft.AddRule(LayoutRules.Below, lblViewingOf.Id);
            lblVerifyMatch.LayoutParameters = toolbarLayoutParamsLeft;
            rootLayout.AddView(lblVerifyMatch);

            toolbarLayoutParamsLeft = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            toolbarLayoutParamsLeft.AddRule(LayoutRules.Below, lblVerifyMatch.Id);
            // Anchoring to both the verify label and the parent bottom makes the list fill the
            // remaining height.
            toolbarLayoutParamsLeft.AddRule(LayoutRules.AlignParentBottom);
            dataListView.LayoutParameters = toolbarLayoutParamsLeft;

            // Populate is async, so the code after its await runs after this method has gone on to
            // build the menu.
            Populate();

            menuList = new MenuList(this, toolbar.Id, 200);
            rootLayout.AddView(menuList);
            var btnCreateExpense = menuList.AddButton(this, "btnCreateExpense", Resource.Drawable.icon_clearcheck, Lang.Text("m_075"));
            var btnHideTravel = menuList.AddButton(this, "btnHideTravel", Resource.Drawable.icon_archive, Lang.Text("m_581"));
            var btnUnhideTravel = menuList.AddButton(this, "btnUnhideTravel", Resource.Drawable.icon_unarchive, Lang.Text("m_606"));
            var btnITS = menuList.AddButton(this, "btnITS", Resource.Drawable.icon_its, Lang.Text("m_556"));
            menuList.AddSeparator(this);
            // The four callbacks tie the menu's select mode to the adapter: show checkboxes, hide
            // them, select all, unselect all.
            menuList.InitSelectButton(this, () =>
            {
                adapter.ShowCheckBox();
            }, () =>
            {
                adapter.HideCheckBox();
            }, () =>
            {
                adapter.SelectAll();
            }, () =>
            {
                adapter.UnselectAll();
            });
            // Two show-hidden buttons share one label with different icons; their click actions
            // swap which of the two is visible, so only one shows at a time.
            var btnShowHidden = menuList.AddButton(this, "btnShowHidden", Resource.Drawable.icon_unarchive, Lang.Text("m_580"), false);
            var btnShowHidden2 = menuList.AddButton(this, "btnShowHidden2", Resource.Drawable.icon_archive, Lang.Text("m_580"), true);

            btnCreateExpense.ClickAction(() =>
            {
                CreateExpense(adapter.SelectedIDs);
            });
            btnHideTravel.ClickAction(() =>
            {
                HideTravel(adapter.SelectedIDs, true);
            });
            btnUnhideTravel.ClickAction(() =>
            {
                HideTravel(adapter.SelectedIDs, false);
            });
            btnITS.ClickAction(() =>
            {
                // When the returned url equals a fixed marker string, an installed app is launched
                // by package name; any other value is opened as a URL.
                travelController.GetITSUrl((url) =>
                {
                    if (url == "SAPConcur")
                    {
                        try
                        {
                            // If getting or starting the launch intent throws, the catch opens
                            // that package's store page instead.
                            var intent = PackageManager.GetLaunchIntentForPackage("com.concur.breeze");
                            StartActivity(intent);
                        }
                        catch (Exception ex)
                        {
                            PTools.OpenURL(this, "https://play.google.com/store/apps/details?id=com.concur.breeze");
                        }
                    }
                    else
                    {
                        PTools.OpenURL(this, url);
                    }
                }, new Loading(this));
            });
            // Switching to hidden bookings closes the menu, leaves select mode and clears selected
            // IDs before reloading, so IDs from the old list are not carried into the new one.
            btnShowHidden.ClickAction(() =>
            {
                showingHiddenTravel = true;
                btnShowHidden.Hidden = true;
                btnShowHidden2.Hidden = false;
                btnShowHidden2.Select();
                menuList.HideMenu();
                menuList.btnSelect.Unselect();
                menuList.selectMode = false;
                menuList.HideCheckBox();
                adapter.ClearSelectedIDs();
                Populate();
            });
            // The reverse switch resets the same state and reloads the list without hidden
            // bookings.
            btnShowHidden2.ClickAction(() =>
            {
                showingHiddenTravel = false;
                btnShowHidden2.Hidden = true;
                btnShowHidden.Hidden = false;
                menuList.HideMenu();
                menuList.selectMode = false;
                menuList.HideCheckBox();
                adapter.ClearSelectedIDs();
                Populate();
            });

            UserController userController = new UserController();
            // The viewing label is shown only when more than one authoring user comes back and the
            // viewed ID is among them. With zero or one user, or no match, it stays hidden.
            userController.GetAuthoringUser(ItemTypeEnum.Travel, 0, (list) =>
            {
                if (list?.Count > 1)
                {
                    var user = list.Where(w => w.ID == Session.ViewingTravelBookingsOfUserID).FirstOrDefault();
                    if (user != null)
                    {
                        lblViewingOf.Show(Lang.Text(Resource.String.title_travel_bookings_of, user.UserName));
                    }
                    else
                    {
                        lblViewingOf.Hide();
                    }
                }
                else
                {
                    lblViewingOf.Hide();
                }
            }, null);
        }
		public override bool OnCreateOptionsMenu(IMenu menu)
		{
			base.OnCreateOptionsMenu(menu);

			// The item gets a generated ID, and OnOptionsItemSelected compares against that same
			// ID to toggle the drop-down menu.
			btnMenu = menu.Add(0, View.GenerateViewId(), 1, Resource.String.content_description_menu);
			btnMenu.SetIcon(Resource.Drawable.icon_threedot);
			btnMenu.SetShowAsAction(ShowAsAction.Always);
			menuList.ShowBadgeOnBar(btnMenu);
			return true;
		}
		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			if (item.ItemId == btnMenu.ItemId)
			{
				menuList.ToggleMenu();
			}

			return base.OnOptionsItemSelected(item);
		}
		/// <summary>
		/// Each request code maps to one child page; for all three, only an Ok result with data can
		/// trigger a reload.
		/// </summary>
		protected override void OnActivityResult(int requestCode, [Android.Runtime.GeneratedEnum] Result resultCode, Intent data)
		{
            if (requestCode == CommonActivity.REQUEST_SelectAuthoringUserPage)
            {
                if (resultCode == Result.Ok && data != null)
                {
                    UserEntity user = JsonConvert.DeserializeObject<UserEntity>(data.GetStringExtra(CommonActivity.KEY_User) ?? "");
                    // Changing the viewed user here affects every later controller call, since
                    // they all read Session.ViewingTravelBookingsOfUserID.
                    Session.ViewingTravelBookingsOfUserID = user.ID;
                    lblViewingOf.Show(Lang.Text(Resource.String.title_travel_bookings_of, user.UserName));
                    RefreshPage();
                }
            }
            else if (requestCode == CommonActivity.REQUEST_VerifyMatchPage)
            {
                if (resultCode == Result.Ok && data != null)
                {

                    List<long> ids = data.GetLongArrayExtra(CommonActivity.KEY_ID)?.ToList();
                    // Reloads only when at least one ID came back and the first is positive; an
                    // empty or missing array leaves the list as it is.
                    if (ids?.Count > 0 && ids[0] > 0)
                    {
                        RefreshPage();
                    }
                }
            }
            else if (requestCode == CommonActivity.REQUEST_TravelDetailPage)
            {
                if (resultCode == Result.Ok && data != null)
                {
                    bool needUpdateParent = data.GetBooleanExtra(CommonActivity.KEY_NeedUpdateParent, false);
                    if (needUpdateParent)
                    {
                        RefreshPage();
                    }
                }
            }
            base.OnActivityResult(requestCode, resultCode, data);
		}
		/// <summary>
		/// Returns Ok with the same KEY_NeedUpdateParent flag that this page reads from
		/// TravelDetailPage, so a parent page can decide whether to reload.
		/// </summary>
		public void Finish(bool needUpdateParent)
		{
			Intent intent = new Intent();
			intent.PutExtra(CommonActivity.KEY_NeedUpdateParent, needUpdateParent);
			SetResult(Result.Ok, intent);
			Finish();
		}
        MyTravelAdapter adapter;
        ItemTouchHelper itemTouchHelper;
        /// <summary>
        /// Keeps button visibility in step with the selection. Example: three IDs selected, all
        /// three hidden, so only Unhide shows; if two are hidden, only Hide shows. Create Expense
        /// switches to its plural label when more than one ID is selected.
        /// </summary>
        public override void RefreshMenuList()
        {
            if (adapter == null) return;
            menuList.GetBtn("btnCreateExpense").Hidden = adapter.SelectedIDs == null || adapter.SelectedIDs.Count == 0;
            menuList.GetBtn("btnITS").Hidden = !showLink;
            if (adapter.SelectedIDs != null) menuList.GetBtn("btnCreateExpense").ChangeName((adapter.SelectedIDs.Count > 1) ? Lang.Text("m_076") : Lang.Text("m_075"));
            if (adapter.SelectedIDs == null || adapter.SelectedIDs.Count == 0)
            {
                menuList.GetBtn("btnHideTravel").Hidden = true;
                menuList.GetBtn("btnUnhideTravel").Hidden = true;
            }
            else
            {
                // Counts only rows in adapter.dataList, so a selected ID missing from that list
                // counts as not hidden and leads to showing Hide.
                int hiddenCount = adapter.dataList.Where(w => adapter.SelectedIDs.Contains(w.ID) && w.Hidden).Count();
                if (hiddenCount == adapter.SelectedIDs.Count)
                {
                    menuList.GetBtn("btnHideTravel").Hidden = true;
                    menuList.GetBtn("btnUnhideTravel").Hidden = false;
                }
                else
                {
                    menuList.GetBtn("btnUnhideTravel").Hidden = true;
                    menuList.GetBtn("btnHideTravel").Hidden = false;
                }
            }
            menuList.RefreshSeparator();
        }

        /// <summary>
        /// Search text is passed straight to the adapter's filter.
        /// </summary>
        public override bool QueryTextChange(string s)
        {
            adapter.FilterPopulate(s);
            return true;
        }
        List<TravelEntity> travelList;
        bool showLink;
        /// <summary>
        /// async void, so callers cannot await it. Each call replaces the adapter, which drops any
        /// current selection.
        /// </summary>
        public async void Populate()
        {
            HideNoData();
            (travelList, showLink) = await travelController.GetTravelList(Session.ViewingTravelBookingsOfUserID, showingHiddenTravel, null);
            adapter = new MyTravelAdapter(travelList, ShowVerifyMatchPage, RefreshMenuList);
            adapter.RowClick += (s, e) =>
            {
                Intent intent = new Intent(this, typeof(TravelDetailPage));
                intent.PutExtra(CommonActivity.KEY_ReadOnly, false);
                intent.PutExtra(CommonActivity.KEY_Travel, JsonConvert.SerializeObject(e));
                this.StartActivityForResult(intent, CommonActivity.REQUEST_TravelDetailPage);
            };
            dataListView.SetAdapter(adapter);
            // A null or empty result shows the no-data message and hides the match label, and no
            // new swipe helper or match check is started.
            if ((travelList?.Count ?? 0) > 0)
            {
                // The helper of the previous load is detached: it holds the old adapter.
                itemTouchHelper?.AttachToRecyclerView(null);
                itemTouchHelper = new ItemTouchHelper(new MyTravelSwipeCallback(adapter, this));
                itemTouchHelper.AttachToRecyclerView(dataListView);

                // The match check runs only when there are bookings; its result arrives in
                // OnMatchesChecked.
                verifyMatchController.CheckMatches(travelList, OnMatchesChecked);
            }
            else
            {
                ShowNoData(Resource.String.data_not_found);
                lblVerifyMatch.Hide();
            }
            RefreshMenuList();
        }
        /// <summary>
        /// SelectReport lets the user pick a report. A reportId of zero or less is treated as
        /// cancelled and reports false. A successful create reloads the page before the callback
        /// runs.
        /// </summary>
        public void CreateExpense(List<long> travelIDs, Action<bool> callback = null)
        {
            try
            { 
                SelectReport(0, Session.ViewingTravelBookingsOfUserID, Lang.Text("m_607"), async (reportId) =>
                {
                    if (reportId > 0)
                    {
                        bool ret = await travelController.CreateExpense(Session.ViewingTravelBookingsOfUserID, reportId, travelIDs, null);
                        if (ret)
                        {
                            RefreshPage();
                        }
                        callback?.Invoke(ret);
                    }
                    else
                    {
                        callback?.Invoke(false);
                    }
                });
            }
            catch(Exception ex)
            {
                callback?.Invoke(false);
            }

        }
        /// <summary>
        /// IDs are sent to the controller as strings. The callback is invoked only when the
        /// controller reports failure.
        /// </summary>
        public async void HideTravel(List<long> travelIDs, bool hidden, Action<bool> callback = null)
        {
            bool ret = await travelController.HideTravel(travelIDs.Select(w => w.ToString()).ToList(), hidden, new Loading(this));
            if (ret)
            {
                // While hidden bookings are shown, the rows stay and only their flag changes.
                // Otherwise the rows are removed from the adapter.
                if (showingHiddenTravel)
                {                    
                    adapter.dataList.ForEach(w =>
                    {
                        if (travelIDs.Contains(w.ID))
                        {
                            w.Hidden = hidden;
                        }
                    });
                    // Both adapter lists get the new flag so they agree on it.
                    adapter.dataListNoTouched.ForEach(w =>
                    {
                        if (travelIDs.Contains(w.ID))
                        {
                            w.Hidden = hidden;
                        }
                    });
                    adapter.ReloadItem(travelIDs);
                    // Clearing the selection after the change stops the same IDs from being acted
                    // on again.
                    adapter.ClearSelectedIDs();
                }
                else
                {
                    adapter.DeleteItem(travelIDs);
                    adapter.ClearSelectedIDs();
                }                
            }
            else
            {
                callback?.Invoke(false);
            }

        }
        List<VerifyDataEntity> verifyData;
        VerifyMatchLabel lblVerifyMatch;
        ViewingOfLabel lblViewingOf;
        /// <summary>
        /// Example: matches for travel IDs 5 and 9 set ShowVerifyMatch on both rows, and the label
        /// shows 2. A null result hides the label, and exceptions are only written to the console.
        /// </summary>
        void OnMatchesChecked(List<VerifyDataEntity> matches)
		{
			try
			{
				if (matches != null)
				{
					verifyData = matches;
					foreach (var item in verifyData)
					{
						// Compares against the list from the last Populate, which is the same list
						// the adapter was built from.
						travelList.Where(w => w.ID == item.TravelID).ToList().ForEach(e => e.ShowVerifyMatch = true);
					}
					lblVerifyMatch.Show(verifyData.Count, true);
					adapter.ShowVerifyMatch(travelList);
				}
				else
				{
					lblVerifyMatch.Hide();
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.Message);
			}
			return;
		}
        public bool showingHiddenTravel;
        public void ShowVerifyMatchPage(long sourceId)
        {
            // Single-ID form, passed to the adapter so a row can open the verify page for one
            // booking.
            ShowVerifyMatchPage(new List<long> { sourceId });
        }
        public void ShowVerifyMatchPage(List<long> sourceIdList)
        {
            // Sends the item type, the source IDs and the viewed user. The result comes back under
            // REQUEST_VerifyMatchPage and reloads only if a positive ID is returned.
            Intent intent = new Intent(this, typeof(VerifyMatchPage));
            intent.PutExtra(CommonActivity.KEY_VerifyType, (int)SharedCode.WebService.PossibleMatchesItemTypeEnum.Travel);
            intent.PutExtra(CommonActivity.KEY_SourceID, sourceIdList.ToArray());
            intent.PutExtra(CommonActivity.KEY_UserID, Session.ViewingTravelBookingsOfUserID);
            this.StartActivityForResult(intent, CommonActivity.REQUEST_VerifyMatchPage);
        }
        public void RefreshPage()
        {
            // The match label is hidden before reloading; it reappears only when the new match
            // check returns non-null matches.
            menuList.HideMenu();
            lblVerifyMatch.Hide();
            Populate();
        }

        /// <summary>
        /// Android creates activities through a parameterless constructor; this one passes false to
        /// the base class.
        /// </summary>
        public MyTravelPage() : base(false) { }
    }
}
