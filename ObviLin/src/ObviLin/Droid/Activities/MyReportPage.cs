/*
 * Shows the user's reports in three filtered lists (current, submitted, approved), with a
 * slide-out menu of actions whose visibility depends on which rows are selected. OnCreate builds
 * the menu and wires every button. PopulateTable fetches a list, replaces the adapter and swipe
 * helper, then calls RefreshMenuList, which matches adapter.SelectedIDs against dataList to decide
 * which actions to show. After a submit, delete or copy, or when a child screen returns OK, the
 * selection is cleared and the current list is reloaded through btnCurrent.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Newtonsoft.Json;
using SharedCode;
using SharedCode.Controller;
using SharedCode.Entity;
using ObviLin.Droid.Controls;
using Android.Views;
using System.Collections.Generic;
using System.Linq;

namespace ObviLin.Droid.Activities {
    /// <summary>
    /// The activity handles orientation and screen-size changes itself, so those changes do not
    /// recreate it, and it is locked to portrait.
    /// </summary>
    [Activity(Label = "@string/m_161", Theme = "@style/AppTheme",
        ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize,
        ScreenOrientation = ScreenOrientation.Portrait)]
    class MyReportPage : RecyclerViewActivity {
        ReportController reportController;
        TransactionController transactionController;

        /// <summary>
        /// Buttons on this list are looked up later by the string keys passed to AddButton, so
        /// RefreshMenuList depends on those keys staying the same.
        /// </summary>
        MenuList menuList;
        /// <summary>
        /// These stay null until OnCreateOptionsMenu runs, which is why the badge callback reaches
        /// btnMenu through ?.
        /// </summary>
        IMenuItem btnAdd, btnMenu;
        MenuButton btnNewRpt, btnCurrent, btnSubmitted, btnApproved;

        /// <summary>
        /// Holds the filter last chosen in SwitchView, and OnCreate loads whichever value it holds.
        /// </summary>
        public MyReportViewType viewType;

        /// <summary>
        /// Rows from the latest load. Selected IDs are resolved against this list with First, so
        /// every selected ID must be present in it.
        /// </summary>
        List<ReportEntity> dataList;
        MyReportAdapter adapter;
        /// <summary>
        /// A new helper is built for each non-empty load in PopulateTable.
        /// </summary>
        ItemTouchHelper swipeCallbackHelper;

        public MyReportPage () : base(false) {
        }

        protected override void OnCreate (Bundle savedInstanceState) {
            try {
                base.OnCreate(savedInstanceState);
                this.SetTitle(Resource.String.m_161);

                reportController = new ReportController();
                transactionController = new TransactionController();

                menuList = new MenuList(this, toolbar.Id, 200);
                rootLayout.AddView(menuList);

                btnNewRpt = menuList.AddButton(this, "btnNewRpt", Resource.Drawable.ic_file_document, Lang.Text(Resource.String.m_180));
                MenuButton btnTransaction = menuList.AddButton(this, "btnTransaction", Resource.Drawable.ic_transaction, Lang.Text(Resource.String.m_218));
                // Delete, copy and submit are the three buttons that RefreshMenuList shows or
                // hides by key.
                MenuButton btnDelete = menuList.AddButton(this, "btnDelete", Resource.Drawable.ic_delete_circle, Lang.Text(Resource.String.m_089), true);
                MenuButton btnCopyReport = menuList.AddButton(this, "btnCopyReport", Resource.Drawable.ic_copy, Lang.Text(Resource.String.m_252), true);
                MenuButton btnSubmitReport = menuList.AddButton(this, "btnSubmitReport", Resource.Drawable.ic_arrow_right_bold_circle, Lang.Text(Resource.String.m_172), true);
                menuList.AddSeparator(this);
                btnCurrent = menuList.AddButton(this, "btnCurrent", Resource.Drawable.ic_clock_outline, Lang.Text(Resource.String.m_92), false, true);
                btnSubmitted = menuList.AddButton(this, "btnSubmitted", Resource.Drawable.ic_check_outline, Lang.Text(Resource.String.m_262));
                btnApproved = menuList.AddButton(this, "btnApproved", Resource.Drawable.ic_chk_multi, Lang.Text(Resource.String.m_131));
                menuList.AddSeparator(this);
                // The lambdas read the adapter field when they run, not when they are created, so
                // they always act on the adapter from the latest load.
                menuList.InitSelectButton(this, () => adapter.ShowCheckBox(), () => adapter.HideCheckBox(), () => adapter.SelectAll(), () => adapter.UnselectAll());

                btnNewRpt.ClickAction(() => {
                    Intent intent = new Intent(this, typeof(EditReportPage));
                    StartActivityForResult(intent, REQUEST_EditReportPage);
                });

                btnTransaction.ClickAction(() => {
                    Intent intent = new Intent(this, typeof(MyTransactionPage));

                    // With exactly one report selected, the transaction screen receives that
                    // report as JSON and the session switches to its author, unless
                    // CheckAutoExpense returns true. With zero or several selected, the screen
                    // opens without a report.
                    if (adapter.SelectedIDs.Count == 1) {
                        // Send report object if there's only 1
                        var report = dataList.Where(w => w.ID == adapter.SelectedIDs[0]).First();

                        bool toAddExp = reportController.CheckAutoExpense(report, null, "addExpense");
                        if (!toAddExp) {
                            intent.PutExtra(KEY_Report, JsonConvert.SerializeObject(report));
                            Session.ViewingTransactionsOfUserID = report.AuthorUserID;
                        }
                    }

                    StartActivityForResult(intent, REQUEST_MyTransactionPage);
                });

                btnSubmitReport.ClickAction(() => {
                    // First would throw on an empty selection, but this button is shown only when
                    // RefreshMenuList found exactly one selected report.
                    var id = adapter.SelectedIDs.First();
                    reportController.SubmitReport(id.ToString(), () => {
                        adapter.ClearSelectedIDs();
                        btnCurrent.ClickAction();
                    }, null, new Loading(this));
                });

                btnDelete.ClickAction(() => {
                    // Unlike submit and copy, delete sends every selected ID.
                    reportController.DeleteReport(adapter.GetSelectedIDs(), () => {
                        adapter.ClearSelectedIDs();
                        btnCurrent.ClickAction();
                    }, null, new Loading(this));
                });

                btnCopyReport.ClickAction(() => {
                    // Copy is visible only when exactly one report is selected, so FirstOrDefault
                    // receives that report's ID.
                    reportController.CopyReport(adapter.SelectedIDs.FirstOrDefault(), () => {
                        adapter.ClearSelectedIDs();
                        btnCurrent.ClickAction();
                    }, null, new Loading(this));
                });

                // The success callbacks above call this action to clear the state and reload the
                // current list.
                btnCurrent.ClickAction(() => {
                    SwitchView(MyReportViewType.Current);
                });

                btnSubmitted.ClickAction(() => {
                    SwitchView(MyReportViewType.Submitted);
                });

                btnApproved.ClickAction(() => {
                    SwitchView(MyReportViewType.Approved);
                });

                PopulateTable(viewType);

                // A count above zero switches the toolbar info icon and shows the count as a badge
                // on the transaction button.
                transactionController.RefreshBadge((int request) => {
                    btnMenu?.SetIcon(request > 0 ? Resource.Drawable.ic_info_circle : Resource.Drawable.ic_information);
                    btnTransaction?.SetBadge(request);
                });
            } catch (Exception e) {
                // A failure during setup is logged and not rethrown, so the screen stays open with
                // whatever was wired before the failure.
                DbController.AddError(e);
            }
        }

        public override bool OnCreateOptionsMenu (IMenu menu) {
            base.OnCreateOptionsMenu(menu);

            // Item IDs are generated at runtime, so OnOptionsItemSelected compares against the
            // stored items' ItemId values, not fixed constants.
            btnAdd = menu.Add(0, View.GenerateViewId(), 0, Resource.String.m_290);
            btnAdd.SetIcon(Resource.Drawable.ic_add);
            btnAdd.SetShowAsAction(ShowAsAction.Always);

            btnMenu = menu.Add(0, View.GenerateViewId(), 1, Resource.String.R_2172);
            btnMenu.SetIcon(Resource.Drawable.ic_information);
            btnMenu.SetShowAsAction(ShowAsAction.Always);

            return true;
        }

        public override bool OnOptionsItemSelected (IMenuItem item) {
            if (item.ItemId == btnAdd.ItemId) {
                btnNewRpt.ClickAction();
            } else if (item.ItemId == btnMenu.ItemId) {
                menuList.ToggleMenu();
            }
            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// PopulateTable is async void and returns at its first await, so the field, button
        /// highlight and hidden menu all change before the new data arrives.
        /// </summary>
        public void SwitchView (MyReportViewType type) {
            PopulateTable(type);

            viewType = type;

            btnCurrent.Unselect();
            btnSubmitted.Unselect();
            btnApproved.Unselect();
            menuList.HideMenu();
            menuList.HideCheckBox();

            if (type == MyReportViewType.Current) {
                btnCurrent.Select();
            } else if (type == MyReportViewType.Submitted) {
                btnSubmitted.Select();
            } else {
                btnApproved.Select();
            }
        }

        /// <summary>
        /// Callers cannot await this method. The list, adapter and menu state update only after
        /// GetMyReport completes, and passing showLoading false sends a null Loading.
        /// </summary>
        public async void PopulateTable(MyReportViewType viewType, bool showLoading = true) {
            HideNoData();
            dataList = await reportController.GetMyReport(viewType, showLoading ? new Loading(this) : null);
            // Each load builds a new adapter, so any earlier selection is dropped. RefreshMenuList
            // is passed in so that selection changes can update the menu.
            adapter = new MyReportAdapter(dataList, RefreshMenuList);
            adapter.RowClick += (s, obj) => {
                Intent intent = new Intent(this, typeof(ReportDetailPage));
                intent.PutExtra(KEY_Report, JsonConvert.SerializeObject(obj));
                StartActivityForResult(intent, REQUEST_ReportDetailPage);
            };
			dataListView.SetAdapter(adapter);

			// On an empty list the no-data message is shown and no new swipe helper is made.
			if (dataList.Count == 0) {
                ShowNoData(Resource.String.msg_no_data_report);
            } else {
				// The helper of the previous load is detached: it holds the old adapter.
				swipeCallbackHelper?.AttachToRecyclerView(null);
				swipeCallbackHelper = new ItemTouchHelper(new MyReportSwipeCallback(adapter, this));
                swipeCallbackHelper.AttachToRecyclerView(dataListView);
            }
            RefreshMenuList();
        }

        /// <summary>
        /// Delete needs every selected report to have author rights, zero items and zero expenses;
        /// the first report that fails stops the loop. For example, with two selected, the first
        /// empty and the second holding one expense, canDelete becomes true and then false, so
        /// delete is hidden. Submit needs exactly one selected report with author rights, at least
        /// one expense, and one of the listed conditions. With nothing selected, the loop never
        /// runs and both stay hidden.
        /// </summary>
        public override void RefreshMenuList () {
            bool canDelete = false;
            bool showSubmit = false;

            if (adapter != null) {
                int ct = adapter.SelectedIDs.Count;
                foreach (long id in adapter.SelectedIDs) {
                    var obj = dataList.Where(w => w.ID == id).First();
                    var expenseCt = obj.ExpenseCount;
                    var canAuthor = obj.IsAccounting || obj.CanAuthor;

                    // Check if selected only 1 report
                    if (ct == 1) {
                        // Get the submit button
                        if (canAuthor && expenseCt > 0) {
                            // Expense submitted && not app-approved && declined
                            if (!obj.UserReportComplete || obj.IsDeclined || (obj.NeedsAttention == (int)ReportNeedsAttention.NeedsEdit && !obj.RequiresEdit)) {
                                showSubmit = true;
                            }
                        }
                    }

                    // Then check for delete
                    if (canAuthor && obj.ItemCount == 0 && expenseCt == 0) {
                        canDelete = true;
                    } else {
                        canDelete = false;
                        break;
                    }
                }
            }
            menuList.GetBtn("btnDelete").Hidden = !canDelete;
            menuList.GetBtn("btnSubmitReport").Hidden = !showSubmit;
            // With no adapter, the ?. chain yields null, null == 1 is false, and copy is hidden.
            menuList.GetBtn("btnCopyReport").Hidden = !(adapter?.SelectedIDs?.Count == 1);
        }

        protected override void OnActivityResult (int requestCode, [GeneratedEnum] Result resultCode, Intent data) {
            // An OK result with data from the editor or the detail page brings back the current
            // view, which reloads it.
            if (requestCode == REQUEST_EditReportPage && resultCode == Result.Ok && data != null) {
                SwitchView(MyReportViewType.Current);
            } else if (requestCode == REQUEST_ReportDetailPage && resultCode == Result.Ok && data != null) {
                SwitchView(MyReportViewType.Current);
            } else if (requestCode == REQUEST_MyTransactionPage && resultCode == Result.Ok && data != null) {
                // The flag defaults to false when the extra is missing, so only an explicit
                // request reloads the current list.
                bool updateParent = data.GetBooleanExtra(KEY_NeedUpdateParent, false);
                if (updateParent) {
                    btnCurrent.ClickAction();
                }
            }
        }
    }
}
