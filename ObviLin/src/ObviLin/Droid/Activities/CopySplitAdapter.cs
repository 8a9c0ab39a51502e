/*
 * Shows expense rows in a RecyclerView where each row can be checked, and filters them by text.
 * OnCreateViewHolder builds every row in code, and OnBindViewHolder fills it from dataList and
 * restores the check state from SelectedIDs. RowClickHandler toggles the check state, then calls
 * RefreshMenuList. CopySplitFilter builds its matches from dataListNoTouched, swaps them into
 * dataList on the UI thread and triggers a redraw, so the full list is kept for an empty query.
 */
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using SharedCode;
using SharedCode.Entity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObviLin.Droid.Activities
{
    /// <summary>
    /// Adapter for the row list that keeps the selection across filtering, because SelectedIDs
    /// holds expense IDs rather than positions.
    /// </summary>
    internal class CopySplitAdapter : Controls.CommonAdapter, IFilterable
    {
        /// <summary>
        /// List currently displayed. CopySplitFilter replaces it with the filtered list, so
        /// positions index into this list and not the full one.
        /// </summary>
        public List<ExpenseEntity> dataList;
        /// <summary>
        /// Full unfiltered list. At first it is the same instance as dataList, and the filter reads
        /// from it and never writes to it.
        /// </summary>
        public List<ExpenseEntity> dataListNoTouched;

        public CopySplitAdapter(List<ExpenseEntity> dataList, Action refreshMenuListCallback) : base(refreshMenuListCallback)
        {
            this.dataList = dataList;
            this.dataListNoTouched = dataList;
        }

        /// <summary>
        /// Fills a recycled holder. Every property set here must be reset on each bind, or a row
        /// would keep values from the item it showed before.
        /// </summary>
        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            ReportDetailHolder vh = holder as ReportDetailHolder;
            ExpenseEntity data = this.dataList[position];
            string totalCurrency = Currency.GetCurrencyString(data.UserTotal, data.CountryLetterCode);
            vh.ID = data.ID;
            // A null or empty category shows the localized CommonVendorNotSpecified text instead
            // of a blank header.
            vh.CategoryTitle.Text = String.IsNullOrEmpty(data.CategoryTitle) ? Lang.Text(Resource.String.CommonVendorNotSpecified) : data.CategoryTitle;
            vh.DateIncurred.Text = Lang.Date(data.DateIncurred);
            vh.Vendor.Text = data.VendorTitle;
            vh.Vendor.Visibility = String.IsNullOrEmpty(data.VendorTitle) ? ViewStates.Gone : ViewStates.Visible;
            vh.Total.Text = Lang.Text(Resource.String.ReportsTotal) + ": " + totalCurrency;
            vh.Status.Text = Lang.TranslateStatus(data.Status);
            // Only SENDBACK and SPLITTED states turn the status red. All other states are reset to
            // black, because the holder may have been red before.
            vh.Status.SetTextColor(data.ExpenseState == ExpenseEntity.States.SENDBACK || data.ExpenseState == ExpenseEntity.States.SPLITTED ? Color.Red : Color.Black);
            vh.ItemView.SetBackgroundColor(data.PersonalExpense ? Colour.C_FFB6C1.AndroidColor : Colour.C_FAFAFA.AndroidColor);

            // A state list with a single empty state set matches every state, so the ripple uses
            // C_5CBDFF in every state.
            ColorStateList colorListRipple = new ColorStateList(new int[][] { new int[] { } }, new int[] { (int)Colour.C_5CBDFF.AndroidColor });
            RippleDrawable rippleDrawable = new RippleDrawable(colorListRipple, vh.ItemView.Background, null);
            vh.ItemView.Background = rippleDrawable;
            (vh.ChkBox.LayoutParameters as RelativeLayout.LayoutParams).MarginStart = Tools.ConvertDpToPixel(15);
            // Check state comes from SelectedIDs by ID, so a recycled holder does not show another
            // item's tick.
            vh.ChkBox.Checked = this.SelectedIDs.Contains(vh.ID);
        }

        /// <summary>
        /// Builds the row tree in code. The root holds the checkbox and a vertical stack of three
        /// horizontal rows, and each row has two weighted children.
        /// </summary>
        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            int paddingDPSmall = Tools.ConvertDpToPixel(2);
            int paddingDPSmallShow = Tools.ConvertDpToPixel(6);
            int paddingDPLarge = Tools.ConvertDpToPixel(20);
            int checkboxSize = Tools.ConvertDpToPixel(30);

            RelativeLayout rootRL = new RelativeLayout(parent.Context);
            rootRL.Id = View.GenerateViewId();
            RelativeLayout.LayoutParams rootRLP = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.WrapContent);
            rootRL.LayoutParameters = rootRLP;
            rootRL.SetPadding(0, 0, 0, 0);
            rootRL.SetBackgroundColor(Colour.C_FAFAFA.AndroidColor);


            // Android uses the first matching entry, so the checked state must come before the
            // empty set, which matches everything else.
            int[][] states = new int[][]
            {
                new int[] { Android.Resource.Attribute.StateChecked}, // checked
                new int[] { }
            };

            // Define the colors for each state.
            int[] colors = new int[]
            {
                (int)Colour.C_5CBDFF.AndroidColor, // checked color
                (int)Colour.C_9A9A9A.AndroidColor // TextColor
            };

            // Create the ColorStateList.
            ColorStateList colorStateList = new ColorStateList(states, colors);

            CheckBox chkBox = new CheckBox(parent.Context);
            chkBox.Id = View.GenerateViewId();
            RelativeLayout.LayoutParams rlp = new RelativeLayout.LayoutParams(checkboxSize, checkboxSize);
            rlp.AddRule(LayoutRules.CenterVertical);
            rlp.AddRule(LayoutRules.AlignParentStart);
            // A negative start margin equal to the checkbox width places it just outside the row's
            // start edge until OnBindViewHolder sets the margin.
            rlp.MarginStart = -checkboxSize;
            chkBox.LayoutParameters = rlp;
            chkBox.ButtonTintList = colorStateList;
            // Not clickable, so taps reach the row. RowClickHandler, which is passed to the
            // holder, toggles the checkbox instead.
            chkBox.Clickable = false;

            rootRL.AddView(chkBox);

            LinearLayout vertStackLL = new LinearLayout(parent.Context);
            vertStackLL.Id = View.GenerateViewId();
            vertStackLL.Orientation = Orientation.Vertical;
            rlp = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.WrapContent, RelativeLayout.LayoutParams.WrapContent);
            rlp.SetMargins(paddingDPLarge, paddingDPSmallShow, paddingDPLarge, paddingDPSmallShow);
            // The text stack starts at the checkbox's end edge, so it shifts to match whatever
            // start margin the checkbox gets.
            rlp.AddRule(LayoutRules.EndOf, chkBox.Id);
            rlp.AddRule(LayoutRules.AlignParentTop);
            rlp.AddRule(LayoutRules.AlignParentEnd);
            vertStackLL.LayoutParameters = rlp;
            rootRL.AddView(vertStackLL);

            LinearLayout statusHzStackLL = new LinearLayout(parent.Context);
            statusHzStackLL.Id = View.GenerateViewId();
            statusHzStackLL.Orientation = Orientation.Horizontal;
            LinearLayout.LayoutParams llp = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
            statusHzStackLL.LayoutParameters = llp;
            statusHzStackLL.SetGravity(GravityFlags.CenterVertical);
            vertStackLL.AddView(statusHzStackLL);



            TextView headerTitleTV = new TextView(parent.Context);
            headerTitleTV.Id = View.GenerateViewId();
            headerTitleTV.SetPadding(0, paddingDPSmall, paddingDPSmall, paddingDPSmall);
            headerTitleTV.SetTextSize(Android.Util.ComplexUnitType.Dip, 15);
            headerTitleTV.SetTypeface(Typeface.Default, TypefaceStyle.Bold);
            headerTitleTV.SetTextColor(Color.Black);
            headerTitleTV.TextAlignment = TextAlignment.TextStart;
            llp = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.WrapContent);
            // This weighted LayoutParams instance is reused by statusTV, fromTV, iconHzStackLL,
            // entryDateTV and vendorTV. Each pair in a row shares leftover width equally.
            llp.Weight = 1;
            headerTitleTV.LayoutParameters = llp;
            statusHzStackLL.AddView(headerTitleTV);

            TextView statusTV = new TextView(parent.Context);
            statusTV.Id = View.GenerateViewId();
            statusTV.SetPadding(paddingDPSmall, paddingDPSmall, 0, paddingDPSmall);
            statusTV.SetTextColor(Color.Black);
            statusTV.TextAlignment = TextAlignment.TextEnd;
            statusTV.LayoutParameters = llp;
            statusHzStackLL.AddView(statusTV);

            LinearLayout fromToHzStackLL = new LinearLayout(parent.Context);
            fromToHzStackLL.Id = View.GenerateViewId();
            fromToHzStackLL.Orientation = Orientation.Horizontal;
            fromToHzStackLL.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
            fromToHzStackLL.SetGravity(GravityFlags.CenterVertical);
            vertStackLL.AddView(fromToHzStackLL);

            TextView fromTV = new TextView(parent.Context);
            fromTV.Id = View.GenerateViewId();
            fromTV.SetPadding(0, paddingDPSmall, paddingDPSmall, paddingDPSmall);
            fromTV.SetTextColor(Color.Black);
            fromTV.TextAlignment = TextAlignment.TextStart;
            fromTV.LayoutParameters = llp;
            fromToHzStackLL.AddView(fromTV);

            LinearLayout iconHzStackLL = new LinearLayout(parent.Context);
            iconHzStackLL.Id = View.GenerateViewId();
            iconHzStackLL.SetPadding(paddingDPSmall, paddingDPSmall, 0, paddingDPSmall);
            iconHzStackLL.Orientation = Orientation.Horizontal;
            // RTL direction lays out this container's children starting from the right edge.
            iconHzStackLL.LayoutDirection = LayoutDirection.Rtl;
            iconHzStackLL.LayoutParameters = llp;
            fromToHzStackLL.AddView(iconHzStackLL);

            LinearLayout leftRightHzStackLL = new LinearLayout(parent.Context);
            leftRightHzStackLL.Id = View.GenerateViewId();
            leftRightHzStackLL.Orientation = Orientation.Horizontal;
            leftRightHzStackLL.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
            leftRightHzStackLL.SetGravity(GravityFlags.CenterVertical);
            vertStackLL.AddView(leftRightHzStackLL);

            TextView entryDateTV = new TextView(parent.Context);
            entryDateTV.Id = View.GenerateViewId();
            entryDateTV.SetPadding(0, paddingDPSmall, paddingDPSmall, paddingDPSmall);
            entryDateTV.SetTextColor(Color.Black);
            entryDateTV.TextAlignment = TextAlignment.TextStart;
            entryDateTV.LayoutParameters = llp;
            leftRightHzStackLL.AddView(entryDateTV);


            TextView vendorTV = new TextView(parent.Context);
            vendorTV.Id = View.GenerateViewId();
            vendorTV.SetPadding(paddingDPSmall, paddingDPSmall, 0, paddingDPSmall);
            vendorTV.SetTextColor(Color.Black);
            vendorTV.TextAlignment = TextAlignment.TextEnd;
            vendorTV.LayoutParameters = llp;
            leftRightHzStackLL.AddView(vendorTV);

            // rootRL has no parent yet, so RootView resolves to rootRL itself.
            ReportDetailHolder vh = new ReportDetailHolder(rootRL.RootView, RowClickHandler);

            vh.ChkBox = chkBox;
            vh.CategoryTitle = headerTitleTV;
            // Holder fields are assigned by position. DateIncurred uses the top row's right view,
            // Vendor the middle row's left view, Status the bottom row's right view, and Total the
            // bottom row's left view.
            vh.DateIncurred = statusTV;
            vh.Vendor = fromTV;
            vh.Status = vendorTV;
            vh.Total = entryDateTV;
            vh.IconView = iconHzStackLL;

            return vh;
        }

        public override int ItemCount
        {
            // A null list counts as zero rows rather than throwing.
            get { return this.dataList?.Count ?? 0; }
        }

        public Filter Filter
        {
            get
            {
                // Each access creates a new filter that holds this adapter. Its matches are
                // written back into dataList when results are published.
                CopySplitFilter filter = new CopySplitFilter(this);
                return filter;
            }
        }

        /// <summary>
        /// Toggles selection only when the holder's allowCheckbox is set. For example, a tap on an
        /// unchecked row with ID 7 checks it and adds 7 to SelectedIDs; a second tap unchecks it
        /// and removes 7.
        /// </summary>
        public void RowClickHandler(int position, ReportDetailHolder vh)
        {
            if (vh.allowCheckbox)
            {
                vh.ChkBox.Checked = !vh.ChkBox.Checked;
                if (vh.ChkBox.Checked)
                {
                    this.SelectedIDs.Add(vh.ID);
                }
                else
                {
                    this.SelectedIDs.Remove(vh.ID);
                }
                // Runs after SelectedIDs changes, so the refreshed menu sees the new selection.
                RefreshMenuList();
            }
        }
    }
}
