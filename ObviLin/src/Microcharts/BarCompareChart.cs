using System.Linq;
using SkiaSharp;

namespace Microcharts
{
    /// <summary>
    /// The dashboard's comparison chart: one group per entry with a bar for each of its Values
    /// in the matching Colors, scaled to MaxValue. Each bar's value label is written upwards
    /// above it and the entry label below the group.
    /// </summary>
    public class BarCompareChart : Chart
    {
        public override void DrawContent(SKCanvas canvas, int width, int height)
        {
            var entries = Entries.ToList();
            if (entries.Count == 0)
                return;

            using (var font = CreateFont())
            using (var paint = new SKPaint { IsAntialias = true, Style = SKPaintStyle.Fill })
            {
                float top = Margin;
                float bottom = height - Margin - LabelTextSize - Margin;
                float slot = (width - 2 * Margin) / entries.Count;
                float groupWidth = System.Math.Max(1, slot - Margin / 2);

                for (int i = 0; i < entries.Count; i++)
                {
                    var entry = entries[i];
                    float left = Margin + slot * i + (slot - groupWidth) / 2;
                    int count = entry.Values.Length;
                    float barWidth = count == 0 ? 0 : groupWidth / count;

                    for (int k = 0; k < count; k++)
                    {
                        var color = entry.Colors != null && k < entry.Colors.Length ? entry.Colors[k] : entry.Color;
                        float x = left + barWidth * k;
                        float barHeight = Scaled(entry.Values[k], bottom - top);
                        paint.Color = color;
                        canvas.DrawRect(x, bottom - barHeight, barWidth, barHeight, paint);

                        string valueLabel = entry.ValueLabels != null && k < entry.ValueLabels.Length ? entry.ValueLabels[k] : null;
                        if (!string.IsNullOrEmpty(valueLabel))
                        {
                            // Inside the bar in white when it fits, else above the bar.
                            bool inside = font.MeasureText(valueLabel) + Margin <= barHeight;
                            float tx = x + barWidth / 2 + LabelTextSize / 3;
                            float ty = inside ? bottom - Margin / 2 : bottom - barHeight - Margin / 2;
                            canvas.Save();
                            canvas.RotateDegrees(-90, tx, ty);
                            DrawText(canvas, font, valueLabel, tx, ty, SKTextAlign.Left, inside ? SKColors.White : LabelColor, ty - top);
                            canvas.Restore();
                        }
                    }

                    DrawText(canvas, font, entry.Label, left + groupWidth / 2, bottom + Margin / 2 + LabelTextSize, SKTextAlign.Center, LabelColor, slot);
                }
            }
        }
    }
}
