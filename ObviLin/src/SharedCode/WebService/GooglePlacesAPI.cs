/*
 * Queries the Places Autocomplete web service and maps its JSON reply onto plain classes. The
 * first GoogleService instance creates a shared HttpClient and reads the Maps API key from the
 * Android application's meta-data. PlaceAutocomplete builds the request URL, sends it through
 * SendRequest, and deserializes the text with Json.NET into PlaceAutocompleteResult and its nested
 * types.
 */
using System;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;
using System.Globalization;
using System.Threading.Tasks;
using System.Net.Http;

using Newtonsoft.Json;

namespace SharedCode.WebService
{
	class GoogleService
	{
		static HttpClient client;
		static string GoogleAPIKey;

		public GoogleService()
		{
			// The client and the key are static, so only the first instance creates them; later
			// instances reuse both, and the two-minute timeout is set only once.
			if (client == null)
			{
				GoogleAPIKey = "";
				client = new HttpClient();
				var ai = Android.App.Application.Context.PackageManager.GetApplicationInfo(
							Android.App.Application.Context.PackageName, Android.Content.PM.PackageInfoFlags.MetaData);

				var bundle = ai.MetaData;
				GoogleAPIKey = bundle.Get("com.google.android.geo.API_KEY").ToString();
				client.Timeout = TimeSpan.FromMinutes(2);
			}
		}

		public async Task<string> SendRequest(string url)
		{
			try
			{
				// The body is read whatever the status code is; any exception, including a timeout
				// cancellation, results in null.
				HttpResponseMessage response = await client.GetAsync(url);
				string result = await response.Content.ReadAsStringAsync();
				return result;
			}
			catch (TaskCanceledException){ }
			catch (HttpRequestException){ }
			catch (Exception){ }
			return null;
		}

		public async Task<PlaceAutocompleteResult> PlaceAutocomplete(string value, string sessionToken, double[] centerLocation)
		{
			// Null or empty input returns null without sending a request.
			if (string.IsNullOrEmpty(value))
				return null;
			string request = "https://maps.googleapis.com/maps/api/place/autocomplete/json?input="+System.Net.WebUtility.UrlEncode(value) +"&key=" + GoogleAPIKey+"&sessiontoken="+ sessionToken;
			if (centerLocation != null)
			{
				// InvariantCulture keeps '.' as the decimal separator on any device locale.
				// centerLocation[0] goes first, so it is the latitude, and the radius is 10000
				// metres.
				request += string.Format(CultureInfo.InvariantCulture, "&location={0},{1}&radius=10000", centerLocation[0], centerLocation[1]);
			}
			string result = await SendRequest(request);
			if (result == null)
				return null;
			// The lower-case property names below match the JSON field names, so renaming them
			// stops those fields from being filled.
			PlaceAutocompleteResult resultObj = JsonConvert.DeserializeObject<PlaceAutocompleteResult>(result);
			return resultObj;
		}
	}

	/// <summary>
	/// Holds one entry of the predictions array returned by the service.
	/// </summary>
	public class Prediction
	{
		public string description { get; set; }
		public int distance_meters { get; set; }
		public string id { get; set; }
		public Matched_Substrings[] matched_substrings { get; set; }
		public string place_id { get; set; }
		public string reference { get; set; }
		public Term[] terms { get; set; }
		public string[] types { get; set; }
		public Structured_Formatting structured_formatting { get; set; }
	}

	public class Structured_Formatting
	{
		public string main_text { get; set; }
		public Main_Text_Matched_Substrings[] main_text_matched_substrings { get; set; }
		public string secondary_text { get; set; }
	}

	public class Main_Text_Matched_Substrings
	{
		public int length { get; set; }
		public int offset { get; set; }
	}

	public class Matched_Substrings
	{
		public int length { get; set; }
		public int offset { get; set; }
	}

	public class Term
	{
		public int offset { get; set; }
		public string value { get; set; }
	}

	public class PlaceAutocompleteResult
	{
		public string status { get; set; }
		public Prediction[] predictions { get; set; }
	}
}
