using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Graphics.Drawables;
using Android.Content.Res;
using Android.Util;
using SharedCode;
using Android.Net;

namespace ObviLin.Droid.Controls
{
    class VerifyMatchButton : LinearLayout
    {
        public VerifyMatchButton(Context context) : base(context)
        {
            // Gone takes no layout space until a caller changes Visibility.
            Visibility = ViewStates.Gone;
            Orientation = Orientation.Horizontal;

            int pix8 = Tools.ConvertDpToPixel(8f); // top/bottom padding
            int pix10 = Tools.ConvertDpToPixel(10f); // side padding
            int pix20 = Tools.ConvertDpToPixel(20f); // icon size

            SetPadding(pix10, pix8, pix10, pix8);

            LayoutParams lp = new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);
            LayoutParameters = lp;

            SetGravity(GravityFlags.CenterVertical);

            // Both gradient stops are the same colour, so the fill is solid; the same drawable
            // also carries the stroke and corner radius set next.
            GradientDrawable borderShape = new GradientDrawable(GradientDrawable.Orientation.TopBottom, new int[] { Colour.C_D5FFBF.AndroidColor, Colour.C_D5FFBF.AndroidColor });
            borderShape.SetStroke(Tools.ConvertDpToPixel(1), Colour.C_16D707.AndroidColor);
            borderShape.SetCornerRadius(Tools.ConvertDpToPixel(5));
            // The ripple uses the border shape as its content and no mask, so the green ripple is
            // drawn over the filled shape when pressed.
            RippleDrawable ripple = new RippleDrawable(
                new ColorStateList(new int[][] { new int[] { } }, new int[] { Colour.C_16D707.AndroidColor }), borderShape, null);
            Background = ripple;

            ImageView star = new ImageView(context);
            star.SetImageResource(Resource.Drawable.radar);
            star.SetScaleType(ImageView.ScaleType.FitXy);
            lp = new LayoutParams(pix20, pix20);
            star.LayoutParameters = lp;

            AddView(star);

            TextView txtView = new TextView(context);
            txtView.SetText(Resource.String.verify_match);
            txtView.SetTextColor(Colour.C_2B2B2B.AndroidColor);
            txtView.SetTextSize(ComplexUnitType.Dip, 14);
            txtView.SetMaxLines(1);
            txtView.SetPadding(pix10, 0, 0, 0);

            AddView(txtView);
        }
    }
}
