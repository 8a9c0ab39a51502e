/*
 * RecyclerView adapter that draws each receipt as a card showing a thumbnail, its file name, a
 * status label and a verify-match button. dataList is the list on screen, and row positions index
 * into it. dataListNoTouched keeps the unfiltered list, and FilterPopulateTable switches dataList
 * between that list and a filtered copy. Taps go through RowClickHandler: in select mode they
 * toggle the receipt's ID in the inherited SelectedIDs and refresh the caller's menu; otherwise
 * they raise RowClick. Thumbnails load asynchronously through Image.FromUrl while a spinner is
 * shown, and then appear either through Glide or as a map route.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using ObviLin.Droid.Controls;
using Newtonsoft.Json;
using SharedCode;
using SharedCode.Controller;
using SharedCode.Entity;
using Bumptech.Glide;

namespace ObviLin.Droid.Activities
{
    class ReceiptWalletIconAdapter : CommonAdapter
    {
        private bool isTrashMode;

        public event EventHandler<ReceiptEntity> RowClick;

        /// <summary>
        /// These are the rows currently displayed, possibly a filtered subset, and every position
        /// argument refers to this list.
        /// </summary>
        public List<ReceiptEntity> dataList;
        /// <summary>
        /// This is the unfiltered list; it is the same instance as dataList until a filter builds a
        /// new list.
        /// </summary>
        private List<ReceiptEntity> dataListNoTouched;

        Action<long> showVerifyMatchPage;
        AndroidX.Fragment.App.FragmentManager fragmentManager;
        public ReceiptWalletIconAdapter(List<ReceiptEntity> dataList, Action<long> showVerifyMatchPage, Action refreshMenuListCallback, AndroidX.Fragment.App.FragmentManager fragmentManager, bool isTrashMode) : base(refreshMenuListCallback)
        {

            this.dataList = dataList;
            this.dataListNoTouched = dataList;

            this.showVerifyMatchPage = showVerifyMatchPage;

            this.fragmentManager = fragmentManager;

            this.isTrashMode = isTrashMode;
        }

        public override void OnBindViewHolder(AndroidX.RecyclerView.Widget.RecyclerView.ViewHolder holder, int position)
        {
            // The cast holds because OnCreateViewHolder creates only ReceiptWalletDetailHolder
            // instances.
            var vh = (ReceiptWalletDetailHolder)holder;
            var model = dataList[position];

            // The ID is stored on the holder because holders are recycled, so click handlers read
            // the receipt that is bound now rather than one captured earlier.
            vh.ID = model.ID;

            var size = Tools.ConvertDpToPixel(80);
            var size90 = Tools.ConvertDpToPixel(90);
            var size120 = Tools.ConvertDpToPixel(120);

            // The frame is reset to 90x120 dp and cleared on every bind so a recycled holder drops
            // the previous receipt's image or map.
            var lay = new RelativeLayout.LayoutParams(size90, size120);
            lay.AddRule(LayoutRules.CenterInParent);
            vh.Thumbnail.LayoutParameters = lay;
            vh.Thumbnail.RemoveAll();

            ImageView imgView = null;

            // PDFs and generic binary files get a centred 80x80 dp image, and other non-route
            // types get an image filling the frame. Route receipts get no ImageView at all; their
            // map is added in the load callback instead.
            if (model.mime.StartsWith("application/octet") || model.mime.StartsWith("application/pdf"))
            {
                imgView = new ImageView(vh.Thumbnail.Context);

                imgView.SetScaleType(ImageView.ScaleType.FitXy);
                lay = new RelativeLayout.LayoutParams(size, size);
                lay.AddRule(LayoutRules.CenterInParent);
                imgView.LayoutParameters = lay;
                vh.Thumbnail.AddView2(imgView);
            }
            else if (!model.mime.StartsWith("text/route"))
            {
                imgView = new ImageView(vh.Thumbnail.Context);
                imgView.SetScaleType(ImageView.ScaleType.FitXy);
                imgView.LayoutParameters = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
                vh.Thumbnail.AddView2(imgView);
            }

            // When the thumbnail's size is known, it replaces the default frame, with each value
            // converted from dp; for example, 60x100 becomes ConvertDpToPixel(60) by
            // ConvertDpToPixel(100).
            if (model.ImageHeightThumb > 0 && model.ImageWidthThumb > 0)
            {
                lay = new RelativeLayout.LayoutParams(Tools.ConvertDpToPixel(model.ImageWidthThumb), Tools.ConvertDpToPixel(model.ImageHeightThumb));
                lay.AddRule(LayoutRules.CenterInParent);
                vh.Thumbnail.LayoutParameters = lay;
            }

            // The spinner stays until either the success callback or the failure callback removes
            // it.
            var loading = new Loading(vh.Thumbnail.Context);
            lay = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            lay.AddRule(LayoutRules.CenterInParent);
            loading.LayoutParameters = lay;
            vh.Thumbnail.AddView2(loading);
            loading.Show();

            // If the image changed, the row at the position captured during binding is rebound,
            // which runs this method again; otherwise Glide loads the image into the view created
            // above. A route is drawn as a map instead of an image.
            Image.FromUrl(model, Image.Scale.Thumbnail, (img, route, changed) =>
            {
                if (img != null)
                {
                    if (changed)
                    {
                        NotifyItemChanged(position);
                    }
                    else
                    {
                        Glide.With(MainApplication.CurrenyActivity).Load(img).Into(imgView);
                    }
                }
                else if (route != null)
                {
                    vh.Thumbnail.SetClipChildren(true);
                    var map = new MapViewGoogle(vh.Thumbnail.Context, GoogleMapHelper.NewOptions(route, size90, Tools.ConvertDpToPixel(134), true));
                    lay = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
                    lay.AddRule(LayoutRules.AlignParentTop);
                    // The negative margin makes the map 30 dp taller than the frame, and clipping
                    // is turned on for the thumbnail so that the extra part is not drawn outside
                    // it.
                    lay.SetMargins(0, 0, 0, -Tools.ConvertDpToPixel(30));
                    map.LayoutParameters = lay;
                    vh.Thumbnail.AddView2(map);
                    map.ShowRoute(route, null, 0, false);
                }

                // The status label is kept above the image or map that was just added.
                vh.Status.BringToFront();

                loading.Hide();
                vh.Thumbnail.RemoveView(loading);
            }, () =>
            {
                loading.Hide();
                vh.Thumbnail.RemoveView(loading);
            });

            var name = model.Filename;
            // The extension is stripped only when the file name ends with "." plus the extension,
            // using a case-sensitive match. For example, "scan.pdf" with Extension "pdf" becomes
            // "scan", while "scan.PDF" is left unchanged.
            if (!string.IsNullOrEmpty(model.Extension) && name.EndsWith("." + model.Extension))
            {
                name = name.Substring(0, name.LastIndexOf("."));
            }
            vh.Desc.Text = name;
            var (status, color) = model.GetStatus(true);
            vh.Status.Text = status;
            vh.Status.SetTextColor(color.AndroidColor);
            // An empty name or status collapses its view so it takes no space.
            vh.Desc.Visibility = string.IsNullOrEmpty(vh.Desc.Text) ? ViewStates.Gone : ViewStates.Visible;
            vh.Status.Visibility = string.IsNullOrEmpty(vh.Status.Text) ? ViewStates.Gone : ViewStates.Visible;
            vh.BtnVerifyMatch.Visibility = model.ShowVerifyMatch ? ViewStates.Visible : ViewStates.Gone;
            // The checked state is rebuilt from SelectedIDs on each bind, so a recycled holder
            // does not carry over an earlier selection.
            vh.ChkBox.Checked = SelectedIDs.Contains(vh.ID);

            // Checked cards in select mode get a blue fill and all other cards a light grey one.
            // The border and corner radius match OnCreateViewHolder's background, and the ripple
            // adds touch feedback over it.
            Android.Graphics.Color color1 = Colour.C_F5F5F5.AndroidColor;
            if (selectMode && vh.ChkBox.Checked)
            {
                color1 = Colour.C_5CBDFF.AndroidColor;
            }
            var background = new GradientDrawable(GradientDrawable.Orientation.TopBottom, new int[] { (int)color1, (int)color1 });
            background.SetStroke(Tools.ConvertDpToPixel(1), Colour.C_E4E4E4.AndroidColor);
            background.SetCornerRadius(Tools.ConvertDpToPixel(5));
            var rippleDrawable = new RippleDrawable(Android.Content.Res.ColorStateList.ValueOf(Colour.C_5CBDFF.AndroidColor), background, null);
            vh.ItemView.Background = rippleDrawable;
        }
        /// <summary>
        /// Only the rows in dataList are selected, meaning the filtered rows when a filter is
        /// active, and any previous selection is replaced.
        /// </summary>
        public override void SelectAll()
        {
            SelectedIDs.Clear();

            foreach (var model in dataList)
            {
                SelectedIDs.Add(model.ID);
            }
            NotifyDataSetChanged();
            RefreshMenuList();
        }

        /// <summary>
        /// Builds a card containing a 154 dp image area, which holds the thumbnail and a centred
        /// status overlay, with a vertical caption column below it for the file name and the
        /// verify-match button.
        /// </summary>
        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var dp2 = Tools.ConvertDpToPixel(2);
            var dp4 = Tools.ConvertDpToPixel(4);
            var dp5 = Tools.ConvertDpToPixel(5);
            var dp10 = Tools.ConvertDpToPixel(10);

            var viewLayout = new RelativeLayout(parent.Context);
            viewLayout.Id = View.GenerateViewId();
            var layoutParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            layoutParams.SetMargins(dp4, dp4, dp4, dp4);
            viewLayout.LayoutParameters = layoutParams;

            GradientDrawable background = new GradientDrawable(GradientDrawable.Orientation.TopBottom, new int[] { (int)Colour.C_F5F5F5.AndroidColor, (int)Colour.C_F5F5F5.AndroidColor });
            background.SetStroke(Tools.ConvertDpToPixel(1), Colour.C_E4E4E4.AndroidColor);
            background.SetCornerRadius(Tools.ConvertDpToPixel(5));
            viewLayout.Background = background;

            var viewLayoutImg = new RelativeLayout(parent.Context);
            viewLayoutImg.Id = View.GenerateViewId();
            layoutParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, Tools.ConvertDpToPixel(154));
            layoutParams.AddRule(LayoutRules.AlignParentTop);
            viewLayoutImg.LayoutParameters = layoutParams;
            viewLayoutImg.SetClipChildren(false);
            viewLayout.AddView(viewLayoutImg);

            var viewThumbnail = new ThumbnailView(parent.Context);
            // -2 is the value Android uses for WrapContent.
            viewThumbnail.SetSize(-2, -2);
            viewLayoutImg.AddView(viewThumbnail);

            var viewStatus = new TextView(parent.Context);
            viewStatus.Id = View.GenerateViewId();
            viewStatus.SetTextSize(Android.Util.ComplexUnitType.Sp, 14f);
            viewStatus.SetPadding(dp5, dp2, dp5, dp2);
            viewStatus.SetTextColor(Colour.C_2B2B2B.AndroidColor);
            viewStatus.SetBackgroundColor(Colour.White.Alpha(0.8f).AndroidColor);
            viewStatus.TextAlignment = TextAlignment.Center;
            layoutParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            layoutParams.AddRule(LayoutRules.CenterInParent);
            viewStatus.LayoutParameters = layoutParams;
            // Z and elevation raise the status label above the thumbnail content.
            viewStatus.SetZ(9f);
            viewStatus.Elevation = 10f;
            viewStatus.SetPadding(dp2, dp2, dp2, dp2);
            viewLayoutImg.AddView(viewStatus);

            var viewLayoutCaption = new LinearLayout(parent.Context);
            viewLayoutCaption.Orientation = Orientation.Vertical;
            viewLayoutCaption.SetGravity(GravityFlags.CenterHorizontal);
            viewLayoutCaption.SetPadding(dp10, 0, dp10, dp10);
            layoutParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            layoutParams.AddRule(LayoutRules.Below, viewLayoutImg.Id);
            viewLayoutCaption.LayoutParameters = layoutParams;
            viewLayout.AddView(viewLayoutCaption);

            var viewCaption = new TextView(parent.Context);
            viewCaption.SetTextSize(Android.Util.ComplexUnitType.Sp, 14f);
            viewCaption.Id = View.GenerateViewId();
            viewCaption.SetTextColor(Colour.C_888888.AndroidColor);
            viewCaption.Gravity = GravityFlags.Center;
            viewCaption.TextAlignment = TextAlignment.Center;
            viewLayoutCaption.AddView(viewCaption);

            var viewBtnVerifyMatch = new VerifyMatchButton(parent.Context);
            viewBtnVerifyMatch.Id = View.GenerateViewId();
            var layoutParamsBtnVerifyMatch = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            layoutParamsBtnVerifyMatch.SetMargins(0, dp5, 0, 0);
            viewBtnVerifyMatch.LayoutParameters = layoutParamsBtnVerifyMatch;
            viewLayoutCaption.AddView(viewBtnVerifyMatch);

            var vh = new ReceiptWalletDetailHolder(viewLayout.RootView, RowClickHandler);
            // vh.ID is read when the click happens, so the button acts on whichever receipt is
            // bound at that moment.
            viewBtnVerifyMatch.Click += (s, e) =>
            {
                showVerifyMatchPage?.Invoke(vh.ID);
            };
            vh.ChkBox = new CheckBox(parent.Context);
            vh.Thumbnail = viewThumbnail;
            vh.Desc = viewCaption;
            vh.Status = viewStatus;
            vh.BtnVerifyMatch = viewBtnVerifyMatch;
            return vh;
        }

        /// <summary>
        /// A null list shows no rows.
        /// </summary>
        public override int ItemCount => dataList?.Count ?? 0;

        ReceiptEntity GetReceipt(long? receiptId)
        {
            // First throws InvalidOperationException when no receipt has the given ID.
            return dataList.Where(w => w.ID == receiptId).First();
        }

        /// <summary>
        /// dataList is replaced by receiptList while dataListNoTouched stays as it was. Because the
        /// inner loop searches that same list, every receipt with ShowVerifyMatch set is refreshed
        /// at its own index, and all other rows are left alone.
        /// </summary>
        public void ShowVerifyMatch(List<ReceiptEntity> receiptList)
        {
            dataList = receiptList;
            foreach (var w in receiptList)
            {
                if (w.ShowVerifyMatch)
                {
                    for (int i = 0; i < dataList.Count; i++)
                    {
                        if (dataList[i].ID == w.ID)
                        {
                            NotifyItemChanged(i);
                        }
                    }
                }
            }
        }

        public void RowClickHandler(int position, ReceiptWalletDetailHolder vh, bool fromImgView)
        {
            var model = dataList[position];

            if (this.selectMode)
            {
                // A tap in select mode changes nothing when the holder disallows its checkbox.
                if (vh.allowCheckbox)
                {
                    vh.ChkBox.Checked = !vh.ChkBox.Checked;
                    if (vh.ChkBox.Checked)
                        SelectedIDs.Add(vh.ID);
                    else
                        SelectedIDs.Remove(vh.ID);
                    RefreshMenuList();
                    NotifyItemChanged(position);
                }
            }
            else
            {
                RowClick?.Invoke(this, model);
            }
        }

        /// <summary>
        /// When a filter is active the two lists are different objects, so the receipt is also
        /// removed from the unfiltered list, which keeps it from returning when the filter is
        /// cleared. When both names refer to one list, the single RemoveAt already covers it.
        /// </summary>
        public void DeleteRow(int position)
        {
            var removed = dataList[position];
            dataList.RemoveAt(position);
            if (!ReferenceEquals(dataList, dataListNoTouched))
                dataListNoTouched?.Remove(removed);
            NotifyItemRemoved(position);
        }

        public void FilterPopulateTable(string find)
        {
            if (dataList == null) return;
            // An empty query restores the unfiltered list. Otherwise a receipt matches, ignoring
            // case, on its file name, vendor, formatted date, total or metadata error. For
            // example, "12" matches a Total of 12.5 through ToString, while a zero total never
            // matches on amount.
            if (string.IsNullOrEmpty(find))
                dataList = dataListNoTouched;
            else
            {
                find = find.ToLower();
                dataList = dataListNoTouched.Where(w => w.Filename.ToLower().Contains(find)
                    || (!string.IsNullOrEmpty(w.Vendor) && w.Vendor.ToLower().Contains(find))
                    || (w.DateIncurred.HasValue && Lang.Date(w.DateIncurred).ToLower().Contains(find))
                    || (w.Total != 0 && w.Total.ToString().Contains(find))
                    || (!string.IsNullOrEmpty(w.MetadataError) && w.MetadataError.ToLower().Contains(find))).ToList();
            }
            NotifyDataSetChanged();
        }

        /// <summary>
        /// Only the first row with this ID in the displayed list is rebound, and nothing happens if
        /// a filter has hidden it.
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
}
