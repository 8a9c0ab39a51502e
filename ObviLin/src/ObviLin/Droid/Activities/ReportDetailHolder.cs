using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using ObviLin.Droid.Activities;
using ObviLin.Droid.Controls;
using SharedCode;
using SharedCode.Entity;
using System;
using System.Collections.Generic;

namespace ObviLin.Droid.Activities {
    /// <summary>
    /// ID holds the expense ID, which the swipe callback uses to look up the entity rather than
    /// relying on the adapter position.
    /// </summary>
    class ReportDetailHolder : RecyclerView.ViewHolder {
        public long ID { get; set; }
        public CheckBox ChkBox { get; set; }
        public TextView CategoryTitle { get; set; }
        public TextView DateIncurred { get; set; }
        public TextView Vendor { get; set; }
        public TextView Total { get; set; }
        public TextView Status { get; set; }
        public LinearLayout IconView { get; set; }
        public TextView Split { get; set; }
        public SplitLine SplitLineLine { get; set; }
        public VerifyMatchButton BtnVerifyMatch { get; set; }

        public bool allowCheckbox = true;
        public bool canDelete;
        public bool canMarkFin;

        public ReportDetailHolder (View itemView, Action<int, ReportDetailHolder> listener) : base(itemView) {
            // LayoutPosition is read at click time, so the listener gets the row's current
            // position even after items move.
            itemView.Click += (s, e) => listener(LayoutPosition, this);
        }
    }

    class ReportDetailSwipeCallback : CommonSwipeCallback {
        ReportDetailAdapter adapter;
        ReportDetailPage page;

        /// <summary>
        /// No drag directions, swipe both ways; which action each side performs depends on the page
        /// mode.
        /// </summary>
        public ReportDetailSwipeCallback (ReportDetailAdapter adapter, ReportDetailPage page) : base(0, ItemTouchHelper.Left | ItemTouchHelper.Right) {
            this.adapter = adapter;
            this.page = page;
        }

        public override void OnChildDraw (Android.Graphics.Canvas c, RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder, float dX, float dY, int actionState, bool isCurrentlyActive) {
            var holder = (ReportDetailHolder)viewHolder;

            // In approve mode both sides are always drawn: decline on the left, approve on the
            // right. View mode draws nothing extra.
            if (page.approveMode && !page.viewMode) {
                Drawable declineIcon = recyclerView.Context.GetDrawable(Resource.Drawable.ic_delete);
                ColorDrawable declineColor = new ColorDrawable(SharedCode.Colour.Red.AndroidColor);
                string declineStr = Lang.Text(Resource.String.m_191);

                Drawable acceptIcon = recyclerView.Context.GetDrawable(Resource.Drawable.ic_chk);
                ColorDrawable acceptColor = new ColorDrawable(SharedCode.Colour.C_00C90A.AndroidColor);
                string acceptStr = Lang.Text(Resource.String.m_130);

                base.OnChildDraw(c, recyclerView, viewHolder, dX, dY, actionState, isCurrentlyActive);
                OnChildDraw(c, dX, viewHolder.ItemView, declineColor, declineIcon, declineStr, acceptColor, acceptIcon, acceptStr);
            } else {
                // Outside approve mode the background shows only actions the entity permits; with
                // neither permitted, base drawing is skipped and the row does not move visually.
                if (!page.viewMode) {
                    // Get relevant menu items
                    ExpenseEntity entity = page.GetExpense(holder.ID);
                    var canDelete = entity.MenuItemDelete();
                    var canSubmit = entity.MenuItemSubmitExpense(page.report.UserReportComplete);
                    if (canDelete && canSubmit) {
                        // Swipe Left to delete
                        Drawable deleteIcon = recyclerView.Context.GetDrawable(Resource.Drawable.ic_gesture_swipe_left);
                        ColorDrawable deleteColor = new ColorDrawable(SharedCode.Colour.Red.AndroidColor);
                        string deleteStr = Lang.Text(Resource.String.m_089);

                        Drawable submitIcon = recyclerView.Context.GetDrawable(Resource.Drawable.ic_gesture_swipe_right);
                        ColorDrawable submitColor = new ColorDrawable(SharedCode.Colour.C_5CBDFF.AndroidColor);
                        string submitStr = Lang.Text(Resource.String.m_172);

                        base.OnChildDraw(c, recyclerView, viewHolder, dX, dY, actionState, isCurrentlyActive);
                        OnChildDraw(c, dX, viewHolder.ItemView, deleteColor, deleteIcon, deleteStr, submitColor, submitIcon, submitStr);
                    } else if (canDelete) {
                        Drawable deleteIcon = recyclerView.Context.GetDrawable(Resource.Drawable.ic_gesture_swipe_left);
                        ColorDrawable deleteColor = new ColorDrawable(SharedCode.Colour.Red.AndroidColor);
                        string deleteStr = Lang.Text(Resource.String.m_089);

                        base.OnChildDraw(c, recyclerView, viewHolder, dX, dY, actionState, isCurrentlyActive);
                        OnChildDraw(c, dX, viewHolder.ItemView, deleteColor, deleteIcon, deleteStr);
                    } else if (canSubmit) {
                        Drawable submitIcon = recyclerView.Context.GetDrawable(Resource.Drawable.ic_gesture_swipe_right);
                        ColorDrawable submitColor = new ColorDrawable(SharedCode.Colour.C_5CBDFF.AndroidColor);
                        string submitStr = Lang.Text(Resource.String.m_172);

                        base.OnChildDraw(c, recyclerView, viewHolder, dX, dY, actionState, isCurrentlyActive);
                        OnChildDraw(c, dX, viewHolder.ItemView, submitColor, submitIcon, submitStr);
                    }
                }
            }
        }

        public override void OnSwiped (RecyclerView.ViewHolder viewHolder, int direction) {
            var holder = (ReportDetailHolder)viewHolder;

            if (page.approveMode && !page.viewMode) {
                // 8 and 4 are ItemTouchHelper.Right and ItemTouchHelper.Left; the comments name
                // the opposite sides, so check the constants before changing the mapping.
                if (direction == 8) {
                    // Swipe left to Decline when on Approve mode
                    page.DeclineExpenses(new List<long>() { holder.ID });
                } else if (direction == 4) {
                    // Swipe right to Approve when on Approve mode
                    page.ApproveExpenses(new List<long>() { holder.ID });
                }
            } else {
                if (!page.viewMode) {
                    ExpenseEntity entity = page.GetExpense(holder.ID);
                    var canDelete = entity.MenuItemDelete();
                    var canSubmit = entity.MenuItemSubmitExpense(page.report.UserReportComplete);
                    if (canDelete && canSubmit) {
                        // Swipe left to delete when not on Approve mode
                        if (direction == 8) {
                            page.DeleteExpense(new List<long>() { holder.ID });
                        }
                        // Swipe right to submit when not on Approve mode
                        else if (direction == 4) {
                            page.SubmitExpense(new List<long>() { holder.ID });
                        }
                    } else {
                        // With a single permitted action, either swipe direction performs it.
                        if (canDelete) {
                            page.DeleteExpense(new List<long>() { holder.ID });
                        } else if (canSubmit) {
                            page.SubmitExpense(new List<long>() { holder.ID });
                        }
                    }
                }
            }

            // Rebinding the row snaps it back into place, because the item is never removed from
            // the adapter here.
            adapter.NotifyItemChanged(holder.BindingAdapterPosition);
        }
    }

    /// <summary>
    /// type selects the connector shape: 0 none, 1 dot with line down, 2 line through the full
    /// height, 3 line from the top ending at the dot.
    /// </summary>
    class SplitLine : View {
        public int type = 0;

        public SplitLine (Android.Content.Context context) : base(context) { }

        protected override void OnDraw (Android.Graphics.Canvas canvas) {
            base.OnDraw(canvas);
            if (type > 0) {
                Android.Graphics.Paint paint = new Android.Graphics.Paint();
                Android.Graphics.Path path = new Android.Graphics.Path();

                paint.SetStyle(Android.Graphics.Paint.Style.FillAndStroke);
                paint.Color = SharedCode.Colour.C_888888.AndroidColor;
                paint.AntiAlias = true;

                int size = canvas.Height;
                int r = SharedCode.Tools.ConvertDpToPixel(4);

                // A zero-length path with a round cap and stroke width 2r draws a filled dot of
                // radius r centred at (r, height/2); for r=8px that is a 16px dot.
                path.MoveTo(r, size / 2);
                path.LineTo(r, size / 2);
                paint.StrokeWidth = r * 2;
                paint.StrokeCap = Android.Graphics.Paint.Cap.Round;
                canvas.DrawPath(path, paint);

                paint.SetStyle(Android.Graphics.Paint.Style.Stroke);
                paint.StrokeWidth = SharedCode.Tools.ConvertDpToPixel(2);
                float[] dashes = new[] { 5f, 10f };
                paint.SetPathEffect(new Android.Graphics.DashPathEffect(dashes, 0));

                // The line shares the dot's x so it meets the dot centre; types 1 and 3 start or
                // stop r pixels from the middle, at the dot's edge.
                int x = r;

                if (type == 1) {
                    path.MoveTo(x, (size / 2) + r);
                    path.LineTo(x, size);
                } else if (type == 2) {
                    path.MoveTo(x, 0);
                    path.LineTo(x, size);
                } else if (type == 3) {
                    path.MoveTo(x, 0);
                    path.LineTo(x, (size / 2) - r);
                }
                // path still holds the dot subpath, so it is stroked again dashed along with the
                // new segment.
                canvas.DrawPath(path, paint);
            }
        }
    }
}
