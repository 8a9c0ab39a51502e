/*
 * Shows an introduction screen for linking bank accounts through Plaid, building its whole view
 * tree in code inside the base activity's root layout. OnCreate picks the admin or the regular
 * layout from the session, then overlays a close icon in the top-right corner. Every exit path in
 * this class goes through Finish, which returns the GotoLinkBankPage flag to the caller as a
 * result extra so the caller can decide whether to open the bank-linking page next. The admin
 * layout also requests a notice text and a pricing text through callbacks that fill fields its
 * click handlers read later.
 */
using Android.App;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Views;
using Android.Widget;
using ObviLin.Droid.Common;
using SharedCode;

namespace ObviLin.Droid.Activities
{
    [Activity(Theme = "@style/AppTheme.IntroPlaid", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize, ScreenOrientation = ScreenOrientation.Portrait)]
    class IntroPlaidPage : CommonActivity
    {
        /// <summary>
        /// Set to true only by the continue button or by the go-to-transactions choice in the admin
        /// dialog; Finish sends it back under KEY_P1, and it stays false on every other exit.
        /// </summary>
        bool GotoLinkBankPage;
        /// <summary>
        /// Filled by the GetPlaidEnabledNotice callback; until it arrives, or if it is empty,
        /// tapping the enable button does nothing.
        /// </summary>
        string EnabledNotice;
        /// <summary>
        /// Filled by the GetPlaidPricing callback and shown when the pricing notice is tapped; an
        /// empty or unset value means the tap is ignored.
        /// </summary>
        string PlaidPricing;
        /// <summary>
        /// Created before either layout is built, because ShowIntroAdmin issues its fetches and the
        /// enable call through it.
        /// </summary>
        SharedCode.Controller.SystemController systemController;

        protected override void OnCreate(Android.OS.Bundle savedInstanceState)
        {

            base.OnCreate(savedInstanceState);

            systemController = new SharedCode.Controller.SystemController();

            // Admins see the enable-for-all-users layout; everyone else sees the plain continue
            // layout.
            if(Session.IsPlaidAdmin)
            {
                ShowIntroAdmin();
            }
            else
            {
                ShowIntro();
            }

            // Added after the layout so it sits above the full-screen scroll view in the root
            // RelativeLayout and stays reachable.
            ImageView imageClose = new ImageView(this);
            imageClose.SetImageResource(Resource.Drawable.close_ok);
            RelativeLayout.LayoutParams param2 = new RelativeLayout.LayoutParams(Dp30, Dp30);
            param2.AddRule(LayoutRules.AlignParentTop);
            param2.AddRule(LayoutRules.AlignParentEnd);
            param2.SetMargins(0, Dp40, Dp30, 0);
            imageClose.LayoutParameters = param2;
            imageClose.SetColorFilter(Colour.C_9A9A9A.AndroidColor);
            rootLayout.AddView(imageClose);
            imageClose.Click += (s, e) => {
                // Both answers close the page; only yes also sets Session.IntroPlaid. Neither sets
                // GotoLinkBankPage, so the caller receives false.
                Popup.Action(Resource.String.exitplaidlinkpage, new PopupAction[] {
                            Popup.AlertAction(Resource.String.no, () => Finish(), ActionStyle.Default),
                            Popup.AlertAction(Resource.String.yes, () => { Session.IntroPlaid = true; Finish();  }, ActionStyle.Default),
                });

            };
        }

        /// <summary>
        /// Every menu item is reported as handled, but only the home/up item closes the page.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == global::Android.Resource.Id.Home)
            {
                Finish();
            }
            return true;
        }

        /// <summary>
        /// Every Finish call in this class returns Result.Ok with the flag attached, so the result
        /// code itself never signals cancellation; the caller must read the extra.
        /// </summary>
        public override void Finish()
        {
            var intent = new Android.Content.Intent();
            intent.PutExtra(KEY_P1, GotoLinkBankPage);
            SetResult(Result.Ok, intent);
            base.Finish();
        }

        /// <summary>
        /// Builds the non-admin layout: a scroll view holding a vertical stack of image, heading,
        /// body text and a continue button.
        /// </summary>
        void ShowIntro()
        {
            ScrollView scrollView = new ScrollView(this);
            RelativeLayout.LayoutParams param0 = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            param0.AddRule(LayoutRules.AlignParentTop);
            param0.AddRule(LayoutRules.AlignParentBottom);
            scrollView.LayoutParameters = param0;
            LinearLayout linearLayoutContainer = new LinearLayout(this);
            param0 = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            linearLayoutContainer.LayoutParameters = param0;
            linearLayoutContainer.Orientation = Orientation.Vertical;
            scrollView.AddView(linearLayoutContainer);

            rootLayout.AddView(scrollView);

            ImageView image = new ImageView(this);
            // The picture is decoded from an app asset into a bitmap rather than loaded as a
            // drawable resource.
            var info = ApplicationContext.Assets.Open("plaidintro.jpg");
            Bitmap bitmap = BitmapFactory.DecodeStream(info);
            image.SetScaleType(ImageView.ScaleType.CenterCrop);
            image.SetImageBitmap(bitmap);
            // Height is 40% of the screen height, e.g. 800 px on a 2000 px tall screen, and
            // CenterCrop fills that box by cropping the picture's overflow.
            var param1 = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, (int)(Tools.ScreenHeightPixel * 0.4f));
            param1.TopMargin = Dp20;
            param1.Gravity = GravityFlags.Bottom | GravityFlags.CenterHorizontal;
            image.LayoutParameters = param1;

            linearLayoutContainer.AddView(image);

            // Each SpannableText call below passes this colour and one size twice, 22 for the
            // heading and 18 for the body.
            Android.Graphics.Color color = Colour.FromHex("#0A101B", 1).AndroidColor;

            TextView tv2 = new TextView(this);
            tv2.TextFormatted = Lang.SpannableText(Resource.String.plaidintro2, color, 22, color, 22, true);
            tv2.SetPadding(Dp20, Dp20, Dp20, Dp20);
            tv2.BreakStrategy = BreakStrategy.HighQuality;
            // Line spacing is a 1.2 multiplier with no fixed extra.
            tv2.SetLineSpacing(0, 1.2f);
            linearLayoutContainer.AddView(tv2);

            TextView tv3 = new TextView(this);
            tv3.TextFormatted = Lang.SpannableText(Resource.String.plaidintro3, color, 18, color, 18, true);
            tv3.SetLineSpacing(0, 1.2f);
            tv3.SetPadding(Dp20, 0, Dp20, 0);
            tv3.BreakStrategy = BreakStrategy.HighQuality;
            linearLayoutContainer.AddView(tv3);

            // The button gets its own RelativeLayout so it can keep a wrap-content width and be
            // centred horizontally inside the vertical stack.
            RelativeLayout relativeLayout = new RelativeLayout(this);
            linearLayoutContainer.AddView(relativeLayout);

            TextView btnContinue = new TextView(this);
            btnContinue.SetText(Resource.String.continuetobankselection);
            btnContinue.SetPadding(Dp25, Dp20, Dp25, Dp20);
            btnContinue.SetTextColor(Android.Graphics.Color.White);
            btnContinue.SetTextSize(Android.Util.ComplexUnitType.Dip, 20);
            btnContinue.Background = PTools.GetRippleBackground(Colour.C_14C84B.AndroidColor, Colour.C_14C84B.Lighten(0.6f).AndroidColor, 32);
            param0 = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            param0.AddRule(LayoutRules.CenterHorizontal);
            param0.SetMargins(0, Dp40, 0, Dp30);
            btnContinue.LayoutParameters = param0;
            relativeLayout.AddView(btnContinue);

            // Continuing marks the intro seen and asks the caller, through the flag Finish
            // returns, to open the bank-linking page.
            btnContinue.Click += (s, e) => {
                Session.IntroPlaid = true;
                GotoLinkBankPage = true;
                Finish();
            };

        }

        /// <summary>
        /// Builds the admin layout: a banner on a gradient, heading and body, a tappable pricing
        /// footnote and an enable-for-all-users button; it ends by requesting the two texts those
        /// taps need.
        /// </summary>
        void ShowIntroAdmin()
        {
            ScrollView scrollView = new ScrollView(this);
            RelativeLayout.LayoutParams param0 = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            param0.AddRule(LayoutRules.AlignParentTop);
            param0.AddRule(LayoutRules.AlignParentBottom);
            scrollView.LayoutParameters = param0;
            LinearLayout linearLayoutContainer = new LinearLayout(this);
            param0 = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            linearLayoutContainer.LayoutParameters = param0;
            linearLayoutContainer.Orientation = Orientation.Vertical;
            scrollView.AddView(linearLayoutContainer);

            rootLayout.AddView(scrollView);

            ImageView image = new ImageView(this);
            var info = ApplicationContext.Assets.Open("plaidintroadmin.png");
            Bitmap bitmap = BitmapFactory.DecodeStream(info);
            // FitCenter keeps the whole picture visible, so the gradient background shows around
            // it and through the 40dp top and 20dp bottom padding.
            image.SetScaleType(ImageView.ScaleType.FitCenter);
            image.SetImageBitmap(bitmap);

            // The gradient runs top to bottom between the two colours; the int casts give
            // GradientDrawable the packed ARGB values it takes.
            image.Background = new GradientDrawable(GradientDrawable.Orientation.TopBottom, new int[] { (int)Colour.C_13316D.AndroidColor, (int)Colour.C_60DFEA.AndroidColor });

            var param1 = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, (int)(Tools.ScreenHeightPixel * 0.4f));
            param1.Gravity = GravityFlags.CenterHorizontal;
            image.SetPadding(0, Dp40, 0, Dp20);
            image.LayoutParameters = param1;

            linearLayoutContainer.AddView(image);

            Android.Graphics.Color color = Colour.FromHex("#0A101B", 1).AndroidColor;

            TextView tv2 = new TextView(this);
            tv2.TextFormatted = Lang.SpannableText(Resource.String.plaidintroadmin1, color, 22, color, 22, true);
            tv2.SetPadding(Dp20, Dp20, Dp20, Dp20);
            tv2.BreakStrategy = BreakStrategy.HighQuality;
            tv2.SetLineSpacing(0, 1.2f);
            linearLayoutContainer.AddView(tv2);

            TextView tv3 = new TextView(this);
            tv3.TextFormatted = Lang.SpannableText(Resource.String.plaidintroadmin3, color, 18, color, 18, true);
            tv3.SetLineSpacing(0, 1.2f);
            tv3.SetPadding(Dp20, 0, Dp20, Dp20);
            tv3.BreakStrategy = BreakStrategy.HighQuality;
            linearLayoutContainer.AddView(tv3);

            TextView tv5 = new TextView(this);
            // The asterisk marks this as a footnote; tapping it shows the pricing text fetched at
            // the end of this method.
            tv5.Text = "* " + Lang.Text(Resource.String.planpricingnotice);
            tv5.SetTextSize(Android.Util.ComplexUnitType.Dip, 14);
            tv5.SetPadding(Dp20, 0, Dp20, Dp20);
            tv5.SetTextColor(Colour.C_666666.AndroidColor);
            linearLayoutContainer.AddView(tv5);

            tv5.Click += (s, e) => {
                if (!string.IsNullOrEmpty(PlaidPricing))
                    Popup.Alert(PlaidPricing);
            };

            // Container
            RelativeLayout relativeLayout = new RelativeLayout(this);
            // Bottom padding keeps the button 40dp clear of the end of the scroll content.
            relativeLayout.SetPadding(0, 0, 0, Dp40);
            linearLayoutContainer.AddView(relativeLayout);

            LinearLayout llBtn = new LinearLayout(this);
            llBtn.Id = View.GenerateViewId();
            param0 = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            param0.AddRule(LayoutRules.CenterHorizontal);
            llBtn.LayoutParameters = param0;
            llBtn.Orientation = Orientation.Horizontal;
            // Light fill with a cyan ripple as pressed feedback; the whole row, icon and text,
            // acts as one button.
            llBtn.Background = PTools.GetRippleBackground(Colour.C_FAFAFA.AndroidColor, Colour.C_60DFEA.AndroidColor, 32);
            relativeLayout.AddView(llBtn);

            ImageView imgIcon = new ImageView(this);
            // The icon slot is 60dp wide and as tall as the row, whose height comes from the
            // padded text beside it.
            var param2 = new LinearLayout.LayoutParams(Tools.ConvertDpToPixel(60), ViewGroup.LayoutParams.MatchParent);
            param2.Gravity = GravityFlags.CenterVertical;
            imgIcon.LayoutParameters = param2;
            var stream = ApplicationContext.Assets.Open("plaidintroadminbutton.png");
            Bitmap bitmapIcon = BitmapFactory.DecodeStream(stream);
            imgIcon.SetImageBitmap(bitmapIcon);
            imgIcon.SetScaleType(ImageView.ScaleType.FitCenter);
            llBtn.AddView(imgIcon);

            TextView tvCTA = new TextView(this);
            tvCTA.SetText(Resource.String.enabledforallusersbtn);
            tvCTA.SetPadding(Dp4, Dp20, Dp20, Dp20);
            tvCTA.SetTextColor(Android.Graphics.Color.Black);
            tvCTA.SetTextSize(Android.Util.ComplexUnitType.Dip, 20);
            param2 = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            tvCTA.LayoutParameters = param2;
            tvCTA.SetTypeface(Android.Graphics.Typeface.Default, TypefaceStyle.Bold);
            llBtn.AddView(tvCTA);

            // Tapping opens a confirmation dialog showing the fetched notice; confirming enables
            // the feature for all users only when the session user is a settings manager,
            // otherwise an alert says they are not.
            llBtn.Click += (s, e) => {
                if (!string.IsNullOrEmpty(EnabledNotice))
                    Popup.Action("", Resource.String.plaidenablednoticedialogtitle, EnabledNotice, 0, new PopupAction[] {
                        Popup.AlertAction(Resource.String.eanabledforalluserbtndialog, async () => {

                            if(Session.IsSettingsManager)
                            {
                                // Awaits the server change behind a loading indicator; when it
                                // returns false nothing further happens and the page stays open.
                                bool updated = await systemController.ChangePlaidEnabled(true, new Loading(this));

                                if(updated)
                                {
                                    // The intro is marked seen only after a successful change; the
                                    // follow-up alert then lets the admin go straight to the
                                    // bank-linking page (flag true) or just close (flag false).
                                    Session.IntroPlaid = true;

                                    Popup.Alert2(Resource.String.plaidenabledtransactionpageenabled,
                                            Popup.AlertAction(Resource.String.plaidgotransactionpagedialog, () => { GotoLinkBankPage = true; Finish(); }, ActionStyle.Default),
                                            Popup.AlertAction(Resource.String.bankintropagedialog, () => Finish(), ActionStyle.Default));

                                }
                            }
                            else
                            {
                                Popup.Alert(Resource.String.notsettingsmanager);
                            }

                        }, ActionStyle.Default ),
                });

            };

            // Both requests start only after the views exist and report through callbacks; each
            // writes only its own field, so the order in which they complete doesn't matter.
            systemController.GetPlaidEnabledNotice(s => {

                EnabledNotice = s;

            });

            systemController.GetPlaidPricing(s => {

                PlaidPricing = s;

            });

        }

    }
}
