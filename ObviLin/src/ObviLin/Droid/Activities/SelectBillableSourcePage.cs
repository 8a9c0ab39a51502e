/*
 * Lets the user choose a billable source for an expense and returns it as JSON to the caller. The
 * page reads the expense from the intent and attaches SelectBillableSourceAdapter. The adapter
 * loads pages from ExpenseController, pulls the next page when the user scrolls near the end, and
 * restarts from the first page on a new search. A row tap or a newly added source closes the page
 * with that source. The add button appears only when the session or the expense permits private
 * billable sources.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content.PM;
using ObviLin.Droid.Controls;
using SharedCode.Controller;
using SharedCode.Entity;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using SharedCode;
using Newtonsoft.Json;
using SharedCode.WebService;

namespace ObviLin.Droid.Activities
{
    [Activity(Label = "@string/m_056", Theme = "@style/AppTheme", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize, ScreenOrientation = ScreenOrientation.Portrait)]
    class SelectBillableSourcePage : SelectDataListViewActivity
    {
        private ExpenseEntity expense;
        SelectBillableSourceAdapter adapter;
        IMenuItem btnAdd = null;

        public SelectBillableSourcePage() : base(false)
        {
        }
        
        protected override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // A missing extra becomes an empty string, which Newtonsoft deserializes to null; this
            // is why expense is accessed with ?. below.
            expense = JsonConvert.DeserializeObject<ExpenseEntity>(this.Intent.GetStringExtra(CommonActivity.KEY_Expense) ?? "");
            Title = Lang.Text("m_247") + " " + Lang.Text("m_056");
            FilterOn = true;
            // The expense's current source ID marks which row shows the tick.
            adapter = new SelectBillableSourceAdapter(this, expense?.BillableSourceID.ToString(), expense);
            adapter.RowClick += (s, obj) =>
            {
                Finish(obj as BillableSourceEntity);
            };
            dataListView.SetAdapter(adapter);
            adapter.PopulateTable();
        }

        public override bool QueryTextChange(string s)
        {
            // Every change in the search text reruns the filtered load.
            adapter.FilterPopulateTable(s);
            return true;
        }


        private void Finish(BillableSourceEntity obj)
        {
            if (obj != null)
            {
                var intent = new Android.Content.Intent();
                intent.PutExtra(CommonActivity.KEY_BillableSource, JsonConvert.SerializeObject(obj));
                SetResult(Result.Ok, intent);
            }

            Finish();
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            base.OnCreateOptionsMenu(menu);

            // Without either permission btnAdd stays null, so the comparison in
            // OnOptionsItemSelected never matches.
            if (Session.AllowPrivateBillableSources || (expense?.PrivateBillableSourcesPermission ?? false))
            {
                btnAdd = menu.Add(0, View.GenerateViewId(), 0, Resource.String.add).SetIcon(Resource.Drawable.toolbar_add);
                btnAdd.SetShowAsAction(ShowAsAction.Always);
            }

            return true;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == btnAdd?.ItemId)
            {
                ExpenseController ec = new ExpenseController();
                ec.AddBillableSource(expense.AuthorID, (source) =>
                {
                    SelectedID = "0";
                    Finish(source);
                }, null, new Loading(this));
            }

            // The base handler runs even after the add button was handled.
            return base.OnOptionsItemSelected(item);
        }
    }

    class SelectBillableSourceAdapter : SelectAdapter
    {
        private string selectedId;
        public List<BillableSourceEntity> dataList;
        private SelectBillableSourcePage page;
        /// <summary>
        /// Holds the search string, next page start and total rows across loads.
        /// </summary>
        private PageInfoEntity pageInfo;
        private ExpenseEntity expense;
        private ExpenseController expenseController;

        public event EventHandler<BillableSourceEntity> RowClick;

        public SelectBillableSourceAdapter(SelectBillableSourcePage page, string selectedId, ExpenseEntity expense) : base()
        {
            this.page = page;
            this.selectedId = selectedId;
            this.expense = expense;

            dataList = new List<BillableSourceEntity>();
            pageInfo = new PageInfoEntity();
            expenseController = new ExpenseController();

            // Loads the next page once the last fully visible row passes 80% of the loaded count,
            // provided no load is running and rows remain. Example: with 50 rows loaded the
            // threshold is 40, so position 41 triggers a load. A null position makes the
            // comparison false.
            page.dataListView.ScrollChange += (s, e) =>
            {
                if (!IsLoading)
                {
                    var layoutManager = (LinearLayoutManager)page.dataListView.GetLayoutManager();
                    var lastCompletelyVisibleItemPosition = layoutManager?.FindLastCompletelyVisibleItemPosition();
                    var visibleItemPosition = (double?)lastCompletelyVisibleItemPosition;
                    var last80PercentPosition = dataList.Count * 0.8;
                    if (visibleItemPosition > last80PercentPosition && visibleItemPosition != null && pageInfo != null &&
                        pageInfo.PageStart < pageInfo.TotalRows)
                    {
                        PopulateTable();
                    }
                }

            };
        }

        public override void OnBindViewHolder(AndroidX.RecyclerView.Widget.RecyclerView.ViewHolder holder, int position)
        {
            if (holder is SelectViewHolder)
            {
                var itemHolder = holder as SelectViewHolder;
                var data = dataList[position];
                itemHolder.ID = data.ID.ToString();
                itemHolder.Title.Text = data.BillableSourceTitle;
                itemHolder.SubTitle.Visibility = ViewStates.Gone;
                // Only the row matching selectedId shows the tick.
                itemHolder.ImgSelected.Visibility = selectedId == data.ID.ToString() ? ViewStates.Visible : ViewStates.Gone;
            }
        }

        public override int GetItemViewType(int position)
        {
            // A null entry is the loading placeholder appended during a fetch.
            if (dataList[position] != null)
            {
                return VIEW_TYPE_ITEM;
            }
            return VIEW_TYPE_LOADING;
        }

        public override int ItemCount => dataList?.Count ?? 0;

        /// <summary>
        /// Moves the tick to the tapped row, redraws all rows, then raises RowClick, which closes
        /// the page.
        /// </summary>
        public override void RowSelected(int position)
        {
            var data = dataList[position];
            selectedId = data.ID.ToString();
            NotifyDataSetChanged();
            RowClick?.Invoke(this, data);
        }

        /// <summary>
        /// A null find loads the next page of the current search, while a non-null find starts a
        /// new search from the first page. Clearing a search that is already empty returns at once,
        /// so no data is reloaded.
        /// </summary>
        public override async void PopulateTable(string find = null)
        {
            if (string.IsNullOrEmpty(pageInfo.SearchString) && find != null && string.IsNullOrEmpty(find))
            {
                return;
            }
            IsLoading = true;
            if (find != null)
            {
                dataList.Clear();
                NotifyDataSetChanged();
                pageInfo.SearchString = find;
                pageInfo.PageStart = 0;
            }
            // The null placeholder shows as a loading row until the callback removes it.
            dataList.Add(null);
            NotifyItemInserted(dataList.Count - 1);

            var result = await expenseController.GetBillableSourceList(expense, pageInfo,
                (List<BillableSourceEntity> list, PageInfoEntity page) =>
                {
                    // After the removal, Count equals the removed index: with 20 rows plus the
                    // placeholder, index 20 is removed and 20 is notified.
                    dataList.RemoveAt(dataList.Count - 1); // Remove null for showing the progress bar
                    NotifyItemRemoved(dataList.Count);
                    dataList.AddRange(list);
                    NotifyDataSetChanged();

                    pageInfo.TotalRows = page.TotalRows;
                    // The page start advances only here, so the scroll handler cannot re-request
                    // the same page while IsLoading is true.
                    pageInfo.SetNextPageStart();
                    IsLoading = false;
                });
            // The empty check runs after the await, so the no-data view reflects the list once the
            // fetch has returned.
            if (dataList.Count == 0)
            {
                page.ShowNoData(Resource.String.nodata_billablesource);

            } else
            {
                page.HideNoData();
            }
        }
    }
}
