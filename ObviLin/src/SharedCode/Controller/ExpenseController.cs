/*
 * Connects the expense screens to the web service held in MainService. Most public methods follow
 * one pattern: show an optional Loading indicator, await one or more service calls (most return a
 * DataSet), map named or indexed tables to entities with Tools.CreateListFromTable or
 * Tools.CreateItemFromRow, hide the indicator, then return the result through a callback, a Task
 * result, or both. Failures are mostly caught and shown with Popup.Error, and the method then
 * returns null, false or 0; SaveExpense instead rethrows to its caller. Write actions often ask
 * the user first with Popup.Alert2 or Popup.TextField2, and the service call runs only inside the
 * confirming action. The static Session is read for user ids and settings and written by
 * InitUserInfoMore and UpdateDefaultMileageCategory, while CalculateTaxes is local arithmetic that
 * AddExpense applies before saving.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

    using SkiaSharp;
    using System.Data;
    using SharedCode.Entity;
    using SharedCode.WebService;


    namespace SharedCode.Controller
    {
        /// <summary>
        /// Holds no state apart from its service instance, so a new controller can be created
        /// wherever one is needed, as AddExpense does with ReportController.
        /// </summary>
        internal class ExpenseController
        {
            /// <summary>
            /// One MainService per controller, created in the constructor and used by every service
            /// call below. AddExpense also calls GetCategory, GetTaxes, GetGLSegmentList and
            /// SaveExpense on the same instance, so all of those calls share it.
            /// </summary>
            private readonly MainService mainService;

            public ExpenseController()
            {
                mainService = new MainService();
            }

            /// <summary>
            /// Loads account-level expense settings into Session. The callback receives true only
            /// after every field has been copied. If the call or any cast fails, the stack trace
            /// goes to the console and the callback is never invoked, so a caller that waits on it
            /// gets no signal.
            /// </summary>
            public async void InitUserInfoMore(Action<object> callback)
            {
                try
                {
                    // Only the first row of the "Misc" table is read. An empty table throws on
                    // Rows[0], and the catch below handles it.
                    DataSet dsInfo = await mainService.emGet_ExpenseManager_Info();

                    var infoRow = dsInfo.Tables["Misc"].Rows[0];
                    Session.ImagingEnabled = (bool) infoRow["ImagingEnabled"];
                    Session.ImagingRecognitionEnabled = (bool) infoRow["ImagingRecognitionEnabled"];
                    Session.CanAuthor = (bool) infoRow["CanAuthor"];
                    Session.CanAuthorForSelf = (bool) infoRow["CanAuthorForSelf"];
                    // Derived, not read from the row: the wallet is on only when imaging is on and
                    // the user may author for themselves, so true and false gives false.
                    Session.WalletEnabled = Session.ImagingEnabled && Session.CanAuthorForSelf;
                    // The boxed column value is a decimal. Unboxing it straight to double would
                    // throw InvalidCastException, so it is unboxed to decimal first and then
                    // converted.
                    Session.MinMatchRate = (double) (decimal) infoRow["MinimumMatch"];
                    Session.SubmitCompletedOnly = (bool) infoRow["SubmitCompletedOnly"];

                    callback(true);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.StackTrace);
                }
            }

            /// <summary>
            /// Fetches the comments of a request (an expense or a report, as chosen by isReport).
            /// The callback receives the lock flag from the first row of the "Info" table together
            /// with the comment list. The indicator is hidden before the callback runs, so the
            /// callback may show its own UI.
            /// </summary>
            public async void GetComments(long requestId, bool isReport, Action<bool, List<CommentEntity>> callback, Loading loading = null)
            {
                try
                {
                    loading?.Show();

                    var ds = await mainService.emGet_Comments(requestId, isReport);
                    var commentList = Tools.CreateListFromTable<CommentEntity>(ds.Tables["Comments"]);
                    // Requires at least one row in "Info"; with none, Rows[0] throws and the catch
                    // shows an error instead of calling back.
                    var isLocked = (bool) ds.Tables["Info"].Rows[0]["CommentsLocked"];

                    loading?.Hide();
                    callback?.Invoke(isLocked, commentList);
                }
                catch (Exception e)
                {
                    loading?.Hide();
                    Popup.Error(e);
                }
            }

            /// <summary>
            /// Returns the service's own success flag. On an exception it shows the error and
            /// returns false, so callers cannot tell a rejected comment from a failed call.
            /// </summary>
            public async Task<bool> AddComment(long requestId, string comment, bool isReport = false)
            {
                try
                {
                    return await mainService.emAdd_Comments(requestId, comment, isReport);
                }
                catch (Exception e)
                {
                    Popup.Error(e);
                    return false;
                }
            }

            /// <summary>
            /// Loads one expense for editing and returns it with its tax, tax-region, region and
            /// policy lists and any duplicate data. It needs one service call, plus a second call
            /// only for expenses flagged as duplicates. Tables are looked up by name, so a missing
            /// "Main", "Taxes", "TaxRegions", "Regions", "GLCodesView" or "Defaults" table leads to
            /// an exception that the catch reports. "Policies" and "Attendees" are checked and may
            /// be absent.
            /// </summary>
            public async void LoadExpense(long expenseId, Action<ExpenseEntity, List<TaxEntity>, List<TaxRegionEntity>, List<RegionEntity>, List<PolicyEntity>, DuplicateExpenseEntity, List<DuplicateExpenseEntity>> callback, Loading loading = null)
            {
                try
                {
                    loading?.Show();

                    DataSet ds = await mainService.emView_Expense_Modify(expenseId);

                    var expense = Tools.CreateItemFromRow<ExpenseEntity>(ds.Tables["Main"].Rows[0]);
                    var taxList = Tools.CreateListFromTable<TaxEntity>(ds.Tables["Taxes"]);
                    var taxRegionList = Tools.CreateListFromTable<TaxRegionEntity>(ds.Tables["TaxRegions"]);
                    var regionList = Tools.CreateListFromTable<RegionEntity>(ds.Tables["Regions"]);
                    // expense.GLCodeList is set from the "GLCodesEdit" table only when the
                    // "GLCodesView" table has at least one row. Otherwise it keeps whatever the
                    // row mapping gave it.
                    if (ds.Tables["GLCodesView"].Rows.Count > 0)
                        expense.GLCodeList = Tools.CreateListFromTable<GLCodeEntity>(ds.Tables["GLCodesEdit"]);

                    if (ds.Tables["Defaults"].Rows.Count > 0)
                    {
                        // Category settings come from the first "Defaults" row. Its ID is then
                        // replaced by the expense's own CategoryID, overriding any value mapped
                        // from that row.
                        expense.Category = Tools.CreateItemFromRow<CategoryEntity>(ds.Tables["Defaults"].Rows[0]);
                        expense.Category.ID = expense.CategoryID;
                    }

                    // Non-duplicate expenses pass null and an empty list to the callback, never a
                    // null list.
                    DuplicateExpenseEntity duplicatedExpense = null;
                    var duplicateExpenseList = new List<DuplicateExpenseEntity>();
                    if (expense.IsDuplicate)
                    {
                        // A second round-trip, made only for flagged expenses. It returns the
                        // duplicated expense and the list of candidate matches as one tuple.
                        var (item, list) = await mainService.emFind_Duplicates_ByExpenseID(expenseId);
                        duplicatedExpense = item;
                        duplicateExpenseList = list;
                    }

                    List<PolicyEntity> policyList = null;
                    // Unlike the duplicate list, the policy list stays null when the "Policies"
                    // table is absent, so the callback must handle null.
                    if (ds.Tables["Policies"] != null) policyList = Tools.CreateListFromTable<PolicyEntity>(ds.Tables["Policies"]);

                    // A nonzero stored total marks the total as user-set. CalculateTaxes then
                    // takes ReceiptTotal as given and derives the net amount from it. If both
                    // Units and CostPerUnit are zero, Units becomes 1. For example, a stored Total
                    // of 50 with Units 0 and CostPerUnit 0 leaves the expense with Units 1.
                    if (expense.Total != 0)
                    {
                        expense.TotalChanged = true;
                        if (expense.Units == 0 && expense.CostPerUnit == 0)
                            expense.Units = 1;
                    }

                    // The null-conditional and the ?? 0 treat a missing "Attendees" table the same
                    // as an empty one. Loaded attendees are tagged with the Attendee item type so
                    // they can be told apart from groups, which GetAttendeeList and GetAttendee
                    // also distinguish by ItemType.
                    if ((ds.Tables["Attendees"]?.Rows.Count ?? 0) > 0)
                    {
                        expense.AttendeeList = Tools.CreateListFromTable<AttendeeEntity>(ds.Tables["Attendees"]);
                        expense.AttendeeList?.ForEach(e => e.ItemType = (int) AttendeeViewTypeEnum.Attendee);
                    }

                    loading?.Hide();
                    callback?.Invoke(expense, taxList, taxRegionList, regionList, policyList, duplicatedExpense, duplicateExpenseList);
                }
                catch (Exception e)
                {
                    loading?.Hide();
                    Popup.Error(e);
                }
            }

            /// <summary>
            /// Loads one expense for read-only display. It returns the expense with its approver
            /// workflow, policies and any duplicate data. Unlike LoadExpense, it always fills
            /// GLCodeList and TaxList and computes TaxesTotal. When the "Defaults" table is empty,
            /// it always supplies a category built locally, so the view never sees a null Category.
            /// </summary>
            public async void LoadExpenseForView(long expenseId, Action<ExpenseEntity, List<WorkflowEntity>, List<PolicyEntity>, DuplicateExpenseEntity, List<DuplicateExpenseEntity>> callback, Loading loading = null)
            {
                try
                {
                    loading?.Show();

                    DataSet ds = await mainService.emView_Expense(expenseId);

                    var expense = Tools.CreateItemFromRow<ExpenseEntity>(ds.Tables["Main"].Rows[0]);

                    expense.GLCodeList = Tools.CreateListFromTable<GLCodeEntity>(ds.Tables["GLCodes"]);
                    expense.TaxList = Tools.CreateListFromTable<TaxEntity>(ds.Tables["Taxes"]);
                    // TaxesTotal is computed by the entity from the tax list just assigned, so the
                    // tax list must be set first.
                    expense.TaxesTotal = expense.GetTaxesTotal();

                    if (ds.Tables["Defaults"].Rows.Count > 0)
                    {
                        expense.Category = Tools.CreateItemFromRow<CategoryEntity>(ds.Tables["Defaults"].Rows[0]);
                    }
                    else
                    {
                        // Fallback labels come from localized text keys, and every field state is
                        // set to optional, so each field shows with a label and none is required.
                        var defaultValues = new CategoryEntity
                        {
                            LabelVendor = Lang.Text("m_315"),
                            LabelPaymentType = Lang.Text("m_193"),
                            LabelProjectNumber = Lang.Text("m_210"),
                            LabelDescription = Lang.Text("m_093"),
                            LabelReceiptIncluded = Lang.Text("m_215"),
                            LabelNotes = Lang.Text("m_182"),
                            LabelUnits = Lang.Text("m_308"),
                            LabelCostPerUnit = Lang.Text("m_073"),
                            LabelCurrency = Lang.Text("m_077"),
                            LabelExchangeRate = Lang.Text("m_113"),
                            LabelReceiptTotal = Lang.Text("m_219"),
                            LabelTotal = Lang.Text("m_298"),
                            LabelDescriptionState = (int) CategoryConfigEnum.optional,
                            LabelNotesState = (int) CategoryConfigEnum.optional,
                            LabelDateIncurredState = (int) CategoryConfigEnum.optional,
                            LabelProjectNumberState = (int) CategoryConfigEnum.optional,
                            LabelReceiptIncludedState = (int) CategoryConfigEnum.optional,
                            LabelCurrencyState = (int) CategoryConfigEnum.optional,
                            LabelExchangeRateState = (int) CategoryConfigEnum.optional,
                            LabelCostPerUnitState = (int) CategoryConfigEnum.optional,
                            LabelVendorState = (int) CategoryConfigEnum.optional,
                            LabelUnitsState = (int) CategoryConfigEnum.optional,
                            LabelPaymentTypeState = (int) CategoryConfigEnum.optional,
                            LabelReceiptTotalState = (int) CategoryConfigEnum.optional,
                            LabelTotalState = (int) CategoryConfigEnum.optional,
                            LabelRegionState = (int) CategoryConfigEnum.optional,
                            LabelPersonalExpenseState = (int) CategoryConfigEnum.optional
                        };

                        expense.Category = defaultValues;
                    }

                    // "Approvers", "Policies" and "Attendees" are optional here. An absent table
                    // leaves the list null (or leaves AttendeeList unchanged) instead of throwing.
                    List<WorkflowEntity> workflowList = null;
                    if (ds.Tables["Approvers"] != null) workflowList = Tools.CreateListFromTable<WorkflowEntity>(ds.Tables["Approvers"]);

                    List<PolicyEntity> policyList = null;
                    if (ds.Tables["Policies"] != null) policyList = Tools.CreateListFromTable<PolicyEntity>(ds.Tables["Policies"]);

                    // Attendees loaded here are not given an ItemType, unlike in LoadExpense.
                    if (ds.Tables["Attendees"] != null) expense.AttendeeList = Tools.CreateListFromTable<AttendeeEntity>(ds.Tables["Attendees"]);

                    DuplicateExpenseEntity duplicatedExpense = null;
                    var duplicateExpenseList = new List<DuplicateExpenseEntity>();

                    // Same duplicate lookup as in LoadExpense: a second service call only for
                    // flagged expenses, otherwise null and an empty list.
                    if (expense.IsDuplicate)
                    {
                        var (item, list) = await mainService.emFind_Duplicates_ByExpenseID(expenseId);
                        duplicatedExpense = item;
                        duplicateExpenseList = list;
                    }

                    loading?.Hide();
                    callback?.Invoke(expense, workflowList, policyList, duplicatedExpense, duplicateExpenseList);
                }
                catch (Exception e)
                {
                    loading?.Hide();
                    Popup.Error(e);
                }
            }

            /// <summary>
            /// Loads one split of a parent expense for editing. It returns the split, the full tax
            /// list from the service, and the policies. Several derived fields are set on the split
            /// before the callback so the editor can start from consistent totals.
            /// </summary>
            public async void LoadSplit(long expenseId, long parentId, Action<ExpenseEntity, List<TaxEntity>, List<PolicyEntity>> callback, Loading loading = null)
            {
                try
                {
                    loading?.Show();

                    DataSet ds = await mainService.emGet_Split(expenseId, parentId);

                    var expense = Tools.CreateItemFromRow<ExpenseEntity>(ds.Tables["Main"].Rows[0]);
                    // The currency title is copied into ExpenseCurrencyTitle, so the split shows
                    // its currency under the same property that LoadCashAdvance fills.
                    expense.ExpenseCurrencyTitle = expense.CurrencyTitle;
                    // A stored BillableSourceID of -1 is changed to 0 before the editor sees it.
                    if (expense.BillableSourceID == -1) expense.BillableSourceID = 0;
                    // Adds this split's own Total back onto the remaining amount. For example,
                    // ExpenseRemaining 30 and Total 20 give ExpenseRemainingOriginal 50, the
                    // amount before this split's allocation is counted.
                    expense.ExpenseRemainingOriginal = expense.ExpenseRemaining + expense.Total;

                    var taxList = Tools.CreateListFromTable<TaxEntity>(ds.Tables["Taxes"]);
                    expense.GLCodeList = Tools.CreateListFromTable<GLCodeEntity>(ds.Tables["GLCodesEdit"]);
                    // The expense keeps only the checked taxes, while the callback still receives
                    // the unfiltered taxList. The ?. leaves TaxList null when mapping produced no
                    // list.
                    expense.TaxList = taxList?.Where(w => w.Checked).ToList();
                    expense.TaxesTotal = expense.GetTaxesTotal();
                    // Net receipt amount after taxes: ReceiptTotal 115 with TaxesTotal 15 gives
                    // 100. TaxesTotal has to be computed on the line above first.
                    expense.ReceiptNetTotal = expense.ReceiptTotal - expense.TaxesTotal;

                    if (ds.Tables["Defaults"].Rows.Count > 0)
                    {
                        expense.Category = Tools.CreateItemFromRow<CategoryEntity>(ds.Tables["Defaults"].Rows[0]);
                    }

                    List<PolicyEntity> policyList = null;
                    if (ds.Tables["Policies"] != null) policyList = Tools.CreateListFromTable<PolicyEntity>(ds.Tables["Policies"]);

                    // Same total flag as in LoadExpense, but without the Units default of 1.
                    if (expense.Total != 0) expense.TotalChanged = true;

                    loading?.Hide();
                    callback?.Invoke(expense, taxList, policyList);
                }
                catch (Exception e)
                {
                    loading?.Hide();
                    Popup.Error(e);
                }
            }

            /// <summary>
            /// Loads a cash advance, which is stored as an expense, together with its approvers. It
            /// marks the entity as a cash advance and records the sign of its total.
            /// SaveCashAdvance uses that sign.
            /// </summary>
            public async void LoadCashAdvance(long expenseId, long reportId, Action<ExpenseEntity, List<WorkflowEntity>> callback, Loading loading = null)
            {
                try
                {
                    loading?.Show();

                    DataSet ds = await mainService.emGet_CashAdvance(expenseId, reportId);

                    // The advance comes from the first row of the "CashAdvance" table. With no
                    // row, Rows[0] throws and the catch reports it.
                    var cashAdvance = Tools.CreateItemFromRow<ExpenseEntity>(ds.Tables["CashAdvance"].Rows[0]);
                    var workflowList = Tools.CreateListFromTable<WorkflowEntity>(ds.Tables["Approvers"]);

                    cashAdvance.ExpenseCurrencyTitle = cashAdvance.CurrencyTitle;
                    // IsCashAdvance is what SaveExpense passes to the service, and
                    // GetReady4CopySplit uses it to reject or exclude entries.
                    cashAdvance.IsCashAdvance = true;
                    // Sign of the loaded total: -40 gives -1, 25 gives 1, and 0 gives 0.
                    // SaveCashAdvance multiplies Total and ReceiptTotal by this factor, so a
                    // factor of 0 sends both amounts as 0.
                    cashAdvance.CashAdvanceAddOrReturn = cashAdvance.Total < 0 ? -1 : cashAdvance.Total > 0 ? 1 : 0;

                    if (cashAdvance.Total != 0) cashAdvance.TotalChanged = true;

                    loading?.Hide();
                    callback?.Invoke(cashAdvance, workflowList);
                }
                catch (Exception e)
                {
                    loading?.Hide();
                    Popup.Error(e);
                }
            }

            /// <summary>
            /// Fetches the categories available for an author and expense from the first table of
            /// the result. The list goes both to the optional callback and to the returned task. On
            /// failure the callback is skipped and null is returned.
            /// </summary>
            public async Task<List<CategoryEntity>> GetCategoryList(long requestedAuthorID, long requestedExpenseID, Action<List<CategoryEntity>> callback = null, Loading loading = null)
            {
                try
                {
                    loading?.Show();

                    DataSet ds = await mainService.emGet_Categories(requestedAuthorID, requestedExpenseID);
                    var categoryList = Tools.CreateListFromTable<CategoryEntity>(ds.Tables[0]);

                    loading?.Hide();
                    callback?.Invoke(categoryList);
                    return categoryList;
                }
                catch (Exception e)
                {
                    loading?.Hide();
                    Popup.Error(e);
                }

                return null;
            }

            /// <summary>
            /// Fetches a category's default settings. The returned entity's ID is always set to the
            /// requested id, whatever the service filled in. Returns null after showing the error
            /// if the call fails, so callers such as AddExpense must expect null.
            /// </summary>
            public async Task<CategoryEntity> GetCategory(long RequestedCategoryID, Loading loading = null)
            {
                try
                {
                    loading?.Show();

                    var item = await mainService.emGet_Category_Defaults(RequestedCategoryID);
                    item.ID = RequestedCategoryID;

                    loading?.Hide();
                    return item;
                }
                catch (Exception e)
                {
                    loading?.Hide();
                    Popup.Error(e);
                }

                return null;
            }

            /// <summary>
            /// Runs one page of a vendor search for the expense's category. Table 0 holds the
            /// vendors and the first row of table 1 holds the paging info. expense.Category must
            /// not be null, or building the arguments throws and the catch reports it. The callback
            /// runs before the indicator is hidden.
            /// </summary>
            public async Task<bool> GetCategoryVendorList(ExpenseEntity expense, PageInfoEntity page, Action<List<VendorEntity>, PageInfoEntity> callback = null, Loading loading = null)
            {
                try
                {
                    loading?.Show();

                    // The literal 0 fills a fixed argument position of the service call. The
                    // current VendorID is sent along with the search text and paging fields.
                    DataSet ds = await mainService.emGet_Category_Vendors_Search(expense.Category.ID, expense.AuthorID, expense.ID, 0, expense.VendorID, page.SearchString, page.Paged, page.PageStart, page.PageLength, page.PageRequestID);
                    var list = Tools.CreateListFromTable<VendorEntity>(ds.Tables[0]);
                    PageInfoEntity info = Tools.CreateItemFromRow<PageInfoEntity>(ds.Tables[1].Rows[0]);

                    callback?.Invoke(list, info);
                    loading?.Hide();
                    return true;
                }
                catch (Exception e)
                {
                    loading?.Hide();
                    Popup.Error(e);
                }

                return false;
            }

            /// <summary>
            /// Asks the user for a new vendor name in a text prompt whose title joins a localized
            /// text with vendorLabel. The confirm action creates a private vendor and passes its
            /// new id and the entered name to completed. Cancelling hides the indicator and calls
            /// failed. The outer try covers only showing the prompt, because the confirm action
            /// runs later and has its own try.
            /// </summary>
            public void AddVendor(long categoryId, long authorId, string vendorLabel, Action<long, string> completed = null, Action failed = null, Loading loading = null)
            {
                try
                {
                    Popup.TextField2(Lang.Text("m_163") + " " + vendorLabel, "", async (s) =>
                    {
                        try
                        {
                            loading?.Show();
                            // Runs only after the user confirms; the indicator is shown here, not
                            // before the prompt, so it is not visible while the user types.
                            var result = await mainService.emAdd_Private_Vendor_FromEditor(categoryId, s, authorId, AddToPrivate: true);

                            loading?.Hide();
                            completed?.Invoke(result, s);
                        }
                        catch (Exception e)
                        {
                            loading?.Hide();
                            Popup.Error(e);
                            failed?.Invoke();
                        }
                    }, Lang.Text("m_405"), ActionStyle.Default, () =>
                    {
                        loading?.Hide();
                        failed?.Invoke();
                    }, Lang.Text("m_061"), ActionStyle.Destructive, cancelable: true, keyboardType: KeyboardType.Null);
                }
                catch (Exception e)
                {
                    loading?.Hide();
                    Popup.Error(e);
                    failed?.Invoke();
                }
            }

            /// <summary>
            /// Same flow as AddVendor, for a private project number: the title is projectLabel
            /// alone, and the prompt is opened with cancelable false.
            /// </summary>
            public void AddProject(long authorId, string projectLabel, Action<long, string> completed = null, Action failed = null, Loading loading = null)
            {
                try
                {
                    Popup.TextField2(projectLabel, "", async (s) =>
                    {
                        try
                        {
                            loading?.Show();
                            var result = await mainService.emAdd_Private_Project_FromEditor(s, authorId, AddToPrivate: true);

                            loading?.Hide();
                            completed?.Invoke(result, s);
                        }
                        catch (Exception e)
                        {
                            loading?.Hide();
                            Popup.Error(e);
                            failed?.Invoke();
                        }
                    }, Lang.Text("m_405"), ActionStyle.Default, () =>
                    {
                        loading?.Hide();
                        failed?.Invoke();
                    }, Lang.Text("m_061"), ActionStyle.Destructive, cancelable: false, keyboardType: KeyboardType.Null);
                }
                catch (Exception e)
                {
                    loading?.Hide();
                    Popup.Error(e);
                    failed?.Invoke();
                }
            }

            /// <summary>
            /// Same prompt flow for a billable source. It differs in that the result is wrapped in
            /// a BillableSourceEntity built from the new id and the entered title, instead of
            /// passing the raw id and text.
            /// </summary>
            public void AddBillableSource(long authorId, Action<BillableSourceEntity> completed = null, Action failed = null, Loading loading = null)
            {
                try
                {
                    Popup.TextField2(Lang.Text("m_056"), "", async (s) =>
                    {
                        try
                        {
                            loading?.Show();
                            var result = await mainService.emAdd_Private_BillableSource_FromEditor(s, authorId, AddToPrivate: true);

                            loading?.Hide();
                            // The entity is built locally from the returned id and the typed text;
                            // no extra fetch is made.
                            var item = new BillableSourceEntity();
                            item.ID = result;
                            item.BillableSourceTitle = s;

                            completed?.Invoke(item);
                        }
                        catch (Exception e)
                        {
                            loading?.Hide();
                            Popup.Error(e);
                            failed?.Invoke();
                        }
                    }, Lang.Text("m_405"), ActionStyle.Default, () =>
                    {
                        loading?.Hide();
                        failed?.Invoke();
                    }, Lang.Text("m_061"), ActionStyle.Destructive, cancelable: false, keyboardType: KeyboardType.Null);
                }
                catch (Exception e)
                {
                    loading?.Hide();
                    Popup.Error(e);
                    failed?.Invoke();
                }
            }

            /// <summary>
            /// Fetches payment types as id/title pairs. A null expense sends 0 for both the current
            /// payment type and the expense id, so the list can be requested before any expense
            /// exists.
            /// </summary>
            public async void GetPaymentTypeList(ExpenseEntity expense, Action<List<KeyValuePair<long, string>>> callback = null, Loading loading = null)
            {
                try
                {
                    loading?.Show();

                    var result = await mainService.emGet_Payment_Type_List(expense == null ? 0 : expense.PaymentTypeID, expense == null ? 0 : expense.ID);

                    callback?.Invoke(result);
                    loading?.Hide();
                }
                catch (Exception e)
                {
                    loading?.Hide();
                    Popup.Error(e);
                }
            }

            /// <summary>
            /// Fetches the primary GL segments for the expense's author and category. A null
            /// expense sends zeros. A non-null expense with a null Category throws while building
            /// the arguments, and the catch then returns null.
            /// </summary>
            public async Task<List<GLCodeEntity>> GetGLSegmentList(ExpenseEntity expense, Loading loading = null)
            {
                try
                {
                    loading?.Show();

                    List<GLCodeEntity> list = await mainService.emGet_GL_Segment_Primary(expense == null ? 0 : expense.AuthorID, expense == null ? 0 : expense.Category.ID);

                    loading?.Hide();
                    return list;
                }
                catch (Exception e)
                {
                    loading?.Hide();
                    Popup.Error(e);
                }

                return null;
            }

            /// <summary>
            /// Runs one page of a GL code search inside the segment of glCode. It sends the
            /// expense's current GL code ids so the service knows the existing selection. Rows are
            /// mapped by hand, not with Tools, and the paging info comes from the first row of
            /// table 1.
            /// </summary>
            public async Task<bool> GetGLCodeList(GLCodeEntity glCode, ExpenseEntity expense, PageInfoEntity page, Action<List<GLCodeEntity>, PageInfoEntity> callback = null, Loading loading = null)
            {
                try
                {
                    loading?.Show();
                    DataSet ds = await mainService.emGet_GL_Code_ByGLSegmentID_Search(glCode.GLCodeSegmentID, expense.GetGLCodeIDs(), expense.Category.ID, glCode.GLCodeID, page.SearchString, page.Paged, page.PageStart, page.PageLength, page.PageRequestID);

                    var list = new List<GLCodeEntity>();
                    foreach (DataRow row in ds.Tables[0].Rows)
                    {
                        var item = new GLCodeEntity();
                        // Direct casts require exact column types: a DBNull title or description
                        // throws InvalidCastException, and the whole page then fails through the
                        // catch.
                        item.GLCodeID = (long) row["ID"];
                        item.GLCodeTitle = (string) row["GLCodeTitle"];
                        item.GLCodeDescription = (string) row["GLCodeDescription"];

                        list.Add(item);
                    }

                    PageInfoEntity info = Tools.CreateItemFromRow<PageInfoEntity>(ds.Tables[1].Rows[0]);

                    callback?.Invoke(list, info);
                    loading?.Hide();
                    return true;
                }
                catch (Exception e)
                {
                    loading?.Hide();
                    Popup.Error(e);
                }

                return false;
            }

            /// <summary>
            /// Runs one page of a project number search for the expense's author. The expense's
            /// ProjectNumberID fills two argument positions of the service call.
            /// </summary>
            public async Task<bool> GetProjectList(ExpenseEntity expense, PageInfoEntity page, Action<List<ProjectEntity>, PageInfoEntity> callback = null, Loading loading = null)
            {
                try
                {
                    loading?.Show();

                    DataSet ds = await mainService.emGet_ProjectNumbers_List_Search(expense.AuthorID, expense.ID, expense.ProjectNumberID, expense.ProjectNumberID, page.SearchString, page.Paged, page.PageStart, page.PageLength, page.PageRequestID);
                    var list = Tools.CreateListFromTable<ProjectEntity>(ds.Tables[0]);
                    PageInfoEntity info = Tools.CreateItemFromRow<PageInfoEntity>(ds.Tables[1].Rows[0]);

                    callback?.Invoke(list, info);
                    loading?.Hide();
                    return true;
                }
                catch (Exception e)
                {
                    loading?.Hide();
                    Popup.Error(e);
                }

                return false;
            }

            /// <summary>
            /// Runs one page of a billable source search in the same way as GetProjectList, sending
            /// BillableSourceID in two argument positions.
            /// </summary>
            public async Task<bool> GetBillableSourceList(ExpenseEntity expense, PageInfoEntity page, Action<List<BillableSourceEntity>, PageInfoEntity> callback = null, Loading loading = null)
            {
                try
                {
                    loading?.Show();

                    DataSet ds = await mainService.emGet_BillableSources_List_Search(expense.AuthorID, expense.ID, expense.BillableSourceID, expense.BillableSourceID, page.SearchString, page.Paged, page.PageStart, page.PageLength, page.PageRequestID);
                    var list = Tools.CreateListFromTable<BillableSourceEntity>(ds.Tables[0]);
                    PageInfoEntity info = Tools.CreateItemFromRow<PageInfoEntity>(ds.Tables[1].Rows[0]);

                    callback?.Invoke(list, info);
                    loading?.Hide();
                    return true;
                }
                catch (Exception e)
                {
                    loading?.Hide();
                    Popup.Error(e);
                }

                return false;
            }

            /// <summary>
            /// Fetches the currencies the user may choose from, taken from table 0, and the user's
            /// base currency, taken from the first row of table 1. Both go to the callback
            /// together.
            /// </summary>
            public async void GetCurrencies(long requestedUserID, Action<List<CurrencyEntity>, CurrencyEntity> callback = null, Loading loading = null)
            {
                try
                {
                    loading?.Show();

                    DataSet ds = await mainService.emGet_Currencies(requestedUserID);

                    List<CurrencyEntity> list = Tools.CreateListFromTable<CurrencyEntity>(ds.Tables[0]);
                    CurrencyEntity baseCurrency = Tools.CreateItemFromRow<CurrencyEntity>(ds.Tables[1].Rows[0]);

                    callback?.Invoke(list, baseCurrency);
                    loading?.Hide();
                }
                catch (Exception e)
                {
                    loading?.Hide();
                    Popup.Error(e);
                }
            }

            /// <summary>
            /// Fetches the taxes for a category and country as three parallel lists read by table
            /// index: taxes, tax-to-region links, and region names. On failure it returns three
            /// nulls; AddExpense checks only the first list for null.
            /// </summary>
            public async Task<(List<TaxEntity> taxList, List<TaxRegionEntity> taxRegionList, List<RegionEntity> taxRegionNameList)> GetTaxes(long categoryID, long countryID, Loading loading = null)
            {
                try
                {
                    loading?.Show();

                    DataSet ds = await mainService.emGet_Taxes(categoryID, countryID);

                    List<TaxEntity> taxList = Tools.CreateListFromTable<TaxEntity>(ds.Tables[0]);
                    List<TaxRegionEntity> taxRegionList = Tools.CreateListFromTable<TaxRegionEntity>(ds.Tables[1]);
                    List<RegionEntity> taxRegionNameList = Tools.CreateListFromTable<RegionEntity>(ds.Tables[2]);

                    loading?.Hide();

                    return (taxList, taxRegionList, taxRegionNameList);
                }
                catch (Exception e)
                {
                    loading?.Hide();
                    Popup.Error(e);
                }

                return (null, null, null);
            }

            /// <summary>
            /// Creates or updates an expense through a single service call with a long list of
            /// positional arguments. The literal 0 and false values fill fixed slots, and
            /// ignoreWarnings goes into two slots. It returns the saved id, the refreshed expense
            /// list, policies and duplicates. A null DataSet gives (0, null, null, null). Unlike
            /// the other methods, exceptions are rethrown after the indicator is hidden, so every
            /// caller must catch them.
            /// </summary>
            public async Task<(long ExpenseId, List<ExpenseEntity> List, List<PolicyEntity> PolicyList, List<DuplicateExpenseEntity> DuplicateList)> SaveExpense(ExpenseEntity expense, bool ignoreWarnings = false, Loading loading = null)
            {
                try
                {
                    loading?.Show();

                    // Argument order must match the service signature exactly, because nothing is
                    // named. Multi-value fields (GL codes, attendees, taxes, receipts) are sent as
                    // strings built by the entity's Get...String/IDs helpers.
                    DataSet ds = await mainService.emAddChange_ExpenseItem3(
                        expense.ID,
                        expense.IsCashAdvance,
                        expense.VendorID,
                        expense.CategoryID,
                        expense.Total,
                        expense.ReceiptIncluded,
                        expense.ReceiptIncludedReason,
                        expense.CurrencyID,
                        expense.GetGLCodeIDs(),
                        expense.GetAttendeeIDString(),
                        expense.PaymentTypeID,
                        expense.ExchangeRate,
                        expense.ReceiptTotal,
                        expense.Units,
                        expense.CostPerUnit,
                        0,
                        0,
                        expense.ReportID,
                        0,
                        0,
                        Session.UserID,
                        expense.DateIncurred,
                        expense.ProjectNumberID,
                        expense.Description,
                        expense.Notes,
                        expense.RegionID,
                        expense.PersonalExpense,
                        ignoreWarnings,
                        ignoreWarnings,
                        expense.DataChangedID,
                        false,
                        expense.GetTaxesString(),
                        expense.GetReceiptString()
                    );

                    if (ds != null)
                    {
                        // The saved id comes from the first row of the "ExpenseID" table. It may
                        // be 0 or negative, in which case the expense list below is left null.
                        var newExpenseId = (long) ds.Tables["ExpenseID"].Rows[0]["ID"];
                        var policyList = Tools.CreateListFromTable<PolicyEntity>(ds.Tables["Policies"]);

                        var duplicatedList = new List<DuplicateExpenseEntity>();
                        if (ds.Tables.Contains("DuplicateExpenses")) {
                            // The column is renamed before mapping, so the mapper sees it as
                            // UserCurrencyCode. When the table is absent, the duplicate list stays
                            // empty instead of null.
                            ds.Tables["DuplicateExpenses"].Columns["UserCurrency"].ColumnName = "UserCurrencyCode";
                            duplicatedList = Tools.CreateListFromTable<DuplicateExpenseEntity>(ds.Tables["DuplicateExpenses"]);
                        }

                        List<ExpenseEntity> expenseList = null;
                        // The refreshed "Expenses" table is read only when the save produced a
                        // positive id.
                        if (newExpenseId > 0) expenseList = Tools.CreateListFromTable<ExpenseEntity>(ds.Tables["Expenses"]);

                        loading?.Hide();
                        return (newExpenseId, expenseList, policyList, duplicatedList);
                    }

                    loading?.Hide();
                    return (0, null, null, null);
                }
                catch (Exception e)
                {
                    loading?.Hide();
                    throw e;
                }
            }

            /// <summary>
            /// Saves a split through the same service call as SaveExpense, but several slots are
            /// fixed. It is never a cash advance, the receipt is always marked included with an
            /// empty reason, attendees are empty, and the payment type is 0. The billable source
            /// and the parent id are sent. The second warning slot is always true. The callback
            /// runs only when a DataSet comes back; errors are shown, not rethrown.
            /// </summary>
            public async void SaveSplit(ExpenseEntity expense, bool ignoreWarnings = false, Action<List<ExpenseEntity>, List<PolicyEntity>> callback = null, Loading loading = null)
            {
                try
                {
                    loading?.Show();

                    DataSet ds = await mainService.emAddChange_ExpenseItem3(
                        expense.ID,
                        false,
                        expense.VendorID,
                        expense.CategoryID,
                        expense.Total,
                        true,
                        "",
                        expense.CurrencyID,
                        expense.GetGLCodeIDs(),
                        "",
                        0,
                        expense.ExchangeRate,
                        expense.ReceiptTotal,
                        expense.Units,
                        expense.CostPerUnit,
                        0,
                        0,
                        expense.ReportID,
                        expense.BillableSourceID,
                        expense.ParentID.Value,
                        Session.UserID,
                        expense.DateIncurred,
                        expense.ProjectNumberID,
                        expense.Description,
                        expense.Notes,
                        expense.RegionID,
                        expense.PersonalExpense,
                        ignoreWarnings,
                        true,
                        expense.DataChangedID,
                        false,
                        expense.GetTaxesString(),
                        expense.GetReceiptString()
                    );

                    if (ds != null)
                    {
                        var newExpenseId = (long) ds.Tables["ExpenseID"].Rows[0]["ID"];
                        var policyList = Tools.CreateListFromTable<PolicyEntity>(ds.Tables["Policies"]);

                        List<ExpenseEntity> expenseList = null;
                        if (newExpenseId > 0) expenseList = Tools.CreateListFromTable<ExpenseEntity>(ds.Tables["Expenses"]);

                        callback?.Invoke(expenseList, policyList);
                    }

                    loading?.Hide();
                }
                catch (Exception e)
                {
                    loading?.Hide();
                    Popup.Error(e);
                }
            }

            /// <summary>
            /// Saves a cash advance through the same service call. Vendor, category, GL codes,
            /// attendees, payment type, units, cost, region and taxes are all zero or empty, and
            /// the personal flag is false.
            /// </summary>
            public async void SaveCashAdvance(ExpenseEntity expense, bool ignoreWarnings = false, Action<List<ExpenseEntity>, List<PolicyEntity>> callback = null, Loading loading = null)
            {
                try
                {
                    loading?.Show();

                    DataSet ds = await mainService.emAddChange_ExpenseItem3(
                        expense.ID,
                        expense.IsCashAdvance,
                        0,
                        0,
                        expense.Total * expense.CashAdvanceAddOrReturn,
                        true,
                        "",
                        expense.CurrencyID,
                        "",
                        "",
                        0,
                        expense.ExchangeRate,
                        expense.ReceiptTotal * expense.CashAdvanceAddOrReturn,
                        0,
                        0,
                        0,
                        0,
                        expense.ReportID,
                        0,
                        0,
                        Session.UserID,
                        expense.DateIncurred,
                        expense.ProjectNumberID,
                        expense.Description,
                        expense.Notes,
                        0,
                        false,
                        ignoreWarnings,
                        ignoreWarnings,
                        expense.DataChangedID,
                        false,
                        "",
                        expense.GetReceiptString()
                    );

                    if (ds != null)
                    {
                        var newExpenseId = (long) ds.Tables["ExpenseID"].Rows[0]["ID"];
                        var policyList = Tools.CreateListFromTable<PolicyEntity>(ds.Tables["Policies"]);

                        List<ExpenseEntity> expenseList = null;
                        if (newExpenseId > 0) expenseList = Tools.CreateListFromTable<ExpenseEntity>(ds.Tables["Expenses"]);

                        callback?.Invoke(expenseList, policyList);
                    }

                    loading?.Hide();
                }
                catch (Exception e)
                {
                    loading?.Hide();
                    Popup.Error(e);
                }
            }

            /// <summary>
            /// Creates and saves a mileage expense from a recorded trip, and returns the new
            /// expense id or 0. It picks a report and category when none are given, applies that
            /// category's default rate and payment settings, and converts the trip distance into
            /// units. It then narrows and computes taxes, derives the totals, attaches GL segments,
            /// and saves with warnings ignored.
            /// </summary>
            public async Task<long> AddExpense(TripEntity trip, long reportId, long categoryId, string notes = null, Loading loading = null)
            {
                try
                {
                    // A trip already linked to an expense is not saved again; 0 is returned before
                    // any service call.
                    if (trip.ExpenseID > 0)
                        return 0;

                    loading?.Show();

                    // Starts from the trip itself: its start time as the date, its waypoints as
                    // the description, exchange rate 1 in the user's currency, and one receipt
                    // entry whose ID is the trip's file id.
                    var expense = new ExpenseEntity
                    {
                        AuthorID = Session.UserID,
                        DateIncurred = trip.StartTime,
                        CategoryID = categoryId,
                        ReportID = reportId,
                        Notes = notes,
                        Description = trip.GetWaypointString(),
                        ExchangeRate = 1,
                        ReceiptIncluded = true,
                        CurrencyID = Session.UserCurrencyID,
                        ReceiptList = new List<ReceiptEntity>() { new ReceiptEntity { ID = trip.FileID } }
                    };

                    // With no report given, the most recent report from ReportController is used.
                    // If none exists, ReportID keeps the passed value.
                    if (reportId <= 0)
                    {
                        var reportController = new ReportController();
                        var reportList = await reportController.GetRecentReport(Session.UserID, true);
                        if (reportList?.Count > 0) expense.ReportID = reportList[0].ID;
                    }

                    // Falls back to the session's default mileage category. If that is also not
                    // positive, no category is applied and Units, CostPerUnit and both totals stay
                    // at their defaults.
                    if (categoryId <= 0)
                        categoryId = Session.DefaultMileageCategory;
                                        
                    //apply category API values
                    var category = new CategoryEntity();
                    if (categoryId > 0)
                    {
                        category = await GetCategory(categoryId);
                        expense.Category = category;
                        expense.CategoryID = category.ID;
                        expense.CostPerUnit = category.DefaultCostPerUnit;
                        expense.PaymentTypeID = category.DefaultPayTypeID;
                        expense.PersonalExpense = category.DefaultPersonalExpense == 1;
                        // Distance is converted from meters to the category's route units, so the
                        // rate in CostPerUnit applies per locale unit.
                        expense.Units = (decimal) trip.Distance.Meter2LocaleDistance(category.GetRouteUnits());

                        //load expense tax from server
                        var (taxList, taxRegionList, taxRegionNameList) = await GetTaxes(expense.CategoryID, Session.UserCountryID);
                        if (taxList!=null)
                        {
                            // Narrows the tax data in steps: keep checked taxes, then the region
                            // links of those taxes, then the regions those links name. Each list
                            // depends on the one filtered before it, so the order must stay.
                            taxList = taxList.Where(w => w.Checked).ToList();
                            taxRegionList = taxRegionList.Where(w => taxList.Any(t => t.ID == w.TaxID)).ToList();
                            taxRegionNameList = taxRegionNameList.Where(w => taxRegionList.Any(t => t.RegionID == w.ID)).ToList();
                            // When the category's LabelRegionState equals 2 and exactly one region
                            // remains, that region is chosen for the expense, and the links and
                            // taxes are narrowed again to it. With two or more regions, no region
                            // is set.
                            if (category.LabelRegionState == 2 && taxRegionNameList.Count == 1)
                            {
                                expense.RegionID = taxRegionNameList[0].ID;
                                taxRegionList = taxRegionList.Where(w => w.RegionID == expense.RegionID).ToList();
                                taxList = taxList.Where(w => taxRegionList.Any(t => t.TaxID == w.ID)).ToList();
                            }

                            if (category.TaxSelectionLocked)
                            {
                                // When the category locks tax selection, the filtered taxes are
                                // assigned only if the expense has none yet. CalculateTaxes then
                                // keeps that list instead of rebuilding it.
                                if (expense.TaxList == null || expense.TaxList?.Count == 0)
                                {
                                    if (taxList.Count > 0) expense.TaxList = taxList;
                                }
                            }

                            // init and categoryChanged are both false, and no total flags are set,
                            // so CalculateTaxes computes each tax from Units times CostPerUnit.
                            expense = CalculateTaxes(expense, taxList, taxRegionList, false, false);
                        }

                        // Totals are derived after the taxes. For example, 10 units at 0.50 with
                        // one 0.10 tax give a net of 5.00, TaxesTotal 0.50, ReceiptTotal 5.50, and
                        // Total 5.50 at exchange rate 1.
                        expense.ReceiptTotal = expense.Units * expense.CostPerUnit + expense.TaxesTotal;
                        expense.Total = expense.ReceiptTotal * expense.ExchangeRate;
                    }

                    //load expense gl code from server
                    expense.GLCodeList = await GetGLSegmentList(expense);
                    // Saved with ignoreWarnings true, so policy warnings do not stop the automatic
                    // save. SaveExpense rethrows failures, and the catch below shows them.
                    var (newExpenseId, list, policyList, duplicateList) = await SaveExpense(expense, true);
                    loading?.Hide();

                    if (newExpenseId > 0)
                    {
                        return newExpenseId;
                    }
                }
                catch (Exception e)
                {
                    loading?.Hide();
                    Popup.Error(e);
                }

                return 0;
            }

            /// <summary>
            /// Submits several expenses in one call. Ids and DataChangedIDs are sent as two
            /// comma-joined strings in the same order, so position i in one matches position i in
            /// the other; ids 12 and 15 with change ids 3 and 7 send "12,15" and "3,7". The
            /// callback receives the refreshed expenses and the first report row.
            /// </summary>
            public async void SubmitExpenses(List<ExpenseEntity> expenseList, Action<List<ExpenseEntity>, ReportEntity> callback = null, Loading loading = null)
            {
                try
                {
                    loading?.Show();

                    string ids = string.Join(",", expenseList.Select(s => s.ID).ToArray());
                    string dcids = string.Join(",", expenseList.Select(s => s.DataChangedID).ToArray());

                    var ds = await mainService.emSubmit_Expenses(ids, dcids);

                    List<ExpenseEntity> expenses = Tools.CreateListFromTable<ExpenseEntity>(ds.Tables["Expenses"]);
                    ReportEntity report = Tools.CreateItemFromRow<ReportEntity>(ds.Tables["Report"].Rows[0]);

                    callback?.Invoke(expenses, report);
                    loading?.Hide();
                }
                catch (Exception e)
                {
                    loading?.Hide();
                    Popup.Error(e);
                }
            }

            /// <summary>
            /// Asks for confirmation, then deletes the expenses in one call. The first action only
            /// closes the dialog; the red second action runs the delete.
            /// </summary>
            public void DelExpenses(List<ExpenseEntity> expenseList, Action<List<ExpenseEntity>, ReportEntity> callback = null, Loading loading = null)
            {
                Popup.Alert2(Lang.Text("m_355"), Popup.AlertAction(Lang.Text("m_061")), Popup.AlertAction(Lang.Text("m_089"), async () =>
                {
                    try
                    {
                        loading?.Show();

                        string ids = string.Join(",", expenseList.Select(s => s.ID).ToArray());

                        var ds = await mainService.emDelete_Expenses(ids);

                        List<ExpenseEntity> expenses = Tools.CreateListFromTable<ExpenseEntity>(ds.Tables["Expenses"]);
                        ReportEntity report = null;
                        // The "Report" row is read only when more than one table comes back.
                        // Otherwise the callback receives a null report.
                        if (ds.Tables.Count > 1)
                        {
                            report = Tools.CreateItemFromRow<ReportEntity>(ds.Tables["Report"].Rows[0]);
                        }

                        callback?.Invoke(expenses, report);
                        loading?.Hide();
                    }
                    catch (Exception e)
                    {
                        loading?.Hide();
                        Popup.Error(e);
                    }
                }, Colour.Red), Lang.Text("m_089"), cancelable: false);
            }

            /// <summary>
            /// Asks for confirmation, then duplicates the selected expenses. completed runs when a
            /// DataSet comes back, and failed runs for a null result, for an exception, or when the
            /// user picks the red cancel action.
            /// </summary>
            public void CopyExpense(List<ExpenseEntity> expenseList, Action completed = null, Action failed = null, Loading loading = null)
            {
                try
                {
                    Popup.Alert2(Lang.Text("m_355"), Popup.AlertAction(Lang.Text("m_323"), async () =>
                    {
                        try
                        {
                            loading?.Show();
                            string ids = string.Join(",", expenseList.Select(s => s.ID).ToArray());

                            // The two zeros fill fixed argument slots of the duplicate call.
                            var ds = await mainService.emDuplicate_Expenses(ids, 0, 0);

                            if (ds != null) completed?.Invoke();
                            else failed?.Invoke();
                            loading?.Hide();
                        }
                        catch (Exception e)
                        {
                            loading?.Hide();
                            Popup.Error(e);
                            failed?.Invoke();
                        }
                    }), Popup.AlertAction(Lang.Text("m_174"), () => { failed?.Invoke(); }, Colour.Red), Lang.Text("m_665"), cancelable: false);
                }
                catch (Exception e)
                {
                    loading?.Hide();
                    Popup.Error(e);
                    failed?.Invoke();
                }
            }

            /// <summary>
            /// Asks for confirmation, then copies the split allocation of splitId onto the expenses
            /// in expenseList, calling completed or failed from the service's boolean result. The
            /// red action calls failed without any service call.
            /// </summary>
            public void CopySplit(long splitId, List<ExpenseEntity> expenseList, Action completed = null, Action failed = null, Loading loading = null)
            {
                try
                {
                    Popup.Alert2(Lang.Text("m_355"), Popup.AlertAction(Lang.Text("m_323"), async () =>
                    {
                        loading?.Show();
                        string ids = string.Join(",", expenseList.Select(s => s.ID).ToArray());

                        var isOk = await mainService.emCopy_SplitAllocation(splitId, ids);

                        if (isOk) completed?.Invoke();
                        else failed?.Invoke();
                        loading?.Hide();
                    }), Popup.AlertAction(Lang.Text("m_174"), () => { failed?.Invoke(); }, Colour.Red), Lang.Text("m_666"), cancelable: false);
                }
                catch (Exception e)
                {
                    loading?.Hide();
                    Popup.Error(e);
                    failed?.Invoke();
                }
            }

            /// <summary>
            /// Checks whether a selection can act as the source of a split copy. It returns the
            /// parent expense id and the list of allowed targets, or (0, null) when it cannot.
            /// Every selected id must resolve to a non-cash-advance expense in expenseList.
            /// Together, the ids must name exactly one parent, and the selected children of that
            /// parent must equal all of its children in the list.
            /// </summary>
            public (long, List<ExpenseEntity>) GetReady4CopySplit(List<long> ids, List<ExpenseEntity> expenseList)
            {
                List<long> newIds = new List<long>();
                List<long> subIds = new List<long>();
                
                foreach (var id in ids)
                {
                    var expense = expenseList.Where(w => w.ID == id).FirstOrDefault();
                    if (expense != null && !expense.IsCashAdvance)
                    {
                        // An expense with no ParentID, or whose ParentID is its own ID, counts as
                        // a parent. Any other expense is a child: it is recorded in subIds and its
                        // parent is added to newIds.
                        if (expense.ParentID == null || expense.ID == expense.ParentID)
                        {
                            if (!newIds.Contains(expense.ID))
                                newIds.Add(expense.ID);
                        }
                        else
                        {
                            subIds.Add(expense.ID);
                            if(expense.ParentID != null)
                                if (!newIds.Contains((long)expense.ParentID))
                                    newIds.Add((long)expense.ParentID);
                        }
                    }
                    else
                    {
                        // A single unknown id or cash advance rejects the whole selection at once.
                        return (0, null);
                    }
                }

                // Example: parent 10 has splits 11 and 12. Selecting 11 and 12 gives newIds [10]
                // and subIds of count 2; the parent's split count is also 2, so 10 is returned.
                // Selecting only 11, or only 10, gives counts 1 and 0 against 2, so the result is
                // (0, null). A parent with no splits, selected alone, passes with 0 equal to 0.
                if (newIds.Count() == 1)
                {
                    long expenseId = newIds[0];
                    
                    var originalSplitList = expenseList.Where(w => w.ParentID != null && w.ID != w.ParentID && w.ParentID == expenseId).ToList();
                    if ((originalSplitList?.Count ?? 0) == subIds.Count())
                    {
                        // Targets are every other parent-level expense that is not a cash advance
                        // and is in the Unsubmitted or Approved state. Child splits are never
                        // targets.
                        var result = expenseList.Where(w => 
                            w.ID != expenseId
                            && !w.IsCashAdvance
                            && ((w.ParentID == null) || (w.ParentID != null && w.ID == w.ParentID))
                            && (w.ExpenseState == (int) ExpenseState.Unsubmitted || w.ExpenseState == (int) ExpenseState.Approved)
                        ).ToList();
                        
                        return (expenseId, result);
                    }
                }

                return (0, null);
            }

            /// <summary>
            /// Overload for string ids. long.Parse throws FormatException on a non-numeric id, and
            /// nothing here catches it.
            /// </summary>
            public (long, List<ExpenseEntity>) GetReady4CopySplit(List<string> ids, List<ExpenseEntity> expenseList)
            {
                return GetReady4CopySplit(ids.Select(s => long.Parse(s)).ToList(), expenseList);
            }

            /// <summary>
            /// Asks for confirmation, then deletes receipt files from the report. The callback
            /// receives the returned list only when it is non-empty; otherwise nothing is called
            /// back.
            /// </summary>
            public void DelReceipts(long reportId, string receiptIds, Action<List<long>> callback = null, Loading loading = null)
            {
                Popup.Alert2(Lang.Text("m_355"), Popup.AlertAction(Lang.Text("m_061")), Popup.AlertAction(Lang.Text("m_089"), async () =>
                {
                    try
                    {
                        loading?.Show();

                        var list = await mainService.emFile_Delete(reportId, receiptIds, true);

                        if (list != null && list.Count > 0)
                        {
                            callback?.Invoke(list);
                        }

                        loading?.Hide();
                    }
                    catch (Exception e)
                    {
                        loading?.Hide();
                        Popup.Error(e);
                    }
                }, Colour.Red), Lang.Text("m_359"), cancelable: false);
            }

            /// <summary>
            /// Asks for confirmation, then reassigns the expenses. Ids and DataChangedIDs are
            /// joined in matching order. The callback runs once the call returns, whatever the
            /// DataSet holds. Only one action is passed, with null in the second slot, and the
            /// dialog is shown wide.
            /// </summary>
            public void RessignExpenses(List<ExpenseEntity> expenses, Action callback = null, Loading loading = null)
            {
                Popup.Alert2(Lang.Text("m_355"), Popup.AlertAction(Lang.Text("m_392"), async () =>
                {
                    try
                    {
                        loading?.Show();

                        var ids = string.Join(",", expenses.Select(s => s.ID).ToArray());
                        var dataChangedIds = string.Join(",", expenses.Select(s => s.DataChangedID).ToArray());

                        var ds = await mainService.emReassign_Expenses(ids, dataChangedIds);

                        callback?.Invoke();
                        loading?.Hide();
                    }
                    catch (Exception e)
                    {
                        loading?.Hide();
                        Popup.Error(e);
                    }
                }), null, Lang.Text("m_392"), wide: true);
            }

            /// <summary>
            /// Fetches the summary view of a report: the first "ReportDetails" row, per-category
            /// rows and approvers. All three tables must exist, or the catch reports the failure.
            /// </summary>
            public async void GetReportViewSummary (long reportId, Action<ReportEntity, List<CategoryEntity>, List<WorkflowEntity>> callback = null, Loading loading = null)
            {
                try
                {
                    loading?.Show();

                    var ds = await mainService.emGet_ReportView_Summary(reportId);
                    var report = Tools.CreateItemFromRow<ReportEntity>(ds.Tables["ReportDetails"].Rows[0]);
                    var categories =  Tools.CreateListFromTable<CategoryEntity>(ds.Tables["Categories"]);
                    var workflows = Tools.CreateListFromTable<WorkflowEntity>(ds.Tables["Approvers"]);

                    loading?.Hide();
                    callback?.Invoke(report, categories, workflows);
                }
                catch (Exception e)
                {
                    loading?.Hide();
                    Popup.Error(e);
                }
            }

            /// <summary>
            /// Fetches the detail view of a report: the first row of the "Reports" table and its
            /// expenses.
            /// </summary>
            public async void GetReportViewDetail(long reportId, Action<ReportEntity, List<ExpenseEntity>> callback = null, Loading loading = null)
            {
                try
                {
                    loading?.Show();

                    var ds = await mainService.emGet_ReportView_Detail(reportId);
                    var report = Tools.CreateItemFromRow<ReportEntity>(ds.Tables["Reports"].Rows[0]);
                    var expenses = Tools.CreateListFromTable<ExpenseEntity>(ds.Tables["Expenses"]);

                    loading?.Hide();
                    callback?.Invoke(report, expenses);
                }
                catch (Exception e)
                {
                    loading?.Hide();
                    Popup.Error(e);
                }
            }

            /// <summary>
            /// Fetches the data for the report's graph: the first "Report" row and per-category
            /// rows.
            /// </summary>
            public async void GetReportViewGraph(long reportId, Action<ReportEntity, List<CategoryEntity>> callback = null, Loading loading = null)
            {
                try
                {
                    loading?.Show();

                    var ds = await mainService.emGet_ReportView_Graph(reportId);

                    var report = Tools.CreateItemFromRow<ReportEntity>(ds.Tables["Report"].Rows[0]);
                    var categories = Tools.CreateListFromTable<CategoryEntity>(ds.Tables["Categories"]);

                    loading?.Hide();
                    callback?.Invoke(report, categories);
                }
                catch (Exception e)
                {
                    loading?.Hide();
                    Popup.Error(e);
                }
            }

            /// <summary>
            /// Asks for confirmation, then approves the expenses in one call. completed receives
            /// true only when the response has a "Report" row whose NeedsAttention is 0 or less;
            /// NeedsAttention 2, or a missing row or DataSet, gives false. The red action calls
            /// failed. An exception inside the confirm action shows an error but calls neither
            /// completed nor failed.
            /// </summary>
            public void ApproveExpenses(List<ExpenseEntity> list, Action<bool> completed = null, Action failed = null, Loading loading = null)
            {
                try
                {
                    Popup.Alert2(Lang.Text("m_355"), Popup.AlertAction(Lang.Text("m_020"), async () =>
                    {
                        try
                        {
                            loading?.Show();

                            string ids = string.Join(",", list.Select(s => s.ID).ToArray());
                            string dataChangedIds = string.Join(",", list.Select(s => s.DataChangedID).ToArray());

                            // true marks this as an approval, and null means no reason text is
                            // sent.
                            var ds = await mainService.emApproveDecline_Expenses(ids, dataChangedIds, true, null);

                            if (ds != null)
                            {
                                if (ds.Tables["Report"]?.Rows.Count > 0)
                                {
                                    var report = Tools.CreateItemFromRow<ReportEntity>(ds.Tables["Report"].Rows[0]);

                                    completed?.Invoke(report.NeedsAttention <= 0);
                                }
                                else completed?.Invoke(false);
                            }
                            else completed?.Invoke(false);

                            loading?.Hide();
                        }
                        catch (Exception e)
                        {
                            loading?.Hide();
                            Popup.Error(e);
                        }
                    }), Popup.AlertAction(Lang.Text("m_061"), () => { failed?.Invoke(); }, Colour.Red), Lang.Text("m_021"), cancelable: false);
                }
                catch (Exception e)
                {
                    loading?.Hide();
                    Popup.Error(e);
                    failed?.Invoke();
                }
            }

            /// <summary>
            /// Asks the user for a decline reason, then declines the expenses with that text. The
            /// result is handled the same way as in ApproveExpenses: true only when the returned
            /// report needs no attention. Cancelling the prompt calls failed.
            /// </summary>
            public void DeclineExpenses(List<ExpenseEntity> list, Action<bool> completed = null, Action failed = null, Loading loading = null)
            {
                try
                {
                    Popup.TextField2(Lang.Text("m_087"), Lang.Text("m_355"), async (str) =>
                    {
                        try
                        {
                            loading?.Show();

                            string ids = string.Join(",", list.Select(s => s.ID).ToArray());
                            string dataChangedIds = string.Join(",", list.Select(s => s.DataChangedID).ToArray());

                            // false marks a decline, and the typed text str is sent as the reason.
                            var ds = await mainService.emApproveDecline_Expenses(ids, dataChangedIds, false, str);

                            if (ds != null)
                            {
                                if (ds.Tables["Report"]?.Rows.Count > 0)
                                {
                                    var report = Tools.CreateItemFromRow<ReportEntity>(ds.Tables["Report"].Rows[0]);
                                    completed?.Invoke(report.NeedsAttention <= 0);
                                }
                                else completed?.Invoke(false);
                            }
                            else completed?.Invoke(false);

                            loading?.Hide();
                        }
                        catch (Exception e)
                        {
                            loading?.Hide();
                            Popup.Error(e);
                        }
                    }, Lang.Text("m_085"), ActionStyle.Default, () => { failed?.Invoke(); }, Lang.Text("m_061"), ActionStyle.Destructive, cancelable: true, placeholder: Lang.Text("m_004"), keyboardType: KeyboardType.Null);
                }
                catch (Exception e)
                {
                    loading?.Hide();
                    Popup.Error(e);
                    failed?.Invoke();
                }
            }

            /// <summary>
            /// Checks Session.DefaultMileageCategory against the current category list. A default
            /// that is no longer in the list becomes 0. When exactly one category shows the route
            /// tool, it always becomes the default, replacing even a valid earlier choice. Failures
            /// are logged through DbController, not shown.
            /// </summary>
            public async void UpdateDefaultMileageCategory()
            {
                try
                {
                    // Runs only when the default is -1 or higher. Values below -1 are left as they
                    // are.
                    if (Session.DefaultMileageCategory > -1)
                    {
                        var categoryList = await mainService.emGet_CategoryList();

                        if (categoryList != null && categoryList.Count > 0)
                        {
                            int c = 0;
                            int i = 0;
                            bool isOk = false;

                            // A single pass does both checks: isOk records whether the current
                            // default is present, c counts route-tool categories, and i keeps the
                            // id of the last one found.
                            foreach (var row in categoryList)
                            {
                                if (Session.DefaultMileageCategory == row.ID)
                                {
                                    isOk = true;
                                }

                                if (row.ShowRouteTool)
                                {
                                    c++;
                                    i = (int)row.ID;
                                }
                            }

                            if (!isOk)
                            {
                                Session.DefaultMileageCategory = 0;
                            }

                            // Example: route-tool categories 5 and 7 with default 5 leave the
                            // default at 5 (c is 2). Only route-tool category 5 with default 9
                            // absent sets it to 0 first and then to 5.
                            if (c == 1)
                            {
                                Session.DefaultMileageCategory = i;
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    DbController.AddError(e);
                }
            }

            /// <summary>
            /// Returns categories for mileage pickers. Non-positive ids are dropped. With
            /// showMileageCategoryOnly, the result is only route-tool categories sorted by title;
            /// otherwise it is all categories, with route-tool ones first because descending order
            /// puts true before false, each group sorted by title.
            /// </summary>
            public async Task<List<CategoryEntity>> GetCategoryListForMileage(bool showNo = false, bool showMileageCategoryOnly = false, Loading loading = null)
            {
                try
                {
                    loading?.Show();

                    var categoryList = await mainService.emGet_CategoryList();

                    if (showMileageCategoryOnly)
                    {
                        categoryList = categoryList.Where(w => w.ID > 0 && w.ShowRouteTool).OrderBy(w => w.CategoryTitle).ToList();
                    }
                    else
                    {
                        categoryList = categoryList.Where(w => w.ID > 0).OrderByDescending(w => w.ShowRouteTool).ThenBy(w => w.CategoryTitle).ToList();
                    }

                    // Inserts a placeholder entry with ID -1 and a localized title at the top of
                    // the list, after sorting so that it stays first.
                    if (showNo)
                    {
                        var categoryZero = new CategoryEntity();
                        categoryZero.ID = -1;
                        categoryZero.CategoryTitle = Lang.Text("m_535");
                        categoryList.Insert(0, categoryZero);
                    }

                    loading?.Hide();
                    return categoryList;
                }
                catch (Exception e)
                {
                    loading?.Hide();
                    Popup.Error(e);
                }

                return null;
            }
            
            /// <summary>
            /// Adds a tax to expense.TaxList only when it is checked, in both branches. Unchecked
            /// taxes are never added, so later loops over TaxList see only the taxes chosen here.
            /// </summary>
            private void AddTax2Expense(ExpenseEntity expense, TaxEntity t, bool init)
            {
                if (init)
                {
                    if (t.Checked)
                    {
                        expense.TaxList.Add(t);
                    }
                    else
                    {
                        t.Checked = false;
                    }
                }
                else
                {
                    if (t.Checked)
                        expense.TaxList.Add(t);
                }
            }

            /// <summary>
            /// Fills expense.TaxList when it is empty and recomputes TaxesTotal, and returns the
            /// same expense. Stage one runs only for an empty tax list: it builds the list and
            /// marks taxes whose stored value does not fit the receipt total as manually changed.
            /// Stage two computes each tax from a net amount, except when the category's
            /// TaxCalculations is include or the category is null; then the stored values are only
            /// summed.
            /// </summary>
            public ExpenseEntity CalculateTaxes(ExpenseEntity expense, List<TaxEntity> taxList, List<TaxRegionEntity> taxRegionList = null, bool init = false, bool categoryChanged = false)
            {
                if (expense.TaxList == null || expense.TaxList.Count == 0)
                {
                    expense.TaxList = new List<TaxEntity>();

                    // When region links exist, the tax list is non-empty, and the expense has a
                    // region, only taxes linked to that region are added. Otherwise every tax in
                    // taxList goes through AddTax2Expense. The else belongs to this if, since the
                    // foreach is its whole body.
                    if (taxRegionList?.Count > 0 && taxList.Count > 0 && expense.RegionID > 0)
                        foreach (TaxRegionEntity tr in taxRegionList)
                        {
                            if (expense.RegionID > 0 && tr.RegionID == expense.RegionID)
                            {
                                TaxEntity a = taxList.Where(w => w.ID == tr.TaxID).FirstOrDefault();
                                if (a != null)
                                {
                                    AddTax2Expense(expense, a, init);
                                }
                            }
                        }
                    else
                    {
                        foreach (TaxEntity a in taxList)
                        {
                            AddTax2Expense(expense, a, init);
                        }
                    }

                    if (expense.TaxList?.Count() >= 0 && !categoryChanged)
                    {
                        // Skipped when region links and taxes exist but no region is chosen yet.
                        // In that case the list built above is empty, because the loop above took
                        // the else path and added all checked taxes; otherwise the values are
                        // checked against the receipt.
                        if (!(taxRegionList?.Count > 0 && taxList?.Count > 0 && expense.RegionID == 0))
                        {
                            // Rate-based taxes share total2, which is ReceiptTotal minus every
                            // checked zero-rate tax value. Example: ReceiptTotal 115 and one 0.15
                            // tax give total2 115 and sumRate 0.15, so the expected value is 115 /
                            // 1.15 × 0.15 = 15. A stored value of 15 stays automatic, while 12 is
                            // marked ManualChanged.
                            decimal sumRate = 0;
                            decimal total2 = expense.ReceiptTotal;

                            expense.TaxList.ForEach(delegate (TaxEntity t)
                            {
                                if (t.Checked)
                                {
                                    sumRate += t.TaxRate;
                                    if (t.TaxRate == 0)
                                    {
                                        total2 -= t.Value;
                                    }
                                }
                            });

                            expense.TaxList.ForEach(delegate (TaxEntity t)
                            {
                                if (t.Checked && Currency.Round(total2 / (decimal) (1 + sumRate) * t.TaxRate, 2) != t.Value)
                                {
                                    t.ManualChanged = true;
                                }
                            });
                        }
                    }
                }

                if (expense.Category != null && expense.Category.TaxCalculations != (int) TaxCalculationEnum.include)
                //上含稅
                {
                    // By default the net amount is Units times CostPerUnit, rounded to two places.
                    decimal receiptAmtNetTax = Currency.Round(expense.Units * expense.CostPerUnit, 2);
                    // When a total was set or locked, the net amount is worked back from
                    // ReceiptTotal. Checked zero-rate taxes, manual taxes, and all taxes when
                    // transaction taxes are used are subtracted as fixed values; the remaining
                    // rates divide the rest. Example: ReceiptTotal 115, a fixed 5 tax and a 0.10
                    // tax give (115 − 5) / 1.10 = 100.
                    if (expense.TotalChanged || expense.ReceiptTotalChanged || expense.LockTotal || expense.LockReceiptTotal)
                    {
                        receiptAmtNetTax = expense.ReceiptTotal;
                        decimal taxRateTotal = 0;
                        foreach (TaxEntity t in expense.TaxList)
                        {
                            if (t.Checked)
                            {
                                if (Math.Round(t.TaxRate, 9) == 0 || t.ManualChanged || expense.UsingTransactionTaxes)
                                    receiptAmtNetTax -= t.Value;
                                else
                                    taxRateTotal += t.TaxRate;
                            }
                        }

                        receiptAmtNetTax = Currency.Round(receiptAmtNetTax / (1 + taxRateTotal), 2);
                    }

                    expense.TaxesTotal = 0;

                    // Each checked tax with a positive rate gets net times rate, rounded to two
                    // places, unless it is manual. Zero-rate taxes keep their stored value. Every
                    // checked tax, fixed or computed, adds to TaxesTotal, so the example above
                    // gives 10 + 5 = 15.
                    for (int i = 0; i < expense.TaxList.Count(); i++)
                    {
                        if (expense.TaxList[i].Checked)
                        {
                            decimal taxAmt = Currency.Round(receiptAmtNetTax * expense.TaxList[i].TaxRate, 2);
                            if (expense.TaxList[i].TaxRate > 0)
                            {
                                // On an initial load, a stored nonzero value that differs from the
                                // computed one, or any value when transaction taxes are used, is
                                // marked manual before the overwrite check so that it is kept.
                                if (expense.TaxList[i].Value != 0 && init)
                                {
                                    if (expense.TaxList[i].Value != taxAmt || expense.UsingTransactionTaxes)
                                    {
                                        expense.TaxList[i].ManualChanged = true;
                                    }
                                }

                                if (!expense.TaxList[i].ManualChanged)
                                {
                                    expense.TaxList[i].Value = taxAmt;
                                }
                            }

                            expense.TaxesTotal += expense.TaxList[i].Value;
                        }
                    }
                }
                else
                //含稅
                {
                    // When taxes are included, or there is no category, nothing is recomputed:
                    // TaxesTotal is just the sum of the checked taxes' stored values.
                    expense.TaxesTotal = 0;

                    foreach (TaxEntity t in expense.TaxList)
                    {
                        if (t.Checked)
                        {
                            expense.TaxesTotal += t.Value;
                        }
                    }
                }

                return expense;
            }

            /// <summary>
            /// Links an uploaded file to an expense within a report. The file id is sent as a
            /// string, and the service's boolean result is returned. false can mean either a
            /// rejection or a failed call.
            /// </summary>
            public async Task<bool> SetFilesExpenseID(long reportId, long fileId, long expenseId, Loading loading = null)
            {
                try
                {
                    loading?.Show();

                    var result = await mainService.emSet_FilesExpenseID(reportId, fileId.ToString(), expenseId);

                    loading?.Hide();
                    return result;
                }
                catch (Exception e)
                {
                    loading?.Hide();
                    Popup.Error(e);
                }

                return false;
            }

            /// <summary>
            /// Translates one text with automatic language detection by sending a one-item list and
            /// returning the first result. It returns null for an empty result or on failure; a
            /// failure shows a localized alert and logs the exception instead of using Popup.Error.
            /// </summary>
            public async Task<string> GetTranslation(string text, Loading loading = null)
            {
                try
                {
                    loading?.Show();

                    var list = await mainService.emGetTranslation_AutoDetectLanguage(new List<string> { text });

                    loading?.Hide();
                    if (list != null && list.Count > 0)
                    {
                        return list[0];
                    }
                }
                catch (Exception e)
                {
                    loading?.Hide();
                    Popup.Alert(Lang.Text("m_147"));
                    DbController.AddError(e);
                }

                return null;
            }

            /// <summary>
            /// Fetches the receipt files of an expense and stamps each one with reportId, which the
            /// service call does not take. On failure the error is only logged: no popup is shown
            /// and the callback is not called.
            /// </summary>
            public async void GetExpenseReceiptList(long reportId, long expenseId, Action<List<ReceiptEntity>> callback, Loading loading = null)
            {
                try
                {
                    loading?.Show();

                    DataSet ds = await mainService.emGet_ExpenseFiles(expenseId);

                    List<ReceiptEntity> list = Tools.CreateListFromTable<ReceiptEntity>(ds.Tables["Files"]);
                    list.ForEach(w => w.ReportID = reportId);

                    loading?.Hide();
                    callback?.Invoke(list);
                }
                catch (Exception e)
                {
                    loading?.Hide();
                    DbController.AddError(e);
                }
            }

            /// <summary>
            /// Fetches the exchange rate between two currencies for a date and passes the decimal
            /// to the callback, which runs before the indicator is hidden.
            /// </summary>
            public async void GetExchangeRate(DateTime rateDate, long fromCurrencyID, long toCurrencyID, Action<decimal> callback = null, Loading loading = null)
            {
                try
                {
                    loading?.Show();

                    var result = await mainService.erGet_Exchange_Rate(rateDate, fromCurrencyID, toCurrencyID);

                    callback?.Invoke(result);
                    loading?.Hide();
                }
                catch (Exception e)
                {
                    loading?.Hide();
                    Popup.Error(e);
                }
            }
            
            /// <summary>
            /// Runs one page of an attendee and group search and builds each row's details from
            /// three tables. Table 1 holds field values, which are attached to attendees with a
            /// matching ID. Table 2 holds group members, which are attached to groups by GroupID.
            /// Items already in selectedList are then marked selected. The page object is updated
            /// in place with ReturnSize and returned alongside the list. On failure the result is
            /// (null, null).
            /// </summary>
            public async Task<(List<AttendeeEntity> returnList, PageInfoEntity pageInfo)> GetAttendeeList(PageInfoEntity page, List<AttendeeEntity> selectedList, AttendeeViewTypeEnum viewType, AttendeeSearchTypeEnum searchType, Action<List<AttendeeEntity>, PageInfoEntity> callback = null, Loading loading = null)
            {
                try
                {
                    loading?.Show();
                    // This search pages by PageNumber and PageLength, unlike the vendor, project
                    // and GL searches, which send PageStart.
                    DataSet ds = await mainService.emAttendee_Search_Simple(page.SearchString, (int)viewType, (int)searchType, page.PageNumber, page.PageLength);

                    var list = Tools.CreateListFromTable<AttendeeEntity>(ds.Tables[0]);
                    var allValues = Tools.CreateListFromTable<AttendeeFieldValueEntity>(ds.Tables[1]);
                    var allMembers = Tools.CreateListFromTable<AttendeeGroupMemberEntity>(ds.Tables[2]);
                    page.ReturnSize = list.Count();

                    foreach (var fieldValue in allValues)
                    {
                        // Matching also checks ItemType, so an attendee and a group with the same
                        // numeric ID never receive each other's data.
                        var attendee = list.Where(w => w.ID == fieldValue.ID && w.ItemType == (int)AttendeeViewTypeEnum.Attendee)?.ToList();
                        attendee?.ForEach(f => f.FieldValueList.Add(fieldValue));
                    }

                    foreach (var groupMemeber in allMembers)
                    {
                        var attendee = list.Where(w => w.ID == groupMemeber.GroupID && w.ItemType == (int)AttendeeViewTypeEnum.Group)?.ToList();
                        attendee?.ForEach(f => f.MemberList.Add(groupMemeber.GetAttendeeEntity()));
                    }

                    if (selectedList?.Count > 0)
                    {
                        foreach (var item in selectedList)
                        {
                            var attendee = list.Where(w => w.ID == item.ID && w.ItemType == item.ItemType)?.ToList();
                            attendee?.ForEach(f => f.Selected = true);
                        }

                        // A group is also marked selected when every one of its members is
                        // selected as an attendee. Example: members 4 and 7 with attendees 4 and 7
                        // selected mark the group; with only 4 selected they do not, unless the
                        // group itself is in selectedList. A group with no members is never marked
                        // this way.
                        foreach (var attendee in list.Where(w => w.ItemType == (int)AttendeeViewTypeEnum.Group))
                        {
                            if (attendee.MemberList?.Count > 0)
                            {
                                if (attendee.MemberList.All(a => selectedList.Where(w => w.ID == a.ID && w.ItemType == (int)AttendeeViewTypeEnum.Attendee).Count() > 0))
                                {
                                    attendee.Selected=true;
                                }
                            }
                        }
                    }

                    callback?.Invoke(list, page);
                    loading?.Hide();
                    return (list, page);
                }
                catch (Exception e)
                {
                    loading?.Hide();
                    Popup.Error(e);
                }

                return (null, (PageInfoEntity)null);
            }

            /// <summary>
            /// Loads one attendee or one group, chosen by itemType, as an AttendeeEntity. A group
            /// is converted into an entity whose MemberList holds its members typed as attendees.
            /// For any other itemType, attendee stays null, so setting ItemType throws; the catch
            /// reports it and null is returned.
            /// </summary>
            public async Task<AttendeeEntity> GetAttendee(long itemId, int itemType, Action<AttendeeEntity> callback = null, Loading loading = null)
            {
                try
                {
                    loading?.Show();

                    AttendeeEntity attendee = null;

                    if (itemType == (int)AttendeeViewTypeEnum.Attendee)
                    {
                        DataSet ds = await mainService.emAttendee_GetAttendee(itemId);

                        attendee = Tools.CreateItemFromRow<AttendeeEntity>(ds.Tables["Attendee"].Rows[0]);
                        attendee.FieldValueList = Tools.CreateListFromTable<AttendeeFieldValueEntity>(ds.Tables["Values"]);
                        attendee.GroupList = Tools.CreateListFromTable<AttendeeGroupEntity>(ds.Tables["Groups"]);
                    }
                    else if (itemType == (int)AttendeeViewTypeEnum.Group)
                    {
                        DataSet ds = await mainService.emAttendee_GetGroup(itemId);

                        var group = Tools.CreateItemFromRow<AttendeeGroupEntity>(ds.Tables["Group"].Rows[0]);
                        attendee = new AttendeeEntity() { ID = group.ID, Name = group.GroupName, Private = group.Private };

                        // Member rows are cast directly, so AttendeeID must be a long, Name a
                        // string and Private a bool, or the load fails through the catch.
                        foreach (System.Data.DataRow r in ds.Tables["Members"].Rows)
                        {
                            attendee.MemberList.Add(new AttendeeEntity()
                            {
                                ID = (long)r["AttendeeID"],
                                Name = (string)r["Name"],
                                Private = (bool)r["Private"],
                                ItemType = (int)AttendeeViewTypeEnum.Attendee
                            });
                        }
                    }

                    attendee.ItemType = itemType;
                    callback?.Invoke(attendee);
                    loading?.Hide();
                    return attendee;
                }
                catch (Exception e)
                {
                    loading?.Hide();
                    Popup.Error(e);
                }

                return null;
            }

            /// <summary>
            /// Saves an attendee or a group, chosen by ItemType, and returns the id from the
            /// service. An attendee's field names and values are sent as two lists built in the
            /// same order, so position i of each belongs together, along with its group ids as
            /// strings. A group sends its member ids. Any other ItemType makes no call and gives 0
            /// to both the callback and the caller.
            /// </summary>
            public async Task<long> SaveAttendee(AttendeeEntity attendee, Action<long> callback = null, Loading loading = null)
            {
                try
                {
                    loading?.Show();

                    long value = 0;

                    if (attendee.ItemType == (int)AttendeeViewTypeEnum.Attendee)
                    {
                        value = await mainService.emAttendee_UpdateAttendee_Simple(attendee.ID, attendee.Name, attendee.Private,
                                    attendee.FieldValueList.Select(s => s.FieldName).ToList(), attendee.FieldValueList.Select(s => s.FieldValue).ToList(),
                                    attendee.GroupList.Select(s => s.ID.ToString()).ToList());
                    }
                    else if (attendee.ItemType == (int)AttendeeViewTypeEnum.Group)
                    {
                        value = await mainService.emAttendee_UpdateGroup_Simple(attendee.ID, attendee.Name, attendee.Private,
                                         attendee.MemberList.Select(s => s.ID.ToString()).ToList());
                    }

                    callback?.Invoke(value);
                    loading?.Hide();
                    return value;
                }
                catch (Exception e)
                {
                    loading?.Hide();
                    Popup.Error(e);
                }

                return 0;
            }

            /// <summary>
            /// Deletes an attendee or a group, chosen by itemType, and returns the service's
            /// boolean. Any other itemType makes no call and reports false through both the
            /// callback and the return value.
            /// </summary>
            public async Task<bool> DeleteAttendee(long itemId, int itemType, Action<bool> callback = null, Loading loading = null)
            {
                try
                {
                    loading?.Show();

                    var value = false;

                    if (itemType == (int)AttendeeViewTypeEnum.Attendee)
                    {
                        value = await mainService.emAttendee_DeleteAttendee(itemId);
                    }
                    else if (itemType == (int)AttendeeViewTypeEnum.Group)
                    {
                        value = await mainService.emAttendee_DeleteGroup(itemId);
                    }

                    callback?.Invoke(value);
                    loading?.Hide();
                    return value;
                }
                catch (Exception e)
                {
                    loading?.Hide();
                    Popup.Error(e);
                }

                return false;
            }
        }
    }
