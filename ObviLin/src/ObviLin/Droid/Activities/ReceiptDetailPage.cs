/*
 * Shows a swipeable, full-screen pager of receipts, which the launching Intent passes in as JSON
 * strings. A translucent panel at the bottom lists the current receipt's vendor, date, file name,
 * total and taxes, or the route details for drive receipts. A pop-up MenuList offers actions whose
 * visibility depends on the WalletActionType the caller passed and on the current receipt. Each
 * action calls a controller and, on success, edits receiptList in place, sets needUpdateParent and
 * often removes the page through RemoveImage. The idx field is the shared cursor: the page
 * callback and RemoveImage update it, and the actions and ShowInfoView read receiptList[idx].
 * Results go back to the caller through the two Finish overloads.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using AndroidX.ViewPager2.Widget;
using ObviLin.Droid.Controls;
using Newtonsoft.Json;
using SharedCode;
using SharedCode.Controller;
using SharedCode.Entity;
using SharedCode.WebService;
using System.Linq;
using System.Collections.Generic;
using System;

namespace ObviLin.Droid.Activities
{
    /// <summary>
    /// Locked to portrait and declared to handle screen size and orientation changes itself, so
    /// those changes do not recreate the activity and rerun OnCreate from the Intent.
    /// </summary>
    [Activity(Label = "@string/m_221", Theme = "@style/AppTheme", ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait)]
    class ReceiptDetailPage : CommonLinearLayoutActivity
    {
        /// <summary>
        /// Receipts shown by the pager, in page order. Actions change this list in place, and
        /// Finish(string) sends it back serialized.
        /// </summary>
        public List<ReceiptEntity> receiptList;
        /// <summary>
        /// Index of the current page in receiptList. ReceiptDetailPagerCallback and RemoveImage
        /// keep it in step with the pager.
        /// </summary>
        public int idx;
        public WalletActionType opType;
        /// <summary>
        /// Collects receipts detached from a report by the remove-from-expense action.
        /// </summary>
        private List<ReceiptEntity> receiptsDel = new List<ReceiptEntity>();
        public List<UserEntity> userAuthoringList;
        /// <summary>
        /// Wallet owner ID, which defaults to Session.UserID when the Intent has no value. It is
        /// also passed as the excluded ID when picking a transfer target.
        /// </summary>
        public long walletUserId;
        /// <summary>
        /// Receipt chosen at startup by KEY_SelectedID. It drives the initial button visibility,
        /// the options menu and the route editor, and only a route-editor result replaces it.
        /// </summary>
        private ReceiptEntity receipt;
        private WalletController walletController; 
        private MenuList menuList;
        private IMenuItem btnMenu;

        public ViewPager2 pager;
        public LinearLayout infoView;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // A missing extra reads as 0 and is cast to the enum as is.
            opType = (WalletActionType)Intent.GetIntExtra(KEY_OpType, 0);

            // Each list entry is one JSON-serialized entity. A missing extra leaves the list null,
            // which for the authoring users triggers a fetch further down.
            receiptList = Intent.GetStringArrayListExtra(KEY_ReceiptList)?.Select(s => JsonConvert.DeserializeObject<ReceiptEntity>(s)).ToList();
            userAuthoringList = Intent.GetStringArrayListExtra(KEY_UserAuthoringList)?.Select(s => JsonConvert.DeserializeObject<UserEntity>(s)).ToList();
            walletUserId = Intent.GetLongExtra(KEY_WalletUserID, Session.UserID);
            // The loop picks the receipt whose ID matches. With selectId 0 the first receipt
            // matches at once, so idx becomes 0. Example: IDs [5, 9, 12] with selectId 9 give idx
            // 1.
            var selectId = Intent.GetLongExtra(KEY_SelectedID, 0);
            for (var i = 0; i < receiptList.Count; i++)
            {
                if (receiptList[i].ID == selectId || selectId == 0)
                {
                    receipt = receiptList[i];
                    idx = i;
                    break;
                }
            }

            SupportActionBar.Title = Lang.Text(Resource.String.m_721);
            walletController = new WalletController();
            // The menu is anchored to the toolbar. Each AddButton returns a handle whose Hidden
            // flag the following block sets from opType.
            menuList = new MenuList(this, toolbar.Id, 200);
            rootLayout.AddView(menuList);
            var btnDelFromExpense = menuList.AddButton(this, "btnDelFromExpense", Resource.Drawable.remove, opType == WalletActionType.FromLinkedCashAdv ? Lang.Text(Resource.String.m_781) : Lang.Text(Resource.String.m_565), true);
            var btnAddToExpense = menuList.AddButton(this, "btnAddToExpense", Resource.Drawable.plus, opType == WalletActionType.FromNewCashAdv ? Lang.Text(Resource.String.m_776) : Lang.Text(Resource.String.m_661), true);
            var btnCreateExpense = menuList.AddButton(this, "btnCreateExpense", Resource.Drawable.plus, Lang.Text(Resource.String.m_688), true);
            menuList.AddSeparator(this);
            var btnDelete = menuList.AddButton(this, "btnDelete", Resource.Drawable.remove, Lang.Text(Resource.String.m_713), true);
            var btnReportError = menuList.AddButton(this, "btnReportError", Resource.Drawable.megaphone, Lang.Text(Resource.String.m_730), true);
            var btnRename = menuList.AddButton(this, "btnRename", Resource.Drawable.rename, Lang.Text(Resource.String.m_402), true);
            var btnTrashRestore = menuList.AddButton(this, "btnTrashRestore", Resource.Drawable.undo, Lang.Text(Resource.String.m_732), true);
            var btnReceiptTransfer = menuList.AddButton(this, "btnReceiptTransfer", Resource.Drawable.transfer, Lang.Text(Resource.String.m_805), true);
            var btnRotate = menuList.AddButton(this, "btnRotate", Resource.Drawable.rotate, Lang.Text(Resource.String.m_736), true);
            var btnEditRoute = menuList.AddButton(this, "btnEditRoute", Resource.Drawable.rename, Lang.Text(Resource.String.m_807), true);

            // Removing from a linked expense or cash advance is offered only when the receipt's
            // folder name starts with "Report".
            if (opType == WalletActionType.FromLinkedExpense || opType == WalletActionType.FromLinkedCashAdv)
            {
                btnDelFromExpense.Hidden = !receipt.FolderName.StartsWith("Report");
            }
            else
            {
                btnDelFromExpense.Hidden = true;
            }

            // Adding to an expense is offered only when no specific receipt was selected and the
            // folder name starts with "User". A null or empty folder name hides it.
            if ((opType == WalletActionType.FromLinkedExpense || opType == WalletActionType.FromLinkedCashAdv || opType == WalletActionType.FromNewExpense || opType == WalletActionType.FromNewCashAdv) && selectId == 0)
            {
                btnAddToExpense.Hidden = string.IsNullOrEmpty(receipt.FolderName) || !receipt.FolderName.StartsWith("User");
            }
            else
            {
                btnAddToExpense.Hidden = true;
            }

            btnCreateExpense.Hidden = opType != WalletActionType.FromWallet;
            btnDelete.Hidden = opType == WalletActionType.None || opType == WalletActionType.FromTrash || opType == WalletActionType.FromLinkedExpense || opType == WalletActionType.FromLinkedCashAdv;
            btnReportError.Hidden = (opType == WalletActionType.None || opType == WalletActionType.FromTrash || opType == WalletActionType.FromLinkedExpense || opType == WalletActionType.FromLinkedCashAdv || !Session.ImagingRecognitionEnabled);
            btnRename.Hidden = (opType == WalletActionType.None || opType == WalletActionType.FromTrash || opType == WalletActionType.FromLinkedExpense || opType == WalletActionType.FromLinkedCashAdv);
            btnRotate.Hidden = opType == WalletActionType.None || opType == WalletActionType.FromTrash;
            btnTrashRestore.Hidden = opType != WalletActionType.FromTrash;
            // Route editing needs a saved route receipt (positive ID) and is reachable only from a
            // linked expense or the wallet.
            btnEditRoute.Hidden = !receipt.IsRoute || receipt.ID <= 0 || (opType != WalletActionType.FromLinkedExpense && opType != WalletActionType.FromWallet);

            // The transfer button changes only once at least one authoring user is known. Without
            // a list from the caller, the list is fetched asynchronously and visibility is set in
            // the callback.
            if (userAuthoringList == null)
            {
                var uc = new UserController();
                uc.GetAuthoringUser(ItemTypeEnum.File, walletUserId, (userList) =>
                {
                    userAuthoringList = userList;
                    if (userAuthoringList.Count > 0)
                    {
                        btnReceiptTransfer.Hidden = (opType == WalletActionType.None || opType == WalletActionType.FromTrash || opType == WalletActionType.FromLinkedExpense || opType == WalletActionType.FromLinkedCashAdv);
                    }
                });
            }
            else if (userAuthoringList.Count > 0)
            {
                btnReceiptTransfer.Hidden = (opType == WalletActionType.None || opType == WalletActionType.FromTrash || opType == WalletActionType.FromLinkedExpense || opType == WalletActionType.FromLinkedCashAdv);
            }

            // Runs after the Hidden flags are set, so the separator reflects the visible buttons.
            menuList.RefreshSeparator();

            // Unsaved receipts are dropped locally. Saved ones are first removed from their report
            // on the server, then marked UnSaved and handled the same way.
            btnDelFromExpense.ClickAction(() => {
                var r = receiptList[idx];
                if (r.UnSaved)
                {
                    receiptsDel.Add(r);
                    RemoveImage(idx);
                }
                else
                {
                    var expenseController = new ExpenseController();
                    expenseController.DelReceipts((long)r.ReportID, r.ID.ToString(), (list) => {
                        r.UnSaved = true;
                        receiptsDel.Add(r);
                        RemoveImage(idx);
                    }, new Loading(this));
                }
            });

            btnCreateExpense.ClickAction(() => {
                // A positive report ID from the picker creates an expense for the current receipt,
                // removes it from this pager, and opens EditExpensePage with the report, expense
                // and receipt as JSON.
                SelectReport(0, Session.ViewingWalletOfUserID, Lang.Text(Resource.String.m_746), (reportId) => {
                    if (reportId > 0)
                    {
                        // Captured before RemoveImage removes the entry and moves idx, so the
                        // lines after it still refer to this receipt.
                        var receipt = receiptList[idx];
                        walletController.CreateExpenseSelectReport(Session.ViewingWalletOfUserID, receipt.ID, reportId, (expense, report) => {
                            menuList.HideMenu();
                            needUpdateParent = true;
                            RemoveImage(idx);
                            receipt.ReportID = report.ID;
                            var i = new Intent(this, typeof(EditExpensePage));
                            i.PutExtra(KEY_Report, JsonConvert.SerializeObject(report));
                            i.PutExtra(KEY_Expense, JsonConvert.SerializeObject(expense));
                            i.PutStringArrayListExtra(KEY_ReceiptList, new List<string>() { JsonConvert.SerializeObject(receipt) });
                            StartActivityForResult(i, REQUEST_EditExpensePage);
                        }, () => { 
                        }, new Loading(this));
                    }
                });
            });

            btnAddToExpense.ClickAction(() => {
                // Ends through Finish(string) with the "AddToExpense" action, so the caller
                // receives the full list and the current receipt.
                Finish("AddToExpense");
            });

            btnDelete.ClickAction(() => {
                // The page is removed only when the result list has exactly one entry. Any other
                // count just hides the menu.
                walletController.DeleteReceipt(receiptList[idx].ID.ToString(), list => {
                    menuList.HideMenu();
                    if (list.Count == 1)
                    {
                        needUpdateParent = true;
                        RemoveImage(idx);
                    }
                }, null, new Loading(this));
            });

            btnReportError.ClickAction(() => {
                // Each field the controller reports as incorrect is cleared locally: date and
                // vendor to null, total to zero. The reread flags are reset, and ShowInfoView
                // rebuilds the panel without the cleared rows.
                walletController.RereadReceipt(receiptList[idx], (id, incorrectDateIncurred, incorrectVendor, incorrectTotal) =>
                {
                    if (incorrectDateIncurred) receiptList[idx].DateIncurred = null;
                    if (incorrectVendor) receiptList[idx].Vendor = null;
                    if (incorrectTotal) receiptList[idx].Total = 0m;
                    receiptList[idx].ShowVerifyMatch = false;
                    receiptList[idx].MetadataRereadProcessed = false;
                    ShowInfoView();
                    needUpdateParent = true;
                    menuList.HideMenu();
                }, null, new Loading(this));
            });

            btnRename.ClickAction(() => {
                // The controller returns the new file name, which is stored locally and shown in
                // the rebuilt panel.
                walletController.RenameReceipt(receiptList[idx].ID, receiptList[idx].Filename, (fn) => {
                    menuList.HideMenu();
                    receiptList[idx].Filename = fn;
                    ShowInfoView();
                    needUpdateParent = true;
                    menuList.HideMenu();
                }, null, new Loading(this));
            });

            btnTrashRestore.ClickAction(() => {
                // A restored receipt leaves the trash view, so its page is removed.
                walletController.RestoreReceipt(receiptList[idx].ID.ToString(), list => {
                    menuList.HideMenu();
                    needUpdateParent = true;
                    RemoveImage(idx);
                }, null, new Loading(this));
            });

            btnReceiptTransfer.ClickAction(() => {
                // The chosen user comes back in OnActivityResult, which performs the move to that
                // user's wallet.
                var i = new Intent(this, typeof(SelectAuthoringUserPage));
                i.PutExtra(KEY_ExculdedID, walletUserId);
                StartActivityForResult(i, REQUEST_SelectAuthoringUserPage);
                menuList.HideMenu();
            });

            btnRotate.ClickAction(() => {
                // The rotated receipt returned by the controller replaces the list entry, and the
                // adapter reloads that ID so the new image shows.
                walletController.RotateReceipt(receiptList[idx], r => {
                    needUpdateParent = true;
                    receiptList[idx] = r;
                    ((ReceiptDetailPagerAdapter)pager.Adapter).ReloadItem(r.ID);
                }, null, new Loading(this));
            });

            btnEditRoute.ClickAction(() => {
                // Works on the receipt field; when it has no route object, nothing opens.
                // KEY_ReturnWithoutSaving is true only when the page was opened from a linked
                // expense.
                if (receipt.route != null)
                {
                    var i = new Intent(this, typeof(EditDrivePage));
                    i.PutExtra(KEY_Receipt, JsonConvert.SerializeObject(receipt));
                    i.PutExtra(KEY_ReturnWithoutSaving, opType == WalletActionType.FromLinkedExpense);
                    StartActivityForResult(i, REQUEST_EditDrivePage);
                    menuList.HideMenu();
                }
                menuList.HideMenu();
            });

            // The pager fills the space between the toolbar and the bottom of the root layout.
            pager = new ViewPager2(this);
            pager.Id = View.GenerateViewId();
            var rpLp = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.WrapContent);
            rpLp.AddRule(LayoutRules.Below, toolbar.Id);
            rpLp.AddRule(LayoutRules.AlignParentBottom);
            pager.LayoutParameters = rpLp;
            // ShowInfoView is handed to the adapter as a callback.
            pager.Adapter = new ReceiptDetailPagerAdapter(this, receiptList, ShowInfoView);
            pager.SetPageTransformer(new ZoomOutPageTransformer());
            rootLayout.AddView(pager);

            // Added after the pager, so the RelativeLayout draws it on top, overlaying the bottom
            // of the image with a black panel at 0.8 alpha.
            infoView = new LinearLayout(this);
            rpLp = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.WrapContent);
            rpLp.AddRule(LayoutRules.AlignParentBottom);
            infoView.LayoutParameters = rpLp;
            infoView.Orientation = Orientation.Vertical;
            infoView.SetBackgroundColor(Colour.Black.Alpha(0.8f).AndroidColor);
            var px = Tools.ConvertDpToPixel(10);
            infoView.SetPadding(px, px, px, px);
            rootLayout.AddView(infoView);

            // Jumps to the selected receipt without animation, then fills the panel for it.
            pager.RegisterOnPageChangeCallback(new ReceiptDetailPagerCallback(this));
            pager.SetCurrentItem(idx, false);
            ShowInfoView();
        }

        protected override void OnResume() {
            base.OnResume();
        }

        public override bool OnCreateOptionsMenu(IMenu menu) {

            base.OnCreateOptionsMenu(menu);

            // The ellipsis button that toggles the action menu appears only for a known operation
            // type and a saved receipt (ID above zero). Otherwise btnMenu stays null and
            // OnOptionsItemSelected matches nothing.
            if (opType != WalletActionType.None)
            {
                if (receipt?.ID > 0)
                {
                    btnMenu = menu.Add(0, View.GenerateViewId(), 1, Resource.String.m_710);
                    btnMenu.SetIcon(Resource.Drawable.ellipsis);
                    btnMenu.SetShowAsAction(ShowAsAction.Always);
                }
            }

            return true;
        }

        public override bool OnOptionsItemSelected(IMenuItem item) {
            if (item.ItemId == btnMenu?.ItemId)
            {
                menuList.ToggleMenu();
            }

            return base.OnOptionsItemSelected(item);
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            // The transfer target comes back as JSON. Once MoveToWallet reports success, the
            // receipt has left this wallet and its page is removed.
            if (requestCode == REQUEST_SelectAuthoringUserPage && resultCode == Result.Ok && data != null)
            {
                var u = JsonConvert.DeserializeObject<UserEntity>(data.GetStringExtra(KEY_User));
                var rId = receiptList[idx].ID.ToString();

                walletController.MoveToWallet(rId, u, (b) =>
                {
                    if (b)
                    {
                        menuList.HideMenu();
                        needUpdateParent = true;
                        RemoveImage(idx);
                    }
                }, null, new Loading(this));
            }
            else if (requestCode == REQUEST_EditDrivePage && resultCode == Result.Ok && data != null)
            {
                // The route editor may return without changes; only when it asks for an update is
                // the receipt replaced.
                var update = data.GetBooleanExtra(KEY_NeedUpdateParent, false);
                if (update)
                {
                    receipt = JsonConvert.DeserializeObject<ReceiptEntity>(data.GetStringExtra(KEY_Receipt));
                    // From the wallet, the edited receipt is reloaded into the pager and the page
                    // stays open. From a linked expense, the list entry is swapped and the
                    // activity ends with "EditRoute" so the caller gets the edited list.
                    if (opType == WalletActionType.FromWallet)
                    {
                        ((ReceiptDetailPagerAdapter)pager.Adapter).ReloadItem(receipt, idx);
                        ShowInfoView();
                        needUpdateParent = true;
                    }
                    else if (opType == WalletActionType.FromLinkedExpense)
                    {
                        receiptList.RemoveAt(idx);
                        receiptList.Insert(idx, receipt);
                        needUpdateParent = true;
                        Finish("EditRoute");
                    }
                }
            }
            base.OnActivityResult(requestCode, resultCode, data);
        }

        public void Finish(string action)
        {
            // Always reports Result.Ok with the whole list, the current receipt and the action
            // name. It calls base.Finish directly, bypassing the override below, and
            // receiptList[idx] must exist when it runs.
            var result = new Intent();
            result.PutExtra(KEY_NeedUpdateParent, needUpdateParent);
            result.PutStringArrayListExtra(KEY_ReceiptList, receiptList.Select(s => JsonConvert.SerializeObject(s)).ToList());
            result.PutExtra(KEY_Receipt, JsonConvert.SerializeObject(receiptList[idx]));
            result.PutExtra(KEY_Action, action);
            SetResult(Result.Ok, result);
            base.Finish();
        }

        public override void Finish()
        {
            // Sets a result only when something changed; otherwise the result the activity already
            // holds is left as is.
            if (needUpdateParent)
            {
                var result = new Intent();
                result.PutExtra(KEY_NeedUpdateParent, needUpdateParent);
                SetResult(Result.Ok, result);
            }
            base.Finish();
        }

        private void RemoveImage(int i)
        {
            // Example: with three receipts and idx 2, removing it leaves two receipts and idx 1.
            // Removing idx 0 gives -1, which is clamped to 0. Each removal also lowers the session
            // wallet count by one, and an empty list ends the activity.
            if (receiptList[i] != null)
            {
                var id = receiptList[i].ID;
                receiptList.RemoveAt(i);
                ((ReceiptDetailPagerAdapter)pager.Adapter).ReloadItem(id);
                Session.WalletCountMinus(1);
                idx = i - 1;
                if (idx < 0) idx = 0;
                if (receiptList.Count == 0)
                {
                    Finish();
                }
                else
                {
                    pager.SetCurrentItem(idx, true);
                    ShowInfoView();
                    RefreshMenuList();
                }
            }
        }

        public void ShowInfoView()
        {
            // The panel is rebuilt from scratch on every call.
            infoView.RemoveAllViews();

            if (receiptList.Count == 0)
            {
                return;
            }

            var r = receiptList[idx];
            var px = Tools.ConvertDpToPixel(4);

            // Route receipts show waypoints, date and distance. Rotation is hidden for them
            // whether or not route data is present.
            if (r.IsRoute)
            {
                if (r.route != null)
                {
                    var tv7 = new TextView(this);
                    tv7.SetTextSize(ComplexUnitType.Dip, 13);
                    tv7.SetTextColor(Color.White);
                    tv7.SetPadding(0, px, 0, px);
                    tv7.Text = r.route.GetWaypointString();
                    infoView.AddView(tv7);

                    if (r.DateIncurred.HasValue)
                    {
                        var tv1 = new TextView(this);
                        tv1.SetTextSize(ComplexUnitType.Dip, 13);
                        tv1.SetTextColor(Colour.C_ACACAC.AndroidColor);
                        tv1.SetPadding(0, px, 0, px);
                        tv1.Text = Lang.Date(r.DateIncurred);
                        infoView.AddView(tv1);
                    }

                    if (r.route.Distance > 0)
                    {
                        var tv6 = new TextView(this);
                        tv6.SetTextSize(ComplexUnitType.Dip, 13);
                        tv6.SetTextColor(Color.White);
                        tv6.SetPadding(0, px, 0, px);
                        var unitStr = Lang.DistanceUnits(r.route.Units);
                        // Distance uses the format "0.#", so 12.34 shows as 12.3 and 12.0 as 12.
                        tv6.Text = Lang.Text(Resource.String.m_812) + ": " + r.route.Distance.ToString("0.#") + " " + unitStr;
                        infoView.AddView(tv6);
                    }

                    infoView.Animate().Alpha(1).SetDuration(300).Start();
                }

                menuList.GetBtn("btnRotate").Hidden = true;
            }
            else
            {
                // Receipts with a positive TravelID get no info rows and an invisible panel, and
                // rotation is hidden.
                if (r.TravelID != null && r.TravelID > 0)
                {
                    menuList.GetBtn("btnRotate").Hidden = true;
                    infoView.Alpha = 0;
                }
                else
                {
                    if (!string.IsNullOrEmpty(r.Vendor))
                    {
                        var tv1 = new TextView(this);
                        tv1.SetTextSize(ComplexUnitType.Dip, 13);
                        tv1.SetTextColor(Color.White);
                        tv1.SetPadding(0, px, 0, px);
                        tv1.Text = r.Vendor;
                        infoView.AddView(tv1);
                    }

                    if (r.DateIncurred.HasValue)
                    {
                        var tv1 = new TextView(this);
                        tv1.SetTextSize(ComplexUnitType.Dip, 13);
                        tv1.SetTextColor(Colour.C_ACACAC.AndroidColor);
                        tv1.SetPadding(0, px, 0, px);
                        tv1.Text = Lang.Date(r.DateIncurred);
                        infoView.AddView(tv1);
                    }

                    if (!string.IsNullOrEmpty(r.Filename))
                    {
                        var fn = r.Filename;
                        // Strips a matching extension: Filename "lunch.jpg" with Extension "jpg"
                        // shows "lunch", and a name without that ending is shown unchanged.
                        if (!string.IsNullOrEmpty(r.Extension) && fn.EndsWith("." + r.Extension)) fn = fn.Substring(0, fn.LastIndexOf("."));
                        var tv2 = new TextView(this);
                        tv2.SetTextSize(ComplexUnitType.Dip, 13);
                        tv2.SetTextColor(Colour.C_ACACAC.AndroidColor);
                        tv2.SetPadding(0, px, 0, px);
                        tv2.Text = fn;
                        infoView.AddView(tv2);
                    }

                    // A negative total still adds a row, but with empty text.
                    if (r.Total != 0)
                    {
                        var tv3 = new TextView(this);
                        tv3.SetTextSize(ComplexUnitType.Dip, 13);
                        tv3.SetTextColor(Color.White);
                        tv3.SetPadding(0, px, 0, px);
                        tv3.Text = r.Total > 0 ? Lang.Text(Resource.String.m_758) + ": " + r.Total.ToFixed(2) : "";
                        infoView.AddView(tv3);
                    }

                    // Joins the positive tax values with a comma. Tax1 alone gives its text plus
                    // ", ", and the trim below removes the trailing separator. Tax2 alone gives
                    // just its text, and neither gives "", so no row is added.
                    var t = (r.Tax1 > 0 ? r.Tax1.ToFixed(2) : "");
                    t += ((t == "" ? "" : ", ") + (r.Tax2 > 0 ? r.Tax2.ToFixed(2) : ""));
                    t = t.EndsWith(", ") ? t.Substring(0, t.Length - 2) : t;
                    if (t != "")
                    {
                        var tv4 = new TextView(this);
                        tv4.SetTextSize(ComplexUnitType.Dip, 13);
                        tv4.SetTextColor(Color.White);
                        tv4.SetPadding(0, px, 0, px);
                        tv4.Text = t == "" ? "" : Lang.Text(Resource.String.m_729) + ": " + t;
                        infoView.AddView(tv4);
                    }

                    // Rotation visibility is set again here because a route or travel page may
                    // have hidden it.
                    menuList.GetBtn("btnRotate").Hidden = opType == WalletActionType.None || opType == WalletActionType.FromTrash;
                    // Fades the panel back in after the fade-out ReceiptDetailPagerCallback starts
                    // on drag.
                    infoView.Animate().Alpha(1).SetDuration(300).Start();
                }
            }

            // Report-error is shown only when metadata was requested and then processed or
            // returned an error, and no reread is recorded. That means MetadataRereadProcessed is
            // unset, or false with MetadataRereadRequested unset. This replaces the opType-based
            // visibility set in OnCreate.
            var b = false;
            if (r.MetadataRequested.HasValue)
            {
                if ((r.MetadataProcessed.HasValue && r.MetadataProcessed.Value) || !string.IsNullOrEmpty(r.MetadataError))
                {
                    if (!r.MetadataRereadProcessed.HasValue || (r.MetadataRereadProcessed.HasValue && !r.MetadataRereadProcessed.Value && !r.MetadataRereadRequested.HasValue))
                    {
                        b = true;
                    }
                }
            }
            menuList.GetBtn("btnReportError").Hidden = !b;

            menuList.RefreshSeparator();
        }
    }

    /// <summary>
    /// Keeps the host page's idx in step with the pager and hides the info panel while the user
    /// swipes.
    /// </summary>
    class ReceiptDetailPagerCallback : ViewPager2.OnPageChangeCallback
    {
        ReceiptDetailPage page;

        public ReceiptDetailPagerCallback(ReceiptDetailPage page)
        {
            this.page = page;
        }

        public override void OnPageSelected(int position)
        {
            base.OnPageSelected(position);
            // Updates the shared cursor so menu actions target the newly shown receipt.
            page.idx = position;
            page.RefreshMenuList();
            page.pager.UserInputEnabled = true;
        }

        public override void OnPageScrollStateChanged(int state)
        {
            base.OnPageScrollStateChanged(state);
            // Dragging fades the panel out; once scrolling settles it is rebuilt for the current
            // idx and faded back in.
            if (state == ViewPager2.ScrollStateDragging)
            {
                page.infoView.Animate().Alpha(0).SetDuration(300).Start();
            }
            else if (state == ViewPager2.ScrollStateIdle)
            {
                page.ShowInfoView();
                page.RefreshMenuList();
            }
        }
    }
}  
