/*
 * Shows a list of receipts as rows that are built in code, and handles selecting, filtering and
 * swiping them. ReceiptWalletDetailAdapter keeps two lists: the full list it was given, and the
 * list currently shown, which a filter narrows. It binds each row's thumbnail, text fields and
 * checkbox from a ReceiptEntity. Row clicks go through ReceiptWalletDetailHolder into
 * RowClickHandler, which either toggles selection or opens a page. ReceiptWalletSwipeCallback
 * reads the mode flags of ReceiptWalletPage to decide what a swipe draws and does, and calls back
 * into the adapter to remove or redraw the swiped row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content.Res;
using Android.Widget;
using ObviLin.Droid.Controls;
using AndroidX.RecyclerView.Widget;
using SharedCode;
using SharedCode.Entity;
using SharedCode.Controller;
using AndroidX.Fragment.App;
using Android.Graphics.Drawables;
using Android.Views;
using Bumptech.Glide;
using static SharedCode.Image;

namespace ObviLin.Droid.Activities
{
	/// <summary>
	/// Row positions always index dataList, the filtered view, so every position-based method
	/// (binding, clicks, DeleteRow) works on what is shown rather than on the full list.
	/// </summary>
	class ReceiptWalletDetailAdapter : CommonAdapter
	{
		bool isTrashMode;
		public List<ReceiptEntity> dataList;
		/// <summary>
		/// Unfiltered source list; FilterPopulateTable always filters from this one, so successive
		/// searches do not narrow each other.
		/// </summary>
		List<ReceiptEntity> dataListNoTouched;
		public event EventHandler<ReceiptEntity> RowClick;
		Action<long> showVerifyMatchPage;
		Action<ReceiptEntity> showReceiptDetailPage;
		FragmentManager fragmentManager;

		public ReceiptWalletDetailAdapter(List<ReceiptEntity> dataList, Action<long> showVerifyMatchPage, Action<ReceiptEntity> showReceiptDetailPage, Action refreshMenuListCallback, FragmentManager fragmentManager, bool isTrashMode)
			: base(refreshMenuListCallback)
		{
			this.dataList = dataList;
			// dataList starts as the same list instance as the unfiltered source. A filter assigns
			// dataList a new list, and DeleteRow then drops the row from both lists.
			dataListNoTouched = dataList;
			this.showVerifyMatchPage = showVerifyMatchPage;
			this.showReceiptDetailPage = showReceiptDetailPage;
			this.fragmentManager = fragmentManager;
			this.isTrashMode = isTrashMode;
		}

		/// <summary>
		/// Rebuilds the whole row on each bind because rows are recycled: the thumbnail's children
		/// are cleared first, then every text field, its visibility and the checkbox state are set
		/// again from the receipt at this position.
		/// </summary>
		public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
		{
            var vh = holder as ReceiptWalletDetailHolder;
            var r = dataList[position];
            vh.ID = r.ID;
            // Default thumbnail frame is 90x120 dp, and PDF or octet-stream icons sit in an 80 dp
            // square; later steps may override these sizes.
            int size = Tools.ConvertDpToPixel(80);
            int size2 = Tools.ConvertDpToPixel(90);
            int size3 = Tools.ConvertDpToPixel(120);
            var layoutParam2 = new RelativeLayout.LayoutParams(size2, size3);
            layoutParam2.AddRule(LayoutRules.CenterInParent);
            vh.Thumbnail.LayoutParameters = layoutParam2;
            vh.Thumbnail.RemoveAll();
            ImageView imgView = null;
            // Picks the thumbnail view by mime type: PDF or octet-stream gets a small centred 80
            // dp square, text/route gets no ImageView (a map is drawn instead), and any other type
            // gets an ImageView that fills the frame.
            if (r.mime.StartsWith("application/octet") || r.mime.StartsWith("application/pdf"))
            {
                imgView = new ImageView(vh.Thumbnail.Context);
                imgView.SetScaleType(ImageView.ScaleType.FitXy);
                var layoutParam = new RelativeLayout.LayoutParams(size, size);
                layoutParam.AddRule(LayoutRules.CenterInParent);
                imgView.LayoutParameters = layoutParam;
                vh.Thumbnail.AddView2(imgView);
            }
            else if (!r.mime.StartsWith("text/route"))
            {
                imgView = new ImageView(vh.Thumbnail.Context);
                imgView.SetScaleType(ImageView.ScaleType.FitXy);
                imgView.LayoutParameters = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.MatchParent);
                vh.Thumbnail.AddView2(imgView);
            }

            // When the receipt records thumbnail dimensions, the frame is resized to them in dp so
            // the image keeps its own proportions instead of the default 90x120.
            if(r.ImageHeightThumb > 0f && r.ImageWidthThumb > 0f)
            {
                var layoutParam = new RelativeLayout.LayoutParams(Tools.ConvertDpToPixel(r.ImageWidthThumb), Tools.ConvertDpToPixel(r.ImageHeightThumb));
                layoutParam.AddRule(LayoutRules.CenterInParent);
                vh.Thumbnail.LayoutParameters = layoutParam;
            }
            
            // A spinner is shown in the thumbnail until FromUrl reports success or failure; both
            // callbacks hide it and remove it, so no path leaves it on screen.
            Loading loading = new Loading(vh.Thumbnail.Context);
            var layoutParam1 = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.WrapContent, RelativeLayout.LayoutParams.WrapContent);
            layoutParam1.AddRule(LayoutRules.CenterInParent);
            loading.LayoutParameters = layoutParam1;
            vh.Thumbnail.AddView2(loading);
            loading.Show();
            // The ImageView load is posted so it runs after the new view is attached. For
            // text/route rows imgView is null, the ?. skips this block, and the branch below loads
            // the route instead.
            imgView?.Post(() =>
            {
                FromUrl(r, Scale.Thumbnail, (img, route, changed) =>
                {
                    if (img != null)
                    {
                        // When FromUrl reports changed, the row is re-bound through
                        // NotifyItemChanged instead of loading the image into this view directly.
                        if (changed)
                            NotifyItemChanged(position);
                        else
                            Glide.With(Android.App.Application.Context).Load(img).Into(imgView);
                    }
                    else if (route != null)
                    {
                        vh.Thumbnail.SetClipChildren(true);
                        var mapview = new MapViewGoogle(vh.Thumbnail.Context, GoogleMapHelper.NewOptions(route, Dp100, Tools.ConvertDpToPixel(134), true));
                        var layoutParam = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.MatchParent);
                        layoutParam.AddRule(LayoutRules.AlignParentTop);
                        // The negative bottom margin lets the map reach 30 dp past the bottom of
                        // the thumbnail, and SetClipChildren(true) above crops that overflow.
                        layoutParam.SetMargins(0, 0, 0, -Tools.ConvertDpToPixel(30));
                        mapview.LayoutParameters = layoutParam;
                        vh.Thumbnail.AddView2(mapview);
                        vh.Thumbnail.SetSize(Dp100, size3);
                        mapview.ShowRoute(route, null, 0, false);
                    }

                    loading.Hide();
                    vh.Thumbnail.RemoveView(loading);
                }, () =>
                {
                    loading.Hide();
                    vh.Thumbnail.RemoveView(loading);
                });
            });
            // Handles rows with no ImageView (text/route mime). Only the route result is used
            // here; the spinner is removed on both paths.
            if (imgView == null)
            {
                FromUrl(r, Scale.Thumbnail, (img, route, changed) =>
                {
                    if (route != null)
                    {
                        vh.Thumbnail.SetClipChildren(true);
                        var mapview = new MapViewGoogle(vh.Thumbnail.Context, GoogleMapHelper.NewOptions(route, Dp100, Tools.ConvertDpToPixel(134), true));
                        var layoutParam = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.MatchParent);
                        layoutParam.AddRule(LayoutRules.AlignParentTop);
                        layoutParam.SetMargins(0, 0, 0, -Tools.ConvertDpToPixel(30));
                        mapview.LayoutParameters = layoutParam;
                        vh.Thumbnail.AddView2(mapview);
                        vh.Thumbnail.SetSize(Dp100, size3);
                        mapview.ShowRoute(route, null, 0, false);
                    }

                    loading.Hide();
                    vh.Thumbnail.RemoveView(loading);
                }, () =>
                {
                    loading.Hide();
                    vh.Thumbnail.RemoveView(loading);
                });
            }
            // DESC
            string desc = r.Filename;
            // Strips the extension from the shown name only when the filename really ends with it,
            // e.g. Filename "scan.pdf" with Extension "pdf" gives "scan".
            if (!string.IsNullOrEmpty(r.Extension) && desc.EndsWith("." + r.Extension))
                desc = desc.Substring(0, desc.LastIndexOf("."));
			vh.Vendor.Text = r.Vendor;
			vh.DateIncurred.Text = Lang.Date(r.DateIncurred);
			vh.Desc.Text = desc;
			// A total of zero or less produces empty text, and the visibility pass below then
			// hides the field.
			vh.Total.Text = r.Total > 0 ? Lang.Text(Resource.String.total) + ": " + r.Total.ToFixed(2) : "";
            // Joins the taxes that are present: with only Tax1 > 0 the next line gives "a, ",
            // which the line after trims to "a"; with only Tax2 it gives "b"; with both, "a, b";
            // with neither, "", and the taxes line is hidden.
            string tax = r.Tax1 > 0 ? r.Tax1.ToFixed(2) : "";
            tax = (tax == "" ? "" : tax + ", ") + (r.Tax2 > 0 ? r.Tax2.ToFixed(2) : "");
            tax = tax.EndsWith(", ") ? tax.Substring(0, tax.Length - 2) : tax;
			vh.Taxes.Text = tax == "" ? "" : Lang.Text(Resource.String.tax) + ": " + tax;
			var (status, color) = r.GetStatus(true);
			vh.Status.Text = status;
			vh.Status.SetTextColor(color.AndroidColor);
            // Hiding each field whose text is empty stops blank lines from leaving gaps in the
            // vertical info column.
            vh.Vendor.Visibility = string.IsNullOrEmpty(vh.Vendor.Text) ? ViewStates.Gone : ViewStates.Visible;
            vh.DateIncurred.Visibility = string.IsNullOrEmpty(vh.DateIncurred.Text) ? ViewStates.Gone : ViewStates.Visible;
            vh.Desc.Visibility = string.IsNullOrEmpty(vh.Desc.Text) ? ViewStates.Gone : ViewStates.Visible;
            vh.Total.Visibility = string.IsNullOrEmpty(vh.Total.Text) ? ViewStates.Gone : ViewStates.Visible;
            vh.Taxes.Visibility = string.IsNullOrEmpty(vh.Taxes.Text) ? ViewStates.Gone : ViewStates.Visible;
            vh.Status.Visibility = string.IsNullOrEmpty(vh.Status.Text) ? ViewStates.Gone : ViewStates.Visible;
            vh.BtnVerifyMatch.Visibility = r.ShowVerifyMatch ? ViewStates.Visible : ViewStates.Gone;
            // Even positions get FAFAFA and odd positions F5F5F5, giving alternating row shading.
            vh.ItemView.SetBackgroundColor(position % 2 == 0 ? Colour.C_FAFAFA.AndroidColor : Colour.C_F5F5F5.AndroidColor);
            // The ripple wraps the current background as its content, so this must come after
            // SetBackgroundColor or the row would lose its shading. Its one empty state set
            // matches every state, so the ripple is always blue.
            RippleDrawable ripple = new RippleDrawable(new Android.Content.Res.ColorStateList(new int[][] { new int[] { } }, new int[] { (int)Colour.C_5CBDFF.AndroidColor }), vh.ItemView.Background, null);
            vh.ItemView.Background = ripple;
            // The 30 dp checkbox is parked off the left edge by a -30 dp start margin; select mode
            // moves it in to a 15 dp margin and restores its check state from SelectedIDs.
            if (selectMode)
            {
                ((RelativeLayout.LayoutParams)vh.ChkBox.LayoutParameters).MarginStart = Tools.ConvertDpToPixel(15);
                vh.ChkBox.Checked = SelectedIDs.Contains(vh.ID);
            }
            else
            {
                ((RelativeLayout.LayoutParams)vh.ChkBox.LayoutParameters).MarginStart = -Tools.ConvertDpToPixel(30);
                vh.ChkBox.Checked = false;
            }
        }

        /// <summary>
        /// Selects only the rows currently shown, because it walks dataList and not the unfiltered
        /// list, then redraws every row and refreshes the menu.
        /// </summary>
        public override void SelectAll()
        {
            SelectedIDs.Clear();
            foreach (var r in dataList)
				SelectedIDs.Add(r.ID);
            NotifyDataSetChanged();
            RefreshMenuList();
        }

        /// <summary>
        /// Builds the row layout in code: checkbox, thumbnail holder and info column are chained
        /// with RelativeLayout EndOf rules. Those rules need real IDs, hence GenerateViewId on each
        /// view.
        /// </summary>
        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
		{
			int dp2 = Tools.ConvertDpToPixel(2);
			int dp5 = Tools.ConvertDpToPixel(5);
			int dp6 = Tools.ConvertDpToPixel(6);
			int dp10 = Tools.ConvertDpToPixel(10);
			int dp15 = Tools.ConvertDpToPixel(15);
			int dp20 = Tools.ConvertDpToPixel(20);
			int dp30 = Tools.ConvertDpToPixel(30);
            var row = new RelativeLayout(parent.Context);
            row.Id = View.GenerateViewId();
            var layoutParam = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.WrapContent);
            row.LayoutParameters = layoutParam;
            row.SetPadding(0, 0, 0, 0);
            row.SetBackgroundColor(Colour.C_FAFAFA.AndroidColor);
            // State lists are matched in order and the empty set matches anything, so the checked
            // entry must come first: checked boxes are blue, all others grey.
            var states = new int[][] {
                new int[] { Android.Resource.Attribute.StateChecked },
                new int[] { }
            };
            var colors = new int[] {
                (int)Colour.C_5CBDFF.AndroidColor,
                (int)Colour.C_9A9A9A.AndroidColor
            };
            var myList = new Android.Content.Res.ColorStateList(states, colors);
            var chkBox = new CheckBox(parent.Context);
            chkBox.Id = View.GenerateViewId();
            layoutParam = new RelativeLayout.LayoutParams(dp30, dp30);
            layoutParam.AddRule(LayoutRules.CenterVertical);
            layoutParam.AddRule(LayoutRules.AlignParentStart);
            layoutParam.MarginStart = -dp30;
            chkBox.LayoutParameters = layoutParam;
            chkBox.ButtonTintList = myList;
            // The checkbox itself ignores taps; a tap on the row toggles it through
            // RowClickHandler, which also keeps SelectedIDs in step.
            chkBox.Clickable = false;
            row.AddView(chkBox);
            var thumbnailHolder = new RelativeLayout(parent.Context);
            thumbnailHolder.Id = View.GenerateViewId();
            layoutParam = new RelativeLayout.LayoutParams(Tools.ConvertDpToPixel(150), RelativeLayout.LayoutParams.WrapContent);
            layoutParam.AddRule(LayoutRules.EndOf, chkBox.Id);
            layoutParam.AddRule(LayoutRules.CenterVertical);
            thumbnailHolder.LayoutParameters = layoutParam;
            thumbnailHolder.SetPadding(Dp5, Dp12, Dp5, Dp12);
            // Turning off child and padding clipping lets a thumbnail drawn larger than the holder
            // overflow into the padding.
            thumbnailHolder.SetClipChildren(false);
            thumbnailHolder.SetClipToPadding(false);
            row.AddView(thumbnailHolder);
            var thumbnailView = new ThumbnailView(parent.Context);
            thumbnailView.SetSize(RelativeLayout.LayoutParams.WrapContent, RelativeLayout.LayoutParams.WrapContent);
            thumbnailHolder.AddView(thumbnailView);
            LinearLayout infoHolder = new LinearLayout(parent.Context);
            infoHolder.Id = View.GenerateViewId();
            infoHolder.Orientation = Android.Widget.Orientation.Vertical;
            layoutParam = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.WrapContent, RelativeLayout.LayoutParams.MatchParent);
            layoutParam.SetMargins(dp5, dp10, dp20, dp10);
            layoutParam.AddRule(LayoutRules.EndOf, thumbnailHolder.Id);
            layoutParam.AddRule(LayoutRules.AlignParentTop);
            layoutParam.AddRule(LayoutRules.AlignParentEnd);
			infoHolder.LayoutParameters = layoutParam;
            row.AddView(infoHolder);
			TextView vendor = new TextView(parent.Context);
			vendor.Id = View.GenerateViewId();
			vendor.SetTextSize(Android.Util.ComplexUnitType.Dip, 14);
			vendor.SetPadding(0, dp2, 0, dp2);
			vendor.SetTextColor(Colour.C_2B2B2B.AndroidColor);
			infoHolder.AddView(vendor);
			TextView dateIncurred = new TextView(parent.Context);
            dateIncurred.SetTextSize(Android.Util.ComplexUnitType.Dip, 14);
			dateIncurred.Id = View.GenerateViewId();
			dateIncurred.SetPadding(0, dp2, 0, dp2);
			dateIncurred.SetTextColor(Colour.C_888888.AndroidColor);
			infoHolder.AddView(dateIncurred);
			TextView desc = new TextView(parent.Context);
			desc.SetTextSize(Android.Util.ComplexUnitType.Dip, 14);
			desc.Id = View.GenerateViewId();
			desc.SetPadding(0, dp2, 0, dp2);
			desc.SetTextColor(Colour.C_888888.AndroidColor);
			infoHolder.AddView(desc);
			TextView total = new TextView(parent.Context);
			total.Id = View.GenerateViewId();
            total.SetTextSize(Android.Util.ComplexUnitType.Dip, 14);
			total.SetPadding(0, dp2, 0, dp2);
			total.SetTextColor(Colour.C_2B2B2B.AndroidColor);
			infoHolder.AddView(total);
			TextView taxes = new TextView(parent.Context);
			taxes.Id = View.GenerateViewId();
            taxes.SetTextSize(Android.Util.ComplexUnitType.Dip, 14);
			taxes.SetPadding(0, dp2, 0, dp2);
			taxes.SetTextColor(Colour.C_2B2B2B.AndroidColor);
			infoHolder.AddView(taxes);
			TextView status = new TextView(parent.Context);
			status.Id = View.GenerateViewId();
            status.SetTextSize(Android.Util.ComplexUnitType.Dip, 14);
			status.SetPadding(0, dp2, 0, dp2);
			status.SetTextColor(Colour.C_2B2B2B.AndroidColor);
			infoHolder.AddView(status);
            VerifyMatchButton btnVerifyMatch = new VerifyMatchButton(parent.Context);
            btnVerifyMatch.Id = View.GenerateViewId();
            var layoutParamBtn = new LinearLayout.LayoutParams(RelativeLayout.LayoutParams.WrapContent, RelativeLayout.LayoutParams.WrapContent);
            layoutParamBtn.Gravity = GravityFlags.End;
            layoutParamBtn.SetMargins(0, dp10, 0, dp10);
            btnVerifyMatch.LayoutParameters = layoutParamBtn;
            infoHolder.AddView(btnVerifyMatch);
            // The row has no parent yet, so RootView here is the row itself, and the holder's
            // click listener is attached to the whole row.
            var vh = new ReceiptWalletDetailHolder(row.RootView, RowClickHandler);
            // Reads vh.ID at click time, not at creation, so the button acts on whichever receipt
            // was bound to the recycled row last.
            btnVerifyMatch.Click += (s, e) => showVerifyMatchPage?.Invoke(vh.ID);
            // Finds the row's current index by its bound ID rather than by layout position, and
            // reports the click as coming from the image so RowClickHandler opens the detail page
            // when not selecting.
            thumbnailHolder.Click += (s, e) =>
            {
                for (var j = 0; j < dataList.Count; j++)
                {
                    var w = dataList[j];
                    if (w.ID == vh.ID)
                        RowClickHandler(j, vh, true);
                }
            };
            vh.ChkBox = chkBox;
            vh.Thumbnail = thumbnailView;
            vh.Vendor = vendor;
            vh.DateIncurred = dateIncurred;
            vh.Desc = desc;
            vh.Total = total;
            vh.Taxes = taxes;
            vh.Status = status;
            vh.BtnVerifyMatch = btnVerifyMatch;
            return vh;
        }

        /// <summary>
        /// An adapter whose list is null reports zero rows rather than throwing.
        /// </summary>
        public override int ItemCount => dataList?.Count ?? 0;

        private ReceiptEntity GetReceipt(long? receiptId)
        {
            return dataList.Where(w => w.ID == receiptId).First();
        }

        /// <summary>
        /// Replaces the shown list with receiptList (dataListNoTouched keeps the old list, so
        /// clearing a filter afterwards returns to it) and redraws each row flagged
        /// ShowVerifyMatch, skipping any whose image Image.IsDownloading reports as in progress.
        /// </summary>
        public void ShowVerifyMatch(List<ReceiptEntity> receiptList)
        {
            dataList = receiptList;
            foreach (var r in receiptList)
            {
                if (r.ShowVerifyMatch)
                {
                    for (var i = 0; i < dataList.Count; i++)
                    {
                        if(dataList[i].ID == r.ID && !Image.IsDownloading(dataList[i].ID))
                            NotifyItemChanged(i);
                    }
                }
            }
        }

        /// <summary>
        /// Resolves a click in this order: in select mode it toggles the checkbox and updates
        /// SelectedIDs and the menu, and nothing opens; otherwise a click from the thumbnail opens
        /// the detail page, and any other click raises RowClick.
        /// </summary>
        public void RowClickHandler(int position, ReceiptWalletDetailHolder vh, bool fromImgView)
        {
            var r = dataList[position];
            if (selectMode)
            {
                // allowCheckbox starts true; when it is false, clicks in select mode are ignored
                // entirely.
                if (vh.allowCheckbox)
                {
                    vh.ChkBox.Checked = !vh.ChkBox.Checked;
                    if (vh.ChkBox.Checked)
                        SelectedIDs.Add(vh.ID);
                    else
                        SelectedIDs.Remove(vh.ID);
                    RefreshMenuList();
                }
            }
            else if(fromImgView)
            {
                showReceiptDetailPage.Invoke(r);
            }
            else
            {
                RowClick?.Invoke(this, r);
            }
        }

        /// <summary>
        /// position indexes the shown list. The reference check keeps to a single removal when no
        /// filter is active, since both fields then hold one list.
        /// </summary>
        public void DeleteRow(int position)
        {
            var removed = dataList[position];
            dataList.RemoveAt(position);
            if (!ReferenceEquals(dataList, dataListNoTouched))
                dataListNoTouched.Remove(removed);
            NotifyItemRemoved(position);
        }

        /// <summary>
        /// Matches case-insensitively against the filename, vendor, formatted date, total and
        /// metadata error, building a new list. For example, "coffee" matches a vendor "Coffee
        /// Shop", and "12" matches a total of 12.5 through its ToString. An empty search restores
        /// the unfiltered list itself.
        /// </summary>
        public new void FilterPopulateTable(string find)
        {
            if (dataList == null)
                return;
            if (string.IsNullOrEmpty(find))
                dataList = dataListNoTouched;
            else
            {
                find = find.ToLower();
                // Because a filtered result is a new list, DeleteRow later also removes the row
                // from the unfiltered list.
                dataList = dataListNoTouched.Where(w =>
                w.Filename.ToLower().Contains(find)
                || !string.IsNullOrEmpty(w.Vendor) && w.Vendor.ToLower().Contains(find)
                || w.DateIncurred.HasValue && Lang.Date(w.DateIncurred).ToLower().Contains(find)
                || w.Total != 0 && w.Total.ToString().Contains(find)
                || !string.IsNullOrEmpty(w.MetadataError) && w.MetadataError.ToLower().Contains(find)).ToList();
            }
            NotifyDataSetChanged();
        }

        /// <summary>
        /// Redraws only the first shown row with this ID; if the receipt is filtered out, nothing
        /// happens.
        /// </summary>
        public void ReloadItem(long id)
        {
            for (int i = 0; i < dataList.Count; i++)
            {
                if (dataList[i].ID == id)
                {
                    NotifyItemChanged(i);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Holds the row's views and the ID of the receipt last bound to it; the views are assigned by
    /// OnCreateViewHolder after construction, and the ID by OnBindViewHolder.
    /// </summary>
    class ReceiptWalletDetailHolder : RecyclerView.ViewHolder
    {
        public long ID { get; set; }
		public CheckBox ChkBox { get; set; }
        public ThumbnailView Thumbnail { get; set; }
		public TextView DateIncurred { get; set; }
		public TextView Vendor { get; set; }
		public TextView Total { get; set; }
		public TextView Status { get; set; }
		public TextView Desc { get; set; }
		public TextView Taxes { get; set; }
        public VerifyMatchButton BtnVerifyMatch { get; set; }
        public bool allowCheckbox = true;
        public bool canDelete, canMarkFin;

        public ReceiptWalletDetailHolder(View itemView, Action<int, ReceiptWalletDetailHolder, bool> listener)
            : base(itemView)
        {
            itemView.Click += (s, e) => {
                // LayoutPosition is read at click time, so the handler gets the row's current
                // place in dataList.
                listener(LayoutPosition, this, false);
            };
        }
    }

    /// <summary>
    /// Swipe handling for receipt rows: it draws a coloured action background while a row is
    /// dragged, and on release restores the receipt, picks it for an expense, or creates an
    /// expense, depending on the page's mode.
    /// </summary>
    class ReceiptWalletSwipeCallback : CommonSwipeCallback
    {
        ReceiptWalletDetailAdapter adapter;
        ReceiptWalletPage page;
		/// <summary>
		/// A drag direction of 0 turns reordering off; rows can be swiped left or right.
		/// </summary>
		public ReceiptWalletSwipeCallback(ReceiptWalletDetailAdapter adapter, ReceiptWalletPage page) : base(0, ItemTouchHelper.Left | ItemTouchHelper.Right)
		{
            this.adapter = adapter;
            this.page = page;
        }

        public override void OnChildDraw(Android.Graphics.Canvas c, RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder, float dX, float dY, int actionState, bool isCurrentlyActive)
        {
            base.OnChildDraw(c, recyclerView, viewHolder, dX, dY, actionState, isCurrentlyActive);
            Drawable icon;
            // The checks are ordered: trash mode wins and draws an orange restore action. Next
            // come the four expense or cash-advance linking modes, labelled expenses for the
            // expense types and cash advances otherwise. Every other mode shows the transaction
            // label.
            if(page.isTrashMode)
            {
                icon = recyclerView.Context.GetDrawable(Resource.Drawable.back_icon);
                OnChildDraw(c, dX, viewHolder.ItemView, new ColorDrawable(Colour.Orange.AndroidColor), icon, Lang.Text(Resource.String.research_restore));
            }
            else if(page.opType == WalletActionType.FromNewExpense || page.opType == WalletActionType.FromNewCashAdv || page.opType == WalletActionType.FromLinkedExpense || page.opType == WalletActionType.FromLinkedCashAdv)
            {
                icon = recyclerView.Context.GetDrawable(Resource.Drawable.done);
                OnChildDraw(c, dX, viewHolder.ItemView, new ColorDrawable(Colour.C_5CBDFF.AndroidColor), icon, page.opType == WalletActionType.FromNewExpense || page.opType == WalletActionType.FromLinkedExpense ? Lang.Text(Resource.String.expensesAdvances) : Lang.Text(Resource.String.cashAdvances));
            }
            else
            {
                icon = recyclerView.Context.GetDrawable(Resource.Drawable.done);
                OnChildDraw(c, dX, viewHolder.ItemView, new ColorDrawable(Colour.C_5CBDFF.AndroidColor), icon, Lang.Text(Resource.String.transaction));
            }
                
        }

        /// <summary>
        /// Chooses the same way as the drawing above, except that the linking modes are split by
        /// isAddToExpense rather than opType.
        /// </summary>
        public override void OnSwiped(RecyclerView.ViewHolder viewHolder, int direction)
        {
            var vh = (ReceiptWalletDetailHolder)viewHolder;
            if(page.isTrashMode)
            {
                var ctrl = new WalletController();
                // On a successful restore the row leaves the trash list and the parent page is
                // marked for refresh; on failure the row is re-bound so the swiped view returns
                // into place.
                ctrl.RestoreReceipt(vh.ID.ToString(), (list) =>
                {
                    adapter.DeleteRow(vh.AdapterPosition);
                    page.needUpdateParent = true;
                }, () =>
                {
                    adapter.NotifyItemChanged(vh.AdapterPosition);
                }, new Loading(page));
            }
            else if(page.isAddToExpense)
            {
                // Replaces any selection with just the swiped receipt before finishing, so the
                // page result carries exactly that ID.
                adapter.SelectedIDs = new List<long>{ vh.ID };
                page.Finish("AddToExpense");
            }
            else
            {
                page.CreateExpense(new List<long>{ vh.ID });
                // After starting the expense, the row is re-bound so it slides back instead of
                // staying swiped off screen.
                adapter.NotifyItemChanged(vh.AdapterPosition);
            }
        }
    }
}
