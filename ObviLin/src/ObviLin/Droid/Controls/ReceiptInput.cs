/*
 * Shows an expense's receipts as a horizontally scrolling row of thumbnails and, unless the
 * operation type is None, adds a wallet button and a camera button to attach more. Both buttons
 * launch activities through MainApplication.CurrenyActivity with request codes, and the hosting
 * activity has to forward its results to OnActivityResult, which turns the returned JSON into
 * ReceiptEntity objects. Wallet picks go through ReceiptWalletCallback, which either has the
 * server match one processed receipt (VerifyMatch) or attaches the files to the expense
 * (SetFilesExpenseID). Each change ends in ShowReceipts, which rebuilds the thumbnails and the
 * badge count, and the add, delete and route callbacks let the owner keep its expense in step. The
 * expense field has to be set before a button is clicked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Provider;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Bumptech.Glide;
using ObviLin.Droid.Activities;
using ObviLin.Droid.Common;
using Google.Android.Material.FloatingActionButton;
using Newtonsoft.Json;
using AndroidX.Fragment.App;
using SharedCode;
using SharedCode.Controller;
using SharedCode.Entity;

namespace ObviLin.Droid.Controls
{
    /// <summary>
    /// Builds on InputItem, using its label, bottomLine, paddingTop, paddingBottom and
    /// SetBottomLine. Thumbnails and buttons share one LinearLayout inside the scroll view, with
    /// the thumbnails always kept in front of the buttons.
    /// </summary>
    public class ReceiptInput : InputItem
    {
        private HorizontalScrollView scroll;
        private LinearLayout linear;
        private DashedBorderRelativeLayout btnReceiptWallet;
        private DashedBorderRelativeLayout btnCamera;
        /// <summary>
        /// Created only when opType is not None. Holds the session wallet count minus the receipts
        /// still waiting, as computed at the end of ShowReceipts.
        /// </summary>
        private TextView BadgeLabel;
        private Context context;
        private AndroidX.Fragment.App.FragmentManager fragmentManager;
        /// <summary>
        /// Set by the report chooser in the wallet click handler and read when the wallet result
        /// comes back, so the report picked before leaving the screen is the one used by
        /// ReceiptWalletCallback.
        /// </summary>
        private long selectedReportId;

        /// <summary>
        /// Its ID, AuthorID, ReportID and CategoryID feed every server call here; an ID of 0 means
        /// the expense is not saved yet.
        /// </summary>
        public ExpenseEntity expense;
        public WalletActionType opType;
        /// <summary>
        /// May stay null until the first receipt arrives. The camera, match and attach paths add to
        /// it in place, while deletes, detail-page results and ShowReceipts(list) replace it with
        /// another list.
        /// </summary>
        public List<ReceiptEntity> receipts;
        /// <summary>
        /// Takes the receipts, the expense ID and the report ID. The camera path passes the whole
        /// list with report 0; the wallet paths pass only the newly attached files.
        /// </summary>
        public Action<List<ReceiptEntity>, long, long> addReceiptToExpenseCallback;
        /// <summary>
        /// Receives the whole remaining list after a delete.
        /// </summary>
        public Action<List<ReceiptEntity>> delReceiptFromExpenseCallback;
        /// <summary>
        /// Receives the receipt sent back when the detail page reports an EditRoute action.
        /// </summary>
        public Action<ReceiptEntity> updateRouteFromExpenseCallback;

        /// <summary>
        /// Gap to the right of each button and thumbnail, so that both kinds of item are spaced
        /// evenly.
        /// </summary>
        int dpRightPadding = Tools.ConvertDpToPixel(15);

        /// <summary>
        /// Places the scroll view below the label. With showLabel false, the label and bottom line
        /// are hidden and the side margins grow from 20 to 30 dp.
        /// </summary>
        public ReceiptInput(Context context, WalletActionType opType, bool showLabel = true, AndroidX.Fragment.App.FragmentManager fragmentManager = null) : base(context, 2131820750, false, false, ValidateType.Null, null, InputType.Empty)
        {
            this.context = context;
            this.opType = opType;
            this.fragmentManager = fragmentManager;
            // A generated ID is needed because SetBottomLine(scroll.Id) at the end of the
            // constructor anchors the bottom line to this view.
            scroll = new HorizontalScrollView(context) { Id = View.GenerateViewId() };
            AddView(scroll);

            var param = new RelativeLayout.LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent);
            param.AddRule(LayoutRules.Below, label.Id);
            if (showLabel)
            {
                int px = Tools.ConvertDpToPixel(20);
                param.SetMargins(px, paddingTop, px, paddingBottom);
            }
            else
            {
                int px = Tools.ConvertDpToPixel(30);
                param.SetMargins(px, paddingTop, px, paddingBottom);
                label.Visibility = ViewStates.Gone;
                bottomLine.Visibility = ViewStates.Gone;

            }
            scroll.LayoutParameters = param;

            linear = new LinearLayout(context) { Orientation = Orientation.Horizontal };
            linear.LayoutParameters = new RelativeLayout.LayoutParams(LayoutParams.WrapContent, LayoutParams.MatchParent);
            scroll.AddView(linear);

            // Clipping is turned off on all three levels so the delete icons, which ShowReceipts
            // pushes 10 dp past each thumbnail's corner with negative margins, can draw outside
            // the thumbnail.
            linear.SetClipChildren(false);
            scroll.SetClipChildren(false);
            SetClipChildren(false);

            // With opType None, no buttons are built and BadgeLabel stays null, so the control
            // only displays receipts.
            if (opType != WalletActionType.None)
            {
                int padx = Tools.ConvertDpToPixel(15);

                btnReceiptWallet = new DashedBorderRelativeLayout(context);
                // One 80 x 128 dp layout object is shared by both buttons.
                var _laySub = new LinearLayout.LayoutParams(Tools.ConvertDpToPixel(80), Tools.ConvertDpToPixel(128));
                _laySub.SetMargins(0, 0, dpRightPadding, 0);
                btnReceiptWallet.LayoutParameters = _laySub;
                btnReceiptWallet.SetBackgroundColor(Color.Transparent);

                var btnReceiptWalletChild = new ImageView(context) { };
                btnReceiptWalletChild.SetImageResource(Resource.Drawable.wallet);
                btnReceiptWalletChild.SetScaleType(ImageView.ScaleType.FitCenter);
                // A ColorStateList with one empty state set applies the grey tint in every state.
                btnReceiptWalletChild.ImageTintList = new Android.Content.Res.ColorStateList(new[] { new int[] { } }, new int[] { SharedCode.Colour.C_ACACAC.AndroidColor });
                param = new RelativeLayout.LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);
                param.AddRule(LayoutRules.CenterInParent);
                param.SetMargins(padx, 0, padx, 0);
                btnReceiptWalletChild.LayoutParameters = param;
                btnReceiptWallet.AddView(btnReceiptWalletChild);

                BadgeLabel = new TextView(context);
                BadgeLabel.SetTextSize(Android.Util.ComplexUnitType.Sp, 12);
                BadgeLabel.SetTextColor(Android.Graphics.Color.White);
                BadgeLabel.Gravity = GravityFlags.Center;
                BadgeLabel.SetLines(1);
                // A gradient whose two stops are the same colour gives a solid rounded pill behind
                // the count.
                var shape = new GradientDrawable(GradientDrawable.Orientation.TopBottom, new int[] { SharedCode.Colour.C_ACACAC.AndroidColor, SharedCode.Colour.C_ACACAC.AndroidColor });
                shape.SetCornerRadius(Tools.ConvertDpToPixel(12));
                BadgeLabel.Background = shape;
                param = new RelativeLayout.LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);
                param.AddRule(LayoutRules.AlignParentRight);
                param.AddRule(LayoutRules.AlignParentTop);
                int px4 = Tools.ConvertDpToPixel(4);
                int px5 = Tools.ConvertDpToPixel(5);
                param.SetMargins(0, px5, px5, 0);
                BadgeLabel.LayoutParameters = param;
                BadgeLabel.SetPadding(px4, px4, px4, px4);
                BadgeLabel.SetMinimumWidth(Tools.ConvertDpToPixel(24));
                BadgeLabel.Text = Session.WalletCount.ToString();
                btnReceiptWallet.AddView(BadgeLabel);

                // The wallet button is always built but only added when the wallet is enabled; the
                // camera button is always added after it.
                if (Session.WalletEnabled)
                    linear.AddView(btnReceiptWallet);


                btnCamera = new DashedBorderRelativeLayout(context) { };
                btnCamera.LayoutParameters = _laySub;
                btnCamera.SetBackgroundColor(Color.Transparent);

                var btnCameraChild = new ImageView(context) { };
                btnCameraChild.SetImageResource(Resource.Drawable.camera);
                btnCameraChild.SetScaleType(ImageView.ScaleType.FitCenter);
                btnCameraChild.ImageTintList = new Android.Content.Res.ColorStateList(new[] { new int[] { } }, new int[] { SharedCode.Colour.C_ACACAC.AndroidColor });
                param = new RelativeLayout.LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);
                param.AddRule(LayoutRules.CenterInParent);
                param.SetMargins(padx, 0, padx, 0);
                btnCameraChild.LayoutParameters = param;
                btnCamera.AddView(btnCameraChild);

                linear.AddView(btnCamera);

                // Only works when the current activity is a CommonActivity. A report must be
                // picked first; a reportId of 0 or less is treated as cancelled and nothing opens.
                btnReceiptWallet.Click += (s, e) =>
                {
                    if (MainApplication.CurrenyActivity is CommonActivity _Activity)
                    {
                        _Activity.SelectReport(expense.ReportID, expense.AuthorID, Lang.Text("m_203"), (reportId) =>
                        {
                            if (reportId > 0)
                            {
                                selectedReportId = reportId;
                                Intent intent = new Intent(context, typeof(ReceiptWalletPage));
                                intent.PutExtra(CommonActivity.KEY_OpType, (int)opType);
                                // The receipts already shown are serialized to JSON and sent as
                                // the excluded list. A null receipts list gives a null extra.
                                intent.PutStringArrayListExtra(CommonActivity.KEY_ExculdedList, receipts?.Select(h => JsonConvert.SerializeObject(h))?.ToList());
                                // Set before the wallet page starts so the page shows the wallet
                                // of the expense's author.
                                Session.ViewingWalletOfUserID = expense.AuthorID;
                                MainApplication.CurrenyActivity.StartActivityForResult(intent, CommonActivity.REQUEST_ReceiptWalletPage);
                            }
                        }
                    );
                    }
                };

                // The camera page gets the expense ID and author. Its result comes back as
                // REQUEST_CameraPage carrying the new receipt's ID.
                btnCamera.Click += (s, e) =>
                {
                    var intent = new Intent(context, typeof(CameraPage));
                    intent.PutExtra(CommonActivity.KEY_UpdateToExpense, true);
                    intent.PutExtra(CommonActivity.KEY_ExpenseID, expense.ID);
                    intent.PutExtra(CommonActivity.KEY_UserID, expense.AuthorID);
                    MainApplication.CurrenyActivity.StartActivityForResult(intent, CommonActivity.REQUEST_CameraPage);
                };
            }
            SetBottomLine(scroll.Id);
        }

        /// <summary>
        /// Returns true only when the detail page asked for a parent update. Handled wallet and
        /// camera results still return false, as do unmatched or cancelled results.
        /// </summary>
        public bool OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data, Action callback = null)
        {
            if (requestCode == CommonActivity.REQUEST_ReceiptWalletPage && resultCode == Result.Ok && data != null)
            {
                // Each JSON string is deserialized. A missing extra yields null, and
                // ReceiptWalletCallback then does nothing.
                List<ReceiptEntity> selection = data.GetStringArrayListExtra(CommonActivity.KEY_ReceiptList)?.Select(s => JsonConvert.DeserializeObject<ReceiptEntity>(s))?.ToList();
                ReceiptWalletCallback(selection);
            }
            else if (requestCode == CommonActivity.REQUEST_ReceiptDetailPage && resultCode == Result.Ok && data != null)
            {
                // The list is only replaced when the detail page sets this flag; otherwise the
                // result is ignored.
                bool needUpdateParent = data.GetBooleanExtra(CommonActivity.KEY_NeedUpdateParent, false);
                if (needUpdateParent)
                {
                    var _receipts = data.GetStringArrayListExtra(CommonActivity.KEY_ReceiptList)?.Select(s => JsonConvert.DeserializeObject<ReceiptEntity>(s))?.ToList();
                    // The expense and this control end up holding the same new list instance.
                    expense.ReceiptList = _receipts;
                    receipts = _receipts;
                    ShowReceipts();
                    string _action = data.GetStringExtra(CommonActivity.KEY_Action);
                    if (_action == "EditRoute")
                    {
                        // Only the EditRoute action sends a single receipt on to the route
                        // callback.
                        ReceiptEntity _receipt = JsonConvert.DeserializeObject<ReceiptEntity>(data.GetStringExtra(CommonActivity.KEY_Receipt) ?? "");
                        updateRouteFromExpenseCallback?.Invoke(_receipt);
                    }
                    return true;
                }
            }
            else if (requestCode == CommonActivity.REQUEST_CameraPage && resultCode == Result.Ok && data != null)
            {
                // The camera page returns the new receipt ID as a string, which is parsed to a
                // long below.
                string id = data.GetStringExtra(CommonActivity.KEY_ID);

                // Builds a local placeholder receipt with UnSaved true, UploadStatus 3 and an
                // empty mime type. ShowReceipts gives it a thumbnail because 3 is not 1, 2 or 4,
                // and counts it as waiting while it has no temp path.
                ReceiptEntity r = new ReceiptEntity();
                r.ID = long.Parse(id);
                r.PID = 1;
                r.mime = "";
                r.ExpenseID = expense?.ID;
                r.UploadStatus = 3;
                r.UnSaved = true;
                if (receipts == null)
                {
                    receipts = new List<ReceiptEntity>();
                }
                r.UserID = expense?.AuthorID;
                receipts.Add(r);
                // A null expense ID is passed on as 0, and the report ID is always 0 on this path.
                addReceiptToExpenseCallback?.Invoke(receipts, r.ExpenseID.GetValueOrDefault(), 0);
                ShowReceipts();
            }

            return false;
        }

        /// <summary>
        /// Counts as a match only when the list holds exactly one file whose metadata was processed
        /// and which has a date, a vendor, or a non-zero total or tax. For example, one processed
        /// file with Total 12.5 matches, but any list of two files never does. A matched file on an
        /// unsaved expense goes straight to VerifyMatch; on a saved expense an alert lets the user
        /// choose VerifyMatch or a plain attach. A null or empty list does nothing.
        /// </summary>
        public void ReceiptWalletCallback(List<ReceiptEntity> list)
        {
            if (list != null && list.Count > 0)
            {
                bool _matched = false;
                if (list.Count == 1)
                {
                    var _h = list[0];
                    if (_h.MetadataProcessed.HasValue && _h.MetadataProcessed.Value == true)
                    {
                        if (_h.DateIncurred.HasValue || !string.IsNullOrEmpty(_h.Vendor) || _h.Total != 0 || _h.Tax1 != 0 || _h.Tax2 != 0)
                        {
                            _matched = true;
                        }
                    }
                }
                if (_matched)
                {
                    if (expense.ID == 0)
                    {
                        VerifyMatch(list[0], selectedReportId);
                    }
                    else
                    {
                        Popup.Alert2(2131820921, Popup.AlertAction(2131820818, () => { VerifyMatch(list[0], selectedReportId); }), Popup.AlertAction(2131820807, () => { SetFilesExpenseID(list, selectedReportId); }));
                    }
                }
                else
                {
                    SetFilesExpenseID(list, selectedReportId);
                }
            }
        }

        /// <summary>
        /// Being async void, all its errors are caught here and shown. When a category is set, the
        /// expense is saved first so it has an ID; the server then matches the file against the
        /// expense and report. The file is only stamped, added and counted off the wallet when the
        /// returned expense ID is positive.
        /// </summary>
        async void VerifyMatch(ReceiptEntity file, long reportId)
        {
            try
            {
                if (expense.CategoryID > 0)
                {
                    var expenseController = new ExpenseController();
                    // Only the saved expense ID is used from the returned tuple.
                    var (expenseid, a, b, c) = await expenseController.SaveExpense(expense, true);
                    expense.ID = expenseid;
                }

                VerifyMatchController _Controller = new VerifyMatchController();
                var (expense2, report) = await _Controller.VerifyMatch(file.UserID.Value, reportId, expense.ID, 0, file.ID, 0, null, new Loading(context));
                if (expense2.ID > 0)
                {
                    file.ReportID = reportId;
                    file.ExpenseID = expense2.ID;
                    file.UnSaved = false;
                    if (receipts == null)
                    {
                        receipts = new List<ReceiptEntity>();
                    }
                    receipts.Add(file);
                    Session.WalletCountMinus(1);
                    addReceiptToExpenseCallback?.Invoke(new List<ReceiptEntity> { file }, expense2.ID, reportId);
                    ShowReceipts();
                }
            }
            catch (Exception ex)
            {
                Popup.Error(ex);
            }
        }

        /// <summary>
        /// Handles files one at a time, awaiting each server call. While expense.ID is 0, a file is
        /// matched, which can create the expense; once expense.ID is non-zero, whether set by
        /// SaveExpense or by a match, the remaining files take the plain attach branch. For
        /// example, three files on a new expense with no category: the first is matched and returns
        /// expense 55, and the other two are attached to 55.
        /// </summary>
        async void SetFilesExpenseID(List<ReceiptEntity> list, long reportId)
        {
            var _loading = new Loading(context);
            _loading.Show();
            try
            {
                ExpenseController _Controller = new ExpenseController();
                List<ReceiptEntity> _NewList = new List<ReceiptEntity>();
                foreach (var file in list)
                {
                    // Checked again on every pass, because the match branch changes expense.ID.
                    if (expense.ID == 0)
                    {
                        if (expense.CategoryID > 0)
                        {
                            var (expenseid, a, b, c) = await _Controller.SaveExpense(expense, true);
                            expense.ID = expenseid;
                        }

                        VerifyMatchController _Controller2 = new VerifyMatchController();
                        var (expense2, report) = await _Controller2.VerifyMatch(file.UserID.Value, reportId, expense.ID, 0, file.ID);
                        if (expense2.ID > 0)
                        {
                            file.ReportID = reportId;
                            file.ExpenseID = expense2.ID;
                            file.UnSaved = false;
                            if (receipts == null)
                            {
                                receipts = new List<ReceiptEntity>();
                            }
                            receipts.Add(file);

                            expense.ID = expense2.ID;
                        }
                        else
                        {
                            // A file the server did not match is skipped, and expense.ID stays
                            // unchanged for the next file.
                            continue;
                        }
                    }
                    else
                    {
                        var _fileUpdated = await _Controller.SetFilesExpenseID(reportId, file.ID, expense.ID);
                        file.ReportID = reportId;
                        file.ExpenseID = expense.ID;
                        file.UnSaved = false;
                        // Like the match branch above, this branch creates receipts when it is null.
                        if (receipts == null)
                        {
                            receipts = new List<ReceiptEntity>();
                        }
                        receipts.Add(file);
                        // The badge is lowered at once here; ShowReceipts at the end rewrites it
                        // from the session count anyway.
                        BadgeLabel.Text = (int.Parse(BadgeLabel.Text) - 1).ToString();
                    }
                    _NewList.Add(file);
                }
                // Hidden before the callback and redraw, and also in the catch block, so the
                // spinner never stays up after an error.
                _loading.Hide();
                // The wallet count goes down by every file attached; files whose match returned
                // no ID are not added to _NewList.
                Session.WalletCountMinus(_NewList.Count);
                addReceiptToExpenseCallback?.Invoke(_NewList, expense.ID, reportId);
                ShowReceipts();
            }
            catch (Exception ex)
            {
                _loading.Hide();
                Popup.Error(ex);
            }
        }

        /// <summary>
        /// Removes the leading ThumbnailView children and then rebuilds one thumbnail per receipt.
        /// This relies on thumbnails being at the front of the row: with two thumbnails followed by
        /// the wallet and camera buttons, cnt is 2 and RemoveViews(0, 2) leaves only the buttons.
        /// </summary>
        public void ShowReceipts(List<ReceiptEntity> list = null)
        {
            if (list != null)
            {
                receipts = list;
            }
            int cnt = 0;
            for (int i = 0; i < linear.ChildCount; i++)
            {
                if (linear.GetChildAt(i) is ThumbnailView)
                {
                    cnt++;
                }
            }
            linear.RemoveViews(0, cnt);
            var _ReceiptWaitCnt = 0;
            if (receipts != null)
            {
                int px30 = Tools.ConvertDpToPixel(30);
                int px10 = Tools.ConvertDpToPixel(10);
                int dp80 = Tools.ConvertDpToPixel(80);
                int dp90 = Tools.ConvertDpToPixel(90);
                int dp128 = Tools.ConvertDpToPixel(128);

                for (int i = 0; i < receipts.Count; i++)
                {
                    var r = receipts[i];
                    var thumbnailView = new ThumbnailView(context) { idx = i };
                    var btnDel = new ImageView(context) { };
                    btnDel.SetImageResource(Resource.Drawable.del);
                    btnDel.SetScaleType(ImageView.ScaleType.FitXy);
                    var lay = new RelativeLayout.LayoutParams(px30, px30);
                    // The negative top and right margins let the icon stick 10 dp past the
                    // thumbnail's top-right corner.
                    lay.SetMargins(0, -px10, -px10, 0);
                    lay.AddRule(LayoutRules.AlignParentRight);
                    lay.AddRule(LayoutRules.AlignParentTop);
                    btnDel.LayoutParameters = lay;

                    // Receipts with UploadStatus 1, 2 or 4 still get a clickable thumbnail, but
                    // with no image, size or delete button set here.
                    if (r.UploadStatus != 1 && r.UploadStatus != 2 && r.UploadStatus != 4)
                    {
                        var sub = new LinearLayout.LayoutParams(dp90, dp128);
                        sub.SetMargins(0, 0, dpRightPadding, 0);
                        thumbnailView.LayoutParameters = sub;

                        ImageView imgView = null;
                        // Octet-stream, PDF and route types show a centred 80 dp icon instead of a
                        // full-size image.
                        if (r.mime.StartsWith("application/octet") || r.mime.StartsWith("application/pdf") || r.mime.StartsWith("text/route"))
                        {
                            imgView = new ImageView(context);
                            imgView.SetImageResource(Image.GetImageByMime(r.mime));
                            imgView.SetScaleType(ImageView.ScaleType.FitXy);

                            lay = new RelativeLayout.LayoutParams(dp80, dp80);
                            lay.AddRule(LayoutRules.CenterInParent);
                            imgView.LayoutParameters = lay;
                            thumbnailView.AddView2(imgView);
                        }
                        else if (r.mime.StartsWith("travel/"))
                        {
                            imgView = new ImageView(context);
                            // Maps the number segment to a folder name, so a mime of "travel/2/x"
                            // loads the asset "travel/hotel/x.png".
                            string path = r.mime.Replace("/1/", "/air/").Replace("/2/", "/hotel/").Replace("/3/", "/car/") + ".png";
                            imgView.SetImageBitmap(PTools.GetAssets(path));
                            imgView.SetScaleType(ImageView.ScaleType.FitCenter);

                            lay = new RelativeLayout.LayoutParams(LayoutParams.MatchParent, LayoutParams.MatchParent);
                            imgView.LayoutParameters = lay;
                            thumbnailView.AddView2(imgView);
                        }
                        else
                        {
                            imgView = new ImageView(context);
                            imgView.SetImageResource(Image.GetImageByMime(r.mime));
                            imgView.SetScaleType(ImageView.ScaleType.FitXy);

                            lay = new RelativeLayout.LayoutParams(LayoutParams.MatchParent, LayoutParams.MatchParent);
                            imgView.LayoutParameters = lay;
                            thumbnailView.AddView2(imgView);
                        }

                        // When the receipt has stored thumbnail sizes, they replace the default 90
                        // x 128 dp size.
                        if (r.ImageHeightThumb > 0 && r.ImageWidthThumb > 0)
                        {
                            sub = new LinearLayout.LayoutParams(Tools.ConvertDpToPixel(r.ImageWidthThumb), Tools.ConvertDpToPixel(r.ImageHeightThumb));
                            sub.SetMargins(0, 0, dpRightPadding, 0);
                            thumbnailView.LayoutParameters = sub;
                        }


                        // Receipts with a positive TravelID keep their static asset image. All
                        // others show a spinner and load their thumbnail image or route.
                        if (!(r.TravelID.HasValue && r.TravelID.Value > 0))
                        {
                            var loading = new Loading(context);

                            lay = new RelativeLayout.LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);
                            lay.AddRule(LayoutRules.CenterInParent);
                            loading.LayoutParameters = lay;
                            thumbnailView.AddView2(loading);
                            loading.Show();

                            // Posted to the view's queue so the load starts after this pass of the
                            // rebuild; the lambdas capture this iteration's r, imgView and
                            // thumbnailView.
                            imgView.Post(delegate
                            {
                                Image.FromUrl(r,Image.Scale.Thumbnail, (img, route, changed) =>
                                {
                                    // A bitmap goes into the image view through Glide; a route
                                    // instead gets a small map view laid over the thumbnail.
                                    if (img != null)
                                    {
                                        Glide.With(imgView).Load(img).Into(imgView);
                                    }
                                    else if (route != null)
                                    {
                                        // Clipping is turned back on for this one thumbnail so the
                                        // map, pushed 30 dp past the bottom, is cut to the
                                        // thumbnail's bounds.
                                        thumbnailView.SetClipChildren(true);                                        
                                        var mapView = new MapViewGoogle(context, GoogleMapHelper.NewOptions(route, dp90, Tools.ConvertDpToPixel(142), true));
                                        lay = new RelativeLayout.LayoutParams(LayoutParams.MatchParent, LayoutParams.MatchParent);
                                        lay.AddRule(LayoutRules.AlignParentTop);
                                        lay.SetMargins(0, 0, 0, -Tools.ConvertDpToPixel(30)); 
                                        mapView.LayoutParameters = lay;
                                        thumbnailView.AddView2(mapView);
                                        mapView.ShowRoute(route, null, 0);
                                    }
                                    // The delete icon is only added in the success callback.
                                    // Failed loads, travel receipts and status 1, 2 or 4 receipts
                                    // therefore show no delete button.
                                    if (opType != WalletActionType.None)
                                    {

                                        thumbnailView.AddView(btnDel);
                                        btnDel.Click += (s, e) => DeleteReceipt(r);

                                    }
                                    loading.Hide();
                                    thumbnailView.RemoveView(loading);
                                }, () => { loading.Hide(); thumbnailView.RemoveView(loading); });
                            });
                        }
                    }

                    // Inserting at index i keeps the thumbnails in list order and ahead of the
                    // buttons, which the removal at the top of this method relies on.
                    linear.AddView(thumbnailView, i);
                    // Opens the detail page with the whole list and the chosen ID. Its result
                    // returns through the REQUEST_ReceiptDetailPage branch of OnActivityResult.
                    thumbnailView.Click += (s, e) =>
{
    var intent = new Intent(context, typeof(ReceiptDetailPage));
    intent.PutExtra(CommonActivity.KEY_OpType, (int)opType);
    intent.PutStringArrayListExtra(CommonActivity.KEY_ReceiptList, receipts?.Select(f => JsonConvert.SerializeObject(f)).ToList());
    intent.PutExtra(CommonActivity.KEY_SelectedID, r.ID);
    MainApplication.CurrenyActivity.StartActivityForResult(intent, CommonActivity.REQUEST_ReceiptDetailPage);
};

                    // Counts unsaved receipts that have no temp path and are not routes, such as
                    // the camera placeholders, as still waiting.
                    if (r.UnSaved && string.IsNullOrEmpty(r.ImageTempPath) && !r.IsRoute)
                    {
                        _ReceiptWaitCnt++;
                    }
                }
            }
            if (opType != WalletActionType.None)
            {
                // For example, a wallet count of 5 with two waiting camera receipts shows 3.
                BadgeLabel.Text = (Session.WalletCount - _ReceiptWaitCnt).ToString();
            }
        }

        /// <summary>
        /// Unsaved receipts are only dropped from the local list, matched by ID, with no server
        /// call. Saved ones are deleted on the server under their report; the callback's first
        /// value is the removed ID, and only then is the wallet count lowered and the list redrawn.
        /// </summary>
        private void DeleteReceipt(ReceiptEntity r)
        {
            if (r.UnSaved)
            {
                receipts = receipts.Where(w => w.ID != r.ID).ToList();
                ShowReceipts();
                delReceiptFromExpenseCallback?.Invoke(receipts);
            }
            else
            {
                var _controller = new ExpenseController();
                _controller.DelReceipts(r.ReportID.Value, r.ID.ToString(), l =>
                {
                    receipts = receipts.Where(w => w.ID != l[0]).ToList();
                    Session.WalletCountMinus(1);
                    ShowReceipts();
                    delReceiptFromExpenseCallback?.Invoke(receipts);
                }, new Loading(context));
            }
        }
    }
}
