/*
 * Edits the settings template of the Plaid entry whose id comes in the intent, and saves it back
 * through TransactionController. OnCreate builds the form, then LoadTemplate fetches the template
 * asynchronously and fills it in; until that finishes the template field is null and the change
 * handlers do nothing. Each input's handler calls Input2Template with its own name, which copies
 * the matching values into the shared template object. The billing mode choice drives
 * SelectBillingMode, which swaps the payment-type list and enables, hides or forces the other
 * inputs. Save writes the template and, on success, marks that the calling screen needs
 * refreshing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Widget;
using Android.Views;
using ObviLin.Droid.Common;
using ObviLin.Droid.Controls;
using SharedCode;
using SharedCode.Controller;
using SharedCode.Entity;
using Android.Runtime;

namespace ObviLin.Droid.Activities
{
    [Activity(Label = "@string/m_253", Theme = "@style/AppTheme", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize, ScreenOrientation = ScreenOrientation.Portrait)]
    class EditPlaidTemplatePage : CommonLinearLayoutActivity
    {
        /// <summary>
        /// Defaults to 0 when the intent carries no id; it is only used for the initial load.
        /// </summary>
        long PlaidID;
        string InstitutionName;
        string AccountName;

        PlaidTemplateEntity template;

        TransactionController transactionController;
        InputItemTextField templateTitleInput;
        InputItemSpinner billingModelInput;
        InputItemSpinner paymentTypeInput;
        InputItemSwitchWithSpinner personalExpenseInput;
        InputItemSwitch allowAdminInput;
        InputItemSwitch autoExpenseInput;
        InputItemSwitch accountOwnerFilterInput;
        InputItemSpinner postingDayInput;

        /// <summary>
        /// Payment-type lists are fetched once per page and reused when the billing mode changes
        /// back. dataList0 serves both COMPANY and PERSONAL, dataList2 fills the personal-expense
        /// spinner, and dataList3 serves NONE.
        /// </summary>
        List<KeyValuePair<long, string>> dataList0;
        List<KeyValuePair<long, string>> dataList2;
        List<KeyValuePair<long, string>> dataList3;

        IMenuItem btnSave;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            PlaidID = Intent.GetLongExtra(KEY_PlaidID, 0);
            InstitutionName = Intent.GetStringExtra(KEY_InstitutionName);
            AccountName = Intent.GetStringExtra(KEY_AccountName);

            transactionController = new TransactionController();

            SupportActionBar.Title = InstitutionName;
            SupportActionBar.Subtitle = AccountName;

            // The title field's only handler refreshes the Save button state; its text reaches the
            // template through Input2Template, which copies the title on every call.
            templateTitleInput = new InputItemTextField(this, Lang.M_321, true, false, "", ValidateType.EmptyText, EnableSaveButton);
            layout.AddView(templateTitleInput);

            billingModelInput = new InputItemSpinner(this, Lang.M_702, false, false, 0, ValidateType.Select, null, null, null, "", (id) => SelectBillingMode(id, false));
            layout.AddView(billingModelInput);

            paymentTypeInput = new InputItemSpinner(this, Lang.M_303, false, false, 0, ValidateType.Select, null, null, null, "", (id) => Input2Template("paymentTypeInput"));
            layout.AddView(paymentTypeInput);

            // The second handler relabels the switch and re-applies its value together with the
            // template's stored reimbursement company, then copies the result into the template.
            personalExpenseInput = new InputItemSwitchWithSpinner(this, Lang.M_699, false, true, 0, false, ValidateType.Select, null, () => Input2Template("personalExpenseInput"), () => { ChangePersonalExpenseInputName(); personalExpenseInput.SetValue(personalExpenseInput.GetSwitchValue(), template.ReimburseCompanyID, false, true); Input2Template("personalExpenseInput"); });
            layout.AddView(personalExpenseInput);

            allowAdminInput = new InputItemSwitch(this, Lang.M_341, false, false, false, ValidateType.Null, null, () => CheckAllowAdmin(false));
            layout.AddView(allowAdminInput);

            autoExpenseInput = new InputItemSwitch(this, Lang.M_705, false, false, false, ValidateType.Null, null, () => CheckAutoExpense(false));
            layout.AddView(autoExpenseInput);

            postingDayInput = new InputItemSpinner(this, Lang.M_706, false, true, 0, ValidateType.Select, null, null, null, "", (id) => Input2Template("postingDayInput"));
        
            List<KeyValuePair<long, string>> daylist = new List<KeyValuePair<long, string>>();
            // Keys equal the day numbers 1 to 31, so the selected key is the day itself when
            // Input2Template casts it to int.
            for (int i = 1; i <= 31; i++) daylist.Add(new KeyValuePair<long, string>(i, i.ToString()));
            postingDayInput.SetDataList(daylist, true);

            layout.AddView(postingDayInput);

            accountOwnerFilterInput = new InputItemSwitch(this, Lang.M_709, false, false, false, ValidateType.Null, null, () => Input2Template("accountOwnerFilterInput"));
            layout.AddView(accountOwnerFilterInput);

            // Runs asynchronously, so OnCreate returns before the template arrives.
            LoadTemplate(PlaidID);
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            base.OnCreateOptionsMenu(menu);
            btnSave = menu.Add(0, View.GenerateViewId(), 0, Lang.DONE);
            btnSave.SetIcon(Resource.Drawable.tick);
            btnSave.SetShowAsAction(ShowAsAction.IfRoom);

            // Applied here because btnSave is null until the menu exists; earlier calls from the
            // title field change nothing because of the null checks.
            EnableSaveButton();

            return true;
        }
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Android.Resource.Id.Home)
            {
                // When there are unsaved changes, the alert lets the user save (DONE) or leave
                // without saving (CANCEL).
                if (IsChanged())
                {
                    Popup.Alert2(Lang.CHANGE_NOT_SAVE_WARNING,
                            Popup.AlertAction(Lang.DONE, () => Save()),
                            Popup.AlertAction(Lang.CANCEL, () => Finish(), ActionStyle.Cancel)
                        );
                }
                else
                {
                    Finish();
                }

                return true;
            }
            else if (item.ItemId == btnSave.ItemId)
            {
                Save();
                return false;
            }

            return false;
        }
        public override void Finish()
        {
            // The flag and RESULT_OK are only sent back after a successful save; otherwise no
            // result is set.
            if (needUpdateParent)
            {
                var intent = new Intent();
                intent.PutExtra(KEY_NeedUpdateParent, needUpdateParent);
                SetResult(Result.Ok, intent);
            }

            base.Finish();
        }
        public void EnableSaveButton()
        {
            // Enabled only while the title is non-empty; the null-conditionals cover calls made
            // before the inputs or the menu exist.
            bool enable = !string.IsNullOrEmpty(templateTitleInput?.GetValue());

            btnSave?.SetEnabled(enable);
            // Alpha 64 dims the icon while the button is disabled, and 255 restores it.
            btnSave?.Icon.SetAlpha(btnSave.IsEnabled ? 255 : 64);
        }

        /// <summary>
        /// Fetches the template, fills in the title and offers the three billing modes. The mode
        /// comes from two flags: PersonalCard true gives NONE; otherwise AllowHiddenTransactions
        /// true gives COMPANY and false gives PERSONAL. This reverses the mapping Input2Template
        /// applies for "billingModelInput". A template with PersonalCard true and
        /// AllowHiddenTransactions false therefore ends up with AllowHiddenTransactions true once
        /// SelectBillingMode writes the mode.
        /// </summary>
        private async void LoadTemplate(long plaidId)
        {
            template = await transactionController.GetPlaidTemplate(plaidId, new Loading(this));
            templateTitleInput.SetValue(template.TemplateName, true);

            billingModelInput.SetDataList(new List<KeyValuePair<long, string>>() { 
                new KeyValuePair<long, string>(BillingType.COMPANY, Lang.Text("m_702")), 
                new KeyValuePair<long, string>(BillingType.PERSONAL, Lang.Text("m_703")), 
                new KeyValuePair<long, string>(BillingType.NONE, Lang.Text("m_704")) }, true);


            if (template.PersonalCard)
            {
                billingModelInput.SetValue(BillingType.NONE, true, false, true);
            }
            else
            {
                billingModelInput.SetValue(template.AllowHiddenTransactions ? BillingType.COMPANY : BillingType.PERSONAL, true, false, true);
            }

            // Called directly with init true so the dependent inputs are configured for the loaded
            // mode; it also ends by writing the mode flags into the template.
            SelectBillingMode(billingModelInput.GetValue(), true);

            accountOwnerFilterInput.SetValue(template.AccountOwnerFilter, true);
        }

        /// <summary>
        /// Reconfigures the dependent inputs for the chosen mode, fetching that mode's payment list
        /// only the first time it is needed; init is passed on to each SetValue call. COMPANY and
        /// PERSONAL select the template's NoSettlementID and lock admin visibility on. NONE selects
        /// ReimburseEmployeeID, hides the personal-expense input and lets the admin switch show and
        /// change AdminSeesAllTransactions.
        /// </summary>
        private async void SelectBillingMode(long id, bool init)
        {
            if (id == BillingType.COMPANY)
            {
                if (dataList0 == null) dataList0 = await transactionController.GetPaymentTypes(NoSettlementType.NoSettlementClaimed_COMPANY, new Loading(paymentTypeInput.Context));

                paymentTypeInput.SetDataList(dataList0, true);
                paymentTypeInput.SetValue(template.NoSettlementID, init, true, true);

                // In COMPANY the personal-expense switch stays visible but is locked off with no
                // company selected.
                personalExpenseInput.Disable();
                personalExpenseInput.SetValue(false, 0, init, true);
                ChangePersonalExpenseInputName();
                personalExpenseInput.Hidden = false;

                allowAdminInput.Disable();
                allowAdminInput.SetValue(true, init);
            }
            else if (id == BillingType.PERSONAL)
            {
                if (dataList0 == null) dataList0 = await transactionController.GetPaymentTypes(NoSettlementType.NoSettlementClaimed_COMPANY, new Loading(paymentTypeInput.Context));
                paymentTypeInput.SetDataList(dataList0, true);
                paymentTypeInput.SetValue(template.NoSettlementID, init, true, true);

                if (dataList2 == null) dataList2 = await transactionController.GetPaymentTypes(NoSettlementType.Reimbursed_COMPANY, null);
                personalExpenseInput.SetDataList(dataList2);
                personalExpenseInput.Enable();
                // The switch shows the inverse of MarkExpensePersonal, matching the negation
                // Input2Template applies when it writes the value back.
                personalExpenseInput.SetValue(!template.MarkExpensePersonal, template.ReimburseCompanyID, init, true);
                ChangePersonalExpenseInputName();
                personalExpenseInput.Hidden = false;

                allowAdminInput.Disable(); 
                allowAdminInput.SetValue(true, init);
            }
            else if (id == BillingType.NONE)
            {
                if (dataList3 == null) dataList3 = await transactionController.GetPaymentTypes(NoSettlementType.Rembursed_EMPLOYEE_BETWEEN_EMPLOYEE, new Loading(paymentTypeInput.Context));

                paymentTypeInput.SetDataList(dataList3, true);
                paymentTypeInput.SetValue(template.ReimburseEmployeeID, init, true, true);

                personalExpenseInput.Hidden = true;

                allowAdminInput.Enable();
                allowAdminInput.SetValue(template.AdminSeesAllTransactions, init);
            }

            // Shared by all modes: the posting day is visible only while auto expense is on.
            autoExpenseInput.SetValue(template.AutoExpense, init);
            postingDayInput.SetValue(template.AutoExpensePostingDay, init, false, true);
            postingDayInput.Hidden = !template.AutoExpense;

            Input2Template("billingModelInput");
        }

        /// <summary>
        /// Turning admin visibility off also turns auto expense off and hides the posting day, the
        /// counterpart of CheckAutoExpense turning admin visibility on. Turning it on just
        /// re-applies true.
        /// </summary>
        private void CheckAllowAdmin(bool init)
        {
            if (!allowAdminInput.GetValue())
            {
                autoExpenseInput.SetValue(false, init);
                postingDayInput.Hidden = true;

                // For a user without transaction-administrator rights, the dependent inputs are
                // reconfigured for NONE while another mode is selected.
                if (!template.Transaction_Administrator && billingModelInput.GetValue() != BillingType.NONE)
                {
                    SelectBillingMode(BillingType.NONE, init);
                }
            }
            else
            {
                allowAdminInput.SetValue(true, init);
            }

            // In NONE this writes both AdminSeesAllTransactions and AutoExpense, so the cleared
            // auto expense reaches the template too.
            Input2Template("allowAdminInput");
        }        

        private void CheckAutoExpense(bool init)
        {
            // Auto expense is only allowed with admin visibility, so switching it on forces that
            // switch on.
            if (autoExpenseInput.GetValue()) allowAdminInput.SetValue(true, init);
            postingDayInput.Hidden = !autoExpenseInput.GetValue();
            Input2Template("autoExpenseInput");
        }

        /// <summary>
        /// The name says which input changed. The title is copied on every call; then the current
        /// billing mode decides which fields that input may write. This keeps the two settlement
        /// ids exclusive: COMPANY and PERSONAL set NoSettlementID and zero ReimburseEmployeeID,
        /// while NONE does the reverse. A name that matches no branch, such as
        /// "templateTitleInput", copies only the title.
        /// </summary>
        private void Input2Template(string input)
        {
            // Handlers can fire before LoadTemplate has finished, and until then there is nothing
            // to write into.
            if (template == null) return;

            template.TemplateName = templateTitleInput.GetValue();

            if (billingModelInput.GetValue() == BillingType.COMPANY)
            {
                if (input == "billingModelInput")
                {
                    template.PersonalCard = false;
                    template.AllowHiddenTransactions = true;                    
                }
                else if (input == "paymentTypeInput")
                { 
                    template.NoSettlementID = paymentTypeInput.GetValue();
                    template.ReimburseEmployeeID = 0;
                }
                else if (input == "personalExpenseInput")
                {
                    template.MarkExpensePersonal = !personalExpenseInput.GetSwitchValue();
                    template.ReimburseCompanyID = 0; 
                }
                else if (input == "allowAdminInput")
                {
                    template.AdminSeesAllTransactions = true;
                }
            }
            else if (billingModelInput.GetValue() == BillingType.PERSONAL)
            {
                if (input == "billingModelInput")
                {
                    template.PersonalCard = false;
                    template.AllowHiddenTransactions = false;
                }
                else if (input == "paymentTypeInput")
                {
                    template.NoSettlementID = paymentTypeInput.GetValue();
                    template.ReimburseEmployeeID = 0;
                }
                else if (input == "personalExpenseInput")
                {
                    // Example: in PERSONAL, with the switch on and company 7 picked,
                    // MarkExpensePersonal becomes false and ReimburseCompanyID becomes 7.
                    template.MarkExpensePersonal = !personalExpenseInput.GetSwitchValue();
                    template.ReimburseCompanyID = personalExpenseInput.GetSpinnerValue();
                }
                else if (input == "allowAdminInput")
                {
                    template.AdminSeesAllTransactions = true;
                }
            }
            else if (billingModelInput.GetValue() == BillingType.NONE)
            {
                if (input == "billingModelInput")
                {
                    template.PersonalCard = true;
                    template.AllowHiddenTransactions = true;
                }
                else if (input == "paymentTypeInput")
                {
                    template.NoSettlementID = 0;
                    template.ReimburseEmployeeID = paymentTypeInput.GetValue();
                }
                else if (input == "personalExpenseInput")
                {
                    template.MarkExpensePersonal = true;
                    template.ReimburseCompanyID = 0;
                }
                else if (input == "allowAdminInput")
                {
                    template.AdminSeesAllTransactions = allowAdminInput.GetValue();
                    template.AutoExpense = autoExpenseInput.GetValue();
                }
            }

            // Mode-independent inputs are written after the mode branch. Auto expense also stores
            // the admin switch, because CheckAutoExpense may have just turned it on.
            if (input == "autoExpenseInput")
            {
                template.AutoExpense = autoExpenseInput.GetValue();
                template.AdminSeesAllTransactions = allowAdminInput.GetValue();
            }
            else if (input == "postingDayInput")
            {
                template.AutoExpensePostingDay = (int)postingDayInput.GetValue();
            }
            else if (input == "accountOwnerFilterInput")
            {
                template.AccountOwnerFilter = accountOwnerFilterInput.GetValue();
            }
        }

        void ChangePersonalExpenseInputName()
        {
            personalExpenseInput.label.Text = personalExpenseInput.GetSwitchValue() ? Lang.Text("m_699") : Lang.Text("m_700");
        }

        void Save()
        {
            // The title field has no change handler that writes the template, so its text is
            // taken here.
            Input2Template("templateTitleInput");

            // With auto expense on, saving waits for the user to confirm the warning; only its
            // DONE action leads to SaveTemplate.
            if (template.AutoExpense)
            {
                Popup.Action(Lang.PLAID_AUTOEXPENSE_WARNING, new PopupAction[] { 
                    Popup.AlertAction(Lang.DONE, () => SaveTemplate())
                }, null);
            }
            else
            {
                SaveTemplate();
            }
        }

        private async void SaveTemplate()
        {
            // On failure the page stays open and needUpdateParent keeps its value.
            bool success = await transactionController.UpdatePlaidTemplate(template, new Loading(this));
            if (success)
            {
                needUpdateParent = true;
                Finish();
            }
        }
    }
}
