/*
 * Builds a red out-of-policy banner as a vertical LinearLayout. A header row holds a white-tinted
 * warning icon and a bold localized title. One bullet row follows for each policy entry, showing
 * that entry's OutOfPolicyMessage. The number of rows follows the list, and no click handling is
 * attached.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using SharedCode;
using SharedCode.Entity;

namespace ObviLin.Droid.Controls
{
    class PolicyLabel : LinearLayout
    {
        /// <summary>
        /// list is enumerated directly, so it must not be null; an empty list leaves only the
        /// header row.
        /// </summary>
        public PolicyLabel(Context context, List<PolicyEntity> list) : base(context)
        {
            // pix10 and pix20 are both used as padding and as the icon's end margin, with pix20 as
            // icon size.
            int pix10 = Tools.ConvertDpToPixel(10f); // padding
            int pix20 = Tools.ConvertDpToPixel(20f); // icon size

            SetBackgroundColor(Color.Red);

            Orientation = Orientation.Vertical;
            SetPadding(pix10, pix10, pix10, pix10);

            var lay1 = new LinearLayout(context);
            lay1.Orientation = Orientation.Horizontal;
            lay1.SetPadding(0, 0, 0, pix10);

            ImageView img = new ImageView(context);
            img.SetImageResource(Resource.Drawable.warn);
            img.SetScaleType(ImageView.ScaleType.FitXy);
            // A ColorStateList with a single empty state set matches every state, so the icon is
            // always tinted white.
            img.ImageTintList = new ColorStateList(new int[][] { new int[] { } }, new int[] { Color.White });
            RelativeLayout.LayoutParams layout2 = new RelativeLayout.LayoutParams(pix20, pix20);
            layout2.SetMargins(0, 0, pix10, 0);
            img.LayoutParameters = layout2;

            lay1.AddView(img);

            TextView txt = new TextView(context);
            txt.SetText(Resource.String.out_of_policy_header);
            txt.SetTypeface(Android.Graphics.Typeface.Default, Android.Graphics.TypefaceStyle.Bold);
            txt.SetTextColor(Color.White);

            lay1.AddView(txt);

            AddView(lay1);

            // Each pass builds a fresh horizontal row; with three entries the banner ends up with
            // four children, the header plus three bullet rows.
            foreach (var item in list)
            {
                lay1 = new LinearLayout(context);
                lay1.Orientation = Orientation.Horizontal;

                TextView dot = new TextView(context);
                dot.Text = "•";
                dot.SetPadding(0, 0, pix10, 0);
                dot.SetTypeface(Android.Graphics.Typeface.Default, Android.Graphics.TypefaceStyle.Bold);
                dot.SetTextColor(Color.White);

                lay1.AddView(dot);

                TextView txt2 = new TextView(context);
                // The message is shown as is; a null or empty message still yields a row holding
                // only the bullet.
                txt2.Text = item.OutOfPolicyMessage;
                txt2.SetTypeface(Android.Graphics.Typeface.Default, Android.Graphics.TypefaceStyle.Bold);
                txt2.SetTextColor(Color.White);

                lay1.AddView(txt2);

                AddView(lay1);
            }
        }
    }
}
