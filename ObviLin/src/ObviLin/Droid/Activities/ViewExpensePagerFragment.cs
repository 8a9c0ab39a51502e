/*
 * Builds a read-only, scrolling detail page for one expense in a pager, picking one of three
 * layouts: cash advance, split, or regular expense. On first display the fragment loads the
 * expense through ExpenseController, renders it, and stores the loaded data in public cached
 * fields. A later fragment built with this one as cachedFragment copies those caches and renders
 * without loading. Receipts are fetched once per report into a dictionary shared with the caller,
 * then filtered per expense. After each load, refreshMenuList lets the host update its menu.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ObviLin.Droid.Common;
using ObviLin.Droid.Controls;
using SharedCode;
using SharedCode.Controller;
using SharedCode.Entity;
using Extension = SharedCode.Extension;
using Resource = ObviLin.Droid.Resource;
using Android.Content;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using Android.OS;
using Math = System.Math;
using View = Android.Views.View;

namespace ObviLin.Droid.Activities
{
    class ViewExpensePagerFragment : Fragment
    {
        /// <summary>
        /// The expense passed in. Each load callback hands the loaded entity and this object to
        /// SharedCode.Tools.UpdateItemFromItem, and this object is what gets rendered and cached.
        /// </summary>
        readonly ExpenseEntity e;
        /// <summary>
        /// Used only by ShowSplit, which copies NeedsAttention and Status from it when it is not
        /// null.
        /// </summary>
        readonly ExpenseEntity parent;
        /// <summary>
        /// Keyed by report ID and passed in by reference, so every fragment given the same
        /// dictionary shares its entries. LoadReceipts fills it, and ShowExpense and ShowSplit read
        /// it. A null value is tolerated by the readers' null-conditional calls.
        /// </summary>
        readonly Dictionary<long, List<ReceiptEntity>> mapReceipt;
        /// <summary>
        /// These cache fields are public so the constructor of a later fragment can copy them. They
        /// are set only inside load callbacks, after rendering.
        /// </summary>
        public ExpenseEntity cachedExpense;
        public List<WorkflowEntity> cachedApproverList;
        public List<TaxEntity> cachedTaxList;
        public List<PolicyEntity> cachedPolicyList;
        /// <summary>
        /// When true, ShowDuplicateExpense adds no banner.
        /// </summary>
        readonly bool duplicateExpenseMode = false;
        readonly Action refreshMenuList;
        readonly ReportController reportController;

        /// <summary>
        /// cachedFragment may be null, and then every cache is null and OnCreateView loads from the
        /// controller. Nothing here checks that cachedFragment showed the same expense, so the
        /// caller decides whether its caches fit. Lists are copied by reference, not cloned.
        /// </summary>
        public ViewExpensePagerFragment(ExpenseEntity expense, Dictionary<long, List<ReceiptEntity>> mapReceipt, ExpenseEntity parent, ViewExpensePagerFragment cachedFragment, bool duplicateExpenseMode, Action refreshMenuList)
        {
            this.e = expense;
            this.mapReceipt = mapReceipt;
            this.parent = parent;
            this.duplicateExpenseMode = duplicateExpenseMode;
            this.cachedExpense = cachedFragment?.cachedExpense;
            this.cachedApproverList = cachedFragment?.cachedApproverList;
            this.cachedTaxList = cachedFragment?.cachedTaxList;
            this.cachedPolicyList = cachedFragment?.cachedPolicyList;
            this.refreshMenuList = refreshMenuList;
            this.reportController = new ReportController();
        }

        /// <summary>
        /// Returns an empty ScrollView at once. Its content is built later in a posted action.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            ScrollView scrollView = new ScrollView(Context)
            {
                LayoutParameters = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent)
            };

            // The posted action runs on the UI thread after the current message, so the view
            // exists before content is added. Every later view goes into one LinearLayout, because
            // a ScrollView holds a single direct child.
            scrollView.Post(() =>
            {
                LinearLayout linear = new LinearLayout(Context)
                {
                    LayoutParameters = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent),
                    Orientation = Android.Widget.Orientation.Vertical,
                };
                scrollView.AddView(linear);

                // A null cachedExpense is the only sign that nothing was cached. Even a non-null
                // cached expense with null lists takes the cached branch.
                if (cachedExpense == null)
                {
                    ExpenseController controller = new ExpenseController();
                    // Cash advance is checked first. Next, a split needs a positive ParentID that
                    // differs from its own ID: ParentID 12 with ID 15 is a split, while ParentID
                    // 15 with ID 15 falls to the regular branch.
                    if (e.IsCashAdvance)
                    {
                        // The callback's e shadows the field, so this.e is needed to reach the
                        // fragment's own expense.
                        controller.LoadCashAdvance(e.ID, e.ReportID, (e, approverList) =>
                        {
                            SharedCode.Tools.UpdateItemFromItem(e, this.e, true);
                            ShowCashAdvance(Context, this.e, linear, approverList);
                            this.cachedExpense = this.e;
                            this.cachedApproverList = approverList;
                            // Invoked after the caches are set, so the host's menu refresh can
                            // read them from this fragment.
                            refreshMenuList?.Invoke();
                        }, new Loading(Context));
                    }
                    else if (e.ParentID != null && e.ParentID > 0 && e.ParentID != e.ID)
                    {
                        controller.LoadSplit(e.ID, e.ParentID.Value, (e, taxList, policyList) =>
                        {
                            SharedCode.Tools.UpdateItemFromItem(e, this.e, true);
                            // ShowPolicies inserts at index 0, so the policy banner sits above the
                            // split details appended after it.
                            ShowPolicies(policyList, linear);
                            ShowSplit(Context, this.e, linear);
                            this.cachedExpense = this.e;
                            this.cachedTaxList = taxList;
                            this.cachedPolicyList = policyList;
                            refreshMenuList?.Invoke();
                        }, new Loading(Context));
                    }
                    else
                    {
                        // The async callback awaits LoadReceipts before rendering, so ShowExpense
                        // finds this report's entry in mapReceipt.
                        controller.LoadExpenseForView(e.ID, async (e, approverList, policyList, currentDuplicateExpense, duplicateExpenseList) =>
                        {
                            SharedCode.Tools.UpdateItemFromItem(e, this.e, true);
                            // AttendeeList is assigned directly, in addition to the
                            // UpdateItemFromItem call.
                            this.e.AttendeeList = e.AttendeeList;
                            bool result = await LoadReceipts(this.e.ReportID);
                            // A fragment detached during the await has a null Context. Rendering
                            // then stops, and the caches stay unset.
                            if (Context == null)
                            {
                                return;
                            }
                            // Both banners insert at index 0, so call order sets their order.
                            // After the duplicate call the layout is [duplicate], and after the
                            // policy call it is [policy, duplicate]. The expense rows then follow
                            // below.
                            ShowDuplicateExpense(currentDuplicateExpense, duplicateExpenseList, linear);
                            ShowPolicies(policyList, linear);
                            ShowExpense(Context, this.e, linear, approverList);
                            this.cachedExpense = this.e;
                            this.cachedApproverList = approverList;
                            this.cachedPolicyList = policyList;
                            refreshMenuList?.Invoke();
                        }, new Loading(Context));
                    }
                }
                else
                {
                    // The cached path renders with no network call, and it never calls
                    // ShowDuplicateExpense. Receipts show only if mapReceipt still holds this
                    // report's entry.
                    if (e.IsCashAdvance)
                    {
                        ShowCashAdvance(Context, this.cachedExpense, linear, this.cachedApproverList);
                    }
                    else if (e.ParentID != null && e.ParentID > 0 && e.ParentID != e.ID)
                    {
                        ShowPolicies(this.cachedPolicyList, linear);
                        ShowSplit(Context, this.cachedExpense, linear);
                    }
                    else
                    {
                        ShowPolicies(this.cachedPolicyList, linear);
                        ShowExpense(Context, this.cachedExpense, linear, this.cachedApproverList);
                    }
                }
            });
            return scrollView;
        }

        /// <summary>
        /// Fetches a report's attachments only when its ID is not yet a key. The second ContainsKey
        /// after the await covers another fragment sharing the dictionary adding the key meanwhile,
        /// since Dictionary.Add throws on a duplicate key. It returns true on every path that
        /// completes.
        /// </summary>
        private async Task<bool> LoadReceipts(long reportId)
        {
            if (!mapReceipt.ContainsKey(reportId))
            {
                var list = await reportController.GetReportAttachments(reportId, null);
                if (!mapReceipt.ContainsKey(reportId))
                {
                    mapReceipt.Add(reportId, list);
                }
            }
            return true;
        }

        /// <summary>
        /// Does nothing for a null or empty list. Otherwise it puts a PolicyLabel at the top of the
        /// layout.
        /// </summary>
        private void ShowPolicies(List<PolicyEntity> list, LinearLayout linear)
        {
            if (list != null && list.Count > 0)
            {
                PolicyLabel policyLabel = new PolicyLabel(Context, list);
                linear.AddView(policyLabel, 0);
            }
        }

        /// <summary>
        /// list?.Count &gt; 0 is false for a null list, so a null or empty list adds nothing. The
        /// tap action serializes the current expense and each duplicate to JSON strings for
        /// DuplicateExpensePage's intent extras.
        /// </summary>
        private void ShowDuplicateExpense(DuplicateExpenseEntity currentExpense, List<DuplicateExpenseEntity> list, LinearLayout linear)
        {
            if (list?.Count > 0 && !duplicateExpenseMode)
            {
                DuplicateExpenseLabel duplicateExpenseLabel = new DuplicateExpenseLabel(Context, list, () =>
                {
                    Intent intent = new Intent(Context, typeof(DuplicateExpensePage));
                    intent.PutExtra(CommonActivity.KEY_Expense, Newtonsoft.Json.JsonConvert.SerializeObject(currentExpense));
                    intent.PutStringArrayListExtra(CommonActivity.KEY_ExpenseList, list.Select(s => Newtonsoft.Json.JsonConvert.SerializeObject(s)).ToList());
                    StartActivity(intent);
                });
                linear.AddView(duplicateExpenseLabel, 0);
            }
        }

        /// <summary>
        /// Appends rows for a regular expense in a fixed order: header, details, amounts,
        /// approvers, then receipts. When ExpenseState is Hold, the hold text replaces e.Status in
        /// the header. The category supplies most labels and their states, while the category and
        /// GL code rows pass the literal 1.
        /// </summary>
        private void ShowExpense(Context context, ExpenseEntity e, LinearLayout stack, List<WorkflowEntity> approvers)
        {
            string expenseStatus = e.ExpenseState == (int)ExpenseState.Hold ? Lang.Text(Resource.String.receipt_capture_hold) : e.Status;
            stack.AddView(ViewItem.GenerateTopItem(context, e.VendorTitle, expenseStatus, e));
            stack.AddView(ViewItem.GenerateTitleItem(context, null, Resource.String.general_expense_details));
            stack.AddView2(ViewItem.GenerateItem(context, e.Category.LabelDateIncurred, Lang.Date(e.DateIncurred), e.Category.LabelDateIncurredState, false));
            stack.AddView2(ViewItem.GenerateItem(context, Lang.Text(Resource.String.form_category), e.CategoryTitle, 1));
            stack.AddView2(ViewItem.GenerateItem(context, e.Category.LabelVendor, e.VendorTitle, e.Category.LabelVendorState));
            stack.AddView2(ViewItem.GenerateItem(context, e.Category.LabelPaymentType, e.PaymentTypeTitle, e.Category.LabelPaymentTypeState));
            stack.AddView2(ViewItem.GenerateItem(context, Lang.Text(Resource.String.general_gl_code), e.GetGLCodeString(), 1, true, e.GetGLCodeDetailString()));
            stack.AddView2(ViewItem.GenerateItem(context, e.Category.LabelProjectNumber, e.ProjectNumberTitle, e.Category.LabelProjectNumberState));
            // The last argument is true when the current session user is not the author. The same
            // holds for the receipt-reason and notes rows.
            stack.AddView2(ViewItem.GenerateItem(context, e.Category.LabelDescription, e.Description, e.Category.LabelDescriptionState, true, null, false, e.AuthorID != Session.UserID));
            // The receipt reason row appears only when no receipt is included.
            if (!e.ReceiptIncluded)
            {
                stack.AddView2(ViewItem.GenerateItem(context, e.Category.LabelReceiptIncluded, e.ReceiptIncludedReason, e.Category.LabelReceiptIncludedState, true, null, false, e.AuthorID != Session.UserID));
            }
            stack.AddView2(ViewItem.GenerateItem(context, e.Category.LabelNotes, e.Notes, e.Category.LabelNotesState, true, null, false, e.AuthorID != Session.UserID));

            // Inside this branch PersonalExpense is true, so the ternary always yields the
            // personal text.
            if (e.PersonalExpense)
            {
                stack.AddView2(ViewItem.GenerateItem(context, Lang.Text(Resource.String.general_personal), e.PersonalExpense ? Lang.Text(Resource.String.general_personal) : Lang.Text(Resource.String.general_business), e.Category.LabelPersonalExpenseState));
            }

            if (e.AttendeeList?.Count > 0)
            {
                stack.AddView2(ViewItem.GenerateItem(context, Lang.Text(Resource.String.general_attendees), e.GetAttendeeNameString(), 1));
            }

            stack.AddView(ViewItem.GenerateTitleItem(context, null, Resource.String.general_amounts));
            stack.AddView2(ViewItem.GenerateItem(context, e.Category.LabelUnits, Extension.ToFixedWithOutTrailZeros(e.Units, 5), e.Category.LabelUnitsState, false));
            stack.AddView2(ViewItem.GenerateItem(context, e.Category.LabelCostPerUnit, Currency.GetCurrencyString(e.CostPerUnit, e.ExpenseCountryCode, true, false), e.Category.LabelCostPerUnitState));
            stack.AddView2(ViewItem.GenerateItem(context, e.Category.LabelCurrency, e.CurrencyTitle, e.Category.LabelCurrencyState));
            stack.AddView2(ViewItem.GenerateItem(context, e.Category.LabelExchangeRate, e.ExchangeRate.ToFixedWithOutTrailZeros(5), e.Category.LabelExchangeRateState));
            stack.AddView2(ViewItem.GenerateItem(context, e.Category.LabelRegion, e.RegionTitle, e.Category.LabelRegionState));

            // The tax row appears only for a positive TaxesTotal.
            if (e.TaxesTotal > 0)
            {
                stack.AddView2(ViewItem.GenerateItem(context, Lang.Text(Resource.String.general_amount_tax), Currency.GetCurrencyString(e.TaxesTotal, e.ExpenseCountryCode, true, false), 1, true, e.GetTaxesDetailString()));
            }
            // Receipt and tax amounts are formatted with ExpenseCountryCode, and Total with
            // UserCountryCode.
            stack.AddView2(ViewItem.GenerateItem(context, e.Category.LabelReceiptTotal, Currency.GetCurrencyString(e.ReceiptTotal, e.ExpenseCountryCode, true, false), e.Category.LabelReceiptTotalState));
            stack.AddView2(ViewItem.GenerateItem(context, e.Category.LabelTotal, Currency.GetCurrencyString(e.Total, e.UserCountryCode, true, false), e.Category.LabelTotalState));
            if (approvers != null && approvers.Count > 0)
            {
                stack.AddView(ViewItem.GenerateTitleItem(context, null, Resource.String.general_approvers));
                // Approvers are listed in list order. The first row passes false as the fifth
                // argument and every later row passes true, as the first details row also passes
                // false.
                for (int i = 0; i < approvers.Count; i++)
                {
                    WorkflowEntity w = approvers[i];
                    stack.AddView2(ViewItem.GenerateItem(context, $"{w.FirstName} {w.LastName}", Lang.Time(w.DateTime), 1, i != 0));
                }
            }
            // The report-wide receipt list is filtered to this expense's ID, and the section is
            // left out when that leaves nothing. No view reloads receipts on an empty match.
            if (mapReceipt.ContainsKey(e.ReportID))
            {
                List<ReceiptEntity> list = mapReceipt[e.ReportID]?.Where(w => w.ExpenseID == e.ID)?.ToList();
                if (list?.Count > 0)
                {
                    stack.AddView(ViewItem.GenerateTitleItem(context, null, Resource.String.general_receipts));
                    // ReceiptInput is set to read-only, and expense and receipts are assigned
                    // before ShowReceipts is called.
                    ReceiptInput ractExpenseReceipt = new ReceiptInput(context, WalletActionType.ReadOnly);
                    ractExpenseReceipt.expense = e;
                    ractExpenseReceipt.receipts = list;
                    stack.AddView(ractExpenseReceipt);
                    ractExpenseReceipt.ShowReceipts();
                }
            }
        }

        /// <summary>
        /// Renders a split. When parent is set, its NeedsAttention and Status overwrite the split's
        /// own, changing the entity that is also cached. The header title gets the split label
        /// appended. Unlike ShowExpense there is no region, receipt-reason or approver section.
        /// ExpenseTotal and ExpenseRemaining are shown, formatted with ExpenseUserCountryCode.
        /// </summary>
        private void ShowSplit(Context context, ExpenseEntity e, LinearLayout stack)
        {
            if (parent != null)
            {
                e.NeedsAttention = parent.NeedsAttention;
                e.Status = parent.Status;
            }
            string expenseStatus = e.ExpenseState == (int)ExpenseState.Hold ? Lang.Text(Resource.String.receipt_capture_hold) : e.Status;
            stack.AddView(ViewItem.GenerateTopItem(context, $"{e.VendorTitle} - {Lang.Text(Resource.String.general_split)}", expenseStatus, e));
            stack.AddView(ViewItem.GenerateTitleItem(context, null, Resource.String.general_expense_details));
            stack.AddView2(ViewItem.GenerateItem(context, e.Category.LabelDateIncurred, Lang.Date(e.DateIncurred), e.Category.LabelDateIncurredState, false));
            stack.AddView2(ViewItem.GenerateItem(context, Lang.Text(Resource.String.form_category), e.CategoryTitle, 1));
            stack.AddView2(ViewItem.GenerateItem(context, e.Category.LabelVendor, e.VendorTitle, e.Category.LabelVendorState));
            // A positive BillableSourceID puts the billable source row in place of the GL code
            // row.
            if (e.BillableSourceID > 0)
            {
                stack.AddView2(ViewItem.GenerateItem(context, Lang.Text(Resource.String.general_billable_source), e.BillableSourceTitle, 1));
            }
            else
            {
                stack.AddView2(ViewItem.GenerateItem(context, Lang.Text(Resource.String.general_gl_code), e.GetGLCodeStringWithoutEmpty(), 1, true, e.GetGLCodeDetailString()));
            }
            stack.AddView2(ViewItem.GenerateItem(context, e.Category.LabelProjectNumber, e.ProjectNumberTitle, e.Category.LabelProjectNumberState));
            stack.AddView2(ViewItem.GenerateItem(context, e.Category.LabelDescription, e.Description, e.Category.LabelDescriptionState, true, null, false, e.AuthorID != Session.UserID));
            stack.AddView2(ViewItem.GenerateItem(context, e.Category.LabelNotes, e.Notes, e.Category.LabelNotesState, true, null, false, e.AuthorID != Session.UserID));

            if (e.PersonalExpense)
            {
                stack.AddView2(ViewItem.GenerateItem(context, Lang.Text(Resource.String.general_personal), e.PersonalExpense ? Lang.Text(Resource.String.general_personal) : Lang.Text(Resource.String.general_business), e.Category.LabelPersonalExpenseState));
            }

            stack.AddView2(ViewItem.GenerateItem(context, Lang.Text(Resource.String.form_expense_total), Currency.GetCurrencyString(e.ExpenseTotal, e.ExpenseUserCountryCode, true, false), 1));
            stack.AddView2(ViewItem.GenerateItem(context, Lang.Text(Resource.String.form_expense_remaining), Currency.GetCurrencyString(e.ExpenseRemaining, e.ExpenseUserCountryCode, true, false), 1));

            stack.AddView(ViewItem.GenerateTitleItem(context, null, Resource.String.general_amounts));
            stack.AddView2(ViewItem.GenerateItem(context, e.Category.LabelUnits, e.Units.ToFixedWithOutTrailZeros(5), e.Category.LabelUnitsState, false));
            stack.AddView2(ViewItem.GenerateItem(context, e.Category.LabelCostPerUnit, Currency.GetCurrencyString(e.CostPerUnit, e.ExpenseCountryCode, true, false), e.Category.LabelCostPerUnitState));
            stack.AddView2(ViewItem.GenerateItem(context, e.Category.LabelCurrency, e.CurrencyTitle, e.Category.LabelCurrencyState));
            stack.AddView2(ViewItem.GenerateItem(context, e.Category.LabelExchangeRate, e.ExchangeRate.ToFixedWithOutTrailZeros(5), e.Category.LabelExchangeRateState));

            if (e.TaxesTotal > decimal.Zero)
            {
                stack.AddView2(ViewItem.GenerateItem(context, Lang.Text(Resource.String.general_amount_tax), Currency.GetCurrencyString(e.TaxesTotal, e.ExpenseCountryCode, true, false), 1, true, e.GetTaxesDetailString()));
            }
            stack.AddView2(ViewItem.GenerateItem(context, e.Category.LabelReceiptTotal, Currency.GetCurrencyString(e.ReceiptTotal, e.ExpenseCountryCode, true, false), e.Category.LabelReceiptTotalState));
            stack.AddView2(ViewItem.GenerateItem(context, e.Category.LabelTotal, Currency.GetCurrencyString(e.Total, e.ExpenseUserCountryCode, true, false), e.Category.LabelTotalState));
            // The split load path never calls LoadReceipts. Split receipts therefore appear only
            // if another fragment sharing mapReceipt already filled this report's entry.
            if (mapReceipt.ContainsKey(e.ReportID))
            {
                List<ReceiptEntity> list = mapReceipt[e.ReportID]?.Where(w => w.ExpenseID == e.ID)?.ToList();
                if (list?.Count > 0)
                {
                    stack.AddView(ViewItem.GenerateTitleItem(context, null, Resource.String.general_receipts));
                    ReceiptInput ractExpenseReceipt = new ReceiptInput(context, WalletActionType.ReadOnly);
                    ractExpenseReceipt.expense = e;
                    ractExpenseReceipt.receipts = list;
                    stack.AddView(ractExpenseReceipt);
                    ractExpenseReceipt.ShowReceipts();
                }
            }
        }

        /// <summary>
        /// Renders a cash advance with fixed resource labels, each passing state 1, not category
        /// labels. A negative Total marks an issue: with Total -200 the header uses title_issue, a
        /// hold uses the issue hold text, and the amount row shows 200 through Math.Abs.
        /// </summary>
        private void ShowCashAdvance(Context context, ExpenseEntity e, LinearLayout stack, List<WorkflowEntity> approvers)
        {
            string title = e.Total < 0 ? Lang.Text(Resource.String.title_issue) : Lang.Text(Resource.String.general_cash_advance);
            string expenseStatus = e.Status;
            if (e.ExpenseState == (int)ExpenseState.Hold)
            {
                expenseStatus = e.Total < 0 ? Lang.Text(Resource.String.receipt_capture_issue_hold) : Lang.Text(Resource.String.receipt_capture_cash_adv_hold);
            }
            stack.AddView(ViewItem.GenerateTopItem(context, title, expenseStatus, e));
            stack.AddView(ViewItem.GenerateTitleItem(context, null, Resource.String.general_expense_details));
            stack.AddView2(ViewItem.GenerateItem(context, Lang.Text(Resource.String.form_date), Lang.Date(e.DateIncurred), 1, false));
            stack.AddView2(ViewItem.GenerateItem(context, Lang.Text(Resource.String.general_project_number), e.ProjectNumberTitle, 1));
            stack.AddView2(ViewItem.GenerateItem(context, Lang.Text(Resource.String.form_description), e.Description, 1, true, null, false, e.AuthorID != Session.UserID));
            stack.AddView2(ViewItem.GenerateItem(context, Lang.Text(Resource.String.general_notes), e.Notes, 1, true, null, false, e.AuthorID != Session.UserID));

            stack.AddView(ViewItem.GenerateTitleItem(context, null, Resource.String.general_amounts));
            stack.AddView2(ViewItem.GenerateItem(context, Lang.Text(Resource.String.general_currency), e.CurrencyTitle, 1, false));
            stack.AddView2(ViewItem.GenerateItem(context, Lang.Text(Resource.String.general_exchange_rate), e.ExchangeRate.ToFixedWithOutTrailZeros(5), 1));
            // Math.Abs is applied to both amounts, so the sign never shows. The issued amount uses
            // ExpenseCountryCode and the other amount ExpenseUserCountryCode.
            stack.AddView2(ViewItem.GenerateItem(context, Lang.Text(Resource.String.form_amount_issued), Currency.GetCurrencyString(Math.Abs(e.ReceiptTotal), e.ExpenseCountryCode, true, false), 1));
            stack.AddView2(ViewItem.GenerateItem(context, Lang.Text(Resource.String.form_amount), Currency.GetCurrencyString(Math.Abs(e.Total), e.ExpenseUserCountryCode, true, false), 1));
            // Approvers are shown as in ShowExpense, with only the first row passing false.
            if (approvers != null && approvers.Count > 0)
            {
                stack.AddView(ViewItem.GenerateTitleItem(context, null, Resource.String.general_approvers));
                for (int i = 0; i < approvers.Count; i++)
                {
                    WorkflowEntity w = approvers[i];
                    stack.AddView2(ViewItem.GenerateItem(context, $"{w.FirstName} {w.LastName}", Lang.Time(w.DateTime), 1, i != 0));
                }
            }
        }
    }
}
