/*
 * Lets the user search for a place: typed text is debounced, sent to the Places autocomplete API
 * with a bias around an optional passed-in location, and the predictions are listed above saved
 * search history. Picking a history row returns it at once, while picking a prediction first
 * fetches its coordinates and returns it once they arrive. The chosen entry is passed to
 * DbController.AddSearchHistory and handed back to the caller as JSON in the activity result. The
 * activity listens to both kinds of Places task itself and tells them apart in OnSuccess by
 * response type, relying on the entity field set when a row is clicked. The adapter rebuilds its
 * displayed list from a prediction list, a history list and an optional blank loading row on every
 * update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Android.App;
using Android.Content;
using Android.Gms.Maps.Model;
using Android.Gms.Tasks;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.RecyclerView.Widget;
using ObviLin.Droid.Common;
using ObviLin.Droid.Controls;
using Google.Places;
using Newtonsoft.Json;
using SharedCode;
using SharedCode.Controller;
using Timer = System.Timers.Timer;
using Xamarin.Essentials;

namespace ObviLin.Droid.Activities
{
	[Activity(Theme = "@style/AppTheme", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, ConfigurationChanges = Android.Content.PM.ConfigChanges.ScreenSize | Android.Content.PM.ConfigChanges.Orientation)]
	class EditDriveSearchPage : RecyclerViewActivity
		, IOnSuccessListener, IOnFailureListener, IOnCompleteListener
	{
		/// <summary>
		/// One token is created per activity instance and reused by every autocomplete request it
		/// sends.
		/// </summary>
		readonly AutocompleteSessionToken SessionToken = AutocompleteSessionToken.NewInstance();
		/// <summary>
		/// Index 0 is used as latitude and index 1 as longitude; it is null when the intent carries
		/// no location, and then no bias is applied.
		/// </summary>
		double[] centerLocation;
		IPlacesClient placesClient;
		EditDriveSearchAdapter adapter;
		/// <summary>
		/// Static, so the key is read from the manifest metadata only once per process and reused
		/// by later instances.
		/// </summary>
		static string GoogleAPIKey;
		/// <summary>
		/// Text of the last query sent or cleared; a debounced query is dropped when it equals
		/// this.
		/// </summary>
		string lastFind = "";
		/// <summary>
		/// Row picked most recently; the place-detail response writes its coordinates here before
		/// it is returned.
		/// </summary>
		SearchHistoryEntity entity;
		/// <summary>
		/// Debounce timer; each keystroke stops the previous one and, outside the clear case,
		/// starts a new one.
		/// </summary>
		Timer timer;

		public EditDriveSearchPage() : base(false)
		{
		}

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			centerLocation = Intent.GetDoubleArrayExtra(CommonActivity.KEY_Location);

			if (string.IsNullOrEmpty(GoogleAPIKey))
			{
				var apiKey = Application.Context.PackageManager.GetApplicationInfo(Application.Context.PackageName, Android.Content.PM.PackageInfoFlags.MetaData).MetaData;
				GoogleAPIKey = apiKey.Get("com.google.android.geo.API_KEY").ToString();
			}
			// PlacesApi is process-wide, so it is initialised once and each activity only creates
			// its own client.
			if (!PlacesApi.IsInitialized)
			{
				PlacesApi.Initialize(this, GoogleAPIKey);
			}
			placesClient = PlacesApi.CreateClient(this);

			RelativeLayout headerLayout = new RelativeLayout(this);
			headerLayout.LayoutParameters = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);

			EditText searchTxt = new EditText(this);
			searchTxt.LayoutParameters = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
			searchTxt.SetHint(Resource.String.edit_drive_search);
			searchTxt.SetHintTextColor(Colour.C_888888.AndroidColor);
			searchTxt.SetTextColor(Colour.C_2B2B2B.AndroidColor);
			searchTxt.Background = PTools.GetRoundCornerBackground(Color.White, 4);
			searchTxt.SetTextSize(Android.Util.ComplexUnitType.Dip, 16);
			searchTxt.SetPadding(Dp8, Dp8, Dp8, Dp8);
			searchTxt.SetSingleLine(true);
			headerLayout.AddView(searchTxt);

			ImageView close = new ImageView(this);
			close.SetImageResource(Resource.Drawable.ic_close);
			close.ImageTintList = PTools.GetColorStateList(Colour.C_9A9A9A.AndroidColor);
			var closeParams = new RelativeLayout.LayoutParams(Dp24, Dp24);
			closeParams.AddRule(LayoutRules.AlignParentEnd);
			closeParams.AddRule(LayoutRules.CenterVertical);
			closeParams.SetMargins(0, 0, Dp10, 0);
			close.LayoutParameters = closeParams;
			headerLayout.AddView(close);

			var customBarParams = new AndroidX.AppCompat.App.ActionBar.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
			customBarParams.SetMargins(0, 0, Dp10, 0);
			SupportActionBar.SetDisplayShowTitleEnabled(false);
			SupportActionBar.SetDisplayShowCustomEnabled(true);
			SupportActionBar.SetCustomView(headerLayout, customBarParams);

			adapter = new EditDriveSearchAdapter();
			// A row with no ID but a PlaceID is a prediction with no coordinates yet, so details
			// are fetched first; rows with an ID go straight back. Blank loading rows never reach
			// here because RowClickHandler filters them.
			adapter.RowClick += (s, e) =>
			{
				entity = e;
				if (string.IsNullOrEmpty(e.ID) && !string.IsNullOrEmpty(e.PlaceID))
				{
					RequestPlaceDetail(e.PlaceID);
				}
				else
				{
					Finish(e);
				}
			};
			dataListView.SetAdapter(adapter);

			// Clearing the text raises TextChanged, so AutoComplete("") resets the list.
			close.Click += (s, e) =>
			{
				searchTxt.Text = "";
			};
			searchTxt.TextChanged += (s, e) =>
			{
				AutoComplete(searchTxt.Text);
			};

			searchTxt.RequestFocus();
		}

		/// <summary>
		/// Order matters: the entry is stored and serialised into the result before the activity
		/// closes, and the loading indicator shown by RequestPlaceDetail is hidden here.
		/// </summary>
		public void Finish(SearchHistoryEntity e)
		{
			DbController.AddSearchHistory(e);

			Intent intent = new Intent();
			intent.PutExtra(CommonActivity.KEY_SearchHistory, JsonConvert.SerializeObject(e));

			SetResult(Result.Ok, intent);
			GetLoading().Hide();
			Finish();
		}

		/// <summary>
		/// Typing "ca" then "caf" within 600 ms stops the first timer, so only "caf" is sent. An
		/// empty text that differs from lastFind resets the list at once with no request; an empty
		/// text equal to lastFind still starts a timer, but its check finds no change and does
		/// nothing.
		/// </summary>
		public void AutoComplete(string find)
		{
			DbController.AddLog("EditDriveSearchPage - 9");
			timer?.Stop();
			if (lastFind != find && string.IsNullOrEmpty(find))
			{
				lastFind = find;
				// Reloads history with a null filter and empties the prediction list, leaving
				// history only.
				adapter.UpdateDataList(find: null);
				adapter.UpdateDataList(new List<SearchHistoryEntity>());
			}
			else
			{
				timer = new Timer(600);
				timer.AutoReset = false;
				// Elapsed runs on a thread-pool thread, so the request and all adapter changes are
				// posted to the UI thread.
				timer.Elapsed += (s, e) =>
				{
					timer.Stop();
					if (lastFind != find)
					{
						MainApplication.CurrenyActivity.RunOnUiThread(() =>
						{
							try
							{
								DbController.AddLog("EditDriveSearchPage - 1");
								// Inserts the blank loading row at the top straight away; it is
								// cleared when OnSuccess or OnFailure sets Loading to false and
								// the list is rebuilt.
								adapter.Loading = true;

								var reqBuilder = FindAutocompletePredictionsRequest.InvokeBuilder()
									.SetQuery(find)
									.SetSessionToken(SessionToken);
								if (centerLocation != null)
								{
									// A one-degree box on each side: a center of (48.0, 2.0) gives
									// corners (47.0, 1.0) and (49.0, 3.0). It is a bias, so
									// results outside can still appear.
									RectangularBounds bounds = RectangularBounds.NewInstance(
											new LatLng(centerLocation[0] - 1, centerLocation[1] - 1),
											new LatLng(centerLocation[0] + 1, centerLocation[1] + 1)
									);
									reqBuilder.SetLocationBias(bounds);
								}

								placesClient.FindAutocompletePredictions(reqBuilder.Build())
									.AddOnSuccessListener(this, this)
									.AddOnCompleteListener(this, this)
									.AddOnFailureListener(this, this);
								// Set only after the request is issued; if building it throws,
								// lastFind keeps its old value and the same text can be sent
								// again.
								lastFind = find;
								DbController.AddLog("EditDriveSearchPage - 2");
							}
							catch (Exception ex)
							{
								DbController.AddLog("EditDriveSearchPage - 2.1");
								DbController.AddError(ex);
							}
						});
					}
				};
				timer.Start();
			}
		}

		/// <summary>
		/// Asks only for the LatLng field; the answer reaches OnSuccess as a FetchPlaceResponse,
		/// and a failure reaches OnFailure, which hides the loading indicator.
		/// </summary>
		public void RequestPlaceDetail(string placeId)
		{
			DbController.AddLog("EditDriveSearchPage - 3");
			GetLoading().Show();
			var placeFields = new List<Place.Field>() { Place.Field.LatLng };
			var req = FetchPlaceRequest.NewInstance(placeId, placeFields);
			placesClient.FetchPlace(req).AddOnSuccessListener(this, this)
				.AddOnFailureListener(this, this)
				.AddOnCompleteListener(this, this);
			DbController.AddLog("EditDriveSearchPage - 4");
		}

		/// <summary>
		/// Both Places tasks report here, so the response type decides which branch runs.
		/// </summary>
		public void OnSuccess(Java.Lang.Object result)
		{
			DbController.AddLog("EditDriveSearchPage - 5");
			if (result is FindAutocompletePredictionsResponse)
			{
				FindAutocompletePredictionsResponse response = (FindAutocompletePredictionsResponse)result;
				List<SearchHistoryEntity> list = new List<SearchHistoryEntity>();
				foreach (AutocompletePrediction ap in response.AutocompletePredictions)
				{
					// Predictions get a PlaceID but no ID, so the adapter treats them as search
					// rows and a click leads to RequestPlaceDetail.
					SearchHistoryEntity entity = new SearchHistoryEntity()
					{
						PlaceID = ap.PlaceId,
						Name = ap.GetPrimaryText(null).ToString(),
						Address = ap.GetSecondaryText(null).ToString(),
					};
					list.Add(entity);
				}
				// Cleared before the list update so RefreshList does not insert the blank loading
				// row again.
				adapter.Loading = false;
				adapter.UpdateDataList(list);
			}
			else if (result is FetchPlaceResponse)
			{
				FetchPlaceResponse response = (FetchPlaceResponse)result;
				// entity is the row stored by the RowClick handler before RequestPlaceDetail was
				// called.
				entity.Latitude = response.Place.LatLng.Latitude;
				entity.Longitude = response.Place.LatLng.Longitude;
				Finish(entity);
			}
			DbController.AddLog("EditDriveSearchPage - 6");
		}
		public void OnFailure(Java.Lang.Exception e)
		{
			DbController.AddLog("EditDriveSearchPage - 7");
			// Shown for both autocomplete and place-detail failures. The loading row and the
			// loading indicator shown by RequestPlaceDetail are both hidden here.
			adapter.Loading = false;
			adapter.UpdateDataList(find: null);
			GetLoading().Hide();
			// The Places exception message is shown to the user as it is.
			Toast.MakeText(this, e.Message, ToastLength.Long).Show();
		}
		/// <summary>
		/// Only logs; result handling is done in OnSuccess and OnFailure.
		/// </summary>
		public void OnComplete(Task task)
		{
			DbController.AddLog("EditDriveSearchPage - 8");
		}
	}

	/// <summary>
	/// Row type comes from each entity's fields: blank entities are the loading row, entities with
	/// only a PlaceID are predictions, and entities with an ID are history.
	/// </summary>
	class EditDriveSearchAdapter : CommonAdapter
	{
		public List<SearchHistoryEntity> dataList;
		List<SearchHistoryEntity> historyList;
		List<SearchHistoryEntity> searchList;
		static int TYPE_SEARCH = 1;
		static int TYPE_HISTORY = 2;
		static int TYPE_LOADING = 3;

		bool loading;
		/// <summary>
		/// Setting true inserts a blank row into the current list immediately; setting false
		/// removes nothing by itself, because the next RefreshList rebuilds the list without it.
		/// </summary>
		public bool Loading
		{
			set
			{
				loading = value;
				if (value)
				{
					dataList?.Insert(0, new SearchHistoryEntity());
					NotifyItemInserted(0);
				}
			}
		}

		public event EventHandler<SearchHistoryEntity> RowClick;

		public EditDriveSearchAdapter() : base(null)
		{
			// Before any search the list holds the full history from
			// DbController.GetSearchHistory().
			dataList = DbController.GetSearchHistory();
		}

		public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
		{
			if (holder is SearchHistoryHolder)
			{
				SearchHistoryHolder vh = holder as SearchHistoryHolder;
				SearchHistoryEntity vhEntity = dataList[position];

				vh.ID = vhEntity.ID;
				if (string.IsNullOrEmpty(vhEntity.ID))
				{
					vh.Icon1.SetImageResource(Resource.Drawable.ic_marker_empty);
					vh.Icon1.ImageTintList = PTools.GetColorStateList(Colour.C_5CBDFF.AndroidColor);
				}
				else
				{
					vh.Icon1.SetImageResource(Resource.Drawable.ic_history);
					vh.Icon1.ImageTintList = PTools.GetColorStateList(Colour.C_888888.AndroidColor);
				}

				vh.Name.Text = vhEntity.Name;
				vh.Address.Text = vhEntity.Address;
				vh.Entity = vhEntity;
			}
			else
			{
				// The loading row is hidden rather than removed when bound while loading is false.
				holder.ItemView.Visibility = loading ? ViewStates.Visible : ViewStates.Gone;
			}
		}

		public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
		{
			if (viewType == TYPE_LOADING)
			{
				RelativeLayout loadingContainer = new RelativeLayout(parent.Context);
				loadingContainer.Id = View.GenerateViewId();
				var lp_loadingContainer = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
				lp_loadingContainer.SetMargins(Dp15, 0, Dp15, 0);
				loadingContainer.LayoutParameters = lp_loadingContainer;
				loadingContainer.SetBackgroundColor(Colour.C_FAFAFA.AndroidColor);
				loadingContainer.SetPadding(0, Dp10, 0, Dp10);
				var loading = new SharedCode.Loading(parent.Context);
				loading.Show();
				loadingContainer.AddView(loading);

				// The container has no parent yet, so RootView is the container itself.
				LoadingHolder loadingHolder = new LoadingHolder(loadingContainer.RootView);
				return loadingHolder;
			}
			else
			{
				RelativeLayout rowContainer = new RelativeLayout(parent.Context);
				rowContainer.LayoutParameters = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
				rowContainer.SetBackgroundColor(Colour.C_FAFAFA.AndroidColor);
				// Wraps the plain background colour in a ripple so taps show feedback.
				rowContainer.Background = new RippleDrawable(PTools.GetColorStateList(Colour.C_5CBDFF.AndroidColor), rowContainer.Background, null);

				ImageView icon1 = new ImageView(parent.Context);
				icon1.Id = View.GenerateViewId();
				icon1.SetScaleType(ImageView.ScaleType.FitCenter);
				var lp_row = new RelativeLayout.LayoutParams(Dp20, Dp20);
				lp_row.AddRule(LayoutRules.AlignParentStart);
				lp_row.AddRule(LayoutRules.CenterVertical);
				lp_row.SetMargins(Dp15, 0, Dp15, 0);
				icon1.LayoutParameters = lp_row;
				rowContainer.AddView(icon1);

				ImageView icon2 = new ImageView(parent.Context);
				icon2.Id = View.GenerateViewId();
				icon2.SetScaleType(ImageView.ScaleType.FitCenter);
				icon2.SetImageResource(Resource.Drawable.ic_more_horiz);
				lp_row = new RelativeLayout.LayoutParams(Dp20, Dp20);
				lp_row.AddRule(LayoutRules.AlignParentEnd);
				lp_row.AddRule(LayoutRules.CenterVertical);
				lp_row.SetMargins(Dp15, 0, Dp15, 0);
				icon2.LayoutParameters = lp_row;
				icon2.ImageTintList = PTools.GetColorStateList(Colour.C_888888.AndroidColor);
				rowContainer.AddView(icon2);

				TextView name = new TextView(parent.Context);
				name.Id = View.GenerateViewId();
				name.SetTextColor(Colour.C_2B2B2B.AndroidColor);
				name.SetTextSize(Android.Util.ComplexUnitType.Dip, 16);
				lp_row = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
				lp_row.AddRule(LayoutRules.EndOf, icon1.Id);
				lp_row.AddRule(LayoutRules.StartOf, icon2.Id);
				name.LayoutParameters = lp_row;
				name.SetPadding(0, Dp5, 0, Dp5);
				rowContainer.AddView(name);

				TextView address = new TextView(parent.Context);
				address.Id = View.GenerateViewId();
				address.SetTextColor(Colour.C_888888.AndroidColor);
				address.SetTextSize(Android.Util.ComplexUnitType.Dip, 14);
				lp_row = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
				lp_row.AddRule(LayoutRules.EndOf, icon1.Id);
				lp_row.AddRule(LayoutRules.StartOf, icon2.Id);
				lp_row.AddRule(LayoutRules.Below, name.Id);
				address.LayoutParameters = lp_row;
				address.SetPadding(0, 0, 0, Dp5);
				rowContainer.AddView(address);

				SearchHistoryHolder searchVH = new SearchHistoryHolder(rowContainer.RootView, RowClickHandler);
				searchVH.Icon1 = icon1;
				searchVH.Icon2 = icon2;
				searchVH.Name = name;
				searchVH.Address = address;

				return searchVH;
			}
		}

		/// <summary>
		/// Search and history rows share one layout in OnCreateViewHolder; they differ only in the
		/// icon chosen in OnBindViewHolder.
		/// </summary>
		public override int GetItemViewType(int position)
		{
			if (string.IsNullOrEmpty(dataList[position].ID) && string.IsNullOrEmpty(dataList[position].PlaceID))
			{
				return TYPE_LOADING;
			}
			else if (string.IsNullOrEmpty(dataList[position].ID))
			{
				return TYPE_SEARCH;
			}
			else
			{
				return TYPE_HISTORY;
			}
		}

		public override int ItemCount => dataList?.Count ?? 0;


		/// <summary>
		/// The blank loading row has neither ID nor PlaceID, so clicks on it raise no event.
		/// </summary>
		public void RowClickHandler(int position, SearchHistoryHolder vh, bool fromImgView)
		{
			SearchHistoryEntity entity = dataList[position];
			if (!string.IsNullOrEmpty(entity.ID) || !string.IsNullOrEmpty(entity.PlaceID))
			{
				RowClick?.Invoke(this, entity);
			}
		}

		public void DeleteRow(int position)
		{
			dataList.RemoveAt(position);
			NotifyItemRemoved(position);
		}

		/// <summary>
		/// Matches rows by ID and notifies the view at each index where a row is removed.
		/// </summary>
		public void DeleteItem(List<string> list)
		{
			foreach (var id in list)
			{
				for (int i = 0; i < dataList.Count; i++)
				{
					if (dataList[i].ID == id)
					{
						dataList.RemoveAt(i);
						NotifyItemRemoved(i);
					}
				}
			}
		}

		/// <summary>
		/// Refreshes only the first row with a matching ID.
		/// </summary>
		public void ReloadItem(string id)
		{
			for (int i = 0; i < dataList.Count; i++)
			{
				if (dataList[i].ID == id)
				{
					NotifyItemChanged(i);
					break;
				}
			}
		}

		public void ReloadItem(List<string> list)
		{
			foreach (string id in list)
			{
				ReloadItem(id);
			}
		}

		/// <summary>
		/// Called with null when the search text is cleared or a request fails.
		/// </summary>
		public void UpdateDataList(string find = null)
		{
			DbController.AddLog("EditDriveSearchPage - 10");
			historyList = DbController.GetSearchHistory(find);
			RefreshList();
		}

		public void UpdateDataList(List<SearchHistoryEntity> list)
		{
			DbController.AddLog("EditDriveSearchPage - 11");
			searchList = list;
			RefreshList();
		}

		private void RefreshList()
		{
			DbController.AddLog("EditDriveSearchPage - 12");
			// With 3 predictions and 20 history rows the list holds 3 predictions then Take(7)
			// history, 10 in all, plus the blank row while loading. With 10 or more predictions
			// the count is zero or negative and Take adds no history.
			dataList = searchList != null ? new List<SearchHistoryEntity>(searchList) : new List<SearchHistoryEntity>();
			if (historyList?.Count > 0)
			{
				dataList.AddRange(historyList.Take(10 - searchList?.Count ?? 0));
			}
			if (loading)
			{
				dataList.Insert(0, new SearchHistoryEntity());
			}
			NotifyDataSetChanged();
		}
	}

	class SearchHistoryHolder : RecyclerView.ViewHolder
	{
		public string ID { get; set; }
		public ImageView Icon1 { get; set; }
		public ImageView Icon2 { get; set; }
		public TextView Name { get; set; }
		public TextView Address { get; set; }
		public SearchHistoryEntity Entity { get; set; }

		/// <summary>
		/// LayoutPosition is read when the click happens, so it matches the row's current place in
		/// the list; this holder always passes false as the third argument.
		/// </summary>
		public SearchHistoryHolder(View itemView, Action<int, SearchHistoryHolder, bool> listener) : base(itemView)
		{
			itemView.Click += (sender, e) => listener(LayoutPosition, this, false);
		}
	}

	/// <summary>
	/// Holder for the blank loading row; it needs no fields because binding only toggles its
	/// visibility.
	/// </summary>
	class LoadingHolder : RecyclerView.ViewHolder
	{
		public LoadingHolder(View itemView) : base(itemView)
		{
		}
	}
}
