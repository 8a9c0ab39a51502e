/*
 * Shows a list of transactions in a RecyclerView whose rows are built in code, with tap and swipe
 * handling. The adapter shows rows from dataList, while dataListNoTouched holds the unfiltered set
 * that FilterPopulate filters from and restores to. A row tap goes from the holder's click handler
 * to RowClickHandler, which either toggles selection or opens an action popup. Swipes go through
 * MyTransactionSwipeCallback. Both paths call methods on the page and then finish in RemoveRow, or
 * in DoneLoading plus NotifyItemChanged, on the adapter. Selection state, select mode and the
 * per-ID loading set are inherited from CommonAdapter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using AndroidX.RecyclerView.Widget;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using ObviLin.Droid.Common;
using ObviLin.Droid.Controls;
using SharedCode;
using SharedCode.Controller;
using SharedCode.Entity;

namespace ObviLin.Droid.Activities
{
	class MyTransactionAdapter : CommonAdapter
	{
		/// <summary>
		/// Set by the caller after construction and read during binding and popup actions, so it
		/// must be assigned before the first bind.
		/// </summary>
		public MyTransactionPage page;
		/// <summary>
		/// The rows currently shown; every position passed to this adapter indexes into this list.
		/// </summary>
		public List<TransactionEntity> dataList;
		/// <summary>
		/// The full, unfiltered list. RemoveRow reads its count to decide between removing a row
		/// and refreshing the page.
		/// </summary>
		public List<TransactionEntity> dataListNoTouched;
		Action<long> showVerifyMatchPage;
		Action refreshTitle;

		public event EventHandler<TransactionEntity> RowClick;

		public MyTransactionAdapter(List<TransactionEntity> dataList, Action<long> showVerifyMatchPage, Action refreshTitle, Action refreshMenuListCallback) : base(refreshMenuListCallback)
		{
			this.dataList = dataList;
			// Both fields start as the same list instance, so until FilterPopulate assigns a new
			// list, removing from dataList also removes from dataListNoTouched.
			this.dataListNoTouched = dataList;
			this.showVerifyMatchPage = showVerifyMatchPage;
			this.refreshTitle = refreshTitle;
		}

		public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
			var vh = holder as MyTransactionHolder;
			var tran = dataList[position];

			vh.ID = tran.ID;

			Common.Extension.SetCCImage(vh.Icon, (TransactionTemplateIconEnum?)tran.TransactionIcon, tran.TransactionIconURL, Resource.Drawable.card_icon_default);

			// Vendor text precedence is personal, then business, then a no-vendor placeholder,
			// then the vendor name itself.
			if (tran.TransactionType == (int)TransactionEntity.TranType.PERSONAL)
				vh.Vendor.SetText(Resource.String.vendor__personal);
			else if (tran.TransactionType == (int)TransactionEntity.TranType.BUSINESS)
				vh.Vendor.SetText(Resource.String.vendor__business);
			else if (string.IsNullOrEmpty(tran.Vendor))
				vh.Vendor.SetText(Resource.String.noVendor);
			else
				vh.Vendor.Text = tran.Vendor;


			// A non-zero ReceiptTotal wins over Total. For example, ReceiptTotal 0 with Total 12.5
			// and an empty TotalCountryLetterCode shows the total label followed by
			// 12.5.ToFixed(2) instead of a currency string.
			if (tran.ReceiptTotal != 0)
				vh.Total.Text = Lang.Text(Resource.String.receiptTotal) + ": " + (string.IsNullOrEmpty(tran.ReceiptTotalCountryLetterCode) ? tran.ReceiptTotal.ToFixed(2) : Currency.GetCurrencyString(tran.ReceiptTotal, tran.ReceiptTotalCountryLetterCode, true));
			else
				vh.Total.Text = Lang.Text(Resource.String.total) + ": " + (string.IsNullOrEmpty(tran.TotalCountryLetterCode) ? tran.Total.ToFixed(2) : Currency.GetCurrencyString(tran.Total, tran.TotalCountryLetterCode, true));


			vh.Date.Text = Lang.Date(tran.DateIncurred);

			// Personal and business rows get bold total and date text.
			var style = tran.TransactionType == (int)TransactionEntity.TranType.PERSONAL || tran.TransactionType == (int)TransactionEntity.TranType.BUSINESS ? TypefaceStyle.Bold : TypefaceStyle.Normal;
			vh.Total.SetTypeface(Typeface.Default, style);
			vh.Date.SetTypeface(Typeface.Default, style);

			// Rows alternate between two background shades by even or odd position. Regular-type
			// rows outside trash mode override this with a tint. Every branch sets the color, so
			// recycled views never keep a stale background.
			var color = position % 2 == 0 ? Colour.C_FAFAFA.AndroidColor : Colour.C_F5F5F5.AndroidColor;
			if (tran.TransactionType == (int)TransactionEntity.TranType.REGULAR && !page.isTrashMode)
			{
				color = Colour.C_FFB6C1.AndroidColor;
			}
			vh.ItemView.SetBackgroundColor(color);

			// Empty text views are collapsed so the vertical stack leaves no blank gap.
			vh.Vendor.Visibility = string.IsNullOrEmpty(vh.Vendor.Text) ? ViewStates.Gone : ViewStates.Visible;
			vh.Total.Visibility = string.IsNullOrEmpty(vh.Total.Text) ? ViewStates.Gone : ViewStates.Visible;
			vh.Date.Visibility = string.IsNullOrEmpty(vh.Date.Text) ? ViewStates.Gone : ViewStates.Visible;

			vh.BtnVerifyMatch.Visibility = tran.ShowVerifyMatch ? ViewStates.Visible : ViewStates.Gone;

			// The checkbox is 30dp wide. A start margin of 15dp slides it into view, and -30dp
			// pushes it fully past the start edge. Both branches must run so that recycled holders
			// are reset.
			if (selectMode)
			{
				((ViewGroup.MarginLayoutParams)vh.ChkBox.LayoutParameters).MarginStart = Tools.ConvertDpToPixel(15);
				vh.ChkBox.Checked = SelectedIDs.Contains(vh.ID);
			}
			else
			{
				((ViewGroup.MarginLayoutParams)vh.ChkBox.LayoutParameters).MarginStart = -Tools.ConvertDpToPixel(30);
				vh.ChkBox.Checked = false;
			}

			// The swipe callback reads the bound transaction from the holder, so it is refreshed
			// on every bind.
			vh.Transaction = tran;
			vh.CellLoading.Visibility = IsLoading(tran.ID) ? ViewStates.Visible : ViewStates.Gone;

		}

		/// <summary>
		/// Selects only the rows in dataList, so while a filter is active, hidden transactions stay
		/// unselected.
		/// </summary>
		public override void SelectAll()
		{
			// Select all.
			SelectedIDs.Clear();
			foreach (var w in dataList)
            {
				SelectedIDs.Add(w.ID);
            }
			NotifyDataSetChanged();
			RefreshMenuList();
		}

		/// <summary>
		/// Builds a RelativeLayout row with the checkbox hidden at the start, the thumbnail after
		/// it, and a vertical stack of vendor, total, date and verify button reaching to the end. A
		/// loading overlay covering the whole row is added last so it draws above the others.
		/// </summary>
		public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
		{
			int cellVerticalPadding = Tools.ConvertDpToPixel(2);
			int cellVerticalPadding2 = Tools.ConvertDpToPixel(5);
			int cellHorizontalPadding = Tools.ConvertDpToPixel(10);
			int xPadding = Tools.ConvertDpToPixel(20);

			int chkBoxSize = Tools.ConvertDpToPixel(30);

			RelativeLayout layout = new RelativeLayout(parent.Context);
			layout.Id = View.GenerateViewId();
			RelativeLayout.LayoutParams rlLayout = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
			layout.LayoutParameters = rlLayout;
			layout.SetPadding(0, 0, 0, 0);
			layout.SetBackgroundColor(Colour.C_FAFAFA.AndroidColor);


			// The checked state is listed first and the empty state set matches every other state,
			// so the order decides which color applies.
			ColorStateList chkBoxColor = new ColorStateList(new int[][] { new int[] { Android.Resource.Attribute.StateChecked }, new int[] { } }, new int[] { (int)Colour.C_5CBDFF.AndroidColor, (int)Colour.C_9A9A9A.AndroidColor });

			CheckBox chkBox = new CheckBox(parent.Context);
			chkBox.Id = View.GenerateViewId();
			rlLayout = new RelativeLayout.LayoutParams(chkBoxSize, chkBoxSize);
			rlLayout.AddRule(LayoutRules.CenterVertical);
			rlLayout.AddRule(LayoutRules.AlignParentStart);
			((ViewGroup.MarginLayoutParams)rlLayout).MarginStart = -chkBoxSize;
			chkBox.LayoutParameters = rlLayout;
			chkBox.ButtonTintList = chkBoxColor;
			// Not clickable, so taps reach the row's click handler, which toggles the checkbox
			// itself.
			chkBox.Clickable = false;
			layout.AddView(chkBox);


			ImageView picThumb = new ImageView(parent.Context);
            picThumb.Id = View.GenerateViewId();
            int picSize = Tools.ConvertDpToPixel(54);
			rlLayout = new RelativeLayout.LayoutParams(picSize, picSize);
			rlLayout.AddRule(LayoutRules.EndOf, chkBox.Id);
			rlLayout.AddRule(LayoutRules.CenterVertical);
			((ViewGroup.MarginLayoutParams)rlLayout).SetMargins(cellHorizontalPadding, 0, cellHorizontalPadding, 0);
			picThumb.LayoutParameters = rlLayout;
			layout.AddView(picThumb);

			LinearLayout ll = new LinearLayout(parent.Context);
            ll.Id = View.GenerateViewId();
            ll.Orientation = Orientation.Vertical;
			rlLayout = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.MatchParent);
			((ViewGroup.MarginLayoutParams)rlLayout).SetMargins(0, cellHorizontalPadding, xPadding, cellHorizontalPadding);
			rlLayout.AddRule(LayoutRules.EndOf, picThumb.Id);
            rlLayout.AddRule(LayoutRules.AlignParentTop);
			rlLayout.AddRule(LayoutRules.AlignParentEnd);
			ll.LayoutParameters = rlLayout;
			layout.AddView(ll);

			TextView vendor = new TextView(parent.Context);
            vendor.Id = View.GenerateViewId();
            vendor.SetTextSize(ComplexUnitType.Sp, 16);
			vendor.SetPadding(0, cellVerticalPadding, 0, cellVerticalPadding);
			vendor.SetTextColor(Colour.C_2B2B2B.AndroidColor);
			vendor.SetTypeface(Typeface.Default, TypefaceStyle.Bold);
			ll.AddView(vendor);

			TextView total = new TextView(parent.Context);
            total.Id = View.GenerateViewId();
            total.SetTextSize(ComplexUnitType.Sp, 15);
			total.SetPadding(0, cellVerticalPadding, 0, cellVerticalPadding);
			total.SetTextColor(Colour.C_2B2B2B.AndroidColor);
			ll.AddView(total);

			TextView date = new TextView(parent.Context);
			date.SetTextSize(ComplexUnitType.Sp, 15);
            date.Id = View.GenerateViewId();
            date.SetPadding(0, cellVerticalPadding, 0, cellVerticalPadding);
			date.SetTextColor(Colour.C_2B2B2B.AndroidColor);
			ll.AddView(date);

			var btnVerifyMatch = new VerifyMatchButton(parent.Context);
			btnVerifyMatch.Id = View.GenerateViewId();
			var verifyMatchlayoutparams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
			verifyMatchlayoutparams.Gravity = GravityFlags.End;
			((ViewGroup.MarginLayoutParams)verifyMatchlayoutparams).SetMargins(0, cellHorizontalPadding, 0, cellHorizontalPadding);
			btnVerifyMatch.LayoutParameters = verifyMatchlayoutparams;
			ll.AddView(btnVerifyMatch);

			// The overlay is semi-transparent white, and its visibility is set per bind from
			// IsLoading(tran.ID).
			var cellLoading = new Loading(parent.Context);
			rlLayout = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
			rlLayout.AddRule(LayoutRules.CenterInParent);
			cellLoading.LayoutParameters = rlLayout;
			cellLoading.SetBackgroundColor(Colour.White.Alpha(0.6f).AndroidColor);
			layout.AddView(cellLoading);

			// The layout is not attached to a parent yet, so RootView is the layout itself.
			var vh = new MyTransactionHolder(layout.RootView, this.RowClickHandler);
			// vh.ID is read when the click happens, so the button reports whichever transaction
			// the holder is bound to at that time.
			btnVerifyMatch.Click += (s, e) =>
			{
				showVerifyMatchPage?.Invoke(vh.ID);
			};
			vh.ChkBox = chkBox;
			vh.Icon = picThumb;
			vh.Vendor = vendor;
			vh.Total = total;
			vh.Date = date;
			vh.BtnVerifyMatch = btnVerifyMatch;
			vh.CellLoading = cellLoading;
            // The holder ignores row clicks while this flag is true.
            vh.IsLoading = false;

            return vh;
		}

		public override int ItemCount
		{
			get
			{
				// A null list is treated as empty.
				return dataList == null ? 0 : dataList.Count;
            }
		}

		/// <summary>
		/// Replaces the displayed list, then refreshes only the rows whose transaction has
		/// ShowVerifyMatch set, finding each row's index by ID in the new list. dataListNoTouched
		/// is left unchanged.
		/// </summary>
		public void ShowVerifyMatch(List<TransactionEntity> list)
        {
			dataList = list;
			foreach (var tran in list)
			{
				if (tran.ShowVerifyMatch)
				{
					for (int v = 0; v < dataList.Count; v++)
					{
						if (dataList[v].ID == tran.ID)
							NotifyItemChanged(v);
					}
				}
			}
		}

		/// <summary>
		/// position comes from the holder's LayoutPosition. In select mode, a tap flips the
		/// checkbox, keeps SelectedIDs in step with it, and refreshes the menu and title. Otherwise
		/// it raises RowClick and opens the action popup.
		/// </summary>
		public void RowClickHandler(int position, MyTransactionHolder vh, bool fromImgView)
		{
			var tran = dataList[position];
			if (selectMode)
			{
				vh.ChkBox.Checked = !vh.ChkBox.Checked;
				if (vh.ChkBox.Checked)
                {
					SelectedIDs.Add(vh.ID);
                }
				else
					SelectedIDs.Remove(vh.ID);
				RefreshMenuList();
				refreshTitle?.Invoke();
			}
			else
			{
				RowClick?.Invoke(this, tran);
				RowClicked(tran, position);
			}
		}

		/// <summary>
		/// Builds the popup actions for one transaction. Trash mode offers only undelete. Otherwise
		/// the popup offers add-to-report, plus the delete and personal toggles when the page
		/// allows modifications or the transaction has an InstitutionID.
		/// </summary>
		public void RowClicked(TransactionEntity tran, int position)
		{
			var list = new List<PopupAction>();

			if (page.isTrashMode)
			{
				list.Add(
					Popup.AlertAction(Resource.String.undelete, tran.ID,(transactionId) => {
						page.SetTransactionType(transactionId.ToString(), TransactionType.None, (b) =>
							{
								// On success the parent page is flagged for an update before the
								// row is removed.
								if (b) page.needUpdateParent = true;
								RemoveRow(b, position);
							}, true);
					})
				);
			}
			else
			{
				list.Add(
					Popup.AlertAction(Resource.String.addToReport, tran.ID, (transactionId) =>
					{
						page.AddToReport(new List<long>() { transactionId }, null, (b) =>
						{
							RemoveRow(b, position);
						});
					})
				);

				if (page.allowTransactionModifications || !string.IsNullOrEmpty(tran.InstitutionID))
				{
					list.Add(
						Popup.AlertAction(tran.TransactionType == (int)TransactionEntity.TranType.REGULAR ? Resource.String.undelete : Resource.String.delete, tran.ID, tran.TransactionType, (transactionId, tranType) =>
						{
							// A toggle: a regular transaction goes back to None, and any other
							// type becomes Regular. For example, a personal transaction gets the
							// delete label and target Regular.
							var targetTranType = tranType == (int)TransactionEntity.TranType.REGULAR ? TransactionType.None : TransactionType.Regular;
							page.SetTransactionType(transactionId.ToString(), targetTranType, (b) =>
							{
								// Without an InstitutionID the row stays and is redrawn with its
								// new type. Otherwise a successful change removes the row.
								if (string.IsNullOrEmpty(tran.InstitutionID))
								{
									// The entity's type is updated in the full list too, so
									// clearing a filter later shows the new type.
									var keyRow = dataListNoTouched.IndexOf(tran);
									if (keyRow >= 0)
									{
										dataListNoTouched[keyRow].TransactionType = (int)targetTranType;
									}

									dataList[position].TransactionType = (int)targetTranType;
									NotifyItemChanged(position);
								}
								else
								{
									RemoveRow(b, position);
								}

							}, true);
						})
					);
					list.Add(
						Popup.AlertAction(tran.TransactionType == (int)TransactionEntity.TranType.PERSONAL ? Resource.String.Undo_Personal : Resource.String.Mark_Personal, tran.ID, tran.TransactionType, (transactionId, tranType) =>
						{
							// A toggle between Personal and None. The label reads undo when the
							// transaction is already personal.
							var targetTranType = tranType == (int)TransactionEntity.TranType.PERSONAL ? TransactionType.None : TransactionType.Personal;
							page.SetTransactionType(transactionId.ToString(), targetTranType, (b) =>
							{
								if (b)
								{
									var keyRow = dataListNoTouched.IndexOf(tran);
									if (keyRow >= 0)
									{
										dataListNoTouched[keyRow].TransactionType = (int)targetTranType;
									}

									dataList[position].TransactionType = (int)targetTranType;
									NotifyItemChanged(position);
								}
							}, true);
						})
					);
				}
			}


			// Uses the same total rule as binding, without the label, for the popup title of
			// vendor, date and total on separate lines.
			string TotalText = string.Empty;
			if (tran.ReceiptTotal != 0)
				TotalText = string.IsNullOrEmpty(tran.ReceiptTotalCountryLetterCode) ? tran.ReceiptTotal.ToFixed(2) : Currency.GetCurrencyString(tran.ReceiptTotal, tran.ReceiptTotalCountryLetterCode, true);
			else
				TotalText = string.IsNullOrEmpty(tran.TotalCountryLetterCode) ? tran.Total.ToFixed(2) : Currency.GetCurrencyString(tran.Total, tran.TotalCountryLetterCode, true);
			var title = tran.Vendor + "\n" + Lang.Date(tran.DateIncurred) + "\n" + TotalText;
			Popup.Action(title, list.ToArray());
		}

		/// <summary>
		/// Does nothing when b is false. When the full list holds at most one transaction, for
		/// example a count of 1, the page is refreshed instead of removing a single row.
		/// </summary>
		public void RemoveRow(bool b, int position)
		{
			if (b)
			{
				if (this.dataListNoTouched.Count <= 1)
				{
					this.page.RefreshPage();
				}
				else
					DeleteRow(position);
			}
		}

		/// <summary>
		/// Removes the row from the displayed list, then removes any entry with the same ID from
		/// the full list. When both fields share one list, that entry is already gone and nothing
		/// more is removed.
		/// </summary>
		public void DeleteRow(int position)
		{
			var tran = this.dataList[position];
			this.dataList.RemoveAt(position);
			this.NotifyItemRemoved(position);

			var data = this.dataListNoTouched.Where(w => w.ID == tran.ID).FirstOrDefault();
			if (data != null)
					dataListNoTouched.Remove(data);
		}

		/// <summary>
		/// Replaces the row in place and swaps the entry with the matching ID in the full list, so
		/// filtering later shows the updated entity.
		/// </summary>
		public void UpdateItem(int position, TransactionEntity tran)
		{
			this.dataList[position] = tran;
			this.NotifyItemChanged(position);

			var data = this.dataListNoTouched.Where(w => w.ID == tran.ID).FirstOrDefault();
			if (data != null)
			{
				var keyRow = this.dataListNoTouched.IndexOf(data);
				if (keyRow >= 0)
				{
					this.dataListNoTouched[keyRow] = tran;
				}
			}
		}

		/// <summary>
		/// Refreshes only the first row with this ID. An ID that is not displayed is ignored.
		/// </summary>
		public void ReloadItem(long id)
		{
			for (int i = 0; i < this.dataList.Count; i++)
			{
				var tran = this.dataList[i];
				if (tran.ID == id)
				{
					this.NotifyItemChanged(i);
					return;
				}
			}
		}
		public void ReloadItem(List<long> list)
		{
			foreach(var tid in list)
            {
				ReloadItem(tid);
            }
		}

		/// <summary>
		/// Matches the text case-insensitively as a substring of the vendor, formatted date,
		/// institution or account name, or of the non-zero totals in ToString form. For example,
		/// "Coffee" becomes "coffee" and matches a vendor "Coffee Shop". An empty query restores
		/// the full list reference, and any other query produces a new list.
		/// </summary>
		public void FilterPopulate(string find)
		{
			// all list
			if (string.IsNullOrEmpty(find))
				this.dataList = this.dataListNoTouched;
			else
			{
				find = find.ToLower();
				this.dataList = this.dataListNoTouched.Where(w => 
					(!string.IsNullOrEmpty(w.Vendor) && w.Vendor.ToLower().Contains(find)) || 
					Lang.Date(w.DateIncurred).ToLower().Contains(find) ||
					(w.Total != 0 && w.Total.ToString().Contains(find)) ||
                    (w.ReceiptTotal != 0 && w.ReceiptTotal.ToString().Contains(find))|| 
					(!string.IsNullOrEmpty(w.InstitutionName) && w.InstitutionName.ToLower().Contains(find)) ||
                    (!string.IsNullOrEmpty(w.AccountName) && w.AccountName.ToLower().Contains(find)) 
					).ToList();
			}
			this.NotifyDataSetChanged();
		}
	}

    /// <summary>
    /// Holds the row's views, which OnCreateViewHolder assigns, plus the ID and transaction that
    /// each bind refreshes.
    /// </summary>
    class MyTransactionHolder : RecyclerView.ViewHolder
    {
        public long ID { get; set; }

        public CheckBox ChkBox { get; set; }
        public ImageView Icon { get; set; }
        public TextView Vendor { get; set; }
        public TextView Total { get; set; }
        public TextView Date { get; set; }

        public VerifyMatchButton BtnVerifyMatch { get; set; }

        public TransactionEntity Transaction { get; set; }
        public Loading CellLoading { get; set; }
        public bool IsLoading { get; set; }

        public MyTransactionHolder(View itemView, Action<int, MyTransactionHolder, bool> listener) : base(itemView)
        {
            // Detect user clicks on the item view and report which item
            // was clicked (by position) to the listener:
            itemView.Click += (sender, e) => 
            {
                if (!IsLoading)
                {
                    // Reports the layout position; the click is dropped while the holder's
                    // IsLoading flag is set.
                    listener(base.LayoutPosition, this, false);
                }
            };
        }
    }

    /// <summary>
    /// Enables left and right swipes with no drag, draws a background and label per direction, and
    /// runs the matching page action when a swipe completes.
    /// </summary>
    class MyTransactionSwipeCallback : CommonSwipeCallback
    {
        private MyTransactionAdapter adapter;
        private MyTransactionPage page;
 
        private long vhId = 0;

        public MyTransactionSwipeCallback(MyTransactionAdapter adapter, MyTransactionPage page): base(0, ItemTouchHelper.Left | ItemTouchHelper.Right)
        {
            this.adapter = adapter;
            this.page = page;
        }

        public override void OnChildDraw(Canvas c, RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder, float dX, float dY, int actionState, bool isCurrentlyActive)
        {
            base.OnChildDraw(c, recyclerView, viewHolder, dX, dY, actionState, isCurrentlyActive);
            // In select mode only the base drawing runs, so no action background appears.
            if (!adapter.selectMode)
            {
                if (page.isTrashMode)
                {
                    var icon = recyclerView.Context.GetDrawable(Resource.Drawable.restore_from_trash_white_24dp);
                    var bgL = new ColorDrawable(Colour.Orange.AndroidColor);
                    var textL = Lang.Text(Resource.String.restore);
                    // In trash mode both directions show the same restore background, matching
                    // OnSwiped, where either direction restores.
                    OnChildDraw(c, dX, viewHolder.ItemView, bgL, icon, textL, bgL, icon, textL);
                }
                else
                {
                    var icon = recyclerView.Context.GetDrawable(Resource.Drawable.playlist_add_white_24dp);
                    var bgL = new ColorDrawable(Colour.C_5CBDFF.AndroidColor);
                    var textL = Lang.Text(Resource.String.addToReport);

                    var curTrans = (viewHolder as MyTransactionHolder).Transaction;
                    // When modifications are not allowed and there is no InstitutionID, both sides
                    // show add-to-report, matching OnSwiped, which then calls CreateExpense for a
                    // left swipe too.
                    if (!page.allowTransactionModifications && string.IsNullOrEmpty(curTrans.InstitutionID))
                    {
                        OnChildDraw(c, dX, viewHolder.ItemView, bgL, icon, textL, bgL, icon, textL);
                        return;
                    }

                    var icon2 = recyclerView.Context.GetDrawable(Resource.Drawable.delete_record);
                    // A gray background marks a regular transaction, where the swipe would undo
                    // the delete; other types get red. The label reads delete either way.
                    var bgR = new ColorDrawable(curTrans.TransactionType == (int)TransactionEntity.TranType.REGULAR ? Colour.C_ACACAC.AndroidColor : Colour.Red.AndroidColor);
                    var textR = Lang.Text(Resource.String.delete);

                    OnChildDraw(c, dX, viewHolder.ItemView, bgL, icon, textL, bgR, icon2, textR);
                }
            }
        }

        public override void OnSwiped(RecyclerView.ViewHolder viewHolder, int direction)
        {
            var vh = (MyTransactionHolder)viewHolder;
            // The position is captured before the asynchronous page calls, and their callbacks use
            // this captured value.
            var position = vh.AdapterPosition;

            if (page.isTrashMode)
            {
                if(direction == ItemTouchHelper.Right || direction == ItemTouchHelper.Left)
				{
                    // The loading overlay is shown before the request and cleared only on failure.
                    // On success the row is removed instead.
                    adapter.AddLoading(vh.ID);
                    adapter.NotifyItemChanged(position);
                    page.SetTransactionType(vh.Transaction.ID.ToString(), TransactionType.None, (b) =>
                    {
                        if (b)
                        {
                            page.needUpdateParent = true;
                            adapter.RemoveRow(b, position);
                        }
                        else
                        {
                            adapter.DoneLoading(vh.ID);
                            adapter.NotifyItemChanged(position);
                        }
                    }, false);
				}
				else
					adapter.NotifyItemChanged(position);
            }
            else
            {
                if (direction == ItemTouchHelper.Left)
                {
                    // mark delete 
                    if (!page.allowTransactionModifications && string.IsNullOrEmpty(vh.Transaction.InstitutionID))
                    {
                        CreateExpense(vh, position);
                    }
                    else
                    {
                        adapter.AddLoading(vh.ID);
						adapter.NotifyItemChanged(position);
						// The same Regular/None toggle as the delete popup action.
						var targetTranType = vh.Transaction.TransactionType == (int)TransactionEntity.TranType.REGULAR ? TransactionType.None : TransactionType.Regular;
                        page.SetTransactionType(vh.ID.ToString(), targetTranType, (b) =>
                        {
                            if (b)
                            {
                                adapter.RemoveRow(b, position);
                            }
                            else
                            {
                                adapter.DoneLoading(vh.ID);
                                adapter.NotifyItemChanged(position);
                            }
                        }, false);
                    }
                }
                else if (direction == ItemTouchHelper.Right)
                {
                    // add to report 
                    CreateExpense(vh, position);
                }
                else
                    adapter.NotifyItemChanged(position);
            }
        }

        /// <summary>
        /// The second callback passed to AddToReport shows the row's loading overlay, while the
        /// popup path passes null there. On failure, clearing the loading state and redrawing the
        /// row also brings back a swiped-out view.
        /// </summary>
        public void CreateExpense(MyTransactionHolder vh, int position)
        {
            page.AddToReport(new List<long>() { vh.ID }, () =>
            {
                adapter.AddLoading(vh.ID);
                adapter.NotifyItemChanged(position);
            }, (b) =>
            {
                if (b)
                {
                    adapter.RemoveRow(b, position);
                }
                else
                {
                    adapter.DoneLoading(vh.ID);
                    adapter.NotifyItemChanged(position);
                }
            });
        }
    }
}
