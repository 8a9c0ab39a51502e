/*
 * Builds a form for creating or editing a report: an author spinner (only when creating), a name
 * field, one control per custom report field, and a summary field. OnCreate adds the fixed
 * controls and starts LoadReportFields, which fetches the report and its fields, fills the author
 * list, and inserts the custom controls before the summary. Every control's change callback runs
 * EnableSaveButton, which enables the toolbar save item only while IsValidated passes. SaveReport
 * copies the control values back into reportFieldList by position, sends everything to
 * ReportController.AddChangeReport, and on success returns the saved report to the caller as JSON.
 */
using SharedCode;
using SharedCode.Controller;
using SharedCode.Entity;
using System;
using System.Collections.Generic;
using ObviLin.Droid.Controls;
using Android.App;
using Android.OS;
using Android.Content.PM;
using Android.Content;
using System.Linq;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using ObviLin.Droid.Common;

namespace ObviLin.Droid.Activities
{
    [Activity(Label = "@string/m_161", Theme = "@style/AppTheme", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize, ScreenOrientation = ScreenOrientation.Portrait)]
    class EditReportPage : CommonLinearLayoutActivity
    {
        /// <summary>
        /// Holds only the ID from the intent at first; LoadReportFields replaces it with the
        /// fetched entity, and a successful save updates it before it is sent back.
        /// </summary>
        private ReportEntity report;
        /// <summary>
        /// Kept in the same order as the custom controls in the layout, because SaveReport matches
        /// each entry to a control by position.
        /// </summary>
        private List<ReportFieldEntity> reportFieldList;
        private ReportController reportController;
        private UserController userController;

        private InputItemSpinner userInput;
        private InputItemTextField txtReportName;
        private InputItemTextField txtReportSummary;

        /// <summary>
        /// Stays null until OnCreateOptionsMenu runs, so code that can run earlier reaches it
        /// through null-conditional calls.
        /// </summary>
        private IMenuItem btnSave;
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            reportController = new ReportController();
            userController = new UserController();

            report = new ReportEntity();
            // A missing extra gives 0, which the rest of the page treats as creating a new report.
            report.ID = Intent.GetLongExtra(KEY_ID, 0);

            // An ID above zero uses the m_160 title; otherwise it uses m_161.
            this.SetTitle(report.ID > 0 ? Resource.String.m_160 : Resource.String.m_161);

            userInput = new InputItemSpinner(this, Resource.String.m_2, true, false, 0, ValidateType.Select, () =>
            {
                EnableSaveButton();
            });
            // The spinner is added to the layout only for a new report. For an existing report it
            // is still filled and its value is still sent on save.
            if (report.ID == 0)
            {
                layout.AddView(userInput);
            }

            txtReportName = new InputItemTextField(this, Resource.String.m_171, false, false, "", ValidateType.EmptyText, () =>
            {
                EnableSaveButton();
            });
            layout.AddView(txtReportName);

            txtReportSummary = new InputItemTextField(this, Resource.String.m_170, false, false, "", ValidateType.EmptyText, () =>
            {
                EnableSaveButton();
            }, null, true, null, true, 3);
            txtReportSummary.bottomLine.Visibility = ViewStates.Invisible;
            layout.AddView(txtReportSummary);

            // LoadReportFields is async void, so OnCreate returns before the report data and
            // custom controls arrive.
            LoadReportFields(report.ID);
        }
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            base.OnCreateOptionsMenu(menu);
            btnSave = menu.Add(0, View.GenerateViewId(), 0, Resource.String.m_475);
            btnSave.SetIcon(Resource.Drawable.btn_save);
            btnSave.SetShowAsAction(ShowAsAction.IfRoom);
            // The menu can be built after the controls already hold values, so the current
            // validation state is applied to the new item here.
            EnableSaveButton();
            return true;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Android.Resource.Id.Home)
            {
                // With unsaved changes, the first action saves, and the page closes only if the
                // save succeeds. The second action closes without saving.
                if (IsChanged())
                {
                    Popup.Alert2(Lang.Text("m_338"),
                        Popup.AlertAction(Lang.Text("m_242"), () =>
                        {
                            SaveReport();
                        }),
                        Popup.AlertAction(Lang.Text("m_174"), () =>
                        {
                            Finish();
                        }, null, ActionStyle.Cancel));
                }
                else
                {
                    Finish();
                }
                return true;
            }
            else if (item.ItemId == btnSave.ItemId)
            {
                SaveReport();
                return false;
            }
            return false;
        }

        public void EnableSaveButton()
        {
            var valid = IsValidated();
            btnSave?.SetEnabled(valid);
            // The icon is drawn fully opaque (255) when enabled and at 64 when disabled. If
            // btnSave is null, the whole chain is skipped.
            btnSave?.Icon.SetAlpha(btnSave.IsEnabled ? 255 : 64);
        }
        async void LoadReportFields(long reportId)
        {
            (reportFieldList, report) = await reportController.GetReportFields(reportId);

            userController.GetAuthoringUser(SharedCode.WebService.ItemTypeEnum.None, 0, (userList) =>
            {
                userInput.SetDataList(userList.Select(s => new KeyValuePair<long, string>(s.ID, s.UserName)).ToList());

                // The author is picked in this order: the report's own author if above 0, then the
                // signed-in user if present in the list, then the first listed user; an empty list
                // leaves it unset. Example: a new report (AuthorUserID 0) whose list lacks
                // Session.UserID selects userList[0].
                if (report != null && report.AuthorUserID > 0) 
                {
                    userInput.SetValue(report.AuthorUserID, true);
                }
                else if (userList.Where(w => w.ID == Session.UserID).Count() > 0)
                {
                    userInput.SetValue(Session.UserID, true);
                }
                else if (userList.Count > 0)
                {
                    userInput.SetValue(userList[0].ID, true);
                }
            });

            txtReportName.SetValue(report.ReportTitle, true);
            txtReportSummary.SetValue(report.Summary, true);

            // Each control is inserted at ChildCount - 1, just before the summary, which stays
            // last. Example for a new report: the children are spinner, name, summary (3), so the
            // first field goes to index 2 and the second to index 3. The fields therefore keep
            // list order between the name and the summary.
            foreach (var item in reportFieldList)
            {
                // FieldType 0 gets a text field and 1 gets a date picker; other types get no
                // control.
                if (item.FieldType == 0)
                {
                    InputItemTextField txtControl = new InputItemTextField(this, item.FieldTitle, false, false, item.ValueText, ValidateType.EmptyText, () =>
                      {
                          EnableSaveButton();
                      });
                    layout.AddView(txtControl, layout.ChildCount - 1);
                }
                else if (item.FieldType == 1)
                {
                    InputItemDatePicker datePicker = new InputItemDatePicker(this, SupportFragmentManager, item.FieldTitle, false, false, ValidateType.Date, () =>
                       {
                           EnableSaveButton();
                       });
                    if (item.ValueDate.HasValue)
                    {
                        datePicker.SetValue(item.ValueDate.Value, true);
                    }
                    layout.AddView(datePicker, layout.ChildCount - 1);
                }
            }
        }
        async void SaveReport()
        {
            Loading loading = new Loading(this);
            loading.Show();
            try
            {
                // The custom fields follow the report name in reportFieldList order (the author
                // spinner comes before the name only when creating).
                for (int i = 0; i < reportFieldList.Count; i++)
                {
                    // Example: when creating, the name is child 1, so field i = 0 is read from
                    // child 2 and i = 1 from child 3. When editing, there is no spinner, so the
                    // name is child 0.
                    var child = layout.GetChildAt(layout.IndexOfChild(txtReportName) + 1 + i);
                    if (child is InputItemTextField)
                    {
                        reportFieldList[i].ValueText = (child as InputItemTextField).GetValue();
                    }
                    else if (child is InputItemDatePicker)
                    {
                        var dateReportObj = (child as InputItemDatePicker).GetValue();
                        reportFieldList[i].ValueDate = dateReportObj;
                    }
                }
                
                // A positive result is taken as the saved report's ID. Any other result only hides
                // the loading indicator and leaves the page open.
                long result = await reportController.AddChangeReport(report.ID, userInput.GetValue(), txtReportName.GetValue(), txtReportSummary.GetValue(), reportFieldList);
                loading.Hide();
                if (result > 0)
                {
                    report.ID = result;
                    report.ReportTitle = txtReportName.GetValue();
                    report.Summary = txtReportSummary.GetValue();
                    report.AuthorUserID = userInput.GetValue();

                    Intent data = new Intent();
                    data.PutExtra(KEY_ID, result);
                    data.PutExtra(KEY_Name, txtReportName.GetValue());
                    // The caller receives the new ID, the name, and the whole updated report
                    // serialized with Newtonsoft.Json.
                    data.PutExtra(KEY_Report, Newtonsoft.Json.JsonConvert.SerializeObject(report));
                    SetResult(Result.Ok, data);
                    Finish();
                }

            }
            catch (Exception ex)
            {
                // The loading indicator is hidden here as well, so a failed call does not leave it
                // on screen.
                loading.Hide();
                Popup.Error(ex);
            }
        }
    }
}
