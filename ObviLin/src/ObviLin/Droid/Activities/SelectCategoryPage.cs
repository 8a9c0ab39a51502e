/*
 * Lets the user pick one expense category from a searchable list and hands the choice back to the
 * calling activity as JSON. OnCreate reads the expense and the mileage flag from the intent, then
 * PopulateTable loads the categories asynchronously and attaches a SelectCategoryAdapter. Typing
 * in the search box runs a SelectCategoryFilter, which narrows the adapter's full list into its
 * filtered list. Tapping a row marks it selected and raises RowClick, which sets the result and
 * closes the page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Net;
using Android.Views;
using Android.Runtime;
using Android.OS;
using SharedCode;
using SharedCode.Entity;
using Android.Widget;
using ObviLin.Droid.Controls;
using Android.Text.Style;
using SharedCode.Controller;
using Newtonsoft.Json;
using AndroidX.RecyclerView.Widget;

namespace ObviLin.Droid.Activities
{
	[Activity(Label = "@string/m_390", Theme = "@style/AppTheme", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize, ScreenOrientation = ScreenOrientation.Portrait)]
	class SelectCategoryPage : SelectDataListViewActivity
	{
		private ExpenseEntity expense;
		private List<CategoryEntity> categoryList;
		private bool forMileage;

		private SelectCategoryAdapter adapter;
		private ExpenseController expenseController;

		public SelectCategoryPage() : base(false)
		{
		}

		override
		protected void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			// The expense arrives serialized under KEY_Expense; its AuthorID and ID feed the
			// non-mileage category lookup in PopulateTable.
			expense = JsonConvert.DeserializeObject<ExpenseEntity>(this.Intent.GetStringExtra(KEY_Expense) ?? "");
			forMileage = this.Intent.GetBooleanExtra(KEY_ForMileage, false);

			this.SetTitle(Resource.String.m_305);
			this.FilterOn = true;
			expenseController = new ExpenseController();
			PopulateTable();
		}

		/// <summary>
		/// Because of the await, this finishes after OnCreate returns, and adapter stays null until
		/// then, which is why QueryTextChange uses a null-conditional call.
		/// </summary>
		async public void PopulateTable()
		{
			// Mileage entries use a separate category source that does not take the expense;
			// otherwise categories are fetched for the expense's author and ID.
			if (forMileage)
			{
				categoryList = await expenseController.GetCategoryListForMileage(true, false, null);
			}
			else
			{
				this.categoryList = await expenseController.GetCategoryList(expense.AuthorID, expense.ID, null, null);
			}

			// The adapter starts with its filtered list pointing at the same list as the full one,
			// so every category shows until a search narrows it.
			this.adapter = new SelectCategoryAdapter(this.categoryList, this.SelectedID);
			this.adapter.RowClick += (s, obj) =>
				{
					Finish(obj);
				};

			this.dataListView.SetAdapter(this.adapter);

			// Only the empty case shows the placeholder; a non-empty load leaves the no-data view
			// untouched.
			if (categoryList.Count == 0)
				this.ShowNoData(Resource.String.msg_no_data_found);
		}

		public override bool QueryTextChange(string s)
		{
			// Filter returns a new SelectCategoryFilter on each access, so each keystroke starts
			// its own filter run.
			this.adapter?.Filter.InvokeFilter(s);
			return true;
		}

		/// <summary>
		/// With a null category no result is set, so the caller receives Android's default canceled
		/// result.
		/// </summary>
		void Finish(CategoryEntity obj)
		{
			if (obj != null)
			{
				Intent result = new Intent();
				result.PutExtra(KEY_Category, JsonConvert.SerializeObject(obj));

				SetResult(Result.Ok, result);
			}

			this.Finish();
		}
	}

	class SelectCategoryAdapter : SelectAdapter, IFilterable
	{
		private string selectedId;
		public List<CategoryEntity> dataList;
		public List<CategoryEntity> dataListFiltered;

		public event EventHandler<CategoryEntity> RowClick;

		public SelectCategoryAdapter(List<CategoryEntity> dataList, String selectedId)
		{
			this.dataList = dataList;
			this.dataListFiltered = dataList;
			this.selectedId = selectedId;
		}

		public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
		{
			SelectViewHolder viewHolder = holder as SelectViewHolder;
			// Positions index the filtered list, not the full one, so rows match what the current
			// search shows.
			CategoryEntity category = dataListFiltered[position];

			viewHolder.ID = category.ID.ToString();
			viewHolder.Title.Text = category.CategoryTitle;

			viewHolder.SubTitle.Visibility = ViewStates.Gone;
			// The check mark shows only on the row whose ID string equals the selected ID.
			viewHolder.ImgSelected.Visibility = this.selectedId == category.ID.ToString() ? ViewStates.Visible : ViewStates.Gone;
		}

		public override int ItemCount
		{
			get { return dataListFiltered?.Count ?? 0; }
		}

		public Android.Widget.Filter Filter { get { return new SelectCategoryFilter(this); } }

		/// <summary>
		/// Updating selectedId and redrawing moves the check mark before RowClick hands the
		/// category to the page, which then closes.
		/// </summary>
		public override void RowSelected(int position)
		{
			CategoryEntity category = dataListFiltered[position];

			selectedId = category.ID.ToString();
			NotifyDataSetChanged();

			if (RowClick != null)
				RowClick(this, category);
		}
	}

	class SelectCategoryFilter : Android.Widget.Filter
	{
		private SelectCategoryAdapter adapter;
		private List<CategoryEntity> filtered;

		public SelectCategoryFilter(SelectCategoryAdapter adapter)
		{
			this.adapter = adapter;
		}

		protected override FilterResults PerformFiltering(Java.Lang.ICharSequence constraint)
		{
			// Matching is a case-insensitive substring test on the title; for example "tra" keeps
			// "Travel" and "Transport" but not "Meals". An empty query restores the full list.
			string find = constraint.ToString();
			if (String.IsNullOrEmpty(find))
			{
				this.filtered = adapter.dataList;
			}
			else
			{
				this.filtered = this.adapter.dataList.Where(w =>
					w.CategoryTitle.ToLower().Contains(find.ToLower())).ToList();
			}

			// Results are empty because the filtered list is kept in a field;
			// PublishResults assigns it to the adapter and triggers a redraw.
			FilterResults results = new Android.Widget.Filter.FilterResults();
			return results;
		}

		/// <summary>
		/// Android calls this on the UI thread after PerformFiltering, so the adapter's list is
		/// swapped and redrawn only here.
		/// </summary>
		protected override void PublishResults(Java.Lang.ICharSequence constraint, FilterResults results)
		{
			this.adapter.dataListFiltered = this.filtered;
			this.adapter.NotifyDataSetChanged();
		}
	}
}
