/*
 * Displays a list of recorded trips in a RecyclerView, with every view built in code rather than
 * inflated from layout files. Each list entry becomes either a trip card or a join-button row,
 * depending on its Joinable flag. When the list is non-empty, one extra footer row is appended
 * after the last entry. OnCreateViewHolder builds the views and stores them on a holder;
 * OnBindViewHolder fills them from the entry at the bound position. Tapping a trip card raises
 * RowClick with that entry. Confirming a join rebuilds the whole list from LocationController, and
 * the delete and reload methods keep RecyclerView change notifications aligned with edits to
 * dataList.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Text;
using AndroidX.CardView.Widget;
using AndroidX.Lifecycle;
using AndroidX.RecyclerView.Widget;
using ObviLin.Droid.Controls;
using SharedCode;
using Google.Android.Material.FloatingActionButton;
using Android.Content.Res;
using SharedCode.Controller;

namespace ObviLin.Droid.Activities
{
	/// <summary>
	/// Adapter positions 0..dataList.Count-1 map straight to dataList indexes, and position
	/// dataList.Count is the footer, so every notification below uses list indexes directly.
	/// </summary>
	class DriveAdapter : CommonAdapter
	{
        /// <summary>
        /// View-type codes returned by GetItemViewType and checked in OnCreateViewHolder; any value
        /// other than TYPE_TRIP or TYPE_JOIN produces the footer.
        /// </summary>
        public static int TYPE_TRIP = 1;
        static int TYPE_JOIN = 2;
        static int TYPE_FOOTER = 3;

        /// <summary>
        /// Backing list shared by position with RecyclerView; after a successful join it is
        /// replaced by a new list, so the list passed to the constructor may no longer be the one
        /// shown.
        /// </summary>
        public List<TripEntity> dataList;
        /// <summary>
        /// Raised only from trip cards; join rows and the footer register no row-click handler.
        /// </summary>
        public event EventHandler<TripEntity> RowClick;
        /// <summary>
        /// The list is stored by reference, not copied, so DeleteRow and DeleteItem also change the
        /// caller's list until a join replaces it.
        /// </summary>
        public DriveAdapter(List<TripEntity> dataList, Bundle savedInstanceState) : base(null)
        {
            this.dataList = dataList;
            this.savedInstanceState = savedInstanceState;
        }
        Bundle savedInstanceState;

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            // Footer holders fall through both branches and are left as built, because their text
            // is fixed at creation.
            if (holder is DriveHolder)
            {
                var vh = holder as DriveHolder;
                var data = dataList[position];
                vh.ID = data.ID;
                vh.TripDate.Text = Lang.Date(data.StartTime) + "  " + Lang.DayOfWeek(data.StartTime);
                vh.TripTime.Text = Lang.TimeOnly(data.StartTime) + " - " + Lang.TimeOnly(data.EndTime);
                // A leading "~" marks entries with APICalled == 0, and the snapped distance is
                // used unless it is 0. For example, if SnappedDistance is 0 and the converted
                // Distance is 12.34, the text is "~12.3"; a converted value of 12.0 shows as "12".
                vh.Distance.Text = (data.APICalled == 0 ? "~" : "") + (data.SnappedDistance == 0 ? data.Distance : data.SnappedDistance).Meter2LocaleDistance().ToString("0.#");
                vh.DistanceUnit.Text = Lang.DistanceUnits(DistanceUnitType.Unknown);
                // Null or empty location names fall back to the localized unknown string, so a
                // recycled holder never keeps an earlier trip's name.
                vh.StartPoint.Text = string.IsNullOrEmpty(data.StartLocationName) ? Lang.Text(Resource.String.strUnknown) : data.StartLocationName;
                vh.EndPoint.Text = string.IsNullOrEmpty(data.EndLocationName) ? Lang.Text(Resource.String.strUnknown) : data.EndLocationName;
                // Each connector line is shown only when the matching join ID is set; Invisible
                // rather than Gone keeps the row's layout the same either way.
                vh.JoinLine1.Visibility = string.IsNullOrEmpty(data.JoinTripID1) ? ViewStates.Invisible : ViewStates.Visible;
                vh.JoinLine2.Visibility = string.IsNullOrEmpty(data.JoinTripID2) ? ViewStates.Invisible : ViewStates.Visible;
                // Alpha is reset on every bind, so a recycled holder always shows the lines fully
                // opaque whatever was set on it before.
                vh.JoinLine1.Alpha = 1f;
                vh.JoinLine2.Alpha = 1f;

                vh.MapView.ShowRoute(data.ID, null);
                // Trip and ID are stored so later code can reach the bound entry from the holder.
                vh.Trip = data;
            }
            else if (holder is JoinHolder)
            {
                var vh = holder as JoinHolder;
                var data = dataList[position];
                // The join button's click handler reads holder.Trip when it fires, so it uses
                // whichever entry was bound most recently.
                vh.Trip = data;
            }
        }

        /// <summary>
        /// Spacing values are converted from dp to pixels once per call and shared by all three
        /// layouts below.
        /// </summary>
        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            int pad2 = Tools.ConvertDpToPixel(2);
            int pad5 = Tools.ConvertDpToPixel(5);
            int pad10 = Tools.ConvertDpToPixel(10);
            int pad15 = Tools.ConvertDpToPixel(15);
            int size20 = Tools.ConvertDpToPixel(20);
            int size40 = Tools.ConvertDpToPixel(40);

            // A trip card is a CardView inside an outer RelativeLayout. The outer layout also
            // holds the two connector lines, so they can sit at the top and bottom edges outside
            // the card's 15dp margin.
            if (viewType == TYPE_TRIP)
            {
                RelativeLayout viewHolder = new RelativeLayout(parent.Context);
                viewHolder.LayoutParameters = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);

                CardView cardView = new CardView(parent.Context);
                // Generated IDs let the RelativeLayout rules below reference sibling views.
                cardView.Id = View.GenerateViewId();
                cardView.Radius = Tools.ConvertDpToPixel(4);
                cardView.SetCardBackgroundColor(Colour.White.AndroidColor);
                cardView.CardElevation = Tools.ConvertDpToPixel(8);
                RelativeLayout.LayoutParams cardViewParam = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
                cardViewParam.SetMargins(pad15, pad15, pad15, pad15);
                cardView.LayoutParameters = cardViewParam;
                viewHolder.AddView(cardView);

                LinearLayout parentLayout = new LinearLayout(parent.Context);
                parentLayout.LayoutParameters = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
                parentLayout.Orientation = Orientation.Vertical;
                parentLayout.SetPadding(0, pad5, 0, pad5);
                cardView.AddView(parentLayout);

                RelativeLayout secondRow = new RelativeLayout(parent.Context);
                secondRow.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
                secondRow.SetPadding(pad10, 0, pad10, 0);
                parentLayout.AddView(secondRow);

                TextView txtDistance = new TextView(parent.Context);
                txtDistance.Id = View.GenerateViewId();
                txtDistance.SetTextSize(ComplexUnitType.Sp, 18);
                txtDistance.SetPadding(0, pad2, 0, pad2);
                txtDistance.SetTextColor(Colour.C_2B2B2B.AndroidColor);
                txtDistance.SetTypeface(Typeface.Default, TypefaceStyle.Bold);
                txtDistance.TextAlignment = TextAlignment.ViewEnd;
                RelativeLayout.LayoutParams txtDistanceParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                txtDistanceParams.AddRule(LayoutRules.AlignParentEnd);
                txtDistance.LayoutParameters = txtDistanceParams;
                secondRow.AddView(txtDistance);

                TextView txtDate = new TextView(parent.Context);
                txtDate.Id = View.GenerateViewId();
                txtDate.SetTextSize(ComplexUnitType.Sp, 18);
                txtDate.SetPadding(0, pad2, 0, pad2);
                txtDate.SetTextColor(Colour.C_2B2B2B.AndroidColor);
                txtDate.SetTypeface(Typeface.Default, TypefaceStyle.Bold);
                RelativeLayout.LayoutParams txtDateParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                txtDateParams.AddRule(LayoutRules.AlignParentStart);
                // The date is placed start-of the distance, so a long date ends before the
                // right-aligned distance instead of overlapping it; the time row below uses the
                // same rule.
                txtDateParams.AddRule(LayoutRules.StartOf, txtDistance.Id);
                txtDate.LayoutParameters = txtDateParams;
                secondRow.AddView(txtDate);


                RelativeLayout thirdRow = new RelativeLayout(parent.Context);
                thirdRow.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
                thirdRow.SetPadding(pad10, 0, pad10, 0);
                parentLayout.AddView(thirdRow);

                TextView txtDistanceUnit = new TextView(parent.Context);
                txtDistanceUnit.Id = View.GenerateViewId();
                txtDistanceUnit.SetTextSize(ComplexUnitType.Sp, 16);
                txtDistanceUnit.SetPadding(0, pad2, 0, pad2);
                txtDistanceUnit.SetTextColor(Colour.C_2B2B2B.AndroidColor);
                txtDistanceUnit.TextAlignment = TextAlignment.ViewEnd;
                RelativeLayout.LayoutParams txtDistanceUnitParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                txtDistanceUnitParams.AddRule(LayoutRules.AlignParentEnd);
                txtDistanceUnit.LayoutParameters = txtDistanceUnitParams;
                thirdRow.AddView(txtDistanceUnit);

                TextView tripTime = new TextView(parent.Context);
                tripTime.Id = View.GenerateViewId();
                tripTime.SetTextSize(ComplexUnitType.Sp, 16);
                tripTime.SetPadding(0, pad2, 0, pad2);
                tripTime.SetTextColor(Colour.C_2B2B2B.AndroidColor);
                RelativeLayout.LayoutParams tripTimeParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                tripTimeParams.AddRule(LayoutRules.AlignParentStart);
                tripTimeParams.AddRule(LayoutRules.StartOf, txtDistanceUnit.Id);
                tripTime.LayoutParameters = tripTimeParams;
                thirdRow.AddView(tripTime);

                // The map spans the screen width minus both card margins, at a height ratio of
                // 0.618. For example, a 1080 px screen with pad15 = 45 px gives 990 x 611, since
                // the cast drops the fraction of 611.82.
                int mapWidth = (int)Tools.ScreenWidthPixel - pad15 - pad15;
                int mapHeight = (int)(mapWidth * 0.618f);
                var mapView = new MapViewGoogle(parent.Context, GoogleMapHelper.NewOptions(true));
                RelativeLayout.LayoutParams mapParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, mapHeight);
                mapParams.SetMargins(0, pad2, 0, pad2);
                mapView.LayoutParameters = mapParams;
                parentLayout.AddView(mapView);

                RelativeLayout startPointLayout = new RelativeLayout(parent.Context);
                startPointLayout.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
                startPointLayout.SetPadding(pad10, 0, pad10, 0);
                parentLayout.AddView(startPointLayout);

                ImageView imgStartPoint = new ImageView(parent.Context);
                imgStartPoint.Id = View.GenerateViewId();
                imgStartPoint.SetScaleType(ImageView.ScaleType.FitCenter);
                imgStartPoint.SetImageResource(Resource.Drawable.ic_map_point);
                RelativeLayout.LayoutParams imgStartPointParams = new RelativeLayout.LayoutParams(size20, size20);
                imgStartPointParams.AddRule(LayoutRules.AlignParentStart);
                imgStartPointParams.AddRule(LayoutRules.CenterVertical);
                imgStartPoint.LayoutParameters = imgStartPointParams;
                // A ColorStateList with one empty state set matches every state, so the tint
                // applies in all states.
                imgStartPoint.ImageTintList = new ColorStateList(new int[][] { new int[] { } }, new int[] { Colour.MapPointStart.AndroidColor });
                startPointLayout.AddView(imgStartPoint);

                TextView txtStartPoint = new TextView(parent.Context);
                txtStartPoint.Id = View.GenerateViewId();
                txtStartPoint.SetTextSize(ComplexUnitType.Sp, 16);
                txtStartPoint.SetPadding(pad5, pad5, 0, pad5);
                txtStartPoint.SetTextColor(Colour.C_2B2B2B.AndroidColor);
                RelativeLayout.LayoutParams txtStartPointParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                txtStartPointParams.AddRule(LayoutRules.EndOf, imgStartPoint.Id);
                txtStartPoint.LayoutParameters = txtStartPointParams;
                startPointLayout.AddView(txtStartPoint);


                RelativeLayout endPointLayout = new RelativeLayout(parent.Context);
                endPointLayout.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
                endPointLayout.SetPadding(pad10, 0, pad10, 0);
                parentLayout.AddView(endPointLayout);

                ImageView imgEndPoint = new ImageView(parent.Context);
                imgEndPoint.Id = View.GenerateViewId();
                imgEndPoint.SetScaleType(ImageView.ScaleType.FitCenter);
                imgEndPoint.SetImageResource(Resource.Drawable.ic_map_point);
                RelativeLayout.LayoutParams imgEndPointParams = new RelativeLayout.LayoutParams(size20, size20);
                imgEndPointParams.AddRule(LayoutRules.AlignParentStart);
                imgEndPointParams.AddRule(LayoutRules.CenterVertical);
                imgEndPoint.LayoutParameters = imgEndPointParams;
                imgEndPoint.ImageTintList = new ColorStateList(new int[][] { new int[] { } }, new int[] { Colour.MapPointEnd.AndroidColor });
                endPointLayout.AddView(imgEndPoint);

                TextView txtEndPoint = new TextView(parent.Context);
                txtEndPoint.Id = View.GenerateViewId();
                txtEndPoint.SetTextSize(ComplexUnitType.Sp, 16);
                txtEndPoint.SetPadding(pad5, pad5, 0, pad5);
                txtEndPoint.SetTextColor(Colour.C_2B2B2B.AndroidColor);
                RelativeLayout.LayoutParams txtEndPointParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                txtEndPointParams.AddRule(LayoutRules.EndOf, imgEndPoint.Id);
                txtEndPoint.LayoutParameters = txtEndPointParams;
                endPointLayout.AddView(txtEndPoint);

                // The first connector is pinned to the top-end of the outer row, 40dp in from the
                // edge; the second uses the same offset at the bottom edge.
                JoinLine1 joinLine1 = new JoinLine1(parent.Context);
                RelativeLayout.LayoutParams joinLine1Params = new RelativeLayout.LayoutParams(Tools.ConvertDpToPixel(8), Tools.ConvertDpToPixel(19));
                joinLine1Params.AddRule(LayoutRules.AlignParentEnd);
                joinLine1Params.SetMargins(0, 0, size40, 0);
                joinLine1.LayoutParameters = joinLine1Params;
                // An elevation of 10dp is above the card's 8dp, so the line is drawn over the
                // card's edge instead of under it.
                joinLine1.Elevation = pad10;
                viewHolder.AddView(joinLine1);
                // Hidden at creation; OnBindViewHolder sets the real visibility for each entry.
                joinLine1.Visibility = ViewStates.Invisible;

                JoinLine2 joinLine2 = new JoinLine2(parent.Context);
                RelativeLayout.LayoutParams joinLine2Params = new RelativeLayout.LayoutParams(Tools.ConvertDpToPixel(8), Tools.ConvertDpToPixel(19));
                joinLine2Params.AddRule(LayoutRules.AlignParentEnd);
                joinLine2Params.AddRule(LayoutRules.AlignParentBottom);
                joinLine2Params.SetMargins(0, 0, size40, 0);
                joinLine2.LayoutParameters = joinLine2Params;
                joinLine2.Elevation = pad10;
                joinLine2.Visibility = ViewStates.Invisible;
                viewHolder.AddView(joinLine2);

                // The holder keeps direct references to the child views, so binding never needs
                // FindViewById. RowClickHandler is wired once here.
                var holder = new DriveHolder(viewHolder, RowClickHandler);
                holder.TripDate = txtDate;
                holder.Distance = txtDistance;
                holder.TripTime = tripTime;
                holder.DistanceUnit = txtDistanceUnit;
                holder.MapView = mapView;
                holder.ImgStartPoint = imgStartPoint;
                holder.StartPoint = txtStartPoint;
                holder.ImgEndPoint = imgEndPoint;
                holder.EndPoint = txtEndPoint;
                holder.JoinLine1 = joinLine1;
                holder.JoinLine2 = joinLine2;
                
                return holder;
            }
            else if (viewType == TYPE_JOIN)
            {
                // A join row holds only a right-aligned button with a rounded, filled background
                // and a transparent surround.
                RelativeLayout viewHolder = new RelativeLayout(parent.Context);
                viewHolder.Id = View.GenerateViewId();

                RelativeLayout.LayoutParams viewHolderParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
                viewHolderParams.SetMargins(pad15, 0, pad15, 0);
                viewHolder.LayoutParameters = viewHolderParams;
                viewHolder.SetBackgroundColor(Android.Graphics.Color.Transparent);


                var joinButton = new RelativeLayout(parent.Context);
                RelativeLayout.LayoutParams joinButtonParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                joinButtonParams.AddRule(LayoutRules.AlignParentEnd);
                joinButton.LayoutParameters = joinButtonParams;

                GradientDrawable background2 = new GradientDrawable(GradientDrawable.Orientation.TopBottom, new int[] { Colour.C_5CBDFF.AndroidColor, Colour.C_5CBDFF.AndroidColor });
                background2.SetCornerRadius(Tools.ConvertDpToPixel(4));
                // A white ripple over the rounded blue fill; with a null mask, the ripple is
                // limited to the content drawable's bounds.
                RippleDrawable content2 = new RippleDrawable(new ColorStateList(new int[][] { new int[] { } }, new int[] { Color.White }), background2, null);
                joinButton.Background = content2;
                joinButton.SetPadding(pad10, pad10, pad10, pad10);
                viewHolder.AddView(joinButton);

                int iconSize = Tools.ConvertDpToPixel(24);
                ImageView iconImage = new ImageView(parent.Context);
                iconImage.Id = View.GenerateViewId();
                iconImage.SetImageResource(Resource.Drawable.ic_join);
                iconImage.SetScaleType(ImageView.ScaleType.FitCenter);
                RelativeLayout.LayoutParams joinIconParams = new RelativeLayout.LayoutParams(iconSize, iconSize);
                joinIconParams.AddRule(LayoutRules.AlignParentStart);
                joinIconParams.AddRule(LayoutRules.CenterVertical);
                iconImage.LayoutParameters = joinIconParams;
                iconImage.ImageTintList = new ColorStateList(new int[][] { new int[] { } }, new int[] { Color.White });
                joinButton.AddView(iconImage);


                TextView textview = new TextView(parent.Context);
                textview.SetText(Resource.String.strJoin);
                textview.SetTextSize(ComplexUnitType.Sp, 16);
                textview.SetTextColor(Color.White);
                textview.SetPadding(pad5, pad2, pad2, pad2);
                RelativeLayout.LayoutParams joinTextParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                joinTextParams.AddRule(LayoutRules.EndOf, iconImage.Id);
                textview.LayoutParameters = joinTextParams;
                joinButton.AddView(textview);


                // At this point the new layout has no parent, so RootView is the layout itself.
                var holder = new JoinHolder(viewHolder.RootView);
                // Tapping shows a confirm alert. The join runs only when the user picks the join
                // action in that alert.
                joinButton.Click += (s, e) => {
                    Popup.Alert2(Resource.String.strJoinAlertMsg, Popup.AlertAction(Resource.String.strJoin, () =>
                    {
                        var con = new SharedCode.Controller.LocationController();
                        // The second join ID is passed first and the first join ID second. The
                        // list is rebuilt only when JoinTrips returns true.
                        if (con.JoinTrips(holder.Trip.JoinTripID2, holder.Trip.JoinTripID1))
                        {
                            // The new list replaces the field, and NotifyDataSetChanged rebinds
                            // every row, including the footer position derived from the new count.
                            dataList = con.GetTripListWithJoinable(con.GetUnknownTrip());
                            NotifyDataSetChanged();
                        }
                    }));
                };
                holder.Btn = joinButton;
                return holder;
            }
            else
            {
                // The footer is a centered note with 20dp vertical margins; it carries no data and
                // is never rebound.
                RelativeLayout viewHolder = new RelativeLayout(parent.Context);
                viewHolder.Id = View.GenerateViewId();

                RelativeLayout.LayoutParams viewHolderParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
                viewHolderParams.SetMargins(pad15, size20, pad15, size20);
                viewHolder.LayoutParameters = viewHolderParams;
                viewHolder.SetBackgroundColor(Android.Graphics.Color.Transparent);

                TextView textview = new TextView(parent.Context);
                // The text comes from the strDriveFooter resource, formatted with the value 60.
                textview.Text = Lang.Text(Resource.String.strDriveFooter, 60);
                textview.SetTextSize(ComplexUnitType.Sp, 14);
                textview.SetTextColor(Colour.C_888888.AndroidColor);
                textview.SetPadding(pad10, 0, pad10, pad10);
                textview.TextAlignment = TextAlignment.Center;
                RelativeLayout.LayoutParams footerTextParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                footerTextParams.AddRule(LayoutRules.CenterInParent);
                textview.LayoutParameters = footerTextParams;
                viewHolder.AddView(textview);

                // As with the join row, RootView is the detached layout itself.
                var holder = new FooterHolder(viewHolder.RootView);
                return holder;
            }
        }

        /// <summary>
        /// The footer check must come first: at position == dataList.Count, indexing dataList would
        /// throw.
        /// </summary>
        public override int GetItemViewType(int position)
        {
            if (position == dataList.Count) return TYPE_FOOTER; 

            if (dataList[position].Joinable) 
                return TYPE_JOIN;

            return TYPE_TRIP;
        }

        /// <summary>
        /// Null and empty lists both give 0 rows, so no footer appears alone. A list of 3 gives 4
        /// rows, with the footer at position 3.
        /// </summary>
        public override int ItemCount
        {
            get
            {
                int c = dataList?.Count ?? 0;
                return c + (c > 0 ? 1 : 0);
            }
        }
         
        /// <summary>
        /// The position comes from the holder's LayoutPosition at tap time, so it is a dataList
        /// index only while the layout matches the adapter data.
        /// </summary>
        public void RowClickHandler(int position, DriveHolder vh, bool fromImgView)
        {
            TripEntity data = dataList[position];
            RowClick?.Invoke(this, data);
        }

        /// <summary>
        /// The list entry is removed; the footer row is removed with it when no trips remain.
        /// </summary>
        public void DeleteRow(int position)
        {
            // The position must be a real entry index; passing the footer position throws. When
            // the last entry goes, the item count drops from 2 to 0, which is why two rows are
            // reported removed.
            dataList.RemoveAt(position);
            if (dataList.Count == 0)
                NotifyItemRangeRemoved(position, 2);
            else
                NotifyItemRemoved(position);
        }

        /// <summary>
        /// Removes every entry whose ID is in the list, along with every join row that refers to a
        /// removed ID. Trip entries that only linked to a removed ID are kept, with that link
        /// cleared.
        /// </summary>
        public void DeleteItem(List<string> list)
        {
            List<int> delete = new List<int>();
            foreach (var id in list)
            {
                for(int i = 0; i < dataList.Count; i++)
                {
                    var data = dataList[i];
                    if (data.ID == id)
                    {
                        delete.Add(i);
                    }
                    // A join row that points at a removed trip can no longer join anything, so it
                    // is marked for removal too.
                    if (data.Joinable)
                    {
                        if(data.JoinTripID1 == id || data.JoinTripID2 == id)
                        {
                            delete.Add(i);
                        }
                    }
                    // On ordinary trip entries the matching join ID is blanked and the row
                    // rebound, which hides that connector line on the next bind.
                    if(!data.Joinable && data.JoinTripID1 == id)
                    {
                        data.JoinTripID1 = "";
                        NotifyItemChanged(i);
                    }
                    if (!data.Joinable && data.JoinTripID2 == id)
                    {
                        data.JoinTripID2 = "";
                        NotifyItemChanged(i);
                    }
                }
            }
            // One entry can be marked twice, both by its own ID and as a join row. Removing
            // duplicates and sorting, for example [5, 2, 5] becomes [2, 5], keeps each removal to
            // one row.
            delete = delete.Distinct().OrderBy(x => x).ToList();
            // Removing from the highest index down keeps the lower marked indexes valid; removing
            // 2 before 5 would shift the second target to 4.
            for (int i = delete.Count - 1; i >= 0; i--)
            {
                dataList.RemoveAt(delete[i]);
                NotifyItemRemoved(delete[i]);
            }
            // With no trips left the footer row, now at index 0, goes too.
            if (dataList.Count == 0 && delete.Count > 0)
                NotifyItemRemoved(0);
        }

        /// <summary>
        /// Rebinds only the first entry with the given ID and does nothing if none matches; the
        /// entry itself is not reloaded, only its row is redrawn.
        /// </summary>
        public void ReloadItem(string id)
        {
            for (int i = 0; i < dataList.Count; i++)
            {
                var data = dataList[i];
                if (data.ID == id)
                {
                    NotifyItemChanged(i);
                    return;
                }
            }
        }
        /// <summary>
        /// Scans the whole list once for each ID.
        /// </summary>
        public void ReloadItem(List<string> list)
        {
            foreach(var id in list)
            {
                ReloadItem(id);
            }
        }
    }

    /// <summary>
    /// Holds the views of one trip card, plus the entry and ID last bound to it.
    /// </summary>
    class DriveHolder : RecyclerView.ViewHolder
    {
        /// <summary>
        /// Set on every bind to the bound entry's ID.
        /// </summary>
        public string ID { get; set; }
        public ImageView ImgView { get; set; }
        public TextView TripDate { get; set; }
        public TextView Distance { get; set; }
        public TextView TripTime { get; set; }
        public TextView DistanceUnit { get; set; }

        public ImageView ImgStartPoint { get; set; }
        public TextView StartPoint { get; set; }
        public ImageView ImgEndPoint { get; set; }
        public TextView EndPoint { get; set; }

        public MapViewGoogle MapView { get; set; }
        public JoinLine1 JoinLine1 { get; set; }
        public JoinLine2 JoinLine2 { get; set; }
        public TripEntity Trip { get; set; }

        /// <summary>
        /// The listener is passed to the constructor, so the click handler is attached once per
        /// holder and not again on each rebind.
        /// </summary>
        public DriveHolder(View itemView, Action<int, DriveHolder, bool> listener) : base(itemView)
        {
            // The false argument is passed for every card tap; RowClickHandler resolves the entry
            // from the position at tap time.
            itemView.Click += (sender, e) => listener(LayoutPosition, this, false);
        }
    }

    /// <summary>
    /// Holds the join button and the entry bound to it, which the button's click handler reads.
    /// </summary>
    class JoinHolder : RecyclerView.ViewHolder
    {
        /// <summary>
        /// Assigned once in OnCreateViewHolder; the click handler is already attached by then.
        /// </summary>
        public RelativeLayout Btn { get; set; }
        public TripEntity Trip { get; set; }

        public JoinHolder(View itemView) : base(itemView)
        {
        }
    }
    /// <summary>
    /// The footer has no bindable fields; its text is set when the view is created.
    /// </summary>
    class FooterHolder : RecyclerView.ViewHolder
    {
        public FooterHolder(View itemView) : base(itemView)
        {
        }
    }
}
