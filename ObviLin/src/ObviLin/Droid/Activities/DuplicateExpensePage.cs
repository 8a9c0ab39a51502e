/*
 * Shows an expense alongside its possible duplicates and lets the user view those duplicates or
 * comment on the expense. OnCreate reads the current expense, the duplicate list and the comments
 * from JSON intent extras, then hands them to a DuplicateExpenseAdapter. Tapping a duplicate goes
 * to ViewExpense, which opens ViewExpensePage; the adapter's comment button goes to AddComment,
 * which opens CommentPage. Comments returned from CommentPage replace the held list and set
 * needUpdateParent, and Finish then passes the count and the comments back to the caller.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using Newtonsoft.Json;
using SharedCode;
using SharedCode.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using ObviLin.Droid.Common;
using ObviLin.Droid.Controls;
using Environment = Android.OS.Environment;
using File = Java.IO.File;


namespace ObviLin.Droid.Activities {
    [Activity(Label = "@string/m_720", Theme = "@style/AppTheme", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize, ScreenOrientation = ScreenOrientation.Portrait)]
    class DuplicateExpensePage : SelectDataListViewActivity {

        DuplicateExpenseEntity currentExpense;
        List<DuplicateExpenseEntity> dataList;
        DuplicateExpenseAdapter adapter;
        List<CommentEntity> commentList;

        public bool viewMode;

        public DuplicateExpensePage() : base(false) {
        }

        protected override void OnCreate(Bundle savedInstanceState) {

            base.OnCreate(savedInstanceState);

            SetTitle(Resource.String.m_749);

            currentExpense = JsonConvert.DeserializeObject<DuplicateExpenseEntity>(Intent.GetStringExtra(KEY_Expense) ?? "");
            // This extra has no fallback, so the intent must carry KEY_ExpenseList.
            dataList = Intent.GetStringArrayListExtra(KEY_ExpenseList).Select(s => JsonConvert.DeserializeObject<DuplicateExpenseEntity>(s)).ToList();
            commentList = JsonConvert.DeserializeObject<List<CommentEntity>>(Intent.GetStringExtra(KEY_CommentList) ?? "");

            // Defaults to false when the extra is absent; it is only passed on to ViewExpensePage.
            viewMode = Intent.GetBooleanExtra(KEY_ViewMode, false);

            adapter = new DuplicateExpenseAdapter(this, currentExpense, dataList) { };
            adapter.RowClick += (s, obj) => {
                ViewExpense(obj);
            };

            dataListView.SetAdapter(adapter);
        }

        /// <summary>
        /// Entries with CanView false only show an alert.
        /// </summary>
        public void ViewExpense(DuplicateExpenseEntity de) {

            if (de.CanView) {

                // Builds one ReportEntity per distinct ReportID, and the first entry for an ID
                // supplies its fields. For example, duplicates in reports 7, 7 and 9 give two
                // entries. currentExpense is not included.
                var reportList = new Dictionary<long, ReportEntity>();
                foreach(var dd in dataList) {
                    if(!reportList.ContainsKey(dd.ReportID)) {
                        var rep = new ReportEntity();
                        rep.ID = dd.ReportID;
                        rep.ReportTitle = dd.ReportTitle;
                        rep.TrackingID = dd.TrackingID;
                        rep.AuthorUserID = dd.AuthorID;
                        reportList.Add(dd.ReportID, rep);
                    }
                }
                
                var i = new Intent(this, typeof(ViewExpensePage));
                i.PutExtra(KEY_Report, JsonConvert.SerializeObject(reportList));
                i.PutExtra(KEY_ExpenseID, de.ExpenseID);
                i.PutExtra(KEY_ApproveMode, false);
                i.PutExtra(KEY_ViewMode, viewMode);
                i.PutExtra(KEY_DuplicateExpenseMode, true);
                var expenseList = new List<ExpenseEntity>();
                // ExpenseID is copied into ID on the list's own objects, which the adapter also
                // holds. Adding them to a List<ExpenseEntity> passes them on as ExpenseEntity.
                dataList.ForEach(d => {
                    d.ID = d.ExpenseID;
                    expenseList.Add(d);
                });
                i.PutExtra(KEY_ExpenseList, JsonConvert.SerializeObject(expenseList));
                // OnActivityResult acts only on the CommentPage request, so nothing is done with
                // this result.
                StartActivityForResult(i, REQUEST_ViewExpensePage);
            } else {
                Popup.Alert(Lang.Text(Resource.String.m_768));
            }
        }

        public void AddComment() {

            var i = new Intent(this, typeof(CommentPage));
            // Comments are keyed by currentExpense.ID, while ViewExpense sends ExpenseID.
            i.PutExtra(KEY_RequestID, this.currentExpense.ID);
            i.PutExtra(KEY_IsReport, false);
            i.PutExtra(KEY_CommentList, JsonConvert.SerializeObject(this.commentList));
            StartActivityForResult(i, REQUEST_CommentPage);
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data) {

            // Only an Ok result with data replaces the comments; a cancel keeps the previous list
            // and leaves needUpdateParent unchanged.
            if (requestCode == REQUEST_CommentPage && resultCode == Result.Ok && data != null) {
                commentList = JsonConvert.DeserializeObject<List<CommentEntity>>(data.GetStringExtra(KEY_CommentList));
                needUpdateParent = true;
            }
        }

        public override void Finish() {

            // The result is set only when comments changed, and it is set before base.Finish so
            // that it reaches the caller.
            if(needUpdateParent) {
                var i = new Intent();
                i.PutExtra(KEY_NeedUpdateParent, needUpdateParent);
                // KEY_Num is 0 when commentList is null, and the comment list extra is added only
                // when it is non-empty.
                i.PutExtra(KEY_Num, commentList?.Count ?? 0);

                if (commentList?.Count > 0) {
                    i.PutExtra(KEY_CommentList, JsonConvert.SerializeObject(commentList));
                }

                SetResult(Result.Ok, i);
            }

            base.Finish();
        }
    }
}
