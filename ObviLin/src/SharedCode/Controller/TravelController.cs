/*
 * Wraps the travel web-service calls used by the UI and turns a travel record's stored JSON into
 * receipt text. Most service methods show an optional Loading indicator, await one MainService
 * call, map the returned DataSet tables through Tools, and hide the indicator. If the call throws,
 * they hide the indicator, show Popup.Error, log through DbController.AddError, and return a null
 * or false default. The two GenerateTravelReceipt methods use no service: they parse
 * TravelEntity.RawData, branch on TripType (air, lodging, car, and rail in the second), and return
 * location, origin, receipt number, booking date, traveler names and display rows.
 */
using Android.Provider;
using Android.Renderscripts;
using Android.Webkit;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SharedCode.Entity;
using SharedCode.WebService;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace SharedCode.Controller
{
    /// <summary>
    /// Stateless apart from its service client, so one instance can serve several calls; every
    /// network call goes through mainService.
    /// </summary>
    class TravelController
    {
        /// <summary>
        /// Created once per controller in the constructor and shared by all service methods below.
        /// </summary>
        private MainService mainService;

        public TravelController()
        {
            mainService = new MainService();
        }

        /// <summary>
        /// async void, so callers cannot await it. The callback runs only when the count call
        /// succeeds; a failure is logged without any popup, and the callback is then never invoked.
        /// </summary>
        public async void RefreshBadge(Action<int> callback)
        {
            try
            {                
                // The service result is cast straight to int before the callback gets it.
                int count = (int)await mainService.emGetItemCount(Session.UserID, 3);

                callback(count);
            }
            catch (Exception ex)
            {
                DbController.AddError(ex);
            }
        }

        /// <summary>
        /// Returns the travel rows together with the "ShowLink" flag from the first row of the
        /// "User" table. On any exception the caller gets (null, false) after the error popup and
        /// log.
        /// </summary>
        public async Task<(List<TravelEntity>, bool)> GetTravelList(long authorId, bool showHidden, Loading loading = null)
        {
            try
            {
                loading?.Show();

                DataSet ds = await mainService.tvGetTravelList(authorId, showHidden);

                // DataSet tables are looked up by name, so the service must return a table called
                // "Travel" for the list to be built.
                List<TravelEntity> expenses = Tools.CreateListFromTable<TravelEntity>(ds.Tables["Travel"]);
                bool showITSLink = (bool)ds.Tables["User"]?.Rows[0]["ShowLink"];

                // Hidden only on the success path here; the catch block hides it separately so the
                // indicator never stays up after a failure.
                loading?.Hide();

                return (expenses, showITSLink);
            }
            catch (Exception ex)
            {
                loading?.Hide();

                Popup.Error(ex);

                DbController.AddError(ex);
            }

            return (null, false);
        }

        /// <summary>
        /// Maps only the first row of the "Travel" table. An empty table makes Rows[0] throw
        /// IndexOutOfRangeException, which lands in the catch, so the method returns null.
        /// </summary>
        public async Task<TravelEntity> GetTravel(long travelId, Loading loading = null)
        {
            try
            {
                loading?.Show();

                DataSet ds = await mainService.tvGetTravel(travelId);

                TravelEntity travel = Tools.CreateItemFromRow<TravelEntity>(ds.Tables["Travel"]?.Rows[0]);                

                loading?.Hide();

                return travel;
            }
            catch (Exception ex)
            {
                loading?.Hide();

                Popup.Error(ex);

                DbController.AddError(ex);
            }

            return null;
        }

        /// <summary>
        /// Sends all ids in one service call as a comma-separated string, for example ["12", "34"]
        /// becomes "12,34". An empty list sends an empty string.
        /// </summary>
        public async Task<bool> HideTravel(List<string> travelIds, bool hidden, Loading loading = null)
        {
            try
            {
                loading?.Show();

                bool success = await mainService.tvHideTravel(string.Join(",", travelIds.ToArray()), hidden);

                loading?.Hide();

                return success;
            }
            catch (Exception ex)
            {
                loading?.Hide();

                Popup.Error(ex);

                DbController.AddError(ex);
            }

            return false;
        }

        /// <summary>
        /// Convenience overload that wraps one id in a list. Error handling and the loading
        /// indicator come from the list overload.
        /// </summary>
        public async Task<bool> HideTravel(long travelId, bool hidden, Loading loading = null)
        {
            bool success = await HideTravel(new List<string>() { travelId.ToString() }, hidden, loading);

            return success;
        }

        /// <summary>
        /// Creates the expenses one travel at a time, awaiting each before the next. Returns true
        /// only when every call succeeded; an empty list gives 0 == 0 and therefore true.
        /// </summary>
        public async Task<bool> CreateExpense(long authorId, long reportId, List<long> travelIds, Loading loading = null)
        {
            try
            {
                loading?.Show();

                int count = 0;

                foreach (long travelId in travelIds)
                {
                    // Called without the loading argument so the indicator is shown once for the
                    // whole batch rather than toggled per item. A failing item is handled inside
                    // the single overload (popup and log) and just counts as false here.
                    bool success = await CreateExpense(authorId, reportId, travelId);

                    if (success)
                        count++;
                }

                loading?.Hide();

                return count == travelIds.Count;
            }
            catch (Exception ex)
            {
                loading?.Hide();

                Popup.Error(ex);

                DbController.AddError(ex);
            }

            return false;
        }

        /// <summary>
        /// Asks the service to match one travel into the given report and treats a non-null first
        /// "Expenses" row as success. The literal null and zero arguments are passed through
        /// unchanged.
        /// </summary>
        public async Task<bool> CreateExpense(long authorId, long reportId, long travelId, Loading loading = null)
        {
            try
            {
                loading?.Show();

                DataSet ds = await mainService.emMatch(authorId, reportId, null, 0, 0, 0, travelId, null);

                ExpenseEntity expense = Tools.CreateItemFromRow<ExpenseEntity>(ds.Tables["Expenses"].Rows[0]);

                loading?.Hide();

                return expense != null;
            }
            catch (Exception ex)
            {
                loading?.Hide();

                Popup.Error(ex);

                DbController.AddError(ex);
            }

            return false;
        }

        /// <summary>
        /// async void; an exception from the service call hides loading, is reported and logged,
        /// and the callback is then never called.
        /// </summary>
        public async void GetITSUrl(Action<string> callback, Loading loading = null)
        {
            // Assigned only inside the try; the catch returns early, so the callback below is
            // reached only with a value from the service.
            string url;

            try
            {
                loading?.Show();

                url = await mainService.emGet_TravelURLMobile();

                loading?.Hide();
            }
            catch (Exception ex)
            {
                loading?.Hide();

                Popup.Error(ex);

                DbController.AddError(ex);

                return;
            }

            callback(url);
        }

        /// <summary>
        /// Builds receipt data for RawData in the first JSON layout. The data may be wrapped in a
        /// top-level "trip" object, and TripType then selects which sub-object is read. Missing
        /// required fields make the Value or indexer calls throw; nothing here catches that, so
        /// callers see the exception.
        /// </summary>
        public (string location, string locationOrigin, string receiptNumber, string bookingDate, List<string> travelerNames, List<string> tripRows) GenerateTravelReceipt_ITS(TravelEntity travel)
        {
            // DateParseHandling.None keeps date values as their original JSON text. The lodging
            // branch depends on this when it splits the date string on "T"; Value<DateTime>()
            // still converts that text when a DateTime is asked for.
            JsonTextReader reader = new JsonTextReader(new StringReader(travel.RawData)) { DateParseHandling = DateParseHandling.None };
            JToken data = JObject.Load(reader);

            List<string> travelerNames = new List<string>();
            List<string> tripRows = new List<string>();

            // A stored TravelerName takes precedence; it holds one name per line and is split on
            // the platform newline.
            if (!string.IsNullOrEmpty(travel.TravelerName))
            {
                foreach (string name in travel.TravelerName.Split(Environment.NewLine))
                    travelerNames.Add(name);
            }            

            // Only the wrapped layout has passengers and per-type sub-objects; otherwise data
            // stays the whole document and the branches below read it directly.
            if (travel.RawData.StartsWith("{\"trip"))
            {
                JToken trip = data["trip"];

                // Passenger names are used only when TravelerName gave none. Each name is
                // firstName + " " + lastName, so a missing part leaves a stray space.
                if (travelerNames.Count == 0)
                {
                    foreach (JToken passanger in trip["passengers"].Children())
                    {
                        travelerNames.Add(passanger["firstName"]?.Value<string>() + " " + passanger["lastName"]?.Value<string>());
                    }
                }                

                if (travel.TripType == 1)
                    data = trip["air"];
                else if (travel.TripType == 2)
                {
                    data = trip["lodging"];

                    // When the wrapper holds a non-empty "hotel" collection, its first entry
                    // becomes the data. Otherwise the lodging object itself is read.
                    if (data["hotel"]?.HasValues == true)
                        data = data["hotel"].First;
                }
                else if (travel.TripType == 3)
                {
                    data = trip["ground"];

                    if (data["car"]?.HasValues == true)
                        data = data["car"].First;
                }
            }

            // Air: firstLocation is the first departure city and location the last arrival city.
            // When they match (a round trip), location is replaced by the departure city that
            // follows the longest gap between an arrival and the next departure.
            if (travel.TripType == 1)
            {
                string locationOrigin = "";
                double largestDurationHours = 0;

                // Ticket number and issue date come from the first leg only, even when there are
                // several legs.
                JToken airLeg = data["airLegs"].First;
                JToken airSegment = airLeg["airSegments"].First;
                string firstLocation = airSegment["departAirportCityName"].Value<string>();
                // Seeding arrivalDate with the first departure makes the first segment's gap zero.
                // Because the comparison below is strictly greater, that segment can never become
                // locationOrigin.
                DateTime arrivalDate = airSegment["departureDate"].Value<DateTime>();

                string receiptNumber = airLeg["ticketInfo"]?["ticketNumber"]?.Value<string>();
                string bookingDate = airLeg["ticketInfo"]?["issuedDate"]?.Value<string>();

                airSegment = data["airLegs"].Last()["airSegments"].Last();

                string location = airSegment["arrivalAirportCityName"].Value<string>();                

                foreach (JToken leg in data["airLegs"].Children())
                {
                    foreach (JToken segment in leg["airSegments"].Children())
                    {
                        string departAirportCityName = segment["departAirportCityName"].Value<string>();
                        string departureAirportCode = segment["departureAirportCode"].Value<string>();
                        string arrivalAirportCityName = segment["arrivalAirportCityName"].Value<string>();
                        string arrivalAirportCode = segment["arrivalAirportCode"].Value<string>();
                        string marketingAirlineName = segment["marketingAirlineName"].Value<string>();
                        string marketingFlightNumber = segment["marketingflightNumber"].Value<string>();
                        string marketingAirlineCode = segment["marketingAirlineCode"].Value<string>();
                        DateTime departureDate = segment["departureDate"].Value<DateTime>();
                        string airCabin = segment["airCabin"].Value<string>();

                        if (firstLocation == location)
                        {
                            // Worked example: arrival at hour 10 of day 1 and next departure at
                            // hour 18 of day 5 gives 104 hours. That beats the stored 0, so that
                            // segment's departure city becomes locationOrigin.
                            double duration = (departureDate - arrivalDate).TotalHours;

                            if (duration > largestDurationHours)
                            {
                                largestDurationHours = duration;
                                locationOrigin = departAirportCityName;
                            }
                        }

                        // Updated after the gap check so the next segment measures from this
                        // segment's arrival.
                        arrivalDate = segment["arrivalDate"].Value<DateTime>();

                        tripRows.Add($"{marketingAirlineName} #{marketingFlightNumber} ({marketingAirlineCode}{marketingFlightNumber})");
                        tripRows.Add($"{departAirportCityName} ({departureAirportCode}) → {arrivalAirportCityName} ({arrivalAirportCode})");
                        tripRows.Add($"{Lang.Time(departureDate)} → {Lang.Time(arrivalDate)}");
                        tripRows.Add(airCabin);
                        // A single-space row separates segments in the output; each segment adds
                        // five rows.
                        tripRows.Add(" ");
                    }
                }

                // If no gap exceeded zero hours, locationOrigin is still "" and the returned
                // location is empty.
                if (firstLocation == location)
                    location = locationOrigin;

                // The second slot receives firstLocation, not the locationOrigin variable, which
                // has already been folded into location.
                return (location, firstLocation, receiptNumber, bookingDate, travelerNames, tripRows);
            }
            else if (travel.TripType == 2)
            {
                // Takes the text before the first "T" of the date and appends the time text
                // directly, with no separator, before parsing with current culture rules.
                DateTime checkInDatetime = DateTime.Parse(data["checkInDate"].ToString().Split("T")[0] + data["checkInTime"].ToString());
                DateTime checkOutDatetime = DateTime.Parse(data["checkOutDate"].ToString().Split("T")[0] + data["checkOutTime"].ToString());

                string line1 = data["additionalInfo"]?["line1"]?.Value<string>();
                string city = data["additionalInfo"]?["cityName"]?.Value<string>();
                string state = data["additionalInfo"]?["stateCode"]?.Value<string>();
                string country = data["additionalInfo"]?["countryCode"]?.Value<string>();

                List<string> addresses = new List<string>();

                if (!string.IsNullOrEmpty(line1))
                    addresses.Add(line1);

                if (!string.IsNullOrEmpty(city))
                    addresses.Add(city);

                if (!string.IsNullOrEmpty(state))
                    addresses.Add(state);

                if (!string.IsNullOrEmpty(country))
                    addresses.Add(country);

                // Only non-empty parts are kept, so with just city and country present the result
                // is those two joined by ", ".
                string address = string.Join(", ", addresses.ToArray());

                tripRows.Add(data["hotelName"]?.Value<string>());
                tripRows.Add($"{Lang.Time(checkInDatetime)} → {Lang.Time(checkOutDatetime)}");
                tripRows.Add($"{address}");
                // travel.Units is cast to int and passed as the argument of message "m_579".
                tripRows.Add(Lang.Text("m_579", ((int)travel.Units).ToString()));

                string receiptNumber = data["invoiceInfo"]?["confirmationNumber"]?.Value<string>();

                // City stands in as the location and there is no origin. The booking date comes
                // from the entity rather than the JSON.
                return (city, null, receiptNumber, travel.BookingDate.ToString(), travelerNames, tripRows);
            }
            else if (travel.TripType == 3)
            {                
                DateTime pickDatetime = data["startDate"].Value<DateTime>();
                DateTime returnDatetime = data["endDate"].Value<DateTime>();

                // Car fields are split: company and vehicle names sit on data, while pickup,
                // drop-off and car code details sit under "locationInfo".
                JToken location = data["locationInfo"];

                string pickLocation = location["pickUpCity"]?.Value<string>();
                string dropLocation = location["dropOffCity"]?.Value<string>();

                tripRows.Add(data["carCompanyName"]?.Value<string>());
                tripRows.Add(data["vehicleName"]?.Value<string>());
                tripRows.Add(location["carCodeDescription"]?.Value<string>());
                tripRows.Add(location["carCodeTransmission"]?.Value<string>());
                tripRows.Add($"{Lang.Date(pickDatetime)} → {Lang.Date(returnDatetime)}");
                // The message key is "m_553" when Units is exactly 1 and "m_554" otherwise; both
                // receive the unit count.
                tripRows.Add(Lang.Text(travel.Units == 1 ? "m_553" : "m_554", ((int)travel.Units).ToString()));

                // Pickup and drop-off rows are added only when the city is non-empty, so the row
                // count varies.
                if (!string.IsNullOrEmpty(pickLocation))
                    tripRows.Add($"{Lang.Text("m_604" /*Pickup*/)} - {pickLocation}");

                if (!string.IsNullOrEmpty(dropLocation))
                    tripRows.Add($"{Lang.Text("m_605" /*Drop off*/)} - {dropLocation}");

                string receiptNumber = data["invoiceInfo"]?["confirmationNumber"]?.Value<string>();

                return (pickLocation, null, receiptNumber, travel.BookingDate.ToString(), travelerNames, tripRows);
            }

            // Any other TripType returns an all-null tuple, including null lists, so callers must
            // check before iterating.
            return (null, null, null, null, null, null);
        }

        /// <summary>
        /// Same contract as the first layout's method, but it reads a flat JSON layout with
        /// separate date and time strings and also handles TripType 4 (rail).
        /// </summary>
        public (string location, string locationOrigin, string receiptNumber, string bookingDate, List<string> travelerNames, List<string> tripRows) GenerateTravelReceipt_Farenexus(TravelEntity travel)
        {
            JsonTextReader reader = new JsonTextReader(new StringReader(travel.RawData)) { DateParseHandling = DateParseHandling.None };
            JToken data = JObject.Load(reader);

            List<string> travelerNames = new List<string>();
            List<string> rows = new List<string>();

            if (!string.IsNullOrEmpty(travel.TravelerName))
            {
                // Traveler names come from TravelerName lines when present, otherwise from a
                // single "travelerName" field; if both are empty the list stays empty.
                foreach (string name in travel.TravelerName.Split(Environment.NewLine))
                    travelerNames.Add(name);
            }
            else
            {
                string name = data["travelerName"]?.Value<string>();

                if (!string.IsNullOrEmpty(name))
                    travelerNames.Add(name);
            }

            if (travel.TripType == 1)
            {
                string locationOrigin = "";
                double largestDurationHours = 0;
                
                // Segments form one flat list here instead of legs containing segments, so first
                // and last are taken from the same collection.
                JToken segment = data["segments"].First;

                string firstLocation = segment["departureCityName"].Value<string>();
                // Dates are rebuilt as date + " " + time and parsed with DateTime.Parse, so the
                // result depends on the current culture accepting that text.
                DateTime arrivalDate = DateTime.Parse(segment["departureDate"].Value<string>() + " " + segment["departureTime"].Value<string>());

                segment = data["segments"].Last;

                string location = segment["arrivalCityName"].Value<string>();

                foreach (JToken iSegment in data["segments"].Children())
                {                    
                    string departAirportCityName = iSegment["departureCityName"].Value<string>();
                    string departureAirportCode = iSegment["departureAirportCode"].Value<string>();
                    string arrivalAirportCityName = iSegment["arrivalCityName"].Value<string>();
                    string arrivalAirportCode = iSegment["arrivalAirportCode"].Value<string>();
                    string marketingAirlineName = iSegment["marketingCarrierName"].Value<string>();
                    string marketingFlightNumber = iSegment["flightNumber"].Value<string>();
                    string marketingAirlineCode = iSegment["marketingCarrierCode"].Value<string>();
                    DateTime departureDate = DateTime.Parse(iSegment["departureDate"].Value<string>() + " " + iSegment["departureTime"].Value<string>());

                    // Same round-trip rule as the air branch above: the departure city after the
                    // longest positive gap replaces the final destination.
                    if (firstLocation == location)
                    {
                        double duration = (departureDate - arrivalDate).TotalHours;

                        if (duration > largestDurationHours)
                        {
                            largestDurationHours = duration;
                            locationOrigin = departAirportCityName;
                        }
                    }

                    arrivalDate = DateTime.Parse(iSegment["arrivalDate"].Value<string>() + " " + iSegment["arrivalTime"].Value<string>());

                    rows.Add($"{marketingAirlineName} #{marketingFlightNumber} ({marketingAirlineCode}{marketingFlightNumber})");
                    rows.Add($"{departAirportCityName} ({departureAirportCode}) → {arrivalAirportCityName} ({arrivalAirportCode})");
                    rows.Add($"{Lang.Time(departureDate)} → {Lang.Time(arrivalDate)}");
                    // Four rows per segment here; this layout has no cabin row.
                    rows.Add(" ");
                }

                if (firstLocation == location)
                    location = locationOrigin;

                // Receipt number and booking date are read from the top level rather than per
                // segment.
                string receiptNumber = data["ticketNumber"]?.Value<string>();
                string bookingDate = data["ticketIssuedDate"]?.Value<string>();

                return (location, firstLocation, receiptNumber, bookingDate, travelerNames, rows);
            }
            else if (travel.TripType == 2)
            {
                DateTime checkInDatetime = DateTime.Parse(data["checkInDate"].Value<string>() + " " + data["checkInTime"].Value<string>());
                DateTime checkOutDatetime = DateTime.Parse(data["checkOutDate"].Value<string>() + " " + data["checkOutTime"].Value<string>());

                string line1 = data["propertyAddress1"]?.Value<string>();
                string line2 = data["propertyAddress2"]?.Value<string>();
                string city = data["propertyCity"]?.Value<string>();
                string state = data["propertyState"]?.Value<string>();
                string country = data["propertyCountry"]?.Value<string>();

                List<string> addresses = new List<string>();

                if (!string.IsNullOrEmpty(line1))
                    addresses.Add(line1);

                // This layout has a second address line, which is kept only when non-empty, like
                // the other parts.
                if (!string.IsNullOrEmpty(line2))
                    addresses.Add(line2);

                if (!string.IsNullOrEmpty(city))
                    addresses.Add(city);

                if (!string.IsNullOrEmpty(state))
                    addresses.Add(state);

                if (!string.IsNullOrEmpty(country))
                    addresses.Add(country);

                string address = string.Join(", ", addresses.ToArray());

                rows.Add(data["propertyName"]?.Value<string>());
                rows.Add($"{Lang.Time(checkInDatetime)} → {Lang.Time(checkOutDatetime)}");
                rows.Add($"{address}");
                rows.Add(Lang.Text("m_579", ((int)travel.Units).ToString()));

                string receiptNumber = data["bookingConfirmation"]?.Value<string>();
                string bookingDate = data["bookingDate"]?.Value<string>();

                // Unlike the first layout, the booking date comes from the JSON, not from
                // travel.BookingDate.
                return (city, null, receiptNumber, bookingDate, travelerNames, rows);
            }
            else if (travel.TripType == 3)
            {
                // Start and end dates are converted from their raw text by Value<DateTime>().
                DateTime pickDatetime = data["startDate"].Value<DateTime>();
                DateTime returnDatetime = data["endDate"].Value<DateTime>();

                string pickLocation = data["pickUpCity"]?.Value<string>();
                string dropLocation = data["dropOffCity"]?.Value<string>();

                rows.Add(data["rentalCompanyName"]?.Value<string>());
                rows.Add(data["carName"]?.Value<string>());
                rows.Add($"{Lang.Date(pickDatetime)} → {Lang.Date(returnDatetime)}");
                rows.Add(Lang.Text(travel.Units == 1 ? "m_553" : "m_554", ((int)travel.Units).ToString()));

                if (!string.IsNullOrEmpty(pickLocation))
                    rows.Add($"{Lang.Text("m_604" /*Pickup*/ )} - {pickLocation}");

                if (!string.IsNullOrEmpty(dropLocation))
                    rows.Add($"{Lang.Text("m_605" /*Drop off*/ )} - {dropLocation}");

                // The confirmation text is read from "reservation" in this layout.
                string receiptNumber = data["reservation"]?.Value<string>();
                string bookingDate = data["bookingDate"]?.Value<string>();

                return (pickLocation, null, receiptNumber, bookingDate, travelerNames, rows);
            }
            else if (travel.TripType == 4)
            {
                string locationOrigin = "";
                double largestDurationHours = 0;
                                
                JToken segment = data["segments"].First;

                string firstLocation = segment["departureCityName"].Value<string>();
                DateTime arrivalDate = DateTime.Parse(segment["departureDate"].Value<string>() + " " + segment["departureTime"].Value<string>());

                segment = data["segments"].Last;

                string location = segment["arrivalCityName"].Value<string>();

                // Read once, but added as a row before every segment whenever it is non-empty, so
                // each segment block is three or four rows.
                string railCompanyName = data["railCompanyName"]?.Value<string>();

                foreach (JToken iSegment in data["segments"].Children())
                {
                    string departureCityName = iSegment["departureCityName"].Value<string>();
                    string arrivalCityName = iSegment["arrivalCityName"].Value<string>();
                    DateTime departureDate = DateTime.Parse(iSegment["departureDate"].Value<string>() + " " + iSegment["departureTime"].Value<string>());

                    if (firstLocation == location)
                    {
                        double duration = (departureDate - arrivalDate).TotalHours;

                        if (duration > largestDurationHours)
                        {
                            largestDurationHours = duration;
                            locationOrigin = departureCityName;
                        }
                    }

                    arrivalDate = DateTime.Parse(iSegment["arrivalDate"].Value<string>() + " " + iSegment["arrivalTime"].Value<string>());

                    if (!string.IsNullOrEmpty(railCompanyName))
                        rows.Add(railCompanyName);

                    rows.Add($"{departureCityName} → {arrivalCityName}");
                    rows.Add($"{Lang.Time(departureDate)} → {Lang.Time(arrivalDate)}");                    
                    rows.Add(" ");
                }

                // With a single segment whose departure and arrival cities match, no gap exceeds
                // zero and location becomes "".
                if (firstLocation == location)
                    location = locationOrigin;

                string receiptNumber = data["ticketNumber"]?.Value<string>();
                string bookingDate = data["ticketIssuedDate"]?.Value<string>();

                return (location, firstLocation, receiptNumber, bookingDate, travelerNames, rows);
            }

            // TripType values other than 1–4 return an all-null tuple.
            return (null, null, null, null, null, null);
        }
    }
}
