/*
 * Plots each entry as a point centred in its own equal slot across the width, with its height
 * taken from Scaled. It can join the points with straight segments or smooth curves in the first
 * entry's colour. A marker and labels are then drawn at each point in the entry's own colour. The
 * line is drawn before the markers, so the markers sit on top of it.
 */
using System.Linq;
using SkiaSharp;

namespace Microcharts
{
    /// <summary>
    /// The entries as points joined by a line in the first entry's colour, scaled to MaxValue,
    /// with each value label above its point and each label below the chart.
    /// </summary>
    public class LineChart : Chart
    {
        /// <summary>
        /// With None, only the markers and labels are drawn.
        /// </summary>
        public LineMode LineMode { get; set; } = LineMode.Straight;

        /// <summary>
        /// A mode other than Circle or Square draws no marker, but the value label is still placed
        /// as if a marker were there.
        /// </summary>
        public PointMode PointMode { get; set; } = PointMode.Circle;

        public override void DrawContent(SKCanvas canvas, int width, int height)
        {
            var entries = Entries.ToList();
            if (entries.Count == 0)
                return;

            using (var font = CreateFont())
            using (var paint = new SKPaint { IsAntialias = true })
            {
                // The marker radius is half the label size and the line stroke is a quarter of it,
                // so both scale with LabelTextSize.
                float pointSize = LabelTextSize / 2;
                // For example, a height of 300, a Margin of 20 and a LabelTextSize of 16 give a
                // top of 56 and a bottom of 244. A value of 50 against a MaxValue of 100 then
                // lands at y 244 − 94 = 150.
                float top = Margin + LabelTextSize + Margin;
                float bottom = height - Margin - LabelTextSize - Margin;
                float slot = (width - 2 * Margin) / entries.Count;
                // Points keep entry order, so points[i] always matches entries[i] in the loop
                // below.
                var points = entries.Select((e, i) => new SKPoint(Margin + slot * i + slot / 2, bottom - Scaled(e.Value, bottom - top))).ToArray();

                // A single point has nothing to join, so only its marker is drawn.
                if (LineMode != LineMode.None && points.Length > 1)
                {
                    using (var path = new SKPath())
                    {
                        path.MoveTo(points[0]);
                        for (int i = 1; i < points.Length; i++)
                        {
                            if (LineMode == LineMode.Spline)
                            {
                                // Both control points share the midpoint x and take the y of their
                                // own end. The curve therefore leaves and reaches every point
                                // horizontally, and it never overshoots past the lower or higher
                                // of the two values.
                                float midX = (points[i - 1].X + points[i].X) / 2;
                                path.CubicTo(midX, points[i - 1].Y, midX, points[i].Y, points[i].X, points[i].Y);
                            }
                            else
                            {
                                path.LineTo(points[i]);
                            }
                        }
                        paint.Style = SKPaintStyle.Stroke;
                        paint.StrokeWidth = pointSize / 2;
                        // The whole line uses the first entry's colour, even when the entries have
                        // different colours.
                        paint.Color = entries[0].Color;
                        canvas.DrawPath(path, paint);
                    }
                }

                paint.Style = SKPaintStyle.Fill;
                for (int i = 0; i < entries.Count; i++)
                {
                    var entry = entries[i];
                    var point = points[i];
                    paint.Color = entry.Color;
                    if (PointMode == PointMode.Circle)
                        canvas.DrawCircle(point, pointSize, paint);
                    else if (PointMode == PointMode.Square)
                        canvas.DrawRect(point.X - pointSize, point.Y - pointSize, 2 * pointSize, 2 * pointSize, paint);
                    DrawText(canvas, font, entry.ValueLabel, point.X, point.Y - pointSize - Margin / 2, SKTextAlign.Center, entry.Color, slot);
                    // Every entry label sits on one baseline below the band, whatever the height
                    // of its point.
                    DrawText(canvas, font, entry.Label, point.X, bottom + Margin + LabelTextSize, SKTextAlign.Center, LabelColor, slot);
                }
            }
        }
    }
}
