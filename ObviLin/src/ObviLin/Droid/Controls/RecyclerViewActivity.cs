/*
 * Base list screen that adds a RecyclerView below the toolbar and stretches it to the parent's
 * bottom, with a linear layout manager, a divider drawable and a light background. When FilterOn
 * is true, the options menu gets a search item whose framework SearchView sends each query change
 * to the virtual QueryTextChange. Home finishes the activity with a Canceled result.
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
using SharedCode.Controller;

namespace ObviLin.Droid.Controls
{
	class RecyclerViewActivity : CommonActivityWithToolbar
	{
		public bool FilterOn;
		public RecyclerView dataListView;

		/// <summary>
		/// Android creates activities through the parameterless constructor, so FilterOn is false
		/// unless a subclass passes true to base.
		/// </summary>
		public RecyclerViewActivity(bool filterOn = false) : base()
		{
			FilterOn = filterOn;
		}


		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			dataListView = new RecyclerView(this);
			var scrollLayoutParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
			scrollLayoutParams.AddRule(LayoutRules.Below, toolbar.Id);
			scrollLayoutParams.AddRule(LayoutRules.AlignParentBottom);
			dataListView.LayoutParameters = scrollLayoutParams;
			// Inserting at index 0 draws the list beneath the toolbar and any placeholder added
			// later.
			rootLayout.AddView(dataListView, 0);

			var layoutManager = new LinearLayoutManager(this);
			dataListView.SetLayoutManager(layoutManager);

			var dividerItemDecoration = new DividerItemDecoration(dataListView.Context, layoutManager.Orientation);
			dividerItemDecoration.Drawable = ContextCompat.GetDrawable(this, Resource.Drawable.divider);
			dataListView.AddItemDecoration(dividerItemDecoration);

			dataListView.SetBackgroundColor(Colour.C_FAFAFA.AndroidColor);
		}


		public override bool OnCreateOptionsMenu(IMenu menu)
		{
			// The base result is ignored, and returning true means the menu is always shown.
			base.OnCreateOptionsMenu(menu);

			// フィルタボタン
			if (FilterOn)
			{
				var item = menu.Add(0, View.GenerateViewId(), 0, Resource.String.Search);
				item.SetIcon(Resource.Drawable.icon_filter);
				item.SetShowAsAction(ShowAsAction.Always);

				var searchView = new Android.Widget.SearchView(this);
				searchView.SetQueryHint(Lang.Text(Resource.String.Search));
				// A single empty state set matches every state, so the tint is white in all
				// states.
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
				// The launching activity receives Canceled with no data.
				SetResult(Android.App.Result.Canceled, null);
				Finish();
				return true;
			}

			// Other items return false without calling the base, so subclasses handle them in
			// their own overrides.
			return false;
		}


		public virtual bool QueryTextChange(string s)
		{
			return false;
		}


		/// <summary>
		/// Public key constant; it is not read inside this class.
		/// </summary>
		public static readonly string KEY_RowClickCallback = "RowClickCallback";
	}
}
