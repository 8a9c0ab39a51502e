/*
 * Lets the user pick an authoring user from a list and hands the choice back to the calling
 * activity. The list arrives as JSON strings in the intent. If that extra is missing or empty, it
 * is fetched from UserController, excluding the ID passed in. Tapping a row returns that user as
 * JSON with Result.Ok and closes the page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content.PM;
using Android.Widget;
using Android.OS;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using ObviLin.Droid.Controls;
using Fragment = AndroidX.Fragment.App.Fragment;
using Android.Text.Method;
using Android.Content;
using Newtonsoft.Json;
using SharedCode.Entity;
using SharedCode.Controller;
using Android.Graphics;
using AndroidX.Lifecycle;
using SharedCode.WebService;

namespace ObviLin.Droid.Activities
{
    [Activity(Theme = "@style/AppTheme", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize, ScreenOrientation = ScreenOrientation.Portrait)]
    internal class SelectAuthoringUserPage : SelectDataListViewActivity
    {
        private long exculdedId;
        private List<UserEntity> userList;
        SelectUserAdapter adapter;
        private UserController userController;

        public SelectAuthoringUserPage() : base(false)
        {
        }

        protected override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // The ID defaults to 0 when the extra is absent.
            exculdedId = this.Intent.GetLongExtra(CommonActivity.KEY_ExculdedID, 0);

            // The list stays null when the extra is missing, which makes PopulateTable fetch it.
            userList = this.Intent.GetStringArrayListExtra(CommonActivity.KEY_UserAuthoringList)?.Select(s => JsonConvert.DeserializeObject<UserEntity>(s)).ToList();
            SetTitle(Resource.String.authorizing_user2);
            userController = new UserController();
            PopulateTable();
        }

        /// <summary>
        /// Being async void, this finishes after OnCreate returns, so the adapter is attached only
        /// once the fetch completes.
        /// </summary>
        public async void PopulateTable()
        {
            if (userList == null || userList.Count == 0)
            {
                userList = await userController.GetAuthoringUser(ItemTypeEnum.None, exculdedId);
            }

            adapter = new SelectUserAdapter(userList, SelectedID);
            adapter.RowClick += (s, obj) => { Finish(obj as UserEntity); };

            dataListView.SetAdapter(adapter);

            if (userList.Count == 0)
            {
                ShowNoData(Resource.String.nodata_user);
            }
        }

        /// <summary>
        /// A null user closes the page without setting a result, so the caller receives the
        /// cancelled default.
        /// </summary>
        private void Finish(UserEntity obj)
        {
            if (obj != null)
            {
                var intent = new Android.Content.Intent();
                intent.PutExtra(CommonActivity.KEY_User, JsonConvert.SerializeObject(obj));
                SetResult(Result.Ok, intent);
            }

            Finish();
        }
    }
}
