/*
 * Wraps the report web service calls the app needs: listing own, pending and approved reports,
 * creating or changing, copying, deleting, submitting, approving and declining them, and loading a
 * report's expenses, attachments and fields. Each call goes through a MainService created with the
 * controller, and the tables in the returned DataSet are mapped to entities by table name. Reads
 * can show an optional Loading indicator, hide it on both success and failure, and return null or
 * empty tuples after an error. Actions that change data first ask for confirmation in a popup and
 * report the outcome through optional completed and failed callbacks rather than a return value.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using SharedCode.Entity;
using SharedCode.WebService;

namespace SharedCode.Controller
{
	/// <summary>
	/// Holds no state besides its own MainService, so separate instances share nothing.
	/// </summary>
	class ReportController
	{
        MainService mainService;

        public ReportController()
        {
            mainService = new MainService();
        }

        /// <summary>
        /// Reports the number of rows in the returned Reports table through the callback, using the
        /// own-reports list with view type 0 for Self and the approval queue for every other type.
        /// Being async void, the caller cannot await it. Errors are logged through
        /// DbController.AddError without a popup, and the callback is then not invoked.
        /// </summary>
        public async void RefreshBadge(ReportType reportType, Action<int> callback)
        {
            try
            {
                DataSet data;
                switch (reportType)
                {
                    case ReportType.Self:
                        data = await mainService.emGet_Reports_Self(0);
                        break;
                    default:
                        data = await mainService.emGet_Reports_Approving();
                        break;
                }

                // A null DataSet is skipped silently, so the badge keeps whatever count it last
                // had.
                if (data != null)
                {
                    callback(data.Tables["Reports"].Rows.Count);
                }
            }
            catch (Exception e)
            {
                DbController.AddError(e);
            }
        }

        public async Task<List<ReportEntity>> GetMyReport(MyReportViewType viewType, Loading loading = null)
        {
            try
            {
                loading?.Show();

                // The enum value is sent to the service as its integer code.
                var data = await mainService.emGet_Reports_Self((int)viewType);
                var reportList = (data?.Tables["Reports"]).CreateListFromTable<ReportEntity>();

                loading?.Hide();

                return reportList;
            }
            catch (Exception e)
            {
                loading?.Hide();
                Popup.Error(e);
                return null;
            }
        }

        public async Task<List<ReportEntity>> GetApproveReport(Loading loading = null)
        {
            try
            {
                loading?.Show();

                var data = await mainService.emGet_Reports_Approving();
                var reportList = data.Tables["Reports"].CreateListFromTable<ReportEntity>();

                loading?.Hide();

                return reportList;
            }
            catch (Exception e)
            {
                loading?.Hide();
                Popup.Error(e);
                return null;
            }
        }

        /// <summary>
        /// Fetches one page using the caller's PageNumber and PageLength. On success it copies
        /// TotalItems and LastItem from the first Paging row into the passed pageInfo, and returns
        /// a separate entity built from that row. On failure it returns a null list with the
        /// caller's pageInfo unchanged.
        /// </summary>
        public async Task<(List<ReportEntity> list, PageInfoEntity pageInfo)> GetApprovedReport(PageInfoEntity pageInfo, Loading loading = null)
        {
            try
            {
                loading?.Show();
                var data = await mainService.emGet_Reports_Approved(pageInfo.PageNumber, pageInfo.PageLength);
                var reportList = data.Tables["Reports"].CreateListFromTable<ReportEntity>();
                var info = (data.Tables["Paging"]?.Rows[0]).CreateItemFromRow<PageInfoEntity>();
                pageInfo.TotalItems = info.TotalItems;
                pageInfo.LastItem = info.LastItem;
                loading?.Hide();
                return (reportList, info);
            }
            catch (Exception e)
            {
                loading?.Hide();
                Popup.Error(e);
                return (null, pageInfo);
            }
        }

        /// <summary>
        /// Saves a report and returns the ID taken from the first cell of the first table, or 0
        /// after an error. GetRecentReport passes reportId 0 to create a new, blank report.
        /// </summary>
        public async Task<long> AddChangeReport(long reportId, long userId, string reportTitle, string reportSummary, List<ReportFieldEntity> fieldList = null)
        {
            try
            {
                // Json.NET turns a null fieldList into the text "null", and that text is what gets
                // sent. An empty list becomes "[]".
                var t = JsonConvert.SerializeObject(fieldList);
                var f = string.IsNullOrEmpty(t) ? "" : t;
                var data = await mainService.emAddChange_Report_Mobile(reportId, userId, reportTitle, reportSummary, f);
                // The cell must hold a boxed long; any other type makes this cast throw, and the
                // method then returns 0.
                return (long)data.Tables[0].Rows[0][0];
            }
            catch (Exception e)
            {
                Popup.Error(e);
                return 0;
            }
        }

        /// <summary>
        /// Asks for confirmation before deleting the comma-separated ids, which are passed to the
        /// service as one string. The outer catch only covers building the popup. Errors thrown
        /// later inside the delete action are handled by that action's own try block.
        /// </summary>
        public void DeleteReport(string ids, Action completed = null, Action failed = null, Loading loading = null)
        {
            try
            {
                Popup.Alert2(Lang.Text("m_355"), Popup.AlertAction(Lang.Text("m_174"), () =>
                {
                    // Choosing this button reports the result as failed, so callers treat a cancel
                    // the same way as an error.
                    failed?.Invoke();
                }), Popup.AlertAction(Lang.Text("m_089"), async () =>
                {
                    try
                    {
                        loading?.Show();

                        var result = await mainService.emDelete_Reports(ids);

                        // A null response counts as a failure even when no exception was thrown.
                        if (result != null)
                        {
                            completed?.Invoke();
                        }
                        else
                        {
                            failed?.Invoke();
                        }

                        loading?.Hide();
                    }
                    catch (Exception e)
                    {
                        loading?.Hide();
                        Popup.Error(e);
                        failed?.Invoke();
                    }
                }, Colour.Red, ActionStyle.Cancel), Lang.Text("m_365"), false);
            }
            catch (Exception e)
            {
                loading?.Hide();
                Popup.Error(e);
                failed?.Invoke();
            }
        }

        /// <summary>
        /// Uses the same confirm-then-act flow as DeleteReport, but here the duplicate action comes
        /// first and the red button is the one that only calls failed.
        /// </summary>
        public void CopyReport(long id, Action completed = null, Action failed = null, Loading loading = null)
        {
            try
            {
                Popup.Alert2(Lang.Text("m_355"), Popup.AlertAction(Lang.Text("m_323"), async () =>
                {
                    try
                    {
                        loading?.Show();

                        var result = await mainService.emDuplicate_Report(id);

                        if (result != null)
                        {
                            completed?.Invoke();
                        }
                        else
                        {
                            failed?.Invoke();
                        }

                        loading?.Hide();
                    }
                    catch (Exception e)
                    {
                        loading?.Hide();
                        Popup.Error(e);
                        failed?.Invoke();
                    }
                }), Popup.AlertAction(Lang.Text("m_174"), () =>
                {
                    failed?.Invoke();
                }, Colour.Red), Lang.Text("m_664"), false);
            }
            catch (Exception e)
            {
                loading?.Hide();
                Popup.Error(e);
                failed?.Invoke();
            }
        }

        /// <summary>
        /// The string id is parsed inside the confirm action, so a non-numeric id throws there and
        /// ends in Popup.Error and failed.
        /// </summary>
        public void SubmitReport(string id, Action completed = null, Action failed = null, Loading loading = null)
        {
            try
            {
                Popup.Alert2(Lang.Text("m_046"), Popup.AlertAction(Lang.Text("m_259"), async () =>
                {
                    try
                    {
                        loading?.Show();

                        var result = await mainService.emClose_Report(long.Parse(id));

                        // When the service returns null, neither completed nor failed is called
                        // and only the loading indicator is hidden.
                        if (result != null)
                        {
                            completed?.Invoke();
                        }

                        loading?.Hide();
                    }
                    catch (Exception e)
                    {
                        loading?.Hide();
                        Popup.Error(e);
                        failed?.Invoke();
                    }
                }), Popup.AlertAction(Lang.Text("m_174"), () =>
                {
                    failed?.Invoke();
                }, Colour.Red), Lang.Text("m_261"), false);
            }
            catch (Exception e)
            {
                loading?.Hide();
                Popup.Error(e);
                failed?.Invoke();
            }
        }

        /// <summary>
        /// Reloads the report header and its expenses in one call. The header is rebuilt from the
        /// first ReportDetails row and merged with the passed report through
        /// Tools.UpdateItemFromItem, and the returned tuple carries the new object, not the one
        /// passed in. Errors are only logged through DbController.AddError, with no popup, and give
        /// (null, null).
        /// </summary>
        public async Task<(ReportEntity rpt, List<ExpenseEntity> exps)> GetExpensesList(ReportEntity report, Loading loading = null)
        {
            try
            {
                loading?.Show();

                var data = await mainService.emGet_Expenses(report.ID);
                var r = data.Tables["ReportDetails"].Rows[0].CreateItemFromRow<ReportEntity>();
                Tools.UpdateItemFromItem(report, r, false);
                report = r;
                var expList = data.Tables["Expenses"].CreateListFromTable<ExpenseEntity>();
                // Each expense is stamped with the report's ID, so later calls can find their
                // report from the expense alone.
                expList.ForEach(e => e.ReportID = report.ID);

                loading?.Hide();
                return (report, expList);
            }
            catch (Exception e)
            {
                loading?.Hide();
                DbController.AddError(e);
                return (null, null);
            }
        }

        /// <summary>
        /// Returns the attachments and also passes the same list to the optional callback. Each
        /// attachment gets the reportId and the single FolderName from the first Folder row. After
        /// an error, a popup is shown, the callback is skipped and null is returned.
        /// </summary>
        public async Task<List<ReceiptEntity>> GetReportAttachments(long reportId, Action<List<ReceiptEntity>> callback)
        {
            try
            {
                var data = await mainService.emGet_ReportAttachmentsWithTravel(reportId);
                var atts = data.Tables["Attachments"].CreateListFromTable<ReceiptEntity>();
                var fld = (string)data.Tables["Folder"].Rows[0]["FolderName"];
                foreach(var att in atts)
                {
                    att.ReportID = reportId;
                    att.FolderName = fld;
                }
                callback?.Invoke(atts);
                return atts;
            }
            catch (Exception e)
            {
                Popup.Error(e);
            }
            return null;
        }

        /// <summary>
        /// Loads all own reports, using view type 0, and filters them on the client. A userId of 0
        /// or less keeps every author. Passing hideAutoExpenseReport drops auto-expense reports
        /// unless they still allow expenses to be added.
        /// </summary>
        public async Task<List<ReportEntity>> GetSelectReportList(long userId, bool hideAutoExpenseReport)
        {
            try
            {
                var data = await mainService.emGet_Reports_Self(0);
                var reports = data.Tables["Reports"].CreateListFromTable<ReportEntity>();
                if (userId > 0)
                {
                    reports = reports.Where(w => w.AuthorUserID == userId).ToList();
                }
                if (hideAutoExpenseReport)
                {
                    reports = reports.Where(w => !w.AutoExpense || w.AutoExpenseAllowAdd).ToList();
                }
                return reports;
            }
            catch (Exception e)
            {
                Popup.Error(e);
                return null;
            }
        }

        /// <summary>
        /// Returns true and shows an alert when the auto-expense rules block the action; otherwise
        /// it returns false. The rules apply only to auto-expense reports that are not yet complete
        /// by the user, and only when the session is not accounting. Action strings other than
        /// addExpense, submitReport, submitExpense and delExpense are never blocked.
        /// </summary>
        public bool CheckAutoExpense(ReportEntity report, List<ExpenseEntity> expenseList, string action)
        {
            if (report.AutoExpense && !Session.IsAccounting)
            {
                var message = "";
                if (!report.UserReportComplete)
                {
                    if (action == "addExpense")
                    {
                        if (!report.AutoExpenseAllowAdd)
                        {
                            message = Lang.Text("m_361");
                        }
                    }
                    else if (action == "submitReport" || action == "submitExpense")
                    {
                        if (!report.AutoExpenseAllowSubmission)
                        {
                            // Both messages carry the date from which submission is allowed,
                            // formatted by Lang.Date. The flag only selects which of the two texts
                            // is used.
                            if (report.AutoexpeseAutoSubmit)
                            {
                                message = Lang.Text("m_362", Lang.Date(report.AutoExpenseAllowSubmissionDate));
                            }
                            else
                            {
                                message = Lang.Text("m_363", Lang.Date(report.AutoExpenseAllowSubmissionDate));
                            }
                        }
                    }
                    else if (action == "delExpense")
                    {
                        if (!report.AutoExpenseAllowDelete)
                        {
                            // Example: delExpense with AllowDelete false and a list holding two
                            // AutoExpensed items gives expensed = 2, so m_364 is shown and the
                            // method returns true. With no such items, deleting is allowed.
                            var expensed = expenseList.Where(w => w.AutoExpensed).Count();
                            if (expensed > 0)
                            {
                                message = Lang.Text("m_364");
                            }
                        }
                    }
                }
                if (message != "")
                {
                    Popup.Alert(message, null, "");
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Approves each id in the comma-separated string after the user confirms. When reportIds
        /// is null or empty, confirming does nothing: no loading indicator is shown and neither
        /// callback is called.
        /// </summary>
        public void ApproveReports(string reportIds, Action completed = null, Action failed = null, Loading loading = null)
        {
            try
            {
                Popup.Alert2(Lang.Text("m_355"), Popup.AlertAction(Lang.Text("m_020"), async () =>
                {
                    if (!string.IsNullOrEmpty(reportIds))
                    {
                        try
                        {
                            loading?.Show();
                            // The reports are approved one after another. A parse or service
                            // failure part way through leaves the earlier ones approved, and
                            // failed is called instead of completed.
                            foreach (var rpId in reportIds.Split(",", StringSplitOptions.None))
                            {
                                // A segment that long.Parse cannot read, such as the empty segment
                                // in "1,,2", throws and ends the loop.
                                var d = await mainService.emApproveDecline_Report(long.Parse(rpId), true, null);
                            }
                            completed?.Invoke();
                            loading?.Hide();
                        }
                        catch (Exception e)
                        {
                            loading?.Hide();
                            Popup.Error(e);
                            failed?.Invoke();
                        }
                    }
                }), Popup.AlertAction(Lang.Text("m_061"), () =>
                {
                    failed?.Invoke();
                }, null, ActionStyle.Cancel), "", false);
            }
            catch (Exception e)
            {
                loading?.Hide();
                Popup.Error(e);
                failed?.Invoke();
            }
        }

        /// <summary>
        /// Shows a text field, and the entered text is sent as the decline comment for every listed
        /// report. The cancel button calls failed. Empty reportIds are handled as in
        /// ApproveReports.
        /// </summary>
        public void DeclineReports(string reportIds, Action completed = null, Action failed = null, Loading loading = null)
        {
            try
            {
                Popup.TextField2(Lang.Text("m_088"), Lang.Text("m_355"), async (string str) =>
                {
                    if (!string.IsNullOrEmpty(reportIds))
                    {
                        try
                        {
                            loading?.Show();
                            foreach (var rpId in reportIds.Split(",", StringSplitOptions.None))
                            {
                                var d = await mainService.emApproveDecline_Report(long.Parse(rpId), false, str);
                            }
                            completed?.Invoke();
                            loading?.Hide();
                        }
                        catch (Exception e)
                        {
                            loading?.Hide();
                            Popup.Error(e);
                            failed?.Invoke();
                        }
                    }
                }, Lang.Text("m_085"), ActionStyle.Default, () =>
                {
                    failed?.Invoke();
                }, Lang.Text("m_061"), ActionStyle.Destructive, null, Lang.Text("m_004"));
            }
            catch (Exception e)
            {
                loading?.Hide();
                Popup.Error(e);
                failed?.Invoke();
            }
        }

        /// <summary>
        /// Lists the reports the user is authoring, with ReportID copied into ID so these entities
        /// match those from other calls. Outside an accounting session it hides auto-expense
        /// reports that no longer allow adding. When nothing is left and addOneIfCannotFind is set,
        /// it creates a blank report and returns it alone.
        /// </summary>
        public async Task<List<ReportEntity>> GetRecentReport(long userId, bool addOneIfCannotFind = false, Loading loading = null)
		{
			try
            {
                loading?.Show();
                var data = await mainService.emGet_ReportList_Authoring(userId);
                var reports = data.Tables["Reports"].CreateListFromTable<ReportEntity>();
                reports?.ForEach(e => e.ID = e.ReportID);
                if (!Session.IsAccounting)
                {
                    reports = reports.Where(w => !w.AutoExpense || w.AutoExpenseAllowAdd).ToList();
                }
                
                // The non-short-circuit & still gives false when reports is null, because null ==
                // 0 is false, so no report is created in that case.
                if (reports?.Count == 0 & addOneIfCannotFind)
                {
                    //if you have no recent reports, we need to add one
                    string reportTitle = "";
                    // If creating the report fails, AddChangeReport has already shown the error
                    // and returns 0, so the single returned entity has ID 0.
                    var id = await AddChangeReport(0, Session.UserID, reportTitle, "");
                    
                    var x = new ReportEntity()
                    {
                        ID = id,
                        ReportTitle = reportTitle
                    };
                    
                    loading?.Hide();
                    return new List<ReportEntity>() { x };
                }
                loading?.Hide();
                return reports;
            }
            catch (Exception e)
            {
                loading?.Hide();
                Popup.Error(e);
                return null;
            }
        }
        
		/// <summary>
		/// Returns the report's field settings, each filled with its saved value when one exists,
		/// together with the report header. The header's ID is set from the reportId argument.
		/// </summary>
		public async Task<(List<ReportFieldEntity> list, ReportEntity report)> GetReportFields(long reportId, Loading loading = null)
		{
            try
            {
				loading?.Show();

				var data = await mainService.emGet_Report(reportId);
                var r = data.Tables["Report"].Rows[0].CreateItemFromRow<ReportEntity>();
                r.ID = reportId;
				var list = data.Tables["ReportFieldSettings"].CreateListFromTable<ReportFieldEntity>();
				var vals = data.Tables["ReportFields"].CreateListFromTable<ReportFieldEntity>();
                // Each saved value is matched to the first setting with the same ID and then
                // removed, so it is used at most once. The break right after Remove is required:
                // moving on with the inner foreach after changing vals would throw.
                foreach(var item in list)
                {
                    foreach(var v in vals)
                    {
                        if(item.ID == v.ID)
                        {
                            item.ValueText = v.ValueText;
                            item.ValueDate = v.ValueDate;
                            vals.Remove(v);
                            break;
                        }
                    }
                }
                // Saved values with no matching setting are appended at the end. Example: settings
                // with IDs 1, 2 and 3 and values with IDs 2 and 5 give the list 1, 2 (filled), 3,
                // 5.
                if(vals.Count > 0)
                {
                    list.AddRange(vals);
                }

				loading?.Hide();
                return (list, r);
			}
            catch (Exception e)
            {
				loading?.Hide();
				Popup.Error(e);
				return (null, null);
			}
		}
	}
}
