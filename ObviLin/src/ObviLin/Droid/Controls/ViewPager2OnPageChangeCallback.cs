/*
 * Wraps ViewPager2's page-selected event in a delegate that receives the new position; a null
 * delegate means nothing is called.
 */
using AndroidX.ViewPager2.Widget;

namespace ObviLin.Droid.Controls
{
	class ViewPager2OnPageChangeCallback : ViewPager2.OnPageChangeCallback
	{
		System.Action<int> pageSelectedCallback;
		public ViewPager2OnPageChangeCallback(System.Action<int> pageSelectedCallback)
		{
			this.pageSelectedCallback = pageSelectedCallback;
		}

		public override void OnPageSelected(int position)
		{
			base.OnPageSelected(position);

			pageSelectedCallback?.Invoke(position);

		}
	}
}
