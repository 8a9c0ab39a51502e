// Stand-in for Android.Util (Mono.Android): units, the screen's metrics and the log.
using System;

namespace Android.Util
{
    public enum ComplexUnitType
    {
        Px = 0,
        Dip = 1,
        Sp = 2,
        Pt = 3,
        In = 4,
        Mm = 5
    }

    public enum DisplayMetricsDensity
    {
        Low = 120,
        Medium = 160,
        High = 240,
        Xhigh = 320,
        D420 = 420,
        Xxhigh = 480
    }

    public interface IAttributeSet
    {
    }

    /// <summary>A new DisplayMetrics describes the fixed phone: 1080 x 2280 px at 420 dpi.</summary>
    public class DisplayMetrics : Java.Lang.Object
    {
        public DisplayMetrics()
        {
        }

        public int WidthPixels { get; set; } = 1080;
        public int HeightPixels { get; set; } = 2280;
        /// <summary>
        /// The fixed values describe one device; a DisplayMetrics created with new on Android holds
        /// zeros until it is filled from a display.
        /// </summary>
        public DisplayMetricsDensity DensityDpi { get; set; } = DisplayMetricsDensity.D420;
        public float Density { get; set; } = 2.625f;
        public float ScaledDensity { get; set; } = 2.625f;
        public float Xdpi { get; set; } = 420;
        public float Ydpi { get; set; } = 420;
    }

    /// <summary>Writes to standard error as "E/tag: message".</summary>
    public static class Log
    {
        public static int Error(string tag, string format, params object[] args)
        {
            return Write("E", tag, format, args);
        }

        public static int Warn(string tag, string format, params object[] args)
        {
            return Write("W", tag, format, args);
        }

        public static int Info(string tag, string format, params object[] args)
        {
            return Write("I", tag, format, args);
        }

        public static int Debug(string tag, string format, params object[] args)
        {
            return Write("D", tag, format, args);
        }

        static int Write(string level, string tag, string format, object[] args)
        {
            string msg = args == null || args.Length == 0 ? format : string.Format(format, args);
            Console.Error.WriteLine($"{level}/{tag}: {msg}");
            // Returns the message's character count, where Android's log returns the number of
            // bytes written with the tag and priority counted.
            return msg.Length;
        }
    }
}
