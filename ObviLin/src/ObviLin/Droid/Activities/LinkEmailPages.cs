/*
 * Supplies the rows, selection and swipe actions for the linked-email list. LinkEmailAdapter binds
 * each LinkEmailEntity into a LinkEmailHolder row with a coloured status badge, keeps the selected
 * ID, and calls the page's RefreshMenuList whenever the selection or the list changes.
 * LinkEmailHolder forwards taps to the adapter and carries the row's ID and verified flag, so the
 * swipe code can act without the list. LinkEmailSwipeCallback draws the swipe backgrounds and, on
 * release, either resends verification or deletes the address through WalletController, then
 * updates the adapter or reloads the page.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using ObviLin.Droid.Common;
using ObviLin.Droid.Controls;
using SharedCode;
using SharedCode.Controller;
using SharedCode.Entity;

namespace ObviLin.Droid.Activities
{
    class LinkEmailAdapter : CommonAdapter
    {
        /// <summary>
        /// The list object passed in by the page, not a copy, so DeleteRow changes the page's list
        /// too.
        /// </summary>
        public List<LinkEmailEntity> dataList;

        public LinkEmailAdapter(List<LinkEmailEntity> dataList, Action refreshMenuListCallback) : base(refreshMenuListCallback)
        {
            this.dataList = dataList;
            // Starts empty, so no row is highlighted and RefreshMenuList hides the selection
            // buttons.
            SelectedIDs = new List<long>();
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var vH = holder as LinkEmailHolder;
            var data = dataList[position];
            vH.ID = data.ID;
            vH.EmailAddress.Text = data.EmailAddress;
            vH.Verify.Text = data.Verified ? Lang.Text("m_316") : Lang.Text("m_309");

            var color = data.Verified ? Colour.C_14C84B.AndroidColor : Colour.C_FF5555.AndroidColor;
            // Two equal colours turn the gradient into a solid fill with 4 dp corners; a new
            // drawable is made on every bind, so recycled rows never share one.
            var drawable = new GradientDrawable(GradientDrawable.Orientation.TopBottom, new int[] { color, color });
            drawable.SetCornerRadius(Tools.ConvertDpToPixel(4f));
            vH.Verify.Background = drawable;

            // The row whose ID equals SelectedIDs[0] gets white text on grey and every other row
            // is reset to black on light, which matters because holders are reused for other rows.
            vH.EmailAddress.SetTextColor(SelectedIDs.Count > 0 && SelectedIDs[0] == data.ID ? Color.White : Color.Black);
            vH.ItemView.SetBackgroundColor(SelectedIDs.Count > 0 && SelectedIDs[0] == data.ID ? Colour.C_888888.AndroidColor : Colour.C_FAFAFA.AndroidColor);

            // Copied onto the holder so the swipe callback can choose its action without looking
            // up the list.
            vH.verified = data.Verified;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            int Dp6 = Tools.ConvertDpToPixel(6);
            int Dp20 = Tools.ConvertDpToPixel(20);

            var layout = new RelativeLayout(parent.Context);
            layout.Id = View.GenerateViewId();
            RelativeLayout.LayoutParams layoutparams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            layout.LayoutParameters = layoutparams;
            layout.SetPadding(0, 0, 0, 0);
            layout.SetBackgroundColor(Colour.C_FAFAFA.AndroidColor);

            var lblVerify = new TextView(parent.Context);
            lblVerify.Id = View.GenerateViewId();
            lblVerify.SetPadding(Dp6, Dp6, Dp6, Dp6);
            lblVerify.SetTextSize(ComplexUnitType.Dip, 15f);
            lblVerify.SetTextColor(Color.White);
            lblVerify.TextAlignment = TextAlignment.Center;
            lblVerify.SetLines(1);          
            // The badge is a fixed 100 dp wide at the end edge, vertically centred, with a 20 dp
            // end margin.
            layoutparams = new RelativeLayout.LayoutParams(Tools.ConvertDpToPixel(100f), ViewGroup.LayoutParams.WrapContent);
            layoutparams.AddRule(LayoutRules.AlignParentEnd);
            layoutparams.AddRule(LayoutRules.CenterVertical);
            layoutparams.SetMargins(0, 0, Dp20, 0);
            lblVerify.LayoutParameters = layoutparams;
            layout.AddView(lblVerify);

            var lblEmailAddress = new TextView(parent.Context);
            lblEmailAddress.Id = View.GenerateViewId();
            lblEmailAddress.SetPadding(Dp20, Dp20, Dp6, Dp20);
            lblEmailAddress.SetTextSize(ComplexUnitType.Dip, 15f);
            lblEmailAddress.SetTextColor(Color.Black);
            lblEmailAddress.TextAlignment = TextAlignment.TextStart;
            layoutparams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            layoutparams.AddRule(LayoutRules.AlignParentStart);
            // The email label runs from the start edge up to the badge and spans the full row
            // height.
            layoutparams.AddRule(LayoutRules.StartOf, lblVerify.Id);
            layoutparams.AddRule(LayoutRules.AlignParentTop);
            layoutparams.AddRule(LayoutRules.AlignParentBottom);
            lblEmailAddress.LayoutParameters = layoutparams;
            layout.AddView(lblEmailAddress);

            // layout has no parent yet, so RootView is layout itself; RowClickHandler becomes the
            // holder's tap listener.
            var view = new LinkEmailHolder(layout.RootView, RowClickHandler);
            view.EmailAddress = lblEmailAddress;
            view.Verify = lblVerify;
            return view;
        }

        public override int ItemCount
        {
            get
            {
                // Reports zero rows when no list was given.
                return dataList?.Count ?? 0;
            }
        }

        public void RowClickHandler(int position, LinkEmailHolder vh)
        {
            LinkEmailEntity obj = dataList[position];
            // The selection is replaced rather than added to, so this handler leaves exactly one
            // ID; tapping the selected row again keeps it selected.
            SelectedIDs = new List<long> { obj.ID };
            // A full rebind so the previously highlighted row is repainted too.
            base.NotifyDataSetChanged();
            RefreshMenuList();
            RowClick?.Invoke(this, obj);
        }

        public event EventHandler<LinkEmailEntity> RowClick;

        public void DeleteRow(int position)
        {
            // The ID is read before RemoveAt, since afterwards the index points at the next row.
            var id = dataList[position].ID;
            dataList.RemoveAt(position);
            SelectedIDs.Remove(id);
            // Animates only this removal instead of rebinding every row; RefreshMenuList then
            // hides the buttons if the removed row was the selected one.
            NotifyItemRemoved(position);
            RefreshMenuList();
        }
    }

    class LinkEmailHolder : RecyclerView.ViewHolder
    {
        public long ID { get; set; } = 0;

        public TextView EmailAddress { get; set; }

        public TextView Verify { get; set; }

        public bool verified;

        public LinkEmailHolder(View itemView, Action<int, LinkEmailHolder> listener)
            : base(itemView)
        {
            // LayoutPosition is read at tap time, so it reflects the row's current place after
            // earlier removals.
            itemView.Click += (s, e) => listener(LayoutPosition, this);
        }
    }

    class LinkEmailSwipeCallback : CommonSwipeCallback
    {
        readonly LinkEmailAdapter adapter;
        readonly LinkEmailPage page;
        /// <summary>
        /// No drag directions; rows can be swiped both left and right.
        /// </summary>
        public LinkEmailSwipeCallback(LinkEmailAdapter adapter, LinkEmailPage page) : base(0, ItemTouchHelper.Left | ItemTouchHelper.Right)
        {
            this.adapter = adapter;
            this.page = page;
        }

        public override void OnChildDraw(Canvas c, RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder, float dX, float dY, int actionState, bool isCurrentlyActive)
        {
            // The default drawing runs first, then the action backgrounds are drawn over it.
            base.OnChildDraw(c, recyclerView, viewHolder, dX, dY, actionState, isCurrentlyActive);
            var vh = (LinkEmailHolder)viewHolder;

            var editIcon = recyclerView.Context.GetDrawable(Resource.Drawable.icon_edit);
            var leftIcon = new ColorDrawable(Colour.Red.AndroidColor);
            var lefttext = "";
            // Unverified rows also get an orange background with a refresh icon for the resend
            // swipe; verified rows only get the red one with the edit icon. All texts are empty.
            if (!vh.verified)
            {
                var rightIcon = recyclerView.Context.GetDrawable(Resource.Drawable.icon_refresh);
                var rightTextBackground = new ColorDrawable(Colour.Orange.AndroidColor);
                var rightText = "";

                base.OnChildDraw(c, dX, viewHolder.ItemView, leftIcon, editIcon, lefttext, rightTextBackground, rightIcon, rightText);
                return;
            }

            base.OnChildDraw(c, dX, viewHolder.ItemView, leftIcon, editIcon, lefttext);
        }

        public override void OnSwiped(RecyclerView.ViewHolder viewHolder, int direction)
        {
            var vh = (LinkEmailHolder)viewHolder;
            var resend = false;
            // Only a left swipe on an unverified row resends; any right swipe, and a left swipe on
            // a verified row, deletes. A verified row swiped left therefore goes to
            // DeleteLinkEmail.
            if (!vh.verified && direction == ItemTouchHelper.Left)
            {
                resend = true;
            }

            var walletController = new WalletController();
            if (resend)
            {
                // A successful resend reloads the whole table.
                walletController.ResendVerificationLinkEmail(vh.ID, vh.EmailAddress.Text, () =>
                {
                    page.PopulateTable();
                }, () =>
                {
                    // On failure the row is rebound at its current position, which brings the
                    // swiped-out view back into the list.
                    adapter.NotifyItemChanged(vh.BindingAdapterPosition);
                }, new Loading(page));
            }
            else
            {
                walletController.DeleteLinkEmail(vh.ID, () =>
                {
                    // On success the row is removed in place, and only an emptied list is reloaded.
                    adapter.DeleteRow(vh.BindingAdapterPosition);
                    if (adapter.ItemCount == 0)
                    {
                        page.PopulateTable();
                    }
                }, () =>
                {
                    // A failed delete restores the row in the same way.
                    adapter.NotifyItemChanged(vh.BindingAdapterPosition);
                }, new Loading(page));
            }           
        }


    }

}
