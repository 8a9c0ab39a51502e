/*
 * Lets the user pick a vendor for an expense from a list that the server pages and searches, or
 * add a new vendor, and returns the choice as JSON. Unlike the category and report pickers, the
 * adapter owns the loading: PopulateTable fetches one page at a time into dataList, and a scroll
 * listener asks for the next page as the user nears the end. Typing is passed to the adapter's
 * FilterPopulateTable instead of a local filter. A null entry at the end of dataList stands for
 * the loading row, and requestVersion lets only the newest request change the list.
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
	[Activity(Label = "@string/m_315", Theme = "@style/AppTheme", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize, ScreenOrientation = ScreenOrientation.Portrait)]
	class SelectVendorPage : SelectDataListViewActivity
	{
		private ExpenseEntity expense;
		private SelectVendorAdapter adapter;
		private IMenuItem btnAdd;

		public SelectVendorPage() : base(false)
		{
		}

		override
		protected void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			expense = JsonConvert.DeserializeObject<ExpenseEntity>(this.Intent.GetStringExtra(KEY_Expense) ?? "");

			// The title joins a fixed text with the category's own vendor label, falling back to a
			// default text when that label is empty.
			this.Title = Lang.Text("m_247") + " " + (String.IsNullOrEmpty(expense.Category.LabelVendor) ? Lang.Text("m_315") : expense.Category.LabelVendor);

			this.FilterOn = true;

			// The adapter's constructor subscribes to dataListView's scroll events, so the list
			// view must already exist when the adapter is built here.
			this.adapter = new SelectVendorAdapter(this, this.SelectedID, expense);
			this.adapter.RowClick += (s, obj) => 
			{
				Finish(obj);
			};

			this.dataListView.SetAdapter(this.adapter);

			// Called with no search text, so it loads the first page without clearing the list.
			adapter.PopulateTable();
		}

		public override bool QueryTextChange(string s)
		{
			adapter.FilterPopulateTable(s);
			return true;
		}

		void Finish(VendorEntity obj)
		{
			if (obj != null)
			{
				Intent result = new Intent();
				result.PutExtra(KEY_Vendor, JsonConvert.SerializeObject(obj));

				SetResult(Result.Ok, result);
			}

			this.Finish();
		}

		public override bool OnCreateOptionsMenu(IMenu menu)
		{
			base.OnCreateOptionsMenu(menu);

			// The add button exists only when private vendors are allowed globally or for this
			// expense; otherwise btnAdd stays null.
			if (Session.AllowPrivateVendors || expense.PrivateVendorPermission)
			{
				this.btnAdd = menu.Add(0, Android.Views.View.GenerateViewId(), 0, Resource.String.m_337);
				{
					this.btnAdd.SetIcon(Resource.Drawable.icon_add);
					this.btnAdd.SetShowAsAction(ShowAsAction.Always);
				}
			}

			return true;
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			// When the add button was not created, btnAdd is null and the null-conditional
			// comparison is false.
			if (item.ItemId == this.btnAdd?.ItemId)
			{
				ExpenseController controller = new ExpenseController();
				// AddVendor receives the category ID, the author and the vendor label together
				// with a loading indicator; its success callback builds a vendor from the returned
				// ID and title and returns it as the selection.
				controller.AddVendor(this.expense.Category.ID, this.expense.AuthorID, this.expense.Category.LabelVendor, (id, title) =>
				{
					VendorEntity vendor = new VendorEntity();
					vendor.ID = id;
					vendor.VendorTitle = title;
					this.SelectedID = "0";

					Finish(vendor);
				}, null, new Loading(this));
			}

			return base.OnOptionsItemSelected(item);
		}
	}

	class SelectVendorAdapter : SelectAdapter
	{
		private string selectedId;
		public List<VendorEntity> dataList;
		private SelectVendorPage page;
		private PageInfoEntity pageInfo;
		private ExpenseEntity expense;
		private ExpenseController expenseController;
		/// <summary>
		/// Incremented on each PopulateTable call; the callback and the code after the await
		/// compare their captured copy with it and stop if a newer request has started.
		/// </summary>
		private int requestVersion;

		public event EventHandler<VendorEntity> RowClick;

		public SelectVendorAdapter(SelectVendorPage page, String selectedId, ExpenseEntity expense)
		{
			this.page = page;
			this.selectedId = selectedId;
			this.expense = expense;

			this.dataList = new List<VendorEntity>();
			this.pageInfo = new PageInfoEntity();

			this.expenseController = new ExpenseController();

			// Loads the next page once the last fully visible row passes 80% of the loaded count:
			// with 20 rows the threshold is 16, so reaching position 17 triggers a load while
			// PageStart is still below TotalRows. IsLoading blocks overlapping requests.
			this.page.dataListView.ScrollChange += (s, e) => {
				if (!IsLoading)
				{
					var layoutManager = this.page.dataListView.GetLayoutManager() as LinearLayoutManager;
					double? lastVisibleItem = layoutManager?.FindLastCompletelyVisibleItemPosition();
					double threshold = dataList.Count * 0.8;
					if (lastVisibleItem > threshold && lastVisibleItem != null && pageInfo != null && pageInfo.PageStart < pageInfo.TotalRows)
					{
						PopulateTable();
					}
				}
			};
		}

		public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
		{
			// The loading placeholder row is not a SelectViewHolder, so it is skipped here.
			if (holder is SelectViewHolder)
			{
				SelectViewHolder viewHolder = holder as SelectViewHolder;
				VendorEntity vendor = dataList[position];

				viewHolder.ID = vendor.ID.ToString();
				viewHolder.Title.Text = vendor.VendorTitle;

				viewHolder.SubTitle.Visibility = ViewStates.Gone;
				viewHolder.ImgSelected.Visibility = this.selectedId == vendor.ID.ToString() ? ViewStates.Visible : ViewStates.Gone;
			}
		}

		public override int GetItemViewType(int position)
		{
			// Null entries are the progress row that PopulateTable appends while a page is
			// loading.
			return (dataList[position] != null) ? VIEW_TYPE_ITEM : VIEW_TYPE_LOADING;
		}

		public override int ItemCount
		{
			get { return dataList?.Count ?? 0; }
		}

		public override void RowSelected(int position)
		{
			VendorEntity vendor = dataList[position];

			selectedId = vendor.ID.ToString();
			NotifyDataSetChanged();

			RowClick?.Invoke(this, vendor);
		}

		/// <summary>
		/// A non-null find starts a new search from page 0; a null find appends the next page of
		/// the current search.
		/// </summary>
		async public override void PopulateTable(String find = null)
		{
			// Skips the request when the stored search is already empty and an empty search is
			// asked for, for example when an already-blank search box is cleared.
			if (String.IsNullOrEmpty(this.pageInfo.SearchString) && find != null && String.IsNullOrEmpty(find))
				return;

			IsLoading = true;
			int version = ++this.requestVersion;

			if (find != null)
			{
				this.dataList.Clear();
				NotifyDataSetChanged();

				this.pageInfo.SearchString = find;
				this.pageInfo.PageStart = 0;
			}

			// The placeholder shows a loading row at the end of the list until the page arrives.
			this.dataList.Add(null);
			NotifyItemInserted(this.dataList.Count - 1);

			bool success = await this.expenseController.GetCategoryVendorList(this.expense, pageInfo, (list, page) =>
			{
				// A response to an older request is dropped, leaving the newer request's list and
				// placeholder intact.
				if (version != this.requestVersion)
					return;
				// Remove Progressbar item
				this.dataList.RemoveAt(this.dataList.Count - 1);
				// After the removal, Count equals the index the placeholder held.
				NotifyItemRemoved(this.dataList.Count);

				this.dataList.AddRange(list);
				this.NotifyDataSetChanged();

				// The total row count is kept so the scroll listener stops asking for pages once
				// PageStart reaches it.
				this.pageInfo.TotalRows = page.TotalRows;
				this.pageInfo.SetNextPageStart();
				IsLoading = false;
			}, null);

			if (version != this.requestVersion)
				return;

			// On failure the placeholder is removed only if it is still the last item, and
			// IsLoading is cleared so that later scrolling can try again.
			if (!success)
			{
				if (this.dataList.Count > 0 && this.dataList[this.dataList.Count - 1] == null)
				{
					this.dataList.RemoveAt(this.dataList.Count - 1);
					NotifyItemRemoved(this.dataList.Count);
				}
				IsLoading = false;
			}

			// The no-data message is both shown and hidden here, since a search can empty the list
			// and a later one can fill it again.
			if (this.dataList.Count == 0)
				this.page.ShowNoData(Resource.String.msg_no_data_found);
			else
				this.page.HideNoData();
		}
	}
}
