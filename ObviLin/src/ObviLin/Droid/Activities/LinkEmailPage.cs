/*
 * Shows the user's linked email addresses in a list and lets them add one, delete one, or resend
 * verification for one. OnCreate builds a MenuList with three buttons, an empty-state panel and a
 * bottom help label, then calls PopulateTable. PopulateTable fetches the list through
 * WalletController, swaps in a new LinkEmailAdapter and picks which of the two overlay views to
 * show. Rows are selected one at a time in the adapter, and RefreshMenuList, passed to it as a
 * callback, hides the delete and resend buttons to match that selection.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using ObviLin.Droid.Common;
using ObviLin.Droid.Controls;
using Newtonsoft.Json;
using SharedCode;
using SharedCode.Controller;
using SharedCode.Entity;

namespace ObviLin.Droid.Activities
{
    [Activity(Label = "@string/m_145", Theme = "@style/AppTheme", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize, ScreenOrientation = ScreenOrientation.Portrait)]
    class LinkEmailPage : RecyclerViewActivity
    {
        /// <summary>
        /// Created once in OnCreate and shared by every button handler and by PopulateTable.
        /// </summary>
        WalletController walletController;

        MenuList menuList;
        Android.Views.IMenuItem btnAdd;

        MenuButton btnNew;

        /// <summary>
        /// Replaced by each PopulateTable call; the adapter gets this same list object, so rows it
        /// removes also disappear here.
        /// </summary>
        List<LinkEmailEntity> dataList;

        LinkEmailAdapter adapter;

        LinearLayout noDataView;

        TextView lblHelp;

        /// <summary>
        /// Swipe helper from the latest non-empty load, kept so the next load can detach it.
        /// </summary>
        ItemTouchHelper listener;

        public LinkEmailPage() : base(false)
        {
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetTitle(Resource.String.m_396);

            walletController = new WalletController();

            menuList = new MenuList(this, toolbar.Id, 200);
            rootLayout.AddView(menuList);

            btnNew = menuList.AddButton(this, "btnAdd", Resource.Drawable.icon_add, Lang.Text("m_405"));
            // Delete and resend act on SelectedIDs[0], so they only make sense once a row is
            // selected; RefreshMenuList hides them otherwise.
            MenuButton btnDelete = menuList.AddButton(this, "btnDelete", Resource.Drawable.icon_delete, Lang.Text("m_089"), true);
            MenuButton btnResend = menuList.AddButton(this, "btnResend", Resource.Drawable.icon_refresh, Lang.Text("m_237"), true);

            btnNew.ClickAction(() =>
            {
                walletController.AddLinkEmail(false, () =>
                {
                    // On success the menu closes and the list is fetched again so the table
                    // matches WalletController's data.
                    menuList.HideMenu();
                    PopulateTable();
                }, null, new Loading(this));
            });

            btnDelete.ClickAction(() =>
            {
                walletController.DeleteLinkEmail(adapter.SelectedIDs[0], () =>
                {
                    menuList.HideMenu();
                    PopulateTable();
                }, null, new Loading(this));

            });

            btnResend.ClickAction(() =>
            {
                var id = adapter.SelectedIDs[0];
                // The address is looked up in dataList by the selected ID, because the adapter
                // keeps only IDs.
                walletController.ResendVerificationLinkEmail(id, dataList.Find(f => f.ID == id).EmailAddress, () =>
                {
                    // Only the menu is closed here; the table is not reloaded after a resend.
                    menuList.HideMenu();
                },
                null, new Loading(this));
            });

            // Empty-state panel centred in rootLayout; PopulateTable shows it only when the fetch
            // returns no rows.
            noDataView = new LinearLayout(this);
            noDataView.Orientation = Orientation.Vertical;
            var noDataLayoutParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            noDataLayoutParams.AddRule(LayoutRules.CenterInParent);
            noDataView.LayoutParameters = noDataLayoutParams;
            rootLayout.AddView(noDataView);

            var noDataText = new TextView(this);
            noDataText.Text = Lang.Text("m_331", "mywallet@inbox.example") + "\n\n" + Lang.Text("m_448", Session.UserEmail);
            noDataText.SetTextColor(Colour.C_585D66.AndroidColor);
            noDataText.SetTextSize(ComplexUnitType.Dip, 16f);
            noDataText.TextAlignment = TextAlignment.Center;
            noDataView.AddView(noDataText);

            var noDataBtn = new TextView(this);
            noDataBtn.SetText(Resource.String.m_070);
            noDataBtn.SetTextColor(Colour.C_FAFAFA.AndroidColor);
            noDataBtn.SetTextSize(ComplexUnitType.Dip, 16f);
            noDataBtn.TextAlignment = TextAlignment.Center;
            noDataBtn.Background = PTools.GetRippleBackground(Colour.C_5CBDFF.AndroidColor, Colour.C_AAAAAA.AndroidColor, 4);
            noDataBtn.SetPadding(Dp20, Dp10, Dp20, Dp10);
            LinearLayout.LayoutParams btnParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent)
            {
                Gravity = GravityFlags.Center
            };
            btnParams.SetMargins(0, Dp20, 0, 0);
            noDataBtn.LayoutParameters = btnParams;
            noDataView.AddView(noDataBtn);


            // Unlike the menu's add button, this one passes no Loading and has no menu to close
            // before reloading.
            noDataBtn.Click += (s, e) =>
            {
                walletController.AddLinkEmail(true, () =>
                {
                   PopulateTable();
                }, null, null);
            };

            noDataView.Visibility = ViewStates.Gone;

            // Help label pinned to the bottom; PopulateTable shows it only when at least one row
            // exists, the opposite of noDataView.
            lblHelp = new TextView(this);
            lblHelp.Text = Lang.Text("m_330", "mywallet@inbox.example");
            lblHelp.SetTextColor(Colour.C_FAFAFA.AndroidColor);
            lblHelp.SetTextSize(ComplexUnitType.Dip, 16f);
            lblHelp.Background = PTools.GetRoundCornerBackground(Colour.C_2B2B2B.Alpha(0.8f).AndroidColor, 4);
            lblHelp.SetPadding(Dp10, Dp10, Dp10, Dp10);
            noDataLayoutParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            noDataLayoutParams.SetMargins(Dp10, 0, Dp10, Dp10);
            noDataLayoutParams.AddRule(LayoutRules.AlignParentBottom);
            lblHelp.LayoutParameters = noDataLayoutParams;
            rootLayout.AddView(lblHelp);
            lblHelp.Visibility = ViewStates.Gone;

            PopulateTable();
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            base.OnCreateOptionsMenu(menu);
            // Toolbar add item with a generated ID; OnOptionsItemSelected matches taps against
            // that ID.
            btnAdd = menu.Add(0, View.GenerateViewId(), 0, Resource.String.m_add)
                .SetIcon(Resource.Drawable.icon_add);
            btnAdd.SetShowAsAction(ShowAsAction.Always);
            return true;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == btnAdd.ItemId)
            {
                // Runs btnNew's click action, so the toolbar item and the menu button share one
                // add flow.
                btnNew.ClickAction();
            }
            return base.OnOptionsItemSelected(item);
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {

        }

        public override void Finish()
        {
            base.Finish();
        }

        /// <summary>
        /// async void, so callers cannot await it and carry on before the fetch ends. With
        /// showLoading false no Loading is passed to the fetch.
        /// </summary>
        public async void PopulateTable(bool showLoading = true)
        {
            HideNoData();
            dataList = await walletController.GetLinkEmail(showLoading ? new Loading(this) : null);
            // A fresh adapter starts with an empty selection, so every reload clears the selected
            // row.
            adapter = new LinkEmailAdapter(dataList, RefreshMenuList);
            adapter.RowClick += (s, obj) =>
            {

            };

            dataListView.SetAdapter(adapter);

            // Exactly one of the two overlays is shown: zero rows shows noDataView, one or more
            // rows shows lblHelp.
            if (dataList.Count == 0)
            {
                lblHelp.Visibility = ViewStates.Gone;
                noDataView.Visibility = ViewStates.Visible;
            }
            else
            {
                lblHelp.Visibility = ViewStates.Visible;
                noDataView.Visibility = ViewStates.Gone;

                // The swipe helper is attached only when rows exist, and is rebuilt around the new
                // adapter each time.
                var swipelistener = new LinkEmailSwipeCallback(adapter, this);
                // The helper of the previous load is detached: it holds the old adapter.
                listener?.AttachToRecyclerView(null);
                listener = new ItemTouchHelper(swipelistener);
                listener.AttachToRecyclerView(dataListView);
            }
            // Runs after the adapter swap so the buttons reflect the new, empty selection.
            RefreshMenuList();

        }

        public override void RefreshMenuList()
        {
            // Delete is hidden whenever the adapter holds no selected ID.
            menuList.GetBtn("btnDelete").Hidden = adapter?.SelectedIDs.Count == 0;
            // Resend is hidden when nothing is selected or when the selected address is already
            // verified; selecting a row whose Verified is true shows delete but not resend.
            menuList.GetBtn("btnResend").Hidden = adapter?.SelectedIDs.Count == 0 || (adapter?.SelectedIDs.Count > 0 && dataList.Find(f => f.ID == adapter?.SelectedIDs[0]).Verified);        
        }
    }
}
