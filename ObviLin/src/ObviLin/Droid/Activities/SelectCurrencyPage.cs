using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Newtonsoft.Json;
using SharedCode.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using AndroidX.RecyclerView.Widget;
using ObviLin.Droid.Controls;
using SharedCode.Controller;
using SharedCode;

namespace ObviLin.Droid.Activities
{
    [Activity(Label = "@string/m_077", Theme = "@style/AppTheme", ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize, ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    internal class SelectCurrencyPage : SelectDataListViewActivity
    {
        private ExpenseEntity expense;
        private SelectCurrencyAdapter adapter;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            expense = JsonConvert.DeserializeObject<ExpenseEntity>(Intent.GetStringExtra(CommonActivity.KEY_Expense) ?? "");
            Title = Lang.Text("m_247") + " " + Lang.Text("m_077");
            FilterOn = true;
            adapter = new SelectCurrencyAdapter(this, expense?.CurrencyID.ToString(), expense);
            adapter.RowClick += (object s, CurrencyEntity obj) => Finish(obj);
            dataListView.SetAdapter(adapter);
            adapter.PopulateTable();
        }

        public override bool QueryTextChange(string s)
        {
            adapter.FilterPopulateTable(s);
            return true;
        }

        private void Finish(CurrencyEntity obj)
        {
            if (obj != null)
            {
                var intent = new Intent();
                intent.PutExtra(CommonActivity.KEY_Currency, JsonConvert.SerializeObject(obj));
                SetResult(Result.Ok, intent);
            }
            Finish();
        }

        public SelectCurrencyPage() : base(false)
        {
        }

    }

    internal class SelectCurrencyAdapter : SelectAdapter
    {
        public event EventHandler<CurrencyEntity> RowClick;
        private string selectedId;
        public List<CurrencyEntity> dataList;
        public List<CurrencyEntity> dataListNoTouched;

        private SelectCurrencyPage page;

        private ExpenseEntity expense;
        private ExpenseController expenseController;

        public SelectCurrencyAdapter(SelectCurrencyPage page, string selectedId, ExpenseEntity expense)
        {
            this.page = page;
            this.selectedId = selectedId;
            this.expense = expense;
            dataList = new List<CurrencyEntity>();
            expenseController = new ExpenseController();
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            if (holder is SelectViewHolder)
            {
                SelectViewHolder viewHolder = holder as SelectViewHolder;
                var data = dataList[position];
                viewHolder.ID = data.ID.ToString();
                viewHolder.Title.Text = data.CurrencyTitle + " - " + data.CountryLetterCode;
                viewHolder.SubTitle.Visibility = Android.Views.ViewStates.Gone;
                viewHolder.ImgSelected.Visibility = selectedId == data.ID.ToString() ? Android.Views.ViewStates.Visible : Android.Views.ViewStates.Gone;
            }
        }

        public override int GetItemViewType(int position)
        {
            return dataList[position] != null ? VIEW_TYPE_ITEM : VIEW_TYPE_LOADING;
        }

        public override int ItemCount => dataList?.Count ?? 0;

        public override void RowSelected(int position)
        {
            var data = dataList[position];
            selectedId = data.ID.ToString();
            NotifyDataSetChanged();
            RowClick?.Invoke(this, data);
        }

        public override void PopulateTable(string find = null)
        {
            expenseController.GetCurrencies(expense.AuthorID, (List<CurrencyEntity> list, CurrencyEntity page) => {
                dataList = list;
                // Keeps the unfiltered list so each search filters the full set rather than the
                // previous result.
                dataListNoTouched = list;
                NotifyDataSetChanged();

                // Checked once the list has arrived.
                if (dataList.Count == 0)
                {
                    this.page.ShowNoData();
                }
            });
        }

        public override void FilterPopulateTable(string find)
        {
            if (string.IsNullOrEmpty(find))
            {
                dataList = dataListNoTouched;
            }
            else
            {
                // Matching ignores case and looks for the text anywhere in the currency title or
                // the country letter code; a null letter code never matches.
                find = find.ToLower();
                dataList = dataListNoTouched?.Where(w => w.CurrencyTitle.ToLower().Contains(find) || (w.CountryLetterCode?.ToLower().Contains(find) ?? false)).ToList();
            }
            NotifyDataSetChanged();
        }

    }
}
