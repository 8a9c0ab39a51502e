/*
 * Lets the user pick a report from a searchable list, or create a new one, and returns the chosen
 * report as JSON to the caller. OnCreate reads the user ID, and PopulateTable loads that user's
 * selectable reports, passing the negation of Session.IsAccounting as the second argument.
 * SelectReportAdapter shows the filtered list, and SelectReportFilter narrows it by title as the
 * user types. The add button opens EditReportPage; a report saved there comes back through
 * OnActivityResult and is returned at once as the selection, the same way a tapped row is.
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
using ObviLin.Droid.Common;
using Android.Text.Style;
using SharedCode.Controller;
using Newtonsoft.Json;
using AndroidX.RecyclerView.Widget;

namespace ObviLin.Droid.Activities
{
	[Activity(Label = "@string/m_250", Theme = "@style/AppTheme", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize, ScreenOrientation = ScreenOrientation.Portrait)]
	class SelectReportPage : SelectDataListViewActivity
	{
		private long userId;
		private List<ReportEntity> reportList;

		private SelectReportAdapter adapter;
		private ReportController reportController;
		private IMenuItem btnAdd;

		public SelectReportPage() : base(false)
		{
		}

		override
		protected void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			// A missing KEY_UserID extra yields 0, which is then passed unchanged to the report
			// lookup.
			userId = this.Intent.GetLongExtra(KEY_UserID, 0);

			this.SetTitle(Resource.String.m_311);
			this.FilterOn = true;
			reportController = new ReportController();
			PopulateTable();
		}

		/// <summary>
		/// Because of the await, this finishes after OnCreate returns, and adapter stays null until
		/// then, which is why QueryTextChange uses a null-conditional call.
		/// </summary>
		async public void PopulateTable()
		{
			this.reportList = await reportController.GetSelectReportList(userId, !Session.IsAccounting);

			// SelectedID comes from the base activity and decides which row shows the check mark.
			this.adapter = new SelectReportAdapter(this.reportList, this.SelectedID);
			this.adapter.RowClick += (s, obj) =>
				{
					Finish(obj);
				};

			this.dataListView.SetAdapter(this.adapter);

			// Only the empty case shows the report-specific no-data message; a non-empty load
			// leaves that view untouched.
			if (reportList.Count == 0)
				this.ShowNoData(Resource.String.msg_no_data_report);
		}

		public override bool QueryTextChange(string s)
		{
			// Each access to Filter builds a new SelectReportFilter over the same adapter.
			this.adapter?.Filter.InvokeFilter(s);
			return true;
		}

		/// <summary>
		/// With a null report no result is set, so the caller receives Android's default canceled
		/// result.
		/// </summary>
		void Finish(ReportEntity obj)
		{
			if (obj != null)
			{
				Intent result = new Intent();
				result.PutExtra(KEY_Report, JsonConvert.SerializeObject(obj));

				SetResult(Result.Ok, result);
			}

			this.Finish();
		}

		public override bool OnCreateOptionsMenu(IMenu menu)
		{
			base.OnCreateOptionsMenu(menu);

			// The add item gets a generated view ID, so OnOptionsItemSelected recognises it by
			// comparing against btnAdd's ID rather than a fixed resource ID.
			this.btnAdd = menu.Add(0, Android.Views.View.GenerateViewId(), 0, Resource.String.m_337);
			{
				this.btnAdd.SetIcon(Resource.Drawable.icon_add);
				this.btnAdd.SetShowAsAction(ShowAsAction.Always);
			}

			return true;
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			if (item.ItemId == this.btnAdd.ItemId)
			{
				Intent intent = new Intent(this, typeof(EditReportPage));
				// Started for a result so that the newly created report can come back through
				// OnActivityResult.
				this.StartActivityForResult(intent, REQUEST_EditReportPage);
			}

			return base.OnOptionsItemSelected(item);
		}

		protected override void OnActivityResult(int requestCode, [GeneratedEnum] Android.App.Result resultCode, Intent data)
		{
			if (requestCode == REQUEST_EditReportPage)
			{
				// The result code is cast to int on both sides before comparing. The deserialized
				// report goes straight to Finish, so saving a new report also selects it and
				// closes this page.
				if ((int)resultCode == (int)Result.Ok && data != null)
				{
					ReportEntity report = JsonConvert.DeserializeObject<ReportEntity>(data.GetStringExtra(KEY_Report) ?? "");
					Finish(report);
				}
			}

			base.OnActivityResult(requestCode, resultCode, data);
		}
	}

	class SelectReportAdapter : SelectAdapter, IFilterable
	{
		private string selectedId;
		public List<ReportEntity> dataList;
		public List<ReportEntity> dataListFiltered;

		public event EventHandler<ReportEntity> RowClick;

		public SelectReportAdapter(List<ReportEntity> dataList, String selectedId)
		{
			this.dataList = dataList;
			this.dataListFiltered = dataList;
			this.selectedId = selectedId;
		}

		public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
		{
			SelectViewHolder viewHolder = holder as SelectViewHolder;
			ReportEntity report = dataListFiltered[position];

			viewHolder.ID = report.ID.ToString();
			// The title gets the report's user name appended through TailAuthorName, giving styled
			// text rather than a plain string; the search in SelectReportFilter matches only
			// ReportTitle2, not the user name.
			viewHolder.Title.TextFormatted = report.ReportTitle2.TailAuthorName(report.UserName); 

			viewHolder.SubTitle.Visibility = ViewStates.Gone;
			viewHolder.ImgSelected.Visibility = this.selectedId == report.ID.ToString() ? ViewStates.Visible : ViewStates.Gone;
		}

		public override int ItemCount
		{
			get { return dataListFiltered?.Count ?? 0; }
		}

		public Android.Widget.Filter Filter { get { return new SelectReportFilter(this); } }

		/// <summary>
		/// Updating selectedId and redrawing moves the check mark before RowClick hands the report
		/// to the page, which then closes.
		/// </summary>
		public override void RowSelected(int position)
		{
			ReportEntity report = dataListFiltered[position];

			selectedId = report.ID.ToString();
			NotifyDataSetChanged();

			if (RowClick != null)
				RowClick(this, report);
		}
	}

	class SelectReportFilter : Android.Widget.Filter
	{
		private SelectReportAdapter adapter;
		private List<ReportEntity> filtered;

		public SelectReportFilter(SelectReportAdapter adapter)
		{
			this.adapter = adapter;
		}

		protected override FilterResults PerformFiltering(Java.Lang.ICharSequence constraint)
		{
			// Both sides are lowercased, so a query such as "q1" keeps a title "Q1 Travel"; an
			// empty query restores the full list.
			string find = constraint.ToString();
			if (String.IsNullOrEmpty(find))
			{
				this.filtered = adapter.dataList;
			}
			else
			{
				this.filtered = this.adapter.dataList.Where(w =>
					w.ReportTitle2.ToLower().Contains(find.ToLower())).ToList();
			}

			// Results are empty because the filtered list is kept in a field;
			// PublishResults assigns it to the adapter and triggers a redraw.
			FilterResults results = new Android.Widget.Filter.FilterResults();
			return results;
		}

		/// <summary>
		/// Runs on the UI thread after PerformFiltering; swapping dataListFiltered here changes
		/// what OnBindViewHolder and ItemCount see.
		/// </summary>
		protected override void PublishResults(Java.Lang.ICharSequence constraint, FilterResults results)
		{
			this.adapter.dataListFiltered = this.filtered;
			this.adapter.NotifyDataSetChanged();
		}
	}
}
