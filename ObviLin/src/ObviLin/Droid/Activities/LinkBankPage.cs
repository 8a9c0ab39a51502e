/*
 * Lists the user's linked bank records from TransactionController.GetPlaidList in a recycler view
 * with swipe handling, and shows an empty-state panel with a link button when there are none.
 * Adding a link opens PlaidLinkPage, and editing a template opens EditPlaidTemplatePage, both
 * expecting a result. When either returns KEY_NeedUpdateParent as true, the inherited
 * needUpdateParent flag is set and the list reloads. Finish always reports that flag back to this
 * page's caller. A toolbar menu button toggles a MenuList whose single entry opens
 * PlaidUserAuthoringPage, and a LinkNow extra opens the link flow as soon as the page is created.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using static Android.Views.ViewGroup.LayoutParams;
using ObviLin.Droid.Common;
using ObviLin.Droid.Controls;
using SharedCode;
using SharedCode.Controller;
using SharedCode.Entity;

namespace ObviLin.Droid.Activities
{
    [Activity(Label = "@string/m_669", Theme = "@style/AppTheme", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize, ScreenOrientation = ScreenOrientation.Portrait)]
    class LinkBankPage : RecyclerViewActivity
    {
        TransactionController transactionController;

        MenuList menuList;

        IMenuItem btnAdd;
        IMenuItem btnMenu;

        /// <summary>
        /// Replaced on every PopulateTable call, together with the adapter built from it.
        /// </summary>
        private List<LinkBankEntity> dataList;
        private LinkBankAdapter adapter;
        /// <summary>
        /// Rebuilt on each non-empty load, so swipe actions act on the current adapter.
        /// </summary>
        private ItemTouchHelper itemTouchHelper;

        LinearLayout noDataView;
        /// <summary>
        /// Read from the intent; when true, OnCreate opens PlaidLinkPage right after starting the
        /// first load.
        /// </summary>
        bool LinkNow = false;

        public LinkBankPage() : base(false)
        {
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);


            this.SetTitle(Resource.String.m_848);

            transactionController = new TransactionController();

            LinkNow = Intent.GetBooleanExtra(KEY_LinkNow, false);

            menuList = new MenuList(this, toolbar.Id, 200);
            rootLayout.AddView(menuList);

            var menu1 = menuList.AddButton(this, "btnPlaidUserAuthoring", Resource.Drawable.menu_cc, Lang.Text("m_680"), false, false, false);
            menu1.ClickAction(() =>
            {
                Intent intent = new Intent(this, typeof(PlaidUserAuthoringPage));
                StartActivity(intent);
            });
            noDataView = new LinearLayout(this);
            noDataView.Orientation = Android.Widget.Orientation.Vertical;
            var noDataViewParam = new RelativeLayout.LayoutParams(MatchParent, WrapContent);
            noDataViewParam.AddRule(LayoutRules.CenterInParent);
            noDataViewParam.SetMargins(Dp20, 0, Dp20, 0);
            noDataView.LayoutParameters = noDataViewParam;
            // The empty-state panel is centred over the list inside rootLayout and starts hidden
            // until a load finds no records.
            rootLayout.AddView(noDataView);

            var txtNoData = new TextView(this);
            txtNoData.TextFormatted = Lang.SpannableText(Resource.String.m_849, Colour.C_585D66.AndroidColor, 16, Colour.C_585D66.AndroidColor, 16, true);
            txtNoData.TextAlignment = TextAlignment.Center;
            noDataView.AddView(txtNoData);

            TextView txtInstitutionLink = new TextView(this);
            txtInstitutionLink.SetText(Resource.String.m_865);
            txtInstitutionLink.SetTextColor(Colour.C_FAFAFA.AndroidColor);
            txtInstitutionLink.SetTextSize(ComplexUnitType.Dip, 16);
            txtInstitutionLink.TextAlignment = TextAlignment.Center;
            txtInstitutionLink.Background = PTools.GetRippleBackground(Colour.C_5CBDFF.AndroidColor, Colour.C_AAAAAA.AndroidColor, 4);
            txtInstitutionLink.SetPadding(Dp20, Dp10, Dp20, Dp10);
            var txtInstitutionLinkParam = new LinearLayout.LayoutParams(WrapContent, WrapContent);
            txtInstitutionLinkParam.Gravity = GravityFlags.Center;
            txtInstitutionLinkParam.SetMargins(0, Dp20, 0, 0);
            txtInstitutionLink.LayoutParameters = txtInstitutionLinkParam;

            noDataView.AddView(txtInstitutionLink);
            // The panel's button starts the same add flow as the toolbar add item, with plaidId 0.
            txtInstitutionLink.Click += (s, e) =>
            {
                AddLink();
            };
            noDataView.Visibility = ViewStates.Gone;

            // PopulateTable is async void, so AddLink below can start before the list has loaded.
            PopulateTable(true);


            if (LinkNow)
            {
                AddLink();
            }
        }
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            base.OnCreateOptionsMenu(menu);
            btnAdd = menu.Add(0, View.GenerateViewId(), 0, Resource.String.m_475);
            btnAdd.SetIcon(Resource.Drawable.btn_add);
            btnAdd.SetShowAsAction(ShowAsAction.Always);

            btnMenu = menu.Add(0, View.GenerateViewId(), 1, Resource.String.m_526);
            btnMenu.SetIcon(Resource.Drawable.btn_menu);
            btnMenu.SetShowAsAction(ShowAsAction.Always);
            return true;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == btnAdd.ItemId)
            {
                AddLink();
            }
            else if (item.ItemId == btnMenu.ItemId)
            {
                menuList.ToggleMenu();
            }

            // Both custom items still pass through to the base handler, so its return value is the
            // result in every case.
            return base.OnOptionsItemSelected(item);
        }
        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            // Both result branches act only on an Ok result carrying data with the flag set;
            // cancelled or flag-less results leave the list as it is.
            if (requestCode == REQUEST_PlaidLinkPage && resultCode == Result.Ok && data != null)
            {
                bool needUpdateParent = data.GetBooleanExtra(KEY_NeedUpdateParent, false);
                if (needUpdateParent)
                {
                    this.needUpdateParent = true;
                    PopulateTable();
                }
            }
            else if (requestCode == (int)REQUEST_EditPlaidTemplatePage && resultCode == Result.Ok && data != null)
            {
                bool needUpdateParent = data.GetBooleanExtra(KEY_NeedUpdateParent, false);
                if (needUpdateParent)
                {
                    this.needUpdateParent = true;
                    PopulateTable();
                }
            }
            base.OnActivityResult(requestCode, resultCode, data);
        }

        /// <summary>
        /// Always reports Result.Ok; whether the caller should refresh is carried in
        /// KEY_NeedUpdateParent.
        /// </summary>
        public override void Finish()
        {
            Intent data = new Intent();
            data.PutExtra(KEY_NeedUpdateParent, needUpdateParent);
            SetResult(Result.Ok, data);
            base.Finish();
        }

        public async void PopulateTable(bool showLoading = true)
        {
            HideNoData();

            // Passing a Loading shows a progress indicator during the fetch; null fetches without
            // one.
            dataList = await transactionController.GetPlaidList(showLoading ? new Loading(this) : null);

            // RefreshMenuList is given to the adapter as a callback, and page gives the adapter a
            // way back to this activity.
            adapter = new LinkBankAdapter(dataList, RefreshMenuList);
            adapter.page = this;
            dataListView.SetAdapter(adapter);

            // An empty result shows the panel and attaches no swipe helper.
            if (dataList.Count == 0)
            {
                noDataView.Visibility = ViewStates.Visible;
            }
            else
            {
                noDataView.Visibility = ViewStates.Gone;

                // The helper of the previous load is detached: it holds the old adapter.
                itemTouchHelper?.AttachToRecyclerView(null);
                itemTouchHelper = new ItemTouchHelper(new LinkBankSwipeCallback(adapter, this));
                itemTouchHelper.AttachToRecyclerView(dataListView);
            }
            RefreshMenuList();
        }

        /// <summary>
        /// Intentionally left empty here; it is still called after each load and by the adapter.
        /// </summary>
        public override void RefreshMenuList()
        {

        }

        public void AddLink(long plaidId = 0)
        {
            var intent = new Intent(this, typeof(PlaidLinkPage));
            // The default plaidId of 0 is passed when starting a new link, while other values name
            // an existing record.
            intent.PutExtra(KEY_ID, plaidId);
            this.StartActivityForResult(intent, REQUEST_PlaidLinkPage);
        }
        /// <summary>
        /// Passes the institution and account names so the template page can label the record
        /// without reloading it.
        /// </summary>
        public void EditPlaidTemplate(long plaidId, string institutionName, string accountName)
        {
            var intent = new Intent(this, typeof(EditPlaidTemplatePage));
            intent.PutExtra(KEY_PlaidID, plaidId);
            intent.PutExtra(KEY_InstitutionName, institutionName);
            intent.PutExtra(KEY_AccountName, accountName);
            this.StartActivityForResult(intent, (int)REQUEST_EditPlaidTemplatePage);
        }
    }
}
