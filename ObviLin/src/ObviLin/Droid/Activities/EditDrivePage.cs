/*
 * Shows and edits a drive as a card of address rows over a Google map, in one of three modes
 * chosen in OnCreate: editing a receipt's saved route, viewing a recorded trip whose start and end
 * names may be renamed, or composing a new manual drive. Each address row is a LinearLayout of
 * marker icon, EditText and remove button, and coordList holds the coordinate for row i at index
 * i, so the methods that add, remove or fill rows update both together. Picking an address opens a
 * search or autocomplete activity; its result fills the selected row and calls RequestRoute, which
 * asks for directions, stores the route in routeFile and redraws the map. Saving either writes the
 * route file back to the receipt or hands a new TripEntity to the expense page, and Finish tells
 * the caller whether it must refresh.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Gms.Common;
using Android.Gms.Common.Apis;
using Android.Gms.Location;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Locations;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using ObviLin.Droid.Common;
using ObviLin.Droid.Controls;
using Google.Android.Material.TextField;
using Google.Places;
using Newtonsoft.Json;
using SharedCode;
using SharedCode.Controller;
using SharedCode.Entity;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace ObviLin.Droid.Activities
{
    /// <summary>
    /// Orientation and screen size changes are declared as handled, so the activity is not
    /// recreated for them and the built rows and map survive; the screen is also fixed to portrait.
    /// </summary>
    [Activity(Theme = "@style/AppTheme", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize, ScreenOrientation = ScreenOrientation.Portrait)]
    class EditDrivePage : CommonActivityWithToolbar
    {
        #region "Properties"
        string tripId;
        /// <summary>
        /// False only when viewing a recorded trip loaded by tripId; rows then take typed names
        /// instead of opening the search page, and the waypoint, date and round-trip controls are
        /// hidden.
        /// </summary>
        bool IsEditable;
        /// <summary>
        /// True when the receipt extra carried a route; the save action then writes the route file
        /// back instead of creating an expense.
        /// </summary>
        bool IsRouteEditing;

        TripEntity trip;
        ReceiptEntity receipt;
        RouteFileEntity routeFile;
        /// <summary>
        /// Parallel to the rows of inputFields: entry i is the coordinate chosen for row i, or null
        /// while that row has no address yet.
        /// </summary>
        List<LatLng> coordList;
        LocationController locationController;

        LinearLayout inputView;
        LinearLayout inputFields;
        Switch swhRound;
        MapViewGoogle mapView;
        TextView lblDistance;
        TextView lblDate;
        DatePickerFragment datePicker;
        DateTime startTime;
        /// <summary>
        /// View id of the EditText that opened the search page; OnActivityResult compares it with
        /// each row's EditText to find which row and coordList slot receive the chosen place.
        /// </summary>
        int selectedTxtId;

        MenuList menuList;

        IMenuItem btnSave;
        IMenuItem btnMenu;
        MenuButton btnSaveRouteFile;
        MenuButton btnCreateExpense;
        /// <summary>
        /// Distance of the current route in meters; together with HasBothStartAndEnd it decides
        /// whether the save action is enabled, and CreateExpense copies it into the new trip.
        /// </summary>
        double distanceInMeter;
        /// <summary>
        /// Set to "delete" once the trip is deleted; Finish returns it under KEY_Action when it is
        /// not empty.
        /// </summary>
        string action;
        /// <summary>
        /// Stays false until the user clicks an editable row, so focus a row receives by itself
        /// does not open the search page.
        /// </summary>
        bool inputClicked;
        #endregion

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            locationController = new LocationController();

            tripId = Intent.GetStringExtra(KEY_ID);
            // The receipt extra is optional; routeFile is taken from it only when it deserializes
            // to an object that carries a route.
            receipt = JsonConvert.DeserializeObject<ReceiptEntity>(Intent.GetStringExtra(KEY_Receipt) ?? "");
            if (receipt != null)
                routeFile = receipt.route;

            string title;
            // Mode selection: a receipt route means route editing, a trip id means viewing that
            // recorded trip, and neither means a new manual trip with a fresh id.
            if (routeFile != null)
            {
                IsRouteEditing = true;
                IsEditable = true;
                title = Lang.Text(Resource.String.edit_drive);
            }
            else
            {
                routeFile = new RouteFileEntity();
                if (!string.IsNullOrEmpty(tripId))
                {
                    // A recorded trip is read-only apart from its start and end names, so
                    // IsEditable is false and the title shows the trip's date and weekday.
                    trip = locationController.GetTripByID(tripId);
                    IsEditable = false;
                    title = $"{Lang.Date(trip.StartTime)} {Lang.DayOfWeek(trip.StartTime)}";
                }
                else
                {
                    trip = new TripEntity()
                    {
                        ID = Guid.NewGuid().ToString(),
                        IsManual = true
                    };
                    IsEditable = true;
                    title = Lang.Text(Resource.String.new_drive);
                }
            }
            SupportActionBar.Title = title;

            inputView = new LinearLayout(this)
            {
                Id = View.GenerateViewId(),
                Orientation = Orientation.Vertical
            };
            RelativeLayout.LayoutParams rootLayoutParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            // Anchored below the toolbar; the map is anchored the same way and sized from this
            // card's measured height, so the card overlays the top of the map.
            rootLayoutParams.AddRule(LayoutRules.Below, toolbar.Id);
            rootLayoutParams.SetMargins(Dp20, Dp20, Dp20, Dp20);
            inputView.LayoutParameters = rootLayoutParams;
            inputView.SetClipChildren(false);
            inputView.SetPadding(Dp10, Dp10, Dp10, Dp10);
            inputView.Background = new GradientDrawable(GradientDrawable.Orientation.TopBottom, new int[] { (int)Colour.C_FAFAFA.AndroidColor, (int)Colour.C_FAFAFA.AndroidColor }) { CornerRadius = Tools.ConvertDpToPixel(4) };
            // The elevation draws the card above the map, which is added to rootLayout later.
            inputView.Elevation = 8;
            rootLayout.AddView(inputView);

            // Must exist before the AddInputField calls below, which append one null per row;
            // after them coordList is [null, null].
            coordList = new List<LatLng>();

            // Add fields
            inputFields = new LinearLayout(this)
            {
                Id = View.GenerateViewId(),
                Orientation = Orientation.Vertical
            };
            LinearLayout.LayoutParams PLinearLayoutfields = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            inputFields.LayoutParameters = PLinearLayoutfields;
            inputView.AddView(inputFields);

            AddInputField(MapPointType.Start);
            AddInputField(MapPointType.End);

            // Add waypoint
            LinearLayout btnViewWaypoint = new LinearLayout(this);
            btnViewWaypoint.SetGravity(GravityFlags.End);
            btnViewWaypoint.SetPadding(0, Dp4, Dp20, Dp4);
            btnViewWaypoint.Background = new RippleDrawable(new ColorStateList(new int[][] { new int[] { } },
                new int[] { (int)Colour.C_5CBDFF.AndroidColor }), new ColorDrawable(Color.Transparent), null);
            inputView.AddView(btnViewWaypoint);

            ImageView btnWaypointIcon = new ImageView(this)
            {
                ImageTintList = new ColorStateList(new int[][] { new int[] { } }, new int[] { (int)Colour.C_5CBDFF.AndroidColor })
            };
            btnWaypointIcon.SetImageResource(Resource.Drawable.icon_waypoint);
            btnWaypointIcon.SetScaleType(ImageView.ScaleType.FitCenter);
            PLinearLayoutfields = new LinearLayout.LayoutParams(Dp28, Dp28);
            PLinearLayoutfields.SetMargins(0, 0, Dp4, 0);
            btnWaypointIcon.LayoutParameters = PLinearLayoutfields;
            btnViewWaypoint.AddView(btnWaypointIcon);

            TextView btnWaypoint = new TextView(this);
            btnWaypoint.SetText(Resource.String.add_waypoint);
            btnWaypoint.SetTextColor(Colour.C_2B2B2B.AndroidColor);
            btnWaypoint.SetTextSize(ComplexUnitType.Dip, 16);
            btnViewWaypoint.AddView(btnWaypoint);
            {
                PLinearLayoutfields = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                PLinearLayoutfields.Gravity = GravityFlags.CenterVertical;
                btnWaypoint.LayoutParameters = PLinearLayoutfields;
            }


            // Without round trip the new row is appended after the current end; RefreshInputList
            // then re-tints and re-hints the rows, so the new last row becomes the end and the
            // former end becomes a waypoint.
            btnWaypoint.Click += (s, e) =>
            {
                AddInputField(MapPointType.Waypoint);
            };

            // Add route icon, toggle, distance, request button
            LinearLayout viewDate = new LinearLayout(this);
            inputView.AddView(viewDate);

            ImageView dateIcon = new ImageView(this);
            dateIcon.SetImageResource(Resource.Drawable.icon_calendar);
            dateIcon.SetScaleType(ImageView.ScaleType.FitCenter);
            PLinearLayoutfields = new LinearLayout.LayoutParams(Dp22, Dp22);
            PLinearLayoutfields.SetMargins(Tools.ConvertDpToPixel(3f), 0, Tools.ConvertDpToPixel(10f), 0);
            PLinearLayoutfields.Gravity = GravityFlags.CenterVertical;
            dateIcon.LayoutParameters = PLinearLayoutfields;
            dateIcon.ImageTintList = new ColorStateList(new int[][] { new int[] { } }, new int[] { (int)Colour.C_888888.AndroidColor });
            viewDate.AddView(dateIcon);

            lblDate = new TextView(this);
            lblDate.SetTextColor(Colour.C_2B2B2B.AndroidColor);
            lblDate.SetTextSize(ComplexUnitType.Dip, 16);
            PLinearLayoutfields = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            PLinearLayoutfields.Gravity = GravityFlags.CenterVertical;
            lblDate.LayoutParameters = PLinearLayoutfields;
            viewDate.AddView(lblDate);
            {
                datePicker = new DatePickerFragment();
                // The picker hands the chosen date back here; SetDate keeps it in startTime, which
                // CreateExpense copies into the new trip.
                datePicker.callback = new Action<DateTime>((d) =>
                {
                    SetDate(d);
                });

                lblDate.Click += (s, e) =>
                {
                    datePicker.Show(SupportFragmentManager, "datePicker");
                };
            }

            LinearLayout viewDistance = new LinearLayout(this);
            PLinearLayoutfields = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            PLinearLayoutfields.SetMargins(0, Dp4, 0, 0);
            viewDistance.LayoutParameters = PLinearLayoutfields;
            inputView.AddView(viewDistance);

            ImageView distanceIcon = new ImageView(this);
            distanceIcon.SetImageResource(Resource.Drawable.icon_car);
            distanceIcon.SetScaleType(ImageView.ScaleType.FitCenter);
            PLinearLayoutfields = new LinearLayout.LayoutParams(Dp24, Dp24);
            PLinearLayoutfields.SetMargins(Tools.ConvertDpToPixel(2f), 0, Tools.ConvertDpToPixel(8f), 0);
            PLinearLayoutfields.Gravity = GravityFlags.CenterVertical;
            distanceIcon.LayoutParameters = PLinearLayoutfields;
            viewDistance.AddView(distanceIcon);

            lblDistance = new TextView(this);
            lblDistance.SetTextColor(Colour.C_2B2B2B.AndroidColor);
            lblDistance.SetTextSize(ComplexUnitType.Dip, 16);
            PLinearLayoutfields = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            PLinearLayoutfields.Gravity = GravityFlags.CenterVertical;
            lblDistance.LayoutParameters = PLinearLayoutfields;
            viewDistance.AddView(lblDistance);


            Button btnRequestRoute = new Button(this);
            btnRequestRoute.SetTextColor(Color.White);
            btnRequestRoute.SetTextSize(ComplexUnitType.Dip, 16);
            PLinearLayoutfields = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, Dp34);
            PLinearLayoutfields.Gravity = GravityFlags.CenterVertical;
            PLinearLayoutfields.SetMargins(Dp10, Dp4, 0, Dp4);
            btnRequestRoute.LayoutParameters = PLinearLayoutfields;
            btnRequestRoute.Background = PTools.GetRoundCornerBackground(Colour.C_5CBDFF.AndroidColor, 12);
            btnRequestRoute.SetText(Resource.String.get_route);
            btnRequestRoute.SetAllCaps(false);
            btnRequestRoute.SetPadding(Dp10, 0, Dp10, 0);
            // Shown only for a loaded trip whose APICalled is 0; the visibility block further down
            // hides it again in editable modes, so it only appears when viewing a recorded trip.
            btnRequestRoute.Visibility = trip != null && trip.APICalled == 0 ? ViewStates.Visible : ViewStates.Gone;
            viewDistance.AddView(btnRequestRoute);
            btnRequestRoute.Click += async (s, e) =>
            {
                // SnapToRoad reports success as a bool; on success the trip is reloaded by tripId,
                // its new distance shown, the route redrawn and needUpdateParent set so Finish
                // tells the caller to refresh.
                if (await Session.LocManager.SnapToRoad(trip, new Loading(this)))
                {
                    trip = locationController.GetTripByID(tripId);
                    btnRequestRoute.Visibility = ViewStates.Gone;
                    distanceInMeter = trip.Distance;
                    SetDistanceLabel(distanceInMeter);
                    mapView.Clear();
                    // The last argument is the card height plus its margin, the space the
                    // overlaying card takes at the top of the map.
                    mapView.ShowRoute(trip.ID, savedInstanceState, inputView.Height + Dp20);
                    needUpdateParent = true;
                }
            };

            // Add roundtrip switch
            LinearLayout toggleRoundTripLayout = new LinearLayout(this);
            PLinearLayoutfields = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            PLinearLayoutfields.Weight = 1;
            toggleRoundTripLayout.SetGravity(GravityFlags.End);
            toggleRoundTripLayout.LayoutParameters = PLinearLayoutfields;
            viewDistance.AddView(toggleRoundTripLayout);

            TextView lblRoundTrip = new TextView(this);
            lblRoundTrip.SetText(Resource.String.set_as_roundtrip);
            lblRoundTrip.SetTextColor(Colour.C_2B2B2B.AndroidColor);
            lblRoundTrip.SetTextSize(ComplexUnitType.Dip, 16);
            toggleRoundTripLayout.AddView(lblRoundTrip);

            swhRound = new Switch(this);
            toggleRoundTripLayout.AddView(swhRound);
            // Click fires after the switch has toggled, so Checked already holds the new state
            // inside this handler.
            swhRound.Click += (s, e) =>
            {
                if (swhRound.Checked)
                {
                    // With Checked true, AddInputField inserts before the last row instead of
                    // appending. Rows [A, B] with coords [a, b] become rows [A, B, B] and coords
                    // [a, b, a]; RequestRoute then copies A's text into the last row, giving the
                    // return leg.
                    AddInputField(MapPointType.End);
                    RequestRoute();
                }
                else
                {
                    // Unchecking removes the last row, the return-to-start copy; RemoveInputField
                    // drops its coordinate and requests the route again.
                    RemoveInputField((inputFields.GetChildAt(inputFields.ChildCount - 1)).Id);
                }
            };

            {
                // Runs after the request-route button's own visibility was set, so in editable
                // modes it is hidden whatever the trip state.
                if (IsEditable)
                {
                    btnViewWaypoint.Visibility = ViewStates.Visible;
                    viewDate.Visibility = ViewStates.Visible;
                    toggleRoundTripLayout.Visibility = ViewStates.Visible;
                    btnRequestRoute.Visibility = ViewStates.Gone;
                }
                else
                {
                    btnViewWaypoint.Visibility = ViewStates.Gone;
                    viewDate.Visibility = ViewStates.Gone;
                    toggleRoundTripLayout.Visibility = ViewStates.Gone;
                }
            }

            // Add menu list
            menuList = new MenuList(this, toolbar.Id, 200);
            rootLayout.AddView(menuList);

            btnSaveRouteFile = menuList.AddButton(this, "btnSaveRouteFile", Resource.Drawable.icon_e_save, Lang.Text(Resource.String.save), !IsRouteEditing);
            btnCreateExpense = menuList.AddButton(this, "btnCreateExpense", Resource.Drawable.icon_e_save, Lang.Text(Resource.String.create_expense), IsRouteEditing || !IsEditable);

            var btnDeleteTrip = menuList.AddButton(this, "btnDeleteTrip", Resource.Drawable.icon_e_delete, Lang.Text(Resource.String.delete_trip), IsEditable);

            btnSaveRouteFile.ClickAction(() =>
            {
                SaveRouteFile();
            });
            btnCreateExpense.ClickAction(() =>
            {
                CreateExpense();
            });

            btnDeleteTrip.ClickAction(() =>
            {
                // DeleteTrip reports success through the callback; only on success is the activity
                // closed, with action "delete" for Finish to return.
                locationController.DeleteTrip(tripId, (b) =>
                {
                    if (b)
                    {
                        action = "delete";
                        needUpdateParent = true;
                        this.Finish();
                    }
                });
            });

            // The map fills the space from below the toolbar to the bottom of the screen, under
            // the input card.
            RelativeLayout.LayoutParams rootLayoutParamsForMap = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            rootLayoutParamsForMap.AddRule(LayoutRules.Below, toolbar.Id);
            rootLayoutParamsForMap.AddRule(LayoutRules.AlignParentBottom);

            // Posted so the code runs once the views are laid out and rootLayout, toolbar and
            // inputView report their measured sizes, which size the map and offset its content.
            rootLayout.Post(async () =>
            {
                // A trip with snapped points fills the rows, distance, date and round-trip switch
                // from the stored trip and draws its route by ID.
                if (!string.IsNullOrEmpty(trip?.SnappedPoints))
                {
                    List<string> namesList = new List<string>() { string.IsNullOrEmpty(trip.StartLocationName) ? Lang.Text(Resource.String.no_name) : trip.StartLocationName };
                    coordList.Add(new LatLng(trip.StartLatitude, trip.StartLongitude));

                    // Names and coordinates are parallel lists split on "|", each coordinate
                    // "lat,lon" parsed with the invariant culture, matching what CreateExpense
                    // writes; "W1|W2" with "1.5,2.5|3,4" adds two waypoint rows at (1.5, 2.5) and
                    // (3, 4).
                    if (!string.IsNullOrEmpty(trip.WaypointName) && !string.IsNullOrEmpty(trip.WaypointCoordinate))
                    {
                        var names = trip.WaypointName.Split("|");
                        var coords = trip.WaypointCoordinate.Split("|");
                        for (int i = 0; i < names.Length; i++)
                        {
                            AddInputField(MapPointType.Waypoint);
                            namesList.Add(string.IsNullOrEmpty(names[i]) ? Lang.Text(Resource.String.no_name) : names[i]);
                            var coord = coords[i].Split(",");
                            coordList.Add(new LatLng(double.Parse(coord[0], CultureInfo.InvariantCulture), double.Parse(coord[1], CultureInfo.InvariantCulture)));
                        }
                    }

                    namesList.Add(string.IsNullOrEmpty(trip.EndLocationName) ? Lang.Text(Resource.String.no_name) : trip.EndLocationName);
                    coordList.Add(new LatLng(trip.EndLatitude, trip.EndLongitude));
                    SetInputText(namesList.ToArray());
                    distanceInMeter = trip.Distance;
                    // A trip whose APICalled is 0 has not been snapped yet, so its distance is
                    // shown with a leading "~".
                    SetDistanceLabel(distanceInMeter, null, trip.APICalled == 0);
                    SetDate(trip.StartTime);
                    swhRound.Checked = trip.RoundTrip;

                    // Map height is the root height minus the toolbar, the input card and the
                    // card's margin.
                    var goolgeMapOptions = GoogleMapHelper.NewOptions(trip, rootLayout.Width, rootLayout.Height - toolbar.Height - inputView.Height - Dp20);
                    mapView = new MapViewGoogle(this, goolgeMapOptions);
                    mapView.LayoutParameters = rootLayoutParamsForMap;
                    rootLayout.AddView(mapView);
                    
                    mapView.ShowRoute(trip.ID, savedInstanceState, inputView.Height + Dp20);
                }
                else if (!string.IsNullOrEmpty(routeFile.RouteCoordinates))
                {
                    var namesList = routeFile.GetWaypointsList();
                    string[] nameAry = new string[namesList.Count];
                    if (namesList.Count > 0)
                    {
                        coordList.Clear();
                        for (int i = 0; i < namesList.Count; i++)
                        {
                            var (name, lat, lon) = namesList[i];
                            nameAry[i] = name;
                            // Rows 0 and 1 already exist, so the first two entries are appended to
                            // the cleared coordList; for each later entry AddInputField appends a
                            // row plus a null slot, which is then overwritten. Three entries give
                            // [a], [a, b], then [a, b, null] and [a, b, c].
                            if (i > 1)
                            {
                                AddInputField(MapPointType.End);
                                coordList[i] = new LatLng(lat, lon);
                            }
                            else
                                coordList.Add(new LatLng(lat, lon));
                        }
                    }

                    // Set only after the rows exist, so the loop above took the append path;
                    // setting Checked in code does not raise Click, so no row is added or removed
                    // here.
                    swhRound.Checked = routeFile.RoundTrip;
                    // Re-tints the rebuilt rows and, for a round trip, disables the last row.
                    RefreshInputList();
                    SetInputText(nameAry);
                    distanceInMeter = routeFile.GetDistanceInMeter();
                    SetDistanceLabel(distanceInMeter, routeFile.Units);
                    viewDate.Visibility = ViewStates.Gone;

                    var goolgeMapOptions = GoogleMapHelper.NewOptions(routeFile, rootLayout.Width, rootLayout.Height - toolbar.Height - inputView.Height - Dp20);
                    mapView = new MapViewGoogle(this, goolgeMapOptions);
                    mapView.LayoutParameters = rootLayoutParamsForMap;
                    rootLayout.AddView(mapView);
                    
                    mapView.ShowRoute(routeFile, savedInstanceState, inputView.Height + Dp20);
                }
                else
                {
                    // Add map
                    
                    // Set default
                    SetDate(DateTime.Now);
                    SetDistanceLabel(0);

                    // A new drive starts with the current date and zero distance, and centers the
                    // map on the device's last known location at zoom 10.
                    LatLng coord = await GetCurrentLocation();
                    var mapZoom = 10;
                    if (coord != null)
                    {
                        // GetCurrentLocation returns (0, 0) when no location could be obtained, so
                        // that value is treated as unknown and the map opens on a fixed fallback
                        // center at the wider zoom 3.
                        if (coord.Latitude == 0 && coord.Longitude == 0)
                        {
                            mapZoom = 3;
                            coord = new LatLng(39.106667, -94.676392);
                            mapView = new MapViewGoogle(this, GoogleMapHelper.NewOptions(coord, mapZoom));
                        }
                        else
                        {
                            mapView = new MapViewGoogle(this, GoogleMapHelper.NewOptions(coord, mapZoom));
                        }
                    }
                    else
                    {
                        mapView = new MapViewGoogle(this);
                        DbController.AddLog("GetCurrentLocation = null");
                    }
                    mapView.LayoutParameters = rootLayoutParamsForMap;
                    rootLayout.AddView(mapView);

                    // Moves the camera with the same card offset used for routes, so the location
                    // is not placed under the card.
                    if (coord != null)
                        mapView.MoveToLocation(coord, mapZoom, inputView.Height + Dp20);
                }
            });
        }

        #region "Override Method"
        /// <summary>
        /// The map view needs the activity's lifecycle events forwarded to it; mapView is only
        /// created in the callback posted from OnCreate, so it can still be null here and each
        /// forwarding call is null-conditional.
        /// </summary>
        protected override void OnStart()
        {
            base.OnStart();
            mapView?.OnStart();
        }

        protected override void OnResume()
        {
            base.OnResume();
            mapView?.OnResume();
        }

        protected override void OnPause()
        {
            base.OnPause();
            mapView?.OnPause();
        }

        protected override void OnStop()
        {
            base.OnStop();
            mapView?.OnStop();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            mapView?.OnDestroy();
        }
        protected override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
            mapView?.OnSaveInstanceState(outState);
        }

        public override void OnLowMemory()
        {
            base.OnLowMemory();
            mapView?.OnLowMemory();
        }

        /// <summary>
        /// Editable modes get a Save action that starts disabled until a route with both ends
        /// exists; a recorded trip gets a menu action instead.
        /// </summary>
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            base.OnCreateOptionsMenu(menu);
            if (IsRouteEditing || IsEditable)
            {
                btnSave = menu.Add(0, View.GenerateViewId(), 0, Resource.String.action_save).SetIcon(Resource.Drawable.icon_e_save);
                btnSave.SetShowAsAction(ShowAsAction.Always);
                SetEnabledAndAlpha(btnSave, false);
            }
            else
            {
                btnMenu = menu.Add(0, View.GenerateViewId(), 0, Resource.String.menu).SetIcon(Resource.Drawable.icon_menu);
                btnMenu.SetShowAsAction(ShowAsAction.Always);
            }

            return true;
        }

        /// <summary>
        /// Save dispatches by mode: route editing saves the route file, any other editable drive
        /// goes to the expense page; the menu action opens or closes the MenuList.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == btnSave?.ItemId)
            {
                if (IsRouteEditing)
                    btnSaveRouteFile.ClickAction();
                else if (IsEditable && !IsRouteEditing)
                    btnCreateExpense.ClickAction();
            }
            else if (item.ItemId == btnMenu?.ItemId)
            {
                menuList.ToggleMenu();
            }
            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// Three result sources: the address search page and the Places autocomplete screen both
        /// fill the row recorded in selectedTxtId, while the expense page may ask for the form to
        /// be cleared.
        /// </summary>
        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            if (requestCode == REQUEST_EditDriveSearchPage)
            {
                if (resultCode == Result.Ok && data != null)
                {
                    var searchData = JsonConvert.DeserializeObject<SearchHistoryEntity>(data.GetStringExtra(KEY_SearchHistory) ?? "");
                    if (searchData != null)
                    {
                        for (int i = 0; i < inputFields.ChildCount; i++)
                        {
                            LinearLayout item = (LinearLayout)inputFields.GetChildAt(i);
                            // Child 1 of each row is its EditText; the matching row's index i is
                            // also the coordList slot to update.
                            if (item.GetChildAt(1).Id == selectedTxtId)
                            {
                                ((EditText)item.GetChildAt(1)).Text = searchData.Name;
                                coordList[i] = new LatLng(searchData.Latitude, searchData.Longitude);
                                // Only the first matching row is updated, then the route is
                                // requested again with the new point.
                                RequestRoute();
                                break;
                            }
                        }
                    }
                }
            }
            else if (requestCode == REQUEST_EditExpensePage)
            {
                if (resultCode == Result.Ok && data != null)
                {
                    // Clear all so the user don't see what they currently input
                    bool clear = data.GetBooleanExtra(KEY_NeedUpdateParent, false);
                    // When the expense page asks for a refresh, the form is reset to one empty
                    // start and end pair; coordList is replaced before AddInputField so it ends up
                    // as [null, null], and the switch is cleared first so the rows are appended.
                    if (clear)
                    {
                        trip = null;
                        routeFile = new RouteFileEntity();
                        swhRound.Checked = false;
                        SetDistanceLabel(0);
                        distanceInMeter = 0;                        
                        inputFields.RemoveAllViews();
                        coordList = new List<LatLng>();
                        AddInputField(MapPointType.Start);
                        AddInputField(MapPointType.End);
                        
                        mapView.Clear();
                    }
                }
            }
            else if (requestCode == REQUEST_GoogleAutoCompletePage)
            {
                if (resultCode == Result.Ok)
                {
                    // GetPlaceFromIntent reads the place chosen in the autocomplete screen; it is
                    // stored in the search history with a UTC timestamp and then applied to the
                    // selected row like a search page result.
                    Place place = Autocomplete.GetPlaceFromIntent(data);
                    SearchHistoryEntity entity = new SearchHistoryEntity();
                    entity.PlaceID = place.Id;
                    entity.Name = place.Name;
                    entity.Address = place.Address;
                    entity.Latitude = place.LatLng.Latitude;
                    entity.Longitude = place.LatLng.Longitude;
                    entity.SystemTime = DateTime.UtcNow;
                    DbController.AddSearchHistory(entity);

                    for (int i = 0; i < inputFields.ChildCount; i++)
                    {
                        LinearLayout item = (LinearLayout)inputFields.GetChildAt(i);
                        if (item.GetChildAt(1).Id == selectedTxtId)
                        {
                            ((EditText)item.GetChildAt(1)).Text = entity.Name;
                            coordList[i] = new LatLng(entity.Latitude, entity.Longitude);
                            RequestRoute();
                            break;
                        }
                    }
                }
            }

            base.OnActivityResult(requestCode, resultCode, data);
        }

        /// <summary>
        /// Every exit reports Ok with the refresh flag and trip id; the receipt is serialized only
        /// when something changed, and the action only when one was set.
        /// </summary>
        public override void Finish()
        {
            Intent returnIntent = new Intent();
            returnIntent.PutExtra(KEY_NeedUpdateParent, needUpdateParent);
            returnIntent.PutExtra(KEY_ID, tripId);
            if (needUpdateParent)
                returnIntent.PutExtra(KEY_Receipt, JsonConvert.SerializeObject(receipt));
            if (!string.IsNullOrEmpty(action))
                returnIntent.PutExtra(KEY_Action, action);
            SetResult(Result.Ok, returnIntent);
            base.Finish();
        }
        #endregion

        #region "Method"
        /// <summary>
        /// Builds a row of marker icon (child 0), EditText (child 1) and remove button (child 2);
        /// other methods reach the text and the icon by these child positions. The row is inserted
        /// before the last one during a round trip and appended otherwise, with coordList updated
        /// at the same index, and the EditText gets click behavior for editable modes or name
        /// editing for a recorded trip.
        /// </summary>
        void AddInputField(MapPointType type)
        {
            LinearLayout inputFieldBg = new LinearLayout(this);
            inputFieldBg.Id = View.GenerateViewId();
            LinearLayout.LayoutParams PLinearLayout = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            inputFieldBg.LayoutParameters = PLinearLayout;

            var addressStringId = Resource.String.Common_ChooseAddress;
            Android.Graphics.Color mapPointColor;
            if (type == MapPointType.Start)
            {
                // In read-only mode the hint is a generic choose-address text; RefreshInputList
                // later replaces every hint with the start, end or waypoint text by position.
                addressStringId = IsEditable ? Resource.String.Common_StartAddress : Resource.String.Common_ChooseAddress;
                mapPointColor = Colour.MapPointStart.AndroidColor;
            }
            else if (type == MapPointType.End)
            {
                addressStringId = IsEditable ? Resource.String.Common_EndAddress : Resource.String.Common_ChooseAddress;
                mapPointColor = Colour.MapPointEnd.AndroidColor;
            }
            else
            {
                addressStringId = IsEditable ? Resource.String.Common_WaypointAddress : Resource.String.Common_ChooseAddress;
                mapPointColor = Colour.MapPointWaypoint.AndroidColor;
            }

            int size = Tools.ConvertDpToPixel(26);
            ImageView icon = new ImageView(this);
            icon.SetImageResource(Resource.Drawable.icon_marker);
            icon.SetScaleType(ImageView.ScaleType.FitCenter);
            PLinearLayout = new LinearLayout.LayoutParams(size, size);
            PLinearLayout.SetMargins(0, 0, Tools.ConvertDpToPixel(4), 0);
            PLinearLayout.Gravity = GravityFlags.CenterVertical;
            icon.LayoutParameters = PLinearLayout;
            icon.ImageTintList = PTools.GetColorStateList(mapPointColor);
            inputFieldBg.AddView(icon);

            EditText txt = new EditText(this) { Id = View.GenerateViewId() };
            txt.SetHint(addressStringId);
            txt.SetHintTextColor(Colour.C_AAAAAA.AndroidColor);
            PLinearLayout = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            PLinearLayout.Weight = 1;
            txt.LayoutParameters = PLinearLayout;
            txt.BackgroundTintList = PTools.GetColorStateList(Colour.C_AAAAAA.AndroidColor);
            txt.SetTextColor(Colour.C_2B2B2B.AndroidColor);
            txt.SetTextSize(ComplexUnitType.Dip, 16);
            inputFieldBg.AddView(txt);

            ImageView btnRemove = new ImageView(this);
            btnRemove.SetImageResource(Resource.Drawable.icon_x);
            btnRemove.SetScaleType(ImageView.ScaleType.FitCenter);
            PLinearLayout = new LinearLayout.LayoutParams(Dp20, Dp20);
            PLinearLayout.Gravity = GravityFlags.CenterVertical;
            btnRemove.LayoutParameters = PLinearLayout;
            // Hidden until RefreshInputList finds three or more rows, so the start and end cannot
            // be removed while they are the only two.
            btnRemove.Visibility = ViewStates.Invisible;
            btnRemove.Clickable = true;
            inputFieldBg.AddView(btnRemove);
            btnRemove.Click += (s, e) =>
            {
                RemoveInputField(inputFieldBg.Id);
            };

            // Once ten rows exist the newly built row is dropped before it is added, so the card
            // holds at most ten rows and coordList is left unchanged.
            if (inputFields.ChildCount == 10)
                return;

            // Round trip: the new row copies the text of the current last row and goes in front of
            // it, its coordinate copies that row's coordinate, and the last slot is reset to the
            // start. Coords [a, b, a] become [a, b, a, a] after a waypoint is added.
            if (swhRound != null && swhRound.Checked)
            {
                int idx = inputFields.ChildCount - 1;
                txt.Text = GetInputFieldText(idx);
                inputFields.AddView(inputFieldBg, idx);
                coordList.Insert(idx, coordList[idx]);
                coordList[idx + 1] = coordList[0];
            }
            else
            {
                inputFields.AddView(inputFieldBg);
                coordList.Add(null);
            }
            RefreshInputList();

            if (IsEditable)
            {
                // With no KeyListener the text cannot be typed, so it only changes through search
                // page or autocomplete results.
                txt.KeyListener = null;

                // Focus alone opens the search page only after a row has been clicked once, so
                // focus given to a row when the screen opens does not launch it.
                txt.FocusChange += (s, e) =>
                {
                    if (e.HasFocus && inputClicked)
                    {
                        ShowSearchPage(txt);
                    }
                };

                txt.Click += (s, e) =>
                {
                    inputClicked = true;
                    ShowSearchPage(txt);
                };
            }
            else
            {
                // In a recorded trip only the names are editable: Done hides the keyboard, trims
                // the text and, if it differs, writes the start or end name into trip and through
                // UpdateLocationNameManually, with true for start and false for end.
                txt.ImeOptions = ImeAction.Done;
                txt.SetSingleLine(true);
                txt.EditorAction += (s, e) =>
                {
                    if (e.ActionId == ImeAction.Done)
                    {
                        InputMethodManager imm = (InputMethodManager)GetSystemService(Context.InputMethodService);
                        imm.HideSoftInputFromWindow(txt.WindowToken, 0);

                        txt.Text = txt.Text.Trim();
                        if (!string.IsNullOrEmpty(txt.Text))
                        {
                            if (type == MapPointType.Start)
                            {
                                if (trip.StartLocationName != txt.Text)
                                {
                                    trip.StartLocationName = txt.Text;
                                    locationController.UpdateLocationNameManually(trip.ID, txt.Text, true);
                                    needUpdateParent = true;
                                }
                            }
                            else if (type == MapPointType.End)
                            {
                                if (trip.EndLocationName != txt.Text)
                                {
                                    trip.EndLocationName = txt.Text;
                                    locationController.UpdateLocationNameManually(trip.ID, txt.Text, false);
                                    needUpdateParent = true;
                                }
                            }
                        }

                        // Clearing focus runs the focus handler below, which then shows the name
                        // just stored in trip.
                        txt.ClearFocus();
                    }
                };

                // If empty, set back to original remembered text
                txt.FocusChange += (s, e) =>
                {
                    // Leaving a row without Done discards the typing: start and end rows revert to
                    // the name in trip, and an empty row shows the no_name text instead.
                    if (!e.HasFocus)
                    {
                        if (string.IsNullOrEmpty(txt.Text))
                            txt.SetText(Resource.String.no_name);
                        else if (type == MapPointType.Start)
                            txt.Text = trip.StartLocationName;
                        else if (type == MapPointType.End)
                            txt.Text = trip.EndLocationName;
                    }
                };
            }
        }

        /// <summary>
        /// Removes the row whose view id matches, together with the coordinate at the same index,
        /// then re-tints the rows and requests a new route. Row ids come from GenerateViewId, so at
        /// most one row matches.
        /// </summary>
        void RemoveInputField(int id)
        {
            var outerView = inputFields.FindViewById(id);

            for (int i = 0; i < inputFields.ChildCount; i++)
            {
                if (inputFields.GetChildAt(i) == outerView)
                {
                    inputFields.RemoveViewAt(i);
                    coordList.RemoveAt(i);
                    RefreshInputList();
                    RequestRoute();
                }
            }
        }

        /// <summary>
        /// The index is the row's position in inputFields, the same position it has in coordList.
        /// </summary>
        public string GetInputFieldText(int idx)
        {
            var item = (LinearLayout)inputFields.GetChildAt(idx);
            return ((EditText)item.GetChildAt(1)).Text;
        }

        /// <summary>
        /// Fills rows from the top, one string per row; rows beyond the array's length keep their
        /// current text.
        /// </summary>
        void SetInputText(params string[] arr)
        {
            for (int i = 0; i < arr.Length; i++)
            {
                LinearLayout item = (LinearLayout)inputFields.GetChildAt(i);
                var txt = (TextView)item.GetChildAt(1);
                txt.Text = arr[i];
            }
        }

        /// <summary>
        /// Re-derives each row's role from its position after rows were added, removed or loaded:
        /// the first row gets the start color and hint, the last the end, all others the waypoint
        /// ones. With round trip on, the last row is disabled because RequestRoute copies the start
        /// into it.
        /// </summary>
        void RefreshInputList()
        {
            int count = inputFields.ChildCount;
            if (swhRound != null && swhRound.Checked)
            {
                var txt = (EditText)((LinearLayout)inputFields.GetChildAt(count - 1)).GetChildAt(1);
                txt.Enabled = false;
            }

            for (int i = 0; i < count; i++)
            {
                LinearLayout item = (LinearLayout)inputFields.GetChildAt(i);
                ((ImageView)item.GetChildAt(0)).ImageTintList = PTools.GetColorStateList(i == 0 ? Colour.MapPointStart.AndroidColor : (i == count - 1) ? Colour.MapPointEnd.AndroidColor : Colour.MapPointWaypoint.AndroidColor);
                var txt = (TextView)item.GetChildAt(1);
                txt.SetHint(i == 0 ? Resource.String.Common_StartAddress : (i == count - 1) ? Resource.String.Common_EndAddress : Resource.String.Common_WaypointAddress);
                item.GetChildAt(2).Visibility = count <= 2 ? ViewStates.Invisible : ViewStates.Visible;
            }

            // Save is enabled only with a positive distance and coordinates set for both the first
            // and last rows.
            SetEnabledAndAlpha(btnSave, distanceInMeter > 0 && HasBothStartAndEnd());
        }

        /// <summary>
        /// Only the first and last entries count: [a, null, c] gives true, [a, null] and [a] give
        /// false.
        /// </summary>
        public bool HasBothStartAndEnd()
        {
            if (coordList.Count >= 2 && coordList[0] != null && coordList[coordList.Count - 1] != null)
                return true;
            return false;
        }

        void SetDate(DateTime d)
        {
            startTime = d;
            lblDate.Text = $"{Lang.Date(d)} {Lang.DayOfWeek(d)}";
        }

        /// <summary>
        /// The distance is converted by Meter2LocaleDistance in the route's units, or the default
        /// units when routeUnits is null, and formatted with at most one decimal: 12.34 shows as
        /// "12.3", 12.0 as "12", and with approximately set as "~12.3".
        /// </summary>
        void SetDistanceLabel(double distanceInMeter, string routeUnits = null, bool approximately = false)
        {
            var distanceUnits = Lang.DistanceUnits(routeUnits);
            lblDistance.Text = $"{(approximately ? "~" : "")}{SharedCode.Extension.Meter2LocaleDistance(distanceInMeter, routeUnits):0.#} {distanceUnits}";

            // Uses the distance passed in, so callers that update the field afterwards still get
            // the save state for the new value.
            SetEnabledAndAlpha(btnSave, distanceInMeter > 0 && HasBothStartAndEnd());
        }

        /// <summary>
        /// Builds a fresh TripEntity from the rows and sends it to the expense page. It reads
        /// coordList[0] and the last entry, which HasBothStartAndEnd checks before the toolbar save
        /// action is enabled.
        /// </summary>
        void CreateExpense()
        {
            trip = new TripEntity();
            trip.StartTime = startTime;
            List<(string name, double lat, double lon)> waypointsList = new List<(string name, double lat, double lon)>();
            for (int i = 0; i < inputFields.ChildCount; i++)
            {
                // The first row becomes the start and the last the end; middle rows without a
                // chosen coordinate are skipped.
                if (i == 0)
                {
                    trip.StartLocationName = GetInputFieldText(i);
                    trip.StartLatitude = coordList[i].Latitude;
                    trip.StartLongitude = coordList[i].Longitude;
                }
                else if (i == inputFields.ChildCount - 1)
                {
                    trip.EndLocationName = GetInputFieldText(i);
                    trip.EndLatitude = coordList[i].Latitude;
                    trip.EndLongitude = coordList[i].Longitude;
                }
                else if (coordList[i] != null)
                {
                    waypointsList.Add((GetInputFieldText(i), coordList[i].Latitude, coordList[i].Longitude));
                }
            }

            if (waypointsList.Count > 0)
            {
                trip.WaypointName = string.Join("|", waypointsList.Select(s => s.name));
                // FormattableString.Invariant keeps "." as the decimal separator whatever the
                // device culture, matching the invariant parse in OnCreate; two waypoints give
                // e.g. "Office|Depot" and "1.5,2.5|3.25,4".
                trip.WaypointCoordinate = string.Join("|", waypointsList.Select(s => FormattableString.Invariant($"{s.lat},{s.lon}")));
            }

            trip.Distance = distanceInMeter;
            trip.RoundTrip = swhRound.Checked;
            trip.SnappedPoints = routeFile.RouteCoordinates;
            Intent intent = new Intent(this, typeof(EditExpensePage));
            intent.PutExtra(KEY_Trip, JsonConvert.SerializeObject(trip));
            // Started for a result, so OnActivityResult can clear the form when the expense page
            // reports a refresh.
            this.StartActivityForResult(intent, REQUEST_EditExpensePage);
        }

        /// <summary>
        /// On success the returned file id is set on both the route file and the receipt, the route
        /// is attached to the receipt, and closing sets needUpdateParent so Finish returns the
        /// updated receipt.
        /// </summary>
        void SaveRouteFile()
        {
            locationController.UpdateRouteFile(routeFile, receipt, (fileId) =>
            {
                routeFile.ID = fileId;
                receipt.ID = fileId;
                receipt.route = routeFile;
                needUpdateParent = true;
                this.Finish();
            }, new Loading(this));
        }

        /// <summary>
        /// Never lets an error escape: a missing client, no last known location or an exception all
        /// give (0, 0), which the caller in OnCreate treats as unknown.
        /// </summary>
        async Task<LatLng> GetCurrentLocation()
        {
            try
            {
                FusedLocationProviderClient fusedLocationClient = LocationServices.GetFusedLocationProviderClient(this);
                if (fusedLocationClient == null)
                {
                    DbController.AddLog("fusedLocationClient is NULL");
                    return new LatLng(0, 0);
                }

                // The last known location can be null, for example when none is cached on the
                // device.
                Location location = await fusedLocationClient.GetLastLocationAsync();
                if (location != null)
                    return new LatLng(location.Latitude, location.Longitude);
                return new LatLng(0, 0);
            }
            catch (Exception ex)
            {
                DbController.AddError(ex);
            }
            return new LatLng(0, 0);
        }

        /// <summary>
        /// Records which row asked, so the result can be written back to it, and passes the current
        /// map center as a latitude and longitude pair when the map exists.
        /// </summary>
        void ShowSearchPage(EditText txt)
        {
            selectedTxtId = txt.Id;
            Intent intent = new Intent(this, typeof(EditDriveSearchPage));
            var center = mapView?.GetCenterPosition();
            if (center != null)
                intent.PutExtra(KEY_Location, new double[] { center.Latitude, center.Longitude });
            this.StartActivityForResult(intent, REQUEST_EditDriveSearchPage);
        }

        /// <summary>
        /// Called after any row change; as an async void method its callers do not wait for it, so
        /// exceptions are caught here and shown with Popup.Error, and the loading indicator is
        /// hidden in finally.
        /// </summary>
        async void RequestRoute()
        {
            GetLoading().Show();
            try
            {                
                // A round trip always ends at the start: the last row's text and coordinate are
                // copied from row 0 before the request.
                if (swhRound.Checked)
                {
                    ((EditText)((LinearLayout)inputFields.GetChildAt(inputFields.ChildCount - 1)).GetChildAt(1)).Text = GetInputFieldText(0);
                    coordList[inputFields.ChildCount - 1] = coordList[0];
                }

                // Rows without an address are skipped, so directions are requested through the
                // points chosen so far in row order.
                List<LatLng> wayPoints = coordList.Where(w => w != null).Select(s => s).ToList();
                // Returns the route as a points string plus a distance that is used as meters
                // below.
                var (points, distance) = await Session.LocManager.RequestDirections(wayPoints);
                mapView.Clear();

                if (!string.IsNullOrEmpty(points))
                {
                    routeFile.SetRoute(points);
                    routeFile.SetDistance(distance);
                    routeFile.SetMarkers(wayPoints.Select(s => new CoordinateEntity(s.Latitude, s.Longitude)).ToList());
                    routeFile.Start = GetInputFieldText(0);
                    routeFile.End = GetInputFieldText(inputFields.ChildCount - 1);
                    routeFile.RoundTrip = swhRound.Checked;
                    List<string> waypoints = new List<string>();
                    // Middle rows with text are kept as waypoint names; the first and last rows
                    // are stored as Start and End.
                    for (int i = 1; i < inputFields.ChildCount - 1; i++)
                    {
                        var way = GetInputFieldText(i);
                        if (!string.IsNullOrEmpty(way))
                            waypoints.Add(way);
                    }
                    routeFile.SetWaypointString(waypoints);

                    SetDistanceLabel(distance, routeFile.Units);
                    distanceInMeter = distance;

                    mapView.ShowRoute(routeFile, null, inputView.Height + Dp20);
                }
                else 
                {
                    // Without a route only one marker is drawn, for the first row that has a
                    // coordinate, and the map moves to it; count leaves out the round-trip copy in
                    // the last row when choosing the marker type.
                    var count = inputFields.ChildCount;
                    if (swhRound.Checked)
                        count--;
                    for (int i = 0; i < count; i++)
                    {
                        if (coordList[i] != null)
                        {
                            mapView.ShowPoint(coordList[i], i == 0 ? MapPointType.Start : (i == count - 1) ? MapPointType.End : MapPointType.Waypoint);
                            mapView.MoveToLocation(coordList[i], 0, inputView.Height + Dp20);
                            break;
                        }
                    }

                    // The label and distanceInMeter take the returned distance only if a distance
                    // was shown before, so a form that never had a route keeps its zero label.
                    if (distanceInMeter > 0)
                    {
                        SetDistanceLabel(distance, routeFile.Units);
                        distanceInMeter = distance;
                    }
                }
            }
            catch (Exception ex)
            {
                Popup.Error(ex);
            }
            finally
            {
                GetLoading().Hide();
            }
        }
        #endregion
    }
}
