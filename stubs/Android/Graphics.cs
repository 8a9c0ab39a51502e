// Stand-in for Mono.Android's Android.Graphics, Android.Graphics.Drawables and Android.Graphics.Drawables.Shapes: colours are real, drawing is accepted and ignored.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Android.Content.Res;
using SkiaSharp;

namespace Android.Graphics
{
    /// <summary>An ARGB colour as Android packs it (0xAARRGGBB).</summary>
    public struct Color
    {
        readonly int argb;

        public Color(int argb)
        {
            this.argb = argb;
        }

        public Color(byte r, byte g, byte b) : this(r, g, b, (byte)255)
        {
        }

        public Color(byte r, byte g, byte b, byte a)
        {
            argb = (a << 24) | (r << 16) | (g << 8) | b;
        }

        public Color(int r, int g, int b) : this(r, g, b, 255)
        {
        }

        public Color(int r, int g, int b, int a) : this((byte)r, (byte)g, (byte)b, (byte)a)
        {
        }

        public byte A => (byte)(argb >> 24);

        public byte R => (byte)(argb >> 16);

        public byte G => (byte)(argb >> 8);

        public byte B => (byte)argb;

        public int ToArgb()
        {
            return argb;
        }

        public static Color Argb(int alpha, int red, int green, int blue)
        {
            return new Color(red, green, blue, alpha);
        }

        public static implicit operator int(Color color)
        {
            return color.argb;
        }

        public static bool operator ==(Color left, Color right)
        {
            return left.argb == right.argb;
        }

        public static bool operator !=(Color left, Color right)
        {
            return left.argb != right.argb;
        }

        public override bool Equals(object obj)
        {
            return obj is Color other && other.argb == argb;
        }

        public override int GetHashCode()
        {
            return argb;
        }

        public override string ToString()
        {
            return string.Format("Color [A={0}, R={1}, G={2}, B={3}]", A, R, G, B);
        }

        // The names android.graphics.Color.parseColor knows.
        static readonly Dictionary<string, uint> ParseNames = new Dictionary<string, uint>
        {
            { "black", 0xFF000000 }, { "darkgray", 0xFF444444 }, { "gray", 0xFF888888 }, { "lightgray", 0xFFCCCCCC },
            { "white", 0xFFFFFFFF }, { "red", 0xFFFF0000 }, { "green", 0xFF00FF00 }, { "blue", 0xFF0000FF },
            { "yellow", 0xFFFFFF00 }, { "cyan", 0xFF00FFFF }, { "magenta", 0xFFFF00FF }, { "aqua", 0xFF00FFFF },
            { "fuchsia", 0xFFFF00FF }, { "darkgrey", 0xFF444444 }, { "grey", 0xFF888888 }, { "lightgrey", 0xFFCCCCCC },
            { "lime", 0xFF00FF00 }, { "maroon", 0xFF800000 }, { "navy", 0xFF000080 }, { "olive", 0xFF808000 },
            { "purple", 0xFF800080 }, { "silver", 0xFFC0C0C0 }, { "teal", 0xFF008080 }
        };

        /// <summary>#RRGGBB, #AARRGGBB or one of Android's colour names; anything else throws.</summary>
        public static Color ParseColor(string colorString)
        {
            if (!string.IsNullOrEmpty(colorString) && colorString[0] == '#')
            {
                var hex = colorString.Substring(1);
                if ((hex.Length == 6 || hex.Length == 8)
                    && uint.TryParse(hex, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out var value))
                {
                    if (hex.Length == 6)
                    {
                        value |= 0xFF000000;
                    }
                    return new Color(unchecked((int)value));
                }
            }
            else if (colorString != null && ParseNames.TryGetValue(colorString.ToLowerInvariant(), out var named))
            {
                return new Color(unchecked((int)named));
            }
            throw new ArgumentException("Unknown color");
        }

        static Color Known(uint argb) => new Color(unchecked((int)argb));

        public static Color Black => Known(0xFF000000);

        public static Color Blue => Known(0xFF0000FF);

        public static Color Cyan => Known(0xFF00FFFF);

        public static Color DarkGray => Known(0xFFA9A9A9);

        public static Color DodgerBlue => Known(0xFF1E90FF);

        public static Color Gray => Known(0xFF808080);

        public static Color Green => Known(0xFF008000);

        public static Color LightGray => Known(0xFFD3D3D3);

        public static Color Magenta => Known(0xFFFF00FF);

        public static Color Red => Known(0xFFFF0000);

        public static Color Transparent => Known(0x00FFFFFF);

        public static Color White => Known(0xFFFFFFFF);

        public static Color Yellow => Known(0xFFFFFF00);
    }

    public enum TypefaceStyle
    {
        Normal = 0,
        Bold = 1,
        Italic = 2,
        BoldItalic = 3
    }

    public class Typeface : Java.Lang.Object
    {
        public Typeface(TypefaceStyle style)
        {
            Style = style;
        }

        public TypefaceStyle Style { get; }

        public static Typeface Default { get; } = new Typeface(TypefaceStyle.Normal);
    }

    [Flags]
    public enum PaintFlags
    {
        AntiAlias = 1,
        UnderlineText = 8
    }

    public class Paint : Java.Lang.Object
    {
        public Paint()
        {
        }

        public Paint(PaintFlags flags)
        {
            Flags = flags;
        }

        public PaintFlags Flags { get; set; }

        /// <summary>
        /// Kept apart from Flags here, so new Paint(PaintFlags.AntiAlias) still reads AntiAlias as
        /// false; Android's AntiAlias reads and writes the anti-alias bit of the flags.
        /// </summary>
        public bool AntiAlias { get; set; }

        public Color Color { get; set; } = Color.Black;

        public float LetterSpacing { get; set; }

        public float StrokeWidth { get; set; }

        public float TextSize { get; set; } = 12;

        public Cap StrokeCap { get; set; }

        public Style PaintStyle { get; private set; }

        public Typeface Typeface { get; private set; }

        public ColorFilter ColorFilter { get; private set; }

        public PathEffect PathEffect { get; private set; }

        /// <summary>Roughly half the text size per character; there is no font.</summary>
        public float MeasureText(string text)
        {
            // For example "abc" at the default size 12 measures 3 * 12 * 0.5 = 18, and null or
            // empty text measures 0.
            return (text?.Length ?? 0) * TextSize * 0.5f;
        }

        public void SetStyle(Style style)
        {
            PaintStyle = style;
        }

        public Typeface SetTypeface(Typeface typeface)
        {
            Typeface = typeface;
            return typeface;
        }

        public ColorFilter SetColorFilter(ColorFilter filter)
        {
            ColorFilter = filter;
            return filter;
        }

        public PathEffect SetPathEffect(PathEffect effect)
        {
            PathEffect = effect;
            return effect;
        }

        public sealed class Style : Java.Lang.Object
        {
            Style()
            {
            }

            public static Style Fill { get; } = new Style();

            public static Style FillAndStroke { get; } = new Style();

            public static Style Stroke { get; } = new Style();
        }

        public sealed class Cap : Java.Lang.Object
        {
            Cap()
            {
            }

            public static Cap Round { get; } = new Cap();
        }
    }

    public enum Format { Unknown = 0 }
    /// <summary>
    /// SetSaturation ignores its argument here and ColorMatrixColorFilter keeps no matrix, whereas
    /// Android stores both.
    /// </summary>
    public class ColorMatrix : Java.Lang.Object { public void SetSaturation(float sat) { } }
    public class ColorMatrixColorFilter : ColorFilter { public ColorMatrixColorFilter(ColorMatrix m) { } }
    public class ColorFilter : Java.Lang.Object
    {
    }

    public class PorterDuffColorFilter : ColorFilter
    {
        public PorterDuffColorFilter(Color color, PorterDuff.Mode mode)
        {
            Color = color;
            Mode = mode;
        }

        public Color Color { get; }

        public PorterDuff.Mode Mode { get; }
    }

    public class PorterDuff : Java.Lang.Object
    {
        public sealed class Mode : Java.Lang.Object
        {
            Mode()
            {
            }

            public static Mode SrcIn { get; } = new Mode();
        }
    }

    public class PathEffect : Java.Lang.Object
    {
    }

    public class DashPathEffect : PathEffect
    {
        /// <summary>
        /// The intervals and phase are dropped here; Android keeps them in the effect.
        /// </summary>
        public DashPathEffect(float[] intervals, float phase)
        {
        }
    }

    public class Matrix : Java.Lang.Object
    {
        public Matrix()
        {
        }

        public float Rotation { get; private set; }

        /// <summary>
        /// Only the angle is recorded, for CreateBitmap to read; Android's SetRotate builds a full
        /// rotation matrix, and this one holds no matrix values at all.
        /// </summary>
        public void SetRotate(float degrees)
        {
            Rotation = degrees;
        }
    }

    public class Rect : Java.Lang.Object
    {
        public Rect()
        {
        }

        public Rect(int left, int top, int right, int bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public int Left { get; set; }

        public int Top { get; set; }

        public int Right { get; set; }

        public int Bottom { get; set; }
    }

    public class RectF : Java.Lang.Object
    {
        public RectF(float left, float top, float right, float bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public float Left { get; set; }

        public float Top { get; set; }

        public float Right { get; set; }

        public float Bottom { get; set; }
    }

    public class Region : Java.Lang.Object
    {
        public sealed class Op : Java.Lang.Object
        {
            Op()
            {
            }

            public static Op Difference { get; } = new Op();
        }
    }

    public class Path : Java.Lang.Object
    {
        public Path()
        {
        }

        /// <summary>
        /// Path records none of its segments in this stub, unlike Android, so a path stays empty
        /// whatever is added to it.
        /// </summary>
        public void MoveTo(float x, float y)
        {
        }

        public void LineTo(float x, float y)
        {
        }

        public void CubicTo(float x1, float y1, float x2, float y2, float x3, float y3)
        {
        }

        public void ArcTo(float left, float top, float right, float bottom, float startAngle, float sweepAngle, bool forceMoveTo)
        {
        }

        public void AddRoundRect(RectF rect, float[] radii, Direction dir)
        {
        }

        public sealed class Direction : Java.Lang.Object
        {
            Direction()
            {
            }

            public static Direction Cw { get; } = new Direction();
        }
    }

    /// <summary>Has the size of its bitmap (or 0 x 0); every drawing call is ignored.</summary>
    public class Canvas : Java.Lang.Object
    {
        public Canvas()
        {
        }

        public Canvas(Bitmap bitmap)
        {
            Width = bitmap?.Width ?? 0;
            Height = bitmap?.Height ?? 0;
        }

        public int Width { get; }

        public int Height { get; }

        /// <summary>
        /// Always true here; Android returns whether the resulting clip is non-empty.
        /// </summary>
        public bool ClipPath(Path path, Region.Op op) => true;

        public bool ClipOutPath(Path path) => true;

        public void DrawBitmap(Bitmap bitmap, float left, float top, Paint paint)
        {
        }

        public void DrawCircle(float cx, float cy, float radius, Paint paint)
        {
        }

        public void DrawColor(Color color)
        {
        }

        public void DrawPath(Path path, Paint paint)
        {
        }

        public void DrawRect(float left, float top, float right, float bottom, Paint paint)
        {
        }

        public void DrawRect(RectF rect, Paint paint)
        {
        }

        public void DrawText(string text, float x, float y, Paint paint)
        {
        }
    }

    /// <summary>An image: its size and the encoded bytes it was decoded from (none for a new blank bitmap).</summary>
    public sealed class Bitmap : Java.Lang.Object
    {
        internal Bitmap(int width, int height, byte[] data)
        {
            Width = width;
            Height = height;
            Data = data;
        }

        public int Width { get; }

        public int Height { get; }

        /// <summary>The encoded image the bitmap came from, or null.</summary>
        public byte[] Data { get; }

        public static Bitmap CreateBitmap(int width, int height, Config config)
        {
            return new Bitmap(width, height, null);
        }

        /// <summary>Keeps the source's bytes; a quarter turn in the matrix swaps width and height.</summary>
        public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height, Matrix m, bool filter)
        {
            // The rotation is rounded to quarter turns and reduced to 0 or 1: 270 degrees gives 3
            // and -90 gives -1, and both end as 1, so width and height swap. The x and y offsets
            // are ignored and no pixels are cropped, unlike Android.
            var turns = m == null ? 0 : ((int)Math.Round(m.Rotation / 90f) % 2 + 2) % 2;
            return turns == 1 ? new Bitmap(height, width, source.Data) : new Bitmap(width, height, source.Data);
        }

        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter)
        {
            // The bytes stay at the source size and only the reported size changes, whereas
            // Android resamples the pixels.
            return new Bitmap(dstWidth, dstHeight, src.Data);
        }

        /// <summary>Writes the bytes the bitmap was made from; a blank bitmap is encoded fresh.</summary>
        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            // The format is ignored and the source bytes are written unchanged, so quality has no
            // effect on them. Only a blank bitmap is encoded, as a JPEG of at least 1 x 1. Android
            // encodes the pixels in the format asked for.
            var bytes = Data;
            if (bytes == null)
            {
                using (var blank = new SKBitmap(Math.Max(Width, 1), Math.Max(Height, 1)))
                using (var encoded = blank.Encode(SKEncodedImageFormat.Jpeg, quality))
                {
                    bytes = encoded.ToArray();
                }
            }
            stream.Write(bytes, 0, bytes.Length);
            return true;
        }

        public sealed class CompressFormat : Java.Lang.Object
        {
            CompressFormat()
            {
            }

            public static CompressFormat Jpeg { get; } = new CompressFormat();
        }

        public sealed class Config : Java.Lang.Object
        {
            Config()
            {
            }

            public static Config Argb8888 { get; } = new Config();
        }
    }

    /// <summary>Reads the size with SkiaSharp; data that is not an image gives null, as on Android.</summary>
    public static class BitmapFactory
    {
        static Bitmap Decode(byte[] bytes)
        {
            if (bytes.Length == 0)
            {
                return null;
            }
            var info = SKBitmap.DecodeBounds(bytes);
            return info.Width > 0 && info.Height > 0 ? new Bitmap(info.Width, info.Height, bytes) : null;
        }

        public static Bitmap DecodeFile(string pathName)
        {
            if (!File.Exists(pathName))
            {
                return null;
            }
            var bytes = File.ReadAllBytes(pathName);
            return Decode(bytes);
        }

        public static Bitmap DecodeStream(Stream stream)
        {
            if (stream == null)
            {
                return null;
            }
            using (var memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                var bytes = memory.ToArray();
                return Decode(bytes);
            }
        }

        public static Bitmap DecodeResource(Resources res, int id)
        {
            // The res argument is not used; the id goes through the static Resources.FileLookup,
            // and a missing lookup or a null path gives null.
            var path = Resources.FileLookup?.Invoke(id);
            return path == null ? null : DecodeFile(path);
        }
    }
}

namespace Android.Graphics.Drawables
{
    public abstract class Drawable : Java.Lang.Object
    {
        public Rect Bounds { get; private set; } = new Rect();

        public int Alpha { get; private set; } = 255;

        public int Tint { get; private set; }

        public virtual int IntrinsicWidth => -1;

        public virtual int IntrinsicHeight => -1;

        public virtual void Draw(Canvas canvas)
        {
        }

        public virtual void SetAlpha(int alpha)
        {
            Alpha = alpha;
        }

        public void SetBounds(int left, int top, int right, int bottom)
        {
            Bounds = new Rect(left, top, right, bottom);
        }

        public virtual void SetTint(int tintColor)
        {
            Tint = tintColor;
        }

        public void InvalidateSelf()
        {
        }
    }

    public class ColorDrawable : Drawable
    {
        public ColorDrawable(Color color)
        {
            Color = color;
        }

        public Color Color { get; set; }
    }

    public class BitmapDrawable : Drawable
    {
        public BitmapDrawable(Resources res, Bitmap bitmap)
        {
            Bitmap = bitmap;
        }

        public Bitmap Bitmap { get; }

        /// <summary>
        /// The bitmap's own size, with none of the density scaling that Android's BitmapDrawable
        /// applies from res.
        /// </summary>
        public override int IntrinsicWidth => Bitmap?.Width ?? -1;

        public override int IntrinsicHeight => Bitmap?.Height ?? -1;
    }

    public class GradientDrawable : Drawable
    {
        public GradientDrawable()
        {
        }

        public GradientDrawable(Orientation orientation, int[] colors)
        {
            GradientOrientation = orientation;
            Colors = colors;
        }

        public Orientation GradientOrientation { get; private set; } = Orientation.TopBottom;

        public int[] Colors { get; private set; }

        public ColorStateList ColorList { get; private set; }

        public float CornerRadius { get; set; }

        public float[] CornerRadii { get; private set; }

        public int StrokeWidth { get; private set; }

        public ColorStateList StrokeColor { get; private set; }

        public void SetColor(int argb)
        {
            Colors = new[] { argb };
            ColorList = null;
        }

        public void SetColor(ColorStateList colorStateList)
        {
            ColorList = colorStateList;
        }

        public void SetColors(int[] colors)
        {
            Colors = colors;
        }

        public void SetCornerRadius(float radius)
        {
            CornerRadius = radius;
        }

        public void SetCornerRadii(float[] radii)
        {
            CornerRadii = radii;
        }

        public void SetOrientation(Orientation orientation)
        {
            GradientOrientation = orientation;
        }

        public void SetStroke(int width, Color color)
        {
            StrokeWidth = width;
            StrokeColor = ColorStateList.ValueOf(color);
        }

        public void SetStroke(int width, ColorStateList colorStateList)
        {
            StrokeWidth = width;
            StrokeColor = colorStateList;
        }

        public sealed class Orientation : Java.Lang.Object
        {
            Orientation()
            {
            }

            public static Orientation BlTr { get; } = new Orientation();

            public static Orientation LeftRight { get; } = new Orientation();

            public static Orientation TlBr { get; } = new Orientation();

            public static Orientation TopBottom { get; } = new Orientation();
        }
    }

    public class LayerDrawable : Drawable
    {
        public LayerDrawable(Drawable[] layers)
        {
            Layers = layers;
        }

        public Drawable[] Layers { get; }
    }

    public class RippleDrawable : LayerDrawable
    {
        public RippleDrawable(ColorStateList color, Drawable content, Drawable mask) : base(content == null ? new Drawable[0] : new[] { content })
        {
            Color = color;
            Content = content;
            Mask = mask;
        }

        public ColorStateList Color { get; }

        public Drawable Content { get; }

        public Drawable Mask { get; }
    }

    public class ShapeDrawable : Drawable
    {
        public ShapeDrawable()
        {
        }

        public ShapeDrawable(Shapes.Shape s)
        {
            Shape = s;
        }

        public Shapes.Shape Shape { get; set; }

        public Paint Paint { get; } = new Paint();
    }
}

namespace Android.Graphics.Drawables.Shapes
{
    public abstract class Shape : Java.Lang.Object
    {
    }

    public class RoundRectShape : Shape
    {
        public RoundRectShape(float[] outerRadii, RectF inset, float[] innerRadii)
        {
            // The inset and innerRadii are dropped; only the outer radii are kept.
            OuterRadii = outerRadii;
        }

        public float[] OuterRadii { get; }
    }
}
