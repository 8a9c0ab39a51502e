/*
 * Shows the receipts of one user's wallet, or of that wallet's trash when started with the trash
 * flag, as a detail list or an icon grid. Users can sort, filter, select and act on them. OnCreate
 * reads the intent extras, builds the header labels and the slide-down menu, and calls
 * PopulateView. PopulateView loads the authoring users, then the receipts through the wallet
 * controller, sorts them and builds the adapter for the current view type. The receipt list and
 * that adapter's selected IDs are the state that every menu action reads. Child pages report back
 * through OnActivityResult, and most results end in RefreshPage, which clears the selection and
 * reloads. Finish passes needUpdateParent back so the calling page knows whether to reload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AndroidX.RecyclerView.Widget;
using Android.Graphics;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;
using Android.App;
using Android.Content;
using Newtonsoft.Json;

using Google.Android.Material.FloatingActionButton;
using ObviLin.Droid.Controls;
using Xamarin.Essentials;
using SharedCode;

namespace ObviLin.Droid.Activities
{
    /// <summary>
    /// The activity is locked to portrait and declares that it handles screen size and orientation
    /// changes itself, so those changes do not recreate it and the loaded list survives them.
    /// </summary>
    [Activity(
        Label = "@string/m_410",
        Theme = "@style/AppTheme",
        ConfigurationChanges = Android.Content.PM.ConfigChanges.ScreenSize | Android.Content.PM.ConfigChanges.Orientation,
        ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait
    )]
    internal class ReceiptWalletPage : RecyclerViewActivity
    {
        /// <summary>
        /// True when this instance lists the trash. It is copied from the intent in OnCreate, and
        /// the menu, title, empty-state message and opened pages all branch on it.
        /// </summary>
        public bool isTrashMode = false;
        /// <summary>
        /// Says which page opened the wallet. It decides which menu buttons can appear and whether
        /// a tap returns receipts to the caller.
        /// </summary>
        public SharedCode.Controller.WalletActionType opType = SharedCode.Controller.WalletActionType.FromWallet;
        /// <summary>
        /// 0 means not yet chosen, 1 is the detail list and 2 is the icon grid. Every method that
        /// touches an adapter picks detailAdapter or iconAdapter from this value.
        /// </summary>
        public int currentViewType = 0;
        /// <summary>
        /// Receipts that the caller does not want offered again. Their IDs are filtered out of each
        /// loaded wallet list.
        /// </summary>
        public List<SharedCode.Entity.ReceiptEntity> exculdedList = null;
        /// <summary>
        /// Fetched once in PopulateView and then kept. A non-null list is never fetched again, even
        /// on a refresh.
        /// </summary>
        public List<SharedCode.Entity.UserEntity> userAuthoringList = null;

        /// <summary>
        /// The loaded receipts after exclusion and sorting. The adapters are built over this list,
        /// and selected IDs are resolved against it.
        /// </summary>
        private List<SharedCode.Entity.ReceiptEntity> receiptList = null;
        /// <summary>
        /// Match results from the verify-match check. While it is null, each PopulateDetailView or
        /// PopulateIconView call rebuilds the adapter.
        /// </summary>
        private List<SharedCode.Entity.VerifyDataEntity> verifyData = null;

        private SharedCode.Controller.WalletController walletController = null;
        private SharedCode.Controller.VerifyMatchController verifyMatchController = null;
        private SharedCode.Controller.UserController userController = null;

        MenuList menuList;
        TextView lblTrashNotice;
        IMenuItem btnAdd, btnMenu;
        MenuButton btnAddReceipt;
        ReceiptWalletDetailAdapter detailAdapter;
        ItemTouchHelper itemTouchHelper;
        ReceiptWalletIconAdapter iconAdapter;
        ViewingOfLabel lblViewingOf;
        VerifyMatchLabel lblVerifyMatch;

        /// <summary>
        /// Set when opened from a new or linked expense or cash advance. In this mode a row tap
        /// selects that receipt and finishes, and the viewing-of label and match check are skipped.
        /// </summary>
        public bool isAddToExpense = false;

        public ReceiptWalletPage() : base(false) { }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // A missing extra reads as false, so a plain launch shows the live wallet.
            var isTrashMode = Intent.GetBooleanExtra(KEY_IsTrashMode, false);
            this.isTrashMode = isTrashMode;

            // A missing op-type extra falls back to the enum value 5.
            opType = (SharedCode.Controller.WalletActionType)Intent.GetIntExtra(KEY_OpType, 5);
            // Each string in the list is one JSON-serialized receipt. A missing extra leaves the
            // list null, and then no receipts are excluded.
            exculdedList = Intent.GetStringArrayListExtra(KEY_ExculdedList)?.Select(s => JsonConvert.DeserializeObject<SharedCode.Entity.ReceiptEntity>(s)).ToList();
            RefreshTitle(false);

            walletController = new SharedCode.Controller.WalletController();
            verifyMatchController = new SharedCode.Controller.VerifyMatchController();
            userController = new SharedCode.Controller.UserController();

            // Only these four callers put the page in add-to-expense mode. FromWallet and trash
            // launches keep normal row taps that open the detail page.
            if (opType == SharedCode.Controller.WalletActionType.FromNewExpense            //from Expense
                || opType == SharedCode.Controller.WalletActionType.FromNewCashAdv          //from Expense
                || opType == SharedCode.Controller.WalletActionType.FromLinkedExpense      //from Expense view or edit page
                || opType == SharedCode.Controller.WalletActionType.FromLinkedCashAdv)     //from Expense view or edit page
            {
                isAddToExpense = true;
            }

            base.FilterOn = true;

            // Tapping the label opens the user picker with the current wallet owner preselected.
            // Its result arrives under REQUEST_SelectAuthoringUserPage2 and switches the wallet
            // being viewed.
            lblViewingOf = new ViewingOfLabel(this, () =>
            {
                Intent intent = new Intent(this, typeof(SelectAuthoringUserPage));
                intent.PutExtra(KEY_SelectedID, SharedCode.Session.ViewingWalletOfUserID);
                this.StartActivityForResult(intent, REQUEST_SelectAuthoringUserPage2);
                menuList.HideMenu();
            });

            // The views are stacked with relative-layout rules. The viewing-of label sits under
            // the toolbar, the trash notice or verify-match label sits under it, and the list
            // fills the rest down to the bottom.
            var param = new Android.Widget.RelativeLayout.LayoutParams(Android.Widget.RelativeLayout.LayoutParams.MatchParent, Android.Widget.RelativeLayout.LayoutParams.WrapContent);
            param.AddRule(Android.Widget.LayoutRules.Below, toolbar.Id);
            lblViewingOf.LayoutParameters = param;
            rootLayout.AddView(lblViewingOf);

            // The two modes get different banners. Trash mode shows a fixed notice. The live
            // wallet shows the verify-match label instead, so lblVerifyMatch is created only
            // outside trash mode.
            if (isTrashMode)
            {
                var px = SharedCode.Tools.ConvertDpToPixel(10);
                lblTrashNotice = new TextView(this);
                lblTrashNotice.Id = Android.Views.View.GenerateViewId();
                lblTrashNotice.SetBackgroundColor(SharedCode.Colour.C_FEDB72.AndroidColor);
                lblTrashNotice.SetTextColor(SharedCode.Colour.C_2B2B2B.AndroidColor);
                lblTrashNotice.SetTextSize(Android.Util.ComplexUnitType.Sp, 14);
                lblTrashNotice.SetText(Resource.String.m_499);
                lblTrashNotice.SetPadding(px, px, px, px);
                param = new Android.Widget.RelativeLayout.LayoutParams(Android.Widget.RelativeLayout.LayoutParams.MatchParent, Android.Widget.RelativeLayout.LayoutParams.WrapContent);
                param.AddRule(Android.Widget.LayoutRules.Below, lblViewingOf.Id);
                lblTrashNotice.LayoutParameters = param;
                rootLayout.AddView(lblTrashNotice);

                param = new Android.Widget.RelativeLayout.LayoutParams(Android.Widget.RelativeLayout.LayoutParams.MatchParent, Android.Widget.RelativeLayout.LayoutParams.WrapContent);
                param.AddRule(Android.Widget.LayoutRules.Below, lblTrashNotice.Id);
                param.AddRule(Android.Widget.LayoutRules.AlignParentBottom);
                dataListView.LayoutParameters = param; 
            }
            else
            {
                lblVerifyMatch = new VerifyMatchLabel(this, () =>
                {
                    // The label's tap does nothing until a match check has returned at least one
                    // result. Otherwise it opens the verify page with the file IDs of every match.
                    if(verifyData?.Count > 0)
                    {
                        ShowVerifyMatchPage(verifyData.Select(v => v.FileID.Value).ToList());
                    }
                });
                param = new Android.Widget.RelativeLayout.LayoutParams(Android.Widget.RelativeLayout.LayoutParams.MatchParent, Android.Widget.RelativeLayout.LayoutParams.WrapContent);
                param.AddRule(Android.Widget.LayoutRules.Below, lblViewingOf.Id);
                lblVerifyMatch.LayoutParameters = param;
                rootLayout.AddView(lblVerifyMatch);

                param = new Android.Widget.RelativeLayout.LayoutParams(Android.Widget.RelativeLayout.LayoutParams.MatchParent, Android.Widget.RelativeLayout.LayoutParams.WrapContent);
                param.AddRule(Android.Widget.LayoutRules.Below, lblVerifyMatch.Id);
                param.AddRule(Android.Widget.LayoutRules.AlignParentBottom);
                dataListView.LayoutParameters = param;
            }

            // A value already set is kept. Otherwise image recognition enabled gives 1, the detail
            // list, and disabled gives 2, the grid.
            currentViewType = currentViewType == 0 ? (Session.ImagingRecognitionEnabled ? 1 : 2) : currentViewType;
            if (currentViewType == 2)
            {
                // The column count is the screen width divided by 156 and truncated. For example,
                // a width of 1080 gives 6.92, so the grid has 6 columns.
                int col = (int)(Tools.ScreenWidth / 156);
                GridLayoutManager layoutManager = new GridLayoutManager(this, col);
                dataListView.SetLayoutManager(layoutManager);

                // Only the decoration at index 0 is removed, so the grid cells are drawn without
                // it. Small padding then spaces them.
                if (dataListView.ItemDecorationCount > 0)
                {
                    dataListView.RemoveItemDecorationAt(0);
                }
                dataListView.SetPadding(Dp4, Dp4, Dp4, Dp4);
            }

            // PopulateView is async void. This call starts the load and returns at its first
            // await, and the code that follows the awaits runs later.
            PopulateView();

            //add menu
            menuList = new MenuList(this, toolbar.Id, 200);
            rootLayout.AddView(menuList as View);

            // The add-to-expense button takes one of two labels: cash-advance callers get one, and
            // every other caller gets the other.
            var menuBtnAddToExpense = menuList.AddButton(this, "btnAddToExpense", Resource.Drawable.receipt_wallet, (opType == SharedCode.Controller.WalletActionType.FromLinkedCashAdv
                                            || opType == SharedCode.Controller.WalletActionType.FromNewCashAdv ? SharedCode.Lang.Text(Resource.String.m_528) : SharedCode.Lang.Text(Resource.String.m_383)));
            
            var menuBtnCreateExpense = menuList.AddButton(this, "btnCreateExpense", Resource.Drawable.receipt_wallet, SharedCode.Lang.Text(Resource.String.m_375));

            btnAddReceipt = menuList.AddButton(this, "btnAddReceipt", Resource.Drawable.icon_add_circle, SharedCode.Lang.Text(Resource.String.m_381));

            var menuBtnDelete = menuList.AddButton(this, "btnDelete", Resource.Drawable.icon_trash, SharedCode.Lang.Text(Resource.String.m_389));
            var menuBtnRename = menuList.AddButton(this, "btnRename", Resource.Drawable.icon_rename, SharedCode.Lang.Text(Resource.String.m_402));
            var menuBtnReportError = menuList.AddButton(this, "btnReportError", Resource.Drawable.icon_code_report, SharedCode.Lang.Text(Resource.String.m_778));
            var menuBtnTrashRestore = menuList.AddButton(this, "btnTrashRestore", Resource.Drawable.icon_restore_from_trash, SharedCode.Lang.Text(Resource.String.m_779));
            var menuBtnReceiptTransfer = menuList.AddButton(this, "btnReceiptTransfer", Resource.Drawable.icon_receiptwallet, SharedCode.Lang.Text(Resource.String.m_805));
            menuList.AddSeparator(this);
            var menuBtnLinkEmail = menuList.AddButton(this, "btnLinkEmail", Resource.Drawable.icon_submission_link, SharedCode.Lang.Text(Resource.String.m_396));
            var menuBtnTrash = menuList.AddButton(this, "btnTrash", Resource.Drawable.icon_trash2, SharedCode.Lang.Text(Resource.String.m_508));              
            
            menuList.AddSeparator(this);
            // Each sortable field has a base button and Up and Down arrow buttons. Their keys must
            // be "btnSortBy" plus the ReceiptWalletSortBy member name, because SortBy builds the
            // keys from that name to show and hide them.
            var menuBtnSortBy = menuList.AddButton(this, "btnSortBy", Resource.Drawable.icon_sort_by, SharedCode.Lang.Text(Resource.String.m_514), false);
            var menuBtnSortByUploadDate = menuList.AddButton(this, "btnSortByUploadDate", 0, SharedCode.Lang.Text(Resource.String.m_515), false);
            var menuBtnSortByUploadDateUp = menuList.AddButton(this, "btnSortByUploadDateUp", Resource.Drawable.icon_arrow_up, SharedCode.Lang.Text(Resource.String.m_515), true, true);
            var menuBtnSortByUploadDateDown = menuList.AddButton(this, "btnSortByUploadDateDown", Resource.Drawable.icon_arrow_down, SharedCode.Lang.Text(Resource.String.m_515), true, true);
            var menuBtnSortByDateIncurred = menuList.AddButton(this, "btnSortByDateIncurred", 0, SharedCode.Lang.Text(Resource.String.m_159), false);
            var menuBtnSortByDateIncurredUp = menuList.AddButton(this, "btnSortByDateIncurredUp", Resource.Drawable.icon_arrow_up, SharedCode.Lang.Text(Resource.String.m_159), true, true);
            var menuBtnSortByDateIncurredDown = menuList.AddButton(this, "btnSortByDateIncurredDown", Resource.Drawable.icon_arrow_down, SharedCode.Lang.Text(Resource.String.m_159), true, true);
            var menuBtnSortByVendor = menuList.AddButton(this, "btnSortByVendor", 0, SharedCode.Lang.Text(Resource.String.m_509), false);
            var menuBtnSortByVendorUp = menuList.AddButton(this, "btnSortByVendorUp", Resource.Drawable.icon_arrow_up, SharedCode.Lang.Text(Resource.String.m_509), true, true);
            var menuBtnSortByVendorDown = menuList.AddButton(this, "btnSortByVendorDown", Resource.Drawable.icon_arrow_down, SharedCode.Lang.Text(Resource.String.m_509), true, true);
            var menuBtnSortByTotal = menuList.AddButton(this, "btnSortByTotal", 0, SharedCode.Lang.Text(Resource.String.m_502), false);
            var menuBtnSortByTotalUp = menuList.AddButton(this, "btnSortByTotalUp", Resource.Drawable.icon_arrow_up, SharedCode.Lang.Text(Resource.String.m_502), true, true);
            var menuBtnSortByTotalDown = menuList.AddButton(this, "btnSortByTotalDown", Resource.Drawable.icon_arrow_down, SharedCode.Lang.Text(Resource.String.m_502), true, true);
            var menuBtnSortByFileName = menuList.AddButton(this, "btnSortByFileName", 0, SharedCode.Lang.Text(Resource.String.m_516), false);
            var menuBtnSortByFileNameUp = menuList.AddButton(this, "btnSortByFileNameUp", Resource.Drawable.icon_arrow_up, SharedCode.Lang.Text(Resource.String.m_516), true, true);
            var menuBtnSortByFileNameDown = menuList.AddButton(this, "btnSortByFileNameDown", Resource.Drawable.icon_arrow_down, SharedCode.Lang.Text(Resource.String.m_516), true, true);
            menuList.AddSeparator(this);

            // The four select callbacks go to the adapter of the current view type. They read the
            // field when the menu fires, so each one reaches whichever adapter the last populate
            // built.
            if (currentViewType == 1)
            {

                menuList.InitSelectButton(this,
                () =>
                {
                    detailAdapter.ShowCheckBox();
                },
                () =>
                {
                    detailAdapter.HideCheckBox();
                },
                () =>
                {
                    detailAdapter.SelectAll();
                },
                () =>
                {
                    detailAdapter.UnselectAll();
                });

            }
            else
            {
                menuList.InitSelectButton(this,
                () =>
                {
                    iconAdapter.ShowCheckBox();
                },
                () =>
                {
                    iconAdapter.HideCheckBox();
                },
                () =>
                {
                    iconAdapter.SelectAll();
                },
                () =>
                {
                    iconAdapter.UnselectAll();
                });
            }

            menuBtnAddToExpense.ClickAction(() =>
            {
                // The receipts selected in the current adapter go back to the caller with the
                // action string, and this page closes.
                Finish("AddToExpense");
            });

            menuBtnCreateExpense.ClickAction(() =>
            {
                // The selected IDs feed CreateExpense, which asks for a report first.
                CreateExpense(GetSelectedIDList());
            });

            btnAddReceipt.ClickAction(() =>
            {
                Intent intent = new Intent(this, typeof(CameraPage));
                intent.PutExtra(KEY_UserID, Session.ViewingWalletOfUserID);
                // The camera page is told which wallet owner to add to. A non-empty ID in its
                // result triggers RefreshPage.
                this.StartActivityForResult(intent, REQUEST_CameraPage);
            });

            menuBtnDelete.ClickAction(() =>
            {
                // The selection goes to the controller as one comma-joined string, and a
                // successful delete reloads the page and clears the selection.
                walletController.DeleteReceipt(GetSelectedIDs(), (list) =>
                {
                    RefreshPage();
                }, null, new SharedCode.Loading(this));
            });

            menuBtnRename.ClickAction(() =>
            {
                // long.Parse only accepts a single ID. RefreshMenuList shows Rename only when
                // exactly one receipt is selected, so the joined string holds one number here.
                long fileId = long.Parse(GetSelectedIDs());
                string filename = receiptList.Where(w => w.ID == fileId).First().Filename;
                walletController.RenameReceipt(long.Parse(GetSelectedIDs()), filename, (s) =>
                {
                    // Clicking the select button in code ends select mode before the menu closes.
                    // The new name is then written into the local list and only that row is
                    // redrawn, with no reload.
                    menuList.btnSelect.ClickAction();
                    menuList.HideMenu();

                    receiptList.Where(w => w.ID == fileId).ToList().ForEach(r => r.Filename = s);

                    detailAdapter?.ReloadItem(fileId);
                    iconAdapter?.ReloadItem(fileId);

                }, null, new SharedCode.Loading(this));
            });

            menuBtnReportError.ClickAction(() =>
            {
                // Like Rename, this parses the one selected ID. The button is shown only for a
                // single selection.
                long fileId = long.Parse(GetSelectedIDs());
                var receipt = receiptList.Where(w => w.ID == fileId).First();
                walletController.RereadReceipt(receipt, (id, incorrectDateIncurred, incorrectVendor, incorrectTotal) =>
                {
                    // Each field reported wrong is cleared locally: the date and vendor become
                    // null and the total becomes zero. MetadataRereadProcessed becomes false
                    // rather than null, so RefreshMenuList no longer offers Report Error for that
                    // receipt.
                    receiptList.Where(w => w.ID == id).ToList().ForEach(r =>
                    {
                        if (incorrectDateIncurred) r.DateIncurred = null;
                        if (incorrectVendor) r.Vendor = null;
                        if (incorrectTotal) r.Total = decimal.Zero;

                        r.ShowVerifyMatch = false;
                        r.MetadataRereadProcessed = false;
                    });

                    detailAdapter?.ReloadItem(fileId);
                    iconAdapter?.ReloadItem(fileId);
                },
                null, 
                new SharedCode.Loading(this));
            });           

            menuBtnTrash.ClickAction(() =>
            {
                // The trash is another instance of this page in trash mode. If restores there set
                // needUpdateParent, its result under REQUEST_ReceiptWalletPage makes this page
                // reload.
                Intent intent = new Intent(this, typeof(ReceiptWalletPage));
                intent.PutExtra(KEY_IsTrashMode, true);
                this.StartActivityForResult(intent, REQUEST_ReceiptWalletPage);
                menuList.HideMenu();
            });

            menuBtnTrashRestore.ClickAction(() =>
            {
                // Restoring changes the live wallet, so needUpdateParent is set. It makes Finish
                // tell the wallet page that opened this trash page to reload.
                walletController.RestoreReceipt(GetSelectedIDs(), (list) =>
                {
                    RefreshPage();
                    needUpdateParent = true;
                }, null, new SharedCode.Loading(this));

            });

            menuBtnReceiptTransfer.ClickAction(() =>
            {
                Intent intent = new Intent(this, typeof(SelectAuthoringUserPage));
                // The current wallet owner is excluded from the picker, so receipts cannot be
                // moved to the wallet they are in. The chosen user arrives under
                // REQUEST_SelectAuthoringUserPage.
                intent.PutExtra(KEY_ExculdedID, Session.ViewingWalletOfUserID);
                this.StartActivityForResult(intent, REQUEST_SelectAuthoringUserPage);
                menuList.HideMenu();
            });

            menuBtnLinkEmail.ClickAction(() =>
            {
                Intent intent = new Intent(this, typeof(LinkEmailPage));
                StartActivity(intent);
            });

            // The base button and the Down arrow both sort with sign 1, and the Up arrow sorts
            // with sign -1. Because SortBy shows only the arrow for the other direction, tapping
            // the visible arrow flips the order.
            menuBtnSortByUploadDate.ClickAction(() => { SortBy(SharedCode.ReceiptWalletSortBy.UploadDate, 1); });
            menuBtnSortByUploadDateUp.ClickAction(() => { SortBy(SharedCode.ReceiptWalletSortBy.UploadDate, -1); });
            menuBtnSortByUploadDateDown.ClickAction(() => { SortBy(SharedCode.ReceiptWalletSortBy.UploadDate, 1); });

            menuBtnSortByDateIncurred.ClickAction(() => { SortBy(SharedCode.ReceiptWalletSortBy.DateIncurred, 1); });
            menuBtnSortByDateIncurredUp.ClickAction(() => { SortBy(SharedCode.ReceiptWalletSortBy.DateIncurred, -1); });
            menuBtnSortByDateIncurredDown.ClickAction(() => { SortBy(SharedCode.ReceiptWalletSortBy.DateIncurred, 1); });

            menuBtnSortByVendor.ClickAction(() => { SortBy(SharedCode.ReceiptWalletSortBy.Vendor, 1); });
            menuBtnSortByVendorUp.ClickAction(() => { SortBy(SharedCode.ReceiptWalletSortBy.Vendor, -1); });
            menuBtnSortByVendorDown.ClickAction(() => { SortBy(SharedCode.ReceiptWalletSortBy.Vendor, 1); });

            menuBtnSortByTotal.ClickAction(() => { SortBy(SharedCode.ReceiptWalletSortBy.Total, 1); });
            menuBtnSortByTotalUp.ClickAction(() => { SortBy(SharedCode.ReceiptWalletSortBy.Total, -1); });
            menuBtnSortByTotalDown.ClickAction(() => { SortBy(SharedCode.ReceiptWalletSortBy.Total, 1); });

            menuBtnSortByFileName.ClickAction(() => { SortBy(SharedCode.ReceiptWalletSortBy.FileName, 1); });
            menuBtnSortByFileNameUp.ClickAction(() => { SortBy(SharedCode.ReceiptWalletSortBy.FileName, -1); });
            menuBtnSortByFileNameDown.ClickAction(() => { SortBy(SharedCode.ReceiptWalletSortBy.FileName, 1); });

        }

        /// <summary>
        /// Sorts the current adapter's list in place, or receiptList when no adapter exists yet, as
        /// it is during a load. Then the sort menu is reset so that only the chosen field shows an
        /// arrow. menuList must already exist when this runs.
        /// </summary>
        public void SortBy(SharedCode.ReceiptWalletSortBy sortBy, int sign)
        {
            if (currentViewType == 1)
            {
                walletController.SortReceipt(detailAdapter?.dataList ?? receiptList, sortBy, sign);
                detailAdapter?.NotifyDataSetChanged();
            }
            else
            {
                walletController.SortReceipt(iconAdapter?.dataList ?? receiptList, sortBy, sign);
                iconAdapter?.NotifyDataSetChanged();
            }

            // The base buttons are reset first. Without image recognition, the date-incurred,
            // vendor and total fields are hidden, and the others are shown. The header button
            // "btnSortBy" itself is left alone.
            var sortByBtns1 = menuList.menuBtns.Where(w => w.Key.StartsWith("btnSortBy") && w.Key != "btnSortBy" && !w.Key.EndsWith("Up") && !w.Key.EndsWith("Down"));
            foreach (var sortByBtn in sortByBtns1)
            {
                if (!Session.ImagingRecognitionEnabled && (sortByBtn.Key == "btnSortByDateIncurred" || sortByBtn.Key == "btnSortByVendor" || sortByBtn.Key == "btnSortByTotal"))
                {
                    sortByBtn.Value.Hidden = true;
                }
                else
                {
                    sortByBtn.Value.Hidden = false;
                }
            }


            // All arrow buttons are hidden before the chosen field's arrow is shown again below.
            var sortByBtns2 = menuList.menuBtns.Where(w => w.Key.StartsWith("btnSortBy") && (w.Key.EndsWith("Up") || w.Key.EndsWith("Down")));
            foreach (var sortByBtn in sortByBtns2)
            {
                sortByBtn.Value.Hidden = true;
            }

            // The key comes from the enum name. For example, Vendor with sign 1 hides
            // "btnSortByVendor", shows "btnSortByVendorUp" and hides "btnSortByVendorDown". Sign
            // -1 shows Down instead.
            var btnKey = "btnSortBy" + Enum.GetName(typeof(SharedCode.ReceiptWalletSortBy), sortBy);
            menuList.GetBtn(btnKey).Hidden = true;
            menuList.GetBtn(btnKey + "Up").Hidden = sign < 0;
            menuList.GetBtn(btnKey + "Down").Hidden = sign > 0;
        }
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            base.OnCreateOptionsMenu(menu);

            // The add icon is left out in trash mode, so btnAdd stays null there.
            // OnOptionsItemSelected compares it with ?. for that reason.
            if (!isTrashMode)
            {
                btnAdd = menu.Add(0, Android.Views.View.GenerateViewId(), 0, Resource.String.m_535);
                btnAdd.SetIcon(Resource.Drawable.icon_add_circle_2);
                btnAdd.SetShowAsAction(ShowAsAction.Always);
            }

            btnMenu = menu.Add(0, Android.Views.View.GenerateViewId(), 1, Resource.String.m_521);
            btnMenu.SetIcon(Resource.Drawable.icon_list);
            btnMenu.SetShowAsAction(ShowAsAction.Always);
            // The toggle item for the slide-down menu is always added, and the menu list can badge
            // it.
            menuList.ShowBadgeOnBar(btnMenu);

            return true;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // When btnAdd is null, the comparison is against a null int and is false. So in trash
            // mode only the menu toggle matches.
            if (item.ItemId == btnAdd?.ItemId)
            {
                btnAddReceipt.ClickAction();
            }
            else if (item.ItemId == btnMenu.ItemId)
            {
                menuList.ToggleMenu();
            }

            // The base handler runs for every item, including the two handled here.
            return base.OnOptionsItemSelected(item);
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            // Every branch below needs an OK result with data. A cancelled child page or a missing
            // intent falls through to the base call with no reload.
            if (requestCode == REQUEST_ReceiptWalletPage && resultCode == Result.Ok && data != null)
            {
                var updateData = data.GetBooleanExtra(KEY_NeedUpdateParent, false);

                if (updateData)
                {
                    // The trash page's result reloads the list without clearing the selection or
                    // closing the menu as RefreshPage does.
                    PopulateView(true);
                }
            }
            else if (requestCode == REQUEST_EditExpensePage && resultCode == Result.Ok && data != null)
            {
                var updateData = data.GetBooleanExtra(KEY_NeedUpdateParent, false);

                if (updateData)
                {
                    RefreshPage();
                }
            }
            else if (requestCode == REQUEST_ReportDetailPage && resultCode == Result.Ok && data != null)
            {
                var updateData = data.GetBooleanExtra(KEY_NeedUpdateParent, false);

                if (updateData)
                {
                    RefreshPage();
                }
            }
            else if (requestCode == REQUEST_ReceiptDetailPage && resultCode == Result.Ok && data != null)
            {
                var action = data.GetStringExtra(KEY_Action);

                if (action == "AddToExpense")
                {
                    // The detail page returns the chosen receipt as JSON. Only its ID is used:
                    // both adapters get it as their single selection, so Finish returns just that
                    // receipt from receiptList.
                    var receipt = JsonConvert.DeserializeObject<SharedCode.Entity.ReceiptEntity>(data.GetStringExtra(KEY_Receipt) ?? "");

                    if (detailAdapter != null)
                    {
                        detailAdapter.SelectedIDs = new List<long> { receipt.ID };
                    }

                    if (iconAdapter != null)
                    {
                        iconAdapter.SelectedIDs = new List<long> { receipt.ID };
                    }

                    Finish(action);
                }
                else
                {
                    var updateData = data.GetBooleanExtra(KEY_NeedUpdateParent, false);

                    if (updateData)
                    {
                        RefreshPage();
                    }
                }
            }
            else if (requestCode == REQUEST_SelectAuthoringUserPage && resultCode == Result.Ok && data != null)
            {
                var user = JsonConvert.DeserializeObject<SharedCode.Entity.UserEntity>(data.GetStringExtra(KEY_User) ?? "");
                // The IDs selected before the picker opened are moved. The page reloads and marks
                // the parent for update only when the controller reports true.
                var ids = GetSelectedIDs();
                walletController.MoveToWallet(ids, user, (b) =>
                {
                    if (b)
                    {
                        RefreshPage();
                        needUpdateParent = true;
                    }
                }, null, new SharedCode.Loading(this));


            }
            else if (requestCode == REQUEST_SelectAuthoringUserPage2 && resultCode == Result.Ok && data != null)
            {
                var user = JsonConvert.DeserializeObject<SharedCode.Entity.UserEntity>(data.GetStringExtra(KEY_User) ?? "");
                // Switching the viewed wallet is stored in the session. The reload and the later
                // pages all read ViewingWalletOfUserID, so they follow the new owner.
                Session.ViewingWalletOfUserID = user.ID;

                lblViewingOf.Show(SharedCode.Lang.Text(Resource.String.m_536, user.UserName));

                RefreshPage();
                needUpdateParent = true;
            }
            else if (requestCode == REQUEST_CameraPage && resultCode == Result.Ok && data != null)
            {
                // An empty ID means the camera page added nothing, so the list is not reloaded.
                var id = data.GetStringExtra(KEY_ID);

                if (!string.IsNullOrEmpty(id))
                {
                    RefreshPage();
                }
            }
            else if (requestCode == REQUEST_VerifyMatchPage && resultCode == Result.Ok && data != null)
            {
                // At least one returned ID means matches were resolved. The label is hidden and
                // the list reloads, so a fresh match check can show it again.
                var ids = data.GetLongArrayExtra(KEY_ID)?.ToList();

                if (ids?.Count > 0)
                {
                    lblVerifyMatch.Hide();
                    PopulateView(true);
                }              
            }

            base.OnActivityResult(requestCode, resultCode, data);
        }

        /// <summary>
        /// Returns to the caller with an action string, the serialized selected receipts and
        /// needUpdateParent. The result is OK even when nothing is selected, in which case the list
        /// is empty.
        /// </summary>
        public void Finish(string action)
        {
            Intent resultIntent = new Intent();
            resultIntent.PutExtra(KEY_NeedUpdateParent, needUpdateParent);
            resultIntent.PutStringArrayListExtra(KEY_ReceiptList, GetSelectedReceiptList(0).Select(s => JsonConvert.SerializeObject(s)).ToList());
            resultIntent.PutExtra(KEY_Action, action);

            SetResult(Result.Ok, resultIntent);
            base.Finish();
        }

        /// <summary>
        /// The plain Finish sets an OK result only when something changed. Otherwise Android
        /// returns its default cancelled result and the caller's OK-gated handlers skip the reload.
        /// </summary>
        public override void Finish()
        {
            if (needUpdateParent)
            {
                Intent resultIntent = new Intent();
                resultIntent.PutExtra(KEY_NeedUpdateParent, needUpdateParent);
                SetResult(Result.Ok, resultIntent);
            }

            base.Finish();
        }

        /// <summary>
        /// In select mode the title tracks the count: more than one uses the plural text, exactly
        /// one the singular, and zero a third text. Outside select mode it names the trash or the
        /// wallet.
        /// </summary>
        private void RefreshTitle(bool selectMode, int count = 0)
        {
            if (selectMode)
            {
                if (count > 1)
                {
                    SupportActionBar.Title = SharedCode.Lang.Text(Resource.String.m_498, count.ToString());
                }
                else if (count == 1)
                {
                    SupportActionBar.Title = SharedCode.Lang.Text(Resource.String.m_497, count.ToString());
                }
                else
                {
                    SupportActionBar.Title = SharedCode.Lang.Text(Resource.String.m_247);
                }
            }
            else
            {
                SupportActionBar.Title = isTrashMode ? SharedCode.Lang.Text(Resource.String.m_508) : SharedCode.Lang.Text(Resource.String.m_410);
            }
        }

        /// <summary>
        /// Recomputes the menu from the current selection, op type and mode. The adapters call it
        /// back on selection changes, and each populate calls it after the adapter is built.
        /// </summary>
        public override void RefreshMenuList()
        {
            var selectedIDs = currentViewType == 1 ? detailAdapter?.SelectedIDs : iconAdapter?.SelectedIDs;

            // Add-to-expense needs a new expense or cash advance and a selection. Callers from
            // linked expenses pick by row tap instead, since the button stays hidden for them.
            menuList.GetBtn("btnAddToExpense").Hidden = !((opType == SharedCode.Controller.WalletActionType.FromNewExpense || opType == SharedCode.Controller.WalletActionType.FromNewCashAdv) && selectedIDs != null && selectedIDs.Count > 0);
            // Create Expense is offered only when the page was opened as the wallet itself. Its
            // label switches to the plural text once more than one receipt is selected.
            menuList.GetBtn("btnCreateExpense").Hidden = !(opType == SharedCode.Controller.WalletActionType.FromWallet && selectedIDs != null && selectedIDs.Count > 0);
            if (selectedIDs != null)
                menuList.GetBtn("btnCreateExpense").ChangeName(selectedIDs.Count > 1 ? SharedCode.Lang.Text(Resource.String.m_376_2) : SharedCode.Lang.Text(Resource.String.m_375));
            menuList.GetBtn("btnDelete").Hidden = !(isTrashMode == false && selectedIDs != null && selectedIDs.Count > 0);
            menuList.GetBtn("btnTrash").Hidden = isTrashMode;
            menuList.GetBtn("btnTrashRestore").Hidden = !(isTrashMode == true && selectedIDs != null && selectedIDs.Count > 0);

            // Transfer visibility is updated only when authoring users are known. With none
            // loaded, the button keeps whatever state it had.
            if (userAuthoringList?.Count > 0)
            {
                menuList.GetBtn("btnReceiptTransfer").Hidden = !(isTrashMode == false && selectedIDs != null && selectedIDs.Count > 0);
            }
              

            menuList.GetBtn("btnRename").Hidden = !(isTrashMode == false && selectedIDs != null && selectedIDs.Count == 1);

            bool showReportError = false;
            // Report Error needs one selected receipt in the live wallet that has been processed
            // but never reread. MetadataProcessed must be non-null and MetadataRereadProcessed
            // null.
            if (isTrashMode == false && selectedIDs != null && selectedIDs.Count == 1)
            {
                var receipt = receiptList.Where(w => w.ID == selectedIDs[0]).First();
                if (receipt.MetadataProcessed != null && receipt.MetadataRereadProcessed == null)
                {
                    showReportError = true;
                }
            }

            menuList.GetBtn("btnReportError").Hidden = !showReportError;

            menuList.GetBtn("btnLinkEmail").Hidden = isTrashMode;

            // Separators are refreshed after the visibility changes, so they can follow the new
            // set of visible buttons.
            menuList.RefreshSeparator();

            var selectMode = currentViewType == 1 ? detailAdapter?.selectMode : iconAdapter?.selectMode;

            // A missing adapter counts as no select mode and zero selected, which gives the plain
            // title.
            RefreshTitle(selectMode ?? false, selectedIDs?.Count ?? 0);
        }

        /// <summary>
        /// Clears the current adapter's selection, resets the title, closes the menu and its
        /// checkboxes, and reloads from the service. The adapter for the current view type must
        /// already exist.
        /// </summary>
        public void RefreshPage()
        {
            if (currentViewType == 1)
            {
                detailAdapter.ClearSelectedIDs();
                RefreshTitle(detailAdapter.selectMode);
            }
            else
            {
                iconAdapter.ClearSelectedIDs();
                RefreshTitle(iconAdapter.selectMode);
            }

            menuList.HideMenu();
            menuList.HideCheckBox();
            PopulateView(true);
        }

        /// <summary>
        /// Joins the current adapter's selected IDs with commas. For example, IDs 12 and 15 give
        /// "12,15", and no selection gives an empty string.
        /// </summary>
        public string GetSelectedIDs()
        {
            if (currentViewType == 1)
            {
                return string.Join(",", detailAdapter.GetSelectedIDs());
            }
            else
            {
                return string.Join(",", iconAdapter.GetSelectedIDs());
            }
        }

        /// <summary>
        /// Returns the adapter's own list, not a copy.
        /// </summary>
        public List<long> GetSelectedIDList()
        {
            if (currentViewType == 1)
            {
                return detailAdapter.SelectedIDs;
            }
            else
            {
                return iconAdapter.SelectedIDs;
            }
        }

        /// <summary>
        /// A positive ID returns just that receipt. Zero returns the receipts whose IDs the current
        /// adapter has selected, in receiptList order rather than selection order.
        /// </summary>
        public List<SharedCode.Entity.ReceiptEntity> GetSelectedReceiptList(long id = 0)
        {
            if (id > 0)
            {
                return receiptList.Where(w => w.ID == id).ToList();
            }
            else
            {
                List<SharedCode.Entity.ReceiptEntity> selectedReceiptList = new List<SharedCode.Entity.ReceiptEntity>();

                if (currentViewType == 1)
                {
                    selectedReceiptList = receiptList.Where(w => detailAdapter.SelectedIDs.Contains(w.ID)).ToList();
                }
                else
                {
                    selectedReceiptList = receiptList.Where(w => iconAdapter.SelectedIDs.Contains(w.ID)).ToList();
                }

                return selectedReceiptList;
            }
        }

        public async void PopulateView(bool refresh = false)
        {
            // The authoring users are fetched only on the first call. Later calls, including
            // refreshes, reuse the cached list.
            userAuthoringList = userAuthoringList ?? await userController.GetAuthoringUser(SharedCode.WebService.ItemTypeEnum.File);

            // The viewing-of label needs more than one authoring user, a normal wallet launch and
            // a current wallet owner found in that list. Otherwise it is hidden.
            if (userAuthoringList?.Count > 1 && !isAddToExpense)
            {
                var user = userAuthoringList.Where(w => w.ID == Session.ViewingWalletOfUserID).FirstOrDefault();
                if (user != null)
                {
                    lblViewingOf.Show(SharedCode.Lang.Text(Resource.String.m_536, user.UserName));
                }
                else
                {
                    lblViewingOf.Hide();
                }
            }
            else
            {
                lblViewingOf.Hide();
            }

            if (currentViewType == 1)
            {
                PopulateDetailView(refresh);
            }
            else
            {
                PopulateIconView(refresh);
            }
        }

        /// <summary>
        /// Builds the detail list. It runs when there is no list yet, when a refresh is asked for,
        /// or while no match data has arrived. Only the first two cases fetch from the service; the
        /// third rebuilds the adapter over the list already held.
        /// </summary>
        public async void PopulateDetailView(bool refresh = false)
        {           
            if (receiptList == null || refresh || verifyData == null)
            {
                HideNoData();

                if (receiptList == null || refresh)
                {
                    var ls = await walletController.GetReceiptWallet(Session.ViewingWalletOfUserID, isTrashMode, new SharedCode.Loading(this));
                    if (exculdedList != null)
                    {
                        // A receipt is kept only if no excluded receipt has its ID. For example, a
                        // wallet of IDs 1, 2 and 3 with 2 excluded keeps 1 and 3.
                        receiptList = ls.Where(w => exculdedList.All(a => a.ID != w.ID)).ToList();
                    }
                    else
                    {
                        receiptList = ls;
                    }

                    // The saved sort setting is signed. Its absolute value is the sort field and
                    // its sign is the direction, so -3 means field 3 in the -1 direction and 3
                    // means field 3 in the +1 direction. The sort runs before the adapter is
                    // built, so the previous adapter is dropped first and SortBy falls back to
                    // receiptList.
                    detailAdapter = null;
                    SortBy((SharedCode.ReceiptWalletSortBy)Math.Abs(Session.ReceiptWalletSortBy), Session.ReceiptWalletSortBy < 0 ? -1 : 1);
                }

                // A new adapter is built on each pass, so the select and sort callbacks must read
                // the field rather than hold an adapter.
                detailAdapter = new ReceiptWalletDetailAdapter(receiptList, ShowVerifyMatchPage, ShowReceiptDetailPage, RefreshMenuList, this.SupportFragmentManager, isTrashMode);
                // In add-to-expense mode a tap makes the tapped receipt the only selection and
                // returns it at once. Otherwise the tap opens the receipt detail page.
                detailAdapter.RowClick += (s, e) =>
                {
                    if (isAddToExpense)
                    {
                        detailAdapter.SelectedIDs = new List<long> { e.ID };
                        Finish("AddToExpense");
                    }
                    else
                    {
                        ShowReceiptDetailPage(e);
                    }
                };

                dataListView.SetAdapter(detailAdapter);

                if (receiptList?.Count > 0)
                {
                    // The swipe helper is attached only in the detail view and only when there are
                    // rows. The helper of the previous load is detached: it holds the old adapter.
                    itemTouchHelper?.AttachToRecyclerView(null);
                    itemTouchHelper = new ItemTouchHelper(new ReceiptWalletSwipeCallback(detailAdapter, this));
                    itemTouchHelper.AttachToRecyclerView(dataListView);

                    if (isTrashMode == false && isAddToExpense == false)
                    {
                        // The match check runs only for the live wallet in normal mode. A null
                        // result hides the label. A non-null result is stored and flagged on the
                        // receipts. Exceptions in the callback are logged rather than thrown.
                        verifyMatchController.CheckMatches(receiptList, (r) =>
                        {
                            try
                            {
                                if (r != null)
                                {
                                    verifyData = r;
                                    ShowVerifyMatch();
                                }
                                else
                                {
                                    lblVerifyMatch.Hide();
                                }
                            }
                            catch (Exception ex)
                            {
                                SharedCode.Controller.DbController.AddError(ex);
                            }
                        });
                    }
                }
                else if (isTrashMode)
                {
                    // An empty trash shows a text message. An empty live wallet shows a background
                    // whose action is the same as the add-receipt button, and the verify label is
                    // hidden.
                    ShowNoData(Resource.String.m_531);
                }
                else
                {
                    ShowNoData(new BackgroundViewNoReceipt(this, btnAddReceipt.ClickAction));
                    lblVerifyMatch.Hide();
                }

  

                // The menu is recomputed last, once the adapter exists and receiptList holds the
                // new rows.
                RefreshMenuList();
            }        
        }

        /// <summary>
        /// Does the same as PopulateDetailView for the grid, with three differences: the adapter
        /// takes no detail-page callback, no swipe helper is attached, and callback errors go to
        /// the console.
        /// </summary>
        public async void PopulateIconView(bool refresh = false)
        {
            if (receiptList == null || refresh || verifyData == null)
            {
                HideNoData();

                if (receiptList == null || refresh)
                {
                    var ls = await walletController.GetReceiptWallet(Session.ViewingWalletOfUserID, isTrashMode, new SharedCode.Loading(this));
                    if (exculdedList != null)
                    {
                        receiptList = ls.Where(w => exculdedList.All(a => a.ID != w.ID)).ToList();
                    }
                    else
                    {
                        receiptList = ls;
                    }

                    iconAdapter = null;
                    SortBy((SharedCode.ReceiptWalletSortBy)Math.Abs(Session.ReceiptWalletSortBy), Session.ReceiptWalletSortBy < 0 ? -1 : 1);
                }

                // The adapter is rebuilt on every pass that gets past the guard above, just as in
                // the detail view.
                iconAdapter = new ReceiptWalletIconAdapter(receiptList, ShowVerifyMatchPage, RefreshMenuList, this.SupportFragmentManager, isTrashMode);
                iconAdapter.RowClick += (s, e) =>
                {
                    if (isAddToExpense)
                    {
                        iconAdapter.SelectedIDs = new List<long> { e.ID };
                        Finish("AddToExpense");
                    }
                    else
                    {
                        ShowReceiptDetailPage(e);
                    }
                };

                dataListView.SetAdapter(iconAdapter);

                // The match check has the same guards as in the detail view. It is skipped in
                // trash mode and in add-to-expense mode.
                if (receiptList?.Count > 0)
                {
                    if (isTrashMode == false && isAddToExpense == false)
                    {
                        verifyMatchController.CheckMatches(receiptList, (r) =>
                        {
                            try
                            {
                                if (r != null)
                                {
                                    verifyData = r;
                                    ShowVerifyMatch();
                                }
                                else
                                {
                                    lblVerifyMatch.Hide();
                                }
                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine(ex.Message);
                            }
                        });
                    }
                }
                else if (isTrashMode)
                {
                    ShowNoData(Resource.String.m_531);
                }
                else
                {
                    ShowNoData(new BackgroundViewNoReceipt(this, btnAddReceipt.ClickAction));
                    lblVerifyMatch.Hide();
                }

                RefreshMenuList();
            }

        }

        /// <summary>
        /// Opens the detail page with the whole loaded list as JSON, the tapped ID, the wallet
        /// owner and the authoring users. The list is sent so the detail page has every loaded
        /// receipt. Its result arrives under REQUEST_ReceiptDetailPage.
        /// </summary>
        public void ShowReceiptDetailPage(SharedCode.Entity.ReceiptEntity clickedReceipt)
        {
            Intent intent = new Intent(this, typeof(ReceiptDetailPage));
            intent.PutStringArrayListExtra(KEY_ReceiptList, receiptList?.Select(s => JsonConvert.SerializeObject(s)).ToList());
            intent.PutExtra(KEY_SelectedID, clickedReceipt.ID);
            // In trash mode FromTrash replaces the caller's op type, so the detail page acts on a
            // trashed receipt.
            intent.PutExtra(KEY_OpType, (int)(isTrashMode ? SharedCode.Controller.WalletActionType.FromTrash : opType));
            intent.PutExtra(KEY_WalletUserID, Session.ViewingWalletOfUserID);

            // When the authoring users have not loaded yet, null is passed.
            intent.PutStringArrayListExtra(KEY_UserAuthoringList, userAuthoringList?.Select(s => JsonConvert.SerializeObject(s)).ToList());

            this.StartActivityForResult(intent, REQUEST_ReceiptDetailPage);
        }

        /// <summary>
        /// Marks every loaded receipt whose ID appears as a FileID in the match results. The label
        /// then shows the match count, and the adapter of the current view type redraws the marks.
        /// </summary>
        private void ShowVerifyMatch()
        {
            foreach (var v in verifyData)
            {
                receiptList
                    .Where(w => w.ID == v.FileID)
                    .ToList()
                    .ForEach(e => e.ShowVerifyMatch = true);

            }

            lblVerifyMatch.Show(verifyData.Count, true);

            if (currentViewType == 1)
            {
                detailAdapter.ShowVerifyMatch(receiptList);
            }
            else if (currentViewType == 2)
            {
                iconAdapter.ShowVerifyMatch(receiptList);
            }
        }

        /// <summary>
        /// A single match source goes through the same list-based launch.
        /// </summary>
        public void ShowVerifyMatchPage(long sourceId)
        {
            ShowVerifyMatchPage(new List<long>() { sourceId });
        }

        public void ShowVerifyMatchPage(List<long> sourceIdList)
        {
            Intent intent = new Intent(this, typeof(VerifyMatchPage));
            // Sends verify type 3 with the source file IDs and the wallet owner. The IDs the page
            // returns decide whether this page reloads.
            intent.PutExtra(KEY_VerifyType, 3);
            intent.PutExtra(KEY_SourceID, sourceIdList.ToArray());
            intent.PutExtra(KEY_UserID, Session.ViewingWalletOfUserID);
            this.StartActivityForResult(intent, REQUEST_VerifyMatchPage);
        }

        /// <summary>
        /// Search text is handed to the current adapter's filter. A missing adapter ignores it, and
        /// true is always returned.
        /// </summary>
        public override bool QueryTextChange(string s)
        {
            if (currentViewType == 1)
            {
                detailAdapter?.FilterPopulateTable(s);
            }
            else
            {
                iconAdapter?.FilterPopulateTable(s);
            }

            return true;
        }

        /// <summary>
        /// Asks for a report, creates expenses from the given receipts in it, and opens the
        /// matching editor. IDs are sent to the controller as strings.
        /// </summary>
        public void CreateExpense(List<long> fileIds)
        {
            SelectReport(0, Session.ViewingWalletOfUserID, SharedCode.Lang.Text(Resource.String.m_746), (reportId) =>
            {
                // A report ID of zero or less means no report was chosen, so nothing is created.
                if (reportId > 0)
                {
                    walletController.CreateExpensesFromReceipts(Session.ViewingWalletOfUserID, fileIds.Select(s => s.ToString()).ToList(), reportId, (list, r) =>
                    {
                        // One created expense opens the expense editor with the report, the
                        // expense and the used receipts. Those receipts are stamped with the
                        // report's ID before being serialized.
                        if (list.Count == 1)
                        {
                            Intent intent = new Intent(this, typeof(EditExpensePage));

                            intent.PutExtra(KEY_Report, JsonConvert.SerializeObject(r));
                            intent.PutExtra(KEY_Expense, JsonConvert.SerializeObject(list[0]));

                            var receipts = receiptList?.Where(w => fileIds.Contains(w.ID)).ToList();
                            receipts?.ForEach(e => e.ReportID = r.ID);
                            intent.PutStringArrayListExtra(KEY_ReceiptList, receipts?.Select(s => JsonConvert.SerializeObject(s)).ToList());

                            StartActivityForResult(intent, REQUEST_EditExpensePage);
                        }
                        else if (list.Count > 1)
                        {
                            // Several created expenses open the report page instead. With no
                            // expenses created, neither page opens.
                            Intent intent = new Intent(this, typeof(ReportDetailPage));
                            intent.PutExtra(KEY_Report, JsonConvert.SerializeObject(r));
                            StartActivityForResult(intent, REQUEST_ReportDetailPage);
                        }
   
                        // The wallet reloads after any successful creation, so the used receipts
                        // and the selection update while the opened page runs.
                        RefreshPage();

                    }, (list) =>
                    {
                        // The second callback reloads only when it has a non-empty list. With a
                        // null or empty list the page stays as it is.
                        if (list != null && list.Count > 0)
                        {
                            RefreshPage();
                        }
                    }, new SharedCode.Loading(this));
                }           
            });

        }
    }
}
