/*
 * Shows travel entries as code-built RecyclerView rows with an icon, text lines, a status badge, a
 * total and a verify-match button, and supports multi-select, text filtering and removal.
 * dataListNoTouched is the master list and dataList is what is displayed: they are the same list
 * object until FilterPopulate runs with a non-empty term, which builds a separate filtered copy.
 * Every method that edits or redraws rows works on dataList positions, and deletions also remove
 * the item from the master when the two lists differ. MyTravelHolder sends row taps to
 * RowClickHandler, which either toggles selection or raises RowClick.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using AndroidX.Core.Content;
using AndroidX.RecyclerView.Widget;
using ObviLin.Droid.Common;
using ObviLin.Droid.Controls;
using SharedCode;
using SharedCode.Entity;

namespace ObviLin.Droid.Activities
{
	/// <summary>
	/// Adapter for the travel list; selectMode, SelectedIDs and RefreshMenuList come from
	/// CommonAdapter.
	/// </summary>
	internal class MyTravelAdapter : CommonAdapter
	{
		public event EventHandler<TravelEntity> RowClick;

		public List<TravelEntity> dataList;
		public List<TravelEntity> dataListNoTouched;
		private readonly Action<long> showVerifyMatchPage;

		public MyTravelAdapter(List<TravelEntity> dataList, Action<long> showVerifyMatchPage, Action refreshMenuListCallback) : base(refreshMenuListCallback)
		{
			this.dataList = dataList;
			// Both fields share one list object, so while unfiltered any change to dataList is
			// also a change to the master.
			dataListNoTouched = dataList;
			this.showVerifyMatchPage = showVerifyMatchPage;
		}

		public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
		{
			MyTravelHolder vh = holder as MyTravelHolder;
			TravelEntity travel = dataList[position];
			// The holder keeps the bound ID so the verify-match button and selection toggling act
			// on the row's current item.
			vh.ID = travel.ID;

			vh.TripName.Text = travel.TripName;
			vh.Vendor.Text = travel.Vendor;
			vh.Date.Text = Lang.Date(travel.StartDate) + " - " + Lang.Date(travel.EndDate);
			vh.Desc.Text = travel.TripDesc;

			// The icon path comes from the trip type plus IconCode. For example, Air with IconCode
			// "ABC" loads "travel/air/ABC.png", and Air with no code loads "travel/air/other.png".
			// BookingFee reads from the "travel" folder itself, and any other type clears the
			// image.
			if(travel.TripType == (int)TravelTripType.Air)
			{
				vh.ImgView.SetImageBitmap(string.IsNullOrEmpty(travel.IconCode) ? PTools.GetAssets($"travel/air/other.png") : PTools.GetAssets($"travel/air/{travel.IconCode}.png"));
			}
			else if(travel.TripType == (int)TravelTripType.Hotel)
			{
				vh.ImgView.SetImageBitmap(string.IsNullOrEmpty(travel.IconCode) ? PTools.GetAssets($"travel/hotel/other.png") : PTools.GetAssets($"travel/hotel/{travel.IconCode}.png"));
			}
			else if (travel.TripType == (int)TravelTripType.Car)
			{
				vh.ImgView.SetImageBitmap(string.IsNullOrEmpty(travel.IconCode) ? PTools.GetAssets($"travel/car/other.png") : PTools.GetAssets($"travel/car/{travel.IconCode}.png"));
			}
			else if (travel.TripType == (int)TravelTripType.Rail)
			{
				vh.ImgView.SetImageBitmap(string.IsNullOrEmpty(travel.IconCode) ? PTools.GetAssets($"travel/rail/other.png") : PTools.GetAssets($"travel/rail/{travel.IconCode}.png"));
			}
			else if(travel.TripType == (int)TravelTripType.BookingFee)
			{
				vh.ImgView.SetImageBitmap(string.IsNullOrEmpty(travel.IconCode) ? PTools.GetAssets($"travel/bookingfee.png") : PTools.GetAssets($"travel/{travel.IconCode}.png"));
			}
			else
			{
				vh.ImgView.SetImageBitmap(null);
			}

			// Cancelled takes precedence over Paid: a cancelled trip shows no total and a red
			// badge, while any other trip gets a blue badge labelled paid or unpaid.
			vh.Total.Text = travel.Cancelled ? "" : Currency.GetCurrencyString(travel.TotalAmount, travel.CurrencyCode, true);
			vh.Status.Text = travel.Cancelled ? Lang.Text("m_558") : travel.Paid ? Lang.Text("m_559") : Lang.Text("m_601");
			Color bgColor = travel.Cancelled ? Color.Red : Colour.C_5CBDFF.AndroidColor;
			GradientDrawable statusDrawable = new GradientDrawable(GradientDrawable.Orientation.TopBottom, new int[] { (int)bgColor, (int)bgColor });
			statusDrawable.SetCornerRadius(Tools.ConvertDpToPixel(5));
			vh.Status.Background = statusDrawable;

			// Rows alternate shades by position: 0 gets FAFAFA, 1 gets F5F5F5, 2 gets FAFAFA
			// again.
			Color bg = (position % 2 == 0) ? Colour.C_FAFAFA.AndroidColor : Colour.C_F5F5F5.AndroidColor;
			vh.ItemView.SetBackgroundColor(bg);

			// Only Air and Hotel rows get a ripple, which wraps the background colour that was
			// just set.
			if(travel.TripType == (int)TravelTripType.Air || travel.TripType == (int)TravelTripType.Hotel)
			{
				var rippleDrawable = new RippleDrawable(new Android.Content.Res.ColorStateList(new int[][] { new int[] { } }, new int[] { (int)Colour.C_5CBDFF.AndroidColor }), vh.ItemView.Background, null);
				vh.ItemView.Background = rippleDrawable;
			}

			// Empty text lines collapse so the column has no gaps. The date text always contains "
			// - ", so the date line is never hidden.
			vh.TripName.Visibility = string.IsNullOrEmpty(vh.TripName.Text) ? ViewStates.Gone : ViewStates.Visible;
			vh.Vendor.Visibility = string.IsNullOrEmpty(vh.Vendor.Text) ? ViewStates.Gone : ViewStates.Visible;
			vh.Date.Visibility = string.IsNullOrEmpty(vh.Date.Text) ? ViewStates.Gone : ViewStates.Visible;
			vh.Desc.Visibility = string.IsNullOrEmpty(vh.Desc.Text) ? ViewStates.Gone : ViewStates.Visible;

			vh.BtnVerifyMatch.Visibility = travel.ShowVerifyMatch ? ViewStates.Visible : ViewStates.Gone;

			// The checkbox is 30dp wide. A start margin of 15dp slides it into view, and -30dp
			// pushes it fully off the left edge. Rebinding in select mode restores the checked
			// state from SelectedIDs.
			if (selectMode)
			{
				(vh.ChkBox.LayoutParameters as RelativeLayout.LayoutParams).MarginStart = Tools.ConvertDpToPixel(15);
				vh.ChkBox.Checked = SelectedIDs.Contains(vh.ID);
			}
			else
			{
				(vh.ChkBox.LayoutParameters as RelativeLayout.LayoutParams).MarginStart = -Tools.ConvertDpToPixel(30);
				vh.ChkBox.Checked = false;
			}
				
			// The swipe callback reads Travel from the holder, for example its Hidden flag.
			vh.Travel = travel;
		}

		/// <summary>
		/// Selects only the rows currently in dataList, so while filtered, the hidden rows of the
		/// master list stay unselected.
		/// </summary>
		public override void SelectAll()
		{
			SelectedIDs.Clear();

			foreach(TravelEntity i in dataList)
			{
				SelectedIDs.Add(i.ID);
			}

			NotifyDataSetChanged();
			RefreshMenuList();
		}

		/// <summary>
		/// Builds each row in code: a RelativeLayout holding a checkbox, the icon and a vertical
		/// column of text lines, followed by a horizontal status/total line and the verify-match
		/// button.
		/// </summary>
		public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
		{
			int linePadding = Tools.ConvertDpToPixel(2);
			int btnPaddingV = Tools.ConvertDpToPixel(5);
			int btnPaddingH = Tools.ConvertDpToPixel(10);
			int paddingH = Tools.ConvertDpToPixel(20);
			int chkSize = Tools.ConvertDpToPixel(30);

			var layout_2 = new RelativeLayout(parent.Context);
			layout_2.Id = View.GenerateViewId();
			var layout_2Params = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
			layout_2.LayoutParameters = layout_2Params;
			layout_2.SetPadding(0, 0, 0, 0);
			layout_2.SetBackgroundColor(Colour.C_FAFAFA.AndroidColor);

			// The first matching state wins, so the empty state set, which matches everything,
			// must come after StateChecked. Checked shows blue and unchecked shows grey.
			var states = new int[][]
			{
				new int[] { Android.Resource.Attribute.StateChecked },
				new int[] { },
			};

			var colors = new int[] { (int)Colour.C_5CBDFF.AndroidColor, (int)Colour.C_9A9A9A.AndroidColor };
			var chkColorList = new Android.Content.Res.ColorStateList(states, colors);

			CheckBox chkBox = new CheckBox(parent.Context);
			chkBox.Id = View.GenerateViewId();
			RelativeLayout.LayoutParams chkBoxParams = new RelativeLayout.LayoutParams(chkSize, chkSize);
			chkBoxParams.AddRule(LayoutRules.CenterVertical);
			chkBoxParams.AddRule(LayoutRules.AlignParentStart);
			// Starts off-screen; OnBindViewHolder moves it in or out depending on select mode.
			chkBoxParams.MarginStart = -chkSize;
			chkBox.LayoutParameters = chkBoxParams;
			chkBox.ButtonTintList = chkColorList;
			// Not clickable, so taps reach the row, and RowClickHandler toggles the box and
			// SelectedIDs together.
			chkBox.Clickable = false;
			layout_2.AddView(chkBox);

			var imgView = new ImageView(parent.Context);
			imgView.Id = View.GenerateViewId();
			int imgSize = Tools.ConvertDpToPixel(54);
			RelativeLayout.LayoutParams imgParams = new RelativeLayout.LayoutParams(imgSize, imgSize);
			imgParams.AddRule(LayoutRules.EndOf, chkBox.Id);
			imgParams.AddRule(LayoutRules.CenterVertical);
			imgParams.SetMargins(btnPaddingH, 0, btnPaddingH, 0);
			imgView.LayoutParameters = imgParams;
			layout_2.AddView(imgView);

			var layout_3 = new LinearLayout(parent.Context);
			layout_3.Id = View.GenerateViewId();
			layout_3.Orientation = Orientation.Vertical;
			RelativeLayout.LayoutParams layout_3Params = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.MatchParent);
			layout_3Params.SetMargins(0, btnPaddingH, paddingH, btnPaddingH);
			layout_3Params.AddRule(LayoutRules.EndOf, imgView.Id);
			layout_3Params.AddRule(LayoutRules.AlignParentTop);
			layout_3Params.AddRule(LayoutRules.AlignParentEnd);
			layout_3.LayoutParameters = layout_3Params;
			layout_2.AddView(layout_3);

			var txtTripName = new TextView(parent.Context);
			txtTripName.Id = View.GenerateViewId();
			txtTripName.SetTextSize(Android.Util.ComplexUnitType.Sp, 16);
			txtTripName.SetPadding(0, linePadding, 0, linePadding);
			txtTripName.SetTextColor(Colour.C_2B2B2B.AndroidColor);
			txtTripName.SetTypeface(Typeface.Default, TypefaceStyle.Bold);
			layout_3.AddView(txtTripName);

			var txtVendor = new TextView(parent.Context);
			txtVendor.Id = View.GenerateViewId();
			txtVendor.SetTextSize(Android.Util.ComplexUnitType.Sp, 16);
			txtVendor.SetPadding(0, linePadding, 0, linePadding);
			txtVendor.SetTextColor(Colour.C_2B2B2B.AndroidColor);
			layout_3.AddView(txtVendor);

			var txtDate = new TextView(parent.Context);
			txtDate.SetTextSize(Android.Util.ComplexUnitType.Sp, 16);
			txtDate.Id = View.GenerateViewId();
			txtDate.SetPadding(0, linePadding, 0, linePadding);
			txtDate.SetTextColor(Colour.C_888888.AndroidColor);
			layout_3.AddView(txtDate);

			var txtDesc = new TextView(parent.Context);
			txtDesc.Id = View.GenerateViewId();
			txtDesc.SetTextSize(Android.Util.ComplexUnitType.Sp, 16);
			txtDesc.SetPadding(0, linePadding, 0, linePadding);
			txtDesc.SetTextColor(Colour.C_888888.AndroidColor);
			layout_3.AddView(txtDesc);

			var layout_4 = new LinearLayout(parent.Context);
			layout_4.Orientation = Orientation.Horizontal;
			layout_4.SetPadding(0, linePadding, 0, linePadding);

			var bgStatus = new GradientDrawable(GradientDrawable.Orientation.TopBottom, new int[] { (int)Colour.C_5CBDFF.AndroidColor, (int)Colour.C_5CBDFF.AndroidColor });
			bgStatus.SetCornerRadius(Tools.ConvertDpToPixel(5));

			var txtStatus = new TextView(parent.Context);
			txtStatus.Id = View.GenerateViewId();
			txtStatus.SetTextSize(Android.Util.ComplexUnitType.Sp, 16);
			txtStatus.SetPadding(btnPaddingH, btnPaddingV, btnPaddingH, btnPaddingV);
			txtStatus.SetTextColor(Color.White);
			layout_4.AddView(txtStatus);

			var txtTotal = new TextView(parent.Context);
			txtTotal.Id = View.GenerateViewId();
			txtTotal.SetTextSize(Android.Util.ComplexUnitType.Sp, 16);
			txtTotal.SetPadding(btnPaddingH, linePadding, 0, linePadding);
			txtTotal.SetTextColor(Colour.C_2B2B2B.AndroidColor);
			layout_4.AddView(txtTotal);

			layout_3.AddView(layout_4);

			VerifyMatchButton btnVerifyMatch = new VerifyMatchButton(parent.Context);
			btnVerifyMatch.Id = View.GenerateViewId();
			var btnVerifyMatchParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
			btnVerifyMatchParams.Gravity = GravityFlags.End;
			btnVerifyMatchParams.SetMargins(0, btnPaddingH, 0, btnPaddingH);
			btnVerifyMatch.LayoutParameters = btnVerifyMatchParams;
			layout_3.AddView(btnVerifyMatch);

			// RowClickHandler is passed as the tap listener.
			var vh = new MyTravelHolder(layout_2.RootView, RowClickHandler);
			// Reads vh.ID when clicked rather than when the row was created, so a recycled holder
			// reports the item it currently shows.
			btnVerifyMatch.Click += (s, e) =>
			{
				showVerifyMatchPage?.Invoke(vh.ID);
			};

			vh.ChkBox = chkBox;
			vh.ImgView = imgView;
			vh.TripName = txtTripName;
			vh.Vendor = txtVendor;
			vh.Date = txtDate;
			vh.Desc = txtDesc;
			vh.Status = txtStatus;
			vh.Total = txtTotal;
			vh.BtnVerifyMatch = btnVerifyMatch;
			return vh;
		}

		/// <summary>
		/// Returns 0 when dataList is null.
		/// </summary>
		public override int ItemCount { get => dataList?.Count ?? 0; }

		/// <summary>
		/// Replaces the displayed list with the given one and leaves dataListNoTouched unchanged.
		/// It then redraws every row whose item has ShowVerifyMatch set, matching rows by ID.
		/// </summary>
		public void ShowVerifyMatch(List<TravelEntity> list)
        {
			dataList = list;

			foreach(var i in list)
            {
				if(i.ShowVerifyMatch)
                {
					for(int j = 0; j < dataList.Count; j++)
                    {
						if(dataList[j].ID == i.ID)
                        {
							NotifyItemChanged(j);
                        }
                    }
                }
            }
        }

		public void RowClickHandler(int position, MyTravelHolder vh, bool fromImgView)
		{
			// The position comes from the holder's LayoutPosition at tap time.
			TravelEntity travel = dataList[position];
			if(selectMode)
			{
				vh.ChkBox.Checked = !vh.ChkBox.Checked;

				// The checkbox state and SelectedIDs are updated together so they stay in step.
				if (vh.ChkBox.Checked)
					SelectedIDs.Add(vh.ID);
				else
					SelectedIDs.Remove(vh.ID);

				RefreshMenuList();
			}
			else
			{
				RowClick?.Invoke(this, travel);
			}
		}

		/// <summary>
		/// Removes the row from the displayed list and, when a filter is active, from
		/// dataListNoTouched as well.
		/// </summary>
		public void DeleteRow(int position)
		{
			// The item is read before removal so that it can then be removed from the master list
			// by reference.
			TravelEntity travel = dataList[position];
			dataList.RemoveAt(position);
			if (!ReferenceEquals(dataListNoTouched, dataList))
				dataListNoTouched.Remove(travel);
			NotifyItemRemoved(position);
		}

		/// <summary>
		/// Removes each listed ID from the displayed rows, notifying each removal at its index.
		/// </summary>
		public void DeleteItem(List<long> list)
		{
			foreach (long id in list)
			{
				for(int i = 0; i < dataList.Count; i++)
				{
					if(dataList[i].ID == id)
					{
						dataList.RemoveAt(i);
						NotifyItemRemoved(i);
						// Stops after the first match, so each ID removes at most one displayed
						// row.
						break;
					}	
				}
			}

			// When unfiltered, this is the same list already edited above. When filtered, it drops
			// the IDs from the master as well, so they do not come back when the filter is
			// cleared.
			dataListNoTouched.RemoveAll(w => list.Contains(w.ID));
		}

		/// <summary>
		/// Redraws only the first displayed row with this ID; an ID that is not displayed does
		/// nothing.
		/// </summary>
		public void ReloadItem(long id)
		{
			for(int i = 0; i < dataList.Count; i++)
			{
				if (dataList[i].ID == id)
				{
					NotifyItemChanged(i);
					return;
				}
			}
		}
  
  		public void ReloadItem(List<long> list)
		{
			foreach (long id in list)
			{
				ReloadItem(id);
			}
		}
  
		/// <summary>
		/// A null or empty term restores the master list. Otherwise, a trip is kept if the
		/// lowercased term is a substring of its name, vendor, formatted start or end date, or
		/// description. For example, "12" matches a TotalAmount of 120.5, because "120.5" contains
		/// "12". A zero amount is never matched. The result is a new list, so later removals must
		/// also be applied to the master.
		/// </summary>
		public void FilterPopulate(string find)
		{
			if (string.IsNullOrEmpty(find))
			{
				dataList = dataListNoTouched;
			}
			else
			{
				find = find.ToLower();
				dataList = dataListNoTouched.Where(w => (!string.IsNullOrEmpty(w.TripName) && w.TripName.ToLower().Contains(find))
															|| (!string.IsNullOrEmpty(w.Vendor) && w.Vendor.ToLower().Contains(find))
															|| (w.StartDate != null && Lang.Date(w.StartDate).ToLower().Contains(find))
															|| (w.EndDate != null && Lang.Date(w.EndDate).ToLower().Contains(find))
															|| (w.TotalAmount != 0 && w.TotalAmount.ToString().Contains(find))
															|| (!string.IsNullOrEmpty(w.TripDesc) && w.TripDesc.ToLower().Contains(find))).ToList();
			}
			NotifyDataSetChanged();
		}
	}

	/// <summary>
	/// Holds the views of one row and the item bound to it.
	/// </summary>
	internal class MyTravelHolder : RecyclerView.ViewHolder
	{
		public long ID { get; set; }
		public CheckBox ChkBox { get; set; }
		public ImageView ImgView { get; set; }
		public TextView TripName { get; set; }
		public TextView Vendor { get; set; }
		public TextView Date { get; set; }
		public TextView Desc { get; set; }
		public TextView Total { get; set; }
		public TextView Status { get; set; }
		public VerifyMatchButton BtnVerifyMatch { get; set; }
		public TravelEntity Travel { get; set; }

		public MyTravelHolder(View itemView, Action<int, MyTravelHolder, bool> listener) : base(itemView)
		{
			// Sends the current LayoutPosition, so the handler indexes dataList at the row's
			// present place.
			itemView.Click += (sender, e) => { listener(LayoutPosition, this, false); };
		}
	}
}
