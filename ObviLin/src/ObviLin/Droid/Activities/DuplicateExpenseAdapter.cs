/*
 * Drives a RecyclerView whose rows are laid out by fixed position. Position 0 is a header,
 * position 1 is the current expense, position 2 is a second header, and positions 3 onward show
 * dataList[position - 3]. OnCreateViewHolder builds each row in code and picks its shape from
 * GetItemViewType. OnBindViewHolder fills the row and, on the current-expense row only, shows a
 * comment button that calls the page's AddComment. The other expense rows are clickable: their
 * holders report the tapped position to RowSelected, which maps it back into dataList and raises
 * RowClick.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using ObviLin.Droid;
using ObviLin.Droid.Activities;
using ObviLin.Droid.Common;
using ObviLin.Droid.Controls;
using Java.Sql;
using SharedCode;
using SharedCode.Entity;
using System;
using System.Collections.Generic;


namespace ObviLin.Droid.Activities {
    class DuplicateExpenseAdapter : CommonAdapter {

        /// <summary>
        /// Shown at position 1; this is the only row whose comment button is visible.
        /// </summary>
        public DuplicateExpenseEntity currentExpense;
        /// <summary>
        /// Backs positions 3 and up; ItemCount treats null as an empty list.
        /// </summary>
        public List<DuplicateExpenseEntity> dataList;
        /// <summary>
        /// Receives comment-button clicks through AddComment.
        /// </summary>
        public DuplicateExpensePage page;

        /// <summary>
        /// Raised only for entries of dataList, never for the current expense.
        /// </summary>
        public event EventHandler<DuplicateExpenseEntity> RowClick;

        /// <summary>
        /// GetItemViewType returns these, and OnCreateViewHolder branches on them.
        /// </summary>
        private static readonly int TYPE_HEADER = 0;
        private static readonly int TYPE_EXPENSE = 1;

        /// <summary>
        /// The rows are read from this class's own fields rather than through the base constructor
        /// argument.
        /// </summary>
        public DuplicateExpenseAdapter(DuplicateExpensePage page, DuplicateExpenseEntity currentExpense, List<DuplicateExpenseEntity> dataList) : base(null) {
            this.page = page;
            this.currentExpense = currentExpense;
            this.dataList = dataList;
        }

        /// <summary>
        /// The dp sizes are converted to pixels once and reused by both branches. Any type other
        /// than TYPE_EXPENSE gets the header layout.
        /// </summary>
        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType) {

            int dp2 = Tools.ConvertDpToPixel(2);
            int dp6 = Tools.ConvertDpToPixel(6);
            int dp20 = Tools.ConvertDpToPixel(20);
            int dp30 = Tools.ConvertDpToPixel(30);

            if (viewType == TYPE_EXPENSE) {

                // The root fills the row's width and carries a ripple background; the vertical
                // mainLayout inside it is inset 20dp on each side and 6dp above and below.
                var rootLayout = new RelativeLayout(parent.Context) { Id = View.GenerateViewId() };
                var rootParams = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.WrapContent);
                rootLayout.LayoutParameters = rootParams;
                rootLayout.SetPadding(0, 0, 0, 0);
                rootLayout.Background = PTools.GetRippleBackground(Colour.C_FAFAFA.AndroidColor, Colour.C_5CBDFF.AndroidColor, 4);
                var mainLayout = new LinearLayout(parent.Context) { Id = View.GenerateViewId() };
                mainLayout.Orientation = Orientation.Vertical;

                rootParams = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.WrapContent, RelativeLayout.LayoutParams.WrapContent);
                rootParams.SetMargins(dp20, dp6, dp20, dp6);
                rootParams.AddRule(LayoutRules.AlignParentStart);
                rootParams.AddRule(LayoutRules.AlignParentTop);
                rootParams.AddRule(LayoutRules.AlignParentEnd);
                mainLayout.LayoutParameters = rootParams;
                rootLayout.AddView(mainLayout);

                var layoutTop = new LinearLayout(parent.Context) { Id = View.GenerateViewId() };
                layoutTop.Orientation = Orientation.Horizontal;
                layoutTop.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
                layoutTop.SetGravity(GravityFlags.CenterVertical);
                mainLayout.AddView(layoutTop);

                var lblReportTitle = new TextView(parent.Context) { Id = View.GenerateViewId() };
                lblReportTitle.SetPadding(dp2, dp2, dp2, dp2);
                lblReportTitle.SetTextSize(ComplexUnitType.Dip, 15);
                lblReportTitle.SetTypeface(Typeface.Default, TypefaceStyle.Bold);
                lblReportTitle.SetTextColor(Color.Black);
                lblReportTitle.TextAlignment = TextAlignment.TextStart;
                layoutTop.AddView(lblReportTitle);

                var layout2 = new LinearLayout(parent.Context) { Id = View.GenerateViewId() };
                layout2.Orientation = Orientation.Horizontal;
                layout2.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
                layout2.SetGravity(GravityFlags.CenterVertical);
                mainLayout.AddView(layout2);

                var lblVendor = new TextView(parent.Context) { Id = View.GenerateViewId() };
                lblVendor.SetPadding(dp2, dp2, dp2, dp2);
                lblVendor.SetTextColor(Color.Black);
                lblVendor.TextAlignment = TextAlignment.TextStart;
                layout2.AddView(lblVendor);


                var layout3 = new LinearLayout(parent.Context) { Id = View.GenerateViewId() };
                layout3.Orientation = Orientation.Horizontal;
                layout3.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
                layout3.SetGravity(GravityFlags.CenterVertical);
                mainLayout.AddView(layout3);

                // This one LayoutParams object is shared by lblTotal and lblDate. With Weight 1 on
                // both, they split the row evenly: the total is aligned to the start and the date
                // to the end.
                var param1 = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.WrapContent) { Weight = 1 };

                var lblTotal = new TextView(parent.Context) { Id = View.GenerateViewId() };
                lblTotal.LayoutParameters = param1;
                lblTotal.SetPadding(dp2, dp2, dp2, dp2);
                lblTotal.SetTextColor(Color.Black);
                lblTotal.TextAlignment = TextAlignment.TextStart;
                layout3.AddView(lblTotal);

                var lblDate = new TextView(parent.Context) { Id = View.GenerateViewId() };
                lblDate.LayoutParameters = param1;
                lblDate.SetPadding(dp2, dp2, dp2, dp2);
                lblDate.SetTextColor(Color.Black);
                lblDate.TextAlignment = TextAlignment.TextEnd;
                // Keeping the date to one line stops it from growing the row's height when its
                // half of the row is narrow.
                lblDate.SetLines(1);
                layout3.AddView(lblDate);


                var layout4 = new LinearLayout(parent.Context) { Id = View.GenerateViewId() };
                layout4.Orientation = Orientation.Horizontal;
                layout4.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
                layout4.SetGravity(GravityFlags.CenterVertical);
                mainLayout.AddView(layout4);

                var lblDescription = new TextView(parent.Context) { Id = View.GenerateViewId() };
                lblDescription.SetPadding(dp2, dp2, dp2, dp2);
                lblDescription.SetTextColor(Color.Black);
                lblDescription.TextAlignment = TextAlignment.TextStart;
                layout4.AddView(lblDescription);


                // The button starts hidden; OnBindViewHolder shows it only when the holder is
                // bound to position 1.
                RelativeLayout btnComment = new RelativeLayout(parent.Context) { Id = View.GenerateViewId() };
                var param = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent, CommonAdapter.Dp40);
                param.SetMargins(0, CommonAdapter.Dp10, 0, CommonAdapter.Dp10);
                param.Gravity = GravityFlags.End;
                btnComment.LayoutParameters = param;
                btnComment.Background = PTools.GetRippleBackground(Colour.C_5CBDFF.AndroidColor, Colour.C_EEEEEE.AndroidColor, 4);
                btnComment.Visibility = ViewStates.Gone;

                var lblCommentBtn = new TextView(parent.Context) { Id = View.GenerateViewId() };
                var lblCommentBtnParam = new RelativeLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.WrapContent);
                lblCommentBtnParam.AddRule(LayoutRules.CenterInParent);
                lblCommentBtn.LayoutParameters = lblCommentBtnParam;
                lblCommentBtn.TextAlignment = TextAlignment.Center;
                lblCommentBtn.SetTextColor(Color.White);
                lblCommentBtn.SetTextSize(ComplexUnitType.Dip, 16);
                lblCommentBtn.SetText(Resource.String.m_769);
                lblCommentBtn.SetPadding(CommonAdapter.Dp10, 0, CommonAdapter.Dp10, 0);
                btnComment.AddView(lblCommentBtn);

                // The handler is attached once per holder and stays through recycling, so only the
                // button's visibility limits it to the current-expense row.
                btnComment.Click += (s, e) => {
                    page.AddComment();
                };

                mainLayout.AddView(btnComment);


                // rootLayout is not attached yet, so RootView is rootLayout itself; the holder
                // hangs its click handler there and reports taps to RowSelected.
                var holder = new DuplicateExpenseViewHolder(rootLayout.RootView, RowSelected);
                holder.lblReportTitle = lblReportTitle;
                holder.lblVendor = lblVendor;
                holder.lblTotal = lblTotal;
                holder.lblDate = lblDate;
                holder.lblDescription = lblDescription;
                holder.btnComment = btnComment;
                holder.rootLayout = rootLayout;

                return holder;
            } else {
                // A header row is a single gray bold title with extra top padding that separates
                // it from the rows above.
                var rootLayout = new RelativeLayout(parent.Context) { Id = View.GenerateViewId() };
                var rootParams = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.WrapContent);
                rootLayout.LayoutParameters = rootParams;
                rootLayout.SetPadding(0, 0, 0, 0);
                rootLayout.SetBackgroundColor(Colour.C_FAFAFA.AndroidColor);

                var lblTitle = new TextView(parent.Context) { Id = View.GenerateViewId() };
                lblTitle.SetPadding(dp6, dp20, dp2, dp2);
                lblTitle.SetTextSize(ComplexUnitType.Dip, 17);
                lblTitle.SetTypeface(Typeface.Default, TypefaceStyle.Bold);
                lblTitle.SetTextColor(Color.Gray);
                lblTitle.TextAlignment = TextAlignment.TextStart;
                rootParams = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.WrapContent);
                rootParams.AddRule(LayoutRules.AlignParentStart);
                rootParams.AddRule(LayoutRules.AlignParentTop);
                rootParams.AddRule(LayoutRules.AlignParentEnd);
                rootParams.AddRule(LayoutRules.AlignBottom);
                lblTitle.LayoutParameters = rootParams;
                rootLayout.AddView(lblTitle);

                var headerHolder = new DuplicateExpenseHeaderHolder(rootLayout.RootView);
                headerHolder.lblTitle = lblTitle;
                return headerHolder;
            }
        }

        /// <summary>
        /// Dispatches on the holder class, so header positions never reach the expense branch.
        /// </summary>
        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position) {

            if (holder is DuplicateExpenseViewHolder) {

                var vh = holder as DuplicateExpenseViewHolder;
                // Position 1 maps to currentExpense, and position p ≥ 3 maps to dataList[p - 3].
                // For example, position 3 reads dataList[0] and position 5 reads dataList[2].
                var expense = position == 1 ? currentExpense : dataList[position - 3];
                vh.ID = expense.ExpenseID;

                // The tracking number is zero-padded into three groups of digits. For example,
                // 4567 becomes "000-004-567" and 123456789 becomes "123-456-789".
                vh.lblReportTitle.TextFormatted = Common.Extension.TailAuthorName(expense.ReportTitle, string.Format("{0} {1:000-000-000}",
                    Lang.Text(Resource.String.m_705), expense.TrackingID), Colour.C_888888, 15);
                vh.lblVendor.Text = expense.VendorTitle;
                // Rows with an empty or whitespace vendor or description collapse that line
                // instead of leaving a blank gap.
                vh.lblVendor.Visibility = string.IsNullOrWhiteSpace(expense.VendorTitle) ? ViewStates.Gone : ViewStates.Visible;
                vh.lblTotal.Text = Currency.GetCurrencyString(expense.UserTotal, expense.UserCurrencyCode, true, false);
                vh.lblDate.Text = Lang.Date(expense.DateIncurred);
                vh.lblDescription.Text = expense.Description;
                vh.lblDescription.Visibility = string.IsNullOrWhiteSpace(expense.Description) ? ViewStates.Gone : ViewStates.Visible;

                // Holders are recycled between positions, so both branches set the visibility and
                // clickability explicitly. Turning off Clickable stops taps on the current
                // expense; RowSelected would also ignore position 1.
                if (position == 1) {
                    vh.btnComment.Visibility = ViewStates.Visible;
                    vh.rootLayout.Clickable = false;
                } else {
                    vh.btnComment.Visibility = ViewStates.Gone;
                    vh.rootLayout.Clickable = true;
                    // The ripple background is reapplied each time a row is bound as a clickable
                    // duplicate.
                    vh.rootLayout.Background = PTools.GetRippleBackground(Colour.C_FAFAFA.AndroidColor, Colour.C_5CBDFF.AndroidColor, 4);
                }
            } else if (holder is DuplicateExpenseHeaderHolder) {
                var vh = holder as DuplicateExpenseHeaderHolder;
                // Position 0 gets the first title and position 2, the only other header, gets the
                // second.
                vh.lblTitle.Text = position == 0 ? Lang.Text(Resource.String.m_783) : Lang.Text(Resource.String.m_784);
            }
        }

        public override int ItemCount {
            // A null dataList makes Count null, and null + 3 stays null, so the ?? falls back to
            // the 3 fixed rows. With 4 duplicates the count is 7.
            get { return dataList?.Count + 3 ?? 3; }
        }

        public override int GetItemViewType(int position) {

            // Only positions 0 and 2 are headers; position 1 and every position from 3 on are
            // expense rows.
            if (position == 0 || position == 2)
                return TYPE_HEADER;

            return TYPE_EXPENSE;
        }

        /// <summary>
        /// Called with the holder's LayoutPosition. Positions below 3 are the headers and the
        /// current expense, and they raise nothing.
        /// </summary>
        public void RowSelected(int position) {

            if (position >= 3) {
                var obj = dataList[position - 3];
                // Every row is rebound before RowClick fires, which restores the backgrounds of
                // the clickable rows.
                NotifyDataSetChanged();
                if (RowClick != null)
                    RowClick(this, obj);
            }
        }
    }
}
