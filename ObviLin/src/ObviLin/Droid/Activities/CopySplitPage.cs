/*
 * Shows a list of expenses in a selectable list and passes the chosen ones to
 * ExpenseController.CopySplit together with a source expense ID. The ID and the expenses come from
 * the launching intent, with each expense stored as a JSON string. The adapter calls back into
 * RefreshMenuList whenever the selection changes, which shows the save buttons only while at least
 * one row is checked. A successful copy sets needUpdateParent and closes the page, and Finish then
 * returns that flag to the caller as an OK result.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Android.Runtime;
using Android.OS;
using Android.Content;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using ObviLin.Droid.Controls;
using SharedCode;
using SharedCode.Entity;
using SharedCode.Controller;
using Newtonsoft.Json;
using AndroidX.ConstraintLayout.Widget;
using AndroidX.AppCompat.Widget;
using AndroidX.CoordinatorLayout.Widget;

namespace ObviLin.Droid.Activities
{
    [Activity(Theme = "@style/AppTheme", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize, ScreenOrientation = ScreenOrientation.Portrait, Label = "@string/m_666")]
    class CopySplitPage : RecyclerViewActivity
    {
        ExpenseController expenseController;

        MenuList menuList;
        IMenuItem btnSaveInBar, btnMenu;
        MenuButton btnSave;

        List<ExpenseEntity> expenseList;
        long expenseId;
        CopySplitAdapter adapter;

        public CopySplitPage() : base(false)
        {
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // A missing extra yields 0, which PopulateTable and CopySplit both treat as having no
            // source expense.
            this.expenseId = this.Intent.GetLongExtra(KEY_ExpenseID, 0);
            // Each string holds one JSON-serialized ExpenseEntity; when the extra is absent the
            // list stays null.
            this.expenseList = this.Intent.GetStringArrayListExtra(KEY_ExpenseList)?.Select(s => JsonConvert.DeserializeObject<ExpenseEntity>(s)).ToList();

            FilterOn = true;
            expenseController = new ExpenseController();

            menuList = new MenuList(this, toolbar.Id, 200);

            rootLayout.AddView(menuList);
            this.btnSave = menuList.AddButton(this, "btnSave", 2131165452, Lang.Text(2131821304), true, false, false);
            var btnApplyToAll = menuList.AddButton(this, "btnApplyToAll", 2131165452, Lang.Text(2131821303));
            btnSave.ClickAction(() =>
            {
                var selectedExpenseList = new List<ExpenseEntity>();
                // Each selected ID is looked up in expenseList, and an ID with no matching expense
                // is skipped rather than failing.
                foreach (var id in adapter.SelectedIDs)
                {
                    var expense = expenseList.Where(w => w.ID == id).FirstOrDefault();
                    if (expense != null)
                    {
                        selectedExpenseList.Add(expense);
                    }
                }
                CopySplit(selectedExpenseList);
            });

            btnApplyToAll.ClickAction(() =>
            {
                CopySplit(expenseList);
            });

            PopulateTable();
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            base.OnCreateOptionsMenu(menu);

            // The toolbar save icon starts hidden, and RefreshMenuList shows it once a row is
            // selected.
            btnSaveInBar = menu.Add(0, View.GenerateViewId(), 0, 2131821304).SetIcon(2131165452);
            btnSaveInBar.SetShowAsAction(Android.Views.ShowAsAction.Always);
            btnSaveInBar.SetVisible(false);

            btnMenu = menu.Add(0, View.GenerateViewId(), 1, 2131821019).SetIcon(2131165444);
            btnMenu.SetShowAsAction(Android.Views.ShowAsAction.Always);
            menuList.ShowBadgeOnBar(btnMenu);

            return true;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // The toolbar icon runs the same click action as the menu-list save button, so both
            // paths perform an identical copy.
            if (item.ItemId == btnSaveInBar.ItemId) btnSave.ClickAction();
            else if (item.ItemId == btnMenu.ItemId) menuList.ToggleMenu();

            return base.OnOptionsItemSelected(item);
        }

        public override void Finish()
        {
            // This is only true after CopySplit succeeded, and it tells the calling activity that
            // it must reload.
            if (needUpdateParent)
            {
                var intent = new Intent();
                intent.PutExtra(KEY_NeedUpdateParent, needUpdateParent);
                SetResult(Result.Ok, intent);
            }

            base.Finish();
        }

        public override bool QueryTextChange(string s)
        {
            adapter.Filter.InvokeFilter(s);
            return true;
        }

        public void CopySplit(List<ExpenseEntity> list)
        {
            // Nothing happens when there is no source expense or the list is null or empty; the
            // success callback marks the parent for update and closes the page.
            if (this.expenseId > 0 && list?.Count > 0)
                this.expenseController.CopySplit(this.expenseId, list, () =>
                {
                    needUpdateParent = true;
                    this.Finish();

                }, null, new Loading(this));
        }

        public void PopulateTable()
        {
            if (expenseId == 0 || expenseList?.Count() == 0) Finish();

            // Passing RefreshMenuList lets every selection change in the adapter update the save
            // buttons.
            adapter = new CopySplitAdapter(expenseList, RefreshMenuList);
            dataListView.SetAdapter(adapter);

            RefreshMenuList();
        }

        public override void RefreshMenuList()
        {
            // This method can be reached before PopulateTable has created the adapter.
            if (adapter == null) return;

            // A null SelectedIDs counts as no selection, which keeps both save buttons hidden.
            menuList.GetBtn("btnSave").Hidden = !(adapter.SelectedIDs?.Count > 0);
            btnSaveInBar?.SetVisible(adapter.SelectedIDs?.Count > 0);
        }
    }
}
