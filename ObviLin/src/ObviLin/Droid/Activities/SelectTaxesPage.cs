/*
 * Lets the user choose which taxes apply to an expense and edit their amounts. The expense, the
 * full tax list, an optional tax-region list and a lock override arrive as Intent extras. One
 * InputItemTax is built per tax, and taxes that have no link to the expense's region are hidden.
 * Each input is given CalculateTaxes as a callback, which recomputes the automatic amounts from a
 * pre-tax cost. Finish gathers the visible, switched-on taxes into the expense and returns the
 * expense, the tax list and a validation flag as the result.
 */
using System;
using Android.App;
using Android.OS;
using Android.Content;
using ObviLin.Droid.Controls;
using System.Linq;
using Newtonsoft.Json;
using SharedCode.Entity;
using SharedCode;
using System.Collections.Generic;

namespace ObviLin.Droid.Activities
{
    [Activity(Label = "@string/m_207", Theme = "@style/AppTheme", ConfigurationChanges = Android.Content.PM.ConfigChanges.ScreenSize | Android.Content.PM.ConfigChanges.Orientation, ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    class SelectTaxesPage : CommonLinearLayoutActivity
    {
        private ExpenseEntity expense;
        private List<TaxEntity> taxList;
        private List<TaxRegionEntity> taxRegionList;
        private bool switchLockedOverride;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            expense = JsonConvert.DeserializeObject<ExpenseEntity>(Intent.GetStringExtra(KEY_Expense) ?? "");
            // The tax-list extra must be present, since it is read without a null check.
            taxList = Intent.GetStringArrayListExtra(KEY_TaxList).Select(s => JsonConvert.DeserializeObject<TaxEntity>(s)).ToList();
            taxRegionList = Intent.GetStringArrayListExtra(KEY_TaxRegionList)?.Select(s => JsonConvert.DeserializeObject<TaxRegionEntity>(s)).ToList();
            switchLockedOverride = Intent.GetBooleanExtra(KEY_SwitchLockedOverride, false);

            Title = $"{Lang.Text(Resource.String.m_247)} {Lang.Text(Resource.String.m_207)}";

            foreach (TaxEntity item in taxList)
            {
                // A matching tax already saved on the expense supplies its value and switch state
                // in place of the defaults from taxList.
                var tax = expense.TaxList?.Where(w => w.ID == item.ID);
                var dataRow = tax != null && tax.Count() > 0 ? tax.First() : null;

                var hidden = false;
                // When a region is set, a tax is shown only if a region row links that region to
                // that tax. A RegionID of 0 or less shows every tax.
                if (expense.RegionID > 0)
                {
                    if (taxRegionList.Where(w => w.RegionID == expense.RegionID && w.TaxID == item.ID).Count() > 0)
                        hidden = false;
                    else
                        hidden = true;
                }

                // Locked if the override extra is set or the category locks tax selection. The
                // rate is shown with the "P" format, so a rate of 0.05 becomes a percent string
                // such as 5.00 %.
                InputItemTax taxInput = new InputItemTax(this, item.TaxTitle, false, hidden,
                    dataRow == null ? item.Value : dataRow.Value, dataRow == null ? item.Checked : dataRow.Checked, switchLockedOverride || expense.Category.TaxSelectionLocked, item.TaxRate.ToString("P"), expense.ExpenseCountryCode, ValidateType.Number,
                    null, null, false, true, InputType.Empty, null, true, CalculateTaxes, item.MaximumValue);
                taxInput.taxId = item.ID;
                taxInput.SetDisable(expense.LockTaxes);
                taxInput.SetTxtEnabled(expense.Category.TaxCalculations != 0);
                // Keeps the manual flag so that CalculateTaxes does not overwrite an amount the
                // user typed.
                if (dataRow?.ManualChanged == true)
                    taxInput.manualChanged = true;

                layout.AddView(taxInput);
            }
        }

        /// <summary>
        /// Only visible, switched-on inputs are kept, so hidden or switched-off taxes drop out of
        /// expense.TaxList. The entries are taxList's own objects updated in place, so the returned
        /// tax list carries the new values too. The result is set before base.Finish so the caller
        /// receives it.
        /// </summary>
        public override void Finish()
        {
            List<TaxEntity> taxEntities = new List<TaxEntity>();
            bool validated = true;

            Intent intent;

            for (int i = 0; i < layout.ChildCount; i++)
            {
                var view = layout.GetChildAt(i);
                if (view is InputItemTax taxInput && !taxInput.Hidden && taxInput.GetSwitchValue())
                {
                    // First always finds a match, because every input's taxId came from an entry
                    // in taxList.
                    var taxEntity = taxList.Where(w => w.ID == taxInput.taxId).First();
                    taxEntity.Checked = taxInput.GetSwitchValue();
                    taxEntity.Value = Currency.Round(taxInput.GetValue(), 2);
                    taxEntity.ManualChanged = taxInput.manualChanged;
                    taxEntities.Add(taxEntity);

                    validated = validated && taxInput.validated;
                }
            }

            expense.TaxList = taxEntities;

            intent = new Intent();
            intent.PutExtra(KEY_Expense, JsonConvert.SerializeObject(expense));
            intent.PutStringArrayListExtra(KEY_TaxList, taxList?.Select(s => JsonConvert.SerializeObject(s)).ToList());
            intent.PutExtra(KEY_Validated, validated);
            SetResult(Result.Ok, intent);

            base.Finish();
        }

        /// <summary>
        /// Rebuilds expense.TaxList as Finish does, then recomputes automatic amounts unless
        /// TaxCalculations is 1.
        /// </summary>
        private void CalculateTaxes()
        {
            List<TaxEntity> taxEntities = new List<TaxEntity>();
            bool validated = true;
            for (int i = 0; i < layout.ChildCount; i++)
            {
                var view = layout.GetChildAt(i);
                if (view is InputItemTax taxInput && !taxInput.Hidden && taxInput.GetSwitchValue())
                {
                    var taxEntity = taxList.Where(w => w.ID == taxInput.taxId).First();
                    taxEntity.Checked = taxInput.GetSwitchValue();
                    taxEntity.Value = Currency.Round(taxInput.GetValue(), 2);
                    taxEntity.ManualChanged = taxInput.manualChanged;
                    taxEntities.Add(taxEntity);

                    validated = validated && taxInput.validated;
                }
            }
            expense.TaxList = taxEntities;

            if (expense.Category.TaxCalculations != 1)
            {
                decimal cost = expense.Units * expense.CostPerUnit;
                // When a total was edited or locked, the cost is backed out of ReceiptTotal.
                // Fixed-rate (zero) and manual amounts are subtracted, and the rest is divided by
                // 1 plus the sum of the checked rates. For example, 115 with rates 0.05 and 0.10
                // gives 100; adding a manual 3.00 gives (115-3)/1.15 = 97.39.
                if (expense.TotalChanged || expense.ReceiptTotalChanged || expense.LockTotal || expense.LockReceiptTotal)
                {
                    cost = expense.ReceiptTotal;
                    decimal totalTaxPercentage = 0;
                    foreach (var item in expense.TaxList)
                    {
                        if (item.Checked)
                        {
                            if (item.TaxRate == 0 || item.ManualChanged)
                                cost -= item.Value;
                            else
                                totalTaxPercentage += item.TaxRate;
                        }
                    }
                    cost = Currency.Round((cost) / (1 + totalTaxPercentage), 2);
                }

                // Runs over every visible input, switched on or off. It records the switch state,
                // skips manually changed amounts, sets cost times rate and caps the result at
                // MaximumValue when that is positive. For example, a cost of 100 at 0.05 gives
                // 5.00, and a maximum of 4 makes it 4.00.
                for (int i = 0; i < layout.ChildCount; i++)
                {
                    var view = layout.GetChildAt(i);
                    if (view is InputItemTax taxInput && !taxInput.Hidden)
                    {
                        for (int j = 0; j < taxList.Count; j++)
                        {
                            if (taxList[j].ID == taxInput.taxId)
                            {
                                taxList[j].Checked = taxInput.GetSwitchValue();
                                if (taxInput.manualChanged)
                                    break;
                                taxList[j].Value = Currency.Round(cost * taxList[j].TaxRate, 2);
                                if (taxList[j].MaximumValue > 0 && taxList[j].Value > taxList[j].MaximumValue)
                                {
                                    taxList[j].Value = Currency.Round(taxList[j].MaximumValue, 2);
                                }
                                taxInput.SetValue(taxList[j].Checked, taxList[j].Value, expense.ExpenseCountryCode);
                                break;
                            }
                        }
                    }
                }
            }
        }
    }
}
