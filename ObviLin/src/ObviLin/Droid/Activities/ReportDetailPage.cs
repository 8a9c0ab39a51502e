using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Content.PM;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using ObviLin.Droid.Controls;
using Google.Android.Material.Tabs;
using Newtonsoft.Json;
using SharedCode;
using SharedCode.Controller;
using SharedCode.Entity;
using AV = AndroidX.ViewPager2;
using AR = AndroidX.RecyclerView;

namespace ObviLin.Droid.Activities
{
    /// <summary>
    /// Rotation and screen-size changes are handled in place, so the activity and its loaded data
    /// are not recreated. The screen is also locked to portrait.
    /// </summary>
    [Activity(Label = "@string/string_1988", Theme = "@style/AppTheme", ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation, ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    class ReportDetailPage : RecyclerViewActivity
    {
        private ReportController reportController = null;
        private ExpenseController expenseController = null;
        private VerifyMatchController verifyMatchController = null;

        MenuList menuList;
        public bool approveMode = false;
        public bool viewMode = false;
    
        IMenuItem btnAdd = null;
        IMenuItem btnMenu = null;
        MenuButton btnNewExpense = null;

        List<ExpenseEntity> expenseList = null;
        List<ReceiptEntity> receiptList = null;
        ReportDetailAdapter adapter = null;
        AR.Widget.ItemTouchHelper itemTouchHelper = null;
        public ReportEntity report = null;
        private ScrollView summaryView = null;
        private ScrollView detailView = null;
        private ScrollView graphView = null;
        TextView trackingNumber = null;
        TabLayout tab = null;

        List<VerifyDataEntity> verifyData = null;
        CautionLabel lblAutoExpenseNotice = null;
        VerifyMatchLabel lblVerifyMatch = null;
        public bool receiptListLoaded = false;

        public ReportDetailPage() : base(false)
        {
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // The report arrives as JSON from the caller. Title, approve mode and view mode are
            // fixed for the life of the page.
            report = JsonConvert.DeserializeObject<ReportEntity>(Intent.GetStringExtra(CommonActivity.KEY_Report));
            this.Title = report.ReportTitle2;
            approveMode = Intent.GetBooleanExtra(CommonActivity.KEY_ApproveMode, false);
            viewMode = Intent.GetBooleanExtra(CommonActivity.KEY_ViewMode, false);

            reportController = new ReportController();
            expenseController = new ExpenseController();
            verifyMatchController = new VerifyMatchController();

            var v5 = Tools.ConvertDpToPixel(5);
            var v10 = Tools.ConvertDpToPixel(10);
            var v20 = Tools.ConvertDpToPixel(20);

            tab = new TabLayout(this);
            tab.Id = View.GenerateViewId();
            var tabParams = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.WrapContent);
            tabParams.AddRule(LayoutRules.Below, toolbar.Id);
            tab.LayoutParameters = tabParams;
            tab.AddTab(tab.NewTab().SetIcon(Resource.Drawable.ic_list), 0, true);
            tab.AddTab(tab.NewTab().SetIcon(Resource.Drawable.ic_summary), 1, false);
            tab.AddTab(tab.NewTab().SetIcon(Resource.Drawable.ic_detail), 2, false);
            tab.AddTab(tab.NewTab().SetIcon(Resource.Drawable.ic_chart), 3, false);
            tab.SetBackgroundColor(Colour.C_F5F5F5.AndroidColor);
            tab.SetSelectedTabIndicatorColor(Colour.C_5CBDFF.AndroidColor);
            // State lists are matched in order. The empty state set matches everything, so it must
            // stay last, or the selected colour would never apply.
            int[][] states = new int[][] {
                new int[] { Android.Resource.Attribute.StateSelected },
                new int[] { }
            };
            int[] colors = new int[] {
                Colour.C_5CBDFF.AndroidColor,
                Colour.C_9A9A9A.AndroidColor
            };
            var iconColorList = new Android.Content.Res.ColorStateList(states, colors);
            tab.TabIconTint = iconColorList;
            // A single empty state set applies the ripple colour in every state.
            tab.TabRippleColor = new Android.Content.Res.ColorStateList(new int[][] { new int[] { } }, new int[] { Colour.C_5CBDFF.AndroidColor });
            rootLayout.AddView(tab);
            tab.TabSelected += (s, e) =>
            {
                if (e.Tab.Position == 0)
                {
                    dataListView.BringToFront();
                }
                else if (e.Tab.Position == 1)
                {
                    // Each extra tab view is built lazily on first selection and then reused by
                    // bringing it to the front. RefreshPage discards them so they are rebuilt with
                    // fresh data.
                    if (summaryView == null)
                    {
                        LoadSummaryView();
                    }
                    else
                    {
                        summaryView.BringToFront();
                    }
                }
                else if (e.Tab.Position == 2)
                {
                    if (detailView == null)
                    {
                        LoadDetailView();
                    }
                    else
                    {
                        detailView.BringToFront();
                    }
                }
                else if (e.Tab.Position == 3)
                {
                    if (graphView == null)
                    {
                        LoadGraphView();
                    }
                    else
                    {
                        graphView.BringToFront();
                    }
                }
                // The tab views are added to the same root layout. The floating menu is raised
                // again after each switch so it stays above whichever view is in front.
                menuList.BringToFront();
            };

            var lblEmployee = new TextView(this);
            lblEmployee.Id = View.GenerateViewId();
            lblEmployee.SetBackgroundColor(Colour.C_F5F5F5.AndroidColor);
            lblEmployee.SetTextColor(Colour.C_363636.AndroidColor);
            lblEmployee.TextAlignment = TextAlignment.TextEnd;
            lblEmployee.Text = Lang.Text(Resource.String.R_2066, report.UserFirstName + " " + report.UserLastName);
            lblEmployee.SetPadding(v20, v10, v20, 0);
            tabParams = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.WrapContent);
            tabParams.AddRule(LayoutRules.Below, tab.Id);
            lblEmployee.LayoutParameters = tabParams;
            rootLayout.AddView(lblEmployee);

            trackingNumber = new TextView(this);
            trackingNumber.Id = View.GenerateViewId();
            trackingNumber.SetBackgroundColor(Colour.C_F5F5F5.AndroidColor);
            trackingNumber.SetTextColor(Colour.C_363636.AndroidColor);
            trackingNumber.TextAlignment = TextAlignment.TextEnd;
            trackingNumber.Text = Lang.Text(Resource.String.R_2177) + " " + report.GetTrackingIDString();
            trackingNumber.SetPadding(v20, v5, v20, v10);
            tabParams = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.WrapContent);
            tabParams.AddRule(LayoutRules.Below, lblEmployee.Id);
            trackingNumber.LayoutParameters = tabParams;
            rootLayout.AddView(trackingNumber);

            lblAutoExpenseNotice = new CautionLabel(this);
            tabParams = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.WrapContent);
            tabParams.AddRule(LayoutRules.Below, trackingNumber.Id);
            lblAutoExpenseNotice.LayoutParameters = tabParams;
            rootLayout.AddView(lblAutoExpenseNotice);

            // The banner's tap action opens the match page for every flagged expense at once. It
            // does nothing until a check has returned matches.
            lblVerifyMatch = new VerifyMatchLabel(this, () =>
            {
                if (verifyData?.Count > 0)
                {
                    ShowVerifyMatchPage(verifyData.Select(v => v.ExpenseID.Value).ToList());
                }
            });
            tabParams = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.WrapContent);
            tabParams.AddRule(LayoutRules.Below, lblAutoExpenseNotice.Id);
            lblVerifyMatch.LayoutParameters = tabParams;
            rootLayout.AddView(lblVerifyMatch);

            tabParams = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.WrapContent);
            tabParams.AddRule(LayoutRules.Below, lblVerifyMatch.Id);
            tabParams.AddRule(LayoutRules.AlignParentBottom);
            // The list fills the space between the verify-match label and the bottom of the root
            // layout. The labels above it take no space while hidden.
            dataListView.LayoutParameters = tabParams;

            menuList = new MenuList(this, toolbar.Id, 200);
            rootLayout.AddView(menuList);

            btnNewExpense = menuList.AddButton(this, "btnNewExpense", Resource.Drawable.ic_add, Lang.Text(Resource.String.R_2081), true);
            var btnComment = menuList.AddButton(this, "btnComment", Resource.Drawable.ic_comment, Lang.Text(Resource.String.R_2048), false);
            var btnEditReport = menuList.AddButton(this, "btnEditReport", Resource.Drawable.ic_edit, Lang.Text(Resource.String.R_2063), true);
            var btnSubmitReport = menuList.AddButton(this, "btnSubmitReport", Resource.Drawable.ic_submit, Lang.Text(Resource.String.R_2125), true);
            var btnDelete = menuList.AddButton(this, "btnDelete", Resource.Drawable.ic_del, Lang.Text(Resource.String.R_2049), true);
            var btnCopyReport = menuList.AddButton(this, "btnCopyReport", Resource.Drawable.ic_copy, Lang.Text(Resource.String.R_2554), true);
            var btnCopyExpense = menuList.AddButton(this, "btnCopyExpense", Resource.Drawable.ic_copy2, Lang.Text(Resource.String.R_3105), true);
            var btnCopySplit = menuList.AddButton(this, "btnCopySplit", Resource.Drawable.ic_copy3, Lang.Text(Resource.String.R_3106), true);
            var btnSubmitExpense = menuList.AddButton(this, "btnSubmitExpense", Resource.Drawable.ic_submit, Lang.Text(Resource.String.R_2124), true);
            var btnDeleteExpense = menuList.AddButton(this, "btnDeleteExpense", Resource.Drawable.ic_del, Lang.Text(Resource.String.R_2049), true);
            var btnSplitExpense = menuList.AddButton(this, "btnSplitExpense", Resource.Drawable.ic_split, Lang.Text(Resource.String.R_2122), true);
            var btnCashAdvance = menuList.AddButton(this, "btnCashAdvance", Resource.Drawable.ic_cashadvance, Lang.Text(Resource.String.R_2031), true);
            var btnCashAdvanceReturn = menuList.AddButton(this, "btnCashAdvanceReturn", Resource.Drawable.ic_cashadvance_return, Lang.Text(Resource.String.R_2032), true);

            var btnApproveReport = menuList.AddButton(this, "btnApproveReport", Resource.Drawable.ic_tick, Lang.Text(Resource.String.R_2014), true);
            var btnDeclineReport = menuList.AddButton(this, "btnDeclineReport", Resource.Drawable.ic_del, Lang.Text(Resource.String.R_2046), true);
            var btnApproveExpense = menuList.AddButton(this, "btnApproveExpense", Resource.Drawable.ic_tick, Lang.Text(Resource.String.R_2012), true);
            var btnDeclineExpense = menuList.AddButton(this, "btnDeclineExpense", Resource.Drawable.ic_del, Lang.Text(Resource.String.R_2047), true);

            menuList.AddSeparator(this);

            // The four callbacks are, in order: show checkboxes, hide them, select all and
            // unselect all. They use the adapter field at call time, so they act on the latest
            // adapter after a reload.
            menuList.InitSelectButton(this, () =>
            {
                adapter.ShowCheckBox();
            },
            () =>
            {
                adapter.HideCheckBox();
            },
            () =>
            {
                adapter.SelectAll();
            },
            () =>
            {
                adapter.UnselectAll();
            });

            menuList.RefreshSeparator();

            btnNewExpense.ClickAction(() =>
            {
                EditExpense(0);
            });
            btnComment.ClickAction(() =>
            {
                var intent = new Intent(this, typeof(CommentPage));
                intent.PutExtra(CommonActivity.KEY_RequestID, report.ID);
                intent.PutExtra(CommonActivity.KEY_IsReport, true);
                StartActivityForResult(intent, CommonActivity.REQUEST_CommentPage);
                menuList.HideMenu();
            });
            btnEditReport.ClickAction(() =>
            {
                var intent = new Intent(this, typeof(EditReportPage));
                intent.PutExtra(CommonActivity.KEY_ID, report.ID);
                StartActivityForResult(intent, CommonActivity.REQUEST_EditReportPage);
                menuList.HideMenu();
            });
            btnSubmitReport.ClickAction(() =>
            {
                // CheckAutoExpense returning true means the action is blocked for this
                // auto-expense report, so nothing is sent.
                if (reportController.CheckAutoExpense(report, null, "submitReport"))
                {
                    return;
                }

                reportController.SubmitReport(report.ID.ToString(), () =>
                {
                    needUpdateParent = true;
                    Finish();
                }, null, new Loading(this));
            });
            btnDelete.ClickAction(() =>
            {
                reportController.DeleteReport(report.ID.ToString(), () =>
                {
                    needUpdateParent = true;
                    Finish();
                }, null, new Loading(this));
            });
            btnCopyReport.ClickAction(() =>
            {
                reportController.CopyReport(report.ID, () =>
                {
                    needUpdateParent = true;
                    Finish();
                }, null, new Loading(this));
            });
            btnCopyExpense.ClickAction(() =>
            {
                CopyExpense(adapter.SelectedIDs);
            });
            btnCopySplit.ClickAction(() =>
            {
                CopySplit(adapter.SelectedIDs);
            });
            btnSubmitExpense.ClickAction(() =>
            {
                SubmitExpense(adapter.SelectedIDs);
            });
            btnDeleteExpense.ClickAction(() =>
            {
                DeleteExpense(adapter.SelectedIDs);
            });
            btnSplitExpense.ClickAction(() =>
            {
                // Only the first selected ID is used. The split button is visible only when
                // exactly one normal expense is selected.
                SplitExpense(adapter.SelectedIDs[0]);
            });
            btnCashAdvance.ClickAction(() =>
            {
                // With no selection, 0 is passed, which opens a new cash advance. Otherwise the
                // first selected row is edited.
                CashAdvacne(adapter.SelectedIDs.Count > 0 ? adapter.SelectedIDs[0] : 0);
            });
            btnCashAdvanceReturn.ClickAction(() =>
            {
                CashAdvacne(adapter.SelectedIDs.Count > 0 ? adapter.SelectedIDs[0] : 0, true);
            });

            btnApproveReport.ClickAction(() =>
            {
                ApproveReport();
            });
            btnDeclineReport.ClickAction(() =>
            {
                DeclineReport();
            });
            btnApproveExpense.ClickAction(() =>
            {
                ApproveExpenses(adapter.SelectedIDs);
            });
            btnDeclineExpense.ClickAction(() =>
            {
                DeclineExpenses(adapter.SelectedIDs);
            });

            PopulateTable();
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            base.OnCreateOptionsMenu(menu);
            // The toolbar add icon starts hidden. RefreshMenuList shows it in step with the
            // new-expense menu entry.
            btnAdd = menu.Add(0, View.GenerateViewId(), 0, Resource.String.R_2081).SetIcon(Resource.Drawable.ic_search_add);
            btnAdd.SetShowAsAction(ShowAsAction.Always);
            btnAdd.SetVisible(false);
            btnMenu = menu.Add(0, View.GenerateViewId(), 1, Resource.String.R_2172).SetIcon(Resource.Drawable.ic_menu);
            btnMenu.SetShowAsAction(ShowAsAction.Always);
            // Shows on the menu icon whether any entry carries a badge, such as the comment count.
            menuList.ShowBadgeOnBar(btnMenu);
            return true;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == btnAdd.ItemId)
            {
                // The toolbar button reuses the menu entry's action, so both paths run the same
                // checks.
                btnNewExpense.ClickAction();
            }
            else if (item.ItemId == btnMenu.ItemId)
            {
                menuList.ToggleMenu();
            }
            return base.OnOptionsItemSelected(item);
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            // Returning from viewing an expense reloads the list only. It does not mark the parent
            // for update, unlike the edit cases.
            if (requestCode == CommonActivity.REQUEST_ViewExpensePage && resultCode == Result.Ok && data != null)
            {
                var updateParent = data.GetBooleanExtra(CommonActivity.KEY_NeedUpdateParent, false);
                if (updateParent)
                {
                    RefreshPage();
                }
            }
            else if (requestCode == CommonActivity.REQUEST_CommentPage && resultCode == Result.Ok && data != null)
            {
                var newCommentNum = data.GetIntExtra(CommonActivity.KEY_Num, 0);
                // The comment page reports the new count, which replaces the badge. The toolbar
                // indicator is then recomputed.
                menuList.GetBtn("btnComment").SetBadge(newCommentNum, false, false);
                menuList.ShowBadgeOnBar(btnMenu);
                needUpdateParent = true;
            }
            else if (requestCode == CommonActivity.REQUEST_EditReportPage && resultCode == Result.Ok && data != null)
            {
                // Only the title is taken from the edit page result. The open summary is rebuilt
                // because it shows report data.
                this.report.ReportTitle = data.GetStringExtra(CommonActivity.KEY_Name);
                this.Title = report.ReportTitle2;
                needUpdateParent = true;
                if (summaryView != null)
                {
                    rootLayout.RemoveView(summaryView);
                    summaryView = null;
                    if (tab.SelectedTabPosition == 1)
                    {
                        LoadSummaryView();
                    }
                }
            }
            else if (requestCode == CommonActivity.REQUEST_EditExpensePage && resultCode == Result.Ok && data != null)
            {
                var updateParent = data.GetBooleanExtra(CommonActivity.KEY_NeedUpdateParent, false);
                if (updateParent)
                {
                    needUpdateParent = true;
                    RefreshPage();
                }
            }
            else if (requestCode == CommonActivity.REQUEST_EditSplitPage && resultCode == Result.Ok && data != null)
            {
                var updateParent = data.GetBooleanExtra(CommonActivity.KEY_NeedUpdateParent, false);
                if (updateParent)
                {
                    // Selections are cleared before the reload because the selected splits may no
                    // longer exist.
                    adapter.ClearSelectedIDs();
                    needUpdateParent = true;
                    RefreshPage();
                }
            }
            else if (requestCode == CommonActivity.REQUEST_EditCashAdvancePage && resultCode == Result.Ok && data != null)
            {
                var updateParent = data.GetBooleanExtra(CommonActivity.KEY_NeedUpdateParent, false);
                if (updateParent)
                {
                    adapter.ClearSelectedIDs();
                    needUpdateParent = true;
                    RefreshPage();
                }
            }
            else if (requestCode == CommonActivity.REQUEST_VerifyMatchPage && resultCode == Result.Ok && data != null)
            {
                var expenseIDs = data.GetLongArrayExtra(CommonActivity.KEY_ID)?.ToList();
                // A reload is needed only when the match page reports at least one positive
                // expense ID.
                if (expenseIDs?.Count > 0 && expenseIDs[0] > 0)
                {
                    RefreshPage();
                }
            }
            else if (requestCode == CommonActivity.REQUEST_CopySplitPage && resultCode == Result.Ok && data != null)
            {
                var updateParent = data.GetBooleanExtra(CommonActivity.KEY_NeedUpdateParent, false);
                if (updateParent)
                {
                    adapter.ClearSelectedIDs();
                    needUpdateParent = true;
                    RefreshPage();
                }
            }
            base.OnActivityResult(requestCode, resultCode, data);
        }

        public override void Finish()
        {
            // A result is set only when something changed, so the caller can skip reloading its
            // list otherwise.
            if (needUpdateParent)
            {
                var intent = new Intent();
                intent.PutExtra(CommonActivity.KEY_NeedUpdateParent, needUpdateParent);
                SetResult(Result.Ok, intent);
            }
            base.Finish();
        }

        public void RefreshPage(bool showLoading = true)
        {
            // Menu and checkboxes are closed first so the selection mode does not survive the
            // reload. The match banner is hidden until the new check runs.
            menuList.HideMenu();
            menuList.HideCheckBox();
            lblVerifyMatch.Hide();
            PopulateTable();
            if (summaryView != null)
            {
                rootLayout.RemoveView(summaryView);
                summaryView = null;
            }
            if (detailView != null)
            {
                rootLayout.RemoveView(detailView);
                detailView = null;
            }
            if (graphView != null)
            {
                rootLayout.RemoveView(graphView);
                graphView = null;
            }
            // Only the tab currently on screen is rebuilt right away. The others are rebuilt on
            // their next selection.
            if (tab.SelectedTabPosition == 1)
            {
                LoadSummaryView();
            }
            else if (tab.SelectedTabPosition == 2)
            {
                LoadDetailView();
            }
            else if (tab.SelectedTabPosition == 3)
            {
                LoadGraphView();
            }
        }

        public async void PopulateTable()
        {
            HideNoData();
            (report, expenseList) = await reportController.GetExpensesList(report, new Loading(this));

            // Both values null means the report could not be loaded, for example because it no
            // longer exists. The page closes and asks the parent to reload, rather than rendering
            // a blank list.
            if (report == null && expenseList == null)
            {
                needUpdateParent = true;
                Finish();
                return;
            }

            // A new adapter is built on every load. Any checkbox selection from the previous
            // adapter is therefore not carried over.
            adapter = new ReportDetailAdapter(expenseList, report, ShowVerifyMatchPage, RefreshMenuList);
            adapter.RowClick += (s, e) =>
            {
                if (e.IsCashAdvance)
                {
                    if (e.CanEdit && !approveMode && !viewMode)
                    {
                        CashAdvacne(e.ID, e.Total < 0);
                    }
                    else
                    {
                        ViewExpense(e.ID);
                    }
                }
                else if (e.ParentID != null && e.ParentID > 0 && e.ID != e.ParentID)
                {
                    if (e.CanEdit && !approveMode && !viewMode)
                    {
                        SplitExpense(e.ID);
                    }
                    else
                    {
                        ViewExpense(e.ID);
                    }
                }
                else if (e.CanEdit && !approveMode && !viewMode)
                {
                    EditExpense(e.ID);
                }
                else
                {
                    ViewExpense(e.ID);
                }
            };
            dataListView.SetAdapter(adapter);

            if (report.AutoExpense)
            {
                string autoExpenseNoticeText = Lang.Text(Resource.String.R_2069) + " ";
                if (!report.UserReportComplete && !report.AutoExpenseAllowSubmission)
                {
                    if (report.AutoexpeseAutoSubmit)
                    {
                        autoExpenseNoticeText += Lang.Text(Resource.String.R_2070, Lang.Date(report.AutoExpenseAllowSubmissionDate));
                    }
                    else
                    {
                        autoExpenseNoticeText += Lang.Text(Resource.String.R_2071, Lang.Date(report.AutoExpenseAllowSubmissionDate));
                    }
                }

                lblAutoExpenseNotice.Show(autoExpenseNoticeText);
            }

            if (expenseList.Count == 0)
            {
                ShowNoData(Resource.String.R_2064);
                // An empty report has no attachments to fetch, so actions are unblocked at once.
                receiptListLoaded = true;
            }
            else
            {
                // Swipe handling is attached only when there are rows.
                var mCallback = new ReportDetailSwipeCallback(adapter, this);
                // The helper of the previous load is detached: it holds the old adapter.
                itemTouchHelper?.AttachToRecyclerView(null);
                itemTouchHelper = new AR.Widget.ItemTouchHelper(mCallback);
                itemTouchHelper.AttachToRecyclerView(dataListView);

                // The flag is cleared before the asynchronous attachment fetch. Edit and view
                // actions stay ignored until receipts arrive, because they pass the receipts on to
                // the next page.
                receiptListLoaded = false;
                reportController.GetReportAttachments(report.ID, (list) =>
                {
                    receiptList = list;
                    receiptList.ForEach(r =>
                    {
                        if (r.ExpenseID != null)
                        {
                            // The HasAttachments flag is set on the list rows the adapter holds.
                            // ShowReceiptIcon then redraws the icons from the same list.
                            expenseList.Where(w => w.ID == r.ExpenseID).ToList().ForEach(e => e.HasAttachments = true);
                        }
                    });
                    adapter.ShowReceiptIcon(expenseList);

                    // Match checks run only for the report owner's current view. They are skipped
                    // in approve or view mode and for other view types.
                    if (!viewMode && !approveMode && report.ViewType == 0)
                    {
                        verifyMatchController.CheckMatches(report.AuthorUserID, expenseList, r1 =>
                        {
                            // A null result hides the match banner. A non-null list flags each
                            // matching expense and shows the count.
                            if (r1 != null)
                            {
                                this.verifyData = r1;
                                foreach (var val in r1)
                                {
                                    expenseList.Where(w => w.ID == val.ExpenseID).ToList().ForEach(e => e.ShowVerifyMatch = true);
                                }
                                lblVerifyMatch.Show(verifyData.Count, true);
                                adapter.ShowVerifyMatch(expenseList, ShowVerifyMatchPage);
                            }
                            else
                            {
                                lblVerifyMatch.Hide();
                            }
                        });
                    }
                    receiptListLoaded = true;
                });
            }

            // Runs with the new adapter so button visibility reflects the reloaded state. It runs
            // before the receipt fetch finishes.
            RefreshMenuList();

            // New comments get a highlighted badge with the new count. Otherwise the total comment
            // count is shown, and no badge appears when there are none.
            if (report.HasNewComments)
            {
                menuList.GetBtn("btnComment").SetBadge(report.NewCommentCount, false, true);
            }
            else if (report.HasComments)
            {
                menuList.GetBtn("btnComment").SetBadge(report.CommentCount);
            }
            menuList.ShowBadgeOnBar(btnMenu);
        }

        public ExpenseEntity GetExpense(long? expenseId)
        {
            // First throws if the ID is not in the loaded list. Callers pass only IDs taken from
            // this list or its adapter.
            return expenseList.Where(w => w.ID == expenseId).First();
        }

        public override void RefreshMenuList()
        {
            // Menu rules need the adapter's selection, so nothing is changed before the first load
            // completes.
            if (adapter == null)
                return;

            // In approve or view mode all editing actions are hidden. Editing the report stays
            // available only in approve mode. Approve and decline act on the selected expenses
            // when any are selected, and on the whole report otherwise.
            if (approveMode || viewMode)
            {
                menuList.GetBtn("btnNewExpense").Hidden = true;
                menuList.GetBtn("btnEditReport").Hidden = viewMode;
                menuList.GetBtn("btnSubmitReport").Hidden = true;
                menuList.GetBtn("btnDelete").Hidden = true;
                menuList.GetBtn("btnSubmitExpense").Hidden = true;
                menuList.GetBtn("btnDeleteExpense").Hidden = true;
                menuList.GetBtn("btnSplitExpense").Hidden = true;
                menuList.GetBtn("btnCashAdvance").Hidden = true;
                menuList.GetBtn("btnCashAdvanceReturn").Hidden = true;

                if (viewMode)
                {
                    menuList.GetBtn("btnApproveReport").Hidden = true;
                    menuList.GetBtn("btnDeclineReport").Hidden = true;
                    menuList.GetBtn("btnApproveExpense").Hidden = true;
                    menuList.GetBtn("btnDeclineExpense").Hidden = true;
                }
                else if (adapter.SelectedIDs.Count > 0)
                {
                    menuList.GetBtn("btnApproveReport").Hidden = true;
                    menuList.GetBtn("btnDeclineReport").Hidden = true;
                    menuList.GetBtn("btnApproveExpense").Hidden = false;
                    menuList.GetBtn("btnDeclineExpense").Hidden = false;
                }
                else
                {
                    menuList.GetBtn("btnApproveExpense").Hidden = true;
                    menuList.GetBtn("btnDeclineExpense").Hidden = true;
                    menuList.GetBtn("btnApproveReport").Hidden = false;
                    menuList.GetBtn("btnDeclineReport").Hidden = false;
                }
                return;
            }

            var deleteVisible = true;
            var submitVisible = true;
            var resubmit = false;
            int normalExpenseCount = 0;
            int splitExpenseCount = 0;
            int cashAdvanceCount = 0;
            foreach (var id in adapter?.SelectedIDs)
            {
                var curExpense = GetExpense(id);
                ExpenseEntity parentExpense = null;
                // A row with a positive ParentID that differs from its own ID is a split, and its
                // parent is looked up to judge resubmission. A row whose ParentID equals its ID is
                // a parent or a normal expense.
                if (curExpense.ParentID != null && curExpense.ParentID > 0 && curExpense.ID != curExpense.ParentID)
                {
                    parentExpense = GetExpense(curExpense.ParentID);
                }
                var expenseState = curExpense.ExpenseState;

                if (!curExpense.CanDelete)
                {
                    deleteVisible = false;
                }
                // Resubmit wording is used when any selected row, or the parent of a selected
                // split, is already submitted.
                if (expenseState == (int)ExpenseState.Submitted || (parentExpense != null && parentExpense.ExpenseState == (int)ExpenseState.Submitted))
                {
                    resubmit = true;
                }
                if (submitVisible && !curExpense.MenuItemSubmitExpense(report.UserReportComplete))
                {
                    submitVisible = false;
                }
                if (curExpense.IsCashAdvance)
                {
                    cashAdvanceCount++;
                }
                else if (curExpense.ParentID != null && curExpense.ParentID > 0 && curExpense.ParentID != curExpense.ID)
                {
                    splitExpenseCount++;
                }
                else
                {
                    normalExpenseCount++;
                }
            }
            var submitTitle = "Submit ";
            if (resubmit)
            {
                submitTitle = "Re-Submit ";
            }
            var deleteTitle = "Delete ";
            var expense = "";
            // If the selection holds two or more kinds (normal, split, cash advance), the generic
            // "Items" wording is used. Otherwise the single kind is named, with "s" appended when
            // more than one row is selected.
            if ((normalExpenseCount > 0 && splitExpenseCount > 0) ||
                (normalExpenseCount > 0 && cashAdvanceCount > 0) ||
                (splitExpenseCount > 0 && cashAdvanceCount > 0))
            {
                expense = "Items";
            }
            else
            {
                if (normalExpenseCount > 0)
                {
                    expense = "Expense";
                }
                else if (splitExpenseCount > 0)
                {
                    expense = "Split";
                }
                else if (cashAdvanceCount > 0)
                {
                    expense = "Cash Adv.";
                }
                if (splitExpenseCount + normalExpenseCount + cashAdvanceCount > 1)
                {
                    expense += "s";
                }
            }
            // Split rows are submitted as expenses, so "Split" or "Splits" is renamed here. The
            // submit title then matches the "Expense" keys below, and no separate split text is
            // needed.
            submitTitle += expense.StartsWith("Split") ? expense.Replace("Split", "Expense") : expense;
            deleteTitle += expense;
            // With nothing selected, per-expense delete and submit are hidden whatever the loop
            // decided.
            if (adapter.SelectedIDs.Count == 0)
            {
                deleteVisible = false;
                submitVisible = false;
            }
            menuList.GetBtn("btnComment").Hidden = false;
            // Deleting the whole report is offered only while it has no expenses. Once an expense
            // exists, only per-expense delete is offered.
            menuList.GetBtn("btnDelete").Hidden = expenseList?.Count > 0;
            // New expenses can be added only to a current report, unless the user has accounting
            // rights.
            menuList.GetBtn("btnNewExpense").Hidden = (report?.ViewType != (int)MyReportViewType.Current) && !Session.IsAccounting;
            btnAdd.SetVisible(!menuList.GetBtn("btnNewExpense").Hidden);
            menuList.GetBtn("btnEditReport").Hidden = report != null && report.UserReportComplete;

            if (expenseList?.Count > 0)
            {
                if (report == null || !report.UserReportComplete)
                {
                    var isAllDraft = true;
                    if (expenseList != null)
                    {
                        foreach (var v in expenseList)
                        {
                            // Despite the name, isAllDraft stays true only when no non-personal
                            // expense is still a draft. A single non-personal draft hides report
                            // submission.
                            if (v.ExpenseState == (int)ExpenseState.Draft && !v.PersonalExpense)
                            {
                                isAllDraft = false;
                                break;
                            }
                        }
                    }
                    menuList.GetBtn("btnSubmitReport").Hidden = !isAllDraft;
                }
                else if (expenseList != null && expenseList.Count > 0 && report != null)
                {
                    // For a completed report, resubmission needs accounting or author rights, plus
                    // one of these: an incomplete report, a declined report, or one submitted or
                    // approved that does not require edits.
                    if (((report.IsAccounting || report.CanAuthor) && (!report.UserReportComplete || report.IsDeclined || (report.NeedsAttention == NeedsAttentionType.SubmittedOrApproved && !report.RequiresEdit))))
                    {
                        menuList.GetBtn("btnSubmitReport").Hidden = false;
                    }
                    else
                    {
                        menuList.GetBtn("btnSubmitReport").Hidden = true;
                    }
                }
                else
                {
                    menuList.GetBtn("btnSubmitReport").Hidden = true;
                }
            }
            else
            {
                menuList.GetBtn("btnSubmitReport").Hidden = true;
            }
            menuList.GetBtn("btnDeleteExpense").Hidden = !deleteVisible;
            menuList.GetBtn("btnSubmitExpense").Hidden = !submitVisible;
            menuList.GetBtn("btnSplitExpense").Hidden = normalExpenseCount != 1 || splitExpenseCount > 0 || cashAdvanceCount > 0;
            // The session setting overrides the selection rule above.
            if (!Session.AllowSplitExpenses)
            {
                menuList.GetBtn("btnSplitExpense").Hidden = true;
            }

            // An approved report disables selection entirely. Otherwise, cash advance buttons
            // appear when the session allows them and the report is current or the user has
            // accounting rights.
            if (report != null && report.IsApproved)
            {
                menuList.GetBtn("btnSelect").Hidden = true;
                menuList.RefreshSeparator();
            }
            else if (Session.AllowCashAdvance)
            {
                if (report?.ViewType == (int)MyReportViewType.Current || Session.IsAccounting)
                {
                    menuList.GetBtn("btnCashAdvance").Hidden = false;
                    menuList.GetBtn("btnCashAdvanceReturn").Hidden = false;
                }
            }

            // The English titles built above are only lookup keys for localized strings and are
            // never shown as they are. Each key must match the concatenation exactly, e.g. "Cash
            // Adv." plus "s" gives "Cash Adv.s". Any other combination, such as an empty
            // selection, keeps the raw English title.
            if (submitTitle == "Submit Expense" || submitTitle == "Submit Expenses")
            {
                submitTitle = Lang.Text(Resource.String.R_2124);
            }
            else if (submitTitle == "Re-Submit Expense" || submitTitle == "Re-Submit Expenses")
            {
                submitTitle = Lang.Text(Resource.String.R_2133);
            }
            else if (submitTitle == "Submit Item" || submitTitle == "Submit Items")
            {
                submitTitle = Lang.Text(Resource.String.R_2134);
            }
            else if (submitTitle == "Re-Submit Item" || submitTitle == "Re-Submit Items")
            {
                submitTitle = Lang.Text(Resource.String.R_2135);
            }
            else if (submitTitle == "Submit Cash Adv." || submitTitle == "Submit Cash Adv.s")
            {
                submitTitle = Lang.Text(Resource.String.R_2136);
            }
            else if (submitTitle == "Re-Submit Cash Adv." || submitTitle == "Re-Submit Cash Adv.s")
            {
                submitTitle = Lang.Text(Resource.String.R_2137);
            }

            // The delete title keeps "Split" because deleting a split has its own text. The submit
            // title handles splits differently.
            if (deleteTitle == "Delete Expense" || deleteTitle == "Delete Expenses")
            {
                deleteTitle = Lang.Text(Resource.String.R_2049);
            }
            else if (deleteTitle == "Delete Item" || deleteTitle == "Delete Items")
            {
                deleteTitle = Lang.Text(Resource.String.R_2138);
            }
            else if (deleteTitle == "Delete Cash Adv." || deleteTitle == "Delete Cash Adv.s")
            {
                deleteTitle = Lang.Text(Resource.String.R_2140);
            }
            else if (deleteTitle == "Delete Split" || deleteTitle == "Delete Splits")
            {
                deleteTitle = Lang.Text(Resource.String.R_2139);
            }
            menuList.GetBtn("btnSubmitExpense").ChangeName(submitTitle);
            menuList.GetBtn("btnDeleteExpense").ChangeName(deleteTitle);

            // Copy needs at least one normal expense and no cash advance in the selection.
            menuList.GetBtn("btnCopyExpense").Hidden = !(normalExpenseCount > 0 && cashAdvanceCount == 0);
            // Copy-split is offered only when the controller finds a source expense and target
            // rows in the selection. CopySplit uses the same check, so the button and the action
            // agree.
            var (expenseId, list) = expenseController.GetReady4CopySplit(adapter.SelectedIDs, expenseList);
            menuList.GetBtn("btnCopySplit").Hidden = !(expenseId > 0 && list?.Count > 0);
        }

        public void ShowVerifyMatchPage(long sourceId)
        {
            ShowVerifyMatchPage(new List<long>() { sourceId });
        }

        public void ShowVerifyMatchPage(List<long> sourceIdList)
        {
            var intent = new Intent(this, typeof(VerifyMatchPage));
            intent.PutExtra(CommonActivity.KEY_VerifyType, (int)SharedCode.WebService.PossibleMatchesItemTypeEnum.Expense);
            // The IDs are passed as a long array. The result returns IDs under the same key family
            // and is checked in OnActivityResult.
            intent.PutExtra(CommonActivity.KEY_SourceID, sourceIdList.ToArray());
            intent.PutExtra(CommonActivity.KEY_Report, JsonConvert.SerializeObject(report));
            intent.PutExtra(CommonActivity.KEY_UserID, report.AuthorUserID);
            StartActivityForResult(intent, CommonActivity.REQUEST_VerifyMatchPage);
        }

        public void SubmitExpense(List<long> ids)
        {
            if (ids.Count == 0)
            {
                return;
            }
            if (reportController.CheckAutoExpense(report, null, "submitExpense"))
            {
                return;
            }
            Popup.Alert2(Resource.String.M_0034, Popup.AlertAction(Resource.String.R_2124, () =>
            {
                var list = expenseList.Where(w => ids.Contains(w.ID)).ToList();
                expenseController.SubmitExpenses(list, (list, rpt) =>
                {
                    // If more expenses remain than were submitted, the page reloads. If every
                    // expense was submitted, the page closes and the parent list refreshes
                    // instead.
                    if (expenseList.Count > ids.Count)
                    {
                        RefreshPage();
                    }
                    else
                    {
                        needUpdateParent = true;
                        Finish();
                    }
                }, new Loading(this));
            }, ActionStyle.Default), null, Resource.String.R_2124);
        }
        public void EditExpense(long id)
        {
            // Edit and view pass the expense's receipts to the next page, so they wait for the
            // attachment fetch. Otherwise that page would get an empty receipt list.
            if (!receiptListLoaded)
            {
                return;
            }
            // Only adding a new expense (ID 0) goes through the auto-expense check. Editing an
            // existing one does not.
            if (id == 0 && reportController.CheckAutoExpense(report, null, "addExpense"))
            {
                return;
            }
            var intent = new Intent(this, typeof(EditExpensePage));
            intent.PutExtra(CommonActivity.KEY_Report, JsonConvert.SerializeObject(report));
            // For ID 0 no row matches, so a null expense is serialized for the new-expense page.
            var expense = expenseList.Where(w => w.ID == id).FirstOrDefault();
            intent.PutExtra(CommonActivity.KEY_Expense, JsonConvert.SerializeObject(expense));
            intent.PutStringArrayListExtra(CommonActivity.KEY_ReceiptList, receiptList?.Where(w => w.ExpenseID == id)?.Select(s => JsonConvert.SerializeObject(s))?.ToList());
            StartActivityForResult(intent, CommonActivity.REQUEST_EditExpensePage);
        }
        public void DeleteExpense(List<long> ids)
        {
            if (ids.Count == 0)
            {
                return;
            }
            // Only IDs present in the loaded list are deleted. The auto-expense check sees those
            // exact rows.
            var list = expenseList.Where(w => ids.Contains(w.ID)).ToList();
            if (reportController.CheckAutoExpense(report, list, "delExpense"))
            {
                return;
            }
            expenseController.DelExpenses(list, (list, rpt) =>
            {
                adapter.ClearSelectedIDs();
                needUpdateParent = true;
                // The callback's report decides the next step. If it still needs attention, the
                // page reloads; otherwise the page closes and the parent refreshes.
                if (rpt != null && rpt.NeedsAttention > 0)
                {
                    RefreshPage();
                }
                else
                {
                    Finish();
                }
            }, new Loading(this));
        }
        public void CopyExpense(List<long> ids)
        {
            if (ids.Count == 0)
            {
                return;
            }
            var list = expenseList.Where(w => ids.Contains(w.ID)).ToList();
            expenseController.CopyExpense(list, () =>
            {
                adapter.ClearSelectedIDs();
                needUpdateParent = true;
                RefreshPage();
            }, null, new Loading(this));
        }
        public void CopySplit(List<long> ids)
        {
            var (expenseId, list) = expenseController.GetReady4CopySplit(ids, expenseList);
            if (expenseId > 0 && list?.Count > 0)
            {
                var intent = new Intent(this, typeof(CopySplitPage));
                intent.PutExtra(CommonActivity.KEY_ExpenseID, expenseId);
                intent.PutStringArrayListExtra(CommonActivity.KEY_ExpenseList, list.Select(s => JsonConvert.SerializeObject(s)).ToList());
                StartActivityForResult(intent, CommonActivity.REQUEST_CopySplitPage);
            }

        }
        public void SplitExpense(long id)
        {
            var expense = expenseList.Where(w => w.ID == id).First();
            // A row with a positive ParentID different from its own ID is an existing split,
            // edited together with its receipts. Any other row is treated as a parent for creating
            // splits.
            if (expense.ParentID != null && expense.ParentID > 0 && expense.ID != expense.ParentID)
            {
                if (!receiptListLoaded)
                {
                    return;
                }
                var intent = new Intent(this, typeof(EditSplitPage));
                intent.PutExtra(CommonActivity.KEY_Report, JsonConvert.SerializeObject(report));
                intent.PutExtra(CommonActivity.KEY_Expense, JsonConvert.SerializeObject(expense));
                intent.PutExtra(CommonActivity.KEY_ParentID, expense.ParentID.Value);
                intent.PutStringArrayListExtra(CommonActivity.KEY_ReceiptList, receiptList?.Where(w => w.ExpenseID == expense.ID)?.Select(s => JsonConvert.SerializeObject(s))?.ToList());
                StartActivityForResult(intent, CommonActivity.REQUEST_EditSplitPage);
            }
            else
            {
                // A draft cannot be split, so the user is alerted and no page opens.
                if (expense.ExpenseState == (int)ExpenseState.Draft)
                {
                    Popup.Alert(Resource.String.M_0011);
                    return;
                }
                var intent = new Intent(this, typeof(EditSplitPage));
                intent.PutExtra(CommonActivity.KEY_Report, JsonConvert.SerializeObject(report));
                // A parent is opened by its ParentID without expense data, so the split page loads
                // the group itself.
                intent.PutExtra(CommonActivity.KEY_ParentID, expense.ParentID.Value);
                StartActivityForResult(intent, CommonActivity.REQUEST_EditSplitPage);
            }
        }
        public void CashAdvacne(long id, bool isCashAdvanceReturn = false)
        {
            // A new cash advance (ID 0) passes the auto-expense check first. An existing one waits
            // for receipts before opening.
            if (id == 0 && reportController.CheckAutoExpense(report, null, "addExpense"))
            {
                return;
            }
            var intent = new Intent(this, typeof(EditCashAdvancePage));
            intent.PutExtra(CommonActivity.KEY_Report, JsonConvert.SerializeObject(report));
            intent.PutExtra(CommonActivity.KEY_IsCashAdvanceReturn, isCashAdvanceReturn);
            if (id > 0)
            {
                if (!receiptListLoaded)
                {
                    return;
                }
                var expense = expenseList.Where(w => w.ID == id).First();
                intent.PutExtra(CommonActivity.KEY_Expense, JsonConvert.SerializeObject(expense));
                intent.PutStringArrayListExtra(CommonActivity.KEY_ReceiptList, receiptList?.Where(w => w.ExpenseID == expense.ID)?.Select(s => JsonConvert.SerializeObject(s))?.ToList());
            }
            StartActivityForResult(intent, CommonActivity.REQUEST_EditCashAdvancePage);
        }

        public void ApproveReport()
        {
            reportController.ApproveReports(report.ID.ToString(), () =>
            {
                needUpdateParent = true;
                Finish();
            }, null, new Loading(this));
        }
        public void DeclineReport()
        {
            reportController.DeclineReports(report.ID.ToString(), () =>
            {
                needUpdateParent = true;
                Finish();
            }, null, new Loading(this));
        }
        public void ApproveExpenses(List<long> expenseIds)
        {
            // IDs not in the loaded list are dropped. An empty result sends nothing.
            var list = expenseList.Where(w => expenseIds.Contains(w.ID)).ToList();
            if (list.Count > 0)
            {
                expenseController.ApproveExpenses(list, allFinished =>
                {
                    needUpdateParent = true;
                    // When every expense has been handled, the page closes. Otherwise it reloads
                    // to show the rows that remain.
                    if (allFinished)
                    {
                        Finish();
                    }
                    else
                    {
                        RefreshPage();
                    }
                }, null, new Loading(this));
            }
        }
        public void DeclineExpenses(List<long> expenseIds)
        {
            var list = expenseList.Where(w => expenseIds.Contains(w.ID)).ToList();
            if (list.Count > 0)
            {
                expenseController.DeclineExpenses(list, allFinished =>
                {
                    needUpdateParent = true;
                    if (allFinished)
                    {
                        Finish();
                    }
                    else
                    {
                        RefreshPage();
                    }
                }, null, new Loading(this));
            }
        }

        public void ViewExpense(long id)
        {
            if (!receiptListLoaded)
            {
                return;
            }
            var intent = new Intent(this, typeof(ViewExpensePage));
            var expense = expenseList.Where(w => w.ID == id).First();
            // The view page expects the report and the receipts keyed by report ID. Here only this
            // report's entry is supplied. The full expense list is sent too, so the view page can
            // move between expenses.
            var reportDict = new Dictionary<long, ReportEntity>();
            reportDict.Add(expense.ReportID, report);
            intent.PutExtra(CommonActivity.KEY_Report, JsonConvert.SerializeObject(reportDict));
            intent.PutExtra(CommonActivity.KEY_Expense, JsonConvert.SerializeObject(expense));
            intent.PutExtra(CommonActivity.KEY_ExpenseID, expense.ID);
            var receiptDict = new Dictionary<long, List<ReceiptEntity>>();
            receiptDict.Add(expense.ReportID, receiptList);
            intent.PutExtra(CommonActivity.KEY_Receipt, JsonConvert.SerializeObject(receiptDict));
            intent.PutExtra(CommonActivity.KEY_ExpenseList, JsonConvert.SerializeObject(expenseList));
            intent.PutExtra(CommonActivity.KEY_ApproveMode, approveMode);
            intent.PutExtra(CommonActivity.KEY_ViewMode, viewMode);
            StartActivityForResult(intent, CommonActivity.REQUEST_ViewExpensePage);
        }

        void LoadSummaryView()
        {
            expenseController.GetReportViewSummary(report.ID, (r, categoryList, workflowList) =>
            {
                summaryView = new ScrollView(this);
                summaryView.SetBackgroundColor(Colour.C_FAFAFA.AndroidColor);
                var tabParams = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.WrapContent);
                // The tab views are anchored below the tracking number, not below the notice
                // labels. They therefore cover the auto-expense and verify-match labels, which
                // only the list tab shows.
                tabParams.AddRule(LayoutRules.Below, trackingNumber.Id);
                tabParams.AddRule(LayoutRules.AlignParentBottom);
                summaryView.LayoutParameters = tabParams;
                rootLayout.AddView(summaryView);

                var itemLayout = new LinearLayout(this);
                itemLayout.Id = View.GenerateViewId();
                tabParams = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.MatchParent);
                itemLayout.LayoutParameters = tabParams;
                itemLayout.Orientation = Orientation.Vertical;
                summaryView.AddView(itemLayout);

                itemLayout.AddView(ViewItem.GenerateTitleItem(this, Lang.Text(Resource.String.R_2004)));
                itemLayout.AddView(ViewItem.GenerateItem(this, Lang.Text(Resource.String.R_2041), r.FirstName + " " + r.LastName));
                itemLayout.AddView(ViewItem.GenerateItem(this, Lang.Text(Resource.String.R_2177), report.GetTrackingIDString(), 1, true));
                if (!string.IsNullOrEmpty(r.Summary))
                {
                    itemLayout.AddView(ViewItem.GenerateTitleItem(this, Lang.Text(Resource.String.R_2185)));
                    // A blank summary row is tappable only when the viewer is not the report's
                    // author.
                    itemLayout.AddView(ViewItem.GenerateItem(this, "", r.Summary));
                }
                itemLayout.AddView(ViewItem.GenerateTitleItem(this, Lang.Text(Resource.String.R_2040)));
                itemLayout.AddView(ViewItem.GenerateItem(this, Lang.Text(Resource.String.R_2056), Currency.GetCurrencyString(r.Total, r.CurrencyCode, true)));
                itemLayout.AddView(ViewItem.GenerateItem(this, Lang.Text(Resource.String.R_2050), Currency.GetCurrencyString(r.UserCashAdvance, r.CurrencyCode, true), 1, true));
                itemLayout.AddView(ViewItem.GenerateItem(this, Lang.Text(Resource.String.R_2076), Currency.GetCurrencyString(r.CompanyPaidDirect, r.CurrencyCode, true), 1, true));
                itemLayout.AddView(ViewItem.GenerateItem(this, Lang.Text(Resource.String.R_2075), Currency.GetCurrencyString(r.PaidByEmployee, r.CurrencyCode, true), 1, true));
                // The sign of the settlement picks which label is used, and the amount is shown
                // without a sign. For example, -25 is shown as 25 under the negative-settlement
                // label.
                itemLayout.AddView(ViewItem.GenerateItem(this, r.Settlement < 0 ? Lang.Text(Resource.String.R_2008) : Lang.Text(Resource.String.R_2007), Currency.GetCurrencyString(Math.Abs(r.Settlement), r.CurrencyCode, true), 1, true));
                if (categoryList != null && categoryList.Count > 0)
                {
                    itemLayout.AddView(ViewItem.GenerateTitleItem(this, Lang.Text(Resource.String.R_2055)));

                    var tableLayout = new TableLayout(this);
                    tabParams = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.MatchParent);
                    tableLayout.LayoutParameters = tabParams;
                    tableLayout.StretchAllColumns = true;
                    itemLayout.AddView(tableLayout);

                    tableLayout.AddView(ViewItem.GenerateItem3Col(this, Lang.Text(Resource.String.R_2054), Lang.Text(Resource.String.R_2114), Lang.Text(Resource.String.R_2006), true, 14));
                    for (int i = 0; i < categoryList.Count; i++)
                    {
                        var row = categoryList[i];
                        tableLayout.AddView(ViewItem.GenerateLine(this));
                        tableLayout.AddView(ViewItem.GenerateItem3Col(this, row.CategoryTitle, row.ExpenseCount.ToString(), Currency.GetCurrencyString(row.Total, r.CurrencyCode, true)));
                    }
                }

                if (workflowList != null && workflowList.Count > 0)
                {
                    itemLayout.AddView(ViewItem.GenerateTitleItem(this, Lang.Text(Resource.String.R_2009)));
                    itemLayout.AddView(ViewItem.GenerateItem(this, Lang.Text(Resource.String.R_2015), Lang.Text(Resource.String.R_2010)));
                    for (int i = 0; i < workflowList.Count; i++)
                    {
                        var row = workflowList[i];
                        itemLayout.AddView(ViewItem.GenerateItem(this, row.FirstName + " " + row.LastName, row.ApprovalCount.ToString(), 1, true));
                    }
                }

                // The view is created inside an asynchronous callback, after the menu already
                // exists. Without this call the new view would cover the menu.
                menuList.BringToFront();
            }, new Loading(this));
        }

        void LoadDetailView()
        {
            expenseController.GetReportViewDetail(report.ID, (r, list) =>
            {
                detailView = new ScrollView(this);
                detailView.SetBackgroundColor(Colour.C_FAFAFA.AndroidColor);
                var tabParams = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.WrapContent);
                tabParams.AddRule(LayoutRules.Below, trackingNumber.Id);
                tabParams.AddRule(LayoutRules.AlignParentBottom);
                detailView.LayoutParameters = tabParams;
                rootLayout.AddView(detailView);

                if (list != null && list.Count > 0)
                {
                    var itemLayout = new LinearLayout(this);
                    itemLayout.Id = View.GenerateViewId();
                    tabParams = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.MatchParent);
                    itemLayout.LayoutParameters = tabParams;
                    itemLayout.Orientation = Orientation.Vertical;
                    detailView.AddView(itemLayout);

                    string lastCategoryTitle = "";
                    bool inFirstRow = true;
                    foreach (var row in list)
                    {
                        // inFirstRow is reset for each row. It becomes false only when a category
                        // header was just added above this row.
                        inFirstRow = true;
                        if (lastCategoryTitle != row.CategoryTitle)
                        {
                            // Headers are added only for parent or normal rows. A split whose
                            // category changes gets a category line under its vendor instead.
                            if (row.ParentID == null || row.ParentID == 0 || row.ParentID == row.ID)
                            {
                                var title = row.CategoryTitle;
                                if (row.IsCashAdvance)
                                {
                                    // A cash advance with a negative receipt total is titled as a
                                    // return. Any other cash advance gets the advance title.
                                    title = row.ReceiptTotal < 0 ? Lang.Text(Resource.String.R_2032) : Lang.Text(Resource.String.R_2031);
                                }
                                itemLayout.AddView(ViewItem.GenerateTitleItem(this, title));
                                lastCategoryTitle = row.CategoryTitle;
                                inFirstRow = false;
                            }
                        }
                        var vendor = row.VendorTitle;
                        // Any row with a positive ParentID gets the split suffix, including a
                        // split parent whose ParentID equals its own ID.
                        if (row.ParentID > 0)
                        {
                            vendor += " - " + Lang.Text(Resource.String.R_2122);
                        }
                        itemLayout.AddView(ViewItem.GenerateSubTitleItem(this, vendor, inFirstRow, true, () =>
                        {
                            ViewExpense(row.ID);
                        }));
                        // This is reached only when no header was added above. It shows the
                        // category on a split child whose category differs from the last header.
                        if (lastCategoryTitle != row.CategoryTitle)
                        {
                            if (row.ParentID != null && row.ParentID > 0)
                            {
                                if (row.ParentID != row.ID)
                                {
                                    itemLayout.AddView(ViewItem.GenerateItem(this, Lang.Text(Resource.String.R_2054), row.CategoryTitle, 1, true));
                                }
                            }
                        }
                        if (row.Units > 0)
                        {
                            itemLayout.AddView(ViewItem.GenerateItem(this, string.IsNullOrEmpty(row.LabelUnits) ? Lang.Text(Resource.String.R_2113) : row.LabelUnits, row.Units.ToFixedWithOutTrailZeros(5), 1, true));

                        }
                        if (row.CostPerUnit != 0)
                        {
                            itemLayout.AddView(ViewItem.GenerateItem(this, string.IsNullOrEmpty(row.LabelCostPerUnit) ? Lang.Text(Resource.String.R_2044) : row.LabelCostPerUnit, Currency.GetCurrencyString(row.CostPerUnit, row.CurrencyCode, true), 1, true));

                        }
                        itemLayout.AddView(ViewItem.GenerateItem(this, string.IsNullOrEmpty(row.LabelReceiptTotal) ? Lang.Text(Resource.String.R_2038) : row.LabelReceiptTotal, Currency.GetCurrencyString(row.ReceiptTotal, row.CurrencyCode, true), 1, true));
                        itemLayout.AddView(ViewItem.GenerateItem(this, string.IsNullOrEmpty(row.LabelExchangeRate) ? Lang.Text(Resource.String.R_2107) : row.LabelExchangeRate, row.ExchangeRate.ToFixedWithOutTrailZeros(5), 1, true));
                        itemLayout.AddView(ViewItem.GenerateItem(this, string.IsNullOrEmpty(row.LabelTotal) ? Lang.Text(Resource.String.R_2111) : row.LabelTotal, Currency.GetCurrencyString(row.Total, row.CurrencyCode, true), 1, true));

                        // Receipts come from the list fetched in PopulateTable. If that fetch has
                        // not returned, the rows show no receipts.
                        if (receiptList != null)
                        {
                            var receipts = receiptList.Where(w => w.ExpenseID == row.ID).ToList();
                            if (receipts != null && receipts.Count > 0)
                            {
                                itemLayout.AddView(ViewItem.GenerateLine(this));
                                var rv = new ReceiptInput(this, WalletActionType.ReadOnly, false, SupportFragmentManager);
                                rv.expense = row;
                                rv.receipts = receipts;
                                itemLayout.AddView(rv);
                                rv.ShowReceipts();
                            }
                        }
                    }
                }
                else
                {
                    detailView.AddView(new BackgroundViewNoData(this, Resource.String.R_2065));
                }
                menuList.BringToFront();
            }, new Loading(this));
        }

        public void LoadGraphView()
        {
            expenseController.GetReportViewGraph(report.ID, (r, list) =>
            {
                graphView = new ScrollView(this);
                graphView.SetBackgroundColor(Colour.C_FAFAFA.AndroidColor);
                var tabParams = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.WrapContent);
                tabParams.AddRule(LayoutRules.Below, trackingNumber.Id);
                tabParams.AddRule(LayoutRules.AlignParentBottom);
                graphView.LayoutParameters = tabParams;
                rootLayout.AddView(graphView);

                if (list != null && list.Count > 0)
                {
                    var itemLayout = new LinearLayout(this);
                    itemLayout.Id = View.GenerateViewId();
                    tabParams = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.MatchParent);
                    itemLayout.LayoutParameters = tabParams;
                    itemLayout.Orientation = Orientation.Vertical;
                    graphView.AddView(itemLayout);

                    itemLayout.AddView(ViewItem.GenerateTitleItem(this, null, Resource.String.R_2053));

                    // One height is used for both charts and the pager holding them.
                    var chartHeight = Tools.ConvertDpToPixel(280);

                    var entries = new List<Microcharts.Entry>();
                    int i = 0;
                    foreach (var r2 in list)
                    {
                        var entry = new Microcharts.Entry((float)r2.Total_User);
                        entry.Label = r2.CategoryTitle;
                        entry.ValueLabel = Currency.GetCurrencyString(r2.Total_User, r.UserCurrency, false);
                        // Colours are picked by index. The same index colours the table rows
                        // below, so each row matches its bar and donut segment.
                        entry.Color = Colour.GetChartColor(i, list.Count).SKColor;
                        entries.Add(entry);
                        i++;
                    }
                    var barChart = new Microcharts.BarChart
                    {
                        Entries = entries,
                        BackgroundColor = Colour.C_FAFAFA.SKColor,
                        Margin = 20,
                        LabelTextSize = 40
                    };
                    var chartView = new ChartView(this)
                    {
                        Chart = barChart
                    };
                    var chartParm = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, chartHeight);
                    chartView.LayoutParameters = chartParm;

                    var donutChart = new Microcharts.DonutChart
                    {
                        Entries = entries,
                        BackgroundColor = Colour.C_FAFAFA.SKColor,
                        Margin = 15,
                        LabelTextSize = 40,
                        Scale = 0.75f
                    };
                    var chartView2 = new ChartView(this)
                    {
                        Chart = donutChart
                    };
                    // Both chart views share one layout parameter object, so they always have the
                    // same size.
                    chartView2.LayoutParameters = chartParm;

                    var pagerIndicator = new ViewPagerIndicator(this, 2, Colour.C_AAAAAA.AndroidColor, Colour.C_5CBDFF.AndroidColor);
                    pagerIndicator.SetGravity(GravityFlags.CenterHorizontal);
                    var params3 = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
                    params3.SetMargins(0, 0, 0, Tools.ConvertDpToPixel(15));
                    pagerIndicator.LayoutParameters = params3;

                    var viewPager = new AV.Widget.ViewPager2(this);
                    viewPager.Id = View.GenerateViewId();
                    var params2 = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, chartHeight);
                    viewPager.LayoutParameters = params2;
                    viewPager.Adapter = new ReportDetailGraphViewAdapter(SupportFragmentManager, Lifecycle, new ChartView[] { chartView, chartView2 });
                    // Keeps the dot indicator in step with the visible chart page.
                    viewPager.RegisterOnPageChangeCallback(new ViewPager2OnPageChangeCallback(position =>
                    {
                        pagerIndicator.CurrentPage = position;
                    }));
                    itemLayout.AddView(viewPager);
                    itemLayout.AddView(pagerIndicator);
                    pagerIndicator.CurrentPage = 0;

                    var tableLayout = new TableLayout(this);
                    tabParams = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.MatchParent);
                    tableLayout.LayoutParameters = tabParams;
                    itemLayout.AddView(tableLayout);
                    tableLayout.StretchAllColumns = true;

                    tableLayout.AddView(ViewItem.GenerateItem3Col(this, Lang.Text(Resource.String.R_2054), Lang.Text(Resource.String.R_2123), Lang.Text(Resource.String.R_2006), true, 14, Colour.C_363636, Colour.C_FAFAFA, clickable: true));
                    i = 0;
                    // Despite its name, this sums the user-currency totals. It is shown as the
                    // amount in the totals row, next to a fixed 100% label.
                    decimal totalPercent = 0;
                    foreach (var row in list)
                    {
                        tableLayout.AddView(ViewItem.GenerateItem3Col(this, row.CategoryTitle, row.Percent.ToString("0.##") + "%", Currency.GetCurrencyString(row.Total_User, r.UserCurrency, true), false, 13, i % 2 == 0 ? Colour.C_FAFAFA : Colour.C_DDDDDD, null, colorBlock: Colour.GetChartColor(i, list.Count), clickable: true));
                        totalPercent += row.Total_User;
                        i++;
                    }
                    // The totals row is added only if at least one category row was shown. Its
                    // shading continues the alternating pattern.
                    if(i > 0)
                    {
                        tableLayout.AddView(ViewItem.GenerateItem3Col(this, Lang.Text(Resource.String.R_2034), "100%", Currency.GetCurrencyString(totalPercent, r.UserCurrency, true), true, 13, i % 2 == 0 ? Colour.C_FAFAFA : Colour.C_DDDDDD, null, colorBlock: Colour.C_FAFAFA, clickable: true));
                    }
                }
                else
                {
                    graphView.AddView(new BackgroundViewNoData(this, Resource.String.R_2065));
                }
                menuList.BringToFront();
            }, new Loading(this));
        }
    }
}
