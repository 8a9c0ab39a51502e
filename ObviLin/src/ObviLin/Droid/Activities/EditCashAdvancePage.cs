/*
 * Lets a user create or edit a cash advance entry on an expense report, either an addition or a
 * return, and then save, submit or delete it. OnCreate reads the report, expense and receipts from
 * the launching intent and builds the menu and input rows. It then calls LoadCashAdvance, which
 * fetches the stored entry and fills the form through CalculateForm and SetupForm. Each input row
 * writes its edits straight into the shared expense object. SetActiveItem records which amount row
 * had focus last, so CalculateForm knows whether to derive Total from ReceiptTotal and the rate or
 * the reverse. The report, project and currency pickers are separate pages whose results arrive in
 * OnActivityResult; saving goes through SaveCashAdvance, and submitting saves first and then
 * submits what the save returned.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using Newtonsoft.Json;

using Google.Android.Material.Snackbar;
using Google.Android.Material.FloatingActionButton;

using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using AndroidX.RecyclerView.Widget;
using AndroidX.Fragment.App;

using SQLite;

using ObviLin.Droid;
using ObviLin.Droid.Controls;
using SharedCode;
using SharedCode.Entity;
using SharedCode.Controller;

namespace ObviLin.Droid.Activities
{
    /// <summary>
    /// Portrait only. Because screen size and orientation changes are declared as handled, the
    /// activity is not recreated for them, so the state held in fields stays in place.
    /// </summary>
    [Activity(Label = "@string/m_062", Theme = "@style/AppTheme", ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = Android.Content.PM.ConfigChanges.ScreenSize | Android.Content.PM.ConfigChanges.Orientation)]
    internal class EditCashAdvancePage : CommonLinearLayoutActivity
    {
        /// <summary>
        /// Report the entry belongs to. An ID of 0 means none is chosen yet: that adds the report
        /// picker row, blocks saving and leaves the title without a subtitle.
        /// </summary>
        public ReportEntity report;
        /// <summary>
        /// The single entity that every input callback edits in place and that is sent as it stands
        /// to the controller on save. LoadCashAdvance replaces it with the loaded object.
        /// </summary>
        public ExpenseEntity expense;
        /// <summary>
        /// True when the entry returns money rather than adding it. It starts from the intent, but
        /// LoadCashAdvance overrides it from the sign of a stored CashAdvanceAddOrReturn.
        /// </summary>
        public bool isCashAdvanceReturn;

        ExpenseController expenseController;

        PolicyLabel policyView;
        InputItemSelect selectReport, projectInput, currencyInput;
        InputItemDatePicker dateIncurredInput;
        InputItemTextField descInput, notesInput;
        InputItemNumber exchangeRateInput;
        InputItemCurrency receiptTotalInput, totalInput;
        InputItemLabel cashAdvanceRemainingInput;
        ReceiptInput receiptInput;

        /// <summary>
        /// Filled by the currency lookup in SetupForm; while it is null or empty, each SetupForm
        /// call fetches the currencies again.
        /// </summary>
        List<CurrencyEntity> currencyList;
        /// <summary>
        /// Comments handed back by the comment page. Entries flagged NeedSave are posted to the
        /// server only after a successful save.
        /// </summary>
        List<CommentEntity> commentList;
        /// <summary>
        /// Inputs in order of last focus, with the most recent at the end and at most one entry per
        /// inputType. CalculateForm reads the last entry whose type is not Empty.
        /// </summary>
        List<InputItem> inputItemList;

        IMenuItem btnSave, btnMenu;
        MenuButton btnSaveExpense;
        MenuList menuList;

        /// <summary>
        /// Total as loaded. CalculateForm uses it as the baseline for adjusting the remaining cash
        /// advance by whatever was changed in this session.
        /// </summary>
        decimal totalOriginal;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // init
            report = JsonConvert.DeserializeObject<ReportEntity>(Intent.GetStringExtra(CommonActivity.KEY_Report) ?? "");
            // A missing extra becomes an empty string, which Json.NET deserializes to null, so the
            // checks below fall back to new entities for both the report and the expense.
            expense = JsonConvert.DeserializeObject<ExpenseEntity>(Intent.GetStringExtra(CommonActivity.KEY_Expense) ?? "");
            isCashAdvanceReturn = Intent.GetBooleanExtra(CommonActivity.KEY_IsCashAdvanceReturn, false);
            expenseController = new ExpenseController();

            inputItemList = new List<InputItem>();

            if (report == null)
                report = new ReportEntity();

            if (expense == null)
            {
                // A new entry gets the current report and user, today's date and a neutral rate of
                // 1.0, so amounts pass through CalculateForm unchanged until another currency is
                // picked.
                expense = new ExpenseEntity();
                expense.ReportID = report.ID;
                expense.AuthorID = Session.UserID;
                expense.DateIncurred = DateTime.Today;
                expense.ReceiptIncluded = true;
                expense.ExchangeRate = 1.0m;
            }
            else
            {
                // Existing entries take their receipts from a separate string-list extra, one JSON
                // object per item; if that extra is missing, ReceiptList ends up null.
                List<ReceiptEntity> receipts = Intent.GetStringArrayListExtra(CommonActivity.KEY_ReceiptList)?.Select(s => JsonConvert.DeserializeObject<ReceiptEntity>(s))?.ToList();
                expense.ReceiptList = receipts;
            }

            // create view
            SetPageTitle();

            // menu list
            menuList = new MenuList(this, toolbar.Id, 200);
            rootLayout.AddView(menuList);

            // The toolbar save item in OnOptionsItemSelected and the back-arrow prompt both call
            // this button's action, so every save path runs the checks below.
            btnSaveExpense = menuList.AddButton(this,"btnSaveExpense", Resource.Drawable.ic_menu_save, Lang.Text("m_242"), false, false, false);
            MenuButton btnComment = menuList.AddButton(this, "btnComment", Resource.Drawable.ic_menu_comment, Lang.Text("m_069"), false, false, false);
            MenuButton btnSubmitExpense = menuList.AddButton(this, "btnSubmitExpense", Resource.Drawable.ic_menu_submit_report, Lang.Text("m_381"), true, false, false);
            MenuButton btnDelExpense = menuList.AddButton(this, "btnDelExpense", Resource.Drawable.ic_menu_del, Lang.Text("m_385"), true, false, false);

            btnSaveExpense.ClickAction(() =>
            {
                // Without a report the entry cannot be stored, so an alert is shown instead and
                // nothing is saved.
                if (report.ID == 0)
                {
                    Popup.Alert(Resource.String.m_150);
                    return;
                }

                // check for any invalid field
                string errorMsg = "";

                // Only direct children of layout that are InputItems are checked. A row is listed
                // when it is mandatory and not validated; visibility is not checked.
                for (int i = 0; i < layout.ChildCount; i++)
                {
                    InputItem ii = layout.GetChildAt(i) as InputItem;
                    if (ii != null && ii.isMandatory && !ii.validated)
                        errorMsg += ii.GetName() + "\n";
                }

                if (errorMsg != "")
                {
                    // The alert lists the names of the failing rows. Its first action saves
                    // anyway; its second action carries no callback.
                    errorMsg = Lang.Text("m_329") + ":\n\n" + errorMsg + "\n" + Lang.Text("m_097");
                    Popup.Alert2(errorMsg, Popup.AlertAction(Resource.String.m_206, () =>
                    {
                        SaveCashAdvance();
                    }), Popup.AlertAction(Resource.String.m_095));
                }
                else
                {
                    SaveCashAdvance();
                }

            });

            btnComment.ClickAction(() =>
            {
                Intent intent = new Intent(this, typeof(CommentPage));
                // The comment page receives the entry ID, a flag saying this is not a report, and
                // the comments held so far. Its result comes back through OnActivityResult.
                intent.PutExtra(CommonActivity.KEY_RequestID, expense.ID);
                intent.PutExtra(CommonActivity.KEY_IsReport, false);
                intent.PutExtra(CommonActivity.KEY_CommentList, JsonConvert.SerializeObject(commentList));

                StartActivityForResult(intent, REQUEST_CommentPage);
                menuList.HideMenu();
            });

            btnSubmitExpense.ClickAction(() =>
            {
                // check for any invalid field
                string errorMsg = "";

                // Same mandatory-row check as save, but here any failure stops submission and
                // offers no way to continue.
                for (int i = 0; i < layout.ChildCount; i++)
                {
                    InputItem ii = layout.GetChildAt(i) as InputItem;
                    if (ii != null && ii.isMandatory && !ii.validated)
                        errorMsg += ii.GetName() + "\n";
                }

                if (errorMsg != "")
                {
                    errorMsg = Lang.Text("m_329") + ":\n\n" + errorMsg;
                    Popup.Alert(errorMsg);
                }
                else
                {
                    SubmitExpense();
                }
            });

            btnDelExpense.ClickAction(() =>
            {
                // Deletion uses the list-based controller call with this one entry. When it
                // completes, the parent is marked for refresh and the page closes.
                List<ExpenseEntity> expenseList = new List<ExpenseEntity>() { expense };
                expenseController.DelExpenses(expenseList, (list ,r) =>
                {
                    needUpdateParent = true;
                    Finish();
                }, new Loading(this));
            });

            if (report.ID == 0)
            {
                // Added only when no report came with the intent. The picker passes the current
                // report ID as the preselection, and the choice returns through OnActivityResult.
                selectReport = new InputItemSelect(this, 2131820862, true, false, "", ValidateType.Select, () => { }, null,
                () =>
                {
                    Intent reportPageIntent = new Intent(this, typeof(SelectReportPage));
                    reportPageIntent.PutExtra(CommonActivity.KEY_SelectedID, report == null ? 0 : report.ID);
                    StartActivityForResult(reportPageIntent, REQUEST_SelectReportPage);
                }, 2131820883);
                layout.AddView(selectReport);
            }

            // Hides delete for an unsaved entry before the load finishes; LoadCashAdvance calls it
            // again once the stored entry is known.
            RefreshMenuList();

            // receipt input
            if (Session.ImagingEnabled)
            {
                // The receipt row appears only with imaging enabled. It opens in New mode for an
                // unsaved entry and in Update mode otherwise, and its two callbacks keep
                // expense.ReceiptList equal to the row's list while marking the parent for
                // refresh.
                receiptInput = new ReceiptInput(this, expense == null || expense.ID == 0 ? WalletActionType.New : WalletActionType.Update, true,null);
                receiptInput.expense = expense;
                receiptInput.receipts = expense.ReceiptList;
                receiptInput.addReceiptToExpenseCallback = (list, expenseId, reportId) =>
                {
                    expense.ReceiptList = list;
                    needUpdateParent = true;
                };
                receiptInput.delReceiptFromExpenseCallback = (list) =>
                {
                    expense.ReceiptList = list;
                    needUpdateParent = true;
                };

                layout.AddView(receiptInput);
                receiptInput.ShowReceipts();
            }

            // other info
            dateIncurredInput = new InputItemDatePicker(this, SupportFragmentManager, Resource.String.m_159, false, false, ValidateType.Date, null,
                    null,
                    (DateTime datetime) =>
                    {
                        // A new date in a foreign currency triggers a fetch of the rate for that
                        // date, followed by a recalculation. When the entry is in the user's own
                        // currency, the rate is left alone.
                        expense.DateIncurred = datetime;

                        if (expense.CurrencyID != expense.UserCurrencyID)
                        {
                            expenseController.GetExchangeRate(expense.DateIncurred, expense.CurrencyID, expense.UserCurrencyID,
                                d =>
                                {
                                    expense.ExchangeRate = d;
                                    exchangeRateInput.SetValue(expense.ExchangeRate, "");  // exchange rate is a number, just convert it to empty string

                                    CalculateForm();
                                });
                        }
                    });
            dateIncurredInput.SetValue(expense.DateIncurred, true);
            layout.AddView(dateIncurredInput);

            // The project picker receives the whole expense as JSON and answers with a project in
            // OnActivityResult.
            projectInput = new InputItemSelect(this, Resource.String.m_187, false, false, "", ValidateType.Select, null, null,
                () =>
                {
                    Intent projectPageIntent = new Intent(this, typeof(SelectProjectPage));
                    projectPageIntent.PutExtra(CommonActivity.KEY_Expense, JsonConvert.SerializeObject(expense));
                    StartActivityForResult(projectPageIntent, REQUEST_SelectProjectPage);
                });
            layout.AddView(projectInput);

            // Description and notes are copied into the expense only when editing ends, not on
            // each keystroke.
            descInput = new InputItemTextField(this, Resource.String.m_093, false, false, "",
                 ValidateType.EmptyText, null, SetActiveItem, allowMultiLine: true, afterEditing: () =>
                 {
                     expense.Description = descInput.GetValue();
                 });
            layout.AddView(descInput);

            notesInput = new InputItemTextField(this, Resource.String.m_173, false, false, "",
                 ValidateType.EmptyText, null, SetActiveItem, allowMultiLine: true, afterEditing: () =>
                 {
                     expense.Notes = notesInput.GetValue();
                 });
            layout.AddView(notesInput);

            // The currency row shares the ExchangeRate inputType, so focusing it counts as the
            // latest rate edit in CalculateForm.
            currencyInput = new InputItemSelect(this, Resource.String.m_168, false, false, "", ValidateType.Select, null, SetActiveItem,
                () =>
                {
                    Intent currencyPageIntent = new Intent(this, typeof(SelectCurrencyPage));
                    currencyPageIntent.PutExtra(CommonActivity.KEY_Expense, JsonConvert.SerializeObject(expense));

                    StartActivityForResult(currencyPageIntent, REQUEST_SelectCurrencyPage);
                }, inputType: InputType.ExchangeRate);
            layout.AddView(currencyInput);

            // Editing the rate stores the new value and recalculates. Since this row is then the
            // latest, Total is derived from ReceiptTotal.
            exchangeRateInput = new InputItemNumber(this, Resource.String.m_184, false, true, 0.0m, "", ValidateType.Number, null, SetActiveItem,
                inputType: InputType.ExchangeRate,
                afterEditing: (decimal value) =>
                {
                    expense.ExchangeRate = value;
                    CalculateForm();
                });
            layout.AddView(exchangeRateInput);

            // The label is chosen once from isCashAdvanceReturn as it stands at creation. Changing
            // the amount sets ReceiptTotalChanged and makes CalculateForm derive Total from it.
            receiptTotalInput = new InputItemCurrency(this, isCashAdvanceReturn ? Resource.String.m_349 : Resource.String.m_178, false, false,
                0.0m, "", ValidateType.Number, null, SetActiveItem, false, true,
                inputType: InputType.ReceiptTotal,
                afterEditing: (decimal value) =>
                {
                    expense.ReceiptTotal = value;
                    expense.ReceiptTotalChanged = true;
                    CalculateForm();
                });
            layout.AddView(receiptTotalInput);

            totalInput = new InputItemCurrency(this, Resource.String.m_246, false, false,
                0.0m, "", ValidateType.Number, null, SetActiveItem, false, true,
                inputType: InputType.Total,
                afterEditing: (decimal value) =>
                {
                    // Editing Total sets TotalChanged and makes CalculateForm derive ReceiptTotal
                    // by dividing by the rate.
                    expense.Total = value;
                    expense.TotalChanged = true;
                    CalculateForm();
                });
            layout.AddView(totalInput);

            // Read-only row showing the remaining cash advance; SetupForm and CalculateForm write
            // its text.
            cashAdvanceRemainingInput = new InputItemLabel(this, Resource.String.m_179, false, false,
                "", ValidateType.EmptyText, null, false);
            layout.AddView(cashAdvanceRemainingInput);


            layout.AddView(ViewItem.GenerateItem(this, "", "", 1, false));


            // Called last, because its callback writes into every input built above. A new entry
            // passes ID 0.
            LoadCashAdvance(expense.ID);
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            base.OnCreateOptionsMenu(menu);

            // Both items are always shown on the bar, and OnOptionsItemSelected matches them by
            // their generated IDs.
            btnSave = menu.Add(0, View.GenerateViewId(), 0, Resource.String.m_206).SetIcon(Resource.Drawable.ic_menu_save);
            btnSave.SetShowAsAction(ShowAsAction.Always);
            SetEnabledAndAlpha(btnSave, true);

            btnMenu = menu.Add(0, View.GenerateViewId(), 1, Resource.String.m_220).SetIcon(Resource.Drawable.ic_menu_grey);
            btnMenu.SetShowAsAction(ShowAsAction.Always);
            // Shows a badge on the overflow item, reflecting the badges set on the menu list
            // buttons.
            menuList.ShowBadgeOnBar(btnMenu);

            return true;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == btnSave.ItemId)
            {
                btnSaveExpense.ClickAction();
            }
            else if (item.ItemId == btnMenu.ItemId)
            {
                menuList.ToggleMenu();
            }
            else if (item.ItemId == Android.Resource.Id.Home)
            {
                // Back arrow: when there are changes, the user can save (running the same checks
                // as the save button), leave without saving, or cancel. Without changes the page
                // closes at once.
                if (IsChanged())
                {
                    Popup.Alert2(Resource.String.m_335, 
                        Popup.AlertAction(Resource.String.m_206, () =>
                       {
                           btnSaveExpense.ClickAction();
                       }),
                       Popup.AlertAction(2131820807, () =>
                       {
                           Finish();
                       }), title: 0, showCancel: true);
                }
                else
                {
                    Finish();
                }
            }

            return true;
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            // The comment page returns the count shown on the badge and the updated list, which is
            // kept for saving with the entry. The parent is marked for refresh.
            if (requestCode == REQUEST_CommentPage && resultCode == Result.Ok && data != null)
            {
                int count = data.GetIntExtra(CommonActivity.KEY_Num, 0);
                commentList = JsonConvert.DeserializeObject<List<CommentEntity>>(data.GetStringExtra(CommonActivity.KEY_CommentList));

                menuList.GetBtn("btnComment").SetBadge(count);

                menuList.ShowBadgeOnBar(btnMenu);

                needUpdateParent = true;
            }
            else if (requestCode == REQUEST_SelectReportPage && resultCode == Result.Ok && data != null)
            {
                ReportEntity selectedReport = JsonConvert.DeserializeObject<ReportEntity>(data.GetStringExtra(CommonActivity.KEY_Report) ?? "");
                // Only a report with a positive ID is accepted; otherwise the previous report and
                // ReportID stay as they were.
                if (selectedReport?.ID > 0)
                {
                    report = selectedReport;
                    expense.ReportID = selectedReport.ID;
                    selectReport.SetValue(selectedReport.ID.ToString(), selectedReport.ReportTitle2, false);
                }
            }
            else if (requestCode == REQUEST_SelectProjectPage && resultCode == Result.Ok && data != null)
            {
                // The chosen project's ID and title are copied onto the expense and shown in the
                // project row.
                ProjectEntity selectedProject = JsonConvert.DeserializeObject<ProjectEntity>(data.GetStringExtra(CommonActivity.KEY_Project) ?? "");
                expense.Project = selectedProject;
                expense.ProjectNumberID = selectedProject.ID;
                expense.ProjectNumberTitle = selectedProject.ProjectNumberTitle;
                projectInput.SetValue(selectedProject.ID.ToString(), selectedProject.ProjectNumberTitle, false);
            }
            else if (requestCode == REQUEST_SelectCurrencyPage && resultCode == Result.Ok && data != null)
            {
                CurrencyEntity selectedCurrency = JsonConvert.DeserializeObject<CurrencyEntity>(data.GetStringExtra(CommonActivity.KEY_Currency) ?? "");
                // Picking the same currency again changes nothing. Matching the user's currency
                // forces a rate of 1.0 and hides the rate row. Any other currency fetches the rate
                // for the entry date, then shows the row and recalculates once the rate arrives.
                if (expense.CurrencyID != selectedCurrency.ID)
                {
                    expense.CurrencyID = selectedCurrency.ID;
                    expense.ExpenseCurrencyTitle = selectedCurrency.CurrencyTitle;
                    expense.ExpenseCountryCode = selectedCurrency.CountryLetterCode;
                    currencyInput.SetValue(selectedCurrency.ID.ToString(), selectedCurrency.CurrencyTitle + " - " + selectedCurrency.CountryLetterCode, false);

                    // ExpenseCurrency
                    expense.ExpenseCurrency = selectedCurrency;

                    if (expense.CurrencyID == expense.UserCurrencyID)
                    {
                        expense.ExchangeRate = 1.0m;
                        exchangeRateInput.Hidden = true;
                        exchangeRateInput.SetValue(expense.ExchangeRate, "");

                        CalculateForm();
                    }
                    else
                    {
                        expenseController.GetExchangeRate(expense.DateIncurred, expense.CurrencyID, expense.UserCurrencyID,
                            d =>
                            {
                                expense.ExchangeRate = d;
                                exchangeRateInput.Hidden = false;
                                exchangeRateInput.SetValue(expense.ExchangeRate, "");

                                CalculateForm();
                            });

                    }
                }
            }
            else if (requestCode == REQUEST_ReceiptWalletPage && resultCode == Result.Ok && data != null)
            {
                // Receipts chosen in the wallet page are forwarded to the receipt row, if imaging
                // created one.
                List<ReceiptEntity> receipts = data.GetStringArrayListExtra(CommonActivity.KEY_ReceiptList)?.Select(s => JsonConvert.DeserializeObject<ReceiptEntity>(s))?.ToList();
                receiptInput?.ReceiptWalletCallback(receipts);
            }

            base.OnActivityResult(requestCode, resultCode, data);
        }

        public override void Finish()
        {
            // A result is set only when something changed: the caller then gets Ok with the
            // refresh flag, and otherwise the default result.
            if (needUpdateParent)
            {
                Intent intent = new Intent();
                intent.PutExtra(CommonActivity.KEY_NeedUpdateParent, needUpdateParent);

                SetResult(Result.Ok, intent);
            }
            
            base.Finish();
        }

        void SetPageTitle()
        {
            // With no report, only the title for a new entry is shown, with no subtitle. With a
            // report, the title tells new from existing entries and the subtitle shows the report
            // title.
            if (report.ID == 0)
            {
                SupportActionBar.Title = isCashAdvanceReturn ? Lang.Text("m_166") : Lang.Text("m_164");
                return;
            }

            string title;
            if (expense.ID == 0)
                title = isCashAdvanceReturn ? Lang.Text("m_166") : Lang.Text("m_164");
            else
                title = isCashAdvanceReturn ? Lang.Text("m_631") : Lang.Text("m_630");

            SupportActionBar.Title = title;

            SupportActionBar.Subtitle = report.ReportTitle2;
        }

        void SetActiveItem(View item, bool ended, InputItem inputItem)
        {
            // Runs only when an item gains focus. An entry with the same inputType is moved to the
            // end; for example, focusing ReceiptTotal, then Total, then ReceiptTotal leaves the
            // list as [Total, ReceiptTotal].
            if (!ended) // ended is false when just gain focus
            {
                bool isNew = true;
                for (int i = 0; i < inputItemList.Count; i++)
                {
                    if (inputItemList[i].inputType == inputItem.inputType)
                    {
                        inputItemList.RemoveAt(i);
                        inputItemList.Add(inputItem);

                        isNew = false;
                        break;
                    }
                }

                if (isNew)
                    inputItemList.Add(inputItem);
            }
        }

        public override void RefreshMenuList()
        {
            // Delete is hidden while the entry has not been stored, that is while its ID is 0.
            menuList.GetBtn("btnDelExpense").Hidden = expense.ID == 0;
        }

        public void LoadCashAdvance(long id)
        {
            // The controller receives the entry ID and report ID. The entity it returns replaces
            // expense, so all later input callbacks edit the loaded object.
            expenseController.LoadCashAdvance(id, report.ID,
                (e, list) =>
                {
                    expense = e;

                    // init
                    dateIncurredInput.SetValue(e.DateIncurred, true);

                    // A direction of 0 is taken from the page flag: 1 for an addition, -1 for a
                    // return. A stored direction wins instead, with positive meaning an addition
                    // and negative a return, and the title is refreshed if the flag changes.
                    if (expense.CashAdvanceAddOrReturn == 0)
                    {
                        expense.CashAdvanceAddOrReturn = this.isCashAdvanceReturn ? -1 : 1;
                    }
                    else
                    {
                        bool list2 = (expense.CashAdvanceAddOrReturn > 0 ? 0 : 1) != 0;
                        if (list2 != this.isCashAdvanceReturn)
                        {
                            this.isCashAdvanceReturn = list2;
                            SetPageTitle();
                        }
                    }

                    // A return stored with a negative Total is shown as positive amounts, because
                    // CashAdvanceAddOrReturn already carries the sign.
                    if (expense.Total < 0 && isCashAdvanceReturn)
                    {
                        expense.ReceiptTotal = Math.Abs(expense.ReceiptTotal);
                        expense.Total = Math.Abs(expense.Total);
                    }

                    totalOriginal = expense.Total;

                    // inputItemList is still empty here, so CalculateForm derives nothing. It only
                    // passes both totals through Currency.Round and writes the rows; SetupForm
                    // then marks them as initial values.
                    CalculateForm();
                    SetupForm(true);

                    RefreshMenuList();

                    // New comments show their count with different badge options. Otherwise, the
                    // total comment count is shown when there are any.
                    if (expense.HasNewComments)
                    {
                        menuList.GetBtn("btnComment").SetBadge((int)expense.NewCommentCount, false, true);
                    }
                    else if (expense.CommentCount > 0)
                    {
                        menuList.GetBtn("btnComment").SetBadge((int)expense.CommentCount);
                    }

                    menuList.ShowBadgeOnBar(btnMenu);
                },
                new Loading(this));
        }

        void SetupForm(bool init)
        {
            CategoryEntity category = expense.Category;

            // Every row is made visible and only the two amounts are mandatory. The currency row
            // first shows the user's currency; if the lookup below runs, it replaces that with the
            // entry's own currency.
            projectInput.Hidden = false;
            projectInput.isMandatory = false;
            projectInput.SetValue(expense.ProjectNumberID.ToString(), expense.ProjectNumberTitle, init);

            descInput.Hidden = false;
            descInput.isMandatory = false;
            descInput.SetValue(expense.Description, init);

            notesInput.Hidden = false;
            notesInput.isMandatory = false;
            notesInput.SetValue(expense.Notes, init);

            currencyInput.Hidden = false;
            currencyInput.isMandatory = false;
            currencyInput.SetValue(expense.UserCurrencyID.ToString(), expense.ExpenseUserCurrencyTitle, init);

            // exchange rate
            exchangeRateInput.Hidden = expense.CurrencyID == expense.UserCurrencyID;
            exchangeRateInput.isMandatory = false;
            exchangeRateInput.SetValue(expense.ExchangeRate,"");

            receiptTotalInput.Hidden = false;
            receiptTotalInput.isMandatory = true;
            // The receipt amount is formatted with the entry's country code, while Total and the
            // remaining balance use the user's country code.
            receiptTotalInput.SetValue(expense.ReceiptTotal, expense.ExpenseCountryCode);

            totalInput.Hidden = false;
            totalInput.isMandatory = true;
            totalInput.SetValue(expense.Total, expense.ExpenseUserCountryCode);

            cashAdvanceRemainingInput.Hidden = false;
            cashAdvanceRemainingInput.isMandatory = false;
            cashAdvanceRemainingInput.SetValue(Currency.GetCurrencyString(expense.CashAdvanceRemaining, expense.ExpenseUserCountryCode));

            // The lookup runs only while no currency list is held. Its callback fills the
            // user-currency fields and resolves ExpenseCurrency by ID when missing. It hides the
            // rate row with a rate of 1.0 when both currencies match, then rewrites the currency,
            // rate and amount rows.
            if (currencyList == null || currencyList.Count == 0)
            {
                expenseController.GetCurrencies(expense.AuthorID,
                    (list, userCurrency) =>
                    {
                        currencyList = list;

                        // user currency
                        expense.UserCurrency = userCurrency;
                        expense.UserCurrencyID = expense.UserCurrency.DefaultCurrencyID;
                        expense.ExpenseUserCountryCode = expense.UserCurrency.CountryLetterCode;
                        expense.ExpenseUserCurrencyTitle = expense.UserCurrency.CurrencyTitle;

                        // ExpenseCurrency
                        if (expense.ExpenseCurrency == null)
                            expense.ExpenseCurrency = currencyList.Where(w => w.ID == expense.CurrencyID).First();

                        if (expense.CurrencyID != expense.UserCurrencyID)
                        {
                            exchangeRateInput.Hidden = false;
                        }
                        else
                        {
                            exchangeRateInput.Hidden = true;
                            expense.ExchangeRate = 1.0m;
                        }

                        currencyInput.SetValue(expense.CurrencyID.ToString(), expense.ExpenseCurrencyTitle + " - " + expense.ExpenseCountryCode, init);
                        exchangeRateInput.SetValue(expense.ExchangeRate, "");  // exchange rate is a number, just convert it to empty string
                        receiptTotalInput.SetValue(expense.ReceiptTotal, expense.ExpenseCountryCode);
                        totalInput.SetValue(expense.Total, expense.ExpenseUserCountryCode);
                    });
            }
        }

        void CalculateForm()
        {
            // The latest non-Empty entry decides which amount is derived; if every entry is Empty,
            // nothing is derived and the rows are only rounded and rewritten.
            IEnumerable<InputItem> list = inputItemList.Where(w => w.inputType != InputType.Empty);
            var latestInputType = list.Count() == 0 ? InputType.Empty : list.Last().inputType;

            // A latest edit to the rate or to ReceiptTotal gives Total = ReceiptTotal × rate; for
            // example, 100 at 1.25 gives 125. A latest edit to Total divides instead: 50 at 1.3
            // gives 38.4615… before rounding.
            if (latestInputType == InputType.ExchangeRate)
            {
                expense.Total = expense.ReceiptTotal * expense.ExchangeRate;
            }
            else if (latestInputType == InputType.ReceiptTotal)
            {
                expense.Total = expense.ReceiptTotal * expense.ExchangeRate;
            }
            else if (latestInputType == InputType.Total)
            {
                // Divides by the exchange rate; with a rate of zero ReceiptTotal keeps its
                // previous value. The rate starts at 1.0 for new entries and is reset to 1.0 when
                // the currencies match.
                expense.ReceiptTotal = expense.ExchangeRate != 0 ? expense.Total / expense.ExchangeRate : expense.ReceiptTotal;
            }

            // update
            if (latestInputType != InputType.ExchangeRate)
            {
                // The row the user was editing is not rewritten, so their typed value stays as
                // entered; the other amount rows get the values rounded by Currency.Round to 2
                // places.
                exchangeRateInput.SetValue(expense.ExchangeRate, "");  // exchange rate is a number, just convert it to empty string
            }

            if (latestInputType != InputType.ReceiptTotal)
            {
                expense.ReceiptTotal = Currency.Round(expense.ReceiptTotal, 2);
                receiptTotalInput.SetValue(expense.ReceiptTotal, expense.ExpenseCountryCode);
            }

            if (latestInputType != InputType.Total)
            {
                expense.Total = Currency.Round(expense.Total, 2);
                totalInput.SetValue(expense.Total, expense.ExpenseUserCountryCode);
            }

            // calculate cash advance remaining
            decimal remaining = expense.CashAdvanceRemaining + (expense.Total - totalOriginal) * expense.CashAdvanceAddOrReturn;
            // Remaining = stored remaining + (Total − totalOriginal) × direction. For example,
            // with 200 remaining and Total raised from 100 to 150, this gives 250 for an addition
            // and 150 for a return.
            cashAdvanceRemainingInput.SetValue(Currency.GetCurrencyString(remaining, expense.ExpenseUserCountryCode));
        }

        /// <param name="ignorePolicies">Set to true if you don't want to check policies.</param>
        void SaveCashAdvance(bool ignorePolicies = false, Action<List<ExpenseEntity>> submitExpenseCallback = null)
        {
            // The loading indicator is hidden in both result branches and in the catch.
            Loading loading = new Loading(this);
            loading.Show();

            try
            {
                // The callback receives the saved entries and any policy hits. An empty or null
                // policy list counts as success.
                expenseController.SaveCashAdvance(expense, ignorePolicies, async (expenseList, policyList) =>
                {
                    if (policyList == null || policyList.Count == 0)
                    {
                        if (commentList != null && commentList.Count > 0)
                        {
                            // Pending comments are posted one at a time, each awaited in turn,
                            // against the first saved entry's ID before the page closes or the
                            // submit callback runs.
                            List<CommentEntity> comments = commentList.Where(w => w.NeedSave).ToList();

                            foreach (CommentEntity c in comments)
                            {
                                // ADD COMMENT
                                await expenseController.AddComment(expenseList[0].ID, c.Comment);
                            }
                        }

                        loading.Hide();

                        // A plain save marks the parent and closes the page. The submit path
                        // instead passes the saved entries to its callback.
                        if (submitExpenseCallback == null)
                        {
                            needUpdateParent = true;
                            Finish();
                        }
                        else
                        {
                            submitExpenseCallback(expenseList);
                        }
                    }
                    else
                    {
                        // Policy hits are placed at the top of the form and scrolled into view.
                        // The user may retry with ignorePolicies set, and the submit callback is
                        // kept so submission continues after that save.
                        ShowPolicies(policyList);

                        scrollView.ScrollTo(0, 0);
                        loading.Hide();

                        if (submitExpenseCallback == null)
                        {
                            Popup.Alert2(policyList.Count == 1 ? Lang.Text("m_279") : Lang.Text("m_278", policyList.Count.ToString()),
                            Popup.AlertAction(Resource.String.m_206, () => { SaveCashAdvance(true); }),
                            Popup.AlertAction(Resource.String.m_204),
                            title: Lang.Text("m_206"),
                            showCancel: false);
                        }
                        else
                        {
                            Popup.Alert2(policyList.Count == 1 ? Lang.Text("m_281") : Lang.Text("m_280", policyList.Count.ToString()),
                            Popup.AlertAction(Resource.String.m_302, () => { SaveCashAdvance(true, submitExpenseCallback); }),
                            Popup.AlertAction(Resource.String.m_204),
                            title: Lang.Text("m_206"),
                            showCancel: false);
                        }

                    }
                });
            }
            catch (Exception e)
            {
                // Shows the exception raised by the controller call as an error popup after hiding
                // the loading indicator.
                loading.Hide();
                Popup.Error(e);
            }
        }

        void SubmitExpense()
        {
            // After confirmation the entry is saved with policy checks. Only the entries that save
            // returns are submitted, and the parent is refreshed and the page closed when
            // submission completes.
            Popup.Alert2(Resource.String.m_293,
                Popup.AlertAction(Resource.String.m_302, () =>
                {

                    // save first
                    SaveCashAdvance(false, (List<ExpenseEntity> expenseList) =>
                    {
                        expenseController.SubmitExpenses(expenseList,
                            (list, r) =>
                            {
                                needUpdateParent = true;
                                Finish();
                            }, null);
                    });
                }),
                title: Resource.String.m_320, showCancel: false);
        }

        void ShowPolicies(List<PolicyEntity> list)
        {
            // Any earlier warning label is removed first, so at most one is shown. A null or empty
            // list only removes it.
            if (policyView != null)
                layout.RemoveView(policyView);

            if (list != null && list.Count > 0)
            {
                policyView = new PolicyLabel(this, list);
                // Index 0 puts the warnings above every other row.
                layout.AddView(policyView, 0);
            }
        }
    }
}
