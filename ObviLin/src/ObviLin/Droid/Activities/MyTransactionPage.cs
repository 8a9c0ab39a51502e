/*
 * Shows the viewed user's card and bank transactions, either the live list or the trash, with a
 * slide-out menu that acts on the selected rows. OnCreate reads the report and the trash flag from
 * the intent and stacks the labels below the toolbar. It then calls Populate, and afterwards
 * builds the menu and wires each menu action. Populate loads the authoring users once, then loads
 * the transactions and settings, builds a new adapter and swipe helper, and in normal mode checks
 * the rows for verify matches. Actions that change data, and results from child activities that
 * report a change, go through RefreshPage, which resets the selection UI and reloads. Finish hands
 * the needUpdateParent flag back to whichever activity opened this page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Newtonsoft.Json;
using SharedCode;
using SharedCode.Controller;
using SharedCode.Entity;
using Exception = System.Exception;

namespace ObviLin.Droid.Activities
{
    [Activity(Theme = "@style/AppTheme", ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize, ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    class MyTransactionPage : Controls.RecyclerViewActivity
    {
        /// <summary>
        /// The three controllers are created once in OnCreate, before Populate is first called, and
        /// are reused by every later reload and action.
        /// </summary>
        WalletController walletController;
        TransactionController transactionController;
        VerifyMatchController verifyMatchController;
        /// <summary>
        /// Comes from the report extra. When it is null or has ID &lt;= 0, the viewing-of label can
        /// switch users, and its ID is passed to SelectReport as the preselected report.
        /// </summary>
        ReportEntity selectedReport;
        Controls.MenuList menuList;
        IMenuItem btnMenu;
        MyTransactionAdapter adapter;
        /// <summary>
        /// Kept so that the next load can detach it before a new helper is attached to the same
        /// list.
        /// </summary>
        AndroidX.RecyclerView.Widget.ItemTouchHelper swipeTouchHelper;
        /// <summary>
        /// Replaced on each Populate. RefreshMenuList reads it to check which selected rows have an
        /// InstitutionID and what their TransactionType is.
        /// </summary>
        List<TransactionEntity> transactionList;
        /// <summary>
        /// Set only when the match check returns a non-null result. The verify-match label sends
        /// every TransactionID in it to the verify page.
        /// </summary>
        List<VerifyDataEntity> verifyData;
        /// <summary>
        /// Fetched only on the first Populate and reused by later reloads. It is also serialized
        /// into the user picker intent.
        /// </summary>
        List<UserEntity> userAuthoringList;
        List<long> idList;
        Android.Widget.TextView lblTrashNotice;
        Controls.ViewingOfLabel lblViewingOf;
        Controls.VerifyMatchLabel lblVerifyMatch;
        /// <summary>
        /// Read from the intent. It picks the layout below the header, the title, the empty-list
        /// text, which menu buttons are shown, and which list the server returns.
        /// </summary>
        public bool isTrashMode;
        /// <summary>
        /// Taken from the load response. When true, the Mark As buttons appear without every
        /// selected row having to be linked.
        /// </summary>
        public bool allowTransactionModifications;
        /// <summary>
        /// Taken from the load response. It alone decides whether Link my Bank shows in normal
        /// mode.
        /// </summary>
        public bool PlaidEnabled;

        public MyTransactionPage() : base(false)
        {
        }

        /// <summary>
        /// The order matters. The labels must exist before Populate shows or hides them. Populate
        /// runs synchronously up to its first await and reads menuList only in RefreshMenuList,
        /// after its awaits, even though menuList is created below the Populate call.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // With no report extra, an empty string is deserialized, which gives a null report.
            selectedReport = JsonConvert.DeserializeObject<ReportEntity>(Intent.GetStringExtra(CommonActivity.KEY_Report) ?? "");
            isTrashMode = Intent.GetBooleanExtra(CommonActivity.KEY_IsTrashMode, false);

            walletController = new WalletController();
            transactionController = new TransactionController();
            verifyMatchController = new VerifyMatchController();

            // הכותרת והאייקון שלי מימין יופיעו, בד״כ הם לא מופיעים ב RelativeLayout
            RefreshTitle();

            // כפתור סינון
            FilterOn = true;

            // הצגת צופה כ
            lblViewingOf = new Controls.ViewingOfLabel(this, () => {
                // The user picker opens only when no report is set. It receives the currently
                // viewed user ID and each authoring user as a JSON string, and its result is
                // handled in OnActivityResult.
                if (selectedReport == null || selectedReport?.ID <= 0)
                {
                    Android.Content.Intent i = new Android.Content.Intent(this, typeof(SelectAuthoringUserPage));
                    i.PutExtra(CommonActivity.KEY_SelectedID, SharedCode.Session.ViewingTransactionsOfUserID);
                    i.PutStringArrayListExtra(CommonActivity.KEY_UserAuthoringList, userAuthoringList?.Select(s => JsonConvert.SerializeObject(s)).ToList());
                    StartActivityForResult(i, CommonActivity.REQUEST_SelectAuthoringUserPage);
                    menuList.HideMenu();
                }
            });
            // Vertical chain: toolbar, then the viewing-of label, then either the trash notice or
            // the verify-match label, then the list, which stretches to the bottom of the parent.
            Android.Widget.RelativeLayout.LayoutParams vlp = new Android.Widget.RelativeLayout.LayoutParams(Android.Widget.RelativeLayout.LayoutParams.MatchParent, Android.Widget.RelativeLayout.LayoutParams.WrapContent);
            vlp.AddRule(Android.Widget.LayoutRules.Below, toolbar.Id);
            lblViewingOf.LayoutParameters = vlp;
            rootLayout.AddView(lblViewingOf);

            if (isTrashMode)
            {
                // The trash notice gets a generated ID so the list can be laid out below it.
                lblTrashNotice = new Android.Widget.TextView(this);
                lblTrashNotice.Id = Android.Views.View.GenerateViewId();
                lblTrashNotice.SetBackgroundColor(Colour.C_FEDB72.AndroidColor); // צהוב - Caution
                lblTrashNotice.SetTextColor(Colour.C_2B2B2B.AndroidColor);
                lblTrashNotice.SetTextSize(Android.Util.ComplexUnitType.Sp, 14);
                // The number of days is passed as the format argument of the localized text.
                lblTrashNotice.Text = Lang.Text(Resource.String.text_will_be_deleted_at_end_of_days, Constant.PersonalTransactionDeleteDays);
                lblTrashNotice.SetPadding(CommonActivity.Dp10, CommonActivity.Dp10, CommonActivity.Dp10, CommonActivity.Dp10);
                vlp = new Android.Widget.RelativeLayout.LayoutParams(Android.Widget.RelativeLayout.LayoutParams.MatchParent, Android.Widget.RelativeLayout.LayoutParams.WrapContent);
                vlp.AddRule(Android.Widget.LayoutRules.Below, lblViewingOf.Id);
                lblTrashNotice.LayoutParameters = vlp;
                rootLayout.AddView(lblTrashNotice);

                // In trash mode the list sits under the notice. lblVerifyMatch is never created
                // here, which is why later calls use ?. on it.
                vlp = new Android.Widget.RelativeLayout.LayoutParams(Android.Widget.RelativeLayout.LayoutParams.MatchParent, Android.Widget.RelativeLayout.LayoutParams.WrapContent);
                vlp.AddRule(Android.Widget.LayoutRules.Below, lblTrashNotice.Id);
                vlp.AddRule(Android.Widget.LayoutRules.AlignParentBottom);
                dataListView.LayoutParameters = vlp;
            }
            else
            {
                // הצגת השוו והתאם
                lblVerifyMatch = new Controls.VerifyMatchLabel(this, () => {
                    // The label does nothing until a match check has stored at least one result.
                    if (verifyData?.Count > 0)
                        ShowVerifyMatchPage(verifyData.Select(v => v.TransactionID.Value).ToList()); // transfer to transactionid
                });
                // In normal mode the verify-match label takes the slot below the viewing-of label,
                // and the list goes below it.
                vlp = new Android.Widget.RelativeLayout.LayoutParams(Android.Widget.RelativeLayout.LayoutParams.MatchParent, Android.Widget.RelativeLayout.LayoutParams.WrapContent);
                vlp.AddRule(Android.Widget.LayoutRules.Below, lblViewingOf.Id);
                lblVerifyMatch.LayoutParameters = vlp;
                rootLayout.AddView(lblVerifyMatch);

                vlp = new Android.Widget.RelativeLayout.LayoutParams(Android.Widget.RelativeLayout.LayoutParams.MatchParent, Android.Widget.RelativeLayout.LayoutParams.WrapContent);
                vlp.AddRule(Android.Widget.LayoutRules.Below, lblVerifyMatch.Id);
                vlp.AddRule(Android.Widget.LayoutRules.AlignParentBottom);
                dataListView.LayoutParameters = vlp;
            }

            Populate();

            // MENU
            menuList = new Controls.MenuList(this, toolbar.Id, 200);
            rootLayout.AddView(menuList);

            // View - הוספה לדו״ח
            Controls.MenuButton btnAddToReport = menuList.AddButton(this, "btnAddToReport", Resource.Drawable.m_add_report, Lang.Text(Resource.String.text_add_to_report), true);

            // Mark As -
            menuList.AddLabel(this, "lblMarkAs", Lang.Text(Resource.String.text_mark_as), true);

            // Mark As - Personal Expense
            Controls.MenuButton btnPersonal = menuList.AddButton(this, "btnPersonal", Resource.Drawable.mic_transaction_personal, Lang.Text(Resource.String.text_personal_expense), true);

            // Mark As - Not Personal Expense
            Controls.MenuButton btnNotPersonal = menuList.AddButton(this, "btnNotPersonal", Resource.Drawable.mic_transaction_personal, Lang.Text(Resource.String.text_not_personal_expense), true);

            // Mark As - Cash Advance
            Controls.MenuButton btnCashAdvance = menuList.AddButton(this, "btnCashAdvance", Resource.Drawable.mic_cash_advance, Lang.Text(Resource.String.text_cash_advance), true);

            // Mark As - Not Cash Advance
            Controls.MenuButton btnNotCashAdvance = menuList.AddButton(this, "btnNotCashAdvance", Resource.Drawable.mic_cash_advance, Lang.Text(Resource.String.text_not_cash_advance), true);

            // Separator
            menuList.AddSeparator(this);

            // Link my Bank or Credit Card
            Controls.MenuButton btnLinkBank = menuList.AddButton(this, "btnLinkBank", Resource.Drawable.m_bank, Lang.Text(Resource.String.text_link_my_bank_credit), true);

            // Move to Trash
            Controls.MenuButton btnTrash = menuList.AddButton(this, "btnTrash", Resource.Drawable.mic_transaction_personal, Lang.Text(Resource.String.text_trash), true);

            // Trash Mode - Restore
            Controls.MenuButton btnTrashRestore = menuList.AddButton(this, "btnTrashRestore", Resource.Drawable.m_restore, Lang.Text(Resource.String.text_restore), true);

            // Trash Mode - Empty Trash
            Controls.MenuButton btnEmptyTrash = menuList.AddButton(this, "btnEmptyTrash", Resource.Drawable.m_trash, Lang.Text(Resource.String.text_empty_trash), true);

            // Separator
            menuList.AddSeparator(this);

            // Select
            menuList.InitSelectButton(this,
                () => { adapter.ShowCheckBox(); RefreshTitle(); },
                () => { adapter.HideCheckBox(); RefreshTitle(); },
                () => { adapter.SelectAll(); RefreshTitle(); },
                () => { adapter.UnselectAll(); RefreshTitle(); });
            menuList.RefreshSeparator();

            // Actions
            btnAddToReport.ClickAction(() =>
            {
                // The selection goes in as a list of IDs, with no pre-step callback. The page
                // reloads only when expenses were created, and the page stays here instead of
                // opening the expense.
                AddToReport(adapter.SelectedIDs, null, b => { if (b) { RefreshPage(); } }, false, true);
            });
            btnPersonal.ClickAction(() =>
            {
                // The Mark As buttons pass the selection as the string from GetSelectedIDs plus a
                // confirmation text. With no callback and waiting true, SetTransactionType reloads
                // the page itself on success.
                SetTransactionType(adapter.GetSelectedIDs(), TransactionType.Personal, null, true, Lang.Text(Resource.String.text_are_you_sure_want_to_mark_as_not_personal));
            });
            btnNotPersonal.ClickAction(() =>
            {
                SetTransactionType(adapter.GetSelectedIDs(), TransactionType.None, null, true, Lang.Text(Resource.String.text_are_you_sure_want_to_mark_as_personal));
            });
            btnCashAdvance.ClickAction(() =>
            {
                SetTransactionType(adapter.GetSelectedIDs(), TransactionType.CashAdvance, null, true, Lang.Text(Resource.String.text_are_you_sure_you_mark_as_cash_advance));
            });
            btnNotCashAdvance.ClickAction(() =>
            {
                SetTransactionType(adapter.GetSelectedIDs(), TransactionType.None, null, true, Lang.Text(Resource.String.text_are_you_sure_you_want_mark_as_not_cash_advance));
            });
            btnLinkBank.ClickAction(() =>
            {
                Intent i = new Intent(this, typeof(LinkBankPage));
                StartActivityForResult(i, CommonActivity.REQUEST_LinkBankPage);
                menuList.HideMenu();
            });
            btnTrash.ClickAction(() =>
            {
                // Trash opens another instance of this activity in trash mode. Its Finish returns
                // needUpdateParent, and the REQUEST_MyTransactionPage branch uses that flag to
                // reload this list.
                Intent i = new Intent(this, typeof(MyTransactionPage));
                i.PutExtra(CommonActivity.KEY_IsTrashMode, true);
                StartActivityForResult(i, CommonActivity.REQUEST_MyTransactionPage);
                menuList.HideMenu();
            });
            btnEmptyTrash.ClickAction(() =>
            {
                // Emptying the trash reloads only when the call reports success.
                transactionController.DeleteTransactionsPersonal(b => { if (b) RefreshPage(); }, new Loading(this));
            });
            btnTrashRestore.ClickAction(() =>
            {
                // restore
                SetTransactionType(adapter.GetSelectedIDs(), TransactionType.None, b => { if (b) { RefreshPage(); needUpdateParent = true; } }, true, Lang.Text(Resource.String.text_are_you_sure_want_to_mark_as_personal));
            });

            // Intro Plaid
            if (SharedCode.Session.ShowPlaidIntro && !SharedCode.Session.IntroPlaid)
            {
                // The intro's result (KEY_P1) can open the bank linking page straight away; see
                // OnActivityResult.
                Intent i = new Intent(this, typeof(IntroPlaidPage));
                StartActivityForResult(i, CommonActivity.REQUEST_IntroPlaidPage);
            }
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            base.OnCreateOptionsMenu(menu);

            // The single toolbar item gets a generated ID. OnOptionsItemSelected matches taps by
            // that ID to open or close the menu.
            btnMenu = menu.Add(0, View.GenerateViewId(), 1, Resource.String.text_menu).SetIcon(Resource.Drawable.tool_more);
            btnMenu.SetShowAsAction(ShowAsAction.Always);

            menuList.ShowBadgeOnBar(btnMenu);

            return true;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == btnMenu.ItemId)
                menuList.ToggleMenu();
            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// Results are dispatched by request code, and each branch acts only on Result.Ok with
        /// non-null data. The base method is called for every result.
        /// </summary>
        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            if (requestCode == CommonActivity.REQUEST_VerifyMatchPage
                 && resultCode == Result.Ok && data != null)
            {
                // The verify page returns the handled IDs. An empty array, or one whose first ID
                // is 0 (for example {0}), leaves the list as it is.
                List<long> ids = data.GetLongArrayExtra(CommonActivity.KEY_ID)?.ToList();
                if (ids?.Count > 0 && ids[0] > 0)
                    RefreshPage();
            }
            else if(requestCode == CommonActivity.REQUEST_SelectAuthoringUserPage
                    && resultCode == Result.Ok && data != null)
            {
                UserEntity user = JsonConvert.DeserializeObject<UserEntity>(data.GetStringExtra(CommonActivity.KEY_User) ?? "");
                // The choice is stored in the session. This page passes that session ID to report
                // selection, expense creation and the verify page, and then reloads.
                SharedCode.Session.ViewingTransactionsOfUserID = user.ID;
                RefreshPage();
            }
            else if (requestCode == CommonActivity.REQUEST_MyTransactionPage
                     && resultCode == Result.Ok && data != null)
            {
                bool needUpdateParent = data.GetBooleanExtra(CommonActivity.KEY_NeedUpdateParent, false);
                if (needUpdateParent)
                    RefreshPage();
            }
            else if (requestCode == CommonActivity.REQUEST_LinkBankPage
                     && resultCode == Result.Ok && data != null)
            {
                // The linking page reports through the same flag as the trash page, and the list
                // reloads only if it is set.
                bool needUpdateParent = data.GetBooleanExtra(CommonActivity.KEY_NeedUpdateParent, false);
                if (needUpdateParent)
                    RefreshPage();
            }
            // כניסה לחיבור למערכת של פלד
            else if (requestCode == CommonActivity.REQUEST_IntroPlaidPage
                     && resultCode == Result.Ok && data != null)
            {
                // When the intro's button was pressed, the linking page opens with KEY_LinkNow
                // set, and its result comes back through the REQUEST_LinkBankPage branch.
                bool pressButton = data.GetBooleanExtra(CommonActivity.KEY_P1, false);
                if (pressButton)
                {
                    Intent i = new Intent(this, typeof(LinkBankPage));
                    i.PutExtra(CommonActivity.KEY_LinkNow, true);
                    StartActivityForResult(i, CommonActivity.REQUEST_LinkBankPage);
                    menuList.HideMenu();
                }
            }
            base.OnActivityResult(requestCode, resultCode, data);
        }

        public override void Finish()
        {
            // The result is always Ok and carries needUpdateParent, so the opener decides whether
            // to reload. The flag is set after adding to a report or restoring from trash.
            Intent returnIntent = new Intent();
            returnIntent.PutExtra(CommonActivity.KEY_NeedUpdateParent, needUpdateParent);
            SetResult(Result.Ok, returnIntent);
            base.Finish();
        }

        #region Methods

        /// <summary>
        /// עבור כותרת מחליף את שם המסך כשיש צ׳קים וגם כשאין
        /// </summary>
        public void RefreshTitle()
        {
            // Before Populate creates the adapter, the title falls through to the mode title. In
            // select mode, 3 selected gives the plural text with "3", 1 gives the singular text,
            // and 0 gives the plain select text.
            if (adapter?.selectMode == true)
            { 
                if (adapter.SelectedIDs.Count > 1)
                    SupportActionBar.Title = Lang.Text(Resource.String.text_selected_x_items, adapter.SelectedIDs.Count.ToString());
                else if (adapter.SelectedIDs.Count == 1)
                    SupportActionBar.Title = Lang.Text(Resource.String.text_selected_x_item, adapter.SelectedIDs.Count.ToString());
                else
                    SupportActionBar.Title = Lang.Text(Resource.String.text_select);
            }
            else
                SupportActionBar.Title = isTrashMode ? Lang.Text(Resource.String.text_trash) : Lang.Text(Resource.String.text_my_transactions);
        }

        // תפריט עולה בהתאם למצב המיון של הפריטים הנבחרים
        public override void RefreshMenuList()
        {
            // Called at the end of Populate and by the adapter, which receives this method in its
            // constructor. A missing adapter counts as no selection.
            List<long> selectedIDs = adapter?.SelectedIDs ?? new List<long>();

            if (!isTrashMode)
            {
                menuList.GetBtn("btnAddToReport").Hidden = selectedIDs.Count == 0;
                menuList.GetBtn("btnAddToReport").ChangeName(selectedIDs.Count > 1 ? Lang.Text(Resource.String.text_add_to_reports) : Lang.Text(Resource.String.text_add_to_report));

                // True if modifications are allowed, or if the number of selected rows with a
                // non-empty InstitutionID equals the selection count. For example, 3 selected with
                // 2 linked gives 2 != 3, so it is false and Mark As stays hidden.
                bool allLinked = allowTransactionModifications || (transactionList?.Where(w => selectedIDs.Any(t => t == w.ID) && !string.IsNullOrEmpty(w.InstitutionID)).Count() == selectedIDs?.Count());

                // Mark As
                if (selectedIDs.Count > 0 && allLinked) // רק עבור טרנז׳קשינים מקושרים
                {
                    // מחזיר את סוג הטרנזקציה של הניווד של הראשון בחיפוש
                    int tranType = transactionList.Where(w => w.ID == selectedIDs[0]).First().TransactionType;

                    // איפוס סוג טרנזקציה כאשר נבחרו פריטים עם ניווד של סוגים שונים
                    if (selectedIDs.Count > 1 && transactionList.Where(w => selectedIDs.Any(t => t == w.ID) && w.TransactionType != tranType).Count() > 0)
                        tranType = 0;

                    menuList.GetLbl("lblMarkAs").Hidden = false;
                    // Each pair shows exactly one button: the "Not" button when tranType equals
                    // that type, and the plain button otherwise.
                    menuList.GetBtn("btnPersonal").Hidden = tranType == (int)TransactionType.Personal;
                    menuList.GetBtn("btnNotPersonal").Hidden = tranType != (int)TransactionType.Personal;
                    menuList.GetBtn("btnCashAdvance").Hidden = tranType == (int)TransactionType.CashAdvance;
                    menuList.GetBtn("btnNotCashAdvance").Hidden = tranType != (int)TransactionType.CashAdvance;
                }
                else
                {
                    menuList.GetLbl("lblMarkAs").Hidden = true;
                    menuList.GetBtn("btnPersonal").Hidden = true;
                    menuList.GetBtn("btnNotPersonal").Hidden = true;
                    menuList.GetBtn("btnCashAdvance").Hidden = true;
                    menuList.GetBtn("btnNotCashAdvance").Hidden = true;
                }


                // In normal mode Trash is always offered, and the two trash-only actions are
                // hidden.
                menuList.GetBtn("btnLinkBank").Hidden = !PlaidEnabled;
                menuList.GetBtn("btnTrash").Hidden = false;
                menuList.GetBtn("btnEmptyTrash").Hidden = true;
                menuList.GetBtn("btnTrashRestore").Hidden = true;
            }
            else
            {
                // Empty Trash hides only when a loaded list has 0 rows. A null list compares
                // unequal to 0, so the button stays shown. Restore needs at least one selected
                // row.
                menuList.GetBtn("btnEmptyTrash").Hidden = transactionList?.Count == 0;
                menuList.GetBtn("btnTrashRestore").Hidden = selectedIDs?.Count == 0;
                menuList.GetBtn("btnAddToReport").Hidden = true;
                menuList.GetLbl("lblMarkAs").Hidden = true;
                menuList.GetBtn("btnPersonal").Hidden = true;
                menuList.GetBtn("btnNotPersonal").Hidden = true;
                menuList.GetBtn("btnCashAdvance").Hidden = true;
                menuList.GetBtn("btnNotCashAdvance").Hidden = true;
                menuList.GetBtn("btnLinkBank").Hidden = true;
                menuList.GetBtn("btnTrash").Hidden = true;
            }

            // Run after every visibility change so the separators match the buttons that are now
            // visible.
            menuList.RefreshSeparator();
        }

        public override bool QueryTextChange(string s)
        {
            // Each change in the search text refilters the current adapter. Returning true marks
            // the change as handled.
            adapter.FilterPopulate(s);
            return true;
        }


        /// <summary>
        /// An async void method, so callers cannot wait for it. RefreshPage's RefreshTitle and the
        /// code after Populate in OnCreate both run before the data arrives.
        /// </summary>
        public async void Populate()
        {
            // Hide all labels and No Data
            HideNoData();

            // The authoring users are requested only while the list is still null.
            if (userAuthoringList == null)
            {
                UserController userController = new UserController();
                userAuthoringList = await userController.GetAuthoringUser(SharedCode.WebService.ItemTypeEnum.Transaction, 0, null);
            }
            // The viewing-of label appears only when there is more than one authoring user and the
            // session's viewed user ID is among them. Otherwise it is hidden.
            if (userAuthoringList?.Count > 1)
            {
                UserEntity user = userAuthoringList.Where(w => w.ID == SharedCode.Session.ViewingTransactionsOfUserID).FirstOrDefault();
                if (user != null)
                    lblViewingOf.Show(Lang.Text(Resource.String.viewing_transactions_of, user.UserName));
                else
                    lblViewingOf.Hide();
            }
            else
                lblViewingOf.Hide();

            // One response carries the rows plus the two settings that RefreshMenuList and the
            // Link my Bank button depend on.
            var data = await transactionController.GetTransactionList(isTrashMode, new Loading(this));
            transactionList = data.obj;
            allowTransactionModifications = data.settingAllowTransactionModifications;
            PlaidEnabled = data.plaidEnabled;

            // A new adapter is built on each load. It gets the single-row verify page opener, the
            // title refresher and the menu refresher as callbacks.
            adapter = new MyTransactionAdapter(transactionList, ShowVerifyMatchPage, RefreshTitle, RefreshMenuList);
            adapter.page = this;
            dataListView.SetAdapter(adapter);

            if (transactionList?.Count > 0)
            {
                // swipe to delete - remove only
                Controls.CommonSwipeCallback swipeHandler = new MyTransactionSwipeCallback(adapter, this);
                // The helper of the previous load is detached: it holds the old adapter.
                swipeTouchHelper?.AttachToRecyclerView(null);
                swipeTouchHelper = new AndroidX.RecyclerView.Widget.ItemTouchHelper(swipeHandler);
                swipeTouchHelper.AttachToRecyclerView(dataListView);

                if (!isTrashMode)
                {
                    // Matches are checked only in normal mode with at least one row. A null result
                    // hides the label. Any exception inside the callback is written to the console
                    // and goes no further.
                    verifyMatchController.CheckMatches(transactionList, r => {
                        try
                        {
                            if (r != null)
                            {
                                verifyData = r;
                                ShowVerifyMatch();
                            }
                            else
                                lblVerifyMatch.Hide();
                        }
                        catch (Exception ex)
                        {
                            System.Console.WriteLine(ex.Message);
                        }
                    });
                }
            }
            else
            {
                // The empty-list message depends on the mode. The verify-match label is hidden,
                // and in trash mode it is null.
                ShowNoData(isTrashMode ? Resource.String.text_no_transactions_in_trash : Resource.String.text_no_transaction_missing_receipt);
                lblVerifyMatch?.Hide();
            }

            RefreshMenuList();
        }


        /// <summary>
        /// SelectReport is given the current report ID, the viewed user and a title. A positive
        /// report ID runs cbb and then creates the expenses. Any other value only calls cba(false).
        /// </summary>
        public void AddToReport(List<long> ids, Action cbb, Action<bool> cba, bool gotoExpense = false, bool waiting = true)
        {
            SelectReport(selectedReport?.ID, SharedCode.Session.ViewingTransactionsOfUserID, Lang.Text(Resource.String.text_select_report), r =>
            {
                if (r > 0)
                {
                    cbb?.Invoke();
                    CreateExpense(r, ids, cba, gotoExpense, waiting);
                }
                else
                    cba?.Invoke(false);
            });
        }

        void CreateExpense(long reportId, List<long> ids, Action<bool> cb, bool gotoExpense, bool waiting)
        {
            // On success, the callback gets the created expenses and the report. With gotoExpense
            // set, one expense opens its edit page, more than one opens the report page, and zero
            // opens nothing. It then calls cb(true) and sets needUpdateParent. On failure it only
            // shows a toast and calls cb(false).
            walletController.CreateExpensesFromTransactions(SharedCode.Session.ViewingTransactionsOfUserID, ids, reportId, (list, r) =>
            {
                // message
                Android.Widget.Toast.MakeText(this, Resource.String.text_noted_added_to_report, Android.Widget.ToastLength.Long).Show();

                // move to edit report page
                if (gotoExpense)
                {
                    if (list.Count == 1)
                    {
                        Android.Content.Intent i = new Android.Content.Intent(this, typeof(EditExpensePage));
                        i.PutExtra(CommonActivity.KEY_Report, JsonConvert.SerializeObject(r));
                        i.PutExtra(CommonActivity.KEY_Expense, JsonConvert.SerializeObject(list[0]));
                        StartActivity(i);
                    }
                    else if (list.Count > 1)
                    {
                        Android.Content.Intent i = new Android.Content.Intent(this, typeof(ReportDetailPage));
                        i.PutExtra(CommonActivity.KEY_Report, JsonConvert.SerializeObject(r));
                        StartActivity(i);
                    }
                }

                cb?.Invoke(true);
                needUpdateParent = true;
            },
            list => {
                // message
                Android.Widget.Toast.MakeText(this, Resource.String.text_failed_to_add_to_report, Android.Widget.ToastLength.Long).Show();

                cb?.Invoke(false);
            }, waiting ? new Loading(this) : null);
        }

        /// <summary>
        /// ids is the string form from GetSelectedIDs, and title is the confirmation text the
        /// buttons pass. The page reloads itself only when the call succeeds, waiting is true and
        /// no callback is given. Any callback always receives the result.
        /// </summary>
        public void SetTransactionType(string ids, TransactionType transactionType, Action<bool> cb = null, bool waiting = true, string title = "")
        {
            transactionController.SetTransactionType(ids, transactionType, b =>
            {
                if (b && waiting && cb == null)
                    RefreshPage();
                cb?.Invoke(b);
            }, waiting ? new Loading(this) : null, title);
        }

        /// <summary>
        /// Flags every row whose ID appears in verifyData, shows the label with the match count
        /// (for example, 2 matches shows 2), and hands the updated list to the adapter.
        /// </summary>
        void ShowVerifyMatch()
        {
            foreach (var val in verifyData)
                transactionList.Where(w => w.ID == val.TransactionID).ToList().ForEach(e => { e.ShowVerifyMatch = true; });

            lblVerifyMatch.Show(verifyData.Count, true);
            adapter.ShowVerifyMatch(transactionList);
        }


        /// <summary>
        /// The single-row form used by the adapter; it wraps the ID in a one-element list.
        /// </summary>
        public void ShowVerifyMatchPage(long sourceId)
        {
            ShowVerifyMatchPage(new List<long> { sourceId });
        }

        /// <summary>
        /// The IDs travel as a long array. The page's answer comes back as the KEY_ID array checked
        /// in OnActivityResult.
        /// </summary>
        public void ShowVerifyMatchPage(List<long> sourceIdList)
        {
            Android.Content.Intent i = new Android.Content.Intent(this, typeof(VerifyMatchPage));
            i.PutExtra(CommonActivity.KEY_VerifyType, 2);
            i.PutExtra(CommonActivity.KEY_SourceID, sourceIdList.ToArray());
            i.PutExtra(CommonActivity.KEY_UserID, SharedCode.Session.ViewingTransactionsOfUserID);
            StartActivityForResult(i, CommonActivity.REQUEST_VerifyMatchPage);
        }

        public void RefreshPage()
        {
            // The menu, the check boxes and the verify label are reset before the reload, so no
            // selection or stale match count stays on screen.
            menuList.HideMenu();
            menuList.HideCheckBox();
            adapter.HideCheckBox();
            lblVerifyMatch?.Hide();

            Populate();
            // RefreshTitle runs before the async Populate finishes, so it sees the old adapter,
            // whose check boxes are hidden above.
            RefreshTitle();
        }
        #endregion
    }
}
