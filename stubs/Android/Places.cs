// Stand-in for the Google Places SDK (Google.Places): declarations and plain state; the client answers with no places.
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
            return new PlacesClient();
        }
    }

    // Finds nothing: predictions come back empty and a place fetch fails.
    class PlacesClient : Java.Lang.Object, IPlacesClient
    {
        public Task FindAutocompletePredictions(FindAutocompletePredictionsRequest request)
        {
            var source = new TaskCompletionSource();
            source.SetResult(new FindAutocompletePredictionsResponse(new List<AutocompletePrediction>()));
            return source.Task;
        }

        public Task FetchPlace(FetchPlaceRequest request)
        {
            var source = new TaskCompletionSource();
            source.SetException(new Java.Lang.Exception("Place not found: " + request.PlaceId));
            return source.Task;
        }
    }
}
