/*
 * Loads one travel record by id and shows it as a scrolling, receipt-style column of text rows.
 * The constructor puts a vertical LinearLayout inside the ScrollView and starts
 * GenerateTravelReceipt. That method awaits the TravelController, picks a site-specific receipt
 * generator from TravelSite, and passes the unpacked results to GenerateView. GenerateView appends
 * rows in a fixed order: title, dates, status, general info, travelers, a trip-type heading with
 * detail lines, and three totals. GenerateLabel builds every row, GenerateLabel2 pairs a caption
 * with a value, and the status and total rows use spans to colour part of their text.
 */
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Runtime;
using Android.Graphics;
using Android.Media;
using Android.Webkit;
using AndroidX.AppCompat.App;
using System;
using System.Collections.Generic;
using Android.Gms.Maps;
using AndroidX.Core.Content;
using Android.Graphics.Drawables;
using Android.Text.Method;
using Android.Text;
using Android.Text.Style;
using AndroidX.DrawerLayout.Widget;
using Android.Gms.Maps.Model;
using Android.App;
using static SharedCode.Tools;
using AndroidX.Fragment.App;
using c = SharedCode.Colour;
using SkiaSharp;
using SkiaSharp.Views.Android;
using System.Runtime.CompilerServices;
using Xamarin.Essentials;
using SharedCode;
using SharedCode.Controller;
using SharedCode.Entity;
using r = Android.Resource;
using fm = AndroidX.Fragment.App.FragmentManager;
using Android.Text.Format;

namespace ObviLin.Droid.Activities
{
    class TravelDetailView : ScrollView
    {
        /// <summary>
        /// Font sizes in sp for SetTextSize; PreferredBody is also reused as a dip size by the
        /// total span in GenerateTotalLabel.
        /// </summary>
        static readonly float PreferredBody = 18f;
        static readonly float PreferredSubheadline = 16f;
        static readonly float PreferredCaption2 = 12f;

        /// <summary>
        /// Returns before the receipt is built, because GenerateTravelReceipt is async void and
        /// gives control back at its first await.
        /// </summary>
        public TravelDetailView(Context context, long travelId)
            : base(context)
        {
            // A ScrollView holds a single child, so every row goes into this stack; WrapContent
            // height lets it grow past the screen so it can scroll.
            var stack = new LinearLayout(context);
            stack.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            stack.Orientation = Orientation.Vertical;
            AddView(stack);

            GenerateTravelReceipt(travelId, stack, new Loading(context));
        }

        /// <summary>
        /// The Loading instance, null by default, is only handed to GetTravel. Callers cannot await
        /// completion, and the awaited load sits outside the try, so only the building steps after
        /// it reach Popup.Error.
        /// </summary>
        public async void GenerateTravelReceipt(long travelId, LinearLayout stack, Loading loading = null)
        {
            var tc = new TravelController();
            var travel = await tc.GetTravel(travelId, loading);
            // The 10 dp padding is set after loading finishes, so it applies to the rows that
            // follow on every side.
            int margin = ConvertDpToPixel(10);
            stack.SetPadding(margin, margin, margin, margin);
            try
            {
                // Site 1 and site 2 each return a six-item tuple in the same order, which is
                // unpacked identically; any other TravelSite value leaves the stack empty apart
                // from its padding.
                if (travel.TravelSite == 1)
                {
                    var item = tc.GenerateTravelReceipt_ITS(travel);
                    var arrivalCityName = item.Item1;
                    var departureCityName = item.Item2;
                    var ticketNumber = item.Item3;
                    var issuedDate = item.Item4;
                    var travelerList = item.Item5;
                    var detailList = item.Item6;
                    GenerateView(stack, travel, arrivalCityName, departureCityName, ticketNumber, issuedDate, travelerList, detailList);
                }
                else if (travel.TravelSite == 2)
                {
                    var item = tc.GenerateTravelReceipt_Farenexus(travel);
                    var arrivalCityName = item.Item1;
                    var departureCityName = item.Item2;
                    var ticketNumber = item.Item3;
                    var issuedDate = item.Item4;
                    var travelerList = item.Item5;
                    var detailList = item.Item6;
                    GenerateView(stack, travel, arrivalCityName, departureCityName, ticketNumber, issuedDate, travelerList, detailList);
                }
            }
            catch (Exception x)
            {
                // Rows added before a failure, such as an unparsable issued date in GenerateView,
                // stay visible beneath the popup.
                Popup.Error(x);
            }
        }

        /// <summary>
        /// Appends straight to the given stack, so calling it twice duplicates every row. The
        /// "space" rows are single-space labels at caption size used as vertical gaps.
        /// </summary>
        private void GenerateView(LinearLayout stack, TravelEntity travel, string arrivalCityName, string departureCityName, string ticketNumber, string issuedDate, List<string> travelerList, List<string> detailList)
        {
            // The integer TripType is cast directly; a value outside Air, Hotel, Car and Rail gets
            // no section heading, but its detail lines still appear.
            TravelTripType tripType = (TravelTripType)travel.TripType;

            // trip title
            stack.AddView(GenerateLabel(Lang.Text("m_563") + " - " + arrivalCityName, PreferredBody, textAlignment: TextAlignment.ViewStart, bold: true));
            // trip date
            stack.AddView(GenerateLabel(Lang.Date(travel.StartDate) + " - " + Lang.Date(travel.EndDate), PreferredSubheadline, c.C_888888, textAlignment: TextAlignment.ViewStart));
            // space
            stack.AddView(GenerateLabel(" ", PreferredCaption2, textAlignment: TextAlignment.ViewStart));
            // status
            stack.AddView(GenerateStatusLabel(travel));
            // space
            stack.AddView(GenerateLabel(" ", PreferredCaption2, textAlignment: TextAlignment.ViewStart));
            // title
            stack.AddView(GenerateLabel(Lang.Text("m_564"), PreferredSubheadline, null, c.C_DDDDDD, 6, textAlignment: TextAlignment.ViewStart));
            // trip name
            if (!string.IsNullOrEmpty(travel.TripName))
            {
                var l = GenerateLabel(Lang.Text("m_563") + " : ", PreferredSubheadline, textAlignment: TextAlignment.ViewStart);
                stack.AddView(GenerateLabel2(l, GenerateLabel(travel.TripName, PreferredSubheadline, textAlignment: TextAlignment.ViewStart)));
            }
            // ticket number
            if (!string.IsNullOrEmpty(ticketNumber))
            {
                // Air and Rail share one caption pair for ticket number and issued date; every
                // other trip type uses the alternative pair.
                var l = GenerateLabel((tripType == TravelTripType.Air || tripType == TravelTripType.Rail ? Lang.Text("m_575") : Lang.Text("m_577")) + " : ", PreferredSubheadline, textAlignment: TextAlignment.ViewStart);
                stack.AddView(GenerateLabel2(l, GenerateLabel(ticketNumber, PreferredSubheadline, textAlignment: TextAlignment.ViewStart)));
            }
            // issued date
            if (!string.IsNullOrEmpty(issuedDate))
            {
                var l = GenerateLabel((tripType == TravelTripType.Air || tripType == TravelTripType.Rail ? Lang.Text("m_576") : Lang.Text("m_578")) + " : ", PreferredSubheadline, textAlignment: TextAlignment.ViewStart);
                // DateTime.Parse follows the current culture and throws on a string it cannot
                // read; that exception is caught in GenerateTravelReceipt.
                var issuedDateTime = DateTime.Parse(issuedDate);
                stack.AddView(GenerateLabel2(l, GenerateLabel(Lang.Time(issuedDateTime), PreferredSubheadline, textAlignment: TextAlignment.ViewStart)));
            }
            // space
            stack.AddView(GenerateLabel(" ", PreferredCaption2, textAlignment: TextAlignment.ViewStart));
            // traveler(s)
            if (travelerList?.Count > 0)
            {
                // title
                stack.AddView(GenerateLabel(Lang.Text("m_572"), PreferredSubheadline, null, c.C_DDDDDD, 6, textAlignment: TextAlignment.ViewStart));
                // Each traveler string becomes its own row under the shaded title; a null or empty
                // list skips the whole section, gap included.
                foreach (var item in travelerList)
                    stack.AddView(GenerateLabel(item, PreferredSubheadline, textAlignment: TextAlignment.ViewStart));
                // space
                stack.AddView(GenerateLabel(" ", PreferredCaption2, textAlignment: TextAlignment.ViewStart));
            }
            // departure(s)
            if (tripType == TravelTripType.Air)
                stack.AddView(GenerateLabel(Lang.Text("m_568") + " - " + Lang.Text("m_571", departureCityName, arrivalCityName), PreferredSubheadline, null, c.C_DDDDDD, 6, textAlignment: TextAlignment.ViewStart));
            else if (tripType == TravelTripType.Hotel)
                stack.AddView(GenerateLabel(Lang.Text("m_570") ?? "", PreferredSubheadline, null, c.C_DDDDDD, 6, textAlignment: TextAlignment.ViewStart));
            else if (tripType == TravelTripType.Car)
                stack.AddView(GenerateLabel(Lang.Text("m_603") ?? "", PreferredSubheadline, null, c.C_DDDDDD, 6, textAlignment: TextAlignment.ViewStart));
            else if (tripType == TravelTripType.Rail)
                stack.AddView(GenerateLabel(Lang.Text("m_658") + " - " + Lang.Text("m_571", departureCityName, arrivalCityName), PreferredSubheadline, null, c.C_DDDDDD, 6, textAlignment: TextAlignment.ViewStart));
            // Detail lines follow the trip-type heading above; for Air and Rail that heading uses
            // m_571 filled with the departure and arrival city names. A null list or empty entries
            // add nothing.
            if (detailList != null)
                foreach (var item in detailList)
                    if (!string.IsNullOrEmpty(item))
                        stack.AddView(GenerateLabel(item, PreferredSubheadline, textAlignment: TextAlignment.ViewStart));
            // space
            stack.AddView(GenerateLabel(" ", PreferredCaption2, textAlignment: TextAlignment.ViewStart));
            // total
            stack.AddView(GenerateTotalLabel(Lang.Text("m_573"), travel.Total, travel.CurrencyCode));
            // total tax
            stack.AddView(GenerateTotalLabel(Lang.Text("m_574"), travel.TotalTax, travel.CurrencyCode));
            // total amount
            stack.AddView(GenerateTotalLabel(Lang.Text("m_298"), travel.TotalAmount, travel.CurrencyCode));
            // space
            stack.AddView(GenerateLabel(" ", PreferredCaption2, textAlignment: TextAlignment.ViewStart));
            // A second consecutive gap row leaves extra room below the totals at the end of the
            // scroll.
            stack.AddView(GenerateLabel(" ", PreferredCaption2, textAlignment: TextAlignment.ViewStart));
        }

        /// <summary>
        /// Padding arrives in dp and is converted to pixels; paddingLeft is used for both left and
        /// right, and paddingTop for both top and bottom. Section titles pass paddingTop 6 and a
        /// C_DDDDDD background.
        /// </summary>
        private TextView GenerateLabel(string text, float fontSize = 17, EPColor textColor = null, EPColor bgColor = null, int paddingTop = 2, int paddingLeft = 8, TextAlignment textAlignment = TextAlignment.ViewStart, bool bold = false)
        {
            paddingTop = ConvertDpToPixel(paddingTop);
            paddingLeft = ConvertDpToPixel(paddingLeft);
            var label = new TextView(Context);
            label.SetPadding(paddingLeft, paddingTop, paddingLeft, paddingTop);
            label.Text = text;
            label.SetTextSize(ComplexUnitType.Sp, fontSize);
            // A null textColor falls back to C_2B2B2B, the same colour the total span uses for
            // amounts.
            label.SetTextColor(textColor?.AndroidColor ?? c.C_2B2B2B.AndroidColor);
            if (bold)
                label.SetTypeface(Android.Graphics.Typeface.Default, TypefaceStyle.Bold);
            if (bgColor != null)
            {
                // A gradient with the same colour at both ends draws a solid fill; the 6 dp corner
                // radius rounds the shaded title bars.
                var background = new GradientDrawable(GradientDrawable.Orientation.TopBottom, new int[] { (int)bgColor.AndroidColor, (int)bgColor.AndroidColor });
                background.SetCornerRadius(ConvertDpToPixel(6));
                label.Background = background;
            }
            label.TextAlignment = textAlignment;
            return label;
        }

        /// <summary>
        /// Places the caption and value side by side, each keeping the padding and size
        /// GenerateLabel gave it.
        /// </summary>
        private LinearLayout GenerateLabel2(TextView l1, TextView l2)
        {
            var parent = new LinearLayout(Context);
            parent.Orientation = Orientation.Horizontal;
            parent.AddView(l1);
            parent.AddView(l2);
            return parent;
        }

        /// <summary>
        /// A cancelled travel shows m_558 even if it is paid; otherwise paid shows m_559 and unpaid
        /// shows m_601.
        /// </summary>
        private TextView GenerateStatusLabel(TravelEntity travel)
        {
            var tv = GenerateLabel("", PreferredSubheadline, textAlignment: TextAlignment.ViewEnd);
            var t1 = Lang.Text("m_566") + " : ";
            var t2 = travel.Cancelled ? Lang.Text("m_558") : travel.Paid ? Lang.Text("m_559") : Lang.Text("m_601");
            var text = new SpannableString(t1 + t2);
            // Only the status word is red: the span starts at t1.Length and ends at the end of the
            // text, so with a 9-character t1 and a 4-character t2 it covers 9 to 13.
            text.SetSpan(new ForegroundColorSpan(Color.Red), t1.Length, t1.Length + t2.Length, SpanTypes.InclusiveInclusive);
            tv.TextFormatted = text;
            return tv;
        }

        /// <summary>
        /// The total is formatted by Currency.GetCurrencyString, and the first space in that string
        /// splits the highlighted part from the rest.
        /// </summary>
        private TextView GenerateTotalLabel(string text, decimal total, string currencyCode)
        {
            var tv = GenerateLabel("", PreferredSubheadline, c.C_666666, textAlignment: TextAlignment.ViewEnd);
            var t1 = text + ": ";
            var t2 = Currency.GetCurrencyString(total, currencyCode, true, false);
            // For example, if t2 were "123.45 USD", i2 would be 6 and only "123.45" would be
            // highlighted; with no space, i2 becomes the full length and the whole string is
            // highlighted.
            var i2 = t2.IndexOf(" ");
            if (i2 == -1)
                i2 = t2.Length;
            var t = new SpannableString(t1 + t2);
            // The highlighted part is drawn in C_2B2B2B while the caption and the text after the
            // space keep the C_666666 label colour.
            t.SetSpan(new ForegroundColorSpan(c.C_2B2B2B.AndroidColor), t1.Length, t1.Length + i2, SpanTypes.InclusiveInclusive);
            // With dip set to true, the span size is 18 dip, truncated from 18f, rather than sp,
            // so it does not follow the user's font scale the way the surrounding 16 sp text does.
            t.SetSpan(new AbsoluteSizeSpan((int)PreferredBody, true), t1.Length, t1.Length + i2, SpanTypes.InclusiveInclusive);
            tv.TextFormatted = t;
            return tv;
        }
    }
}
