/*
 * Builds a single settings row in code: a leading icon, a column with title and subtitle, and
 * optional views at the end edge (a switch or an arrow, a value label, an info icon). Both
 * constructors lead into InitView and differ only in whether the title comes as text or as a
 * resource id. The end-edge views are placed from the edge inward, and trailingId tracks which one
 * the next view or the text column should sit before. After construction, the public setters
 * change the subtitle, the switch state and the value text of views that already exist.
 * SettingItemViewWithSpinner adds a drop-down at the end of a row that has no switch and no value.
 */
using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Widget;
using Android.Views;
using System;
using System.Collections.Generic;
using AndroidX.AppCompat.App;
using AndroidX.RecyclerView.Widget;
using AndroidX.CardView.Widget;
using SharedCode.Controller;
using Android.Graphics;
using ObviLin.Droid.Common;
using ObviLin.Droid.Controls;
using Xamarin.Essentials;
using SharedCode;
using Android.Media;
using Newtonsoft.Json;
using Android.Content.Res;
using Google.Android.Material.Tabs;
using Android.Util;
using System.Linq;

namespace ObviLin.Droid.Activities
{
    class SettingItemView : RelativeLayout
    {
        /// <summary>
        /// lbl2 holds the subtitle and lbl3 the value; each stays null when its text was empty at
        /// construction, which turns the matching setter into a no-op.
        /// </summary>
        TextView lbl2;
        TextView lbl3;
        ImageView arrowIcon;

        /// <summary>
        /// Null unless a switchAction was supplied.
        /// </summary>
        public Switch swh;

        public SettingItemView(Context context, int iconId, string title, string subTitle, string value, Action clickAction = null, Action<Switch> switchAction = null,
            bool showTopLine = true, bool showArrow = false, float sidePadding = 15, float topPadding = 10, float bottomPadding = 10, int descId = 0) : base(context)
        {
            // titleId is 0 here, so InitView shows the title string.
            InitView(context, iconId, 0, title, subTitle, value, clickAction, switchAction, showTopLine, showArrow, sidePadding, topPadding, bottomPadding, descId);
        }

        public SettingItemView(Context context, int iconId, int titleId, string subTitle, string value, Action clickAction = null, Action<Switch> switchAction = null,
            bool showTopLine = true, bool showArrow = false, float sidePadding = 15, float topPadding = 10, float bottomPadding = 10, int descId = 0) : base(context)
        {
            // title is null here, so InitView shows the title resource instead.
            InitView(context, iconId, titleId, null, subTitle, value, clickAction, switchAction, showTopLine, showArrow, sidePadding, topPadding, bottomPadding, descId);
        }

        void InitView(Context context, int iconId, int titleId, string title, string subTitle, string value, Action clickAction = null, Action<Switch> switchAction = null,
            bool showTopLine = true, bool showArrow = false, float sidePadding = 15, float topPadding = 10, float bottomPadding = 10, int descId = 0)
        {
            SetBackgroundColor(Colour.C_FAFAFA.AndroidColor);

            var layoutParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            // The row needs an id of its own because the children's rules refer to it; the
            // children get generated ids so later siblings can anchor to them.
            Id = GenerateViewId();
            LayoutParameters = layoutParams;

            // Same ripple as the error-log rows: every state maps to one blue tint laid over the
            // grey background.
            var rippleDrawable = new RippleDrawable(new Android.Content.Res.ColorStateList(new int[][] { new int[] { } }, new int[] { Colour.C_5CBDFF.AndroidColor }), Background, null);
            Background = rippleDrawable;

            var sidePadding_ = Tools.ConvertDpToPixel(sidePadding);
            var topPadding_ = Tools.ConvertDpToPixel(topPadding);
            var bottomPadding_ = Tools.ConvertDpToPixel(bottomPadding);

            var icon = new ImageView(context);
            icon.Id = GenerateViewId();
            icon.SetImageResource(iconId);
            // The icon is 40dp square, and its top and bottom margins give the row its minimum
            // height: with the default paddings that is 10 + 40 + 10 = 60dp.
            var size = Tools.ConvertDpToPixel(40);
            layoutParams = new RelativeLayout.LayoutParams(size, size);
            layoutParams.AddRule(LayoutRules.AlignParentStart);
            layoutParams.SetMargins(sidePadding_, topPadding_, sidePadding_, bottomPadding_);
            icon.LayoutParameters = layoutParams;
            AddView(icon);

            if (showTopLine)
            {
                var line = ViewItem.GenerateLine(context);
                AddView(line);
            }

            // 0 means nothing sits at the end edge yet; every end-edge view that is added sets it
            // to its own id.
            var trailingId = 0;
            var trailingMargin = Tools.ConvertDpToPixel(5);

            // The switch wins over the arrow, so a row that asks for both gets only the switch.
            if (switchAction != null)
            {
                swh = new Switch(context);
                swh.Id = GenerateViewId();
                layoutParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                layoutParams.SetMargins(0, trailingMargin, sidePadding_, trailingMargin);
                layoutParams.AddRule(LayoutRules.CenterVertical, Id);
                layoutParams.AddRule(LayoutRules.AlignParentEnd);
                swh.LayoutParameters = layoutParams;
                swh.TrackTintList = PTools.GetColorStateList(Colour.C_AAAAAA.AndroidColor);
                AddView(swh);
                
                trailingId = swh.Id;

                // The switch reacts to Click, not to changes of its checked state, so switchAction
                // runs after a user toggle and receives the switch with its new state, while
                // SetSwitchValue does not trigger it.
                swh.Click += (s, e) =>
                {
                    switchAction(swh);
                };
            }
            else if(showArrow)
            {
                arrowIcon = new ImageView(context);
                arrowIcon.Id = GenerateViewId();
                arrowIcon.SetImageResource(Resource.Drawable.arrow_right);
                layoutParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                layoutParams.SetMargins(0, trailingMargin, sidePadding_, trailingMargin);
                layoutParams.AddRule(LayoutRules.CenterVertical, Id);
                layoutParams.AddRule(LayoutRules.AlignParentEnd);
                arrowIcon.LayoutParameters = layoutParams;
                AddView(arrowIcon);
                trailingId = arrowIcon.Id;
            }

            // A row that has a switch never gets a row-level click handler, so any clickAction
            // passed with a switchAction is dropped.
            if (!(switchAction != null) && clickAction != null)
            {
                this.Click += (s, e) =>
                {
                    clickAction();
                };
            }

            // A null or empty value means no label is created, and SetValue will not add one
            // later.
            if (!string.IsNullOrEmpty(value))
            {
                lbl3 = new TextView(context);
                lbl3.Id = GenerateViewId();
                lbl3.SetTextSize(ComplexUnitType.Dip, 16);
                lbl3.Text = value;
                lbl3.SetTextColor(Colour.C_888888.AndroidColor);
                lbl3.SetLines(1);
                lbl3.TextAlignment = TextAlignment.ViewEnd;

                layoutParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                // With nothing at the end edge, the label sits sidePadding + 5dp from the edge
                // (20dp with the defaults); otherwise it sits 5dp before the switch or arrow.
                if (trailingId == 0)
                {
                    layoutParams.SetMargins(0, trailingMargin, sidePadding_ + trailingMargin, trailingMargin);
                    layoutParams.AddRule(LayoutRules.AlignParentEnd);
                }
                else
                {
                    layoutParams.SetMargins(0, trailingMargin, trailingMargin, trailingMargin);
                    layoutParams.AddRule(LayoutRules.StartOf, trailingId);
                }
                layoutParams.AddRule(LayoutRules.CenterVertical, Id);
                lbl3.LayoutParameters = layoutParams;

                AddView(lbl3);
            }

            // The label above does not change trailingId, so the info icon anchors to the switch
            // or arrow if there is one, otherwise to the row's end edge.
            if (descId > 0)
            {
                var infoIcon = new ImageView(context);
                infoIcon.Id = GenerateViewId();
                infoIcon.SetImageResource(Resource.Drawable.info);
               
                size = Tools.ConvertDpToPixel(30);
                layoutParams = new RelativeLayout.LayoutParams(size, size);
                layoutParams.SetMargins(trailingMargin, trailingMargin, trailingMargin, trailingMargin);
                layoutParams.AddRule(LayoutRules.CenterVertical, Id);
                // When trailingId is still 0 there is no anchor view, so the icon aligns to the parent end.
                if (trailingId == 0)
                {
                    // This replaces the margins set a few lines above, so the end margin becomes
                    // the side padding.
                    layoutParams.SetMargins(trailingMargin, trailingMargin, sidePadding_, trailingMargin);
                    layoutParams.AddRule(LayoutRules.AlignParentEnd);
                }
                else
                {
                    layoutParams.AddRule(LayoutRules.StartOf, trailingId);
                }

                infoIcon.LayoutParameters = layoutParams;
                infoIcon.ImageTintList = new Android.Content.Res.ColorStateList(new int[][] { new int[] { } }, new int[] { Colour.C_DDDDDD.AndroidColor });
                AddView(infoIcon);
                // From here on, the text column ends before the info icon.
                trailingId = infoIcon.Id;

                infoIcon.Click += (s, e) =>
                {
                    // Tapping the icon shows the text identified by descId through Popup.Alert.
                    Popup.Alert(descId, null, 0);
                };
            }

            var vMain = new LinearLayout(context);
            layoutParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            // The column has MatchParent width, but it is bounded by the icon on one side and by
            // the innermost end-edge view or the parent end on the other, so long titles wrap
            // instead of overlapping.
            layoutParams.AddRule(LayoutRules.EndOf, icon.Id);
            if (trailingId == 0)
            {
                layoutParams.AddRule(LayoutRules.AlignParentEnd);
                layoutParams.SetMargins(0, 0, sidePadding_, 0);
            }
            else
            {
                layoutParams.AddRule(LayoutRules.StartOf, trailingId);
            }
            layoutParams.AddRule(LayoutRules.CenterVertical, Id);
            vMain.LayoutParameters = layoutParams;
            vMain.Orientation = Orientation.Vertical;
            AddView(vMain);

            var lbl1 = new TextView(context);
            lbl1.SetTextSize(ComplexUnitType.Dip, 16);
            // A positive titleId takes precedence over the title string, and a null string is
            // shown as empty text.
            if (titleId > 0)
            {
                lbl1.SetText(titleId);
            }
            else
            {
                lbl1.Text = title ?? "";
            }
            lbl1.SetTextColor(Colour.C_2B2B2B.AndroidColor);
            vMain.AddView(lbl1);

            // The switch is named after the row for accessibility, so it can be found by its title.
            if (swh != null)
                swh.ContentDescription = lbl1.Text;

            // Like the value label, the subtitle exists only if text was given at construction;
            // otherwise SetSubTitle does nothing.
            if (!string.IsNullOrEmpty(subTitle))
            {
                lbl2 = new TextView(context);
                lbl2.SetTextColor(Colour.C_888888.AndroidColor);
                lbl2.Text = subTitle;

                vMain.AddView(lbl2);
            }
        }

        public void SetSubTitle(string text)
        {
            if (lbl2 != null)
            {
                // The update is posted to the main thread, so this setter can be called from any
                // thread; SetSwitchValue and SetValue write the view directly and need to be
                // called on the UI thread.
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    lbl2.Text = text;
                });
            }
        }

        public void SetSwitchValue(bool value)
        {
            if (swh != null)
            {
                // Setting Checked from code fires no Click, so switchAction is not called.
                swh.Checked = value;
            }
        }

        public void SetValue(string text)
        {
            if (lbl3 != null)
            {
                lbl3.Text = text;
            }
        }
    }

    /// <summary>
    /// Passes no value, no click action and no switch action to the base constructor, so the base
    /// row has no switch and no value label, and the spinner occupies the end edge instead.
    /// </summary>
    class SettingItemViewWithSpinner : SettingItemView
    {
        public Spinner spinner;

        public SettingItemViewWithSpinner(Context context, int iconId, int titleId, string subTitle, long value, Action<long> selectAction, List<KeyValuePair<long, string>> dataList, 
            bool showTopLine = true, bool showArrow = false, float sidePadding = 15, float topPadding = 10, float bottomPadding = 10) : 
            base(context, iconId, titleId, subTitle, null, null, null, showTopLine, showArrow, sidePadding, topPadding, bottomPadding)
        {
            // The text column was laid out by the base constructor without knowing about the
            // spinner, because trailingId was already settled there.
            spinner = new Spinner(context);
            spinner.Id = GenerateViewId();
            spinner.BackgroundTintList = new Android.Content.Res.ColorStateList(new int[][] { new int[] { } }, new int[] { Colour.C_888888.AndroidColor });
            var layoutParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.MatchParent);
            var trailingMargin = Tools.ConvertDpToPixel(5);
            var leadingMargin = Tools.ConvertDpToPixel(5);
            layoutParams.SetMargins(0, leadingMargin, trailingMargin, leadingMargin);
            layoutParams.AddRule(LayoutRules.AlignParentEnd);
            layoutParams.AddRule(LayoutRules.CenterVertical);
            spinner.LayoutParameters = layoutParams;
            AddView(spinner);

            // Spinner positions match dataList indexes one for one, and both the initial selection
            // and the selection handler depend on that.
            List<string> spinnerArray = dataList.Select(s => s.Value).ToList();
            var spinnerAdapter = new ArrayAdapter<string>(context, Resource.Layout.SimpleSpinnerDropDownItemPadding, spinnerArray);
            spinnerAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
            spinner.Adapter = spinnerAdapter;

            // Selects the first entry whose key equals value; with duplicate keys the first one
            // wins, and if no key matches the spinner keeps its default first position.
            for (var i=0; i<dataList.Count; i++)
            {
                if (dataList[i].Key == value)
                {
                    spinner.SetSelection(i);
                    break;
                }
            }

            spinner.ItemSelected += (s, e) =>
            {
                // The position is turned back into its key, so selectAction always receives a key
                // from dataList and never a label.
                var id = dataList[e.Position].Key;
                selectAction(id);
            };
        }

    }
}
