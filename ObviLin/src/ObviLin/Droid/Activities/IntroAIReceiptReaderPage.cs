/*
 * Shows a one-screen intro for the receipt reader: a scrolling column with a picture in the user's
 * language, a close button and a don't-show-again toggle. OnCreate runs the base setup first and
 * then ShowIntro, which builds every view in code and adds them to the inherited rootLayout. The
 * toggle writes Session.IntroAIReceiptReader directly, so the choice is kept in the shared session
 * rather than in this activity.
 */
using System;

using Android.App;
using Android.Content.PM;
using Android.Widget;
using Android.OS;
using Android.Views;
using Android.Graphics.Drawables;
using Android.Graphics;


using Android.Runtime;
using AndroidX.Core.Content;
using AndroidX.AppCompat.App;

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
    /// Declaring orientation and screen size changes as handled stops Android from recreating the
    /// activity, so the views built in ShowIntro are not built again; the screen is also locked to
    /// portrait.
    /// </summary>
    [Activity(ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize, ScreenOrientation = ScreenOrientation.Portrait)]
    class IntroAIReceiptReaderPage : CommonActivity
    {
        protected override void OnCreate(Bundle? savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            ShowIntro();
        }

        /// <summary>
        /// Closes only for the action bar Home button, but returns true for every item, so no
        /// selection is passed on as unhandled.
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
            // Pinning the scroll view to both the top and the bottom of the parent makes it span
            // the full height, so a tall picture scrolls within the screen.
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
            // The asset name takes the session language, or the device language when that is null,
            // empty or whitespace, and lowercases it: a LanguageID of "FR" opens mlrr_fr.png. Open
            // throws when no asset has that name.
            var stream = ApplicationContext.Assets.Open("mlrr_" + (String.IsNullOrWhiteSpace(Session.LanguageID) ? Lang.GetDeviceLanguageID() : Session.LanguageID).ToLower() + ".png");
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
            // Converting 24 dp to pixels gives a square icon box that scales with screen density.
            var trackSize = SharedCode.Tools.ConvertDpToPixel(24);
            var iconParams = new RelativeLayout.LayoutParams(trackSize, trackSize);
            iconParams.AddRule(LayoutRules.AlignParentStart);
            btnDontShowIcon.LayoutParameters = iconParams;
            // A single empty state set matches every view state, so the gray tint applies whether
            // the icon is pressed, focused or idle.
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
            // EndOf refers to the icon by id, which is why the icon gets a generated id; the text
            // then sits after the icon on the reading side.
            textParams.AddRule(LayoutRules.EndOf, btnDontShowIcon.Id);
            btnDontShowText.LayoutParameters = textParams;
            fDontShow.AddView(btnDontShowText);

            // Each tap flips the session flag and then picks the checkbox picture from the new
            // value; the box starts unchecked each time the page opens.
            fDontShow.Click += (s, e) => {
                SharedCode.Session.IntroAIReceiptReader = !SharedCode.Session.IntroAIReceiptReader;
                btnDontShowIcon.SetImageResource(SharedCode.Session.IntroAIReceiptReader ?
                    Resource.Drawable.checkbox_checked : Resource.Drawable.checkbox_unchecked);
            };

            btnGotIt.Click += (s, e) => { Finish(); };

            // Tapping the picture opens an external video through PTools.OpenURL.
            imageView.Click += (s, e) => {
                PTools.OpenURL(this, "https://media.example/receipt-reader-intro.mp4");
            };
        }

    }
}
