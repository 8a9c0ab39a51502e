using Android.Content;
using Android.Views;
using Microcharts;
using SkiaSharp;

namespace ObviLin.Droid.Controls
{
    /// <summary>
    /// A view that shows a Microcharts chart at its own size; a null Chart shows nothing.
    /// </summary>
    public class ChartView : View
    {
        public ChartView(Context context) : base(context)
        {
        }

        public Chart Chart { get; set; }

        /// <summary>
        /// Draws the chart on the given canvas as if the view were width x height pixels.
        /// </summary>
        public void DrawTo(SKCanvas canvas, int width, int height) => Chart?.Draw(canvas, width, height);

        protected override void OnDraw(Android.Graphics.Canvas canvas)
        {
            base.OnDraw(canvas);
            if (Chart == null || Width <= 0 || Height <= 0)
                return;
            using (var surface = SKSurface.Create(new SKImageInfo(Width, Height)))
            {
                DrawTo(surface.Canvas, Width, Height);
            }
        }
    }
}
