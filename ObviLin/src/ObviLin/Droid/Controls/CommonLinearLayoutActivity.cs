/*
 * Places a vertical LinearLayout inside a ScrollView below the toolbar; subclasses add form rows
 * to layout. IsChanged and IsValidated check only the direct children of layout that are
 * InputItem, so nested items are not seen.
 */
using Android.OS;
using Android.Views;
using Android.Widget;


namespace ObviLin.Droid.Controls
{
	class CommonLinearLayoutActivity : CommonActivityWithToolbar
	{
		public ScrollView scrollView;
		public LinearLayout layout;

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);


			scrollView = new ScrollView(this);
			var scrollLayoutParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
			// This relies on toolbar.Id, which is set in the base OnCreate, so the base call has
			// to come first.
			scrollLayoutParams.AddRule(LayoutRules.Below, toolbar.Id);
			scrollView.LayoutParameters = scrollLayoutParams;

			layout = new LinearLayout(this);
			layout.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
			layout.Orientation = Orientation.Vertical;
			scrollView.AddView(layout);

			rootLayout.AddView(scrollView);
		}


		public bool IsChanged()
		{
			for (var i = 0; i < layout.ChildCount; i++)
			{
				var view = layout.GetChildAt(i);
				if (view is InputItem inputItem && inputItem.changed)
					return true;
			}
			return false;
		}


		/// <summary>
		/// A layout with no InputItem children counts as valid.
		/// </summary>
		public bool IsValidated()
		{
			for (var i = 0; i < layout.ChildCount; i++)
			{
				var view = layout.GetChildAt(i);
				if (view is InputItem inputItem)
				{
					if (!inputItem.validated)
						return false;
				}
			}
			return true;
		}
	}
}
