/*
 * List screen for picking a record, which reads the currently selected id from the launching
 * Intent into the SelectedID string. It adds a RecyclerView below the toolbar with a linear layout
 * manager and dividers. The list is appended after existing children, unlike RecyclerViewActivity,
 * which inserts it at index 0. When FilterOn is true, a collapsible AppCompat SearchView sends
 * each query change to the virtual QueryTextChange, and Home finishes with Canceled.
 */
using System;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Views.Accessibility;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using AndroidX.CoordinatorLayout.Widget;
using AndroidX.Core.Content;
using AndroidX.RecyclerView.Widget;
using SharedCode;

namespace ObviLin.Droid.Controls
{
	class SelectDataListViewActivity : CommonActivityWithToolbar
	{
		public bool FilterOn;
		public RecyclerView dataListView;
		public string SelectedID { get; set; }

		/// <summary>
		/// FilterOn takes effect only when a subclass passes true, because Android creates
		/// activities with the parameterless constructor.
		/// </summary>
		public SelectDataListViewActivity(bool filterOn = false) : base()
		{
			FilterOn = filterOn;
		}


		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			// The id is read as a long first and then as an int if that gives "0"; an extra stored
			// as int 42 gives "42", and a missing extra gives "0".
			SelectedID = Intent.GetLongExtra(KEY_SelectedID, 0).ToString();
			if (string.IsNullOrEmpty(SelectedID) || SelectedID == "0")
				SelectedID = Intent.GetIntExtra(KEY_SelectedID, 0).ToString();

			dataListView = new RecyclerView(this);
			var scrollLayoutParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
			scrollLayoutParams.AddRule(LayoutRules.Below, toolbar.Id);
			scrollLayoutParams.AddRule(LayoutRules.AlignParentBottom);
			dataListView.LayoutParameters = scrollLayoutParams;
			// Appended last, the list draws above any children added before it.
			rootLayout.AddView(dataListView);

			var layoutManager = new LinearLayoutManager(this);
			dataListView.SetLayoutManager(layoutManager);

			var dividerItemDecoration = new DividerItemDecoration(dataListView.Context, layoutManager.Orientation);
			dividerItemDecoration.Drawable = ContextCompat.GetDrawable(this, Resource.Drawable.divider);
			dataListView.AddItemDecoration(dividerItemDecoration);
		}


		public override bool OnCreateOptionsMenu(IMenu menu)
		{
			base.OnCreateOptionsMenu(menu);

			// フィルタボタン
			if (FilterOn)
			{
				var item = menu.Add(0, View.GenerateViewId(), 0, Resource.String.Search);
				item.SetIcon(Resource.Drawable.icon_filter);
				// CollapseActionView shows the item as an icon that expands into the search field
				// when tapped.
				item.SetShowAsAction(ShowAsAction.Always | ShowAsAction.CollapseActionView);

				var searchView = new AndroidX.AppCompat.Widget.SearchView(this);
				searchView.QueryHint = Lang.Text(Resource.String.Search);
				// A single empty state set makes the tint white in every state.
				searchView.ForegroundTintList = new ColorStateList(new int[][] { new int[] { } }, new int[] { (int)Color.White });
				searchView.QueryTextChange += (s, e) =>
				{
					QueryTextChange(e.NewText);
				};
				item.SetActionView(searchView);
			}

			return true;
		}


		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			if (item.ItemId == Android.Resource.Id.Home)
			{
				// The caller gets Canceled, so SelectedID is not returned through this path.
				SetResult(Android.App.Result.Canceled, null);
				Finish();
				return true;
			}

			// All other items return false without calling the base, leaving them to subclass
			// overrides.
			return false;
		}


		public virtual bool QueryTextChange(string s)
		{
			return false;
		}
	}
}
