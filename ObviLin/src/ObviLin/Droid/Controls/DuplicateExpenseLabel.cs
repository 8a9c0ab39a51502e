/*
 * Builds a tappable warning banner for expenses flagged as possible duplicates. It is a vertical
 * LinearLayout in the duplicate-expense colour with two rows. The header row holds a white-tinted
 * warning icon and a bold title. The bullet row holds a localized message filled with the number
 * of entries in the list. Taps anywhere on the banner go to the supplied callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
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
    class DuplicateExpenseLabel : LinearLayout
    {
        /// <summary>
        /// Only the list's count is read, never its entries; a null list passes a null count into
        /// Lang.Text. A null callback leaves taps with no effect.
        /// </summary>
        public DuplicateExpenseLabel(Context context, List<DuplicateExpenseEntity> list, Action callback) : base(context)
        {
            int pix10 = Tools.ConvertDpToPixel(10f); // padding
            int pix20 = Tools.ConvertDpToPixel(20f); // icon size

            SetBackgroundColor(Colour.DuplicateExpense.AndroidColor);

            Orientation = Orientation.Vertical;
            SetPadding(pix10, pix10, pix10, pix10);

            var lay1 = new LinearLayout(context);
            lay1.Orientation = Orientation.Horizontal;
            lay1.SetPadding(0, 0, 0, pix10);

            ImageView img = new ImageView(context);
            img.SetImageResource(Resource.Drawable.warn);
            img.SetScaleType(ImageView.ScaleType.FitXy);
            // A ColorStateList with one empty state set matches every view state, so the icon
            // stays white whatever state the view is in.
            img.ImageTintList = new ColorStateList(new int[][] { new int[] { } }, new int[] { Color.White });
            // The icon is a 20dp square with a 10dp gap before the header text.
            RelativeLayout.LayoutParams layout2 = new RelativeLayout.LayoutParams(pix20, pix20);
            layout2.SetMargins(0, 0, pix10, 0);
            img.LayoutParameters = layout2;

            lay1.AddView(img);

            TextView txt = new TextView(context);
            txt.SetText(Resource.String.duplicate_expense_found);
            txt.SetTypeface(Android.Graphics.Typeface.Default, Android.Graphics.TypefaceStyle.Bold);
            txt.SetTextColor(Color.White);

            lay1.AddView(txt);

            AddView(lay1);

            // lay1 is reused for the bullet row; the header row has already been added to the
            // banner, so reassigning the variable leaves it in place.
            lay1 = new LinearLayout(context);
            lay1.Orientation = Orientation.Horizontal;

            TextView dot = new TextView(context);
            dot.Text = "•";
            dot.SetPadding(0, 0, pix10, 0);
            dot.SetTypeface(Android.Graphics.Typeface.Default, Android.Graphics.TypefaceStyle.Bold);
            dot.SetTextColor(Color.White);

            lay1.AddView(dot);

            TextView txt2 = new TextView(context);
            txt2.Text = Lang.Text(Resource.String.duplicate_expense, list?.Count);
            txt2.SetTypeface(Android.Graphics.Typeface.Default, Android.Graphics.TypefaceStyle.Bold);
            txt2.SetTextColor(Color.White);

            lay1.AddView(txt2);

            AddView(lay1);

            // The handler is attached to the whole banner rather than to a single row.
            Click += (s, e) =>
            {
                callback?.Invoke();
            };
        }
    }
}
