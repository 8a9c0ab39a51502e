/*
 * Lists one selector per GL code segment of an expense and returns the edited expense when the
 * page closes. Tapping a selector opens SelectGLCodePage for that segment; the returned code
 * replaces the matching entry in GLCodeList and its selector. Segments after the changed one are
 * then re-queried one by one with the updated expense, auto-filling a segment that has a single
 * option and clearing one whose current code is no longer offered.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using ObviLin.Droid.Controls;
using Newtonsoft.Json;
using SharedCode;
using SharedCode.Controller;
using SharedCode.Entity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObviLin.Droid.Activities
{
    [Activity(Label = "@string/m_102", Theme = "@style/AppTheme", ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize, ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    internal class SelectGLSegmentPage : CommonLinearLayoutActivity
    {
        private ExpenseEntity expense;
        private ExpenseController expenseController;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            expense = JsonConvert.DeserializeObject<ExpenseEntity>(Intent.GetStringExtra(CommonActivity.KEY_Expense) ?? "");
            expenseController = new ExpenseController();

            Title = Lang.Text("m_247") + " " + Lang.Text("m_132");

            // Selectors are added in GLCodeList order, and RefreshGLCode and OnActivityResult rely
            // on the child at a given index belonging to the list entry at that same index.
            foreach (var glcodeEntity in expense.GLCodeList)
            {
                var inputItemSelect = new InputItemSelect(this, glcodeEntity.GLCodeSegmentTitle, true, false, "", ValidateType.Select, null, null, () =>
                {
                    var intnt = new Intent(this, typeof(SelectGLCodePage));
                    intnt.PutExtra(CommonActivity.KEY_Expense, JsonConvert.SerializeObject(expense));
                    // The entry is looked up again by segment ID at tap time rather than taken
                    // from glcodeEntity, because OnActivityResult replaces list entries with new
                    // objects.
                    intnt.PutExtra(CommonActivity.KEY_GLCode, JsonConvert.SerializeObject(expense.GLCodeList.Where(w => w.GLCodeSegmentID == glcodeEntity.GLCodeSegmentID).FirstOrDefault()));
                    StartActivityForResult(intnt, CommonActivity.REQUEST_SelectGLCodePage);
                });
                inputItemSelect.SetValue(glcodeEntity.GLCodeID.ToString(), glcodeEntity.getIDTitleString());
                // Locked segments stay editable only for accounting sessions.
                if (!Session.IsAccounting && glcodeEntity.Locked)
                {
                    inputItemSelect.Disable();
                }
                layout.AddView(inputItemSelect);
            }
        }

        /// <summary>
        /// Handles one segment per call and recurses to the next from the response callback; the
        /// chain stops at the end of the list or when a segment's query returns no codes. Example:
        /// a single returned code is filled in; three codes that do not include the current ID
        /// reset it to 0 and empty text; otherwise the segment keeps its value.
        /// </summary>
        private async void RefreshGLCode(int idx)
        {
            if (idx < expense.GLCodeList.Count)
            {
                await expenseController.GetGLCodeList(expense.GLCodeList[idx], expense, new PageInfoEntity(), (List<GLCodeEntity> list, PageInfoEntity page) =>
                {
                    if (list != null && list.Count > 0)
                    {
                        var inputItemSelect = (InputItemSelect)layout.GetChildAt(idx);
                        var item = list[0];
                        if (list.Count == 1)
                        {
                            inputItemSelect.SetValue(item.GLCodeID.ToString(), item.getIDTitleString());
                            expense.GLCodeList[idx].GLCodeID = item.GLCodeID;
                            expense.GLCodeList[idx].GLCodeTitle = item.GLCodeTitle;
                            expense.GLCodeList[idx].GLCodeDescription = item.GLCodeDescription;
                        }
                        else if (list.Where(w => w.GLCodeID == expense.GLCodeList[idx].GLCodeID).Count() == 0)
                        {
                            inputItemSelect.SetValue("0", "");
                            expense.GLCodeList[idx].GLCodeID = 0;
                            expense.GLCodeList[idx].GLCodeTitle = "";
                            expense.GLCodeList[idx].GLCodeDescription = "";
                        }
                        RefreshGLCode(idx + 1);
                    }
                });
            }
        }

        /// <summary>
        /// Every close that goes through Finish returns the expense, changed or not, with an Ok
        /// result.
        /// </summary>
        public override void Finish()
        {
            var intent = new Intent();
            intent.PutExtra(CommonActivity.KEY_Expense, JsonConvert.SerializeObject(expense));
            SetResult(Result.Ok, intent);
            base.Finish();
        }

        protected override void OnActivityResult(int requestCode, [Android.Runtime.GeneratedEnum] Result resultCode, Intent data)
        {
            if (requestCode == CommonActivity.REQUEST_SelectGLCodePage && resultCode == Result.Ok && data != null)
            {
                GLCodeEntity glCode = JsonConvert.DeserializeObject<GLCodeEntity>(data.GetStringExtra(CommonActivity.KEY_GLCode) ?? "");
                // The returned entry still carries its segment ID, because SelectGLCodePage copies
                // only the code fields into the entry it was given.
                int idx = expense.GLCodeList.FindIndex(w => w.GLCodeSegmentID == glCode.GLCodeSegmentID);
                expense.GLCodeList[idx] = glCode;
                var inputItemSelect = (InputItemSelect)layout.GetChildAt(idx);
                inputItemSelect.SetValue(glCode.GLCodeID.ToString(), glCode.getIDTitleString());
                // Only segments after the changed one are refreshed, each query seeing the new
                // choice in the expense.
                RefreshGLCode(idx + 1);
            }
            base.OnActivityResult(requestCode, resultCode, data);
        }

    }
}
