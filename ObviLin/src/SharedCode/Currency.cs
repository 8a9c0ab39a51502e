/*
 * Formats decimal amounts as text in a culture chosen from a three-letter currency code, and
 * rounds amounts away from zero. GetCurrencyString resolves the code through
 * GetCultureNameFromCountryLetterCode and lets that culture supply the symbol, separators and
 * default digit count. It can also widen the digit count to the amount's own scale, which
 * GetDecimalPrecision reads.
 */
using System;
using System.Globalization;

namespace SharedCode
{
	public static class Currency
	{

		/// <summary>
		/// An empty code means the current culture and the plain number format N, with no symbol; a
		/// known code means that code's culture and the currency format C. An unknown code maps to
		/// an empty name, which CreateSpecificCulture turns into the invariant culture. A null code
		/// also takes the current culture, but since null is not equal to "" it gets format C.
		/// </summary>
		public static string GetCurrencyString(decimal num, string currencyCode = "", bool showCurrencyCode = false, bool keepPrecision = false) {
			CultureInfo culture = string.IsNullOrEmpty(currencyCode) ? CultureInfo.CurrentCulture : CultureInfo.CreateSpecificCulture(GetCultureNameFromCountryLetterCode(currencyCode));

			string str;
			var formatCode = currencyCode == "" ? "N" : "C";
			// The digit count becomes the amount's scale, at least 2: 1.2345m formats with four
			// digits, and 1.5m still with two.
			if (keepPrecision) {
				var precision = GetDecimalPrecision(num);
				str = num.ToString(string.Format("{0}{1}", formatCode, precision < 2 ? 2 : precision), culture);
			}
			else {
				// Without keepPrecision, the culture's own default digit count for N or C applies.
				str = num.ToString(formatCode, culture);
			}

			// Appends the code after a space; an empty code is skipped, but a null code passes
			// this test and adds only a trailing space.
			if (showCurrencyCode && currencyCode != "")
				str = str + " " + currencyCode;

			return str;
		}

		/// <summary>
		/// Reads the scale from bits 16 to 23 of the decimal's fourth 32-bit word, so the result
		/// reflects how the value was written rather than its size: 1.50m gives 2 and 1.5m gives 1.
		/// </summary>
		public static int GetDecimalPrecision(decimal num) {
			int[] bits = decimal.GetBits(num);
			byte exponent = (byte)((bits[3] >> 16) & 0xff);
			return exponent;
		}

		/// <summary>
		/// Midpoints go away from zero, so 2.345 at two digits gives 2.35 and −2.345 gives −2.35,
		/// where Math.Round's default would give 2.34.
		/// </summary>
		public static decimal Round(decimal d, int dec) => Math.Round(d, dec, MidpointRounding.AwayFromZero);

		/// <summary>
		/// Rounds to the 2 decimals of an amount, as Round(d, 2).
		/// </summary>
		public static decimal Round(decimal d) => Round(d, 2);

		/// <summary>
		/// Maps three-letter currency codes to culture names, matching case-sensitively. Several
		/// codes share a culture: six of them give en-US, and both KPW and KRW give ko-KR. EUR
		/// always gives de-DE, so euro amounts follow that culture's separators. Any code not
		/// listed returns an empty string.
		/// </summary>
		public static string GetCultureNameFromCountryLetterCode(string countryLetterCode) {
			var cultureName = "";
			switch (countryLetterCode) {
				case "SAR": cultureName = "ar-SA"; break;
				case "IQD": cultureName = "ar-IQ"; break;
				case "EGP": cultureName = "ar-EG"; break;
				case "LYD": cultureName = "ar-LY"; break;
				case "DZD": cultureName = "ar-DZ"; break;
				case "MAD": cultureName = "ar-MA"; break;
				case "TND": cultureName = "ar-TN"; break;
				case "YER": cultureName = "ar-YE"; break;
				case "SYP": cultureName = "ar-SY"; break;
				case "JOD": cultureName = "ar-JO"; break;
				case "LBP": cultureName = "ar-LB"; break;
				case "KWD": cultureName = "ar-KW"; break;
				case "AED": cultureName = "ar-AE"; break;
				case "BHD": cultureName = "ar-BH"; break;
				case "QAR": cultureName = "ar-QA"; break;
				case "BGL": cultureName = "bg-BG"; break;
				case "TWD": cultureName = "zh-TW"; break;
				case "CNY": cultureName = "zh-CN"; break;
				case "HKD": cultureName = "zh-HK"; break;
				case "SGD": cultureName = "zh-SG"; break;
				case "MOP": cultureName = "zh-MO"; break;
				case "CZK": cultureName = "cs-CZ"; break;
				case "DKK": cultureName = "da-DK"; break;
				case "EUR": cultureName = "de-DE"; break;
				case "CHF": cultureName = "de-CH"; break;
				case "USD": cultureName = "en-US"; break;
				case "GBP": cultureName = "en-GB"; break;
				case "AUD": cultureName = "en-AU"; break;
				case "CAD": cultureName = "en-CA"; break;
				case "NZD": cultureName = "en-NZ"; break;
				case "ZAR": cultureName = "en-ZA"; break;
				case "JMD": cultureName = "en-JM"; break;
				case "XCD": cultureName = "en-029"; break;
				case "BZD": cultureName = "en-BZ"; break;
				case "TTD": cultureName = "en-TT"; break;
				case "ZWD": cultureName = "en-ZW"; break;
				case "PHP": cultureName = "en-PH"; break;
				case "MXN": cultureName = "es-MX"; break;
				case "GTQ": cultureName = "es-GT"; break;
				case "CRC": cultureName = "es-CR"; break;
				case "PAB": cultureName = "es-PA"; break;
				case "DOP": cultureName = "es-DO"; break;
				case "VEB": cultureName = "es-VE"; break;
				case "COP": cultureName = "es-CO"; break;
				case "PEN": cultureName = "es-PE"; break;
				case "ARS": cultureName = "es-AR"; break;
				case "ECS": cultureName = "es-EC"; break;
				case "CLP": cultureName = "es-CL"; break;
				case "UYU": cultureName = "es-UY"; break;
				case "PYG": cultureName = "es-PY"; break;
				case "BOB": cultureName = "es-BO"; break;
				case "SVC": cultureName = "es-SV"; break;
				case "HNL": cultureName = "es-HN"; break;
				case "NIO": cultureName = "es-NI"; break;
				case "ILS": cultureName = "he-IL"; break;
				case "HUF": cultureName = "hu-HU"; break;
				case "ISK": cultureName = "is-IS"; break;
				case "JPY": cultureName = "ja-JP"; break;
				case "KPW": cultureName = "ko-KR"; break;
				case "KRW": cultureName = "ko-KR"; break;
				case "NOK": cultureName = "nb-NO"; break;
				case "PLN": cultureName = "pl-PL"; break;
				case "BRL": cultureName = "pt-BR"; break;
				case "ROL": cultureName = "ro-RO"; break;
				case "RUR": cultureName = "ru-RU"; break;
				case "HRK": cultureName = "hr-HR"; break;
				case "YUM": cultureName = "sr-Latn-RS"; break;
				case "ALL": cultureName = "sq-AL"; break;
				case "SEK": cultureName = "sv-SE"; break;
				case "THB": cultureName = "th-TH"; break;
				case "TRL": cultureName = "tr-TR"; break;
				case "PKR": cultureName = "ur-PK"; break;
				case "IDR": cultureName = "id-ID"; break;
				case "UAH": cultureName = "uk-UA"; break;
				case "BYR": cultureName = "be-BY"; break;
				case "SIT": cultureName = "sl-SI"; break;
				case "EEK": cultureName = "et-EE"; break;
				case "LVL": cultureName = "lv-LV"; break;
				case "LTL": cultureName = "lt-LT"; break;
				case "IRR": cultureName = "fa-IR"; break;
				case "VND": cultureName = "vi-VN"; break;
				case "AMD": cultureName = "hy-AM"; break;
				case "AZM": cultureName = "az-Latn-AZ"; break;
				case "MKD": cultureName = "mk-MK"; break;
				case "GEL": cultureName = "ka-GE"; break;
				case "INR": cultureName = "hi-IN"; break;
				case "MYR": cultureName = "ms-MY"; break;
				case "BND": cultureName = "ms-BN"; break;
				case "KZT": cultureName = "kk-KZ"; break;
				case "KGS": cultureName = "ky-KG"; break;
				case "KES": cultureName = "sw-KE"; break;
				case "UZS": cultureName = "uz-Latn-UZ"; break;
				case "MNT": cultureName = "mn-MN"; break;
				case "MVR": cultureName = "dv-MV"; break;
				case "BSD": cultureName = "en-US"; break;
				case "BBD": cultureName = "en-US"; break;
				case "BMD": cultureName = "en-US"; break;
				case "KYD": cultureName = "en-US"; break;
				case "CUP": cultureName = "en-US"; break;
				case "CYP": cultureName = "en-GB"; break;
				case "GIP": cultureName = "en-GB"; break;
				case "MUR": cultureName = "ur-PK"; break;
				case "NPR": cultureName = "ne-NP"; break;
				case "LKR": cultureName = "si-LK"; break;
			}
			return cultureName;
		}
	}
}
