/*
 * Builds a rounded, colour-filled button for approving or rejecting, with an icon at its start
 * edge and a label after it. The isApproveBtn flag picks the fill colour, the icon and the label
 * text, and a click invokes the supplied callback. The button is a RelativeLayout, but its layout
 * parameters are LinearLayout ones, so it expects a horizontal LinearLayout parent in which each
 * such button takes an equal weighted share of the width.
 */
using System;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using Android.Util;
using Android.Graphics.Drawables;
using Android.Content.Res;

using SharedCode;

using ObviLin.Droid.Common;
using ObviLin.Droid.Controls;

namespace ObviLin.Droid.Activities {
    class ApproverButton : RelativeLayout {

        public ApproverButton(Context context, bool isApproveBtn, Action callback) : base(context) {

            var txtColor = isApproveBtn ? Colour.C_00C90A : Colour.C_E90006;
            // Both gradient stops are the same colour, so the fill is solid; the GradientDrawable
            // is used for its 8dp rounded corners.
            var gd = new GradientDrawable(GradientDrawable.Orientation.TopBottom, new int[] { (int)txtColor.AndroidColor, (int)txtColor.AndroidColor });
            gd.SetCornerRadius(Tools.ConvertDpToPixel(8));
            // The colour list has one empty state set, which matches every state, so the ripple is
            // always the fill colour lightened by 0.7, drawn over the rounded fill.
            var ripple = new RippleDrawable(
                new ColorStateList(new[] { new int[] { } },
                new int[] { (int)txtColor.Lighten(0.7f).AndroidColor }),
                gd,
                null);

            this.Background = ripple;

            int dp5 = Tools.ConvertDpToPixel(5);
            int dp10 = Tools.ConvertDpToPixel(10);

            // With WrapContent width and Weight 1, a horizontal LinearLayout divides its leftover
            // width evenly among weighted buttons. The height is fixed at 50dp.
            var layoutParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, Tools.ConvertDpToPixel(50));
            layoutParams.SetMargins(dp10, dp10, dp10, dp10);
            layoutParams.Weight = 1;

            this.LayoutParameters = layoutParams;

            this.SetPadding(dp10, dp5, dp10, dp5);

            var img = new ImageView(context) { Id = View.GenerateViewId() };
            img.SetImageResource(isApproveBtn ? Resource.Drawable.icon_approve : Resource.Drawable.icon_reject);
            // Tinting to white makes the icon match the white label whatever the drawable's own
            // colours are.
            img.ImageTintList = new ColorStateList(new[] { new int[] { } }, new int[] { (int)Color.White });
            img.SetScaleType(ImageView.ScaleType.FitCenter);
            var layoutParams2 = new RelativeLayout.LayoutParams(Tools.ConvertDpToPixel(35), Tools.ConvertDpToPixel(35));
            layoutParams2.AddRule(LayoutRules.CenterVertical);
            layoutParams2.AddRule(LayoutRules.AlignParentStart);
            img.LayoutParameters = layoutParams2;
            this.AddView(img);

            var lblBtn = new TextView(context) { Id = View.GenerateViewId() };
            lblBtn.SetText(isApproveBtn ? Resource.String.m_653 : Resource.String.m_718);
            lblBtn.SetTextColor(Color.White);
            lblBtn.SetTextSize(ComplexUnitType.Dip, 18);
            layoutParams2 = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            layoutParams2.SetMargins(dp10, 0, 0, 0);
            layoutParams2.AddRule(LayoutRules.CenterVertical);
            // EndOf plus AlignParentEnd stretches the label across the space between the icon and
            // the button's end edge, with a 10dp gap after the icon.
            layoutParams2.AddRule(LayoutRules.EndOf, img.Id);
            layoutParams2.AddRule(LayoutRules.AlignParentEnd);
            lblBtn.LayoutParameters = layoutParams2;
            this.AddView(lblBtn);

            // The callback is invoked directly, so it must not be null or every click throws.
            this.Click += (s, e) => {
                callback();
            };
        }
    }
}
