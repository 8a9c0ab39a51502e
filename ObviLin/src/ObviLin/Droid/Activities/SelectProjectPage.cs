/*
 * Shows a searchable, paged list of projects for an expense and returns the chosen project to the
 * caller as JSON. The adapter fetches pages through ExpenseController.GetProjectList, uses a null
 * placeholder as a loading row, and loads more when the user scrolls near the end; picking a row
 * raises RowClick, which closes the page with that project. When the session or the expense allows
 * private projects, an add action creates a project through ExpenseController.AddProject and
 * returns it the same way.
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
using Android.Views;

namespace ObviLin.Droid.Activities
{
    [Activity(Label = "@string/m_210", Theme = "@style/AppTheme", ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize, ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    internal class SelectProjectPage : SelectDataListViewActivity
    {
        private ExpenseEntity expense;
        private SelectProjectAdapter adapter;
        private IMenuItem btnAdd;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            expense = JsonConvert.DeserializeObject<ExpenseEntity>(Intent.GetStringExtra(CommonActivity.KEY_Expense) ?? "");
            // The heading uses the category's project label when there is one, otherwise the m_210
            // text.
            Title = Lang.Text("m_247") + " " + (string.IsNullOrEmpty(expense.Category?.LabelProjectNumber) ? Lang.Text("m_210") : expense.Category.LabelProjectNumber);
            FilterOn = true;
            // The expense's current ProjectNumberID marks the initially selected row.
            adapter = new SelectProjectAdapter(this, expense?.ProjectNumberID.ToString(), expense);
            adapter.RowClick += (object s, ProjectEntity obj) => Finish(obj);
            dataListView.SetAdapter(adapter);
            adapter.PopulateTable();
        }

        public override bool QueryTextChange(string s)
        {
            adapter.FilterPopulateTable(s);
            return true;
        }

        /// <summary>
        /// The whole project entity is returned under KEY_Project; a null project closes the page
        /// without a result.
        /// </summary>
        private void Finish(ProjectEntity obj)
        {
            if(obj != null)
            {
                var intent = new Intent();
                intent.PutExtra(CommonActivity.KEY_Project, JsonConvert.SerializeObject(obj));
                SetResult(Result.Ok, intent);
            }
            Finish();
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            base.OnCreateOptionsMenu(menu);
            // The add action exists only under one of the two permissions; otherwise btnAdd stays
            // null.
            if (Session.AllowPrivateProjects || expense.PrivateProjectPermission)
            {
                btnAdd = menu.Add(0, View.GenerateViewId(), 0, Resource.String.m_337)
                    .SetIcon(Resource.Drawable.ic_action_add);
                btnAdd.SetShowAsAction(ShowAsAction.IfRoom);
            }
            return true;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // With no add button, btnAdd?.ItemId is null and the comparison is false, so every
            // item falls through to the base handler.
            if (item.ItemId == btnAdd?.ItemId)
            {
                var expenseController = new ExpenseController();
                // The callback builds a minimal project from the new ID and title and closes the
                // page with it, as if it had been picked from the list.
                expenseController.AddProject(expense.AuthorID, expense.Category?.LabelProjectNumber, (long id, string title) =>
                {
                    var project = new ProjectEntity();
                    project.ID = id;
                    project.ProjectNumberTitle = title;
                    SelectedID = "0";
                    Finish(project);
                }, null, new Loading(this));
            }

            return base.OnOptionsItemSelected(item);
        }

        public SelectProjectPage() : base(false)
        {
        }
    }

    internal class SelectProjectAdapter : SelectAdapter
    {
        public event EventHandler<ProjectEntity> RowClick;
        private string selectedId;
        public List<ProjectEntity> dataList;

        private SelectProjectPage page;
        private PageInfoEntity pageInfo;
        private ExpenseEntity expense;
        private ExpenseController expenseController;

        public SelectProjectAdapter(SelectProjectPage page, string selectedId, ExpenseEntity expense)
        {
            this.page = page;
            this.selectedId = selectedId;
            this.expense = expense;
            dataList = new List<ProjectEntity>();
            pageInfo = new PageInfoEntity();
            expenseController = new ExpenseController();

            // Same paging rule as the GL code list: with 20 rows loaded the threshold is 16, so
            // once row 17 is fully visible a new page is requested, if none is loading and
            // PageStart is below TotalRows.
            page.dataListView.ScrollChange += (object s, View.ScrollChangeEventArgs e) => {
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
                viewHolder.ID = data.ID.ToString();
                viewHolder.Title.Text = data.ProjectNumberTitle;
                viewHolder.SubTitle.Visibility = Android.Views.ViewStates.Gone;
                // Only the row whose ID equals selectedId shows the checkmark.
                viewHolder.ImgSelected.Visibility = selectedId == data.ID.ToString() ? Android.Views.ViewStates.Visible : Android.Views.ViewStates.Gone;
            }
        }

        public override int GetItemViewType(int position)
        {
            // A null entry is the loading placeholder.
            return dataList[position] != null ? VIEW_TYPE_ITEM : VIEW_TYPE_LOADING;
        }

        public override int ItemCount => dataList?.Count ?? 0;

        public override void RowSelected(int position)
        {
            var data = dataList[position];
            selectedId = data.ID.ToString();
            // Redraws every row so the checkmark moves before RowClick closes the page.
            NotifyDataSetChanged();
            RowClick?.Invoke(this, data);
        }

        public override async void PopulateTable(string find = null)
        {
            // An empty filter with no prior search is ignored, so the first, unfiltered list is
            // not reloaded.
            if (string.IsNullOrEmpty(pageInfo.SearchString) && find != null && string.IsNullOrEmpty(find))
            {
                return;
            }
            IsLoading = true;
            // A non-null find is a new search: rows are cleared and paging restarts at 0; null
            // continues the current search with its next page.
            if (find != null)
            {
                dataList.Clear();
                NotifyDataSetChanged();
                pageInfo.SearchString = find;
                pageInfo.PageStart = 0;
            }
            dataList.Add(null);
            NotifyItemInserted(dataList.Count - 1);
            // There is no load counter here, so each response is applied when it arrives;
            // IsLoading stays set until a callback runs, which blocks scroll paging meanwhile.
            bool loadMore = await expenseController.GetProjectList(expense, pageInfo, (List<ProjectEntity> list, PageInfoEntity page) =>
            {
                // Removing the placeholder leaves Count equal to its old index, which is the
                // position passed to NotifyItemRemoved.
                dataList.RemoveAt(dataList.Count -1);
                NotifyItemRemoved(dataList.Count);
                dataList.AddRange(list);
                NotifyDataSetChanged();
                pageInfo.TotalRows = page.TotalRows;
                pageInfo.SetNextPageStart();
                IsLoading = false;
            });

            // The empty-state view follows the row count once the request returns.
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
