/*
 * Draws a dashed outline with rounded corners in colour C_ACACAC over a relative layout,
 * repainting it on every pass that draws the children.
 */
using Android.Content;
using Android.Graphics;
using Android.Widget;
using SharedCode;
using View = Android.Views.View;

namespace ObviLin.Droid.Controls
{
    class DashedBorderRelativeLayout : RelativeLayout
    {
        public DashedBorderRelativeLayout(Context context) : base(context)
        {
        }

        /// <summary>
        /// Calling the base first paints the children, so the border drawn afterwards lies on top
        /// of them.
        /// </summary>
        protected override void DispatchDraw(Canvas canvas)
        {
            base.DispatchDraw(canvas);

            // Sizes are in dp and converted to pixels: each corner arc fits a box of about 12 dp,
            // the stroke is 1 dp, and 3 dp dashes alternate with 3 dp gaps.
            float r = Tools.ConvertDpToPixel(12);
            float borderDiameter = Tools.ConvertDpToPixel(1);
            float borderDash = Tools.ConvertDpToPixel(3);
            float borderSpace = Tools.ConvertDpToPixel(3);

            Android.Graphics.Color borderColor = Colour.C_ACACAC.AndroidColor;

            Android.Graphics.Paint paint = new Android.Graphics.Paint();
            Android.Graphics.Path path = new Android.Graphics.Path();

            paint.SetStyle(Android.Graphics.Paint.Style.FillAndStroke);
            paint.Color = borderColor;
            paint.AntiAlias = true;
            paint.SetStyle(Android.Graphics.Paint.Style.Stroke);
            paint.StrokeWidth = borderDiameter;
            float[] intervals = new float[] { borderDash, borderSpace };
            paint.SetPathEffect(new Android.Graphics.DashPathEffect(intervals, 0));

            // The path climbs the left edge and runs clockwise round the four corners without
            // being closed. Each ArcTo passes false, so a straight segment joins the previous
            // point to the arc's start and the dash pattern runs on unbroken.
            path.MoveTo(borderDiameter, canvas.Height - r + borderDiameter * 3);
            path.LineTo(borderDiameter, r);
            path.ArcTo(borderDiameter, borderDiameter, r - borderDiameter, r - borderDiameter, 180, 90, false);

            path.LineTo(canvas.Width - r, borderDiameter);
            path.ArcTo(canvas.Width - r, borderDiameter, canvas.Width - borderDiameter, r, 270, 90, false);

            path.LineTo(canvas.Width - borderDiameter, canvas.Height - r);
            path.ArcTo(canvas.Width - r, canvas.Height - r, canvas.Width - borderDiameter, canvas.Height - borderDiameter, 0, 90, false);

            path.LineTo(r, canvas.Height - borderDiameter);
            path.ArcTo(borderDiameter, canvas.Height - r, r, canvas.Height - borderDiameter, 90, 90, false);

            canvas.DrawPath(path, paint);
        }
    }
}
