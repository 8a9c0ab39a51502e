/*
 * Turns swipes on LinkBankPage's rows into actions. OnChildDraw paints an orange background with a
 * refresh icon and a red background with a delete icon through the base class's drawing helper.
 * OnSwiped first resets the row, then either asks the page to add the link again or deletes it
 * through TransactionController, reloading the page's table in the callback.
 */
using Android.Graphics;
using Android.Graphics.Drawables;
using AndroidX.RecyclerView.Widget;
using ObviLin.Droid.Controls;
using SharedCode;
using SharedCode.Controller;

namespace ObviLin.Droid.Activities
{
    /// <summary>
    /// A right swipe links the account again (new bank login); a left swipe deletes the link
    /// after the controller's confirmation.
    /// </summary>
    class LinkBankSwipeCallback : CommonSwipeCallback
    {
        readonly LinkBankAdapter adapter;
        readonly LinkBankPage page;

        /// <summary>
        /// Left and Right are both passed, so a swipe either way reaches OnSwiped.
        /// </summary>
        public LinkBankSwipeCallback(LinkBankAdapter adapter, LinkBankPage page) : base(0, ItemTouchHelper.Left | ItemTouchHelper.Right)
        {
            this.adapter = adapter;
            this.page = page;
        }

        public override void OnChildDraw(Canvas c, RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder, float dX, float dY, int actionState, bool isCurrentlyActive)
        {
            base.OnChildDraw(c, recyclerView, viewHolder, dX, dY, actionState, isCurrentlyActive);

            // The drawables are fetched from the RecyclerView's context on each draw call.
            var relinkIcon = recyclerView.Context.GetDrawable(Resource.Drawable.icon_refresh);
            var relinkBackground = new ColorDrawable(Colour.Orange.AndroidColor);
            var deleteIcon = recyclerView.Context.GetDrawable(Resource.Drawable.icon_delete);
            var deleteBackground = new ColorDrawable(Colour.Red.AndroidColor);

            OnChildDraw(c, dX, viewHolder.ItemView, relinkBackground, relinkIcon, "", deleteBackground, deleteIcon, "");
        }

        public override void OnSwiped(RecyclerView.ViewHolder viewHolder, int direction)
        {
            var vh = (LinkBankHolder)viewHolder;
            // The row slides back in either case; a deleted link leaves the list on the reload.
            adapter.NotifyItemChanged(vh.BindingAdapterPosition);

            // A right swipe returns early, so it never reaches the delete call below.
            if (direction == ItemTouchHelper.Right)
            {
                page.AddLink(vh.ID);
                return;
            }

            // Any other direction deletes. The first callback sets needUpdateParent so the page
            // reports a change to its caller, then reloads the table. Loading(page) is passed as
            // the call's progress display.
            new TransactionController().DeletePlaidLink(vh.ID, () =>
            {
                page.needUpdateParent = true;
                page.PopulateTable();
            }, null, new Loading(page));
        }
    }
}
