/*
 * Builds the report-detail screen pieces: a row of dots that marks the current page of a chart
 * pager, a ViewPager2 adapter that wraps ready-made ChartView instances in fragments, and a
 * RecyclerView adapter that lists a report's expenses. ReportDetailAdapter builds every row in
 * code in OnCreateViewHolder, fills it from dataList in OnBindViewHolder, and sends taps to
 * RowClickHandler, which either toggles selection or raises RowClick. Split expenses appear as
 * child rows whose ParentID points at a parent row whose ID equals its own ParentID, and several
 * methods look up parents and siblings by scanning dataList. ShowReceiptIcon and ShowVerifyMatch
 * replace dataList and then redraw the affected rows, while selection state (SelectedIDs,
 * selectMode, RefreshMenuList) comes from the inherited CommonAdapter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using ObviLin.Droid.Common;
using ObviLin.Droid.Controls;
using SharedCode;
using SharedCode.Entity;

namespace ObviLin.Droid.Activities
{
    /// <summary>
    /// Horizontal strip of round dots whose count is fixed when it is built; setting CurrentPage
    /// highlights one dot and resets the one that was highlighted before.
    /// </summary>
    class ViewPagerIndicator : LinearLayout
    {
        /// <summary>
        /// Width and height of each dot in pixels (8dp). A corner radius of w / 2 on a square view
        /// makes each dot a circle.
        /// </summary>
        private readonly int w = Tools.ConvertDpToPixel(8);

        private Android.Graphics.Color backColor;
        private Android.Graphics.Color currentColor;

        public ViewPagerIndicator(Android.Content.Context context, int count, Android.Graphics.Color backColor, Android.Graphics.Color currentColor) : base(context)
        {
            this.backColor = backColor;
            this.currentColor = currentColor;

            Orientation = Orientation.Horizontal;

            int right = Tools.ConvertDpToPixel(4);
            // Every dot shares this one LayoutParams instance, giving 4dp of space on each side
            // and so 8dp between neighbouring dots.
            LayoutParams param = new LayoutParams(w, w);
            param.SetMargins(right, 0, right, 0);

            // All dots start in backColor. None is highlighted until CurrentPage is first set.
            for (int i = 0; i < count; i++)
            {
                View item = new View(context);
                item.LayoutParameters = param;
                GradientDrawable line = new GradientDrawable
                    (GradientDrawable.Orientation.TopBottom, new int[] { (int)backColor, (int)backColor });
                line.SetCornerRadius(w / 2);
                item.Background = line;
                AddView(item);
            }
        }

        public int CurrentPage
        {
            get
            {
                return currentPage;
            }
            // Repaints the previously highlighted dot in backColor, then paints the new index in
            // currentColor. Each dot gets its own new drawable. Example: currentPage 0, set to 2,
            // so dot 0 goes back to backColor and dot 2 turns currentColor.
            set
            {
                GradientDrawable line = new GradientDrawable
                    (GradientDrawable.Orientation.TopBottom, new int[] { (int)backColor, (int)backColor });
                line.SetCornerRadius(w / 2);
                // This must run before currentPage is reassigned, because it uses the old index to
                // find the dot to reset.
                GetChildAt(currentPage).Background = line;
                currentPage = value;
                line = new GradientDrawable
                    (GradientDrawable.Orientation.TopBottom, new int[] { (int)currentColor, (int)currentColor });
                line.SetCornerRadius(w / 2);
                GetChildAt(currentPage).Background = line;
            }
        }
        /// <summary>
        /// Starts at 0, the first dot. The setter relies on this field naming the dot it painted
        /// last.
        /// </summary>
        private int currentPage;
    }

    /// <summary>
    /// Gives one pager page per ChartView in the array. A null array gives zero pages.
    /// </summary>
    class ReportDetailGraphViewAdapter : AndroidX.ViewPager2.Adapter.FragmentStateAdapter
    {
        ChartView[] chartView;

        public ReportDetailGraphViewAdapter(AndroidX.Fragment.App.FragmentManager fm, AndroidX.Lifecycle.Lifecycle lc, ChartView[] chartView) : base(fm, lc)
        {
            this.chartView = chartView;
        }

        public override int ItemCount
        {
            get
            {
                if (chartView is null)
                    return 0;

                return chartView.Length;
            }
        }

        /// <summary>
        /// Uses position as a direct index into chartView, so it must be within 0..ItemCount-1.
        /// </summary>
        public override AndroidX.Fragment.App.Fragment CreateFragment(int position)
        {
            ReportDetailGraphViewPagerFragment fragment = new ReportDetailGraphViewPagerFragment(chartView[position]);
            return fragment;
        }
    }

    /// <summary>
    /// Fragment that shows a chart view handed to it instead of inflating a layout. The
    /// parameterless constructor leaves chartView null, and then OnCreateView returns null, so the
    /// fragment has no view.
    /// </summary>
    class ReportDetailGraphViewPagerFragment : AndroidX.Fragment.App.Fragment
    {
        ChartView chartView;

        public ReportDetailGraphViewPagerFragment()
        {
        }

        public ReportDetailGraphViewPagerFragment(ChartView chartView)
        {
            this.chartView = chartView;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            // Returns the very ChartView instance given in the constructor, so that view object is
            // what the pager displays.
            return chartView;
        }
    }

    /// <summary>
    /// RecyclerView adapter for a report's expense rows. It handles row layout, binding, split
    /// grouping, selection cascading and partial refreshes on top of CommonAdapter.
    /// </summary>
    class ReportDetailAdapter : CommonAdapter
    {
        /// <summary>
        /// Raised with the tapped expense only when the adapter is not in select mode.
        /// </summary>
        public event System.EventHandler<ExpenseEntity> RowClick;

        /// <summary>
        /// Rows in display order. Parent rows have ID == ParentID, and split children carry their
        /// parent's ID in ParentID. GetExpense and IsSplit scan this list.
        /// </summary>
        List<ExpenseEntity> dataList;
        ReportEntity report;
        /// <summary>
        /// Called with the bound row's expense ID when that row's verify-match button is tapped.
        /// </summary>
        Action<long> showVerifyMatchPage;

        /// <summary>
        /// refreshMenuListCallback goes to the base class, which presumably calls it through
        /// RefreshMenuList after selection changes.
        /// </summary>
        public ReportDetailAdapter(List<ExpenseEntity> dataList, ReportEntity report,
                                    Action<long> showVerifyMatchPage
                                    , Action refreshMenuListCallback) : base(refreshMenuListCallback)            
        {
            this.dataList = dataList;
            this.report = report;
            this.showVerifyMatchPage = showVerifyMatchPage;
        }
        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            // Assumes the holder came from OnCreateViewHolder, so the cast yields a
            // ReportDetailHolder.
            ReportDetailHolder vh = holder as ReportDetailHolder;

            ExpenseEntity item = dataList[position];
            // Formatted once and reused for both the parent "amount" and the child "split amount"
            // labels.
            string total = Currency.GetCurrencyString(item.UserTotal, item.CountryLetterCode, true, false);

            // Kept on the holder because holders are recycled. The click handlers read vh.ID when
            // they run, so they act on whichever expense is bound now.
            vh.ID = item.ID;
            vh.CategoryTitle.Text = String.IsNullOrEmpty(item.CategoryTitle) ? Lang.Text(Resource.String.unassigned) : item.CategoryTitle;
            // Parent (or unsplit) row: it shows date, vendor and status, and the status turns red
            // for Denied or Imported expenses.
            if (item.ID == item.ParentID)
            {
                vh.DateIncurred.Text = Lang.Date(item.DateIncurred);
                vh.Vendor.Text = item.VendorTitle;
                vh.Total.Text = Lang.Text(Resource.String.amount) + ": " + total;
                vh.Status.Text = Lang.TranslateStatus(item.Status);
                vh.Status.SetTextColor(item.ExpenseState == ExpenseStateTypeEnum.Denied ||
                                            item.ExpenseState == ExpenseStateTypeEnum.Imported ? Android.Graphics.Color.Red : Android.Graphics.Color.Black);
                vh.Split.Visibility = ViewStates.Gone;
                // The checkbox is allowed if the expense can be deleted or edited, is unsubmitted,
                // or the user has not marked the report complete. SelectAll repeats this rule and
                // must stay in step with it.
                vh.allowCheckbox = (item.CanDelete || item.CanEdit || item.IsUnsubmitted || report.UserReportComplete == false);
            }
            else
            {
                // Split child row. Date and status are set to empty text because a recycled holder
                // may still show a parent's values, and the "split" badge is shown.
                vh.Vendor.Text = Lang.Text(Resource.String.split_item_for_split_into) + " " + item.BillTo;
                vh.Total.Text = Lang.Text(Resource.String.split_amount) + ": " + total;
                vh.DateIncurred.Text = "";
                vh.Status.Text = "";
                vh.Split.Visibility = ViewStates.Visible;
                // Finds the parent row in dataList. First throws if the parent is not in the list.
                ExpenseEntity parent = GetExpense(item.ParentID);
                // A child row may be selected if its parent can be deleted or the child itself is
                // Denied.
                vh.allowCheckbox = (parent.CanDelete || item.ExpenseState == ExpenseStateTypeEnum.Denied);
            }
           
            // IsSplit returns 0 for a standalone row, 1 for a parent with children, 2 for a child
            // that is not last in its group and 3 for the last one. The SplitLine receives the
            // type, and only type 0 hides it.
            int type = IsSplit(item.ID);
            vh.SplitLineLine.type = type;
            vh.SplitLineLine.Visibility = type > 0 ? ViewStates.Visible : ViewStates.Gone;

            // Duplicates use the duplicate-row colour. Personal duplicates also pass 3dp and the
            // personal-expense colour C_FFB6C1 as extra arguments. Non-duplicates use C_FFB6C1 if
            // personal and C_FAFAFA otherwise. Every case uses C_5CBDFF as the second colour.
            if(item.IsDuplicate)
            {
                if (item.PersonalExpense)
                {
                    vh.ItemView.Background =
                            PTools.GetRippleBackground(Colour.DuplicateExpenseRow.AndroidColor, Colour.C_5CBDFF.AndroidColor,
                                                        Tools.ConvertDpToPixel(3), Colour.C_FFB6C1.AndroidColor);
                }
                else
                {
                    vh.ItemView.Background =
                            PTools.GetRippleBackground(Colour.DuplicateExpenseRow.AndroidColor, Colour.C_5CBDFF.AndroidColor
                            );
                }
            }
            else
            {
                vh.ItemView.Background = PTools.GetRippleBackground(item.PersonalExpense ? Colour.C_FFB6C1.AndroidColor : Colour.C_FAFAFA.AndroidColor, Colour.C_5CBDFF.AndroidColor);
            }


            // Clears the badges from the last binding. Without this, a recycled holder would pile
            // up icons from earlier expenses.
            vh.IconView.RemoveAllViews();
            int size = Tools.ConvertDpToPixel(18);
            // One 18dp square LayoutParams is shared by every badge icon added below.
            LinearLayout.LayoutParams param = new LinearLayout.LayoutParams(size, size);
            // Badges are added in this order: transaction, comment, policy, receipt or denied,
            // attachment, travel. The container is right-to-left, so the first added sits at the
            // far right.
            if (item.TransactionIcon != null)
            {
                ImageView imgItem = new ImageView(vh.IconView.Context);
                imgItem.SetCCImage((TransactionTemplateIconEnum)item.TransactionIcon);
                imgItem.LayoutParameters = param;
                vh.IconView.AddView(imgItem);
            }
            if (item.HasComments)
            {
                ImageView imgItem = new ImageView(vh.IconView.Context);
                imgItem.SetImageResource(Resource.Drawable.ic_comment18dp);
                imgItem.LayoutParameters = param;
                vh.IconView.AddView(imgItem);
            }
            if (item.PolicyIcon)
            {
                ImageView imgItem = new ImageView(vh.IconView.Context);
                imgItem.SetImageResource(Resource.Drawable.ic_warning4_18dp);
                imgItem.LayoutParameters = param;
                vh.IconView.AddView(imgItem);
            }
            
            // The missing-receipt icon and the denied icon are mutually exclusive. NeedsReceipt
            // and HasReceiptNeedsManager both show the missing-receipt one.
            if (item.ExpenseState == ExpenseStateTypeEnum.NeedsReceipt ||
                item.ExpenseState == ExpenseStateTypeEnum.HasReceiptNeedsManager)
            {
                ImageView imgItem = new ImageView(vh.IconView.Context);
                imgItem.SetImageResource(Resource.Drawable.ic_no_receipt18dp);
                imgItem.LayoutParameters = param;
                vh.IconView.AddView(imgItem);
            }
            else if (item.ExpenseState == ExpenseStateTypeEnum.Denied)
            {
                ImageView imgItem = new ImageView(vh.IconView.Context);
                imgItem.SetImageResource(Resource.Drawable.ic_expense_denied_18dp);
                imgItem.LayoutParameters = param;
                vh.IconView.AddView(imgItem);
            }
            if (item.HasAttachments)
            {
                ImageView imgItem = new ImageView(vh.IconView.Context);
                imgItem.SetImageResource(Resource.Drawable.ic_attachment18dp);
                imgItem.LayoutParameters = param;
                vh.IconView.AddView(imgItem);
            }
            // TravelIcon values 1 to 4 pick a drawable. Any other value leaves icon at 0, and no
            // badge is added.
            if (item.TravelIcon != null)
            {
                int icon = 0;
                if (item.TravelIcon == 1)
                {
                    icon = Resource.Drawable.travel_book_18dp;
                }
                else if (item.TravelIcon == 2)
                {
                    icon = Resource.Drawable.travel_environment_18dp;
                }
                else if (item.TravelIcon == 3)
                {
                    icon = Resource.Drawable.travel_user_18dp;
                }
                else if (item.TravelIcon == 4)
                {
                    icon = Resource.Drawable.travel_checklist_18dp;
                }

                if (icon > 0)
                {
                    ImageView imgItem = new ImageView(vh.IconView.Context);
                    imgItem.SetImageResource(icon);
                    imgItem.LayoutParameters = param;
                    vh.IconView.AddView(imgItem);
                }
            }
            // Hides the badge container when this expense produced no icons.
            vh.IconView.Visibility = vh.IconView.ChildCount > 0 ? ViewStates.Visible : ViewStates.Gone;

            vh.BtnVerifyMatch.Visibility = item.ShowVerifyMatch ? ViewStates.Visible : ViewStates.Gone;
            // Invisible rather than Gone keeps the checkbox's space, so the text column, laid out
            // after it, does not shift for rows that cannot be selected.
            vh.ChkBox.Visibility = vh.allowCheckbox ? ViewStates.Visible : ViewStates.Invisible;
            // In select mode a 15dp start margin slides the 30dp checkbox into view, and its state
            // is restored from SelectedIDs. Otherwise a -30dp margin pushes it fully past the
            // start edge.
            if (selectMode)
            {
                ((RelativeLayout.LayoutParams)vh.ChkBox.LayoutParameters).MarginStart = Tools.ConvertDpToPixel(15);
                vh.ChkBox.Checked = SelectedIDs.Contains(vh.ID);
            }
            else
            {
                ((RelativeLayout.LayoutParams)vh.ChkBox.LayoutParameters).MarginStart = -Tools.ConvertDpToPixel(30);
            }
        }

        /// <summary>
        /// Rebuilds SelectedIDs from scratch with every row that passes the same eligibility rule
        /// OnBindViewHolder uses. It then rebinds all rows and refreshes the menu.
        /// </summary>
        public override void SelectAll()
        {
            SelectedIDs.Clear();

            foreach (var item in this.dataList)
            {
                bool allowCheckbox = false;

                if (item.ID == item.ParentID)
                {
                    allowCheckbox = (item.CanDelete || item.CanEdit || item.IsUnsubmitted || report.UserReportComplete == false);
                }
                else
                {
                    // Child rows depend on their parent being present in dataList, just as in
                    // OnBindViewHolder.
                    ExpenseEntity parent = GetExpense(item.ParentID);
                    allowCheckbox = (parent.CanDelete || item.ExpenseState == ExpenseStateTypeEnum.Denied);
                }
                if (allowCheckbox)
                {
                    SelectedIDs.Add(item.ID);
                }
            }
            base.NotifyDataSetChanged();

            this.RefreshMenuList();
        }

        /// <summary>
        /// Builds one row entirely in code. A RelativeLayout holds the checkbox, a vertical text
        /// column placed after it, and a split line down the start edge. The column holds the
        /// category/date row, the vendor/badges row, the total/status row and the verify-match
        /// button.
        /// </summary>
        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            int padding2 = Tools.ConvertDpToPixel(2);
            int padding6 = Tools.ConvertDpToPixel(6);

            int paddingH20 = Tools.ConvertDpToPixel(20);
            int size = Tools.ConvertDpToPixel(30);

            RelativeLayout row = new RelativeLayout(parent.Context);
            row.Id = View.GenerateViewId();
            RelativeLayout.LayoutParams param2 = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            row.LayoutParameters = param2;
            row.SetPadding(0, 0, 0, 0);
            row.SetBackgroundColor(Colour.C_FAFAFA.AndroidColor);

            // The checked state is listed first and the empty state array matches any state.
            // ColorStateList takes the first match, so checked rows get C_5CBDFF and all others
            // C_9A9A9A.
            var states = new int[][]{
                new int[] { Android.Resource.Attribute.StateChecked},
                new int[] { }
            };
            var colors = new int[] { Colour.C_5CBDFF.AndroidColor, Colour.C_9A9A9A.AndroidColor };
            ColorStateList colorsList = new ColorStateList(states, colors);

            CheckBox checkBox = new CheckBox(parent.Context);
            checkBox.Id = View.GenerateViewId();
            param2 = new RelativeLayout.LayoutParams(size, size);
            param2.AddRule(LayoutRules.CenterVertical);
            param2.AddRule(LayoutRules.AlignParentStart);
            // Starts with a negative margin equal to its own width, so it begins off-screen until
            // binding in select mode moves it in.
            param2.MarginStart = -size;
            checkBox.LayoutParameters = param2;
            checkBox.ButtonTintList = colorsList;
            // Not clickable, so taps fall through to the row, and RowClickHandler does the
            // toggling and SelectedIDs bookkeeping.
            checkBox.Clickable = false;
            row.AddView(checkBox);

            LinearLayout textColumn = new LinearLayout(parent.Context);
            textColumn.Id = View.GenerateViewId();
            textColumn.Orientation = Orientation.Vertical;
            param2 = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            param2.SetMargins(paddingH20, padding6, paddingH20, padding6);
            // The text column is anchored after the checkbox, so changing the checkbox's start
            // margin in binding slides the whole text block.
            param2.AddRule(LayoutRules.EndOf, checkBox.Id);
            param2.AddRule(LayoutRules.AlignParentTop);
            param2.AddRule(LayoutRules.AlignParentEnd);
            textColumn.LayoutParameters = param2;
            row.AddView(textColumn);

            LinearLayout categoryRow = new LinearLayout(parent.Context);
            categoryRow.Id = View.GenerateViewId();
            categoryRow.Orientation = Orientation.Horizontal;
            LinearLayout.LayoutParams param = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            categoryRow.LayoutParameters = param;
            categoryRow.SetGravity(GravityFlags.CenterVertical);
            textColumn.AddView(categoryRow);

            TextView Split = new TextView(parent.Context);
            Split.Id = View.GenerateViewId();
            GradientDrawable shape = new GradientDrawable(GradientDrawable.Orientation.TopBottom, new int[] { Colour.C_5CBDFF.AndroidColor, Colour.C_5CBDFF.AndroidColor });
            shape.SetCornerRadius(Tools.ConvertDpToPixel(5));
            Split.Background = shape;
            Split.SetTextColor(Android.Graphics.Color.White);
            Split.SetTextSize(Android.Util.ComplexUnitType.Dip, 12);
            Split.SetPadding(padding6, padding2, padding6, padding2);
            Split.Visibility = ViewStates.Gone;
            Split.Text = Lang.Text(Resource.String.split);
            param = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            param.SetMargins(0, 0, padding6, 0);
            Split.LayoutParameters = param;
            categoryRow.AddView(Split);

            TextView CategoryTitle = new TextView(parent.Context);
            CategoryTitle.Id = View.GenerateViewId();
            CategoryTitle.SetPadding(0, padding2, padding2, padding2);
            CategoryTitle.SetTextSize(Android.Util.ComplexUnitType.Dip, 15);
            CategoryTitle.SetTypeface(Typeface.Default, TypefaceStyle.Bold);
            CategoryTitle.SetTextColor(Android.Graphics.Color.Black);
            CategoryTitle.TextAlignment = TextAlignment.TextStart;
            // This weighted LayoutParams is reused by CategoryTitle, DateIncurred, Vendor, Total
            // and Status. Items sharing a horizontal row therefore split its leftover width
            // evenly.
            param = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            param.Weight = 1;
            CategoryTitle.LayoutParameters = param;
            categoryRow.AddView(CategoryTitle);

            TextView DateIncurred = new TextView(parent.Context);
            DateIncurred.Id = View.GenerateViewId();
            DateIncurred.SetPadding(padding2, padding2, 0, padding2);
            DateIncurred.SetTextColor(Android.Graphics.Color.Black);
            DateIncurred.TextAlignment = TextAlignment.TextEnd;
            DateIncurred.LayoutParameters = param;
            categoryRow.AddView(DateIncurred);

            LinearLayout vendorRow = new LinearLayout(parent.Context);
            vendorRow.Id = View.GenerateViewId();
            vendorRow.Orientation = Orientation.Horizontal;
            vendorRow.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            vendorRow.SetGravity(GravityFlags.CenterVertical);
            textColumn.AddView(vendorRow);
            TextView Vendor = new TextView(parent.Context);
            Vendor.Id = View.GenerateViewId();
            Vendor.SetPadding(0, padding2, padding2, padding2);

            Vendor.SetTextColor(Android.Graphics.Color.Black);
            Vendor.TextAlignment = TextAlignment.TextStart;
            Vendor.LayoutParameters = param;
            vendorRow.AddView(Vendor);

            LinearLayout vendorBadges = new LinearLayout(parent.Context);
            vendorBadges.Id = View.GenerateViewId();
            vendorBadges.SetPadding(padding2, padding2, 0, padding2);
            vendorBadges.Orientation = Orientation.Horizontal;
            // Right-to-left layout makes the badges fill from the end side of the vendor row.
            vendorBadges.LayoutDirection = Android.Views.LayoutDirection.Rtl;
            vendorBadges.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            vendorRow.AddView(vendorBadges);

            LinearLayout totalRow = new LinearLayout(parent.Context);
            totalRow.Id = View.GenerateViewId();
            totalRow.Orientation = Orientation.Horizontal;
            totalRow.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            totalRow.SetGravity(GravityFlags.CenterVertical);
            textColumn.AddView(totalRow);
            TextView Total = new TextView(parent.Context);
            Total.Id = View.GenerateViewId();
            Total.SetPadding(0, padding2, padding2, padding2);

            Total.SetTextColor(Android.Graphics.Color.Black);
            Total.TextAlignment = TextAlignment.TextStart;
            Total.LayoutParameters = param;
            totalRow.AddView(Total);
            TextView Status = new TextView(parent.Context);
            Status.Id = View.GenerateViewId();
            Status.SetPadding(padding2, padding2, 0, padding2);
            Status.SetTextColor(Android.Graphics.Color.Black);
            Status.TextAlignment = TextAlignment.TextEnd;
            Status.LayoutParameters = param;
            totalRow.AddView(Status);

            // Aligned to the text column's top and bottom, with -6dp margins. These cancel the
            // column's 6dp vertical margins, so the line spans the full row height.
            SplitLine SplitLineLine = new SplitLine(parent.Context);
            SplitLineLine.Id = View.GenerateViewId();
            param2 = new RelativeLayout.LayoutParams(Tools.ConvertDpToPixel(8), ViewGroup.LayoutParams.WrapContent);
            param2.AddRule(LayoutRules.AlignParentStart);
            param2.AddRule(LayoutRules.AlignTop, textColumn.Id);
            param2.AddRule(LayoutRules.AlignBottom, textColumn.Id);
            param2.SetMargins(padding6, -padding6, 0, -padding6);
            SplitLineLine.LayoutParameters = param2;
            SplitLineLine.Visibility = ViewStates.Gone;
            row.AddView(SplitLineLine);

            VerifyMatchButton btnVerifyMatch = new VerifyMatchButton(parent.Context);
            btnVerifyMatch.Id = View.GenerateViewId();
            param = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            param.Gravity = GravityFlags.End;
            btnVerifyMatch.LayoutParameters = param;
            textColumn.AddView(btnVerifyMatch);

            // The row is not attached yet, so RootView is the row itself. The holder gets
            // RowClickHandler to call on taps.
            ReportDetailHolder vh = new ReportDetailHolder(row.RootView, RowClickHandler);
            // The lambda reads vh.ID at click time, so after recycling it still reports the
            // expense currently bound to the holder.
            btnVerifyMatch.Click += (s, e) => { showVerifyMatchPage?.Invoke(vh.ID); };

            vh.ChkBox = checkBox;
            vh.Split = Split;
            vh.CategoryTitle = CategoryTitle;
            vh.DateIncurred = DateIncurred;
            vh.Vendor = Vendor;
            vh.Status = Status;
            vh.Total = Total;
            vh.IconView = vendorBadges;
            vh.SplitLineLine = SplitLineLine;
            vh.BtnVerifyMatch = btnVerifyMatch;
            return vh;
        }

        public override int ItemCount
        {
            get
            {
                if (dataList == null)
                    return 0;
                return dataList.Count;
            }
        }

        /// <summary>
        /// Returns the first row whose ID matches. LINQ First throws InvalidOperationException if
        /// none does.
        /// </summary>
        private ExpenseEntity GetExpense(long? expenseId)
        {
            return dataList.Where(w => w.ID == expenseId).First();
        }
        /// <summary>
        /// Works out the split-line type by scanning dataList. Example: parent 10 with children 11
        /// and 12 in that order. IsSplit(10) collects {10,11,12} and returns 1. IsSplit(11)
        /// collects only {11}, then gathers every row with ParentID 10, which is {10,11,12},
        /// including the parent. 11 is not last, so it returns 2, and IsSplit(12) returns 3.
        /// </summary>
        private int IsSplit(long expenseId)
        {
            List<ExpenseEntity> l = new List<ExpenseEntity>();
            foreach (var item in dataList)
            {
                if (item.ID == expenseId || item.ParentID == expenseId)
                {
                    l.Add(item);
                }
            }
            int type = 0;
            if (l.Count > 1)
            {
                type = 1;
            }
            else
            {
                // The list holds at least the row itself, because callers pass an ID taken from
                // dataList. A lone parent (ID == ParentID) stays at 0.
                var e = l[0];
                if (e.ID != e.ParentID)
                {
                    type = 3;
                    l.Clear();
                    foreach (var item in dataList)
                    {
                        if (item.ParentID == e.ParentID)
                        {
                            l.Add(item);
                        }
                    }
                    for (int i = 0; i < l.Count; i++)
                    {
                        // Sibling order is dataList order, so only the child that comes last in
                        // the list gets type 3.
                        if (l[i].ID == expenseId && i < l.Count - 1)
                        {
                            type = 2;
                            break;
                        }
                    }
                }
            }
            return type;
        }

        /// <summary>
        /// Replaces dataList and rebinds only the rows with attachments. Other rows keep their
        /// current binding until they are rebound for another reason.
        /// </summary>
        public void ShowReceiptIcon(List<ExpenseEntity> expenseList)
        {
            this.dataList = expenseList;
            for (int i = 0; i < dataList.Count; i++)
            {
                if (dataList[i].HasAttachments)
                    NotifyItemChanged(i);
            }
        }

        /// <summary>
        /// Replaces dataList and, for each expense flagged ShowVerifyMatch, finds every position
        /// with that ID and rebinds it so the button appears.
        /// </summary>
        public void ShowVerifyMatch(List<ExpenseEntity> expenseList, Action<long> showVerifyMatchPage)
        {
            this.dataList = expenseList;
            foreach (var item in expenseList)
            {
                if (item.ShowVerifyMatch)
                {
                    for (int i = 0; i < dataList.Count; i++)
                    {
                        if (dataList[i].ID == item.ID)
                        {
                            NotifyItemChanged(i);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Called by the holder with the tapped position. In select mode it toggles the row's
        /// checkbox if allowed. When the tapped row has split children, it applies the same state
        /// to them in SelectedIDs and rebinds their rows. Outside select mode it raises RowClick.
        /// </summary>
        public void RowClickHandler(int position, ReportDetailHolder vh)
        {
            ExpenseEntity item = dataList[position];
            if (selectMode)
            {
                if (vh.allowCheckbox)
                {
                    // The tapped row's checkbox is flipped directly. Only the cascaded child rows
                    // are redrawn through NotifyItemChanged.
                    vh.ChkBox.Checked = !vh.ChkBox.Checked;
                    if (vh.ChkBox.Checked)
                    {
                        if (!SelectedIDs.Contains(vh.ID))
                        {
                            SelectedIDs.Add(vh.ID);
                        }
                    }
                    else
                    {
                        SelectedIDs.Remove(vh.ID);
                    }

                    // Collects the tapped row and any rows naming it as parent. Tapping a child
                    // finds only itself, so selection cascades only downward from a parent.
                    List<ExpenseEntity> sl = new List<ExpenseEntity>();
                    foreach (var w in dataList)
                    {
                        if (w.ID == item.ID || w.ParentID == item.ID)
                        {
                            sl.Add(w);
                        }
                    }

                    if (sl.Count > 1)
                    {
                        foreach (var w in sl)
                        {
                            if (w.ID != item.ID)
                            {
                                if (vh.ChkBox.Checked)
                                {
                                    if (!SelectedIDs.Contains(w.ID))
                                    {
                                        SelectedIDs.Add(w.ID);
                                    }
                                }
                                else
                                {
                                    SelectedIDs.Remove(w.ID);
                                }
                                for (int i = 0; i < dataList.Count; i++)
                                {
                                    if (dataList[i].ID == w.ID)
                                        NotifyItemChanged(i);
                                }
                            }
                        }
                    }
                    this.RefreshMenuList();
                }
                // Returns in select mode even when the checkbox is not allowed, so a tap there
                // never raises RowClick.
                return;
            }
            RowClick?.Invoke(this, item);
        }

        /// <summary>
        /// Removes the item and animates its removal. The position must be valid in dataList, or
        /// RemoveAt throws.
        /// </summary>
        public void DeleteRow(int position)
        {
            dataList.RemoveAt(position);
            NotifyItemRemoved(position);
        }
    }
}
