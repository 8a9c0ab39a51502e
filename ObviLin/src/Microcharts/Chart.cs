using System;
using System.Collections.Generic;
using System.Linq;
using SkiaSharp;

namespace Microcharts
{
    /// <summary>
    /// Base of all charts: holds the entries and the common look, clears the canvas with the
    /// background colour and lets the subclass draw the rest.
    /// </summary>
    public abstract class Chart
    {
        protected static readonly SKColor LabelColor = new SKColor(0x2B, 0x2B, 0x2B);

        float? maxValue;

        public IEnumerable<Entry> Entries { get; set; } = new List<Entry>();

        public SKColor BackgroundColor { get; set; } = SKColors.White;

        public float Margin { get; set; } = 20;

        public float LabelTextSize { get; set; } = 16;

        /// <summary>
        /// The top of the value scale: the value set here or the largest entry value, whichever
        /// is larger (0 without entries).
        /// </summary>
        public float MaxValue
        {
            get
            {
                float max = Entries.Any() ? Entries.Max(e => e.Value) : 0;
                return Math.Max(maxValue ?? 0, max);
            }
            set { maxValue = value; }
        }

        public void Draw(SKCanvas canvas, int width, int height)
        {
            canvas.Clear(BackgroundColor);
            DrawContent(canvas, width, height);
        }

        public abstract void DrawContent(SKCanvas canvas, int width, int height);

        protected SKFont CreateFont()
        {
            return new SKFont(SKTypeface.Default, LabelTextSize);
        }

        /// <summary>
        /// Draws text with its baseline at y; null or empty text draws nothing. Text wider than
        /// maxWidth is cut and ends with "…".
        /// </summary>
        protected static void DrawText(SKCanvas canvas, SKFont font, string text, float x, float y, SKTextAlign align, SKColor color, float maxWidth = float.MaxValue)
        {
            if (string.IsNullOrEmpty(text))
                return;
            if (font.MeasureText(text) > maxWidth)
            {
                while (text.Length > 1 && font.MeasureText(text + "…") > maxWidth)
                    text = text.Substring(0, text.Length - 1);
                text += "…";
            }
            using (var paint = new SKPaint { IsAntialias = true, Color = color })
            {
                canvas.DrawText(text, x, y, align, font, paint);
            }
        }

        /// <summary>
        /// Height in pixels of a bar or point for value between 0 and MaxValue.
        /// </summary>
        protected float Scaled(float value, float height)
        {
            float max = MaxValue;
            return max <= 0 ? 0 : Math.Max(0, value) / max * height;
        }
    }
}
