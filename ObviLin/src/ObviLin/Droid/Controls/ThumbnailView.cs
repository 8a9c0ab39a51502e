/*
 * A white card with a 6 dp elevation whose content sits in an inner grey layout inset by 2 dp.
 * This leaves a white 2 dp border around the content. Content is added through AddView2, and
 * RemoveAll clears it again.
 */
using Android.Content;
using Android.Widget;
using SharedCode;

namespace ObviLin.Droid.Controls
{
    class ThumbnailView : RelativeLayout
    {
        public int idx = 0;

        RelativeLayout bg;

        public ThumbnailView(Context context) : base(context)
        {
            SetBackgroundColor(Android.Graphics.Color.White);

            bg = new RelativeLayout(context);
            bg.SetBackgroundColor(Colour.C_E7E7E7.AndroidColor);
            RelativeLayout.LayoutParams paramsBg = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.MatchParent);
            int spacing = Tools.ConvertDpToPixel(2);
            paramsBg.SetMargins(spacing, spacing, spacing, spacing);
            bg.LayoutParameters = paramsBg;
            // Clipping is off on both layers, so children and the elevation shadow may draw past
            // the bounds.
            bg.SetClipChildren(false);
            bg.SetClipToPadding(false);
            AddView(bg);

            SetZ(Tools.ConvertDpToPixel(6));
            SetClipChildren(false);
            SetClipToPadding(false);
        }

        public void AddView2(Android.Views.View child)
        {
            bg.AddView(child);
        }

        public void RemoveAll()
        {
            // The inner layout is emptied first. Then every other direct child is removed from
            // index 1 on, which keeps the inner layout at index 0.
            bg.RemoveAllViews();
            RemoveViews(1, ChildCount - 1);
        }

        public void SetSize(int w, int h)
        {
            RelativeLayout.LayoutParams param = new RelativeLayout.LayoutParams(w, h);
            // The given pixel size replaces any earlier layout params, and the card is centred in
            // its RelativeLayout parent.
            param.AddRule(LayoutRules.CenterInParent);
            LayoutParameters = param;
        }
    }
}
