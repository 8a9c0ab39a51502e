/*
 * Draws a payment card preview: a card-brand image stretched over the whole view, with the number,
 * expiry and name text on top. All sizes and text positions are given on a 680 by 460 design grid.
 * They pass through one scale factor, fixed in the constructor, so the image and the text shrink
 * together on narrow screens. UpdateCard stores the billing data and requests a redraw. OnDraw
 * picks the image and the text positions from the card type string, and DrawText paints the same
 * string several times in different weights and colours.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using ObviLin.Droid.Common;
using AndroidX.Core.Content.Resources;
using SharedCode;
using SharedCode.Entity;

namespace ObviLin.Droid.Activities
{
    class CreditCardView : View
    {
        BillingEntity be;

        int scaledWidth;
        int scaledHeight;
        /// <summary>
        /// Stays 1 when the screen is at least as wide as viewWidth, so the card is never enlarged
        /// beyond its design size.
        /// </summary>
        float scale = 1.0f;

        Color colorTxtBack = Colour.FromARGBHex("40000000").AndroidColor;
        Color colorTxt = Colour.FromARGBHex("80000000").AndroidColor;
        Color colorTxtHigh = Colour.FromARGBHex("C0FFFFFF").AndroidColor;

        int viewWidth = 680;
        int viewHeight = 460;

        int fontSizeBig = 48;
        int fontSizeSmall = 32;

        public CreditCardView(Context context) : base(context)
        {
            // Example: on a 540-pixel-wide screen, scale is 540/680 ≈ 0.794, which gives a 540 by
            // 365 view (460 × 0.794 = 365.3, rounded).
            if (viewWidth > Tools.ScreenWidthPixel)
            {
                scale = (float)Tools.ScreenWidthPixel / viewWidth;
            }
            scaledWidth = (int)Scaled(viewWidth);
            scaledHeight = (int)Scaled(viewHeight);

            Id = GenerateViewId();
            var vp = new LinearLayout.LayoutParams(scaledWidth, scaledHeight);
            vp.Gravity = GravityFlags.CenterHorizontal;
            // The params are LinearLayout's, so the fixed size and the horizontal centring only
            // take effect inside a LinearLayout parent.
            LayoutParameters = vp;
        }

        public void UpdateCard(BillingEntity be)
        {
            this.be = be;
            // Invalidate schedules OnDraw, which reads the stored entity; nothing is drawn while
            // it is null.
            Invalidate();
        }

        private float Scaled(float n)
        {
            // Rounds to whole pixels, so design coordinates land on integer positions after
            // scaling.
            return (float)Math.Round(n * scale);
        }

        protected override void OnDraw(Canvas canvas)
        {
            base.OnDraw(canvas);

            if (be != null)
            {
                Drawable card;
                // Matching is exact and case-sensitive; any other value, including null, falls to
                // the default branch and gets the Diners Club image and its positions.
                switch (be.CreditCardType)
                {
                    case "MasterCard":
                        card = Resources.GetDrawable(Resource.Drawable.cc_mastercard, null);
                        card.SetBounds(0, 0, scaledWidth, scaledHeight);
                        card.Draw(canvas);

                        // Positions are design-grid units (x, then the text baseline y) that
                        // DrawText scales; each brand has its own set.
                        DrawText(canvas, 90, 296, fontSizeBig, be.CreditCardNumber4Display(), be.CreditCardType);
                        DrawText(canvas, 90, 340, fontSizeSmall, be.CreditCardExpiry4Display(), be.CreditCardType);
                        DrawText(canvas, 90, 382, fontSizeSmall, be.CreditCardName4Display(), be.CreditCardType);
                        break;
                    case "American Express":
                        card = Resources.GetDrawable(Resource.Drawable.cc_amex, null);
                        card.SetBounds(0, 0, scaledWidth, scaledHeight);
                        card.Draw(canvas);

                        DrawText(canvas, 112, 286, fontSizeBig, be.CreditCardNumber4Display(), be.CreditCardType);
                        DrawText(canvas, 103, 342, fontSizeSmall, be.CreditCardExpiry4Display(), be.CreditCardType);
                        DrawText(canvas, 103, 389, fontSizeSmall, be.CreditCardName4Display(), be.CreditCardType);
                        break;
                    case "Visa":
                        card = Resources.GetDrawable(Resource.Drawable.cc_visa, null);
                        card.SetBounds(0, 0, scaledWidth, scaledHeight);
                        card.Draw(canvas);

                        DrawText(canvas, 90, 270, fontSizeBig, be.CreditCardNumber4Display(), be.CreditCardType);
                        DrawText(canvas, 300, 324, fontSizeSmall, be.CreditCardExpiry4Display(), be.CreditCardType);
                        DrawText(canvas, 90, 379, fontSizeSmall, be.CreditCardName4Display(), be.CreditCardType);
                        break;
                    default:
                        card = Resources.GetDrawable(Resource.Drawable.cc_dinersclub, null);
                        card.SetBounds(0, 0, scaledWidth, scaledHeight);
                        card.Draw(canvas);

                        DrawText(canvas, 90, 296, fontSizeBig, be.CreditCardNumber4Display(), be.CreditCardType);
                        DrawText(canvas, 496, 382, fontSizeSmall, be.CreditCardExpiry4Display(), be.CreditCardType);
                        DrawText(canvas, 90, 382, fontSizeSmall, be.CreditCardName4Display(), be.CreditCardType);
                        break;
                }
            }
        }
        /// <summary>
        /// Scales the position and size, then paints the string at the same point with the
        /// extrabold, bold and semibold typefaces in turn. Each pass uses its own colour and
        /// overlays the one before. Canvas.DrawText treats y as the text baseline.
        /// </summary>
        void DrawText(Canvas canvas, float x, float y, float size, string str, string cardType)
        {
            size = Scaled(size);
            x = Scaled(x);
            y = Scaled(y);

            Paint p = new Paint();
            p.SetStyle(Paint.Style.Fill);
            p.AntiAlias = true;
            p.TextSize = size;
            p.LetterSpacing = 0.05f;

            p.SetTypeface(ResourcesCompat.GetFont(Context, Resource.Font.opensans_extrabold));
            p.Color = colorTxtBack;
            canvas.DrawText(str, x, y, p);

            p.SetTypeface(ResourcesCompat.GetFont(Context, Resource.Font.opensans_bold));
            p.Color = colorTxt;
            canvas.DrawText(str, x, y, p);

            p.SetTypeface(ResourcesCompat.GetFont(Context, Resource.Font.opensans_semibold));
            p.Color = colorTxtHigh;
            canvas.DrawText(str, x, y, p);

            // American Express cards get a fourth pass in the regular weight and solid black,
            // drawn on top of the three shared layers.
            if (cardType == "American Express")
            {
                p.SetTypeface(ResourcesCompat.GetFont(Context, Resource.Font.opensans_regular));
                p.Color = Color.Black;
                canvas.DrawText(str, x, y, p);
            }
        }
    }
}
