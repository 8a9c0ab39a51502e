/*
 * Edits one split expense that belongs to a parent expense (`parentId`). It reads a report, an
 * expense and the parent ID from the intent, builds a vertical form of input items bound to the
 * shared `expense` entity, then loads the split through `ExpenseController.LoadSplit` and shapes
 * the form by the expense's category. Each numeric input writes its value into `expense` and calls
 * `CalculateForm`. That method reads the most recently focused input type, recorded by
 * `SetActiveItem` in `inputItemList`, to decide which amounts are derived from the others. It then
 * rounds and redisplays every other field. Picker pages are started for a result, and
 * `OnActivityResult` writes their answers back into `expense`. Saving checks mandatory fields and
 * the remaining amount, calls `SaveSplit`, and on policy violations shows them and offers to save
 * again while ignoring policies.
 */
using Android.App;
using SharedCode;
using SharedCode.Controller;
using SharedCode.Entity;
using ObviLin.Droid.Controls;
using System.Collections.Generic;
using Android.Views;
using Android.OS;
using System;
using Newtonsoft.Json;
using System.Linq;
using Android.Content;
using Android.Widget;
using Google.Android.Material.TextField;

namespace ObviLin.Droid.Activities
{
    [Activity(Label = "@string/m_257", Theme = "@style/AppTheme", ConfigurationChanges = Android.Content.PM.ConfigChanges.ScreenSize | Android.Content.PM.ConfigChanges.Orientation, ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    class EditSplitPage : CommonLinearLayoutActivity
    {
        /// <summary>
        /// The report the split belongs to. Its title feeds the action bar subtitle, and its ID
        /// seeds a new expense.
        /// </summary>
        public ReportEntity report;
        /// <summary>
        /// The entity every input reads from and writes to. `LoadSplit`, the GL segment result and
        /// the taxes result each replace it with a new object, so closures read it through the
        /// field rather than keeping a copy.
        /// </summary>
        public ExpenseEntity expense;
        /// <summary>
        /// The ID of the parent expense the split is taken from. It is passed to `LoadSplit`, and
        /// is 0 when the intent has no such extra.
        /// </summary>
        public long parentId;
        private ExpenseController expenseController;
        private PolicyLabel policyView;
        private InputItemDatePicker dateIncurredInput;
        private InputItemSelect categoryInput;
        private InputItemSwitchWithSelect billableSourceInput, glCodeInput;
        private InputItemSelect projectInput;
        private InputItemSwitch personalExpenseInput;
        private InputItemTextField descInput;
        private InputItemTextField notesInput;
        private InputItemNumber unitsInput;
        private InputItemCurrency costPerUnitInput;
        private InputItemSelect currencyInput;
        private InputItemNumber exchangeRateInput;
        private InputItemCurrency taxesInput;
        private InputItemCurrency receiptTotalInput;
        private InputItemCurrency totalInput;
        private InputItemSlider changeByPrecentInput;
        private InputItemLabel expenseRemainingInput;
        private ReceiptInput receiptInput;
        /// <summary>
        /// The currency list is fetched once in `SetupFormByCategory` and then reused. While it is
        /// empty, each category setup fetches currencies again.
        /// </summary>
        private List<CurrencyEntity> currencyList;
        /// <summary>
        /// Tax definitions returned by `LoadSplit`. They are sent to the taxes picker and to
        /// `CalculateTaxes`, and their count is compared with `expense.TaxList` when the percent
        /// slider moves.
        /// </summary>
        private List<TaxEntity> taxList;
        /// <summary>
        /// Comments returned by the comment page. Entries marked `NeedSave` are posted only after
        /// the split itself saves successfully.
        /// </summary>
        private List<CommentEntity> commentList;
        /// <summary>
        /// Inputs in the order they last started editing, with at most one entry per `InputType`.
        /// The last entry tells `CalculateForm` which field the user is changing.
        /// </summary>
        private List<InputItem> inputItemList;
        private IMenuItem btnSave, btnMenu;
        private MenuButton btnSaveExpense;
        private MenuList menuList;
        /// <summary>
        /// `TaxesTotal` as first loaded. After the taxes picker returns, it is compared with the
        /// new total to set `taxesInput.changed`.
        /// </summary>
        private decimal initTaxesTotal;
        /// <summary>
        /// 1 means Units is held and `CostPerUnit` is derived from the totals; 2 means the reverse.
        /// The initial 0 makes `CalculateFormPartial2` change nothing.
        /// </summary>
        private int keepUOrCPU; // 1:Units 2:CPU

        /// <summary>
        /// Builds the whole form once. Values shown before `LoadSplit` returns come from the intent
        /// or from defaults, and are overwritten when the load callback runs.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // A missing extra becomes an empty string. Json.NET deserializes that to null, which
            // the null checks below replace with new entities.
            report = JsonConvert.DeserializeObject<ReportEntity>(Intent.GetStringExtra(KEY_Report) ?? "");
            expense = JsonConvert.DeserializeObject<ExpenseEntity>(Intent.GetStringExtra(KEY_Expense) ?? "");
            parentId = Intent.GetLongExtra(KEY_ParentID, 0);

            expenseController = new ExpenseController();
            inputItemList = new List<InputItem>();

            if (report == null)
            {
                report = new ReportEntity();
            }

            // A new expense starts in the report, authored by the session user, dated today, with
            // a receipt included and an exchange rate of 1.
            if (expense == null)
            {
                expense = new ExpenseEntity();
                expense.ReportID = report.ID;
                expense.AuthorID = Session.UserID;
                expense.DateIncurred = DateTime.Today;
                expense.ReceiptIncluded = true;
                expense.ExchangeRate = 1;
            }
            else
            {
                // Receipts travel as a separate list of JSON strings, one per receipt. A missing
                // extra leaves the list null.
                var receiptList = Intent.GetStringArrayListExtra(KEY_ReceiptList)?.Select(s => JsonConvert.DeserializeObject<ReceiptEntity>(s)).ToList();
                expense.ReceiptList = receiptList;
            }

            // An ID of 0 marks an expense not yet saved, and that chooses between the two titles.
            SupportActionBar.Title = expense.ID == 0 ? Lang.Text("m_257") : Lang.Text("m_105");
            SupportActionBar.Subtitle = report.ReportTitle2;

            // The drop-down menu is attached to the toolbar. Its buttons are found again later by
            // the string keys given here.
            menuList = new MenuList(this, toolbar.Id);
            rootLayout.AddView(menuList);
            btnSaveExpense = menuList.AddButton(this, "btnSaveExpense", Resource.Drawable.c027, Lang.Text("m_242"));

            var btnComment = menuList.AddButton(this, "btnComment", Resource.Drawable.c061, Lang.Text("m_069")); //Add/Review comments
            var btnDelExpense = menuList.AddButton(this, "btnDelExpense", Resource.Drawable.c008, Lang.Text("m_384"), true); //Delete Expense

            // Only direct children of `layout` that are `InputItem`s are checked. Their names are
            // gathered one per line, so the alert lists every mandatory field still unvalidated
            // but still lets the user save.
            btnSaveExpense.ClickAction(delegate
            {
                string empty = "";
                for (var i = 0; i < layout.ChildCount; i += 1)
                {
                    if (layout.GetChildAt(i) is InputItem inputItem 
                        && inputItem.isMandatory && !inputItem.validated)
                        empty += inputItem.GetName() + "\n";
                }

                if (empty != "")
                {
                    empty = $"{Lang.Text("m_329")}:\n\n{empty}\n{Lang.Text("m_097")}";
                    Popup.Alert2(
                        empty,
                        Popup.AlertAction(Resource.String.m_242, delegate { SaveExpense(); }),//Save
                        Popup.AlertAction(Resource.String.m_101) //Cancel
                    );
                }
                else
                {
                    SaveExpense();
                }
            });

            // The comment page gets the current comment list, which is null until it first
            // returns. Its result is handled in `OnActivityResult`.
            btnComment.ClickAction(delegate
            {
                var intent = new Intent(this, typeof(CommentPage));
                intent.PutExtra(KEY_RequestID, expense.ID);
                intent.PutExtra(KEY_IsReport, false);
                intent.PutExtra(KEY_CommentList, JsonConvert.SerializeObject(commentList));
                this.StartActivityForResult(intent, REQUEST_CommentPage);
                menuList.HideMenu();
            }); //Comment

            // Deletion sends a one-item list. On success the parent is flagged for refresh and
            // `Finish` passes that flag back.
            btnDelExpense.ClickAction(delegate
            {
                var list = new List<ExpenseEntity>() { expense };
                expenseController.DelExpenses(list, delegate
                {
                    needUpdateParent = true;
                    Finish();
                }, new Loading(this));
            }); //Delete Expense

            // Hides delete while the ID is 0. It is called again after the load, when a real ID
            // may be known.
            RefreshMenuList();

            // Receipt handling exists only when imaging is enabled. Otherwise `receiptInput` stays
            // null, which is why the wallet result uses `?.`.
            if (Session.ImagingEnabled)
            {
                // A new expense (ID 0) opens the receipt control in Enter mode, and an existing
                // one in Tag mode.
                receiptInput = new ReceiptInput(this, (expense?.ID ?? 0) == 0 ? WalletActionType.Enter : WalletActionType.Tag, true);
                receiptInput.expense = expense;
                receiptInput.receipts = expense.ReceiptList;
                // Both receipt callbacks store the list on whatever `expense` the field holds at
                // call time and flag the parent for refresh.
                receiptInput.addReceiptToExpenseCallback = delegate (List<ReceiptEntity> list, long expenseId, long reportId)
                {
                    expense.ReceiptList = list;
                    needUpdateParent = true;
                };
                receiptInput.delReceiptFromExpenseCallback = delegate (List<ReceiptEntity> list)
                {
                    expense.ReceiptList = list;
                    needUpdateParent = true;
                };
                layout.AddView(receiptInput);
                receiptInput.ShowReceipts();
            }

            // Picking a date writes it straight into the expense. No recalculation is needed.
            dateIncurredInput = new InputItemDatePicker(this, SupportFragmentManager, Resource.String.m_159, false, false, ValidateType.Date, null, null,
            delegate (DateTime datetime)
            {
                expense.DateIncurred = datetime;
            });
            dateIncurredInput.SetValue(expense.DateIncurred); //Date
            layout.AddView(dateIncurredInput);

            // Tapping the field opens the category picker with the serialized expense and the
            // current category ID, or 0 when there is none. The form is only reshaped when that
            // picker returns.
            categoryInput = new InputItemSelect(this, Resource.String.m_102, true, false, "", ValidateType.Select, delegate { }, null, delegate
            {
                var intent = new Intent(this, typeof(SelectCategoryPage));
                intent.PutExtra(KEY_Expense, JsonConvert.SerializeObject(expense));
                intent.PutExtra(KEY_SelectedID, expense.Category != null ? expense.Category.ID : 0);
                this.StartActivityForResult(intent, REQUEST_SelectCategoryPage);
            }, Resource.String.m_139, InputType.Empty); //Category
            layout.AddView(categoryInput);

            // Toggling the billable source switch sets the GL code switch to the opposite state,
            // and the GL code input below does the reverse. The two switches therefore stay
            // opposed.
            billableSourceInput = new InputItemSwitchWithSelect(this, Resource.String.m_074, false, true, "", false, ValidateType.Select, null, delegate
            {
                var intent = new Intent(this, typeof(SelectBillableSourcePage));
                intent.PutExtra(KEY_Expense, JsonConvert.SerializeObject(expense));
                intent.PutExtra(KEY_SelectedID, expense.BillableSourceID);
                this.StartActivityForResult(intent, REQUEST_SelectBillableSourcePage);
            }, delegate
            {
                glCodeInput.SetValue(!billableSourceInput.GetSwitchValue(), expense.GetGLCodeIDs(), expense.GetGLCodeString(), false);
            });
            layout.AddView(billableSourceInput);

            glCodeInput = new InputItemSwitchWithSelect(this, Resource.String.m_132, false, true, "", false, ValidateType.GLCode, null, delegate
            {
                var intent = new Intent(this, typeof(SelectGLSegmentPage));
                intent.PutExtra(KEY_Expense, JsonConvert.SerializeObject(expense));
                this.StartActivityForResult(intent, REQUEST_SelectGLSegmentPage);
            }, delegate
            {
                billableSourceInput.SetValue(!glCodeInput.GetSwitchValue(), expense.BillableSourceID.ToString(), expense.BillableSourceTitle, false);
            });
            layout.AddView(glCodeInput);

            projectInput = new InputItemSelect(this, Resource.String.m_187, false, true, "", ValidateType.Select, null, null, delegate
            {
                var intent = new Intent(this, typeof(SelectProjectPage));
                intent.PutExtra(KEY_Expense, JsonConvert.SerializeObject(expense));
                this.StartActivityForResult(intent, REQUEST_SelectProjectPage);
            });
            layout.AddView(projectInput);

            // The switch value is copied into `PersonalExpense` on each change.
            // `SetupFormByCategory` may later override it from the category default.
            personalExpenseInput = new InputItemSwitch(this, Resource.String.m_182, true, true, false, ValidateType.Null, null, delegate
            {
                expense.PersonalExpense = personalExpenseInput.GetValue();
            });
            layout.AddView(personalExpenseInput);

            // Description and notes copy their text into the expense on every text change, not
            // only when editing ends.
            descInput = new InputItemTextField(this, Resource.String.m_123, false, true, "", ValidateType.EmptyText, null, SetActiveItem, true,
            delegate //TextChangedAction
            {
                expense.Description = descInput.GetValue();
            }, true, 1);
            layout.AddView(descInput);

            notesInput = new InputItemTextField(this, Resource.String.m_170, false, true, "", ValidateType.EmptyText, null, SetActiveItem, true,
            delegate //TextChangedAction
            {
                expense.Notes = notesInput.GetValue();
            }, true, 1);
            layout.AddView(notesInput);

            // Each numeric input writes its value and recalculates. It passes `SetActiveItem` so
            // that focusing it marks its `InputType` as the one being changed.
            unitsInput = new InputItemNumber(this, Resource.String.m_268, false, true, 0, "", ValidateType.Number, null, SetActiveItem, InputType.Units,
                delegate (decimal value)
                {
                    expense.Units = value;
                    CalculateForm(false, false);
                }, true);
            layout.AddView(unitsInput);

            costPerUnitInput = new InputItemCurrency(this, Resource.String.m_138, false, true, 0, "", ValidateType.Number, null, SetActiveItem, true, false, null, InputType.CostPerUnit,
                delegate (decimal value)
                {
                    expense.CostPerUnit = value;
                    CalculateForm(false, false);
                }, true);
            layout.AddView(costPerUnitInput);

            // There is no tap action, and its `InputType` is `ExchangeRate`. Focusing it therefore
            // replaces the exchange rate input's entry in `inputItemList`, and `CalculateForm`
            // treats it the same way.
            currencyInput = new InputItemSelect(this, Resource.String.m_142, false, true, "", ValidateType.Select, null, SetActiveItem, null, 0, InputType.ExchangeRate);
            layout.AddView(currencyInput);

            exchangeRateInput = new InputItemNumber(this, Resource.String.m_167, false, true, 0, "", ValidateType.Number, null, SetActiveItem, InputType.ExchangeRate,
                delegate (decimal value)
                {
                    expense.ExchangeRate = value;
                    CalculateForm(false, false);
                }, true);
            layout.AddView(exchangeRateInput);

            // Taxes are not typed here. Tapping opens the taxes picker with the expense and the
            // loaded tax list, each as JSON, and the returned expense is applied in
            // `OnActivityResult`.
            taxesInput = new InputItemCurrency(this, Resource.String.m_207, false, true, 0, "", ValidateType.Number, null, SetActiveItem, true, false, delegate
            {
                var intent = new Intent(this, typeof(SelectTaxesPage));
                intent.PutExtra(KEY_Expense, JsonConvert.SerializeObject(expense));
                intent.PutStringArrayListExtra(KEY_TaxList, taxList?.Select(s => JsonConvert.SerializeObject(s)).ToList());
                this.StartActivityForResult(intent, REQUEST_SelectTaxesPage);
            }, InputType.Taxes, null, true);
            layout.AddView(taxesInput);

            // Setting `ReceiptTotalChanged` makes later `CalculateForm` calls take the totals
            // branch, so amounts then drive units and cost per unit.
            receiptTotalInput = new InputItemCurrency(this, Resource.String.m_222, false, true, 0, "", ValidateType.Number, null, SetActiveItem, false, true, null, InputType.ReceiptTotal,
                delegate (decimal value)
                {
                    expense.ReceiptTotal = value;
                    expense.ReceiptTotalChanged = true;
                    CalculateForm(false, false);
                }, true);
            layout.AddView(receiptTotalInput);

            // `TotalChanged` has the same effect as `ReceiptTotalChanged`: from then on the totals
            // branch of `CalculateForm` is used.
            totalInput = new InputItemCurrency(this, Resource.String.m_246, false, true, 0, "", ValidateType.Number, null, SetActiveItem, false, true, null, InputType.Total,
                delegate (decimal value)
                {
                    expense.Total = value;
                    expense.TotalChanged = true;
                    CalculateForm(false, false);
                }, true);
            layout.AddView(totalInput);

            // The slider value is a fraction of `ExpenseTotal`. For example, 0.25 of 200 makes the
            // split total 50.
            changeByPrecentInput = new InputItemSlider(this, Resource.String.m_133, false, false, 0, ValidateType.Null, null, SetActiveItem,
                delegate (float value)
                {
                    expense.ChangeByPercent = value;
                    CalculateForm(false, false);
                }, InputType.ChangeByPercent);
            layout.AddView(changeByPrecentInput);
            
            // Shows what is left of the parent amount after this split. `CalculateForm` fills it
            // and `SaveExpense` refuses to save when it is negative.
            expenseRemainingInput = new InputItemLabel(this, Resource.String.form_expense_remaining, false, false, "", ValidateType.EmptyText);
            layout.AddView(expenseRemainingInput);

            layout.AddView(ViewItem.GenerateItem(this, "", "", 1));

            // The real split data replaces the placeholders once the controller answers.
            LoadSplit(expense.ID);
        }

        #region IMenu
        /// <summary>
        /// Both toolbar items get generated IDs, and `OnOptionsItemSelected` matches against those
        /// stored items.
        /// </summary>
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            base.OnCreateOptionsMenu(menu);

            btnSave = menu.Add(0, View.GenerateViewId(), 0, Resource.String.m_242);
            btnSave.SetIcon(Resource.Drawable.c027);
            btnSave.SetShowAsAction(ShowAsAction.Always);
            SetEnabledAndAlpha(btnSave, true);

            btnMenu = menu.Add(0, View.GenerateViewId(), 1, Resource.String.m_162);
            btnMenu.SetIcon(Resource.Drawable.c02a);
            btnMenu.SetShowAsAction(ShowAsAction.Always);

            menuList.ShowBadgeOnBar(btnMenu);

            return true;
        }

        /// <summary>
        /// The toolbar Save runs the same click action as the menu button, so the mandatory-field
        /// check applies to both. Home asks to save or discard only when `IsChanged` reports edits.
        /// </summary>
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
                if (IsChanged())
                {
                    Popup.Alert2(Resource.String.m_205,
                        Popup.AlertAction(Resource.String.m_242, delegate { btnSaveExpense.ClickAction(); }), //Save
                        Popup.AlertAction(Resource.String.m_039, delegate { Finish(); }) //Discard
                    );
                }
                else
                {
                    Finish();
                }
            }

            return true;
        }
        #endregion

        /// <summary>
        /// This is `async void` because the category branch awaits a fetch. Each branch requires an
        /// OK result and data; `base` runs after whichever branch matched.
        /// </summary>
        protected override async void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            if (requestCode == REQUEST_CommentPage && resultCode == Result.Ok && data != null)
            {
                var num = data.GetIntExtra(KEY_Num, 0);
                commentList = JsonConvert.DeserializeObject<List<CommentEntity>>(data.GetStringExtra(KEY_CommentList));
                menuList.GetBtn("btnComment").SetBadge(num);

                menuList.ShowBadgeOnBar(btnMenu);
                needUpdateParent = true;
            }
            else if (requestCode == REQUEST_SelectCategoryPage && resultCode == Result.Ok && data != null)
            {
                // The picker's title is shown at once. The full category is then fetched and given
                // the picker's title back before comparing.
                var new_category = JsonConvert.DeserializeObject<CategoryEntity>(data.GetStringExtra(KEY_Category) ?? "");
                categoryInput.SetValue(new_category.ID.ToString(), new_category.CategoryTitle, false);
                var categoryTitle = new_category.CategoryTitle;
                new_category = await expenseController.GetCategory(new_category.ID, new Loading(this));
                new_category.CategoryTitle = categoryTitle;

                // When the category differs, the GL codes are cleared. That empty list makes
                // `SetupFormByCategory` fetch segments for the new category, and `categoryChanged`
                // true is passed on to tax calculation.
                if (expense.Category != new_category)
                {
                    expense.GLCodeList?.Clear();
                    expense.Category = new_category;
                    expense.CategoryID = new_category.ID;
                    expense.CategoryTitle = new_category.CategoryTitle;
                    SetupFormByCategory(false, true);
                }
            }
            else if (requestCode == REQUEST_SelectGLSegmentPage && resultCode == Result.Ok && data != null)
            {
                // The GL page returns a whole expense, which replaces the field. Only the switch
                // state is kept from the current input.
                var new_expense = JsonConvert.DeserializeObject<ExpenseEntity>(data.GetStringExtra(KEY_Expense) ?? "");
                expense = new_expense;
                glCodeInput.SetValue(glCodeInput.GetSwitchValue(), expense.GetGLCodeIDs(), expense.GetGLCodeString(), false);
            }
            else if (requestCode == REQUEST_SelectProjectPage && resultCode == Result.Ok && data != null)
            {
                var new_project = JsonConvert.DeserializeObject<ProjectEntity>(data.GetStringExtra(KEY_Project) ?? "");
                expense.Project = new_project;
                expense.ProjectNumberID = new_project.ID;
                expense.ProjectNumberTitle = new_project.ProjectNumberTitle;
                projectInput.SetValue(new_project.ID.ToString(), new_project.ProjectNumberTitle, false);
            }
            else if (requestCode == REQUEST_SelectCurrencyPage && resultCode == Result.Ok && data != null)
            {
            }
            else if (requestCode == REQUEST_SelectTaxesPage && resultCode == Result.Ok && data != null)
            {
                // The taxes page also returns a whole expense. `TaxesTotal` is rebuilt as the sum
                // of the line values; for example, 5 and 2.5 give 7.5.
                var new_expense = JsonConvert.DeserializeObject<ExpenseEntity>(data.GetStringExtra(KEY_Expense) ?? "");
                var validated = data.GetBooleanExtra(KEY_Validated, false);

                expense = new_expense;
                expense.TaxesTotal = 0;
                foreach (var item in expense.TaxList)
                {
                    expense.TaxesTotal += item.Value;
                }
                // The input is flagged as changed only when the new sum differs from the total
                // first loaded.
                taxesInput.changed = initTaxesTotal != expense.TaxesTotal;
                taxesInput.SetValue(expense.TaxesTotal, expense.ExpenseCountryCode, validated);
                CalculateForm(false, false);
            }
            else if (requestCode == REQUEST_SelectBillableSourcePage && resultCode == Result.Ok && data != null)
            {
                // The switch state is kept and only the chosen source ID and title change.
                var new_billableSource = JsonConvert.DeserializeObject<BillableSourceEntity>(data.GetStringExtra(KEY_BillableSource) ?? "");

                billableSourceInput.SetValue(billableSourceInput.GetSwitchValue(), new_billableSource.ID.ToString(), new_billableSource.BillableSourceTitle, false);
                expense.BillableSourceID = new_billableSource.ID;
                expense.BillableSourceTitle = new_billableSource.BillableSourceTitle;
            }
            else if (requestCode == REQUEST_ReceiptWalletPage && resultCode == Result.Ok && data != null)
            {
                // Wallet receipts arrive as JSON strings. They are handed to the receipt control
                // when one exists.
                var receiptList = data.GetStringArrayListExtra(KEY_ReceiptList)?.Select(s => JsonConvert.DeserializeObject<ReceiptEntity>(s)).ToList();
                receiptInput?.ReceiptWalletCallback(receiptList);
            }

            base.OnActivityResult(requestCode, resultCode, data);
        }

        /// <summary>
        /// Sets an OK result carrying the refresh flag only when something changed. Otherwise the
        /// result is left as Android's default, canceled.
        /// </summary>
        public override void Finish()
        {
            if (needUpdateParent)
            {
                var intent = new Intent();
                intent.PutExtra(KEY_NeedUpdateParent, needUpdateParent);
                SetResult(Result.Ok, intent);
            }

            base.Finish();
        }

        /// <summary>
        /// The callback replaces `expense` and `taxList` and records the baseline tax total before
        /// any field is refreshed. The later steps read the new values.
        /// </summary>
        public void LoadSplit(long expenseId)
        {
            expenseController.LoadSplit(expenseId, parentId, delegate (ExpenseEntity e, List<TaxEntity> tList, List<PolicyEntity> pList)
            {
                expense = e;
                taxList = tList;
                initTaxesTotal = expense.TaxesTotal;

                // Policy list
                ShowPolicies(pList);

                // Date Incurred
                dateIncurredInput.SetValue(e.DateIncurred);

                // Category and currency text are set from the loaded entity even when no category
                // object came back.
                categoryInput.SetValue(e.CategoryID.ToString(), e.CategoryTitle);

                currencyInput.SetValue(e.CurrencyID.ToString(), $"{e.ExpenseCurrencyTitle} - {e.ExpenseCountryCode}");

                // Visibility, labels and calculations are applied only when a category object is
                // present. Otherwise the fields keep their placeholder state.
                if (expense.Category != null)
                {
                    SetupFormByCategory(true, false);
                }

                RefreshMenuList();

                // New comments show their count with extra badge flags; failing that, the total
                // comment count is shown. With neither, the badge is left as it was.
                if (expense.HasNewComments)
                    menuList.GetBtn("btnComment").SetBadge((int)expense.NewCommentCount, false, true);
                else if (expense.CommentCount > 0)
                    menuList.GetBtn("btnComment").SetBadge((int)expense.CommentCount);

                menuList.ShowBadgeOnBar(btnMenu);

            }, new Loading(this));
        }

        /// <summary>
        /// Delete is offered only for an expense that has been saved, meaning its ID is not 0.
        /// </summary>
        public override void RefreshMenuList()
        {
            menuList.GetBtn("btnDelExpense").Hidden = expense.ID == 0;
        }

        /// <summary>
        /// Acts only when editing starts (`ended` false). It moves the input's type to the end of
        /// `inputItemList`. For example, focusing Units, then Total, then Units again leaves
        /// [Total, Units], so Units counts as last changed.
        /// </summary>
        void SetActiveItem(View item, bool ended, InputItem inputItem)
        {
            if (ended == false)
            {
                bool found = false;
                for (var i = 0; i < inputItemList.Count; i++)
                {
                    if (inputItemList[i].inputType == inputItem.inputType)
                    {
                        inputItemList.RemoveAt(i);
                        inputItemList.Add(inputItem);
                        found = true;
                        break;
                    }
                }

                if (found == false)
                {
                    inputItemList.Add(inputItem);
                }
            }
        }

        /// <summary>
        /// Category label states follow one scheme: 0 hides or locks a field, and 2 makes it
        /// mandatory. This method is `async void`; it awaits the GL segment fetch, then either
        /// fetches currencies or runs `CalculateForm` directly, so the calculation sees settled
        /// currency data.
        /// </summary>
        async void SetupFormByCategory(bool init, bool categoryChanged)
        {
            var cat = expense.Category;

            billableSourceInput.Hidden = false;
            billableSourceInput.isMandatory = true;
            // The switch is on when a source is chosen (ID above 0) or the ID is -1.
            billableSourceInput.SetValue(expense.BillableSourceID > 0 || expense.BillableSourceID == -1, expense.BillableSourceID.ToString(), expense.BillableSourceTitle, init);

            // With state 0, the project is hidden when none is set. If one is set, it is shown
            // disabled so the existing value stays visible. Description and notes below follow the
            // same rule.
            projectInput.Hidden = cat.LabelProjectNumberState == 0 && expense.ProjectNumberID <= 0;
            projectInput.isMandatory = cat.LabelProjectNumberState == 2;
            projectInput.SetDisable(cat.LabelProjectNumberState == 0 && expense.ProjectNumberID > 0);
            projectInput.label.Text = !String.IsNullOrEmpty(cat.LabelProjectNumber) ? cat.LabelProjectNumber : projectInput.initLabelText;
            projectInput.SetValue(expense.ProjectNumberID.ToString(), expense.ProjectNumberTitle, init);

            personalExpenseInput.Hidden = cat.LabelPersonalExpenseState == 0;
            personalExpenseInput.isMandatory = cat.LabelPersonalExpenseState == 2;
            personalExpenseInput.SetDisable(cat.LabelPersonalExpenseState == 0);
            // `DefaultPersonalExpense` 0 forces false and 2 keeps the expense's own value. Any
            // other value forces true.
            personalExpenseInput.SetValue(cat.DefaultPersonalExpense == 0 ? false : (cat.DefaultPersonalExpense != 2 ? true : expense.PersonalExpense), init);

            descInput.Hidden = cat.LabelDescriptionState == 0 && string.IsNullOrEmpty(expense.Description);
            descInput.isMandatory = cat.LabelDescriptionState == 2;
            descInput.SetDisable(cat.LabelDescriptionState == 0 && !string.IsNullOrEmpty(expense.Description));
            descInput.label.Text = !String.IsNullOrEmpty(cat.LabelDescription) ? cat.LabelDescription : descInput.initLabelText;
            descInput.SetValue(expense.Description, init);

            notesInput.Hidden = cat.LabelNotesState == 0 && string.IsNullOrEmpty(expense.Notes);
            notesInput.isMandatory = cat.LabelNotesState == 2;
            notesInput.SetDisable(cat.LabelNotesState == 0 && !string.IsNullOrEmpty(expense.Notes));
            notesInput.label.Text = !String.IsNullOrEmpty(cat.LabelNotes) ? cat.LabelNotes : notesInput.initLabelText;
            notesInput.SetValue(expense.Notes, init);

            unitsInput.Hidden = cat.LabelUnitsState == 0;
            unitsInput.isMandatory = cat.LabelUnitsState == 2;
            unitsInput.SetDisable(cat.LabelUnitsState == 0 || expense.LockUnits == true);
            unitsInput.label.Text = !String.IsNullOrEmpty(cat.LabelUnits) ? cat.LabelUnits : unitsInput.initLabelText;
            unitsInput.SetValue(expense.Units);

            // With state 0, cost per unit is hidden unless the category has a default. A positive
            // default is written into the expense and shown disabled.
            costPerUnitInput.Hidden = cat.LabelCostPerUnitState == 0 && cat.DefaultCostPerUnit == 0;
            costPerUnitInput.isMandatory = cat.LabelCostPerUnitState == 2;
            costPerUnitInput.SetDisable(cat.LabelCostPerUnitState == 0 || expense.LockCPU == true);
            costPerUnitInput.label.Text = !String.IsNullOrEmpty(cat.LabelCostPerUnit) ? cat.LabelCostPerUnit : costPerUnitInput.initLabelText;
            if (cat.LabelCostPerUnitState == 0 && cat.DefaultCostPerUnit > 0)
                expense.CostPerUnit = cat.DefaultCostPerUnit;
            costPerUnitInput.SetValue(expense.CostPerUnit, expense.ExpenseCountryCode, true);

            currencyInput.Hidden = cat.LabelCurrencyState == 0;
            currencyInput.isMandatory = cat.LabelCurrencyState == 2;
            currencyInput.SetDisable(cat.LabelCurrencyState == 0);
            currencyInput.label.Text = !String.IsNullOrEmpty(cat.LabelCurrency) ? cat.LabelCurrency : currencyInput.initLabelText;

            exchangeRateInput.Hidden = cat.LabelExchangeRateState == 0;
            exchangeRateInput.isMandatory = cat.LabelExchangeRateState == 2;
            exchangeRateInput.SetDisable(cat.LabelExchangeRateState == 0 || expense.LockExchange == true);
            exchangeRateInput.label.Text = !String.IsNullOrEmpty(cat.LabelExchangeRate) ? cat.LabelExchangeRate : exchangeRateInput.initLabelText;
            exchangeRateInput.SetValue(expense.ExchangeRate);

            // Taxes are hidden when the expense has no tax lines.
            taxesInput.Hidden = expense.TaxList == null || expense.TaxList.Count == 0;

            receiptTotalInput.Hidden = false;
            receiptTotalInput.isMandatory = cat.LabelReceiptTotalState == 2;
            receiptTotalInput.SetDisable(cat.LabelReceiptTotalState == 0 || expense.LockReceiptTotal == true);
            receiptTotalInput.label.Text = !String.IsNullOrEmpty(cat.LabelReceiptTotal) ? cat.LabelReceiptTotal : receiptTotalInput.initLabelText;
            receiptTotalInput.SetValue(expense.ReceiptTotal, expense.ExpenseCountryCode, true);

            totalInput.Hidden = false;
            totalInput.isMandatory = cat.LabelTotalState == 2;
            totalInput.SetDisable(cat.LabelTotalState == 0 || expense.LockTotal == true);
            totalInput.label.Text = !String.IsNullOrEmpty(cat.LabelTotal) ? cat.LabelTotal : totalInput.initLabelText;
            // Total is shown in the user's currency code, while cost per unit, taxes and receipt
            // total use the expense currency code.
            totalInput.SetValue(expense.Total, expense.ExpenseUserCountryCode, true);

            expenseRemainingInput.Hidden = false;
            expenseRemainingInput.isMandatory = false;

            glCodeInput.Hidden = false;
            // An empty GL list is fetched for the expense. The field is mandatory only if segments
            // come back. In both paths the GL switch is on only when no billable source is set (ID
            // 0).
            if (expense.GLCodeList == null || expense.GLCodeList.Count == 0)
            {
                glCodeInput.SetValue(false, expense.GetGLCodeIDs(), expense.GetGLCodeString(), false);

                expense.GLCodeList = await expenseController.GetGLSegmentList(expense, null);
                glCodeInput.Hidden = false;
                glCodeInput.isMandatory = expense?.GLCodeList?.Count() > 0;
                glCodeInput.SetValue(expense.BillableSourceID == 0, expense.GetGLCodeIDs(), expense.GetGLCodeString(), init);
            }
            else
            {
                glCodeInput.Hidden = false;
                glCodeInput.isMandatory = true;
                glCodeInput.SetValue(expense.BillableSourceID == 0, expense.GetGLCodeIDs(), expense.GetGLCodeString(), init);
            }

            // Currencies are fetched only the first time. That callback also sets the user
            // currency, the default expense currency and the exchange rate before calculating.
            if (currencyList == null || currencyList.Count == 0)
            {
                expenseController.GetCurrencies(expense.AuthorID, delegate (List<CurrencyEntity> list, CurrencyEntity userCurrency)
                {
                    currencyList = list;

                    // user`s Currency
                    expense.UserCurrency = userCurrency;
                    expense.UserCurrencyID = expense.UserCurrency.DefaultCurrencyID;
                    expense.ExpenseUserCountryCode = expense.UserCurrency.CountryLetterCode;
                    expense.ExpenseUserCurrencyTitle = expense.UserCurrency.CurrencyTitle;
                    // An expense without a currency takes the user's default currency.
                    if (expense.CurrencyID == 0)
                        expense.CurrencyID = expense.UserCurrencyID;
                    if (expense.CurrencyID == expense.UserCurrencyID)
                    {
                        expense.ExpenseCountryCode = expense.UserCurrency.CountryLetterCode;
                        expense.ExpenseCurrencyTitle = expense.UserCurrency.CurrencyTitle;
                    }

                    if (expense.ExpenseCurrency == null)
                    {
                        // Looks up the entry whose ID matches `CurrencyID` in the fetched list.
                        expense.ExpenseCurrency = currencyList.Where(w => w.ID == expense.CurrencyID).First();
                    }

                    // The exchange rate is shown only for a foreign currency. The same currency
                    // forces the rate to 1.
                    if (expense.CurrencyID != expense.UserCurrencyID)
                    {
                        exchangeRateInput.Hidden = false;
                    }
                    else
                    {
                        expense.ExchangeRate = 1;
                        exchangeRateInput.Hidden = true;
                    }

                    // Amount fields are redrawn now that the currency codes are known, and then
                    // the totals are recalculated.
                    costPerUnitInput.SetValue(expense.CostPerUnit, expense.ExpenseCountryCode, true);
                    currencyInput.SetValue(expense.CurrencyID.ToString(), expense.ExpenseCurrencyTitle + " - " + expense.ExpenseCountryCode, init);
                    exchangeRateInput.SetValue(expense.ExchangeRate);
                    taxesInput.SetValue(expense.TaxesTotal, expense.ExpenseCountryCode, true);
                    receiptTotalInput.SetValue(expense.ReceiptTotal, expense.ExpenseCountryCode, true);
                    totalInput.SetValue(expense.Total, expense.ExpenseUserCountryCode, true);

                    CalculateForm(init, categoryChanged);
                });
            }
            else
            {
                CalculateForm(init, categoryChanged);
            }
        }

        // re-calculates Units or CPU after Taxes changed
        void CalculateFormPartial2()
        {
            // Both values must be nonzero. For example, ReceiptTotal 110, TaxesTotal 10 and Units
            // 4 with `keepUOrCPU` 1 give CostPerUnit 25. With `keepUOrCPU` 2 and CostPerUnit 20,
            // Units becomes 5.
            if (expense.Units != 0 && expense.CostPerUnit != 0)
            {
                if (keepUOrCPU == 1)
                {
                    expense.CostPerUnit = (expense.ReceiptTotal - expense.TaxesTotal) / expense.Units;
                }
                else if (keepUOrCPU == 2)
                {
                    expense.Units = (expense.ReceiptTotal - expense.TaxesTotal) / expense.CostPerUnit;
                }
            }
        }

        /// <summary>
        /// Picks the last changed field and, from it, which values to derive. The branches are: the
        /// percent slider; edited or locked totals; taxes alone; and otherwise forward from units
        /// times cost per unit. It then rounds and redraws every field except the one being edited,
        /// so the user's own input is not overwritten while typing.
        /// </summary>
        void CalculateForm(bool init, bool categoryChanged)
        {
            // `InputType.Empty` entries, such as the category input, are ignored. With nothing
            // else focused the result is `Empty`, which leads to the forward calculation.
            var list = inputItemList.Where(w => w.inputType != InputType.Empty);
            var lastChangingIdx = list.Count() == 0 ? InputType.Empty : list.Last().inputType;

            // Total is the chosen fraction of `ExpenseTotal`, and ReceiptTotal is Total divided by
            // the rate. For example, 200 × 0.25 = 50, and at rate 1.25 the receipt total is 40. A
            // rate of 0 keeps the old receipt total.
            if (lastChangingIdx == InputType.ChangeByPercent)
            {
                expense.Total = Currency.Round(expense.ExpenseTotal * (decimal)expense.ChangeByPercent, 2);
                expense.ReceiptTotal = expense.ExchangeRate != 0 ? Currency.Round(expense.Total / expense.ExchangeRate, 2) : expense.ReceiptTotal;
                expense.TotalChanged = true;
                expense.TaxesTotal = 0;

                // if the number of taxes has changed, recalculate taxes from Expense.Total 
                if (expense.TaxList?.Count != taxList?.Count)
                {
                    expense.TaxList.ForEach(t => t.ManualChanged = false);
                    expense = expenseController.CalculateTaxes(expense, taxList, init: init, categoryChanged: categoryChanged);
                }
                else
                {
                    // else, recalculate taxes from ExpenseTaxTotal 
                    foreach (var item in expense.TaxList)
                    {
                        item.Value = Currency.Round(item.ExpenseTaxTotal * (decimal)expense.ChangeByPercent, 2);
                        item.ManualChanged = false;
                        expense.TaxesTotal += item.Value;
                    }
                }

                // Avoids dividing by zero. A missing cost per unit becomes 1, and missing units
                // become the net amount. For example, (40 − 4) / 1 = 36 units, with `keepUOrCPU`
                // set to 2.
                if (expense.CostPerUnit == 0)
                {
                    expense.CostPerUnit = 1;
                    keepUOrCPU = 1;
                }
                if (expense.Units == 0)
                {
                    expense.Units = (expense.ReceiptTotal - expense.TaxesTotal) / expense.CostPerUnit;
                    keepUOrCPU = 2;
                }

                CalculateFormPartial2();
            }
            else if (expense.TotalChanged || expense.ReceiptTotalChanged || expense.LockTotal 
                         || expense.LockReceiptTotal)
            {
                // Units is held. If the category locks cost per unit (state 0) and it has a value,
                // the totals are rebuilt forward. For example, 3 × 0.50 = 1.50 net plus 0.20 tax
                // gives 1.70, or 3.40 at rate 2. Otherwise cost per unit is the net divided by
                // units, or the whole net when units are 0.
                if (lastChangingIdx == InputType.Units)
                {
                    keepUOrCPU = 1;
                    if (expense.Category?.LabelCostPerUnitState == 0 
                            && expense.CostPerUnit != 0)
                    {
                        expense.ReceiptNetTotal = Currency.Round(expense.Units * expense.CostPerUnit, 2);
                        expense.ReceiptTotal = expense.ReceiptNetTotal + expense.TaxesTotal;
                        expense.Total = Currency.Round((expense.ReceiptTotal) * expense.ExchangeRate, 2);
                        expense.ChangeByPercent = expense.ExpenseTotal > 0 ? (float)(expense.Total / expense.ExpenseTotal) : 0;
                    }
                    else if (expense.Units != 0)
                    {
                        expense.CostPerUnit = (expense.ReceiptTotal - expense.TaxesTotal) / expense.Units;
                    }
                    else
                    {
                        expense.CostPerUnit = (expense.ReceiptTotal - expense.TaxesTotal);
                    }
                }
                else if (lastChangingIdx == InputType.CostPerUnit)
                {
                    keepUOrCPU = 2;

                    if (expense.CostPerUnit != 0)
                    {
                        expense.Units = (expense.ReceiptTotal - expense.TaxesTotal) / expense.CostPerUnit;
                    }
                    else
                    {
                        expense.Units = (expense.ReceiptTotal - expense.TaxesTotal);
                    }
                }
                else if (lastChangingIdx == InputType.Taxes)
                {
                    if (expense.CostPerUnit == 0)
                    {
                        expense.CostPerUnit = 1;
                    }

                    CalculateFormPartial2();
                }
                else if (lastChangingIdx == InputType.ExchangeRate)
                {
                    expense.Total = Currency.Round(expense.ReceiptTotal * expense.ExchangeRate, 2);
                }
                else if (lastChangingIdx == InputType.ReceiptTotal)
                {
                    expense.Total = Currency.Round(expense.ReceiptTotal * expense.ExchangeRate, 2);

                    expense = expenseController.CalculateTaxes(expense, taxList, init: init, categoryChanged: categoryChanged);

                    if (expense.Category?.LabelCostPerUnitState == 0 && expense.CostPerUnit != 0)
                    {
                        expense.Units = (expense.ReceiptTotal - expense.TaxesTotal) / expense.CostPerUnit;
                    }
                    else if ((expense.Category?.LabelUnitsState ?? 0) != 0 && expense.Units != 0 && keepUOrCPU != 2)
                    {
                        expense.CostPerUnit = (expense.ReceiptTotal - expense.TaxesTotal) / expense.Units;
                    }
                    else
                    {
                        CalculateFormPartial2();

                        if (expense.Units != 0 && expense.CostPerUnit == 0)
                        {
                            expense.CostPerUnit = (expense.ReceiptTotal - expense.TaxesTotal) / expense.Units;
                            keepUOrCPU = 1;
                        }
                        if (expense.CostPerUnit == 0)
                        {
                            expense.CostPerUnit = 1;
                        }
                        if (expense.Units == 0)
                        {
                            expense.Units = (expense.ReceiptTotal - expense.TaxesTotal) / expense.CostPerUnit;
                            keepUOrCPU = 2;
                        }
                    }

                    // The slider is kept in step with the new total as a fraction of
                    // `ExpenseTotal`, or 0 when that total is not positive.
                    expense.ChangeByPercent = expense.ExpenseTotal > 0 ? (float)(expense.Total / expense.ExpenseTotal) : 0;
                }
                else if (lastChangingIdx == InputType.Total)
                {
                    // This division is not rounded here; the rounding at the end of the method
                    // applies it for display. If ExchangeRate is 0, ReceiptTotal keeps its previous value.
                    expense.ReceiptTotal = expense.ExchangeRate != 0 ? expense.Total / expense.ExchangeRate : expense.ReceiptTotal;

                    // After the receipt total is taken from Total, the steps mirror the
                    // receipt-total case.
                    expense = expenseController.CalculateTaxes(expense, taxList, init: init, categoryChanged: categoryChanged);

                    if (expense.Category?.LabelCostPerUnitState == 0 && expense.CostPerUnit != 0)
                    {
                        expense.Units = (expense.ReceiptTotal - expense.TaxesTotal) / expense.CostPerUnit;
                    }
                    else if ((expense.Category?.LabelUnitsState ?? 0) != 0 && expense.Units != 0 && keepUOrCPU != 2)
                    {
                        expense.CostPerUnit = (expense.ReceiptTotal - expense.TaxesTotal) / expense.Units;
                    }
                    else
                    {
                        CalculateFormPartial2();

                        if (expense.Units != 0 && expense.CostPerUnit == 0)
                        {
                            expense.CostPerUnit = (expense.ReceiptTotal - expense.TaxesTotal) / expense.Units;
                            keepUOrCPU = 1;
                        }
                        if (expense.CostPerUnit == 0)
                        {
                            expense.CostPerUnit = 1;
                        }
                        if (expense.Units == 0)
                        {
                            expense.Units = (expense.ReceiptTotal - expense.TaxesTotal) / expense.CostPerUnit;
                            keepUOrCPU = 2;
                        }
                    }

                    expense.ChangeByPercent = expense.ExpenseTotal > 0 ? (float)(expense.Total / expense.ExpenseTotal) : 0;

                }
                else
                {
                    if (expense.CostPerUnit == 0)
                    {
                        expense.CostPerUnit = 1;
                    }
                    if (expense.Units == 0)
                    {
                        expense.Units = (expense.ReceiptTotal - expense.TaxesTotal) / expense.CostPerUnit;
                    }
                }
            }
            else if (lastChangingIdx == InputType.Taxes)
            {
                if (expense.TaxList?.Count(w => w.Checked && w.TaxRate > 0) == expense.TaxList?.Count())
                {
                    decimal taxSum = 0.0m;
                    expense.TaxesTotal = 0;
                    foreach (var item in expense.TaxList)
                    {
                        taxSum += item.TaxRate;
                        expense.TaxesTotal += item.Value;
                    }
                    expense.ReceiptTotal = Currency.Round(expense.TaxesTotal * (1.0m + taxSum) / taxSum, 2);
                    expense.ReceiptNetTotal = expense.ReceiptTotal - expense.TaxesTotal;
                    expense.Total = Currency.Round(expense.ReceiptTotal * expense.ExchangeRate, 2);
                    // With no units and no cost, the whole net becomes one unit. Otherwise units
                    // are the net divided by cost per unit, or 1 when the cost is 0.
                    if (expense.CostPerUnit == 0 && expense.Units == 0)
                    {
                        expense.Units = 1;
                        expense.CostPerUnit = expense.ReceiptNetTotal;
                    }
                    else
                    {
                        expense.Units = expense.ReceiptNetTotal / (expense.CostPerUnit == 0 ? expense.ReceiptNetTotal : expense.CostPerUnit);
                    }

                    expense.ChangeByPercent = expense.ExpenseTotal > 0 ? (float)(expense.Total / expense.ExpenseTotal) : 0;
                }
                else
                {
                    CalculateFormPartial2();
                }
            }
            else
            {
                expense.ReceiptTotal = Currency.Round(expense.Units * expense.CostPerUnit, 2) + expense.TaxesTotal;
                expense.Total = Currency.Round((expense.ReceiptTotal) * expense.ExchangeRate, 2);
                expense.ChangeByPercent = expense.ExpenseTotal > 0 ? (float)(expense.Total / expense.ExpenseTotal) : 0;
            }

            // On the first calculation after loading, the slider always reflects the loaded total.
            if (init)
            {
                expense.ChangeByPercent = expense.ExpenseTotal > 0 ? (float)(expense.Total / expense.ExpenseTotal) : 0;
            }

            // Units and cost per unit keep 5 decimals, while money amounts are rounded to 2.
            if (lastChangingIdx != InputType.Units)
            {
                expense.Units = Currency.Round(expense.Units, 5);
                unitsInput.SetValue(expense.Units);
            }

            if (lastChangingIdx != InputType.CostPerUnit)
            {
                expense.CostPerUnit = Currency.Round(expense.CostPerUnit, 5);
                costPerUnitInput.SetValue(expense.CostPerUnit, expense.ExpenseCountryCode, true);
            }

            if (lastChangingIdx != InputType.ExchangeRate)
            {
                exchangeRateInput.SetValue(expense.ExchangeRate);
            }
            if (lastChangingIdx != InputType.Taxes)
            {
                expense.TaxesTotal = Currency.Round(expense.TaxesTotal, 2);
                taxesInput.SetValue(expense.TaxesTotal, expense.ExpenseCountryCode, true);
            }
            if (lastChangingIdx != InputType.ReceiptTotal)
            {
                expense.ReceiptTotal = Currency.Round(expense.ReceiptTotal, 2);
                receiptTotalInput.SetValue(expense.ReceiptTotal, expense.ExpenseCountryCode, true);
            }
            if (lastChangingIdx != InputType.Total)
            {
                expense.Total = Currency.Round(expense.Total, 2);
                totalInput.SetValue(expense.Total, expense.ExpenseUserCountryCode, true);
            }
            // The slider is redrawn only when the user is not dragging it.
            if (lastChangingIdx != InputType.ChangeByPercent)
            {
                changeByPrecentInput.SetValue(expense.ChangeByPercent, init);
            }

            // For example, an original remaining of 500 less a total of 132 leaves 368.
            expense.ExpenseRemaining = expense.ExpenseRemainingOriginal - expense.Total;
            expenseRemainingInput.SetValue(Currency.GetCurrencyString(expense.ExpenseRemaining, expense.ExpenseUserCountryCode));
        }

        /// <summary>
        /// A negative remaining amount stops the save before any request is made. `ignorePolicies`
        /// true is used for the retry after a policy warning. When `submitExpenseCallback` is
        /// given, it receives the saved list instead of the page finishing.
        /// </summary>
        void SaveExpense(bool ignorePolicies = false, Action<List<ExpenseEntity>> submitExpenseCallback=null)
        {
            // Each retry action is created once, when its alert is first built, and reused by
            // later alerts from the same call.
            Action ac_saveExpense = null;
            Action ac_submitExpense = null;

            if (expense.ExpenseRemaining < 0)
            {
                Popup.Alert(Lang.Text("split_over_remaining"));//"Expense amount is more than the total amount left in the Report."
                return;
            }

            // The callback gets the saved expenses and any policy violations. An empty or null
            // violation list counts as success.
            expenseController.SaveSplit(expense, ignorePolicies, async delegate (List<ExpenseEntity> expenseList, List<PolicyEntity> policyList)
            {
                if (policyList == null || policyList.Count == 0)
                {
                    if (commentList != null && commentList.Count > 0)
                    {
                        // Comment save
                        foreach (var comment in commentList.Where(w => w.NeedSave).ToList())
                        {
                            var result = await expenseController.AddComment(expenseList[0].ID, comment.Comment, false);
                        }
                    }

                    if(submitExpenseCallback == null)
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
                    // show policy violation warning
                    ShowPolicies(policyList);
                    // The violations are shown as a label at the top of the form, and the view
                    // scrolls up so it is visible.
                    scrollView.ScrollTo(0, 0);
                    
                    if (submitExpenseCallback == null)
                    {
                        // The message uses the count form unless there is exactly one violation.
                        // Choosing save retries with policies ignored.
                        Popup.Alert2(policyList.Count != 1 ? Lang.Text("m_278", policyList.Count.ToString()) : Lang.Text("m_279"), //Expense Policy Violations Warning
                        Popup.AlertAction(Lang.Text("m_242"), ac_saveExpense ?? (ac_saveExpense = delegate { SaveExpense(true); })), //Expense Save
                        Popup.AlertAction(Lang.Text("m_240"), delegate { }, SharedCode.Colour.Red), //Go Back
                        title: Lang.Text("m_206"));
                    }
                    else
                    {
                        // Same warning for the submit path. The retry also passes the callback on.
                        Popup.Alert2(policyList.Count != 1 ? Lang.Text("m_280", policyList.Count.ToString()) : Lang.Text("m_281"), //Expense Policy Violations Warning
                        Popup.AlertAction(Lang.Text("m_259"), ac_submitExpense ?? (ac_submitExpense = delegate { SaveExpense(true, submitExpenseCallback); })), //Expense Submit
                        Popup.AlertAction(Lang.Text("m_240"), delegate { }, SharedCode.Colour.Red), //Go Back
                        title: Lang.Text("m_206"));
                    }
                }
            });
        }

        /// <summary>
        /// Replaces any earlier policy label. A null or empty list only removes it, and a non-empty
        /// one is inserted as the first child of the form.
        /// </summary>
        void ShowPolicies(List<PolicyEntity> list)
        {
            if (policyView != null)
            {
                layout.RemoveView(policyView);
            }

            if (list != null && list.Count > 0)
            {
                policyView = new PolicyLabel(this, list);
                layout.AddView(policyView, 0);
            }
        }
    }
}
