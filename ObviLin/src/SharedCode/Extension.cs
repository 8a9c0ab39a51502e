/*
 * Adds extension helpers for text replacement, decimal rounding and display, fixed-pattern date
 * strings, metre conversion, lenient number parsing, Base64 over UTF-8 and DataSet-to-XML
 * serialization. The rounding helpers go through Currency.Round, so midpoints round away from
 * zero.
 */
using System;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using SharedCode.Controller;

namespace SharedCode {
	public static class Extension {
		/// <summary>
		/// Replaces only the first match and returns text unchanged when there is none; an empty
		/// search matches at position 0, so replace is put in front.
		/// </summary>
		public static string ReplaceFirst(this string text, string search, string replace) {
			int pos = text.IndexOf(search);
			if (pos < 0)
				return text;
			return text.Substring(0, pos) + replace + text.Substring(pos + search.Length);
		}

		public static string ToFixed(this decimal num, int fractionDigits) => Currency.Round(num, fractionDigits).ToString();
		/// <summary>
		/// Builds a pattern with one optional # digit per fractional place, so 2 gives "0.##": 1.50
		/// prints as 1.5, and 2.00 as 2.
		/// </summary>
		public static string ToFixedWithOutTrailZeros(this decimal num, int fractionDigits) {
			string withOutTrailZerosFormat = "";
			for (int i = 0; i < fractionDigits; i++) {
				withOutTrailZerosFormat += "#";
			}
			return Currency.Round(num, fractionDigits).ToString("0." + withOutTrailZerosFormat);
		}

		public static string NullToString(this Object obj) => obj != null ? obj.ToString() : "";

		public static string ToSOAPDate(this DateTime d) => d.ToString("yyyy-MM-dd");
		public static string ToSOAPDateTime(this DateTime d) => d.ToString("yyyy-MM-ddTHH:mm:ss");
		public static string ToSOAPDateTime2(this DateTime d) => d.ToString("yyyy-MM-ddTHH:mm:ss.fff");
		/// <summary>
		/// Drops the time of day, and the new DateTime has Kind Unspecified whatever Kind d had.
		/// </summary>
		public static DateTime ShortDate(this DateTime d) => new(d.Year, d.Month, d.Day);

		/// <summary>
		/// For 5000 m this gives 5 km, or 5000 / 1000 / 1.609344 ≈ 3.107 miles.
		/// </summary>
		public static double Meter2LocaleDistance(this double d, string units = "") {
			// Converts metres to kilometres, or to miles when units is "mi", or when no units are
			// given and the session unit is 2.
			if (units == "mi" || (string.IsNullOrEmpty(units) && Session.DistanceUnit == 2)) return d / 1000 / 1.609344;
			return d / 1000;
		}

		/// <summary>
		/// Tries Lang.NFI with only a sign and decimal point allowed first, then the current
		/// culture. It returns 0 when both fail.
		/// </summary>
		public static double DoubleParse(this string s) {
			if (!double.TryParse(s, System.Globalization.NumberStyles.AllowLeadingSign | System.Globalization.NumberStyles.AllowDecimalPoint, Lang.NFI, out var r)) {
				double.TryParse(s, out r);
			}

			return r;
		}

		/// <summary>
		/// Null becomes "", so the result is an empty string rather than an exception.
		/// </summary>
		public static string Base64Encode(this string text) {
			if (string.IsNullOrEmpty(text)) text = "";
			var textBytes = Encoding.UTF8.GetBytes(text);
			return Convert.ToBase64String(textBytes);
		}
		/// <summary>
		/// There is no null guard here, and text that is not valid Base64 throws FormatException.
		/// </summary>
		public static string Base64Decode(this string text) {
			var textBytes = Convert.FromBase64String(text);
			return Encoding.UTF8.GetString(textBytes);
		}
		
		public static bool IsNumber(this string text) {
			return double.TryParse(text, out _);
		}

		public static string ToXml(this System.Data.DataSet ds) {
			using var memoryStream = new MemoryStream();
			using TextWriter streamWriter = new StreamWriter(memoryStream);
			var xmlSerializer = new XmlSerializer(typeof(System.Data.DataSet));
			xmlSerializer.Serialize(streamWriter, ds);
			return Encoding.UTF8.GetString(memoryStream.ToArray());
		}


		/// <summary>
		/// The success flag is dropped; on failure, value is 0.
		/// </summary>
		public static void TryParse2Decimal(this string n, out decimal value) {
			decimal.TryParse(n, out value);
		}

		/// <summary>
		/// Uses the current culture and keeps the decimal's scale, so 1.50m gives "1.50".
		/// </summary>
		public static string ToStringWithDecimal(this decimal d) {
			var s = d.ToString();
			return s;
		}
	}
}
