using Android.Views;
using AndroidX.ViewPager2.Widget;


namespace ObviLin.Droid.Activities {

    /// <summary>
    /// ViewPager2 page transform: neighbouring pages shrink to at least MIN_SCALE and fade to
    /// MIN_ALPHA as they move away from the centre.
    /// </summary>
    class ZoomOutPageTransformer : Java.Lang.Object, ViewPager2.IPageTransformer {

        private static readonly float MIN_SCALE = 0.85f;
        private static readonly float MIN_ALPHA = 0.5f;

        public ZoomOutPageTransformer() : base() {
        }

        public void TransformPage(View page, float position) {

            int pageWidth = page.Width;
            int pageHeight = page.Height;

            // Position is the page offset in page widths: 0 means centred, -1 or 1 means one full
            // page to either side.
            if (position < -1) { // [-Infinity,-1)
                // This page is way off-screen to the left.
                page.Alpha = 0;
            }
            else if (position <= 1) { // [-1,1]

                // Modify the default slide transition to shrink the page as well
                float scaleFactor = MIN_SCALE > (1 - System.Math.Abs(position)) ? MIN_SCALE : (1 - System.Math.Abs(position));
                // The horizontal shift compensates for the scale shrinking the page toward its
                // centre, so adjacent pages stay close together.
                float vertMargin = pageHeight * (1 - scaleFactor) / 2;
                float horzMargin = pageWidth * (1 - scaleFactor) / 2;
                if (position < 0)
                {
                    page.TranslationX = horzMargin - vertMargin / 2;
                }
                else
                {
                    page.TranslationX = -horzMargin + vertMargin / 2;
                }

                // Scale the page down (between MIN_SCALE and 1)
                page.ScaleX = scaleFactor;
                // Example: at position 0.1, scale = 0.9 and alpha = 0.5 + (0.05 / 0.15) * 0.5 ≈
                // 0.67. From |position| 0.15 outward, scale is clamped at 0.85 and alpha at 0.5.
                page.ScaleY = scaleFactor;

                // Fade the page relative to its size.
                page.Alpha = MIN_ALPHA + (((scaleFactor - MIN_SCALE) / (1 - MIN_SCALE)) * (1 - MIN_ALPHA));

            }
            else { // (1,+Infinity]
                   // This page is way off-screen to the right.
                page.Alpha = 0;
            }
        }
    }
}
