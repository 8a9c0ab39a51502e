/*
 * Shows the comments of a report or expense in a list above a comment editor that is pinned to the
 * bottom of the page. There are two paths, chosen by requestId. A saved item fetches its comments
 * from ExpenseController and posts new ones there, reloading the list after each post. An unsaved
 * one keeps the list it was handed and appends new comments to it locally. Both paths set
 * needUpdateParent, which Finish reads to send the list back to the caller. CommentAdapter holds a
 * reference to the current list, so ShowList must hand it any replacement.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Newtonsoft.Json;
using ObviLin.Droid.Controls;
using SharedCode;
using SharedCode.Controller;
using SharedCode.Entity;

namespace ObviLin.Droid.Activities
{
    /// <summary>
    /// Comments of a report or an expense (KEY_RequestID, KEY_IsReport), with an editor below the
    /// list. A saved item (ID above 0) reads and posts its comments on the server; an unsaved
    /// expense keeps them in KEY_CommentList marked NeedSave, and its edit page posts them after
    /// the first save. After an addition the list goes back in KEY_CommentList, its count in
    /// KEY_Num.
    /// </summary>
    [Activity(Label = "@string/m_069", Theme = "@style/AppTheme", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize, ScreenOrientation = ScreenOrientation.Portrait)]
    class CommentPage : RecyclerViewActivity
    {
        /// <summary>
        /// The value 0, which is also the default when the extra is missing, means the item is not
        /// yet on the server and comments stay local.
        /// </summary>
        long requestId;
        bool isReport;
        /// <summary>
        /// This reference is replaced by LoadComments and added to by AddComment. The adapter sees
        /// the change only through ShowList.
        /// </summary>
        List<CommentEntity> commentList;
        CommentAdapter adapter;
        InputItemTextField txtComment;
        IMenuItem btnAdd;
        ExpenseController expenseController;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetTitle(Resource.String.m_069);

            expenseController = new ExpenseController();
            requestId = Intent.GetLongExtra(KEY_RequestID, 0);
            isReport = Intent.GetBooleanExtra(KEY_IsReport, false);
            // A missing extra is read as an empty string, and a null result from deserializing
            // falls back to an empty list. The local path therefore always has a list to append
            // to.
            commentList = JsonConvert.DeserializeObject<List<CommentEntity>>(Intent.GetStringExtra(KEY_CommentList) ?? "") ?? new List<CommentEntity>();

            // The editor sits at the bottom and the list fills the space between it and the
            // toolbar.
            txtComment = new InputItemTextField(this, Resource.String.m_769, false, false, "", ValidateType.Null, null, null, false, () => RefreshMenuList(), true, 2);
            // The editor is placed first because the list's Above rule below refers to its Id.
            var lp = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            lp.AddRule(LayoutRules.AlignParentBottom);
            txtComment.LayoutParameters = lp;
            txtComment.SetBackgroundColor(Color.White);
            txtComment.SetPadding(0, 0, 0, Dp15);
            rootLayout.AddView(txtComment);

            lp = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            lp.AddRule(LayoutRules.Below, toolbar.Id);
            // The list is anchored under the toolbar and above the editor, so the last rows are
            // never covered by the input.
            lp.AddRule(LayoutRules.Above, txtComment.Id);
            dataListView.LayoutParameters = lp;

            adapter = new CommentAdapter(commentList);
            dataListView.SetAdapter(adapter);

            if (requestId > 0)
            {
                // The adapter is already bound to the passed-in list, so that list shows briefly
                // until the server's list replaces it.
                LoadComments();
            }
            else
            {
                ShowList();
            }
        }

        void LoadComments()
        {
            expenseController.GetComments(requestId, isReport, (isLocked, list) =>
            {
                // Replaces the list with a new object, which is why ShowList points the adapter at
                // it again.
                commentList = list ?? new List<CommentEntity>();
                // Locked comments can be read but no longer added.
                txtComment.Hidden = isLocked;
                ShowList();
            }, GetLoading());
        }

        void ShowList()
        {
            // Without this assignment, the adapter would keep showing the list it held before a
            // reload.
            adapter.dataList = commentList;
            adapter.NotifyDataSetChanged();
            if (commentList.Count > 0)
                HideNoData();
            else
                ShowNoData();
        }

        /// <summary>
        /// This method is async void, so a failure in the awaited call is not seen by
        /// OnOptionsItemSelected, which returns right away.
        /// </summary>
        async void AddComment()
        {
            var text = txtComment.GetValue()?.Trim();
            // Text that trims to nothing is ignored, which matches RefreshMenuList disabling Add
            // for text that is only whitespace.
            if (string.IsNullOrEmpty(text))
                return;

            if (requestId > 0)
            {
                // Add stays disabled while the post is pending, so a second tap cannot send the
                // same text twice.
                SetEnabledAndAlpha(btnAdd, false);
                var loading = GetLoading();
                loading.Show();
                var ok = await expenseController.AddComment(requestId, text, isReport);
                loading.Hide();
                if (!ok)
                {
                    // On failure the typed text is kept, and the button is re-enabled from that
                    // text for another try.
                    RefreshMenuList();
                    return;
                }
                txtComment.SetValue("", true);
                needUpdateParent = true;
                // The server's list is fetched again rather than the new comment being appended
                // locally, so the list picks up the author, time and order that the server
                // records.
                LoadComments();
            }
            else
            {
                // The comment is stamped with the current user and the UTC time. NeedSave marks it
                // for posting once the expense has been saved.
                commentList.Add(new CommentEntity
                {
                    UserID = Session.UserID,
                    UserName = Session.UserName,
                    DateTime = DateTime.UtcNow,
                    Comment = text,
                    NeedSave = true,
                });
                txtComment.SetValue("", true);
                needUpdateParent = true;
                ShowList();
            }
        }

        public override void RefreshMenuList()
        {
            SetEnabledAndAlpha(btnAdd, !string.IsNullOrWhiteSpace(txtComment?.GetValue()));
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            base.OnCreateOptionsMenu(menu);
            btnAdd = menu.Add(0, View.GenerateViewId(), 0, Resource.String.m_290).SetIcon(Resource.Drawable.ic_comment);
            btnAdd.SetShowAsAction(ShowAsAction.Always);
            RefreshMenuList();
            return true;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (btnAdd != null && item.ItemId == btnAdd.ItemId)
            {
                AddComment();
                return true;
            }
            if (item.ItemId == Android.Resource.Id.Home)
            {
                Finish();
                return true;
            }
            // Other menu items are not passed to the base class.
            return false;
        }

        public override void Finish()
        {
            // Only an addition returns a result; otherwise the caller keeps its own list.
            if (needUpdateParent)
            {
                var intent = new Intent();
                // The list is returned as JSON under the same key it arrived with, together with
                // its count.
                intent.PutExtra(KEY_CommentList, JsonConvert.SerializeObject(commentList));
                intent.PutExtra(KEY_Num, commentList.Count);
                intent.PutExtra(KEY_NeedUpdateParent, true);
                SetResult(Result.Ok, intent);
            }
            base.Finish();
        }
    }

    /// <summary>
    /// One row per comment: author and time above, the text below.
    /// </summary>
    class CommentAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// The page replaces this list directly, so it is public. It may be null, which ItemCount
        /// treats as empty.
        /// </summary>
        public List<CommentEntity> dataList;

        public CommentAdapter(List<CommentEntity> dataList)
        {
            this.dataList = dataList;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var vMain = new LinearLayout(parent.Context);
            vMain.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            vMain.Orientation = Orientation.Vertical;
            vMain.SetPadding(Tools.ConvertDpToPixel(20), Tools.ConvertDpToPixel(10), Tools.ConvertDpToPixel(20), Tools.ConvertDpToPixel(10));
            vMain.SetBackgroundColor(Colour.C_FAFAFA.AndroidColor);

            var title_tv = new TextView(parent.Context);
            title_tv.SetTextSize(ComplexUnitType.Dip, 13);
            title_tv.SetTextColor(Colour.C_888888.AndroidColor);
            vMain.AddView(title_tv);

            var subTitle_tv = new TextView(parent.Context);
            subTitle_tv.SetTextSize(ComplexUnitType.Dip, 16);
            subTitle_tv.SetTextColor(Color.Black);
            vMain.AddView(subTitle_tv);

            return new TwoLineViewHolder(vMain) { Title = title_tv, SubTitle = subTitle_tv };
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var item = holder as TwoLineViewHolder;
            var src = dataList[position];
            // Two spaces separate the author from the localised time.
            item.Title.Text = $"{src.UserName}  {Lang.Time(src.DateTime)}";
            item.SubTitle.Text = src.Comment;
            // New comments from others are shown in bold until they have been read.
            item.SubTitle.SetTypeface(Typeface.Default, src.IsNewComment > 0 ? TypefaceStyle.Bold : TypefaceStyle.Normal);
        }

        /// <summary>
        /// The count is 0 while the list is null, so no row is bound before a list is set.
        /// </summary>
        public override int ItemCount => dataList?.Count ?? 0;
    }

    /// <summary>
    /// A row of two text lines; also used by LogPage.
    /// </summary>
    class TwoLineViewHolder : RecyclerView.ViewHolder
    {
        public TextView Title { get; set; }
        public TextView SubTitle { get; set; }

        public TwoLineViewHolder(View itemView) : base(itemView)
        {
        }
    }
}
