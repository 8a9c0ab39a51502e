/*
 * Builds a toolbar in code, adds it to the rootLayout inherited from CommonActivity and makes it
 * the support action bar, so subclass layouts can sit below it by its generated Id. A "no data"
 * placeholder is shown at child index 1 of rootLayout and hidden again by HideNoData. The
 * placeholder is either a centered TextView that is created lazily or a view the caller supplies.
 * RefreshMenuList is an empty virtual hook that runs on every resume so subclasses can update menu
 * items.
 */
using Android.App;
using Android.Content.Res;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using AndroidX.CoordinatorLayout.Widget;
using AndroidX.Core.Content;
using AndroidX.Core.Graphics;
using SharedCode;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace ObviLin.Droid.Controls
{
	class CommonActivityWithToolbar : CommonActivity
	{
		public Toolbar toolbar;
		TextView NoDataTextView;
		View NoDataView;

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			toolbar = new Toolbar(this);
			// The generated Id is what subclasses pass to LayoutRules.Below, so it must be set
			// before any sibling is laid out against it.
			toolbar.Id = View.GenerateViewId();
			toolbar.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
			toolbar.SetTitleTextColor((int)Android.Graphics.Color.White);
			toolbar.SetBackgroundColor(Colour.C_5CBDFF.AndroidColor);
			toolbar.SetNavigationIcon(Resource.Drawable.icon_back);
			rootLayout.AddView(toolbar);

			// This must follow the toolbar's creation, because it turns the navigation icon into
			// the Home menu item handled below.
			SetSupportActionBar(toolbar);
		}


		protected override void OnResume()
		{
			base.OnResume();
			RefreshMenuList();
		}


		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			// Pressing the navigation icon arrives as Home and finishes the activity, but the item
			// is still passed on to the base handler.
			if (item.ItemId == Android.Resource.Id.Home)
				Finish();

			return base.OnOptionsItemSelected(item);
		}


		public void SetEnabledAndAlpha(IMenuItem item, bool enabled)
		{
			item?.SetEnabled(enabled);
			// A disabled item's icon is drawn at alpha 64 of 255, about a quarter opacity.
			item?.Icon.SetAlpha(enabled ? 255 : 64);
		}


		public void ShowNoData(int text)
		{
			// The TextView is created only once, so on later calls the text argument is ignored
			// and only its visibility is restored.
			if (NoDataTextView == null)
			{
				NoDataTextView = new TextView(this);
				var layoutParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
				layoutParams.AddRule(LayoutRules.CenterInParent);
				NoDataTextView.LayoutParameters = layoutParams;
				NoDataTextView.SetText(text);
				NoDataTextView.SetTextColor(Colour.C_585D66.AndroidColor);
				NoDataTextView.TextAlignment = TextAlignment.Center;
				NoDataTextView.SetTextSize(Android.Util.ComplexUnitType.Sp, 16);

				rootLayout.AddView(NoDataTextView, 1);
			}
			else
			{
				NoDataTextView.Visibility = ViewStates.Visible;
			}
		}


		public void ShowNoData()
		{
			ShowNoData(Resource.String.msg_no_data_found);
		}


		public void ShowNoData(View view)
		{
			// The previous custom view is removed first, so only one supplied placeholder is in
			// the layout at any time.
			if (NoDataView != null)
			{
				rootLayout.RemoveView(NoDataView);
			}
			NoDataView = view;
			rootLayout.AddView(NoDataView, 1);
			NoDataView.Visibility = ViewStates.Visible;
		}


		public void HideNoData()
		{
			if (NoDataTextView != null)
				NoDataTextView.Visibility = ViewStates.Gone;
			if (NoDataView != null)
				NoDataView.Visibility = ViewStates.Gone;
		}


		public virtual void RefreshMenuList()
		{
		}

	}
}
