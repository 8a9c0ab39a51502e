/*
 * Shows one source item (an expense, transaction, file or travel, chosen by verifyType) beside its
 * possible matches of the other types, lets the user pick a report, and submits the chosen
 * combination as a match. OnCreate reads the intent extras and builds the report selector, match
 * button and disclaimer, then posts ShowAllList and LoadReportList to run after layout.
 * ShowAllList fills dsPossibleMatches and builds one VerifyMatchItemList per type that has data.
 * Each slide change goes through SlideChanged, which re-syncs the other lists and then runs
 * CheckReport, SetReport and CheckMatchButton to update the selector and button. Each successful
 * match adds an id to finishedIdList, which Finish hands back to the caller.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Widget;
using ObviLin.Droid.Controls;
using Newtonsoft.Json;
using SharedCode;
using SharedCode.Controller;
using SharedCode.Entity;
using SharedCode.WebService;

namespace ObviLin.Droid.Activities
{
    /// <summary>
    /// Handling orientation and screen-size changes in the attribute means the activity is not
    /// recreated on those changes, so the list and selection fields below keep their state.
    /// </summary>
    [Activity(Theme = "@style/AppTheme", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize, ScreenOrientation = ScreenOrientation.Portrait)]
    class VerifyMatchPage : CommonLinearLayoutActivity
    {

        //CALL BY OTHER
        public PossibleMatchesItemTypeEnum verifyType;
        /// <summary>
        /// Ids of source items still waiting to be verified; one is removed after each match, and a
        /// match made while only one is left closes the page.
        /// </summary>
        public List<long> sourceIdList;
        public ReportEntity selectedReport;
        /// <summary>
        /// Fallback report that SetReport picks when the user has made no earlier choice and more
        /// than one report is available.
        /// </summary>
        public long defaultReportId;
        public long userId;
        //END

        VerifyMatchController verifyMatchController;
        /// <summary>
        /// Lists in screen order, kept in step with the layout's children: the main list for
        /// verifyType, when it has data, sits at index 0 and the secondary lists follow.
        /// SlideChanged relies on scrollList index i being layout child i.
        /// </summary>
        List<VerifyMatchItemList> scrollList;
        List<SharedCode.Entity.VerifyDataEntity> selectionList = new List<SharedCode.Entity.VerifyDataEntity>();
        List<SharedCode.Entity.VerifyDataEntity> itemList = new List<SharedCode.Entity.VerifyDataEntity>();
        List<ReportEntity> reportList;
        /// <summary>
        /// Ids of verifyType items matched on this page, returned to the caller by Finish.
        /// </summary>
        List<long> finishedIdList;
        InputItemSelect selectReport;
        Button matchBtn;
        TextView disclaimer;

        /// <summary>
        /// Zero means no report; CheckMatchButton keeps the button disabled while it is zero.
        /// </summary>
        long selectedReportId = 0;
        /// <summary>
        /// Last report the user picked in SelectReportPage, restored by SetReport when the selected
        /// expense carries no report of its own.
        /// </summary>
        long prevReportId = 0;
        /// <summary>
        /// Possible-match data from the server, narrowed by RemoveMatchedItem after each match;
        /// every later secondary list is derived from it.
        /// </summary>
        DataSet dsPossibleMatches;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            verifyType = (PossibleMatchesItemTypeEnum)Intent.GetIntExtra(CommonActivity.KEY_VerifyType, 0);
            sourceIdList = Intent.GetLongArrayExtra(CommonActivity.KEY_SourceID)?.ToList();
            selectedReport = JsonConvert.DeserializeObject<ReportEntity>(Intent.GetStringExtra(CommonActivity.KEY_Report) ?? "");
            defaultReportId = Intent.GetLongExtra(CommonActivity.KEY_DefaultReportID, 0);
            // Falls back to the session user when the caller passes no user id.
            userId = Intent.GetLongExtra(CommonActivity.KEY_UserID, Session.UserID);

            SupportActionBar.Title = Lang.Text(Resource.String.VerifyMatch);

            verifyMatchController = new VerifyMatchController();
            finishedIdList = new List<long>();
            scrollList = new List<VerifyMatchItemList>();

            // Content width is 75% of the screen, capped at 310dp; for example, a 1080px screen at
            // density 3 gives min(810, 930) = 810px.
            int w = (int)Math.Min(Tools.ScreenWidthPixel * 0.75, Tools.ConvertDpToPixel(310));
            // Only the third callback does anything: it opens SelectReportPage with the current
            // report id, and OnActivityResult handles the choice.
            selectReport = new InputItemSelect(this, "", false, false, "", ValidateType.Select, () =>
            {
            }, null, () =>
            {
                Intent intent = new Intent(this, typeof(SelectReportPage));
                intent.PutExtra(CommonActivity.KEY_SelectedID, selectedReportId);
                intent.PutExtra(CommonActivity.KEY_UserID, userId);

                StartActivityForResult(intent, CommonActivity.REQUEST_SelectReportPage);
            }, Resource.String.SelectReport);
            // The selector starts empty and hidden; ShowAllList reveals it only once there are
            // matches to show.
            selectReport.SetValue("0", "");
            selectReport.bottomLine.Visibility = Android.Views.ViewStates.Invisible;
            selectReport.Hidden = true;
            selectReport.label.Visibility = Android.Views.ViewStates.Gone;
            // The selector is 12dp wider than the content width and the button 29dp narrower, so
            // the two visually line up.
            LinearLayout.LayoutParams layoutSelectReport = new LinearLayout.LayoutParams(w + Tools.ConvertDpToPixel(12), ViewGroup.LayoutParams.WrapContent);
            layoutSelectReport.SetMargins(0, Tools.ConvertDpToPixel(10), 0, 0);
            selectReport.LayoutParameters = layoutSelectReport;
            layout.AddView(selectReport);

            matchBtn = new Button(this);
            matchBtn.SetText(Resource.String.VerifyMatch);
            matchBtn.LayoutParameters = new LinearLayout.LayoutParams(w - Tools.ConvertDpToPixel(29), Tools.ConvertDpToPixel(40));
            // The button stays hidden until ShowAllList has lists to show.
            matchBtn.Visibility = Android.Views.ViewStates.Gone;
            // Grey starting background; CheckMatchButton replaces it with a colour based on the
            // match rate once a match is possible.
            GradientDrawable shape = new GradientDrawable();
            shape.SetColors(new int[] {
                Colour.C_AAAAAA.AndroidColor,
                Colour.C_AAAAAA.AndroidColor
            });
            shape.SetCornerRadius(Tools.ConvertDpToPixel(4));

            matchBtn.Background = shape;

            layout.AddView(matchBtn);

            disclaimer = new TextView(this);
            disclaimer.SetText(Resource.String.VerifyMatch_Disclaimer);
            int padding = Tools.ConvertDpToPixel(6);
            int sidePadding = Tools.ConvertDpToPixel(15);
            disclaimer.SetPadding(sidePadding, padding, sidePadding, padding);
            disclaimer.TextAlignment = Android.Views.TextAlignment.Center;
            disclaimer.SetTextSize(Android.Util.ComplexUnitType.Dip, 16);
            disclaimer.SetTextColor(SharedCode.Colour.C_2B2B2B.AndroidColor);
            // The disclaimer is faded in and out by ShowDisclaimer instead of being removed, so
            // the layout always ends with the same three fixed views (selector, button,
            // disclaimer). The view-index arithmetic elsewhere depends on that.
            disclaimer.Alpha = 0;
            disclaimer.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            layout.AddView(disclaimer);

            layout.SetGravity(Android.Views.GravityFlags.CenterHorizontal);

            // Both calls are async void and run side by side, so the report list may arrive before
            // or after the match lists. CheckReport copes with an empty scrollList by falling back
            // to SetReport().
            layout.Post(() =>
            {
                ShowAllList();
                LoadReportList();
            });

            matchBtn.Click += async (s, e) =>
            {
                long expenseId = 0;
                long fileId = 0;
                long transactionId = 0;
                long travelId = 0;
                string reportCurrencyCode = null;

                // Collects the selected item of each list; a type with no list or no selection
                // keeps id 0.
                VerifyMatchItemList item = scrollList.Where(w => w.type == PossibleMatchesItemTypeEnum.Expense).FirstOrDefault();
                VerifyDataEntity data = item?.GetSelectedData();
                if (data != null)
                {
                    expenseId = data.ExpenseID.Value;
                }
                item = scrollList.Where(w => w.type == PossibleMatchesItemTypeEnum.Transaction).FirstOrDefault();
                data = item?.GetSelectedData();
                if (data != null)
                {
                    transactionId = data.TransactionID.Value;
                    // The first starred list among transaction, travel and file, in that order,
                    // supplies the guessed currency; the expense list never does.
                    if (item.HasStar() && string.IsNullOrEmpty(reportCurrencyCode))
                    {
                        reportCurrencyCode = data.GuessedCurrencyCode;
                    }
                }
                item = scrollList.Where(w => w.type == PossibleMatchesItemTypeEnum.Travel).FirstOrDefault();
                data = item?.GetSelectedData();
                if (data != null)
                {
                    travelId = data.TravelID.Value;
                    if (item.HasStar() && string.IsNullOrEmpty(reportCurrencyCode))
                    {
                        reportCurrencyCode = data.GuessedCurrencyCode;
                    }
                }
                item = scrollList.Where(w => w.type == PossibleMatchesItemTypeEnum.File).FirstOrDefault();
                data = item?.GetSelectedData();
                if (data != null)
                {
                    fileId = data.FileID.Value;
                    if (item.HasStar() && string.IsNullOrEmpty(reportCurrencyCode))
                    {
                        reportCurrencyCode = data.GuessedCurrencyCode;
                    }
                }

                // The report returned by the server replaces selectedReport, so Finish hands back
                // the updated report and SetReport can lock onto it.
                var v = await verifyMatchController.VerifyMatch(userId, selectedReportId, expenseId, transactionId, fileId, travelId, reportCurrencyCode, new Loading(this));

                ExpenseEntity expense = v.expense;
                ReportEntity report = v.report;

                selectedReport = report;

                // Only the id for the page's own verifyType is recorded as finished.
                if (verifyType == PossibleMatchesItemTypeEnum.Expense)
                {
                    finishedIdList.Add(expenseId);
                }
                else if (verifyType == PossibleMatchesItemTypeEnum.File)
                {
                    finishedIdList.Add(fileId);
                }
                else if (verifyType == PossibleMatchesItemTypeEnum.Transaction)
                {
                    finishedIdList.Add(transactionId);
                }
                else if (verifyType == PossibleMatchesItemTypeEnum.Travel)
                {
                    finishedIdList.Add(travelId);
                }

                Toast.MakeText(this, Resource.String.MatchComplete, ToastLength.Long).Show();

                // With more than one source left, the page stays open and moves to the next
                // candidate instead of closing.
                if (sourceIdList.Count > 1)
                {
                    sourceIdList.Remove(finishedIdList.Last());

                    // Builds a search order starting after the current main item and then wrapping
                    // backwards; for 5 items at index 2 the order is 3, 4, 1, 0.
                    int defaultIndex = scrollList[0].GetSelectedIndex();
                    List<VerifyDataEntity> backup = new List<VerifyDataEntity>();
                    List<VerifyDataEntity> source = scrollList[0].GetDataList();
                    for (int a = defaultIndex + 1; a < source.Count; a++)
                    {
                        backup.Add(source[a]);
                    }
                    for (int a = defaultIndex - 1; a >= 0; a--)
                    {
                        backup.Add(source[a]);
                    }
                    // Removes the matched items from the data set and returns the narrowed set
                    // together with the new main list.
                    var dsv = verifyMatchController.RemoveMatchedItem(dsPossibleMatches, expenseId, transactionId, fileId, travelId);
                    dsPossibleMatches = dsv.dataSet;
                    defaultIndex = 0;
                    // The first backup item still present in the new list becomes the new top
                    // item. A hit at index 0 does not stop the loop, but it gives the same result
                    // as no hit at all: index 0.
                    foreach (VerifyDataEntity search in backup)
                    {
                        for (int a = 0; a < dsv.list.Count; a++)
                        {
                            VerifyDataEntity one = dsv.list[a];
                            if (one.ExpenseID == search.ExpenseID && one.TransactionID == search.TransactionID && one.FileID == search.FileID && one.TravelID == search.TravelID)
                            {
                                defaultIndex = a;
                                break;
                            }
                        }
                        if (defaultIndex > 0)
                        {
                            break;
                        }
                    }

                    // Rebuilds from the supplied list without fetching from the server again.
                    ShowAllList(dsv.list, defaultIndex);
                }
                else
                {
                    Finish();
                }
            };
        }

        protected override void OnActivityResult(int requestCode, [Android.Runtime.GeneratedEnum] Result resultCode, Intent data)
        {
            // Only a successful SelectReportPage result is handled; cancelled or other results
            // pass straight to the base class.
            if (requestCode == CommonActivity.REQUEST_SelectReportPage && resultCode == Result.Ok && data != null)
            {
                var report = JsonConvert.DeserializeObject<ReportEntity>(data.GetStringExtra(CommonActivity.KEY_Report) ?? "");
                if (report?.ID > 0)
                {
                    selectedReportId = report.ID;
                    selectReport.SetValue(report.ID.ToString(), report.ReportTitle2);
                    // Remembered so that SetReport() can restore it when the selected expense has
                    // no report.
                    prevReportId = report.ID;

                    // Adds the report to reportList so that later lookups in SetReport can find it
                    // by id.
                    if (reportList.Where(w => w.ID == selectedReportId).Count() == 0)
                    {
                        reportList.Add(report);
                    }

                    // An expense that already has a report overrides the user's pick here.
                    CheckReport();
                }
            }

            base.OnActivityResult(requestCode, resultCode, data);
        }

        public override void Finish()
        {
            // A result is set only after at least one match; otherwise the caller gets no result
            // data.
            if (finishedIdList.Count > 0)
            {
                Intent intent = new Intent();
                intent.PutExtra(CommonActivity.KEY_ID, finishedIdList.ToArray());
                intent.PutExtra(CommonActivity.KEY_Report, JsonConvert.SerializeObject(selectedReport));
                SetResult(Result.Ok, intent);
            }

            base.Finish();
        }

        /// <summary>
        /// When list1 is null, the candidates are fetched from the server; otherwise the given list
        /// is reused together with the current dsPossibleMatches. defaultTopIndex selects the main
        /// item that is shown first.
        /// </summary>
        private async void ShowAllList(List<VerifyDataEntity> list1 = null, int defaultTopIndex = 0)
        {
            List<SharedCode.Entity.VerifyDataEntity> list2;

            if (list1 == null)
            {
                var v = await verifyMatchController.GetPossibleMatches(userId, sourceIdList, verifyType, new SharedCode.Loading(this));
                dsPossibleMatches = v.dataSet;
                list1 = v.list;
            }

            // Secondary items are computed for the item at defaultTopIndex, but an index of 0
            // passes null instead of list1[0].
            list2 = verifyMatchController.GetPossibleMatchList(dsPossibleMatches, (defaultTopIndex > 0 && list1?.Count > defaultTopIndex) ? list1[defaultTopIndex] : null);

            // If either list is empty there is nothing to verify, so the page closes.
            if (list1 != null && list1.Count > 0 && list2?.Count > 0)
            {
                selectionList = list1;
                itemList = list2;

                if (scrollList.Count > 0)
                {
                    scrollList.Clear();

                    // Removes every list view while keeping the last three fixed views; ChildCount
                    // - 4 is the index of the last list view. For example, 3 lists plus 3 fixed
                    // views gives 6 children, and views 2, 1 and 0 are removed.
                    for (int child = layout.ChildCount - 4; child >= 0; child--)
                    {
                        layout.RemoveViewAt(child);
                    }
                }

                VerifyDataEntity data = list1[defaultTopIndex];

                // The main type gets the selection list and the other types get the matches for
                // the top item; ShowList skips any type whose list has no data.
                ShowList(layout, PossibleMatchesItemTypeEnum.Expense, PossibleMatchesItemTypeEnum.Expense == verifyType ? selectionList : itemList, data, defaultTopIndex);
                ShowList(layout, PossibleMatchesItemTypeEnum.Transaction, PossibleMatchesItemTypeEnum.Transaction == verifyType ? selectionList : itemList, data, defaultTopIndex);
                ShowList(layout, PossibleMatchesItemTypeEnum.File, PossibleMatchesItemTypeEnum.File == verifyType ? selectionList : itemList, data, defaultTopIndex);
                ShowList(layout, PossibleMatchesItemTypeEnum.Travel, PossibleMatchesItemTypeEnum.Travel == verifyType ? selectionList : itemList, data, defaultTopIndex);

                selectReport.Hidden = false;
                matchBtn.Visibility = Android.Views.ViewStates.Visible;

                // With exactly two lists, HideSwitch is called on both.
                if (scrollList.Count() == 2)
                {
                    scrollList.ForEach(w => w.HideSwitch());
                }

                // Treats the first secondary list as just slid, which lines up the other secondary
                // lists, the report selector, the button and the disclaimer. This needs at least
                // two lists.
                SlideChanged(scrollList[1].type, scrollList[1].GetSelectedData());
            }
            else
            {
                Finish();
            }
        }

        private async void LoadReportList()
        {
            // Loads the reports only once. If the user already picked a report before the load
            // finished, the list is narrowed to that report and locked in; otherwise the choice is
            // left to CheckReport.
            if (reportList == null)
            {
                ReportController reportController = new ReportController();
                if (selectedReportId > 0)
                {
                    reportList = await reportController.GetSelectReportList(userId, false);
                    reportList = reportList.Where(w => w.ID == selectedReportId).ToList();
                    SetReport(selectedReportId);
                }
                else
                {
                    reportList = await reportController.GetSelectReportList(userId, false);
                    CheckReport();
                }
            }
        }

        private void ShowEmpty()
        {
        }

        /// <summary>
        /// Builds one list for a type and inserts it into both the layout and scrollList at
        /// matching positions.
        /// </summary>
        private void ShowList(LinearLayout linear, PossibleMatchesItemTypeEnum type, List<VerifyDataEntity> dataList, VerifyDataEntity targetData, int defaultTopIndex = 0)
        {
            // SlideChanged calls this for all four types while keeping the main list, so the main
            // list is not added a second time.
            if (scrollList.Count > 0 && scrollList[0].type == verifyType && verifyType == type)
            {
                return;
            }

            bool mainList = type == verifyType;
            // Only secondary lists receive targetData; the main list gets null.
            VerifyMatchItemList list = new VerifyMatchItemList(this, SupportFragmentManager, Lifecycle, type, dataList, type == verifyType ? null : targetData, this, mainList, defaultTopIndex);
            list.SlideChangedCallback = SlideChanged;

            if (list.HasData())
            {
                // The main view goes to child 0. Secondary views are inserted just before the
                // three fixed views, so they follow the existing lists in call order.
                linear.AddView(list, type != verifyType ? linear.ChildCount - 3 : 0);

                if (mainList)
                {
                    scrollList.Insert(0, list);
                }
                else
                {
                    scrollList.Add(list);
                }
            }
        }

        /// <summary>
        /// Handles a slide in any list. If the main list changed, every secondary list is rebuilt
        /// for the new main item. If a secondary list changed, the other secondary lists follow its
        /// expense id. The report and disclaimer are refreshed in every case, even when data is
        /// null.
        /// </summary>
        private void SlideChanged(PossibleMatchesItemTypeEnum type, VerifyDataEntity data)
        {
            if (data != null)
            {
                if (type == verifyType)
                {
                    // Removes lists from the end down to index 1, dropping the matching layout
                    // child each time, which works because scrollList index equals child index.
                    for (int index = scrollList.Count - 1; index >= 1; index--)
                    {
                        scrollList.RemoveAt(index);
                        layout.RemoveViewAt(index);
                    }

                    var v = verifyMatchController.GetPossibleMatchList(dsPossibleMatches, data);
                    // When no matches remain, the secondary lists stay removed and the button and
                    // report state are re-checked with only the main list.
                    if (v?.Count > 0)
                    {
                        itemList = v;
                        ShowList(layout, PossibleMatchesItemTypeEnum.Expense, itemList, data);
                        ShowList(layout, PossibleMatchesItemTypeEnum.Transaction, itemList, data);
                        ShowList(layout, PossibleMatchesItemTypeEnum.File, itemList, data);
                        ShowList(layout, PossibleMatchesItemTypeEnum.Travel, itemList, data);

                        if (scrollList.Count() == 2)
                        {
                            scrollList.ForEach(w => w.HideSwitch());
                        }

                        // This recursive call takes the secondary-list branch because
                        // scrollList[1] is never of verifyType, so it does not recurse again.
                        SlideChanged(scrollList[1].type, scrollList[1].GetSelectedData());
                    }
                }
                else
                {
                    if (data.ExpenseID.HasValue)
                    {
                        // Only a positive expense id moves the other secondary lists; the list
                        // that slid is skipped.
                        if (data.ExpenseID.Value > 0)
                        {
                            for (int a = 1; a < scrollList.Count; a++)
                            {
                                if (scrollList[a].type != type)
                                {
                                    scrollList[a].SwitchToSlide(data.ExpenseID.Value);
                                }
                            }
                        }
                    }
                }
            }

            CheckReport();
            ShowDisclaimer();
        }

        private void ShowDisclaimer()
        {
            int v = scrollList.Where(w => w.HasStar()).Count() > 0 ? 1 : 0;

            // Fades the disclaimer to fully visible over 400ms when any list has a star, and fades
            // it out otherwise.
            disclaimer.Animate().Alpha(scrollList.Where(w => w.HasStar()).Count() > 0 ? 1 : 0).SetDuration(400).Start();
        }

        private void CheckReport()
        {
            // The first expense list whose selected item has a report id locks the selector to
            // that report; if none has one, SetReport() unlocks it.
            foreach (VerifyMatchItemList scroll in scrollList)
            {
                VerifyDataEntity data = scroll.GetSelectedData();
                if (scroll.type == PossibleMatchesItemTypeEnum.Expense && data != null)
                {
                    if (data.ReportID.HasValue)
                    {
                        SetReport(data.ReportID.Value);
                        return;
                    }
                }
            }

            SetReport();
        }

        private void SetReport(long reportId = 0)
        {
            ReportEntity report = null;

            // With an id, the selector is locked to that report, matched first against
            // selectedReport and then against reportList. If neither has it, selectedReportId
            // still changes, but the selector and button keep their old state.
            if (reportId > 0)
            {
                selectedReportId = reportId;

                if (selectedReport != null && selectedReportId == selectedReport.ID)
                {
                    selectReport.SetValue(selectedReport.ID.ToString(), selectedReport.ReportTitle2);
                    CheckMatchButton();
                    selectReport.Disable();
                    return;
                }
                if (reportList != null)
                {
                    report = reportList.Where(w => w.ID == reportId).FirstOrDefault();
                    if (report != null)
                    {
                        selectReport.SetValue(report.ID.ToString(), report.ReportTitle2);
                        CheckMatchButton();
                        selectReport.Disable();
                        return;
                    }
                }
            }
            else
            {
                // Without an id, the selector is unlocked and filled by priority: the user's
                // previous pick, then the only report when just one exists, then defaultReportId
                // when it is in the list, and otherwise empty.
                selectReport.Enable();

                selectedReportId = prevReportId;

                if (selectedReportId > 0)
                {
                    report = reportList.Where(w => w.ID == selectedReportId).First();
                    selectReport.SetValue(report.ID.ToString(), report.ReportTitle2);
                }
                else if (reportList?.Count == 1)
                {
                    report = reportList.First();
                    selectedReportId = report.ID;
                    selectReport.SetValue(report.ID.ToString(), report.ReportTitle2);
                }
                else if (defaultReportId > 0 && reportList?.Any(w => w.ID == defaultReportId) == true)
                {
                    report = reportList.Where(w => w.ID == defaultReportId).First();
                    selectedReportId = report.ID;
                    selectReport.SetValue(report.ID.ToString(), report.ReportTitle2);
                }
                else
                {
                    selectReport.SetValue("0", "");
                }

                CheckMatchButton();
            }
        }

        private void CheckMatchButton()
        {
            // minRate is the lowest MatchScore among selected items, ignoring the first one found,
            // capped at 1. For scores 0.4, 0.9 and 0.7, the 0.4 is skipped and the result is 0.7.
            int itemCount = 0;
            float minRate = 1;

            foreach (VerifyMatchItemList scroll in scrollList)
            {
                VerifyDataEntity data = scroll.GetSelectedData();
                if (data != null)
                {
                    if (data.MatchScore < minRate && itemCount > 0)
                    {
                        minRate = data.MatchScore;
                    }

                    itemCount++;
                }
            }

            Android.Graphics.Color color = Colour.C_AAAAAA.AndroidColor;
            // Matching needs a report and selections in at least two lists; the colour then
            // reflects the weakest score counted.
            if (selectedReportId > 0 && itemCount >= 2) // 1 will only got disclaimer no selection
            {
                matchBtn.Enabled = true;
                color = Colour.GetMatchRateColor(minRate).AndroidColor;
            }
            else
            {
                matchBtn.Enabled = false;
            }

            GradientDrawable shape = new GradientDrawable();
            shape.SetColors(new int[] {
                color,
                color
            });
            shape.SetCornerRadius(Tools.ConvertDpToPixel(4));

            matchBtn.Background = shape;
        }
    }
}
