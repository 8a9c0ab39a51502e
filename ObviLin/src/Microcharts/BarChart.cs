/*
 * Draws one filled bar per entry. The width inside the side margins is split into equal slots, one
 * per entry, in entry order. Each bar is centred in its slot, and its height is the entry's Value
 * scaled by Scaled against the band between a value-label row at the top and a label row at the
 * bottom.
 */
using System.Linq;
using SkiaSharp;

namespace Microcharts
{
    /// <summary>
    /// One bar per entry in its colour, scaled to MaxValue, with the value label above the bar
    /// and the label below it.
    /// </summary>
    public class BarChart : Chart
    {
        public override void DrawContent(SKCanvas canvas, int width, int height)
        {
            var entries = Entries.ToList();
            if (entries.Count == 0)
                return;

            using (var font = CreateFont())
            using (var paint = new SKPaint { IsAntialias = true, Style = SKPaintStyle.Fill })
            {
                // Reserves one label line plus a margin at each end, so the value label above the
                // tallest bar and the label below every bar stay on the canvas.
                float textHeight = LabelTextSize + Margin;
                float top = Margin + textHeight;
                float bottom = height - Margin - textHeight;
                // For example, a width of 420, a Margin of 20 and 4 entries give a slot of 95 and
                // a bar width of 75, and the first bar is centred at x 67.5.
                float slot = (width - 2 * Margin) / entries.Count;
                // Holds the bar width at 1 or more when the slots are narrower than Margin, for
                // example with many entries.
                float barWidth = System.Math.Max(1, slot - Margin);

                for (int i = 0; i < entries.Count; i++)
                {
                    var entry = entries[i];
                    float center = Margin + slot * i + slot / 2;
                    // Scaled gives 0 for a negative value or when MaxValue is 0 or less, so those
                    // entries draw a flat bar with only their labels.
                    float barHeight = Scaled(entry.Value, bottom - top);
                    paint.Color = entry.Color;
                    canvas.DrawRect(center - barWidth / 2, bottom - barHeight, barWidth, barHeight, paint);
                    // Both labels are limited to the slot width, so long text is cut with an
                    // ellipsis instead of running into the next bar.
                    DrawText(canvas, font, entry.ValueLabel, center, bottom - barHeight - Margin / 2, SKTextAlign.Center, entry.Color, slot);
                    DrawText(canvas, font, entry.Label, center, bottom + Margin / 2 + LabelTextSize, SKTextAlign.Center, LabelColor, slot);
                }
            }
        }
    }
}
