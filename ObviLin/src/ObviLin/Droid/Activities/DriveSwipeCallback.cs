/*
 * Handles left and right swipes on drive rows in a RecyclerView. It draws an arrow that grows
 * behind the moved row and picks an action by how far the row has moved. While the user drags it
 * also tints the page's header view. ChangeAct records the current action on each drawn frame.
 * OnSelectedChanged notes the trip when a swipe starts. When the touch ends it passes any non-zero
 * action to the owning page, and restores the row if the page declines. Exactly one of page and
 * personalPage is set, by the constructor used, so each ?. pair reaches a single page.
 */
using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using SharedCode;
using SharedCode.Controller;

namespace ObviLin.Droid.Activities
{
    /// <summary>
    /// SimpleCallback built with drag directions 0 and swipe directions 12, which is
    /// ItemTouchHelper's Left (4) combined with Right (8). Rows can be swiped both ways but never
    /// dragged.
    /// </summary>
    class DriveSwipeCallback : ItemTouchHelper.SimpleCallback
    {
        DriveAdapter adapter;
        DrivePage page;
        DrivePersonalPage personalPage;

        long vhId;

        /// <summary>
        /// The pending action, cast to SideActionType when the touch ends. Values: -2 is a
        /// rightward swipe past 140dp, -1 a rightward swipe past 90dp, 1 a leftward swipe past
        /// 90dp, and 0 nothing.
        /// </summary>
        int actId;

        /// <summary>
        /// The colour, icon and caption for leftward swipes; these are the only things that differ
        /// between the two pages.
        /// </summary>
        EPColor rightColor;
        int rightIconResId;
        string rightText;

        /// <summary>
        /// Set when a swipe starts and read when the touch ends, because the idle notification
        /// carries no holder.
        /// </summary>
        TripEntity selectedTrip;

        /// <summary>
        /// For the drive page, a leftward swipe means exclude.
        /// </summary>
        public DriveSwipeCallback(DriveAdapter adapter, DrivePage page) : base(0, 12)
        {
            this.adapter = adapter;
            this.page = page;

            rightColor = Colour.MapPointEnd;
            rightIconResId = Resource.Drawable.ic_remove;
            rightText = Lang.Text(Resource.String.SideAction_Left_Exclude);
        }

        /// <summary>
        /// For the personal page, a leftward swipe means delete, shown in red.
        /// </summary>
        public DriveSwipeCallback(DriveAdapter adapter, DrivePersonalPage page) : base(0, 12)
        {
            this.adapter = adapter;
            personalPage = page;

            rightColor = Colour.Red;
            rightIconResId = Resource.Drawable.ic_delete_f;
            rightText = Lang.Text(Resource.String.SideAction_Left_Delete);
        }

        public override void OnChildDraw(Canvas c, RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder,
            float dX, float dY, int actionState, bool isCurrentlyActive)
        {
            // Views of other holder types get neither the default translation nor the decorations.
            if (!(viewHolder is DriveHolder)) return;

            base.OnChildDraw(c, recyclerView, viewHolder, dX, dY, actionState, isCurrentlyActive);

            DriveHolder holder = (DriveHolder)viewHolder;

            // All sizes are converted from dp to pixels on each frame, so the swipe distances
            // behave the same at any screen density.
            int threshold = Tools.ConvertDpToPixel(90);
            int threshold2 = Tools.ConvertDpToPixel(140);
            int lineWidth = Tools.ConvertDpToPixel(30);
            int triangleDepth = Tools.ConvertDpToPixel(80);
            int controlButton = Tools.ConvertDpToPixel(30);
            int topMargin = Tools.ConvertDpToPixel(10);
            int txtSize = Tools.ConvertDpToPixel(16);

            int l = holder.ItemView.Left;
            int t = holder.ItemView.Top;
            int b = holder.ItemView.Bottom;
            int r = holder.ItemView.Right;

            bool leftActions = true;

            // A positive dX means the row moves right and uncovers the map actions on its left.
            if (dX > 0)
            {
                // LEFT

                if (dX > threshold)
                {
                    if (dX > threshold2)
                    {
                        ChangeAct(-2, holder.ItemView);
                    }
                    else
                    {
                        ChangeAct(-1, holder.ItemView);
                    }
                }
                else
                {
                    ChangeAct(0);
                }

                var p = new Paint();
                var path = new Path();
                p.SetStyle(Paint.Style.Fill);
                // The arrow turns to the action colour only after the 90dp threshold; before that
                // it stays grey to show that letting go does nothing.
                p.Color = dX > threshold ? Colour.MapPointStart.AndroidColor : Colour.C_AAAAAA.AndroidColor;
                p.AntiAlias = true;

                // While the swipe is short, the shape is a triangle whose height grows with dX:
                // height = 80/30 × dX. At dX=15dp the triangle is 40dp tall and centred on the
                // row.
                if (dX <= lineWidth)
                {
                    var w = triangleDepth / (lineWidth * 1f) * dX;
                    var y = (b - t - w) / 2f;

                    path.MoveTo(l, t + y);
                    path.LineTo(l + dX, t + (b - t) / 2);
                    path.LineTo(l, b - y);
                }
                else
                {
                    // Past 30dp the shape is a fixed 80dp-tall bar that ends in a 30dp point at
                    // the row's moving edge.
                    var y = (b - t - triangleDepth) / 2;

                    path.MoveTo(l, t + y);
                    path.LineTo(l + dX - lineWidth, t + y);
                    path.LineTo(l + dX, t + (b - t) / 2);
                    path.LineTo(l + dX - lineWidth, b - y);
                    path.LineTo(l, b - y);
                }

                c.DrawPath(path, p);

                var d = recyclerView.Context.GetDrawable(Resource.Drawable.ic_map);
                d.SetTint((int)Color.White);

                int left, top;
                // The icon is centred vertically and then raised 10dp to leave room for the
                // caption below it.
                top = t + (b - t - controlButton) / 2 - topMargin;
                left = (int)(l + dX - lineWidth);
                d.SetBounds(left - controlButton, top, left, top + controlButton);
                d.Draw(c);

                // Past 140dp the caption switches to the stronger map action.
                var txt = dX > threshold2 ? Lang.Text(Resource.String.SideAction_Right_MapSet) :
                    Lang.Text(Resource.String.SideAction_Right_Map);
                TextPaint tp = new TextPaint();
                tp.AntiAlias = true;
                tp.TextSize = txtSize;
                tp.Color = Color.White;
                // The text is measured so that it can be right-aligned to the icon's right edge,
                // just inside the arrow point.
                var w1 = (int)tp.MeasureText(txt);
                var x1 = l + dX - lineWidth;
                var y1 = (top + controlButton + Tools.ConvertDpToPixel(18));
                c.DrawText(txt, x1 - w1, y1, tp);

                // The stronger action adds two more icons to the left of the map icon. First comes
                // a 24dp icon centred on the map icon's height, then a 30dp arrow to its left.
                if (dX > threshold2)
                {
                    var ds = Tools.ConvertDpToPixel(24);
                    d = recyclerView.Context.GetDrawable(Resource.Drawable.ic_add_point);
                    d.SetTint((int)Color.White);
                    left = left - controlButton;
                    var top2 = top + (controlButton - ds) / 2;
                    d.SetBounds(left - ds, top2, left, top2 + ds);
                    d.Draw(c);

                    d = recyclerView.Context.GetDrawable(Resource.Drawable.ic_arrow2);
                    d.SetTint((int)Color.White);
                    left = left - ds;
                    d.SetBounds(left - controlButton, top, left, top + controlButton);
                    d.Draw(c);
                }
            }
            else if (dX < 0)
            {
                // RIGHT
                dX = -dX;

                if (dX > threshold)
                {
                    ChangeAct(1, holder.ItemView);
                }
                else
                {
                    ChangeAct(0);
                }

                var p = new Paint();
                var path = new Path();
                p.SetStyle(Paint.Style.Fill);
                p.Color = dX > threshold ? rightColor.AndroidColor : Colour.C_AAAAAA.AndroidColor;
                p.AntiAlias = true;

                // The same triangle-then-bar shape as the rightward case, mirrored onto the row's
                // right edge.
                if (dX <= lineWidth)
                {
                    var w = triangleDepth / (lineWidth * 1f) * dX;
                    var y = (b - t - w) / 2f;

                    path.MoveTo(r, t + y);
                    path.LineTo(r - dX, t + (b - t) / 2);
                    path.LineTo(r, b - y);
                }
                else
                {
                    var y = (b - t - triangleDepth) / 2;

                    path.MoveTo(r, t + y);
                    path.LineTo(r - dX + lineWidth, t + y);
                    path.LineTo(r - dX, t + (b - t) / 2);
                    path.LineTo(r - dX + lineWidth, b - y);
                    path.LineTo(r, b - y);
                }

                c.DrawPath(path, p);

                leftActions = false;

                var d = recyclerView.Context.GetDrawable(rightIconResId);
                d.SetTint((int)Color.White);

                int left, top;
                // In this direction the icon and caption are left-aligned at the base of the
                // point, so no text measuring is needed.
                left = (int)(r - dX + lineWidth);
                top = t + (b - t - controlButton) / 2 - topMargin;
                d.SetBounds(left, top, left + controlButton, top + controlButton);
                d.Draw(c);

                var txt = rightText;
                TextPaint tp = new TextPaint();
                tp.AntiAlias = true;
                tp.TextSize = txtSize;
                tp.Color = Color.White;
                var x1 = r - dX + lineWidth;
                var y1 = top + controlButton + Tools.ConvertDpToPixel(18);
                c.DrawText(txt, x1, y1, tp);
            }

            // While the finger is down, the header's highlight fades from C_EEEEEE toward the
            // action colour and reaches full colour at 90dp. For example, 45dp gives a blend
            // factor of 0.5. Once dX is back to 0 the header is reset to grey.
            if ((int)dX != 0)
            {
                if ((actId > -2 || actId < 2) && isCurrentlyActive)
                {
                    var perc = dX / threshold;
                    var clr = Colour.LerpColor(Colour.C_EEEEEE, leftActions ? Colour.MapPointStart : rightColor,
                        perc > 1 ? 1 : perc);
                    page?.headView.ChangeLabelColor(leftActions, clr.AndroidColor);
                    personalPage?.headView.ChangeLabelColor(leftActions, clr.AndroidColor);
                }
            }
            else
            {
                page?.headView.ChangeLabelColor(leftActions, null);
                personalPage?.headView.ChangeLabelColor(leftActions, null);
            }

            // The row's join lines fade out over the first 20dp of movement: at 10dp their alpha
            // is 0.5, and from 20dp on they are hidden.
            var joinLineFadeDistance = Tools.ConvertDpToPixel(20);

            if (holder.JoinLine1.Visibility == ViewStates.Visible)
            {
                if (dX >= joinLineFadeDistance)
                {
                    holder.JoinLine1.Alpha = 0;
                }
                else
                {
                    holder.JoinLine1.Alpha = 1 - (dX / joinLineFadeDistance);
                }
            }

            if (holder.JoinLine2.Visibility == ViewStates.Visible)
            {
                if (dX >= joinLineFadeDistance)
                {
                    holder.JoinLine2.Alpha = 0;
                }
                else
                {
                    holder.JoinLine2.Alpha = 1 - (dX / joinLineFadeDistance);
                }
            }
        }

        /// <summary>
        /// Called when a swipe starts and again when the touch ends. The end call decides whether
        /// an action runs, based on the last actId that OnChildDraw set.
        /// </summary>
        public override void OnSelectedChanged(RecyclerView.ViewHolder viewHolder, int actionState)
        {
            base.OnSelectedChanged(viewHolder, actionState);

            if (actionState == ItemTouchHelper.ActionStateSwipe)
            {
                DriveHolder holder = viewHolder as DriveHolder;
                selectedTrip = holder.Trip;
            }
            else if (actionState == ItemTouchHelper.ActionStateIdle)
            {
                if (actId != 0)
                {
                    System.Console.WriteLine($"OnSelectedChanged - {actionState}, ActID - {actId}, TripID - {selectedTrip.ID}");

                    // The page runs the action and reports back through the callback. A false
                    // result puts the row back in place.
                    page?.SideAction(selectedTrip, (SideActionType)actId, (b) =>
                    {
                        if (!b)
                            CancelSwipe(viewHolder);
                    });

                    personalPage?.SideAction(selectedTrip, (SideActionType)actId, (b) =>
                    {
                        if (!b)
                            CancelSwipe(viewHolder);
                    });
                }
            }
        }

        /// <summary>
        /// Rebinds the row of the given trip so that it is redrawn at rest. The loop scans the
        /// adapter's list and stops at the first matching ID; if no ID matches, nothing happens.
        /// </summary>
        void CancelSwipe(RecyclerView.ViewHolder viewHolder)
        {
            var holder = viewHolder as DriveHolder;
            // The idle-state call passes no holder, so the trip swiped last is looked up instead.
            var tripId = holder == null ? selectedTrip.ID : holder.ID;
            for (int i = 0; i < adapter.dataList.Count; i++)
            {
                if (tripId == adapter.dataList[i].ID)
                {
                    adapter.NotifyItemChanged(i);
                    break;
                }
            }
        }

        /// <summary>
        /// The row is rebound at its own position rather than removed, so a swipe that passes the
        /// swipe threshold still springs back. Removing or changing the data is left to the page's
        /// SideAction.
        /// </summary>
        public override void OnSwiped(RecyclerView.ViewHolder viewHolder, int direction)
        {
            DriveHolder holder = (DriveHolder)viewHolder;
            adapter.NotifyItemChanged(holder.BindingAdapterPosition);

            page?.headView.ChangeLabelColor(false, null);
            personalPage?.headView.ChangeLabelColor(false, null);
        }

        public override bool OnMove(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder,
            RecyclerView.ViewHolder target)
        {
            return false;
        }

        /// <summary>
        /// Records the new action and gives a keyboard-tap vibration only when a stronger action is
        /// entered. Crossing 90dp rightward (0→-1) taps, crossing 140dp (-1→-2) taps, but dropping
        /// back from -2 to -1 does not. Calls without a view, which are the resets to 0, never
        /// vibrate.
        /// </summary>
        void ChangeAct(int newId, View view = null)
        {
            if (view != null)
            {
                if ((actId != -2 && newId == -2) ||
                    (actId > -1 && newId == -1) ||
                    (actId < 1 && newId == 1))
                {
                    view.HapticFeedbackEnabled = true;
                    view.PerformHapticFeedback(FeedbackConstants.KeyboardTap);
                }
            }

            actId = newId;
        }
    }
}
