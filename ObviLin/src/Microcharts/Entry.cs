using System.Linq;
using SkiaSharp;

namespace Microcharts
{
    /// <summary>
    /// One data point of a chart. A multi-value entry (BarCompareChart) keeps one value, value
    /// label and colour per bar of its group; Value is then the largest of its values.
    /// </summary>
    public class Entry
    {
        public Entry(float value)
        {
            Values = new[] { value };
        }

        public Entry(float[] values)
        {
            Values = values ?? new float[0];
        }

        public float[] Values { get; }

        public float Value => Values.Length == 0 ? 0 : Values.Max();

        public string Label { get; set; }

        public string ValueLabel { get; set; }

        public SKColor Color { get; set; } = SKColors.Black;

        public string[] ValueLabels { get; set; }

        public SKColor[] Colors { get; set; }
    }
}
