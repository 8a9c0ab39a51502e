/*
 * Two views that draw the same blue connector between rows: a dot of radius 4dp at one end and a
 * 2dp vertical line to the opposite edge. Both are drawn 4dp in from the left. JoinLine1 puts its
 * dot at the bottom, and JoinLine2 puts its dot at the top.
 */
using Android.Content;
using Android.Graphics;
using Android.Views;
using SharedCode;

namespace ObviLin.Droid.Activities
{
    class JoinLine1 : View
    {
        public JoinLine1(Context context) : base(context)
        {
        }

        protected override void OnDraw(Canvas canvas)
        {
            base.OnDraw(canvas);

            var p = new Paint();
            var path = new Path();
            p.SetStyle(Paint.Style.FillAndStroke);
            p.Color = Colour.C_5CBDFF.AndroidColor;
            p.AntiAlias = true;

            var h = canvas.Height;
            var d = Tools.ConvertDpToPixel(4);

            // A zero-length segment drawn with a round cap of width 2×4dp renders as a filled dot
            // centred 4dp from the bottom.
            path.MoveTo(d, h - d);
            path.LineTo(d, h - d);
            p.StrokeWidth = d * 2;
            p.StrokeCap = Paint.Cap.Round;
            canvas.DrawPath(path, p);

            p.SetStyle(Paint.Style.Stroke);
            p.StrokeWidth = Tools.ConvertDpToPixel(2);
            // The line starts at the dot's top edge and runs up to the top of the view.
            path.MoveTo(d, h - d * 2);
            path.LineTo(d, 0);
            canvas.DrawPath(path, p);
        }
    }

    class JoinLine2 : View
    {
        public JoinLine2(Context context) : base(context)
        {
        }

        protected override void OnDraw(Canvas canvas)
        {
            base.OnDraw(canvas);

            var p = new Paint();
            var path = new Path();
            p.SetStyle(Paint.Style.FillAndStroke);
            p.Color = Colour.C_5CBDFF.AndroidColor;
            p.AntiAlias = true;

            var h = canvas.Height;
            var d = Tools.ConvertDpToPixel(4);

            // Here the dot is centred 4dp from the top, and the line below runs from its bottom
            // edge down to the view's bottom edge.
            path.MoveTo(d, d);
            path.LineTo(d, d);
            p.StrokeWidth = d * 2;
            p.StrokeCap = Paint.Cap.Round;
            canvas.DrawPath(path, p);

            p.SetStyle(Paint.Style.Stroke);
            p.StrokeWidth = Tools.ConvertDpToPixel(2);
            path.MoveTo(d, d * 2);
            path.LineTo(d, h);
            canvas.DrawPath(path, p);
        }
    }
}
