/*
 * Lists the reports waiting for the user's approval and lets the user approve or decline them, one
 * at a time by swiping a row or several at once through select mode and the menu buttons. Populate
 * loads the reports and builds a new adapter and a new swipe helper on every load. Tapping a row
 * outside select mode opens the detail page for a result, and an Ok result reloads the list. The
 * adapter keeps the rows and the selected IDs, and calls back into RefreshMenuList so the approve
 * and decline buttons appear only while something is selected. Approving or declining sends the
 * comma-joined IDs to the controller, whose callbacks either remove the rows or redraw them in
 * place.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

using AndroidX.RecyclerView.Widget;

using ObviLin.Droid.Controls;
using Newtonsoft.Json;
using SharedCode;
using SharedCode.Controller;
using SharedCode.Entity;

using Color = Android.Graphics.Color;
using Orientation = Android.Widget.Orientation;
using ViewGroup = Android.Views.ViewGroup;

namespace ObviLin.Droid.Activities
{
    /// <summary>
    /// Screen size and orientation changes are declared as handled by the activity itself, and the
    /// screen stays in portrait, so a rotation does not recreate the page or lose the loaded list.
    /// </summary>
    [Activity(Theme = "@style/AppTheme", ConfigurationChanges = Android.Content.PM.ConfigChanges.ScreenSize | Android.Content.PM.ConfigChanges.Orientation, ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    class ApproveReportPage : RecyclerViewActivity
    {
        private ReportController reportController;
        private MenuList menuList;
        private IMenuItem btnMenu;
        /// <summary>
        /// Replaced on every Populate; the menu and button lambdas read this field when they run,
        /// so they act on the adapter of the latest load.
        /// </summary>
        private ApproveReportAdapter adapter;
        /// <summary>
        /// Kept between loads so the next Populate can detach it from the list view.
        /// </summary>
        private ItemTouchHelper itemTouchHelper;

        public ApproveReportPage() : base(false)
        {
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SupportActionBar.Title = Lang.Text("m_234");

            reportController = new ReportController();

            // Populate is async void and is not awaited, so OnCreate goes on building the menu
            // while the reports load.
            Populate();

            menuList = new MenuList(this, toolbar.Id, 200);
            rootLayout.AddView(menuList);

            // These two buttons act on the adapter's current selection; RefreshMenuList shows them
            // only while at least one row is selected.
            var btnApproveReport = menuList.AddButton(this, "btnApproveReport", Resource.Drawable.icon_approve, Lang.Text("m_022"), true);
            var btnDeclineReport = menuList.AddButton(this, "btnDeclineReport", Resource.Drawable.icon_decline, Lang.Text("m_088"), true);
            menuList.AddSeparator(this);
            //add goto button
            var btnApprovedReport = menuList.AddButton(this, "btnApprovedReport", Resource.Drawable.icon_approved, Lang.Text("m_645"), false);
            menuList.AddSeparator(this);

            // The four callbacks enter and leave select mode and tick or clear every row, each
            // through the adapter field at the moment it runs.
            menuList.InitSelectButton(this, () => { adapter.ShowCheckBox(); }, () => { adapter.HideCheckBox(); }, () => adapter.SelectAll(), () => adapter.UnselectAll());

            btnApproveReport.ClickAction(() => { ApproveReports(adapter.SelectedIDs); });
            btnDeclineReport.ClickAction(() =>
            {
                DeclineReports(adapter.SelectedIDs);
            });
            btnApprovedReport.ClickAction(() =>
            {
                StartActivity(new Intent(Android.App.Application.Context, typeof(ApprovedReportPage)));
            });
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            base.OnCreateOptionsMenu(menu);
            // The item gets a generated ID, so the page keeps the item itself and compares IDs in
            // OnOptionsItemSelected.
            btnMenu = menu.Add(0, View.GenerateViewId(), 1, Resource.String.line_common_more).SetIcon(Resource.Drawable.icon_navbar_menu);
            btnMenu.SetShowAsAction(ShowAsAction.Always);
            menuList.ShowBadgeOnBar(btnMenu);
            return true;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // Only the "more" item toggles the menu list; every item is still passed on to the
            // base class.
            if (item.ItemId == btnMenu.ItemId)
            {
                menuList.ToggleMenu();
            }
            return base.OnOptionsItemSelected(item);
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            // A report approved or declined on its detail page leaves this list.
            if (requestCode == CommonActivity.REQUEST_ReportDetailPage && resultCode == Result.Ok)
            {
                Populate();
            }
            base.OnActivityResult(requestCode, resultCode, data);
        }

        /// <summary>
        /// Called by the adapter after each selection change and at the end of every Populate.
        /// </summary>
        public override void RefreshMenuList()
        {
            // Returns before the first load has built an adapter, since there is no selection to
            // show yet.
            if(this.adapter == null)
            {
                return;
            }

            // For example, ticking two rows gives a count of 2 and shows both buttons; unticking
            // the last one hides them again.
            if (adapter.SelectedIDs.Count > 0)
            {
                menuList.GetBtn("btnApproveReport").Hidden = false;
                menuList.GetBtn("btnDeclineReport").Hidden = false;

            }
            else
            {
                menuList.GetBtn("btnApproveReport").Hidden = true;
                menuList.GetBtn("btnDeclineReport").Hidden = true;
            }
            // Runs after the visibility changes so the separators follow the buttons that are now
            // shown.
            menuList.RefreshSeparator();
        }

        /// <summary>
        /// Each load rebuilds the adapter and the swipe helper from the controller's answer; it
        /// runs on first start, after an Ok result from the detail page and from RefreshPage.
        /// </summary>
        public async void Populate()
        {
            // Clears any no-data message from a previous empty load before the new list arrives.
            HideNoData();
            var list = await reportController.GetApproveReport();
            adapter = new ApproveReportAdapter(list, this.RefreshMenuList);
            adapter.RowClick += (s, e) =>
            {
                Intent activity = new Intent(this, typeof(ReportDetailPage));
                // The detail page gets the report as JSON and the approve-mode flag; it is started
                // for a result so OnActivityResult can reload this list.
                activity.PutExtra(CommonActivity.KEY_ApproveMode, true);
                activity.PutExtra(CommonActivity.KEY_Report, JsonConvert.SerializeObject(e));
                this.StartActivityForResult(activity, CommonActivity.REQUEST_ReportDetailPage);
            };
            dataListView.SetAdapter(adapter);
            // A null list gives null > 0, which is false, so both a null and an empty answer show
            // the no-data message.
            if (list?.Count > 0)
            {
                // The swipe helper is attached only when there is data. The helper of the previous
                // load is detached: it holds the old adapter.
                itemTouchHelper?.AttachToRecyclerView(null);
                itemTouchHelper = new ItemTouchHelper(new ApproveReportSwipeCallback(adapter, this));
                itemTouchHelper.AttachToRecyclerView(dataListView);
            }
            else
            {
                ShowNoData(Resource.String.m_820);
            }
            // Brings the menu buttons in line with the selection of the new adapter.
            RefreshMenuList();
        }

        /// <summary>
        /// Joins the IDs with commas, so [12, 40] is sent as "12,40".
        /// </summary>
        public void ApproveReports(List<long> reportIds, Action<bool> callback = null)
        {
            // One callback removes the rows from the list and the other redraws them where they
            // are, which also brings a swiped row back into view.
            reportController.ApproveReports(String.Join(",", reportIds), () => { adapter.DeleteItem(reportIds); }, () => { adapter.ReloadItem(reportIds); }, new Loading(this));
        }

        public void DeclineReports(List<long> reportIds, Action<bool> callback = null)
        {
            // Same flow as ApproveReports, with the decline call on the controller.
            reportController.DeclineReports(String.Join(",", reportIds), () => { adapter.DeleteItem(reportIds); }, () => { adapter.ReloadItem(reportIds); }, new Loading(this));
        }

        public void RefreshPage()
        {
            // Closes the menu list first so it does not stay open over the reloaded list.
            menuList.HideMenu();
            Populate();
        }
    }

    /// <summary>
    /// Holds the reports shown on the page and builds each row in code; selection state and select
    /// mode come from CommonAdapter.
    /// </summary>
    class ApproveReportAdapter : CommonAdapter
    {
        public List<ReportEntity> dataList;

        public ApproveReportAdapter(List<ReportEntity> dataList, Action refreshMenuListCallback) : base(refreshMenuListCallback)
        {
            this.dataList = dataList;
        }

        public override void OnBindViewHolder(AndroidX.RecyclerView.Widget.RecyclerView.ViewHolder holder, int position)
        {
            var vh = holder as ApproveReportHolder;
            var row = this.dataList[position];
            vh.ID = row.ID;
            vh.ReportTitle.Text = row.ReportTitle2;
            // The plural text is used only when the count is above 1: 3 gives "3 " plus the
            // plural, while 0 and 1 both use the singular.
            vh.ExpenseCount.Text = $"{row.ExpenseCount} {(row.ExpenseCount > 1 ? Lang.Text("m_125") : Lang.Text("m_114"))}";
            vh.Author.Text = row.UserFirstName + " " + row.UserLastName;
            vh.Total.Text = $"{Lang.Text("m_298")}: {Currency.GetCurrencyString(row.UserTotal, row.CountryLetterCode)}";

            // Rows are striped by position: position 0 gets C_FAFAFA, position 1 gets C_F5F5F5,
            // and so on.
            Color color = position % 2 == 0 ? Colour.C_FAFAFA.AndroidColor : Colour.C_F5F5F5.AndroidColor;
            vh.ItemView.SetBackgroundColor(color);
            // The ripple wraps the stripe colour just set as its content, and its single empty
            // state matches every state, so the touch feedback is drawn over the stripe.
            var rippleDrawable = new Android.Graphics.Drawables.RippleDrawable(new Android.Content.Res.ColorStateList(new int[][] { new int[] { } }, new int[] { Colour.C_5CBDFF.AndroidColor }), vh.ItemView.Background, null);
            vh.ItemView.Background = rippleDrawable;
            // In select mode the checkbox is moved on screen with a 15dp start margin and ticked
            // from the selected IDs.
            if (selectMode)
            {
                ((ViewGroup.MarginLayoutParams)vh.ChkBox.LayoutParameters).MarginStart = Tools.ConvertDpToPixel(15);
                vh.ChkBox.Checked = SelectedIDs.Contains(vh.ID);
            }
            else
            {
                ((ViewGroup.MarginLayoutParams)vh.ChkBox.LayoutParameters).MarginStart = -Tools.ConvertDpToPixel(30);
                vh.ChkBox.Checked = false;
            }
        }

        /// <summary>
        /// The selection is cleared before every row's ID is added, so an ID is never added twice.
        /// </summary>
        public override void SelectAll()
        {
            SelectedIDs.Clear();
            foreach (ReportEntity item in dataList)
            {
                SelectedIDs.Add(item.ID);
            }
            // Redraws all rows so the ticks show, then lets the page show the approve and decline
            // buttons.
            NotifyDataSetChanged();
            RefreshMenuList();
        }

        /// <summary>
        /// Builds the row tree: a RelativeLayout with the checkbox at the start and a vertical
        /// column holding the title, a row with expense count and author, and the total.
        /// </summary>
        public override AndroidX.RecyclerView.Widget.RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            int padding_2dp = Tools.ConvertDpToPixel(2);
            int padding_5dp = Tools.ConvertDpToPixel(5);
            int padding_10dp = Tools.ConvertDpToPixel(10);
            int padding_20dp = Tools.ConvertDpToPixel(20);
            int padding_30dp = Tools.ConvertDpToPixel(30);

            var rootLayout = new RelativeLayout(parent.Context);
            rootLayout.Id = View.GenerateViewId();
            var rootLayoutLP = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            rootLayout.LayoutParameters = rootLayoutLP;
            rootLayout.SetPadding(0, 0, 0, 0);
            rootLayout.SetBackgroundColor(Colour.C_FAFAFA.AndroidColor);

            // ColorStateList takes the first state that matches; the empty state matches
            // everything, so it must come after the checked state.
            int[][] states = new int[][] {
                    new int[] { Android.Resource.Attribute.StateChecked }, // checked
                    new int[] { }  // unchecked
                };
            int[] colors = new int[] {
                    Colour.C_5CBDFF.AndroidColor,
                    Colour.C_9A9A9A.AndroidColor
                };
            Android.Content.Res.ColorStateList colorStateList = new Android.Content.Res.ColorStateList(states, colors);

            CheckBox chkBox = new CheckBox(parent.Context);
            chkBox.Id = View.GenerateViewId();
            var chkBoxLp = new RelativeLayout.LayoutParams(padding_30dp, padding_30dp);
            chkBoxLp.AddRule(LayoutRules.CenterVertical);
            chkBoxLp.AddRule(LayoutRules.AlignParentStart);
            // The row starts with the checkbox hidden off the left edge; OnBindViewHolder moves it
            // in or out by the same margin.
            chkBoxLp.MarginStart = -padding_30dp;
            chkBox.LayoutParameters = chkBoxLp;
            chkBox.ButtonTintList = colorStateList;
            // The checkbox takes no taps of its own, so a tap reaches the row and RowClickHandler
            // toggles the box.
            chkBox.Clickable = false;
            rootLayout.AddView(chkBox);

            LinearLayout mainContentRootLayout = new LinearLayout(parent.Context);
            mainContentRootLayout.Id = View.GenerateViewId();
            mainContentRootLayout.Orientation = Orientation.Vertical;
            var mainContentLp = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            mainContentLp.SetMargins(padding_20dp, padding_10dp, padding_20dp, padding_10dp);
            mainContentLp.AddRule(LayoutRules.EndOf, chkBox.Id);
            mainContentLp.AddRule(LayoutRules.AlignParentTop);
            mainContentLp.AddRule(LayoutRules.AlignParentEnd);
            mainContentRootLayout.LayoutParameters = mainContentLp;
            rootLayout.AddView(mainContentRootLayout);

            TextView reportTitleTxtView = new TextView(parent.Context);
            reportTitleTxtView.Id = View.GenerateViewId();
            reportTitleTxtView.SetTextSize(Android.Util.ComplexUnitType.Dip, 16);
            reportTitleTxtView.SetPadding(0, padding_2dp, 0, padding_2dp);
            reportTitleTxtView.SetTextColor(Colour.C_2B2B2B.AndroidColor);
            reportTitleTxtView.SetTypeface(Android.Graphics.Typeface.Default, Android.Graphics.TypefaceStyle.Bold);
            mainContentRootLayout.AddView(reportTitleTxtView);

            LinearLayout bottomLayout = new LinearLayout(parent.Context);
            bottomLayout.Orientation = Orientation.Horizontal;
            var bottomLayoutLP = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            bottomLayout.LayoutParameters = bottomLayoutLP;
            bottomLayout.SetGravity(GravityFlags.CenterVertical);
            mainContentRootLayout.AddView(bottomLayout);

            TextView expenseCountTxtView = new TextView(parent.Context);
            expenseCountTxtView.Id = View.GenerateViewId();
            expenseCountTxtView.SetTextSize(Android.Util.ComplexUnitType.Dip, 15);
            expenseCountTxtView.SetPadding(0, padding_2dp, 0, padding_2dp);
            expenseCountTxtView.SetTextColor(Colour.C_2B2B2B.AndroidColor);
            LinearLayout.LayoutParams expenseCountTxtViewLP = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            // A weight of 1 gives the expense count all spare width, which pushes the author text
            // to the end of the row.
            expenseCountTxtViewLP.Weight = 1;
            expenseCountTxtView.LayoutParameters = expenseCountTxtViewLP;
            bottomLayout.AddView(expenseCountTxtView);

            TextView authorTxtView = new TextView(parent.Context);
            authorTxtView.SetTextSize(Android.Util.ComplexUnitType.Dip, 15);
            authorTxtView.Id = View.GenerateViewId();
            authorTxtView.SetPadding(0, padding_2dp, 0, padding_2dp);
            authorTxtView.SetTextColor(Colour.C_2B2B2B.AndroidColor);
            authorTxtView.TextAlignment = TextAlignment.ViewEnd;
            bottomLayout.AddView(authorTxtView);

            TextView totalTxtView = new TextView(parent.Context);
            totalTxtView.Id = View.GenerateViewId();
            totalTxtView.SetTextSize(Android.Util.ComplexUnitType.Dip, 15);
            totalTxtView.SetPadding(0, padding_2dp, 0, padding_2dp);
            totalTxtView.SetTextColor(Colour.C_2B2B2B.AndroidColor);
            mainContentRootLayout.AddView(totalTxtView);

            // A view not yet attached is its own root, so the holder wraps rootLayout; its taps go
            // to RowClickHandler.
            var itemView = new ApproveReportHolder(rootLayout.RootView, RowClickHandler)
            {
                ChkBox = chkBox,
                ReportTitle = reportTitleTxtView,
                ExpenseCount = expenseCountTxtView,
                Author = authorTxtView,
                Total = totalTxtView
            };
            return itemView;
        }

        /// <summary>
        /// A null data list counts as zero rows.
        /// </summary>
        public override int ItemCount => dataList?.Count ?? 0;

        /// <summary>
        /// In select mode a tap toggles the box and adds or removes the row's ID; otherwise it
        /// raises RowClick with the row, which the page turns into the detail page.
        /// </summary>
        public void RowClickHandler(int position, ApproveReportHolder vh, bool fromImgView)
        {
            ReportEntity row = this.dataList[position];
            if (selectMode)
            {
                vh.ChkBox.Checked = !vh.ChkBox.Checked;
                if (vh.ChkBox.Checked)
                {
                    SelectedIDs.Add(vh.ID);
                }
                else
                {
                    SelectedIDs.Remove(vh.ID);
                }
                RefreshMenuList();
            }
            else
            {
                RowClick?.Invoke(this, row);
            }
        }

        public event EventHandler<ReportEntity> RowClick;

        /// <summary>
        /// Removes the row at the given position and animates only that row away.
        /// </summary>
        public void DeleteRow(int position)
        {
            dataList.RemoveAt(position);
            NotifyItemRemoved(position);
        }

        /// <summary>
        /// Removes the first row matching each ID and tells the list of each removal at that row's
        /// current index; an ID with no row is skipped.
        /// </summary>
        public void DeleteItem(List<long> list)
        {
            foreach (long reportId in list)
            {
                // For example, with IDs [5, 7, 9] and input [7], index 1 is removed and reported;
                // the break stops after the first match.
                for (int i = 0; i < this.dataList.Count; i++)
                {
                    if (this.dataList[i].ID == reportId)
                    {
                        this.dataList.RemoveAt(i);
                        NotifyItemRemoved(i);
                        break;
                    }
                }
            }
            // The list may be SelectedIDs itself, so a copy is walked while the IDs are removed.
            foreach (long reportId in list.ToList())
            {
                SelectedIDs.Remove(reportId);
            }
            // The selection may now be empty, so the page rechecks which buttons to show.
            RefreshMenuList();
        }

        /// <summary>
        /// Rebinds the first row with this ID, which resets its look and brings it back after a
        /// swipe; nothing happens if no row has the ID.
        /// </summary>
        public void ReloadItem(long id)
        {
            for (int i = 0; i < this.dataList.Count; i++)
            {
                if (this.dataList[i].ID == id)
                {
                    NotifyItemChanged(i);
                    return;
                }
            }
        }

        /// <summary>
        /// Redraws every row whose report stayed in the list after a call to the controller.
        /// </summary>
        public void ReloadItem(List<long> list)
        {
            foreach (long reportId in list)
            {
                ReloadItem(reportId);
            }
        }
    }

    /// <summary>
    /// Keeps the row's report ID and its views so OnBindViewHolder and the swipe callback can reach
    /// them without lookups.
    /// </summary>
    class ApproveReportHolder : AndroidX.RecyclerView.Widget.RecyclerView.ViewHolder
    {
        public long ID { get; set; }
        public CheckBox ChkBox { get; set; }
        public TextView ReportTitle { get; set; }
        public TextView ExpenseCount { get; set; }
        public TextView Total { get; set; }
        public TextView Author { get; set; }

        public ApproveReportHolder(View itemView, Action<int, ApproveReportHolder, bool> listener) : base(itemView)
        {
            // LayoutPosition is read when the tap happens, not when the holder is made, because
            // holders are reused for other positions.
            itemView.Click += (s, e) => listener(base.LayoutPosition, this, false);
        }
    }

    /// <summary>
    /// Turns a horizontal swipe on a row into approving or declining that single report, and draws
    /// the colours, icons and labels behind the row while it moves.
    /// </summary>
    class ApproveReportSwipeCallback : CommonSwipeCallback
    {
        private ApproveReportAdapter adapter;
        private ApproveReportPage page;
        private long vhId;

        /// <summary>
        /// Passes the left and right flags, the two directions OnSwiped handles.
        /// </summary>
        public ApproveReportSwipeCallback(ApproveReportAdapter adapter, ApproveReportPage page) : base(0, ItemTouchHelper.Right | ItemTouchHelper.Left)
        {
            this.adapter = adapter;
            this.page = page;
        }

        public override void OnChildDraw(Android.Graphics.Canvas c, AndroidX.RecyclerView.Widget.RecyclerView recyclerView, AndroidX.RecyclerView.Widget.RecyclerView.ViewHolder viewHolder, float dX, float dY, int actionState, bool isCurrentlyActive)
        {
            // The base draws the moving row first; the backgrounds, icons and texts are then
            // passed to the base's drawing overload.
            base.OnChildDraw(c, recyclerView, viewHolder, dX, dY, actionState, isCurrentlyActive);

            // The decline set is red and the approve set is green, matching a right swipe
            // declining and a left swipe approving in OnSwiped.
            var deleteIcon = recyclerView.Context.GetDrawable(Resource.Drawable.icon_decline);
            var deleteBg = new Android.Graphics.Drawables.ColorDrawable(Colour.C_E90006.AndroidColor);
            string deleteStr = Lang.Text("m_085");

            var submitIcon = recyclerView.Context.GetDrawable(Resource.Drawable.icon_approve);
            var submitBg = new Android.Graphics.Drawables.ColorDrawable(Colour.C_00C90A.AndroidColor);
            string submitStr = Lang.Text("m_020");

            OnChildDraw(c, dX, viewHolder.ItemView, deleteBg, deleteIcon, deleteStr, submitBg, submitIcon, submitStr);
        }

        public override void OnSwiped(AndroidX.RecyclerView.Widget.RecyclerView.ViewHolder viewHolder, int direction)
        {
            ApproveReportHolder vh = (ApproveReportHolder)viewHolder;
            // Stores the swiped row's report ID in the callback.
            vhId = vh.ID;

            // A right swipe declines and a left swipe approves; either way the row is removed or
            // redrawn by the controller's callbacks.
            if (direction == ItemTouchHelper.Right)
            {
                page.DeclineReports(new List<long>() { vh.ID });
            }
            else if (direction == ItemTouchHelper.Left)
            {
                page.ApproveReports(new List<long>() { vh.ID });
            }
            else
            {
                // Any other direction just rebinds the row so it returns to its place.
                this.adapter.NotifyItemChanged(vh.AdapterPosition);
            }
        }
    }
}
