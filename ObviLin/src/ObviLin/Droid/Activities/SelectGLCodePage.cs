/*
 * Shows a searchable, paged list of GL codes for one segment and returns the chosen code to the
 * calling activity. The page reads the expense and that segment's GL code entry from JSON intent
 * extras, builds the adapter, and closes when the adapter raises RowClick. The adapter loads pages
 * through ExpenseController.GetGLCodeList, shows a null placeholder row while a request runs, and
 * asks for the next page when the list is scrolled near its end. A load counter makes callbacks
 * from superseded loads do nothing.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Util;
using Android.Widget;
using Newtonsoft.Json;
using SharedCode.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using SearchView = AndroidX.AppCompat.Widget.SearchView;
using AndroidX.RecyclerView.Widget;
using ObviLin.Droid.Controls;
using SharedCode.Controller;
using SharedCode;

namespace ObviLin.Droid.Activities
{
    [Activity(Label = "@string/m_132", Theme = "@style/AppTheme", ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize, ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    internal class SelectGLCodePage : SelectDataListViewActivity
    {
        private ExpenseEntity expense;
        private GLCodeEntity glCode;
        private SelectGLCodeAdapter adapter;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            expense = JsonConvert.DeserializeObject<ExpenseEntity>(Intent.GetStringExtra(CommonActivity.KEY_Expense) ?? "");
            glCode = JsonConvert.DeserializeObject<GLCodeEntity>(Intent.GetStringExtra(CommonActivity.KEY_GLCode) ?? "");
            // The heading falls back to the m_132 text when the segment has no title of its own.
            Title = Lang.Text("m_247") + " " + (string.IsNullOrEmpty(glCode.GLCodeSegmentTitle) ? Lang.Text("m_132") : glCode.GLCodeSegmentTitle);
            FilterOn = true;
            // The entry's current GLCodeID is passed as the selected ID so its row starts with the
            // checkmark.
            adapter = new SelectGLCodeAdapter(this, glCode.GLCodeID.ToString(), expense, glCode);
            adapter.RowClick += (object s, GLCodeEntity obj) => Finish(obj);
            dataListView.SetAdapter(adapter);
            adapter.PopulateTable();
        }

        public override bool QueryTextChange(string s)
        {
            adapter.FilterPopulateTable(s);
            return true;
        }

        /// <summary>
        /// Only ID, title and description are copied into the incoming entry, so its segment fields
        /// are kept; SelectGLSegmentPage finds the slot to replace by GLCodeSegmentID. With a null
        /// selection the page closes without setting a result.
        /// </summary>
        private void Finish(GLCodeEntity g)
        {
            if (g != null)
            {
                glCode.GLCodeID = g.GLCodeID;
                glCode.GLCodeTitle = g.GLCodeTitle;
                glCode.GLCodeDescription = g.GLCodeDescription;
                var intent = new Intent();
                intent.PutExtra(CommonActivity.KEY_GLCode, JsonConvert.SerializeObject(glCode));
                SetResult(Result.Ok, intent);
            }
            Finish();
        }

        public SelectGLCodePage() : base(false)
        {
        }

    }

    internal class SelectGLCodeAdapter : SelectAdapter
    {
        public event EventHandler<GLCodeEntity> RowClick;
        private string selectedId;
        public List<GLCodeEntity> dataList;

        private SelectGLCodePage page;
        private PageInfoEntity pageInfo;
        private ExpenseEntity expense;
        private GLCodeEntity glCode;
        private ExpenseController expenseController;
        /// <summary>
        /// Incremented by every PopulateTable call; a response callback applies its rows only when
        /// no later call has started since.
        /// </summary>
        private int loadVersion;

        public SelectGLCodeAdapter(SelectGLCodePage page, string selectedId, ExpenseEntity expense, GLCodeEntity glCode)
        {
            this.page = page;
            this.selectedId = selectedId;
            this.expense = expense;
            this.glCode = glCode;
            dataList = new List<GLCodeEntity>();
            pageInfo = new PageInfoEntity();
            expenseController = new ExpenseController();

            // Loads the next page when the last fully visible row passes 80% of the loaded rows:
            // with 50 rows loaded the threshold is 40, so row 41 triggers a load, provided no load
            // is running and PageStart is still below TotalRows.
            page.dataListView.ScrollChange += (object s, Android.Views.View.ScrollChangeEventArgs e) =>
            {
                if (!IsLoading)
                {
                    var layoutManager = (LinearLayoutManager)page.dataListView.GetLayoutManager();
                    var visibleRow = (double?)layoutManager?.FindLastCompletelyVisibleItemPosition();
                    var nextPage = dataList.Count * 0.8;
                    if (visibleRow > nextPage && visibleRow != null && pageInfo != null && pageInfo.PageStart < pageInfo.TotalRows)
                    {
                        PopulateTable();
                    }
                }
            };

        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            if (holder is SelectViewHolder)
            {
                SelectViewHolder viewHolder = holder as SelectViewHolder;
                var data = dataList[position];
                viewHolder.ID = data.GLCodeID.ToString();
                viewHolder.Title.Text = data.GLCodeTitle + " - " + data.GLCodeDescription;
                viewHolder.SubTitle.Visibility = Android.Views.ViewStates.Gone;
                viewHolder.ImgSelected.Visibility = selectedId == data.GLCodeID.ToString() ? Android.Views.ViewStates.Visible : Android.Views.ViewStates.Gone;
            }
        }

        public override int GetItemViewType(int position)
        {
            // Null entries are the placeholder appended while a page loads and are drawn as
            // loading rows.
            return dataList[position] != null ? VIEW_TYPE_ITEM : VIEW_TYPE_LOADING;
        }

        public override int ItemCount => dataList?.Count ?? 0;

        public override void RowSelected(int position)
        {
            var data = dataList[position];
            selectedId = data.GLCodeID.ToString();
            // The whole list is redrawn so the checkmark moves off the previously selected row
            // before the page is told about the choice.
            NotifyDataSetChanged();
            RowClick?.Invoke(this, data);
        }

        public override async void PopulateTable(string find = null)
        {
            // An empty filter before any search has been made is ignored, so clearing an untouched
            // search box does not reload the list.
            if (string.IsNullOrEmpty(pageInfo.SearchString) && find != null && string.IsNullOrEmpty(find))
            {
                return;
            }
            IsLoading = true;
            int version = ++loadVersion;
            // A non-null find starts a new search: the list is emptied and paging restarts at 0; a
            // null find appends the next page of the current search.
            if (find != null)
            {
                dataList.Clear();
                NotifyDataSetChanged();
                pageInfo.SearchString = find;
                pageInfo.PageStart = 0;
            }
            dataList.Add(null);
            NotifyItemInserted(dataList.Count - 1);
            bool loadMore = await expenseController.GetGLCodeList(glCode, expense, pageInfo, (List<GLCodeEntity> list, PageInfoEntity page) =>
            {
                // A newer call has taken over, so this page is dropped instead of being added to
                // the fresh list.
                if (version != loadVersion)
                {
                    return;
                }
                // After removing the placeholder, Count equals its old index: with 20 rows plus
                // the placeholder, index 20 is removed and Count becomes 20, the position reported
                // to NotifyItemRemoved.
                dataList.RemoveAt(dataList.Count - 1);
                NotifyItemRemoved(dataList.Count);
                dataList.AddRange(list);
                NotifyDataSetChanged();
                pageInfo.TotalRows = page.TotalRows;
                pageInfo.SetNextPageStart();
                IsLoading = false;
            });

            // Runs after the request returns and toggles the page's empty-state view by the row
            // count.
            if (dataList.Count == 0)
            {
                this.page.ShowNoData();
            }
            else
            {
                this.page.HideNoData();
            }
        }

    }
}
