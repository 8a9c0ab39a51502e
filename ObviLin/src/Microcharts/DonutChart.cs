using System;
using System.Linq;
using SkiaSharp;

namespace Microcharts
{
    /// <summary>
    /// A ring with one segment per entry, its sweep proportional to the entry's share of the
    /// total, starting at the top and going clockwise. Each segment's label and value label are
    /// written outside it. Without entries, or when they add up to 0, EmptyEntriesText is
    /// written in the middle instead.
    /// </summary>
    public class DonutChart : Chart
    {
        const float HoleRadius = 0.5f;

        /// <summary>
        /// The ring's outer radius as a fraction of the space available, leaving room for the
        /// labels around it.
        /// </summary>
        public float Scale { get; set; } = 1;

        public string EmptyEntriesText { get; set; }

        public override void DrawContent(SKCanvas canvas, int width, int height)
        {
            var entries = Entries.ToList();
            float total = entries.Sum(e => Math.Max(0, e.Value));
            float cx = width / 2f;
            float cy = height / 2f;

            using (var font = CreateFont())
            {
                if (total <= 0)
                {
                    DrawText(canvas, font, EmptyEntriesText, cx, cy + LabelTextSize / 3, SKTextAlign.Center, LabelColor, width - 2 * Margin);
                    return;
                }

                float outer = Math.Max(1, (Math.Min(width, height) / 2f - Margin) * Scale);
                float inner = outer * HoleRadius;
                var outerRect = new SKRect(cx - outer, cy - outer, cx + outer, cy + outer);
                var innerRect = new SKRect(cx - inner, cy - inner, cx + inner, cy + inner);
                float start = -90;

                using (var paint = new SKPaint { IsAntialias = true, Style = SKPaintStyle.Fill })
                {
                    foreach (var entry in entries)
                    {
                        float sweep = Math.Max(0, entry.Value) / total * 360;
                        if (sweep <= 0)
                            continue;
                        using (var path = new SKPath())
                        {
                            // A full circle as one arc collapses, so it is drawn just short.
                            float arc = Math.Min(sweep, 359.99f);
                            path.ArcTo(outerRect, start, arc, true);
                            path.ArcTo(innerRect, start + arc, -arc, false);
                            path.Close();
                            paint.Color = entry.Color;
                            canvas.DrawPath(path, paint);
                        }

                        double middle = (start + sweep / 2) * Math.PI / 180;
                        float lx = cx + (float)Math.Cos(middle) * (outer + Margin);
                        float ly = cy + (float)Math.Sin(middle) * (outer + Margin);
                        var align = Math.Cos(middle) >= 0 ? SKTextAlign.Left : SKTextAlign.Right;
                        float room = align == SKTextAlign.Left ? width - lx : lx;
                        // The two lines go above the point on the upper half, below it on the lower.
                        float ty = Math.Sin(middle) < 0 ? ly - LabelTextSize : ly + LabelTextSize;
                        DrawText(canvas, font, entry.Label, lx, ty, align, entry.Color, room);
                        DrawText(canvas, font, entry.ValueLabel, lx, ty + LabelTextSize, align, LabelColor, room);
                        start += sweep;
                    }
                }
            }
        }
    }
}
