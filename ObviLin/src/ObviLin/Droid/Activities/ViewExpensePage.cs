/*
 * Shows expenses passed as JSON in the intent in a swipeable pager, with a menu that follows the
 * expense on screen. OnCreate reads the collections and mode flags, builds a ViewPager2 whose
 * adapter asks this page for each fragment, and keeps idx in step with the shown page.
 * RefreshMenuList then sets the title, the comment badge and which buttons are visible for
 * expenseList[idx]. Approve and decline send only the current expense and close the page. Finish
 * returns needUpdateParent to the caller once those actions or a comment result have set it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using AndroidX.ViewPager2.Adapter;
using AndroidX.ViewPager2.Widget;
using Newtonsoft.Json;
using ObviLin.Droid.Controls;
using SharedCode;
using SharedCode.Controller;
using SharedCode.Entity;

namespace ObviLin.Droid.Activities
{
    /// <summary>
    /// Read-only expense viewer: one ViewExpensePagerFragment per entry of KEY_ExpenseList,
    /// opened at KEY_ExpenseID, swiping between them. KEY_Report and KEY_Receipt map report IDs to
    /// the report and its attachments (missing attachments are loaded by the fragments).
    /// The menu opens the comments and, in approve mode, approves or declines the shown expense.
    /// KEY_NeedUpdateParent goes back when something changed.
    /// </summary>
    [Activity(Label = "@string/m_114", Theme = "@style/AppTheme", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize, ScreenOrientation = ScreenOrientation.Portrait)]
    class ViewExpensePage : CommonActivityWithToolbar
    {
        /// <summary>
        /// Public so ViewExpensePagerAdapter can count the pages; OnCreate always leaves it
        /// non-null.
        /// </summary>
        public List<ExpenseEntity> expenseList;
        Dictionary<long, ReportEntity> reportDict;
        Dictionary<long, List<ReceiptEntity>> receiptDict;
        /// <summary>
        /// Keyed by pager position; only the newest fragment for each position is kept.
        /// </summary>
        readonly Dictionary<int, ViewExpensePagerFragment> fragments = new Dictionary<int, ViewExpensePagerFragment>();
        /// <summary>
        /// approveMode enables approve and decline. viewMode and duplicateExpenseMode each turn
        /// that off again, and duplicateExpenseMode also hides comments.
        /// </summary>
        bool approveMode, viewMode, duplicateExpenseMode;
        /// <summary>
        /// Index into expenseList of the page on screen; the menu actions and OnActivityResult act
        /// on this entry.
        /// </summary>
        int idx;
        ViewPager2 pager;
        MenuList menuList;
        /// <summary>
        /// Set in OnCreateOptionsMenu, which may run after OnCreate has already called
        /// RefreshMenuList, hence the null-conditional uses.
        /// </summary>
        IMenuItem btnMenu;
        ExpenseController expenseController;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            expenseController = new ExpenseController();
            // A missing extra is read as an empty string, and the ?? fallback gives an empty
            // collection whenever deserializing yields null.
            reportDict = JsonConvert.DeserializeObject<Dictionary<long, ReportEntity>>(Intent.GetStringExtra(KEY_Report) ?? "") ?? new Dictionary<long, ReportEntity>();
            receiptDict = JsonConvert.DeserializeObject<Dictionary<long, List<ReceiptEntity>>>(Intent.GetStringExtra(KEY_Receipt) ?? "") ?? new Dictionary<long, List<ReceiptEntity>>();
            expenseList = JsonConvert.DeserializeObject<List<ExpenseEntity>>(Intent.GetStringExtra(KEY_ExpenseList) ?? "") ?? new List<ExpenseEntity>();
            // Without a list, the single expense under KEY_Expense is used. If that is absent too,
            // the list stays empty and the pager has no pages.
            if (expenseList.Count == 0)
            {
                var expense = JsonConvert.DeserializeObject<ExpenseEntity>(Intent.GetStringExtra(KEY_Expense) ?? "");
                if (expense != null)
                    expenseList.Add(expense);
            }
            approveMode = Intent.GetBooleanExtra(KEY_ApproveMode, false);
            viewMode = Intent.GetBooleanExtra(KEY_ViewMode, false);
            duplicateExpenseMode = Intent.GetBooleanExtra(KEY_DuplicateExpenseMode, false);
            var expenseId = Intent.GetLongExtra(KEY_ExpenseID, 0);
            // FindIndex gives -1 when no expense has the ID, and Math.Max turns that into the
            // first page. Example: IDs 5, 8, 9 with expenseId 8 give idx 1; expenseId 7 gives -1
            // and then 0.
            idx = Math.Max(0, expenseList.FindIndex(w => w.ID == expenseId));

            pager = new ViewPager2(this);
            pager.Id = View.GenerateViewId();
            var lp = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.WrapContent);
            // Together with AlignParentBottom, this fills the space between the toolbar and the
            // bottom of the root layout.
            lp.AddRule(LayoutRules.Below, toolbar.Id);
            lp.AddRule(LayoutRules.AlignParentBottom);
            pager.LayoutParameters = lp;
            pager.Adapter = new ViewExpensePagerAdapter(this);
            rootLayout.AddView(pager);

            // Added after the pager, so the drop-down menu draws above the pages.
            menuList = new MenuList(this, toolbar.Id, 200);
            rootLayout.AddView(menuList);
            var btnComment = menuList.AddButton(this, "btnComment", Resource.Drawable.ic_comment, Lang.Text(Resource.String.R_2048), true);
            var btnApproveExpense = menuList.AddButton(this, "btnApproveExpense", Resource.Drawable.ic_tick, Lang.Text(Resource.String.R_2012), true);
            var btnDeclineExpense = menuList.AddButton(this, "btnDeclineExpense", Resource.Drawable.ic_del, Lang.Text(Resource.String.R_2047), true);

            btnComment.ClickAction(() =>
            {
                // No list is passed, so the comment page reads the comments from the server.
                var intent = new Intent(this, typeof(CommentPage));
                // The index is read at tap time, so the comment page opens for whichever expense
                // is shown then.
                intent.PutExtra(KEY_RequestID, expenseList[idx].ID);
                intent.PutExtra(KEY_IsReport, false);
                // The result comes back in OnActivityResult, which updates the comment count.
                StartActivityForResult(intent, REQUEST_CommentPage);
                menuList.HideMenu();
            });
            btnApproveExpense.ClickAction(() =>
            {
                menuList.HideMenu();
                // Only the shown expense is sent. The callback closes the page with
                // needUpdateParent set, so the caller can reload.
                expenseController.ApproveExpenses(new List<ExpenseEntity> { expenseList[idx] }, allFinished =>
                {
                    needUpdateParent = true;
                    Finish();
                }, null, GetLoading());
            });
            btnDeclineExpense.ClickAction(() =>
            {
                menuList.HideMenu();
                // Same as approve: one expense, then close and tell the caller to refresh.
                expenseController.DeclineExpenses(new List<ExpenseEntity> { expenseList[idx] }, allFinished =>
                {
                    needUpdateParent = true;
                    Finish();
                }, null, GetLoading());
            });

            // Swipes move idx and redraw the menu for the new expense.
            pager.RegisterOnPageChangeCallback(new ViewPager2OnPageChangeCallback(position =>
            {
                idx = position;
                RefreshMenuList();
            }));
            // Jumps to the starting expense without animation, then refreshes now rather than
            // waiting for the page-change callback.
            pager.SetCurrentItem(idx, false);
            RefreshMenuList();
        }

        /// <summary>
        /// A fragment created again for a position takes over what the earlier one loaded.
        /// </summary>
        public ViewExpensePagerFragment CreatePage(int position)
        {
            var e = expenseList[position];
            // The parent is looked up only among the loaded expenses, and only when ParentID names
            // another expense. A ParentID of 0 or equal to the expense's own ID gives null, as
            // does a parent outside the list.
            var parent = e.ParentID > 0 && e.ParentID != e.ID ? expenseList.FirstOrDefault(w => w.ID == e.ParentID) : null;
            fragments.TryGetValue(position, out var cached);
            var fragment = new ViewExpensePagerFragment(e, receiptDict, parent, cached, duplicateExpenseMode, RefreshMenuList);
            // Replaces any earlier entry, so the next fragment for this position receives this
            // one.
            fragments[position] = fragment;
            return fragment;
        }

        public override void RefreshMenuList()
        {
            // menuList is null until OnCreate creates it, and OnCreateOptionsMenu also calls this
            // method. An empty list has no expenseList[idx].
            if (menuList == null || expenseList.Count == 0)
                return;

            var e = expenseList[idx];
            // The report title is used when ReportID is in reportDict with a non-null entry;
            // otherwise the default title is used.
            Title = reportDict.TryGetValue(e.ReportID, out var report) && report != null ? report.ReportTitle2 : Lang.Text(Resource.String.m_114);

            // Comments belong to the expense under review, not to the duplicates shown beside it.
            var btnComment = menuList.GetBtn("btnComment");
            // Also hidden for an expense without a positive ID.
            btnComment.Hidden = duplicateExpenseMode || e.ID <= 0;
            // With unread comments, the badge shows their number and the third argument is true;
            // otherwise it shows the total count with false.
            if (e.HasNewComments)
                btnComment.SetBadge((int)e.NewCommentCount, false, true);
            else
                btnComment.SetBadge((int)e.CommentCount, false, false);

            // Example: approveMode true with viewMode and duplicateExpenseMode both false shows
            // both buttons; setting either of the other flags hides them.
            var canApprove = approveMode && !viewMode && !duplicateExpenseMode;
            menuList.GetBtn("btnApproveExpense").Hidden = !canApprove;
            menuList.GetBtn("btnDeclineExpense").Hidden = !canApprove;

            // The toolbar icon is shown only when some menu entry is visible.
            btnMenu?.SetVisible(!btnComment.Hidden || canApprove);
            menuList.ShowBadgeOnBar(btnMenu);
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            base.OnCreateOptionsMenu(menu);
            // Adds the icon that opens menuList, then refreshes so its visibility and badge match
            // the current expense.
            btnMenu = menu.Add(0, View.GenerateViewId(), 0, Resource.String.m_162).SetIcon(Resource.Drawable.ic_menu);
            btnMenu.SetShowAsAction(ShowAsAction.Always);
            RefreshMenuList();
            return true;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // Only this icon toggles the list; every item still goes on to the base handler.
            if (btnMenu != null && item.ItemId == btnMenu.ItemId)
            {
                menuList.ToggleMenu();
            }
            return base.OnOptionsItemSelected(item);
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            // Only an OK result with data changes anything. KEY_Num carries the new comment count,
            // or 0 when it is missing.
            if (requestCode == REQUEST_CommentPage && resultCode == Result.Ok && data != null)
            {
                var e = expenseList[idx];
                e.CommentCount = data.GetIntExtra(KEY_Num, 0);
                // The comments have just been seen, so the unread state is cleared and the caller
                // is told to refresh.
                e.HasNewComments = false;
                needUpdateParent = true;
                RefreshMenuList();
            }
        }

        public override void Finish()
        {
            // The result is set only when something changed; otherwise the caller gets the
            // activity's default result.
            if (needUpdateParent)
            {
                var intent = new Intent();
                intent.PutExtra(KEY_NeedUpdateParent, needUpdateParent);
                SetResult(Result.Ok, intent);
            }
            base.Finish();
        }
    }

    /// <summary>
    /// Pages of ViewExpensePage, one per expense; the page builds each fragment.
    /// </summary>
    class ViewExpensePagerAdapter : FragmentStateAdapter
    {
        readonly ViewExpensePage page;

        /// <summary>
        /// Passing the activity ties the fragments to its fragment manager and lifecycle.
        /// </summary>
        public ViewExpensePagerAdapter(ViewExpensePage page) : base(page)
        {
            this.page = page;
        }

        /// <summary>
        /// One page per expense, or none while the list is null.
        /// </summary>
        public override int ItemCount => page.expenseList?.Count ?? 0;

        public override Fragment CreateFragment(int position)
        {
            // Fragments are built by the page, so it can cache them and pass its shared data.
            return page.CreatePage(position);
        }
    }
}
