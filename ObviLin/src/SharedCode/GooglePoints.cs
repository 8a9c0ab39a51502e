/*
 * Converts coordinate lists to and from the compact Google polyline string. Encode scales each
 * latitude and longitude by 100000, rounds it, and writes the difference from the previous point
 * as 5-bit chunks offset into printable characters. Decode reverses this by summing the
 * differences and dividing by 100000. The string overload parses "lat,lng;lat,lng" text into
 * points and passes them to the list overload.
 */
using System;
using System.Collections.Generic;
using System.Text;

using SharedCode.Controller;

namespace SharedCode
{
	public static class GooglePoints
	{
		/// <summary>
		/// Because this is an iterator, the null-or-empty check and its exception run only when
		/// enumeration starts, not at the call.
		/// </summary>
		public static IEnumerable<CoordinateEntity> Decode(string encodedPoints)
		{
			if (string.IsNullOrEmpty(encodedPoints))
			{
				throw new ArgumentNullException("encodedPoints");
			}

			char[] polylineChars = encodedPoints.ToCharArray();
			int index = 0;

			int currentLat = 0;
			int currentLng = 0;

			while (index < polylineChars.Length)
			{
				// Next lat
				int sum = 0;

				int shifter = 0;

				int nextFiveBits;

				do
				{
					// Each character minus 63 carries 5 payload bits plus a 0x20 flag meaning
					// another chunk follows; 'a' (97) gives 34, which is payload 2 with more to
					// come.
					nextFiveBits = polylineChars[index++] - 63;
					sum |= (nextFiveBits & 31) << shifter;
					shifter += 5;
				}
				while (nextFiveBits >= 32 && index < polylineChars.Length);

				// If the text ends right after a latitude, that latitude yields no point.
				if (index >= polylineChars.Length)
				{
					break;
				}
				// An odd sum is a negative value: '@' gives 1, which becomes ~0 = -1; an even sum
				// is halved, so 34 becomes 17.
				currentLat += (sum & 1) == 1 ? ~(sum >> 1) : sum >> 1;

				// Next lng
				sum = 0;
				shifter = 0;

				do
				{
					nextFiveBits = polylineChars[index++] - 63;
					sum |= (nextFiveBits & 31) << shifter;
					shifter += 5;
				}
				while (nextFiveBits >= 32 && index < polylineChars.Length);

				if (index >= polylineChars.Length && nextFiveBits >= 32)
				{
					break;
				}

				currentLng += (sum & 1) == 1 ? ~(sum >> 1) : sum >> 1;

				yield return new CoordinateEntity()
				{
					Latitude = Convert.ToDouble(currentLat) / 100000.0,
					Longitude = Convert.ToDouble(currentLng) / 100000.0
				};
			}

		}

		public static string Encode(IEnumerable<CoordinateEntity> points)
		{
			StringBuilder str = new StringBuilder();

			Action<int> encode = diff =>
			{
				// Shifting and inverting negatives puts the sign in bit 0, so -1 becomes 1 ('@'),
				// and 17 becomes 34, which is written as 'a' then '@'.
				int shifted = diff << 1;
				if (diff < 0)
				{
					shifted = ~shifted;
				}

				int rem = shifted;

				while (rem >= 0x20)
				{
					str.Append((char)((0x20 | (rem & 0x1f)) + 63));

					rem >>= 5;
				}

				str.Append((char)(rem + 63));
			};

			int lastLat = 0;
			int lastLng = 0;

			foreach (CoordinateEntity point in points)
			{
				// Scaling by 1E5 keeps five decimals, so 38.12345 becomes 3812345; the first point
				// is a delta from zero.
				int lat = (int)Math.Round(point.Latitude * 1E5);
				int lng = (int)Math.Round(point.Longitude * 1E5);

				encode(lat - lastLat);
				encode(lng - lastLng);

				lastLat = lat;
				lastLng = lng;
			}

			return str.ToString();
		}

		public static string Encode(string points)
		{
			try
			{
				List<CoordinateEntity> coordinates = new List<CoordinateEntity>();

				foreach (string point in points?.Split(";", StringSplitOptions.None))
				{
					string[] coordinateStrings = point.Split(",", StringSplitOptions.None);
					if (double.TryParse(coordinateStrings[0], out double lat) &&
						double.TryParse(coordinateStrings[1], out double lng))
					{
						coordinates.Add(new CoordinateEntity(lat, lng));
					}
				}

				return Encode(coordinates);
			}
			catch (Exception ex)
			{
				// Any exception, including a pair without a comma, is logged with the raw input,
				// and the method returns an empty string.
				DbController.AddError(ex, null, points);
			}
			return "";
		}

	}
}
