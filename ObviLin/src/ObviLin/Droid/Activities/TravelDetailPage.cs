/*
 * Shows a single travel record, received as JSON in the intent, in a TravelDetailView placed under
 * the toolbar. Unless the page is read-only, it adds a MenuList with create-expense, hide and
 * unhide actions, opened and closed by a toolbar button that OnCreateOptionsMenu adds. Any action
 * that succeeds closes the page through Finish(bool), which returns Ok together with a flag
 * telling the caller to refresh. OnCreateOptionsMenu relies on menuList having been created in
 * OnCreate.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Widget;
using Android.Views;
using System;
using AndroidX.AppCompat.App;
using ObviLin.Droid.Controls;
using Newtonsoft.Json;
using SharedCode.Controller;
using Xamarin.Essentials;
using Android.Graphics.Drawables;

namespace ObviLin.Droid.Activities
{
    [Activity(Theme = "@style/AppTheme", ConfigurationChanges = Android.Content.PM.ConfigChanges.ScreenSize | Android.Content.PM.ConfigChanges.Orientation, ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    class TravelDetailPage : CommonActivityWithToolbar
    {
        public bool ReadOnlyMode;
        public SharedCode.Entity.TravelEntity travel;

        TravelController travelController;

        private MenuList menuList;
        private IMenuItem btnMenu;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // The default is true, so a caller that does not set this extra gets a read-only page
            // with no menu.
            this.ReadOnlyMode = this.Intent.GetBooleanExtra(CommonActivity.KEY_ReadOnly, true);
            // The travel arrives as JSON under KEY_Travel.
            this.travel = JsonConvert.DeserializeObject<SharedCode.Entity.TravelEntity>(this.Intent.GetStringExtra(CommonActivity.KEY_Travel) ?? "");
            SupportActionBar.Title = SharedCode.Lang.Text("m_562");

            travelController = new TravelController();

            if (!this.ReadOnlyMode)
            {
                menuList = new MenuList(this, toolbar.Id, 200);
                rootLayout.AddView(menuList);

                var btnCreateExpense = menuList.AddButton(this, "btnCreateExpense", Resource.Drawable.expense, SharedCode.Lang.Text("m_075"));
                var btnHide = menuList.AddButton(this, "btnHideTravel", Resource.Drawable.hide, SharedCode.Lang.Text("m_581"), travel.Hidden);
                var btnUnhide = menuList.AddButton(this, "btnUnhideTravel", Resource.Drawable.eye2, SharedCode.Lang.Text("m_606"), !travel.Hidden);

                btnCreateExpense.ClickAction(() =>
                {
                    // Only a positive report id from the selection callback leads to an expense; 0
                    // or less does nothing.
                    this.SelectReport(0, SharedCode.Session.ViewingTravelBookingsOfUserID, SharedCode.Lang.Text("m_607"), async(reportId) =>
                    {
                        if (reportId > 0)
                        {
                            // The expense is created for the user whose travel bookings are being
                            // viewed according to Session, in the chosen report, for this travel.
                            var result = await travelController.CreateExpense(SharedCode.Session.ViewingTravelBookingsOfUserID, reportId, travel.ID, null);
                            if (result)
                            {
                                // Closing happens only when the controller reports success; on
                                // failure the page stays open.
                                this.Finish(true);
                            }
                        }
                    });
                });

                btnHide.ClickAction(async() =>
                {
                    // The second argument chooses the direction: true hides the travel here, and
                    // false unhides it in the handler below.
                    var result = await travelController.HideTravel(travel.ID, true, new SharedCode.Loading(this));
                    if (result)
                    {
                        this.Finish(true);
                    }
                });

                btnUnhide.ClickAction(async () =>
                {
                    var result = await travelController.HideTravel(travel.ID, false, new SharedCode.Loading(this));
                    if (result)
                    {
                        this.Finish(true);
                    }
                });
            }

            // The body fills the space from below the toolbar down to the bottom of the root
            // layout.
            var body = new TravelDetailView(this, travel.ID);
            var layoutParams = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.WrapContent);
            layoutParams.AddRule(LayoutRules.Below, toolbar.Id);
            layoutParams.AddRule(LayoutRules.AlignParentBottom);
            body.LayoutParameters = layoutParams;
            rootLayout.AddView(body);
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            base.OnCreateOptionsMenu(menu);

            if (!this.ReadOnlyMode)
            {
                // The item id is generated at run time, so the only way to recognise this item
                // later is the btnMenu reference; ShowAsAction.Always keeps it visible as an icon
                // in the bar.
                btnMenu = menu.Add(0, View.GenerateViewId(), 1, Resource.String.m_317).SetIcon(Resource.Drawable.ic_menu_white);
                btnMenu.SetShowAsAction(ShowAsAction.Always);

                menuList.ShowBadgeOnBar(btnMenu);
            }
            return true;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // In read-only mode btnMenu is null, the comparison is false, and no menu is toggled.
            if (item.ItemId == btnMenu?.ItemId)
            {
                menuList.ToggleMenu();
            }
            // Every item, including the menu button, is still passed on to the base handler.
            return base.OnOptionsItemSelected(item);
        }

        public void Finish(bool needUpdateParent)
        {
            // The flag travels in the result intent under KEY_NeedUpdateParent, so the calling
            // page can decide whether to reload.
            var intent = new Intent();
            intent.PutExtra(CommonActivity.KEY_NeedUpdateParent, needUpdateParent);
            this.SetResult(Result.Ok, intent);
            this.Finish();
        }
    }

}
