/*
 * Shows a paged, scrollable list of approved reports and opens a report's detail page when a row
 * is tapped. The activity creates the adapter, subscribes to its RowClick event and starts the
 * first load. The adapter fetches pages through ReportController.GetApprovedReport, passing
 * pageInfo back in each time, and appends each page to dataList. Scrolling past 80% of the loaded
 * rows requests the next page, and a null entry at the end of dataList stands for a loading row
 * while a request is in flight. Each row's holder reports taps with its current position, and the
 * adapter maps that position back to a report.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Content;
using Android.Widget;
using Android.Runtime;
using AndroidX.RecyclerView.Widget;
using AndroidX.AppCompat.App;
using Newtonsoft.Json;
using obj = Android.Runtime.JavaObject;
using ObviLin.Droid.Controls;
using SharedCode.Entity;
using SharedCode;
using SharedCode.Controller;

namespace ObviLin.Droid.Activities
{
    [Activity(Theme = "@style/AppTheme", ConfigurationChanges = Android.Content.PM.ConfigChanges.ScreenSize | Android.Content.PM.ConfigChanges.Orientation, ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    class ApprovedReportPage : RecyclerViewActivity
    {
        /// <summary>
        /// Created in OnCreate; it also reads dataListView from this page, so the list view must
        /// exist before the adapter is built.
        /// </summary>
        ApprovedReportAdapter adapter;

        public ApprovedReportPage() : base(false)
        {
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            Title = Lang.Text("m_234");

            adapter = new ApprovedReportAdapter(this);
            // Accounting users open the detail page in approve mode and everyone else in view-only
            // mode. The tapped report travels as a JSON string under KEY_Report, and the result
            // comes back to OnActivityResult under REQUEST_ReportDetailPage.
            adapter.RowClick += (s, obj) =>
            {
                Intent intent = new Intent(this, typeof(ReportDetailPage));
                if (Session.IsAccounting)
                {
                    intent.PutExtra(KEY_ApproveMode, true);
                }
                else
                {
                    intent.PutExtra(KEY_ViewMode, true);
                }
                intent.PutExtra(KEY_Report, JsonConvert.SerializeObject(obj));
                StartActivityForResult(intent, REQUEST_ReportDetailPage);

            };
            dataListView.SetAdapter(adapter);
            // Passing a Loading object makes Populate skip the placeholder row, so the first load
            // does not show a loading row inside the list.
            adapter.Populate(new Loading(this));
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            if (requestCode == REQUEST_ReportDetailPage && resultCode == Result.Ok)
            {
            }

            base.OnActivityResult(requestCode, resultCode, data);
        }
    }

    /// <summary>
    /// Owns the report rows and the paging state, and builds its row views in code rather than from
    /// a layout resource.
    /// </summary>
    class ApprovedReportAdapter : SelectAdapter
    {
        ApprovedReportPage page;
        /// <summary>
        /// Reports in display order; a null entry is the loading placeholder, which GetItemViewType
        /// reports as a loading row.
        /// </summary>
        private List<ReportEntity> dataList;
        /// <summary>
        /// Replaced by whatever each GetApprovedReport call returns. PageNumber is advanced only
        /// after a page that held rows.
        /// </summary>
        private PageInfoEntity pageInfo;
        private ReportController reportController;
        public event EventHandler<ReportEntity> RowClick;

        public ApprovedReportAdapter(ApprovedReportPage page)
        {
            this.page = page;
            dataList = new List<ReportEntity>();
            pageInfo = new PageInfoEntity();
            reportController = new ReportController();

            // IsLoading blocks a second request while one is running. With 20 rows loaded the
            // threshold is 16, so a fully visible position of 17 asks for the next page. With no
            // layout manager the position falls back to 0, and RecyclerView reports -1 when no row
            // is fully visible, so neither case triggers a load. A null pageInfo counts as having
            // no more pages.
            page.dataListView.ScrollChange += (s, e) =>
            {
                if (!IsLoading)
                {
                    double lastVisibleItem = ((LinearLayoutManager)page.dataListView.GetLayoutManager())?.FindLastCompletelyVisibleItemPosition() ?? 0;
                    var threshold = dataList.Count * 0.8;
                    if (lastVisibleItem > threshold && pageInfo != null && pageInfo.HasMore())
                    {
                        Populate();
                    }
                }
            };
        }

        /// <summary>
        /// Builds one row: a RelativeLayout that holds a checkbox and a vertical column with the
        /// title, a count-and-author line and a total-and-status line.
        /// </summary>
        public override RecyclerView.ViewHolder InitViewHolder(ViewGroup parent)
        {
            int pad2dp = Tools.ConvertDpToPixel(2);
            int pad5dp = Tools.ConvertDpToPixel(5);
            int pad10dp = Tools.ConvertDpToPixel(10);
            int pad20dp = Tools.ConvertDpToPixel(20);
            int pad30dp = Tools.ConvertDpToPixel(30);
            RelativeLayout view = new RelativeLayout(parent.Context);
            view.Id = View.GenerateViewId();
            view.LayoutParameters = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.WrapContent);
            view.SetPadding(0, 0, 0, 0);
            view.SetBackgroundColor(Colour.C_FAFAFA.AndroidColor);

            // ColorStateList takes the first matching state, and the empty set matches every
            // state, so the checked entry must come before it.
            int[][] states = new int[][] {
                     new int[] { Android.Resource.Attribute.StateChecked },
                     new int[] {}
                };
            int[] colours = new int[] {
                     Colour.C_5CBDFF.AndroidColor,
                     Colour.C_9A9A9A.AndroidColor
                 };
            var clist = new Android.Content.Res.ColorStateList(states, colours);
            var chkBox = new CheckBox(parent.Context);
            chkBox.Id = View.GenerateViewId();
            var lp = new RelativeLayout.LayoutParams(pad30dp, pad30dp);
            lp.AddRule(LayoutRules.CenterVertical);
            lp.AddRule(LayoutRules.AlignParentStart);
            // With a width of 30dp and a start margin of -30dp, the box sits entirely before the
            // row's start edge.
            lp.MarginStart = -pad30dp;
            chkBox.LayoutParameters = lp;
            chkBox.ButtonTintList = clist;
            // Not clickable, so taps fall through to the row's own click handler.
            chkBox.Clickable = false;
            view.AddView(chkBox);

            LinearLayout layout = new LinearLayout(parent.Context);
            layout.Id = View.GenerateViewId();
            layout.Orientation = Orientation.Vertical;
            lp = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.WrapContent);
            lp.SetMargins(pad20dp, pad10dp, pad20dp, pad10dp);
            // The text column starts after the checkbox and stretches to the row's end edge.
            lp.AddRule(LayoutRules.EndOf, chkBox.Id);
            lp.AddRule(LayoutRules.AlignParentTop);
            lp.AddRule(LayoutRules.AlignParentEnd);
            layout.LayoutParameters = lp;
            view.AddView(layout);

            TextView reportTitle = new TextView(parent.Context);
            reportTitle.Id = View.GenerateViewId();
            reportTitle.SetTextSize(Android.Util.ComplexUnitType.Sp, 16);
            reportTitle.SetPadding(0, pad2dp, 0, pad2dp);
            reportTitle.SetTextColor(Colour.C_2B2B2B.AndroidColor);
            reportTitle.SetTypeface(Android.Graphics.Typeface.Default, Android.Graphics.TypefaceStyle.Bold);
            layout.AddView(reportTitle);

            LinearLayout rowLayout = new LinearLayout(parent.Context);
            rowLayout.Orientation = Orientation.Horizontal;
            rowLayout.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
            rowLayout.SetGravity(GravityFlags.CenterVertical);
            layout.AddView(rowLayout);
            TextView expenseCount = new TextView(parent.Context);
            expenseCount.Id = View.GenerateViewId();
            expenseCount.SetTextSize(Android.Util.ComplexUnitType.Sp, 15);
            expenseCount.SetPadding(0, pad2dp, 0, pad2dp);
            expenseCount.SetTextColor(Colour.C_2B2B2B.AndroidColor);
            var tvlp = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.WrapContent);
            // Weight 1 lets the count take the free width and pushes the author text to the end of
            // the line.
            tvlp.Weight = 1;
            expenseCount.LayoutParameters = tvlp;
            rowLayout.AddView(expenseCount);
            TextView author = new TextView(parent.Context);
            author.SetTextSize(Android.Util.ComplexUnitType.Sp, 15);
            author.Id = View.GenerateViewId();
            author.SetPadding(0, pad2dp, 0, pad2dp);
            author.SetTextColor(Colour.C_2B2B2B.AndroidColor);
            author.TextAlignment = TextAlignment.ViewEnd;
            rowLayout.AddView(author);

            rowLayout = new LinearLayout(parent.Context);
            rowLayout.Orientation = Orientation.Horizontal;
            rowLayout.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
            rowLayout.SetGravity(GravityFlags.CenterVertical);
            layout.AddView(rowLayout);
            TextView total = new TextView(parent.Context);
            total.Id = View.GenerateViewId();
            total.SetTextSize(Android.Util.ComplexUnitType.Sp, 15);
            total.SetPadding(0, pad2dp, 0, pad2dp);
            total.SetTextColor(Colour.C_2B2B2B.AndroidColor);
            rowLayout.AddView(total);
            LinearLayout statusLayout = new LinearLayout(parent.Context);
            statusLayout.Orientation = Orientation.Horizontal;
            statusLayout.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
            // Pushes the status icon and text to the end of the total line.
            statusLayout.SetGravity(GravityFlags.CenterVertical | GravityFlags.End);
            rowLayout.AddView(statusLayout);
            ImageView statusIcon = new ImageView(parent.Context);
            statusIcon.LayoutParameters = new LinearLayout.LayoutParams(pad20dp, pad20dp);
            statusLayout.AddView(statusIcon);
            TextView status = new TextView(parent.Context);
            status.SetTextSize(Android.Util.ComplexUnitType.Sp, 15);
            status.SetPadding(pad2dp, pad2dp, 0, pad2dp);
            status.SetTextColor(Colour.C_2B2B2B.AndroidColor);
            statusLayout.AddView(status);

            // The row has no parent yet, so RootView resolves to the row itself. RowClickHandler
            // becomes the holder's click listener.
            return new ApprovedReportHolder(view.RootView, RowClickHandler)
            {
                ChkBox = chkBox,
                ReportTitle = reportTitle,
                ExpenseCount = expenseCount,
                Author = author,
                Total = total,
                StatusIcon = statusIcon,
                Status = status
            };
        }

        /// <summary>
        /// Loading-placeholder holders are not ApprovedReportHolder and are left unbound. The count
        /// label uses one text when ExpenseCount is above 1 and the other for 0 or 1. The status
        /// icon and text both depend on IsDeclined.
        /// </summary>
        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            if (holder is ApprovedReportHolder)
            {
                var vh = holder as ApprovedReportHolder;
                ReportEntity dataRow = dataList[position];
                vh.ID = dataRow.ID;
                vh.ReportTitle.Text = dataRow.ReportTitle2;
                vh.ExpenseCount.Text = $"{dataRow.ExpenseCount} {((dataRow.ExpenseCount > 1 ? Lang.Text("m_125") : Lang.Text("m_114")))}";
                vh.Author.Text = dataRow.UserFirstName + " " + dataRow.UserLastName;
                vh.Total.Text = Lang.Text("m_298") + ": " + Currency.GetCurrencyString(dataRow.UserTotal, dataRow.CountryLetterCode);
                vh.StatusIcon.SetImageResource(dataRow.IsDeclined ? Resource.Mipmap.x_icon_extrasmall_onwhite : Resource.Mipmap.check_icon_extrasmall_onwhite);
                vh.Status.SetText(dataRow.IsDeclined ? Resource.String.m_390 : Resource.String.m_388);

                // Even positions get one colour and odd positions the other. The colour is set
                // first so the ripple wraps a fresh colour drawable rather than the ripple left
                // over from an earlier bind of a recycled holder.
                Android.Graphics.Color backgroundColour = (position % 2 == 0) ? Colour.C_FAFAFA.AndroidColor : Colour.C_F5F5F5.AndroidColor;
                vh.ItemView.SetBackgroundColor(backgroundColour);
                Android.Graphics.Drawables.RippleDrawable rippleDrawable = new Android.Graphics.Drawables.RippleDrawable(
                    new Android.Content.Res.ColorStateList(new int[][] { new int[] { } }, new int[] { Colour.C_5CBDFF.AndroidColor }),
                    vh.ItemView.Background, null);

                vh.ItemView.Background = rippleDrawable;
            }
        }

        /// <summary>
        /// Only the null placeholder gets the loading type.
        /// </summary>
        public override int GetItemViewType(int position)
        {
            if (dataList[position] != null)
                return VIEW_TYPE_ITEM;

            return VIEW_TYPE_LOADING;
        }

        /// <summary>
        /// Scroll-triggered calls pass no Loading object. In that case a null placeholder row is
        /// appended before the await so a loading row shows at the bottom. After the response
        /// arrives, the placeholder is removed, any rows are appended and the page number is
        /// advanced. Only then is IsLoading cleared and the empty-state view toggled.
        /// </summary>
        public async void Populate(Loading loading = null)
        {
            IsLoading = true;
            if (loading == null)
            {
                dataList.Add(null);
                NotifyItemInserted(dataList.Count - 1);
            }

            var (tmpList, tmp) = await reportController.GetApprovedReport(pageInfo, loading);
            pageInfo = tmp;
            if (dataList.Count > 0 && dataList.Last() == null)
            {
                dataList.RemoveAt(dataList.Count - 1);
                // After RemoveAt, Count equals the removed row's old index. For example, with 21
                // entries the placeholder was at 20, and Count is now 20.
                NotifyItemRemoved(dataList.Count);
            }
            if (tmpList?.Count > 0)
            {
                dataList.AddRange(tmpList);
                NotifyDataSetChanged();
                // Advanced only when rows arrived, so an empty response leaves the next request on
                // the same page.
                pageInfo.PageNumber++;
            }
            IsLoading = false;

            // Checked after the placeholder is gone, so a list holding only that row still counts
            // as empty.
            if (dataList.Count == 0)
                page.ShowNoData(Resource.String.m_408);
            else
                page.HideNoData();
        }

        public override int ItemCount
        {
            // Includes the placeholder row while a load is running.
            get { return dataList == null ? 0 : dataList.Count; }
        }

        /// <summary>
        /// Uses only the position; the holder and the image flag are ignored.
        /// </summary>
        public void RowClickHandler(int position, ApprovedReportHolder vh, bool fromImgView)
        {
            ReportEntity dataRow = dataList[position];
            RowClick?.Invoke(this, dataRow);
        }

        public void DeleteRow(int position)
        {
            dataList.RemoveAt(position);
            NotifyItemRemoved(position);
        }

        /// <summary>
        /// For each ID, only the first matching row is removed. Each removal is notified at its
        /// index at that moment, so later indexes stay in step with the list.
        /// </summary>
        public void DeleteItem(List<long> list)
        {
            foreach (var item in list)
            {
                for (int i = 0; i < dataList.Count; i++)
                {
                    if (dataList[i].ID == item)
                    {
                        dataList.RemoveAt(i);
                        NotifyItemRemoved(i);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Rebinds the first row with this ID; nothing happens when no row has it.
        /// </summary>
        public void ReloadItem(long id)
        {
            for (var i = 0; i < dataList.Count; i++)
            {
                if (dataList[i].ID == id)
                {
                    NotifyItemChanged(i);
                    break;
                }
            }
        }

        public void ReloadItem(List<long> list)
        {
            foreach (var item in list)
            {
                ReloadItem(item);
            }
        }
    }

    /// <summary>
    /// Plain references to the row's views, filled in by InitViewHolder. ID is set on each bind.
    /// </summary>
    class ApprovedReportHolder : AndroidX.RecyclerView.Widget.RecyclerView.ViewHolder
    {
        public long ID { get; set; }
        public CheckBox ChkBox { get; set; }
        public TextView ReportTitle { get; set; }
        public TextView ExpenseCount { get; set; }
        public TextView Total { get; set; }
        public TextView Author { get; set; }
        public ImageView StatusIcon { get; set; }
        public TextView Status { get; set; }

        public ApprovedReportHolder(View itemView, Action<int, ApprovedReportHolder, bool> listener) : base(itemView)
        {
            // LayoutPosition is read when the tap happens, not at bind time, so rows shifted by
            // inserts or removals still report the right index. The third argument is always false
            // here.
            itemView.Click += (sender, e) => listener(base.LayoutPosition, this, false);
        }
    }
}
