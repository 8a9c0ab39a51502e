/*
 * Static factory methods that build, in code, the rows of an expense detail screen. They cover a
 * status header whose icon depends on the expense's state, dark section titles, grey subtitles
 * with an optional edit button and two-column label/value rows that can toggle detail text and
 * request a translation. The rest are 1dp separator lines, document rows with an icon picked from
 * a MIME type, and three-column table rows. Each method returns a new unattached view for the
 * caller to add; GenerateLine is shared by the subtitle and value rows, and GetDocumentsIcon feeds
 * GenerateDocumentItem.
 */
using System;
using Android.App;
using Android.App.Job;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Widget;
using SharedCode;
using SharedCode.Controller;
using SharedCode.Entity;

namespace ObviLin.Droid.Controls
{
    internal static class ViewItem
    {
        /// <summary>
        /// Returns a vertical block: an optional bold title, then a horizontal row of a status icon
        /// and the status text. expense must not be null, since its flags are read to choose the
        /// icon.
        /// </summary>
        public static LinearLayout GenerateTopItem(Context context, string title, string status, ExpenseEntity expense)
        {
            int pix10 = Tools.ConvertDpToPixel(10f); // top/bottom padding
            int pix15 = Tools.ConvertDpToPixel(15f); // side padding
            // Used as both icon width and height.
            int pix40 = Tools.ConvertDpToPixel(40f); // icon size

            LinearLayout mainLay = new LinearLayout(context);
            mainLay.Orientation = Orientation.Vertical;
            mainLay.SetPadding(pix15, pix10, pix15, pix10);

            TextView lblTitle = new TextView(context);
            lblTitle.Id = View.GenerateViewId();
            lblTitle.Text = title;

            lblTitle.SetTextSize(Android.Util.ComplexUnitType.Dip, 16);
            lblTitle.SetTypeface(Android.Graphics.Typeface.Default, Android.Graphics.TypefaceStyle.Bold);
            lblTitle.SetTextColor(Color.Black);
            // A null or empty title collapses the title view, so the block starts with the status
            // row.
            lblTitle.Visibility = String.IsNullOrEmpty(title) ? ViewStates.Gone : ViewStates.Visible;
            lblTitle.SetPadding(0, 0, 0, pix10);

            mainLay.AddView(lblTitle);

            var lay1 = new LinearLayout(context);
            lay1.Orientation = Orientation.Horizontal;
            lay1.SetGravity(GravityFlags.CenterVertical);

            mainLay.AddView(lay1);

            ImageView iconView = new ImageView(context);
            iconView.Id = View.GenerateViewId();
            iconView.SetScaleType(ImageView.ScaleType.FitXy);
            LinearLayout.LayoutParams lp = new LinearLayout.LayoutParams(pix40, pix40);
            lp.SetMargins(0, 0, pix10, 0);
            iconView.LayoutParameters = lp;
            // The checks run in order, so NeedsAttention wins over any state: an approved expense
            // that needs attention shows the yellow warning, not the green check.
            if (expense.NeedsAttention)
            {
                iconView.SetImageResource(Resource.Drawable.warn);

                iconView.ImageTintList = new ColorStateList(new int[][] { new int[] { } }, new int[] { Colour.C_FEDB72.AndroidColor });
            }
            else if (expense.ExpenseState == (int)ExpenseState.Submitted || expense.ExpenseState == (int)ExpenseState.Approved)
            {
                iconView.SetImageResource(Resource.Drawable.check_r);

                iconView.ImageTintList = new ColorStateList(new int[][] { new int[] { } }, new int[] { Colour.C_14C84B.AndroidColor });
            }
            else if (expense.ExpenseState == (int)ExpenseState.Rejected)
            {
                iconView.SetImageResource(Resource.Drawable.reject);

                iconView.ImageTintList = new ColorStateList(new int[][] { new int[] { } }, new int[] { Colour.C_FF5555.AndroidColor });
            }
            else
            {
                // Any other state hides the icon with Gone, which also drops its 10dp end margin,
                // so the status text starts at the row's left edge.
                iconView.Visibility = ViewStates.Gone;
            }

            lay1.AddView(iconView);

            var lblStatus = new TextView(context);
            lblStatus.Id = View.GenerateViewId();
            lblStatus.Text = status;

            lblStatus.SetTextSize(Android.Util.ComplexUnitType.Dip, 14);
            lblStatus.SetTypeface(Android.Graphics.Typeface.Default, Android.Graphics.TypefaceStyle.Bold);
            lblStatus.SetTextColor(Color.Black);

            lay1.AddView(lblStatus);

            return mainLay;
        }

        /// <summary>
        /// Builds a full-width dark bar with light bold 16dp text. A positive titleId is treated as
        /// a string resource and takes priority over title; the default 0 falls back to the plain
        /// string, so titleId 0 with title "Receipts" shows "Receipts".
        /// </summary>
        public static RelativeLayout GenerateTitleItem(Context context, string title, int titleId = 0)
        {
            var item = new RelativeLayout(context);
            item.LayoutParameters = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            item.SetBackgroundColor(Colour.C_363636.AndroidColor);

            int pix15 = Tools.ConvertDpToPixel(15f); // side padding
            int pix10 = Tools.ConvertDpToPixel(10f); // top/bottom padding

            var tvTitle = new TextView(context);
            var tvLayout = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            tvLayout.AddRule(LayoutRules.AlignParentStart);
            tvLayout.SetMargins(pix15, pix10, pix15, pix10);
            tvTitle.LayoutParameters = tvLayout;
            tvTitle.SetTextSize(Android.Util.ComplexUnitType.Dip, 16);
            tvTitle.SetTypeface(Android.Graphics.Typeface.Default, Android.Graphics.TypefaceStyle.Bold);
            tvTitle.SetTextColor(Colour.C_FAFAFA.AndroidColor);
            if (titleId > 0)
                tvTitle.SetText(titleId);
            else tvTitle.SetText(title, TextView.BufferType.Normal);

            item.AddView(tvTitle);

            return item;
        }

        /// <summary>
        /// Builds a light grey section bar with dark bold text, an optional 1dp line along its top
        /// and an optional pen icon that runs callback when tapped. The icon is only created when
        /// showButton is true, so callback is ignored otherwise; a null callback makes the icon do
        /// nothing.
        /// </summary>
        public static RelativeLayout GenerateSubTitleItem(Context context, string title, bool showTopLine = true, bool showButton = false, Action callback = null)
        {
            var item = new RelativeLayout(context);
            item.LayoutParameters = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            item.SetBackgroundColor(Colour.C_E7E7E7.AndroidColor);

            int pix15 = Tools.ConvertDpToPixel(15f); // side padding
            int pix10 = Tools.ConvertDpToPixel(10f); // top/bottom padding
            int pix30 = Tools.ConvertDpToPixel(30f); // button size

            var lblTitle = new TextView(context);
            lblTitle.Id = View.GenerateViewId();
            var lblLayout = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            lblLayout.AddRule(LayoutRules.AlignParentStart);
            lblLayout.SetMargins(pix15, pix10, pix15, pix10);
            lblTitle.LayoutParameters = lblLayout;
            lblTitle.SetTextSize(Android.Util.ComplexUnitType.Dip, 16);
            lblTitle.SetTypeface(Android.Graphics.Typeface.Default, Android.Graphics.TypefaceStyle.Bold);
            lblTitle.SetTextColor(Colour.C_363636.AndroidColor);
            lblTitle.SetText(title, TextView.BufferType.Normal);

            item.AddView(lblTitle);

            // The separator has no position rules, so the RelativeLayout places it at the
            // top-left; being match-parent wide and 1dp tall, it draws as a top border inside the
            // title's top margin.
            if (showTopLine)
            {
                var separator = GenerateLine(context);

                item.AddView(separator);
            }

            if (showButton)
            {
                var btnEdit = new ImageView(context);
                btnEdit.Id = View.GenerateViewId();
                btnEdit.SetImageResource(Resource.Drawable.pen);
                btnEdit.ImageTintList = new ColorStateList(new int[][] { new int[] { } }, new int[] { Colour.C_5CBDFF.AndroidColor });
                var imgLayout = new RelativeLayout.LayoutParams(pix30, pix30);
                // Pinned to the end and centred vertically, with a 30dp end margin keeping it away
                // from the bar's edge.
                imgLayout.AddRule(LayoutRules.AlignParentEnd);
                imgLayout.AddRule(LayoutRules.CenterVertical);
                imgLayout.SetMargins(0, 0, pix30, 0);
                btnEdit.LayoutParameters = imgLayout;

                item.AddView(btnEdit);

                btnEdit.Click += (s, e) =>
                {
                    callback?.Invoke();
                };
            }

            return item;
        }

        /// <summary>
        /// Builds a two-column row, title on the left and value on the right, inside 30dp side and
        /// 10dp vertical margins. labelState 0 marks the row as optional: with a null or empty
        /// value nothing is built and null is returned, so callers must check before adding. The
        /// default 1 always builds the row, even when the value is empty.
        /// </summary>
        public static RelativeLayout GenerateItem(Context context, string title, string value, int labelState = 1, bool showTopLine = true, string detailValue = null, bool bold = false, bool showTranslateBtn = false)
        {
            if (labelState == 0 && String.IsNullOrEmpty(value))
                return null;

            int pix30 = Tools.ConvertDpToPixel(30f); // side padding
            int pix10 = Tools.ConvertDpToPixel(10f); // top/bottom padding

            var item = new RelativeLayout(context);
            item.LayoutParameters = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);

            LinearLayout layout = new LinearLayout(context);
            layout.Orientation = Orientation.Horizontal;

            RelativeLayout.LayoutParams layout2 = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            layout2.SetMargins(pix30, pix10, pix30, pix10);
            layout.LayoutParameters = layout2;

            item.AddView(layout);

            var lbl1 = new TextView(context);
            lbl1.Id = View.GenerateViewId();
            if (bold)
                lbl1.SetTypeface(Android.Graphics.Typeface.Default, Android.Graphics.TypefaceStyle.Bold);

            lbl1.Text = title;
            lbl1.SetTextColor(Colour.C_2B2B2B.AndroidColor);
            lbl1.BreakStrategy = BreakStrategy.Balanced;
            // lbl1 and lbl2 share this params object; with wrap-content width and weight 1 each,
            // any width left after measuring both texts is split evenly between the two columns.
            LinearLayout.LayoutParams layoutT = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            layoutT.Weight = 1;
            lbl1.LayoutParameters = layoutT;

            layout.AddView(lbl1);

            var lbl2 = new TextView(context);
            lbl2.Id = View.GenerateViewId();
            if (bold)
                lbl2.SetTypeface(Android.Graphics.Typeface.Default, Android.Graphics.TypefaceStyle.Bold);

            lbl2.Text = value;
            // The value is aligned to the end of its column, including each wrapped line.
            lbl2.TextAlignment = TextAlignment.ViewEnd;
            lbl2.Gravity = GravityFlags.End;
            lbl2.BreakStrategy = BreakStrategy.Balanced;
            lbl2.LayoutParameters = layoutT;
            lbl2.SetTextColor(Colour.C_2B2B2B.AndroidColor);

            layout.AddView(lbl2);

            // The separator has no position rules, so it lands on the top edge of item; it is
            // added after layout and so is drawn above it.
            if (showTopLine)
            {
                var separator = GenerateLine(context);

                item.AddView(separator);
            }

            // With a detailValue, tapping the value swaps between value and detailValue: the first
            // tap shows detailValue, the next restores value, and so on. The closure compares the
            // current text with value, so whichever text is showing decides the next one.
            if (!String.IsNullOrEmpty(detailValue))
            {
                lbl2.Click += (s, e) =>
                {
                    if (lbl2.Text == value)
                        lbl2.Text = detailValue;
                    else lbl2.Text = value;
                };
            }

            // The globe appears only when requested and when the value is non-empty and not
            // accepted by Extension.IsNumber, so a plain text description gets a button while a
            // value IsNumber accepts does not.
            if (showTranslateBtn && !String.IsNullOrEmpty(lbl2.Text) && !Extension.IsNumber(lbl2.Text))
            {
                ImageView btnTranslate = new ImageView(context);
                btnTranslate.SetImageResource(Resource.Drawable.globe);
                btnTranslate.SetScaleType(ImageView.ScaleType.FitXy);
                btnTranslate.Alpha = 0.6f;

                int icon = Tools.ConvertDpToPixel(24f);
                layout2 = new RelativeLayout.LayoutParams(icon, icon);
                // The 24dp icon plus its 3dp end margin takes 27dp, which fits inside the row's
                // 30dp end margin, so the globe sits beside the value text instead of on top of
                // it.
                layout2.SetMargins(0, 0, Tools.ConvertDpToPixel(3f), 0);
                layout2.AddRule(LayoutRules.AlignParentEnd);
                layout2.AddRule(LayoutRules.CenterVertical);
                btnTranslate.LayoutParameters = layout2;

                item.AddView(btnTranslate);

                // The handler sends the label's current text to ExpenseController.GetTranslation
                // along with a new Loading for this context. A null result leaves the row
                // unchanged and the button available for another try. A non-null result is
                // appended after a blank line and the button is hidden, so each button appends at
                // most one translation.
                btnTranslate.Click += async (s, e) =>
                {
                    var tranController = new ExpenseController();
                    var translation = await tranController.GetTranslation(lbl2.Text, new Loading(context));
                    if (translation != null)
                    {
                        lbl2.Text += "\n\n" + translation;
                        btnTranslate.Visibility = ViewStates.Gone;
                    }
                };
            }

            return item;
        }

        /// <summary>
        /// Returns a full-width 1dp grey view with RelativeLayout params, so it can be added
        /// directly to the RelativeLayout rows above, where it lands on the top edge.
        /// </summary>
        public static View GenerateLine(Context context)
        {
            View separator = new View(context);
            separator.SetBackgroundColor(Colour.C_DDDDDD.AndroidColor);
            RelativeLayout.LayoutParams separatorLayout = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, Tools.ConvertDpToPixel(1));
            separator.LayoutParameters = separatorLayout;

            return separator;
        }

        /// <summary>
        /// Builds a clickable table row with a document-type icon (40dp wide, 60dp tall, 8dp
        /// vertical margins) followed by the title. A null backgroundColor falls back to the light
        /// default and a null textColor to the dark text colour; the padding arguments are in dp.
        /// </summary>
        public static TableRow GenerateDocumentItem(Context context, string mime, string title, bool bold = false, float fontSize = 14, EPColor backgroundColor = null, EPColor textColor = null, float sidePadding = 8f, float topPadding = 10f, float bottomPadding = 10f)
        {
            TableRow layout = new TableRow(context);
            layout.SetGravity(GravityFlags.CenterVertical);
            if (backgroundColor != null)
                layout.SetBackgroundColor(backgroundColor.AndroidColor);
            else layout.SetBackgroundColor(Colour.C_FAFAFA.AndroidColor);

            // The ripple takes the colour background just set as its content, so it must come
            // after SetBackgroundColor; the row keeps its colour and shows a blue ripple when
            // pressed.
            var ripple = new RippleDrawable(
                new ColorStateList(new int[][] { new int[] { } }, new int[] { Colour.C_5CBDFF.AndroidColor }), layout.Background, null);
            layout.Background = ripple;

            if (textColor == null)
                textColor = Colour.C_2B2B2B;

            int pixX = Tools.ConvertDpToPixel(sidePadding);
            int pixTop = Tools.ConvertDpToPixel(topPadding);
            int pixBottom = Tools.ConvertDpToPixel(bottomPadding);
            int pix8 = Tools.ConvertDpToPixel(8f);

            ImageView img = new ImageView(context);
            img.Id = View.GenerateViewId();
            img.SetImageResource(GetDocumentsIcon(mime));
            int icon = Tools.ConvertDpToPixel(40);
            int icon2 = Tools.ConvertDpToPixel(60);
            var layoutImg = new TableRow.LayoutParams(icon, icon2);
            layoutImg.SetMargins(0, pix8, 0, pix8);
            img.LayoutParameters = layoutImg;
            layout.AddView(img);

            TextView lbl = new TextView(context);
            lbl.Text = title;
            lbl.SetTextColor(textColor.AndroidColor);
            // The label has no start padding and sits right after the icon; sidePadding pads only
            // its end.
            lbl.SetPadding(0, pixTop, pixX, pixBottom);
            lbl.SetTextSize(Android.Util.ComplexUnitType.Dip, fontSize);
            layout.AddView(lbl);

            if (bold)
                lbl.SetTypeface(Android.Graphics.Typeface.Default, Android.Graphics.TypefaceStyle.Bold);

            return layout;
        }

        /// <summary>
        /// Builds a three-column table row: c1 at the start, c2 centred and c3 right-aligned, with
        /// sidePadding on the outer edges and 5dp between columns. colorBlock adds a 20dp colour
        /// square before c1, clickable false leaves out the press ripple, and bold is applied to
        /// all three labels at the end.
        /// </summary>
        public static TableRow GenerateItem3Col(Context context, string c1, string c2, string c3, bool bold = false, float fontSize = 14, EPColor backgroundColor = null, EPColor textColor = null, float sidePadding = 15f, float topPadding = 10f, float bottomPadding = 10f, EPColor colorBlock = null, bool clickable = true)
        {
            TableRow layout = new TableRow(context);
            if (backgroundColor != null)
                layout.SetBackgroundColor(backgroundColor.AndroidColor);

            // The ripple wraps whatever background exists at this point, which is the colour set
            // above when backgroundColor was given.
            if (clickable)
            {
                var ripple = new RippleDrawable(
                    new ColorStateList(new int[][] { new int[] { } }, new int[] { Colour.C_5CBDFF.AndroidColor }), layout.Background, null);
                layout.Background = ripple;
            }

            if (textColor == null)
                textColor = Colour.C_2B2B2B;

            int pixX = Tools.ConvertDpToPixel(sidePadding);
            int pixTop = Tools.ConvertDpToPixel(topPadding);
            int pixBottom = Tools.ConvertDpToPixel(bottomPadding);
            int pix5 = Tools.ConvertDpToPixel(5f);

            TextView lbl1 = new TextView(context);
            lbl1.Text = c1;
            lbl1.SetTextColor(textColor.AndroidColor);

            lbl1.SetTextSize(Android.Util.ComplexUnitType.Dip, fontSize);

            if (colorBlock == null)
            {
                lbl1.SetPadding(pixX, pixTop, pix5, pixBottom);
                layout.AddView(lbl1);
            }
            else
            {
                // With a colour block, c1 is wrapped in a RelativeLayout so the square and the
                // label can be vertically centred side by side. The square's margins carry the
                // outer side padding, so the label's start padding drops to 0.
                RelativeLayout rLay = new RelativeLayout(context);

                int pix20 = Tools.ConvertDpToPixel(20);

                View colorView = new View(context);
                colorView.Id = View.GenerateViewId();
                colorView.SetBackgroundColor(colorBlock.AndroidColor);
                var colorLay = new RelativeLayout.LayoutParams(pix20, pix20);
                colorLay.AddRule(LayoutRules.CenterVertical);
                colorLay.SetMargins(pixX, pixTop, pix5, pixBottom);
                colorView.LayoutParameters = colorLay;

                rLay.AddView(colorView);

                var colorLay2 = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                // EndOf refers to colorView by its generated id, which is why that view is given
                // an id before this rule is added.
                colorLay2.AddRule(LayoutRules.EndOf, colorView.Id);
                colorLay2.AddRule(LayoutRules.CenterVertical);
                lbl1.LayoutParameters = colorLay2;

                lbl1.SetPadding(0, pixTop, pix5, pixBottom);

                rLay.AddView(lbl1);

                layout.AddView(rLay);
            }

            TextView lbl2 = new TextView(context);
            lbl2.Text = c2;
            lbl2.SetTextColor(textColor.AndroidColor);
            lbl2.SetPadding(pix5, pixTop, pix5, pixBottom);
            lbl2.SetTextSize(Android.Util.ComplexUnitType.Dip, fontSize);
            lbl2.Gravity = GravityFlags.Center;
            layout.AddView(lbl2);

            TextView lbl3 = new TextView(context);
            lbl3.Text = c3;
            lbl3.SetTextColor(textColor.AndroidColor);
            lbl3.SetPadding(pix5, pixTop, pixX, pixBottom);
            lbl3.SetTextSize(Android.Util.ComplexUnitType.Dip, fontSize);
            lbl3.Gravity = GravityFlags.Right;
            layout.AddView(lbl3);


            if (bold)
            {
                lbl1.SetTypeface(Android.Graphics.Typeface.Default, Android.Graphics.TypefaceStyle.Bold);
                lbl2.SetTypeface(Android.Graphics.Typeface.Default, Android.Graphics.TypefaceStyle.Bold);
                lbl3.SetTypeface(Android.Graphics.Typeface.Default, Android.Graphics.TypefaceStyle.Bold);
            }

            return layout;
        }

        /// <summary>
        /// Maps a MIME string to a drawable id. "url" is a special value for links; otherwise the
        /// part before '/' is checked, and for application the subtype picks the PDF, office or zip
        /// icons. A null, empty or unmatched input leaves icon at 0 and falls back to the generic
        /// file icon.
        /// </summary>
        static int GetDocumentsIcon(string mime)
        {
            int icon = 0;
            if (mime == "url")
                icon = Resource.Drawable.link;
            else if (!String.IsNullOrEmpty(mime))
            {
                // For example "application/pdf" splits into "application" and "pdf" and gives the
                // pdf icon. "image/png" matches on "image" alone. "application/json" matches no
                // subtype and ends with the file icon.
                string[] mimes = mime.Split('/');
                if (mimes[0] == "application")
                {
                    if (mimes[1] == "pdf")
                        icon = Resource.Drawable.pdf;
                    else if (mimes[1] == "msword")
                        icon = Resource.Drawable.doc;
                    else if (mimes[1] == "vnd.openxmlformats-officedocument.wordprocessingml.document")
                        icon = Resource.Drawable.docx;
                    else if (mimes[1] == "vnd.ms-powerpoint")
                        icon = Resource.Drawable.ppt;
                    else if (mimes[1] == "vnd.openxmlformats-officedocument.presentationml.slideshow")
                        icon = Resource.Drawable.pptx;
                    else if (mimes[1] == "vnd.openxmlformats-officedocument.presentationml.presentation")
                        icon = Resource.Drawable.pptx;
                    else if (mimes[1] == "vnd.ms-excel")
                        icon = Resource.Drawable.xls;
                    else if (mimes[1] == "vnd.openxmlformats-officedocument.spreadsheetml.sheet")
                        icon = Resource.Drawable.xlsx;
                    else if (mimes[1] == "zip")
                        icon = Resource.Drawable.zip;
                }
                else if (mimes[0] == "audio")
                    icon = Resource.Drawable.mp3;
                else if (mimes[0] == "image")
                    icon = Resource.Drawable.image;
                else if (mimes[0] == "text")
                    icon = Resource.Drawable.txt;
                else if (mimes[0] == "video")
                    icon = Resource.Drawable.mp4;
            }

            // 0 means no match here, which relies on drawable resource ids being non-zero.
            if (icon == 0)
                icon = Resource.Drawable.file;

            return icon;
        }
    }
}
