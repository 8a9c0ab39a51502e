/*
 * Adds left and right swipe actions to travel rows. While a row is dragged, it draws a "pass"
 * action and a hide action; the hide action shows an unhide icon, colour and label when the trip
 * is already hidden. A right swipe asks the page to toggle the trip's hidden state, and a left
 * swipe asks it to create an expense. In both cases the row is rebound once the page's callback
 * runs, so the row is drawn again from its data.
 */
using System.Collections.Generic;
using Android.Graphics.Drawables;
using AndroidX.RecyclerView.Widget;
using ObviLin.Droid.Controls;
using ObviLin.Droid;
using SharedCode;
using static AndroidX.RecyclerView.Widget.RecyclerView;
using Android.Graphics;

namespace ObviLin.Droid.Activities
{
    internal class MyTravelSwipeCallback : CommonSwipeCallback
    {      
        private readonly MyTravelAdapter adapter;
        private readonly MyTravelPage page;

        private long vhId;

        /// <summary>
        /// 0 drag directions disables reordering; swipes are allowed both left and right.
        /// </summary>
        public MyTravelSwipeCallback(MyTravelAdapter adapter, MyTravelPage page) : base(0, ItemTouchHelper.Left | ItemTouchHelper.Right)
        {
            this.adapter = adapter;
            this.page = page;
        }

        public override void OnChildDraw(Android.Graphics.Canvas c, RecyclerView recyclerView, ViewHolder viewHolder, float dX, float dY, int actionState, bool isCurrentlyActive)
        {
            base.OnChildDraw(c, recyclerView, viewHolder, dX, dY, actionState, isCurrentlyActive);

            var passBtnIcon = recyclerView.Context.GetDrawable(Resource.Drawable.ic_check);
            var passBtnBg = new ColorDrawable(Colour.C_5CBDFF.AndroidColor);
            string passBtnText = Lang.Text("m_075");

            MyTravelHolder holder = (MyTravelHolder)viewHolder;
            // Hidden trips get an orange unhide action, and others get a red hide action; the pass
            // action is the same either way.
            if(holder.Travel.Hidden)
            {
                var hideBtnIcon = recyclerView.Context.GetDrawable(Resource.Drawable.ic_visible);
                var hideBtnBg = new ColorDrawable(Colour.Orange.AndroidColor);
                string hideBtnText = Lang.Text("m_606");
                OnChildDraw(c, dX, viewHolder.ItemView, hideBtnBg, hideBtnIcon, hideBtnText, passBtnBg, passBtnIcon, passBtnText);
            }
            else
            {
                var hideBtnIcon = recyclerView.Context.GetDrawable(Resource.Drawable.ic_hide);
                var hideBtnBg = new ColorDrawable(Android.Graphics.Color.Red);
                string hideBtnText = Lang.Text("m_581");
                OnChildDraw(c, dX, viewHolder.ItemView, hideBtnBg, hideBtnIcon, hideBtnText, passBtnBg, passBtnIcon, passBtnText);
            }
        }

        public override void OnSwiped(ViewHolder viewHolder, int direction)
        {
            MyTravelHolder vh = (MyTravelHolder)viewHolder;
            vhId = vh.ID;

            if (direction == ItemTouchHelper.Right)
            {
                List<long> expenseIDs = new List<long>() { vh.ID };
                // Passes the opposite of the current Hidden flag, so each right swipe toggles it.
                page.HideTravel(expenseIDs, !vh.Travel.Hidden, (b) => {
                    // Reads the holder's position when the callback runs, which may differ from
                    // its position at swipe time.
                    adapter.NotifyItemChanged(vh.BindingAdapterPosition);
                });
            }
            else if(direction == ItemTouchHelper.Left)
            {
                List<long> expenseIDs = new List<long>() { vh.ID };
                page.CreateExpense(expenseIDs, (b) => {
                    adapter.NotifyItemChanged(vh.BindingAdapterPosition);
                });
            }
            else
            {
                // Any other direction only rebinds the row, putting it back in place.
                adapter.NotifyItemChanged(vh.BindingAdapterPosition);
            }
        }
    }
}
