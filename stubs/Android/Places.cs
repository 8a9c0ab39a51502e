// Stand-in for the Google Places SDK (Google.Places): declarations and plain state; the client answers from a small list of places (PlaceList), filtered by what is typed.
using System.Collections.Generic;
using Android.Content;
using Android.Gms.Maps.Model;
using Android.Gms.Tasks;

namespace Google.Places
{
    public class Place : Java.Lang.Object
    {
        public Place(string id, string name, string address, LatLng latLng)
        {
            Id = id;
            Name = name;
            Address = address;
            LatLng = latLng;
        }

        public string Id { get; }
        public string Name { get; }
        public string Address { get; }
        public LatLng LatLng { get; }

        public sealed class Field : Java.Lang.Object
        {
            readonly string name;

            Field(string name)
            {
                this.name = name;
            }

            public static Field LatLng { get; } = new Field("LAT_LNG");

            public override string ToString()
            {
                return name;
            }
        }
    }

    public class Autocomplete : Java.Lang.Object
    {
        public const string ExtraPlace = "places/selected_place";

        // The place a host put in the result intent under ExtraPlace as id|name|address|lat|lng.
        public static Place GetPlaceFromIntent(Intent intent)
        {
            var text = intent?.GetStringExtra(ExtraPlace);
            if (text == null)
                return null;
            var parts = text.Split('|');
            return new Place(parts[0], parts[1], parts[2], new LatLng(double.Parse(parts[3], System.Globalization.CultureInfo.InvariantCulture), double.Parse(parts[4], System.Globalization.CultureInfo.InvariantCulture)));
        }
    }

    public class AutocompletePrediction : Java.Lang.Object
    {
        public AutocompletePrediction(string placeId, string primaryText, string secondaryText)
        {
            PlaceId = placeId;
            PrimaryText = primaryText;
            SecondaryText = secondaryText;
        }

        public string PlaceId { get; }
        string PrimaryText { get; }
        string SecondaryText { get; }

        public string GetPrimaryText(Java.Lang.Object matchStyle)
        {
            // matchStyle is ignored and plain text is returned. The Places SDK returns a
            // SpannableString with the matched parts styled.
            return PrimaryText;
        }

        public string GetSecondaryText(Java.Lang.Object matchStyle)
        {
            return SecondaryText;
        }
    }

    public class AutocompleteSessionToken : Java.Lang.Object
    {
        AutocompleteSessionToken()
        {
        }

        public static AutocompleteSessionToken NewInstance()
        {
            return new AutocompleteSessionToken();
        }
    }

    public class RectangularBounds : Java.Lang.Object
    {
        RectangularBounds(LatLng southwest, LatLng northeast)
        {
            Southwest = southwest;
            Northeast = northeast;
        }

        public LatLng Southwest { get; }
        public LatLng Northeast { get; }

        public static RectangularBounds NewInstance(LatLng southwest, LatLng northeast)
        {
            return new RectangularBounds(southwest, northeast);
        }
    }

    public class FetchPlaceRequest : Java.Lang.Object
    {
        FetchPlaceRequest(string placeId, IList<Place.Field> placeFields)
        {
            PlaceId = placeId;
            PlaceFields = placeFields;
        }

        public string PlaceId { get; }
        public IList<Place.Field> PlaceFields { get; }

        public static FetchPlaceRequest NewInstance(string placeId, IList<Place.Field> placeFields)
        {
            return new FetchPlaceRequest(placeId, placeFields);
        }
    }

    public class FetchPlaceResponse : Java.Lang.Object
    {
        public FetchPlaceResponse(Place place)
        {
            Place = place;
        }

        public Place Place { get; }
    }

    public class FindAutocompletePredictionsRequest : Java.Lang.Object
    {
        FindAutocompletePredictionsRequest(Builder builder)
        {
            Query = builder.query;
            SessionToken = builder.sessionToken;
            LocationBias = builder.locationBias;
        }

        public string Query { get; }
        public AutocompleteSessionToken SessionToken { get; }
        public RectangularBounds LocationBias { get; }

        public static Builder InvokeBuilder()
        {
            return new Builder();
        }

        public class Builder : Java.Lang.Object
        {
            internal string query;
            internal AutocompleteSessionToken sessionToken;
            internal RectangularBounds locationBias;

            internal Builder()
            {
            }

            public Builder SetQuery(string query)
            {
                this.query = query;
                return this;
            }

            public Builder SetSessionToken(AutocompleteSessionToken sessionToken)
            {
                this.sessionToken = sessionToken;
                return this;
            }

            public Builder SetLocationBias(RectangularBounds locationBias)
            {
                this.locationBias = locationBias;
                return this;
            }

            public FindAutocompletePredictionsRequest Build()
            {
                return new FindAutocompletePredictionsRequest(this);
            }
        }
    }

    public class FindAutocompletePredictionsResponse : Java.Lang.Object
    {
        public FindAutocompletePredictionsResponse(IList<AutocompletePrediction> predictions)
        {
            AutocompletePredictions = predictions;
        }

        public IList<AutocompletePrediction> AutocompletePredictions { get; }
    }

    public interface IPlacesClient
    {
        Task FetchPlace(FetchPlaceRequest request);
        Task FindAutocompletePredictions(FindAutocompletePredictionsRequest request);
    }

    public class PlacesApi : Java.Lang.Object
    {
        public static bool IsInitialized { get; private set; }
        public static string ApiKey { get; private set; }

        public static void Initialize(Context context, string apiKey)
        {
            ApiKey = apiKey;
            IsInitialized = true;
        }

        public static IPlacesClient CreateClient(Context context)
        {
            // No check that Initialize ran first. The SDK's createClient throws
            // IllegalStateException when Places has not been initialized.
            return new PlacesClient();
        }
    }

    /// <summary>
    /// The places the phone knows: what autocomplete finds and what the Geocoder names.
    /// </summary>
    static class PlaceList
    {
        public sealed class Entry
        {
            public string Id, Name, Address, Thoroughfare, SubLocality, Locality;
            public double Latitude, Longitude;
        }

        static Entry P(string id, string name, string address, string thoroughfare, string subLocality, string locality, double lat, double lng)
        {
            return new Entry { Id = id, Name = name, Address = address, Thoroughfare = thoroughfare, SubLocality = subLocality, Locality = locality, Latitude = lat, Longitude = lng };
        }

        public static readonly List<Entry> All = new List<Entry>
        {
            P("place-union-station", "Union Station", "65 Front St W, Toronto, ON", "Front Street West", "Downtown", "Toronto", 43.6453, -79.3806),
            P("place-city-hall", "Toronto City Hall", "100 Queen St W, Toronto, ON", "Queen Street West", "Downtown", "Toronto", 43.6534, -79.3841),
            P("place-st-lawrence", "St. Lawrence Market", "93 Front St E, Toronto, ON", "Front Street East", "Old Toronto", "Toronto", 43.6487, -79.3716),
            P("place-distillery", "Distillery District", "55 Mill St, Toronto, ON", "Mill Street", "Old Toronto", "Toronto", 43.6503, -79.3596),
            P("place-queens-park", "Queen's Park", "111 Wellesley St W, Toronto, ON", "Wellesley Street West", "Downtown", "Toronto", 43.6625, -79.3920),
            P("place-casa-loma", "Casa Loma", "1 Austin Terrace, Toronto, ON", "Austin Terrace", "Midtown", "Toronto", 43.6780, -79.4094),
            P("place-high-park", "High Park", "1873 Bloor St W, Toronto, ON", "Bloor Street West", "High Park", "Toronto", 43.6465, -79.4637),
            P("place-scarborough", "Scarborough Town Centre", "300 Borough Dr, Toronto, ON", "Borough Drive", "Scarborough", "Toronto", 43.7757, -79.2578),
            P("place-pearson", "Toronto Pearson Airport", "6301 Silver Dart Dr, Mississauga, ON", "Silver Dart Drive", null, "Mississauga", 43.6777, -79.6248),
            P("place-oakville", "Oakville GO Station", "214 Cross Ave, Oakville, ON", "Cross Avenue", null, "Oakville", 43.4553, -79.6822),
            P("place-hamilton", "Hamilton City Hall", "71 Main St W, Hamilton, ON", "Main Street West", "Downtown", "Hamilton", 43.2557, -79.8711),
        };

        /// <summary>The places whose name or address holds the text (ignoring case), at most five.</summary>
        public static List<Entry> Find(string text)
        {
            text = (text ?? "").Trim();
            var found = new List<Entry>();
            foreach (var p in All)
            {
                if (text.Length > 0 && found.Count < 5 && (p.Name.IndexOf(text, System.StringComparison.OrdinalIgnoreCase) >= 0 || p.Address.IndexOf(text, System.StringComparison.OrdinalIgnoreCase) >= 0))
                    found.Add(p);
            }
            return found;
        }

        /// <summary>The place nearest to the point.</summary>
        public static Entry Nearest(double lat, double lng)
        {
            Entry best = null;
            double bestDistance = double.MaxValue;
            foreach (var p in All)
            {
                double dLat = p.Latitude - lat, dLng = (p.Longitude - lng) * System.Math.Cos(lat * System.Math.PI / 180);
                double d = dLat * dLat + dLng * dLng;
                if (d < bestDistance)
                {
                    best = p;
                    bestDistance = d;
                }
            }
            return best;
        }
    }

    // Predictions are the listed places matching the query; a fetch gives the listed place with
    // that id, or fails.
    class PlacesClient : Java.Lang.Object, IPlacesClient
    {
        public Task FindAutocompletePredictions(FindAutocompletePredictionsRequest request)
        {
            var predictions = new List<AutocompletePrediction>();
            // The session token and location bias are ignored. Predictions come only from
            // PlaceList, in its order, and the task is already complete when returned rather than
            // after a network round trip.
            foreach (var p in PlaceList.Find(request.Query))
                predictions.Add(new AutocompletePrediction(p.Id, p.Name, p.Address));
            var source = new TaskCompletionSource();
            source.SetResult(new FindAutocompletePredictionsResponse(predictions));
            return source.Task;
        }

        public Task FetchPlace(FetchPlaceRequest request)
        {
            var source = new TaskCompletionSource();
            // PlaceFields is ignored: the place comes back with id, name, address and position all
            // set. The SDK fills only the requested fields.
            var p = PlaceList.All.Find(e => e.Id == request.PlaceId);
            if (p == null)
                source.SetException(new Java.Lang.Exception("Place not found: " + request.PlaceId));
            else
                source.SetResult(new FetchPlaceResponse(new Place(p.Id, p.Name, p.Address, new LatLng(p.Latitude, p.Longitude))));
            return source.Task;
        }
    }
}
