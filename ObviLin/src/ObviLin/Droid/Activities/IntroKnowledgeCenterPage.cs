/*
 * Shows a one-screen intro for the knowledge center: a scrolling column with a picture in the
 * user's language, a close button and a don't-show-again toggle. OnCreate runs the base setup
 * before ShowIntro, which builds all views in code and adds them to the inherited rootLayout. The
 * toggle flips Session.IntroKnowledgeCenter itself, so the setting is kept in the shared session
 * and nothing is returned to the caller.
 */
using System;

using Android.App;
using Android.Content.PM;
using Android.Widget;
using Android.OS;
using Android.Views;
using Android.Graphics.Drawables;
using Android.Graphics;

using SharedCode;
using ObviLin.Droid.Controls;
using Bumptech.Glide;
using ObviLin.Droid.Common;
using static ObviLin.Droid.CommonActivity;
using Android.Content;
using Android.Content.Res;

namespace ObviLin.Droid.Activities
{
    /// <summary>
    /// Handling orientation and screen size changes here keeps the activity alive across them, so
    /// ShowIntro does not run twice; portrait is fixed.
    /// </summary>
    [Activity(ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize, ScreenOrientation = ScreenOrientation.Portrait)]
    class IntroKnowledgeCenterPage : CommonActivity
    {
        protected override void OnCreate(Bundle? savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            ShowIntro();
        }

        /// <summary>
        /// Only the Home button closes the page, yet every item is reported as handled by returning
        /// true.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Android.Resource.Id.Home) {
                Finish();
            }

            return true;
        }

        void ShowIntro()
        {
            var scroll = new ScrollView(this);
            var scrollParams = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.MatchParent);
            // Top and bottom rules stretch the scroll view to the parent's full height, so the
            // picture and buttons scroll inside it.
            scrollParams.AddRule(LayoutRules.AlignParentTop);
            scrollParams.AddRule(LayoutRules.AlignParentBottom);
            scroll.LayoutParameters = scrollParams;
            var root = new LinearLayout(this) {
                LayoutParameters = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.WrapContent),
                Orientation = Android.Widget.Orientation.Vertical
            };
            scroll.AddView(root);
            rootLayout.AddView(scroll);

            var imageView = new ImageView(this);
            // The picture is kc_ plus the lowercased language id plus .png, falling back to the
            // device language when the session value is null or blank: "DE" gives kc_de.png. A
            // missing asset makes Open throw.
            var stream = ApplicationContext.Assets.Open("kc_" + (String.IsNullOrWhiteSpace(Session.LanguageID) ? Lang.GetDeviceLanguageID() : Session.LanguageID).ToLower() + ".png");
            var intro = BitmapFactory.DecodeStream(stream);
            imageView.SetScaleType(ImageView.ScaleType.FitStart);
            imageView.SetImageBitmap(intro);
            imageView.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
            root.AddView(imageView);

            Glide.With(Android.App.Application.Context).Load(intro).Into(imageView);

            var btnGotIt = new TextView(this);
            btnGotIt.SetText(Resource.String.got_it);
            btnGotIt.SetPadding(Dp30, Dp15, Dp30, Dp15);
            btnGotIt.SetTextColor(Colour.C_3D434C.AndroidColor);
            btnGotIt.SetTextSize(Android.Util.ComplexUnitType.Dip, 18);
            btnGotIt.Background = PTools.GetRippleBackground(Colour.C_DDDDDD.AndroidColor, Colour.C_DDDDDD.Lighten(0.6f).AndroidColor, 8);
            var btnGotItParams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.WrapContent);
            btnGotItParams.SetMargins(0, Dp20, 0, Dp20);
            btnGotItParams.Gravity = GravityFlags.CenterHorizontal;
            btnGotIt.LayoutParameters = btnGotItParams;
            root.AddView(btnGotIt);

            var fDontShowParams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.WrapContent);
            fDontShowParams.Gravity = GravityFlags.CenterHorizontal;
            var fDontShow = new RelativeLayout(this)
            {
                LayoutParameters = fDontShowParams
            };

            root.AddView(fDontShow);

            var btnDontShowIcon = new ImageView(this) { Id = View.GenerateViewId() };
            btnDontShowIcon.SetImageResource(Resource.Drawable.checkbox_unchecked);
            // The icon box is 24 dp square, converted to pixels for the current screen density.
            var trackSize = SharedCode.Tools.ConvertDpToPixel(24);
            var iconParams = new RelativeLayout.LayoutParams(trackSize, trackSize);
            iconParams.AddRule(LayoutRules.AlignParentStart);
            btnDontShowIcon.LayoutParameters = iconParams;
            // The empty state set matches any state, so the gray tint never changes with pressing
            // or focus.
            btnDontShowIcon.ImageTintList = new ColorStateList(new int[][] { new int[] { } },
                                                    new int[] { Colour.C_9A9A9A.AndroidColor });
            fDontShow.AddView(btnDontShowIcon);

            var btnDontShowText = new TextView(this);
            btnDontShowText.SetTextSize(Android.Util.ComplexUnitType.Dip, 16f);
            btnDontShowText.SetText(Resource.String.dont_show_me_this_again);
            btnDontShowText.SetTextColor(Colour.C_9A9A9A.AndroidColor);
            btnDontShowText.SetLines(1);
            btnDontShowText.SetPadding(Dp10, 0, 0, 0);
            var textParams = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.WrapContent, RelativeLayout.LayoutParams.WrapContent);
            // The text is placed after the icon by its generated id, so the icon must be added
            // with that id first.
            textParams.AddRule(LayoutRules.EndOf, btnDontShowIcon.Id);
            btnDontShowText.LayoutParameters = textParams;
            fDontShow.AddView(btnDontShowText);

            // A tap inverts the session flag and then shows the checked or unchecked picture to
            // match the new value; the box always opens unchecked.
            fDontShow.Click += (s, e) => {
                SharedCode.Session.IntroKnowledgeCenter = !SharedCode.Session.IntroKnowledgeCenter;
                btnDontShowIcon.SetImageResource(SharedCode.Session.IntroKnowledgeCenter ?
                    Resource.Drawable.checkbox_checked : Resource.Drawable.checkbox_unchecked);
            };

            btnGotIt.Click += (s, e) => { Finish(); };

            // Tapping the picture opens the support site in an outside viewer through
            // PTools.OpenURL.
            imageView.Click += (s, e) => {
                PTools.OpenURL(this, "https://support.example");
            };
        }

    }
}
