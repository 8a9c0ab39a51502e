/*
 * Holds colours as four float channels meant to lie in 0..1, and turns them into SkiaSharp and
 * Android colour values. It also provides a static palette and rules that pick a colour from a
 * value. Every named colour is a property that builds a new EPColor on each read, so changing one
 * result in place, as Alpha does, never alters the palette. The value-driven pickers split their
 * input into bands and blend the band ends with LerpColor. The hex readers parse two-digit pairs
 * into 0..1 channels through Hex2RGB.
 */
using System;

using Android.Graphics;
using AColor = Android.Graphics.Color;

using SkiaSharp;

namespace SharedCode {
	/// <summary>
	/// Channels are public and unchecked here; the byte conversions below only give sensible
	/// results for values from 0 to 1.
	/// </summary>
	public class EPColor {
		public float r, g, b, a;

		public EPColor(float red, float green, float blue, float alpha) {
			r = red;
			g = green;
			b = blue;
			a = alpha;
		}

		/// <summary>
		/// Each channel is scaled by 255 and truncated rather than rounded: 0.36 gives 91.8 and
		/// then 91.
		/// </summary>
		public SKColor SKColor => new SKColor((byte)(r * 255), (byte)(g * 255), (byte)(b * 255), (byte)(a * 255));

		/// <summary>
		/// Moves each colour channel toward 1 by the fraction n and clamps it to 0..1, leaving
		/// alpha as it is; r 0.4 with n 0.5 gives (1 − 0.4) × 0.5 + 0.4 = 0.7, while a negative n
		/// moves channels toward 0 instead.
		/// </summary>
		public EPColor Lighten(float n) {
			return new EPColor(
				Math.Min(Math.Max((1f - r) * n + r, 0), 1),
				Math.Min(Math.Max((1f - g) * n + g, 0), 1),
				Math.Min(Math.Max((1f - b) * n + b, 0), 1), a);
		}

		/// <summary>
		/// Unlike Lighten, this changes the instance in place and returns it for chaining; on
		/// palette colours that is harmless because each read of those builds a fresh object.
		/// </summary>
		public EPColor Alpha(float a) {
			this.a = a;
			return this;
		}

		/// <summary>
		/// Same truncating byte conversion as SKColor, producing an Android colour instead.
		/// </summary>
		public AColor AndroidColor => new AColor((byte)(r * 255), (byte)(g * 255), (byte)(b * 255), (byte)(a * 255));
	}

	public static class Colour {

		#region Shared
		public static EPColor C_5CBDFF => new EPColor(0.36f, 0.74f, 1, 1);
		public static EPColor C_ACACAC => new EPColor(0.67f, 0.67f, 0.67f, 1);
		public static EPColor C_3D434C => new EPColor(0.24f, 0.26f, 0.30f, 1);
		public static EPColor C_585D66 => new EPColor(0.35f, 0.36f, 0.4f, 1);
		public static EPColor C_14C84B => new EPColor(0.08f, 0.78f, 0.29f, 1);
		public static EPColor C_13316D => new EPColor(0.07f, 0.19f, 0.43f, 1);
		public static EPColor C_60DFEA => new EPColor(0.38f, 0.87f, 0.92f, 1);
		public static EPColor C_E1ECE4 => new EPColor(0.88f, 0.93f, 0.89f, 1);
		public static EPColor C_363636 => new EPColor(0.21f, 0.21f, 0.21f, 1);
		public static EPColor C_9A9A9A => new EPColor(0.6f, 0.6f, 0.6f, 1);
		public static EPColor C_DDDDDD => new EPColor(0.87f, 0.87f, 0.87f, 1);
		public static EPColor C_E4E4E4 => new EPColor(0.89f, 0.89f, 0.89f, 1);
		public static EPColor C_E7E7E7 => new EPColor(0.91f, 0.91f, 0.91f, 1);
		public static EPColor C_EEEEEE => new EPColor(0.93f, 0.93f, 0.93f, 1);
		public static EPColor C_2B2B2B => new EPColor(0.17f, 0.17f, 0.17f, 1);

		public static EPColor C_FF5555 => new EPColor(1, 0.33f, 0.33f, 1);
		public static EPColor C_FAFAFA => new EPColor(0.98f, 0.98f, 0.98f, 1);
		public static EPColor C_F5F5F5 => new EPColor(0.96f, 0.96f, 0.96f, 1);

		public static EPColor Red => new EPColor(1, 0, 0, 1);
		public static EPColor Orange => new EPColor(1, 0.5f, 0, 1);
		public static EPColor Black => new EPColor(0, 0, 0, 1);
		public static EPColor White => new EPColor(1, 1, 1, 1);
		public static EPColor Blue => new EPColor(0, 0, 1, 1);

		public static EPColor C_C16903 => new EPColor(0.76f, 0.41f, 0.01f, 1);
		#endregion

		public static EPColor C_666666 => new EPColor(0.4f, 0.4f, 0.4f, 1);
		public static EPColor C_888888 => new EPColor(0.53f, 0.53f, 0.53f, 1);

		#region Custom

		public static EPColor C_D5FFBF => new EPColor(0.84f, 1, 0.75f, 1);
		public static EPColor C_16D707 => new EPColor(0.09f, 0.84f, 0.03f, 1);
		public static EPColor C_AAAAAA => new EPColor(0.67f, 0.67f, 0.67f, 1);
		public static EPColor C_FFB6C1 => new EPColor(1, 0.71f, 0.76f, 1);
		public static EPColor C_FEDB72 => new EPColor(1, 0.86f, 0.45f, 1);
		public static EPColor C_A68609 => new EPColor(0.65f, 0.53f, 0.04f, 1);
		public static EPColor C_00C90A => new EPColor(0, 0.79f, 0.04f, 1);
		public static EPColor C_E90006 => new EPColor(0.91f, 0, 0.02f, 1);
		public static EPColor C_F9F0E6 => new EPColor(0.98f, 0.94f, 0.9f, 1);
		public static EPColor C_FF7E00 => new EPColor(1, 0.49f, 0, 1);
		public static EPColor C_9DC800 => new EPColor(0.62f, 0.78f, 0, 1);
		public static EPColor C_3BC658 => new EPColor(0.23f, 0.78f, 0.35f, 1);
		#endregion

		#region Mixed
		public static EPColor DuplicateExpense => new EPColor(0.87f, 0.38f, 0, 1);
		public static EPColor DuplicateExpenseRow => new EPColor(1, 0.84f, 0.65f, 1);

		public static EPColor MapPointStart => FromRGB(153, 180, 44);
		public static EPColor MapPointEnd => FromRGB(254, 122, 36);
		public static EPColor MapPointWaypoint => FromRGB(204, 151, 40);

		/// <summary>
		/// Bands are 0.05 wide with inclusive upper ends, so 0.55 falls in the second band and
		/// 0.5501 in the third; anything at or below 0.5 gets the first colour and anything above
		/// 0.95 the last. Only NaN fails every test and reaches the grey fallback.
		/// </summary>
		public static EPColor GetMatchRateColor(double rate) {
			if (rate <= 0.50) return new EPColor(0.91f, 0, 0.02f, 1);
			if (rate > 0.50 && rate <= 0.55) return new EPColor(0.90f, 0.16f, 0, 1);
			if (rate > 0.55 && rate <= 0.60) return new EPColor(0.89f, 0.35f, 0, 1);
			if (rate > 0.60 && rate <= 0.65) return new EPColor(0.87f, 0.52f, 0, 1);
			if (rate > 0.65 && rate <= 0.70) return new EPColor(0.86f, 0.69f, 0, 1);
			if (rate > 0.70 && rate <= 0.75) return new EPColor(0.84f, 0.85f, 0, 1);
			if (rate > 0.75 && rate <= 0.80) return new EPColor(0.65f, 0.84f, 0, 1);
			if (rate > 0.80 && rate <= 0.85) return new EPColor(0.47f, 0.82f, 0, 1);
			if (rate > 0.85 && rate <= 0.90) return new EPColor(0.29f, 0.81f, 0, 1);
			if (rate > 0.90 && rate <= 0.95) return new EPColor(0.13f, 0.80f, 0, 1);
			if (rate > 0.95) return new EPColor(0, 0.79f, 0.04f, 1);
			return C_888888;
		}

		/// <summary>
		/// Fixed up to 5, then a blend over 6..30 and another over 31..240, with float divisors
		/// avoiding integer division: m 18 gives (18 − 5) / 25 = 0.52 of the first blend, and m 135
		/// gives 105 / 210 = 0.5 of the second. Anything above 240 gets the fixed end colour.
		/// </summary>
		public static EPColor GetETAColor(int m) {
			if (m <= 5)
				return new EPColor(0, 0.79f, 0.04f, 1);
			if (m > 5 && m <= 30)
				return LerpColor(new EPColor(0, 0.79f, 0.04f, 1), new EPColor(0, 0.59f, 0.98f, 1), (m - 5) / 25f);
			if (m > 30 && m <= 240)
				return LerpColor(new EPColor(0, 0.59f, 0.98f, 1), new EPColor(0.91f, 0, 0.02f, 1), (m - 30) / 210f);
			return new EPColor(0.91f, 0, 0.02f, 1);
		}

		/// <summary>
		/// Each 0.2-wide band is stretched to a blend factor from 0 to 1 by multiplying by 5, e.g.
		/// v 0.5 gives (0.5 − 0.4) × 5 = 0.5 between the second and third stops. The last band
		/// blends toward Black with × 2.5, so v 1.0 stops at factor 0.5, and since LerpColor does
		/// not clamp, v above 1.2 gives a factor above 1.
		/// </summary>
		public static EPColor GetPasswordStrengthBarColor(double v) {
			if (v < 0.2)
				return FromRGB(165, 0, 4);
			if (v < 0.4)
				return LerpColor(FromRGB(165, 0, 4), FromRGB(233, 0, 6), (float)(v - 0.2) * 5);
			if (v < 0.6)
				return LerpColor(FromRGB(233, 0, 6), FromRGB(157, 200, 0), (float)(v - 0.4) * 5);
			if (v < 0.8)
				return LerpColor(FromRGB(157, 200, 0), FromRGB(0, 201, 10), (float)(v - 0.6) * 5);
			return LerpColor(FromRGB(0, 201, 10), Black, (float)(v - 0.8) * 2.5f);
		}
		#endregion

		#region helpers
		/// <summary>
		/// m is not clamped: 0 returns a's channels, 1 returns b's, and values outside 0..1
		/// extrapolate; alpha is blended like the other channels.
		/// </summary>
		public static EPColor LerpColor(EPColor a, EPColor b, float m) {
			return new EPColor(Lerp(a.r, b.r, m), Lerp(a.g, b.g, m), Lerp(a.b, b.b, m), Lerp(a.a, b.a, m));
		}

		private static float Lerp(float a, float b, float m) {
			return m * (b - a) + a;
		}

		/// <summary>
		/// Integer channels from 0 to 255 become fractions, e.g. 153 / 255 = 0.6; alpha is taken as
		/// a fraction already.
		/// </summary>
		public static EPColor FromRGB(int r, int g, int b, float alpha = 1) {
			return new EPColor(r / 255f, g / 255f, b / 255f, alpha);
		}

		/// <summary>
		/// With a leading '#' only the next six characters are kept, so any trailing pair is
		/// ignored. The string must then hold at least six characters or Substring throws, and
		/// Convert.ToInt16 throws FormatException on a pair that is not hex.
		/// </summary>
		public static EPColor FromHex(string hex, float alpha = 1) {
			if (hex.IndexOf("#", 0, StringComparison.Ordinal) == 0) hex = hex.Substring(1, 6);
			return new EPColor(Hex2RGB(hex.Substring(0, 2)), Hex2RGB(hex.Substring(2, 2)), Hex2RGB(hex.Substring(4, 2)),
				alpha);
		}

		/// <summary>
		/// Expects an alpha pair followed by six colour digits after an optional '#': the first
		/// pair becomes alpha and the rest goes through FromHex, e.g. an alpha pair of 80 gives 128
		/// / 255 ≈ 0.5.
		/// </summary>
		public static EPColor FromARGBHex(string hex) {
			if (hex.IndexOf("#", 0, StringComparison.Ordinal) == 0) hex = hex.Substring(1);
			var a = Hex2RGB(hex.Substring(0, 2));
			return Colour.FromHex(hex.Substring(2, 6), a);
		}

		/// <summary>
		/// Parses one base-16 pair into 0..1, e.g. FF gives 255 / 255 = 1.
		/// </summary>
		private static float Hex2RGB(string hex) {
			return Convert.ToInt16(hex, 16) / 255f;
		}
		#endregion

		/// <summary>
		/// Walks the palette slots in array order and returns the idx-th one whose order value
		/// exceeds order.Length − count. For count 3 the limit is 11 − 3 = 8; only the slots
		/// holding 11, 9 and 10 qualify, so idx 0, 1 and 2 map to colors[0], colors[3] and
		/// colors[10]. A count above 10 switches to the twelve-entry order, which also reaches
		/// colors[11]. If idx is past the qualifying slots, or count is 0 or less, nothing matches
		/// and C_5CBDFF is returned.
		/// </summary>
		public static EPColor GetChartColor(int idx, int count) {
			var colors = new string[]
			{
				"#13c84a", "#168daf", "#5cb3cb", "#2644bb", "#8a68d4", "#a039c1", "#dd1570", "#c30059", "#ff8d18",
				"#ff5e44", "#e82000", "#A9A9A9"
			};
			var order = new int[] { 11, 4, 9, 6, 3, 8, 2, 7, 5, 1, 10 };
			if (count > 10)
				order = new int[] { 12, 11, 4, 9, 6, 3, 8, 2, 7, 5, 1, 10 };

			var lengthToRender = order.Length - count;
			var idxCounter = 0;
			var colorStr = "";
			for (var i = 0; i < order.Length; i++) {
				if (order[i] > lengthToRender) {
					if (idxCounter == idx) {
						colorStr = colors[i];
						break;
					}

					idxCounter++;
				}
			}

			if (colorStr != "")
				return FromHex(colorStr, 1);

			return C_5CBDFF;
		}
	}
}
