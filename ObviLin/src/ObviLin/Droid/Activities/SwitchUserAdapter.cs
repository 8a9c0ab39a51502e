/*
 * Lists locally stored user accounts keyed by email address and marks the current one. The user
 * can swipe any other account away. SwitchUserSwipeCallback shares the adapter, draws a red
 * background and dismiss icon while a row is swiped, and then asks
 * NotifierController.DeleteUserDevice to remove that email. The local record and the row are
 * removed only when that call returns true. The row whose ID equals adapter.selectedId gets
 * neither the swipe drawing nor the deletion.
 */
using Android.Content;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using SharedCode.Controller;
using System.Collections.Generic;
using ObviLin.Droid.Controls;

namespace ObviLin.Droid.Activities
{
    class SwitchUserAdapter : SelectAdapter
    {
        /// <summary>
        /// Public so the swipe callback can protect the selected account; RowSelected changes it on
        /// each tap.
        /// </summary>
        public string selectedId;
        public List<UserLocalEntity> dataList;

        public event System.EventHandler<UserLocalEntity> RowClick;

        //============================================

        public SwitchUserAdapter(List<UserLocalEntity> dataList, string selectedId) : base()
        {
            this.dataList = dataList;
            this.selectedId = selectedId;
        }

        //============================================

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var viewHolder = (SelectViewHolder)holder;
            var data = dataList[position];

            // The email address doubles as the row ID, which the swipe callback reads to pick the
            // account to delete.
            viewHolder.ID = data.EmailAddress;
            viewHolder.Title.Text = data.UserName;
            viewHolder.SubTitle.Text = data.EmailAddress;
            viewHolder.ImgSelected.Visibility = selectedId == data.EmailAddress ? ViewStates.Visible : ViewStates.Gone;
        }

        public override int ItemCount => this.dataList?.Count ?? 0;

        public override void RowSelected(int position)
        {
            var obj = dataList[position];
            this.selectedId = obj.EmailAddress;
            this.NotifyDataSetChanged();

            RowClick?.Invoke(this, obj);
        }

        //============================================

        public void DeleteItem(int position)
        {
            // The entry is removed from the backing list before the removal is announced, because
            // ItemCount reads that list when RecyclerView animates the change.
            dataList.RemoveAt(position);
            NotifyItemRemoved(position);
        }
    }

    //============================================

    class SwitchUserSwipeCallback : ItemTouchHelper.SimpleCallback {

        SwitchUserAdapter adapter;

        /// <summary>
        /// Zero drag directions disables reordering; rows can be swiped left or right.
        /// </summary>
        public SwitchUserSwipeCallback(SwitchUserAdapter adapter) : base(0, ItemTouchHelper.Left | ItemTouchHelper.Right)
        {
            this.adapter = adapter;
        }

        public override bool OnMove(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder, RecyclerView.ViewHolder target)
        {
            return false;
        }

        public override void OnChildDraw(Android.Graphics.Canvas c, RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder, float dX, float dY, int actionState, bool isCurrentlyActive)
        {
            var viewHolder2 = (SelectViewHolder)viewHolder;
            // For the selected account, base.OnChildDraw is skipped, so the row is not translated
            // and nothing is drawn behind it.
            if (viewHolder2.ID == adapter.selectedId) return;

            base.OnChildDraw(c, recyclerView, viewHolder, dX, dY, actionState, isCurrentlyActive);


            var itemView = viewHolder.ItemView;
            var background = new Android.Graphics.Drawables.ColorDrawable(Android.Graphics.Color.Red);
            var icon = recyclerView.Context.GetDrawable(Resource.Drawable.ListViewDismiss);

            // The gap that centres the icon vertically is reused as its horizontal inset. With a
            // row height of 120 and an icon height of 48, the margin is 36, and the icon spans
            // Top+36 to Top+84.
            int iconMargin = (itemView.Height - icon.IntrinsicHeight) / 2;
            int iconTop = itemView.Top + (itemView.Height - icon.IntrinsicHeight) / 2;
            int iconBottom = iconTop + icon.IntrinsicHeight;

            if (dX > 0)
            {
                // On a right swipe, the red area grows from the left edge by dX. The icon sits
                // from Left+margin to Left+margin+width.
                background.SetBounds(itemView.Left, itemView.Top, itemView.Left + ((int)dX), itemView.Bottom);
                var lef = itemView.Left + iconMargin + icon.IntrinsicWidth;
                var rig = itemView.Left + iconMargin;
                icon.SetBounds(rig, iconTop, lef, iconBottom);
            }
            else if (dX < 0)
            {
                // On a left swipe, dX is negative, so the red area starts dX pixels inside the
                // right edge. The icon is inset by the margin from the right.
                background.SetBounds(itemView.Right + ((int)dX), itemView.Top, itemView.Right, itemView.Bottom);
                var lef = itemView.Right - iconMargin - icon.IntrinsicWidth;
                var rig = itemView.Right - iconMargin;
                icon.SetBounds(lef, iconTop, rig, iconBottom);
            }
            else
                background.SetBounds(0, 0, 0, 0);

            background.Draw(c);
            icon.Draw(c);
        }

        public override async void OnSwiped(RecyclerView.ViewHolder viewHolder, int direction)
        {
            var viewHolder2 = (SelectViewHolder)viewHolder;
            var emailAddress = viewHolder2.ID;
            // The current account can never be deleted by swiping.
            if (emailAddress == adapter.selectedId) return;

            var notifierController = new NotifierController();
            // The loading indicator is tied to MainApplication.CurrenyActivity while the server
            // call runs.
            var ret = await notifierController.DeleteUserDevice(emailAddress, new SharedCode.Loading(MainApplication.CurrenyActivity));
            if (ret)
            {
                // Local deletion happens only after the server reports success. The row position
                // is read after the await, once the removal goes ahead.
                DbController.DeleteUserLocal(emailAddress);
                adapter.DeleteItem(viewHolder.AdapterPosition);
            }
        }
    }
}
