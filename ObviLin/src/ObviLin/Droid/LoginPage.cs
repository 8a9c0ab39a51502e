/*
 * Builds a login screen entirely in code over a scaled background image and takes the user through
 * two steps. In the first step the user enters an email, and Next asks the server which
 * authentication method that account uses. The second step is either a password form or an SSO
 * choice; the SSO choice launches SsoPage for a result, which OnActivityResult turns into an
 * OpenID or SAML login. On every resume, OnResume decides whether to skip the form (impersonation,
 * the bypass flag, a stored password or a recent token) or to show it. The ShowPage methods switch
 * between steps by toggling visibility on one shared set of views. Every successful login path
 * ends in GotoMainPage.
 */
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Text.Style;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.Core.App;
using ObviLin.Droid.Activities;
using ObviLin.Droid.Common;
using ObviLin.Droid.Controls;
using Newtonsoft.Json;
using SharedCode;
using SharedCode.Controller;
using SharedCode.Entity;
using System;
using System.Timers;
using Xamarin.Essentials;

namespace ObviLin.Droid
{
    /// <summary>
    /// Portrait only, and listing ScreenSize and Orientation in ConfigurationChanges means the
    /// activity handles those changes itself instead of being recreated. That keeps the code-built
    /// views and fields intact. The intent filter lets verified https links to the listed hosts and
    /// path pattern open this activity.
    /// </summary>
    [Activity(Label = "", Theme = "@style/AppTheme.Fullscreen", ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = (ConfigChanges.ScreenSize | ConfigChanges.Orientation), Exported = true)]
    [IntentFilter(
        new[] { Intent.ActionView },
        Categories = new[] { Intent.CategoryBrowsable, Intent.CategoryDefault },
        DataScheme = "https",
        DataHosts = new[] { "app.obvilin.com", "office.obvilin.com" },
        DataPathPatterns = new[] { "/app/usersonly/expense_manager/expense_manager.aspx*" },
        AutoVerify = true
    )]
    internal class LoginPage : CommonActivity
    {
        private EditText txtEmail;
        private EditText txtPassword;
        private ProgressBar loadingFullscreen;
        private LinearLayout lgView, btnBack, btnSSOView, lgViewSub;
        private RelativeLayout btnNext, btnLogin, btnPassword;
        private TextView btnForgotPassword, btnNextText, txtSubtitle;
        private ImageView imgLogo, imgPoweredBy;
        private UserController userController;
        private ExpenseController expenseController;
        private NotifierController notifierController;
        private SystemController systemController;
        // Static, so the value is shared across all LoginPage instances. Next sets it from the
        // email box, and OnActivityResult reads it back for the OpenID login after SsoPage
        // returns.
        public static string UserEmail;
        // Holds the result of the last GetAuthenticationInfo call. GotoAuthenticationURL
        // serializes it for SsoPage, and the failure path of the OpenID login reads its
        // AllowPasswordFallback. It stays null until Next or the stored-password branch of
        // OnResume has received a reply.
        private SsoEntity sso;
        private CautionLabel lblSeverStatus;
        // Android calls OnActivityResult before OnResume. This flag lets the OnResume that follows
        // an SSO result skip its whole login ladder once, so it neither shows the form nor starts
        // a second login while the SSO login is running.
        private bool returnFromSsoPage = false;

        // Only builds the view tree and wires the handlers. lgViewSub starts Invisible, and it is
        // OnResume that either reveals it or logs in directly.
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            userController= new UserController();
            expenseController = new ExpenseController();
            notifierController = new NotifierController();
            systemController = new SystemController();

            // Plain grey backdrop, seen until the background bitmap arrives and kept if it never
            // decodes.
            rootLayout.SetBackgroundColor(Colour.C_9A9A9A.AndroidColor);

            // 添加背景图片
            var bgImageView = new ImageView(this);
            // Added to rootLayout before every other child, so it is drawn beneath them.
            rootLayout.AddView(bgImageView);
            try
            {
                // The callback supplies a file path and a position code. All view work is posted
                // to bgImageView so it runs on the UI thread, whichever thread invokes the
                // callback.
                systemController.GetLoginBackground((path, position) => {
                    var bitmap = BitmapFactory.DecodeFile(path);
                    // A null bitmap (missing or unreadable file) leaves the grey backdrop in
                    // place.
                    if (bitmap != null)
                    {
                        bgImageView.Post(() =>
                        {
                            try
                            {
                                //handle status bar and navigation bar
                                int statusBarHeight = 0;
                                // The system dimen lookup returns 0 when the resource is absent,
                                // so that bar then adds no height.
                                int resourceId = Resources.GetIdentifier("status_bar_height", "dimen", "android");
                                if (resourceId > 0)
                                {
                                    statusBarHeight = Resources.GetDimensionPixelSize(resourceId);
                                }
                                int navBarHeight = 0;
                                resourceId = Resources.GetIdentifier("navigation_bar_height", "dimen", "android");
                                if (resourceId > 0)
                                {
                                    navBarHeight = Resources.GetDimensionPixelSize(resourceId);
                                }
                                // The image height is the screen height plus both bar heights, so
                                // the image also covers the area behind the system bars.
                                int realHeight = (int)Tools.ScreenHeightPixel + statusBarHeight + navBarHeight;

                                // Scales the image to realHeight while keeping its aspect ratio.
                                // Example: a 3000x2400 bitmap with realHeight 2000 gives scale 1.2
                                // and newWidth 2500. On a 1080 px wide screen, remaining is 1420
                                // px of overflow. If the image is narrower than the screen,
                                // remaining is negative.
                                float scale = (float)bitmap.Height / realHeight;
                                int newWidth = (int)Math.Ceiling(bitmap.Width / scale);
                                int remaining = newWidth - (int)Tools.ScreenWidthPixel;
                                var bgParams = new RelativeLayout.LayoutParams(newWidth, realHeight);
                                // "l" pins the left edge and pushes the overflow off the right
                                // side through a negative right margin. "r" does the reverse. Any
                                // other value, including null or empty, splits the overflow: -710
                                // on each side in the example. Integer division drops one pixel
                                // when remaining is odd.
                                if (!String.IsNullOrEmpty(position) && position=="l")
                                {
                                    bgParams.SetMargins(0, 0, -remaining, 0);
                                }
                                else if (!String.IsNullOrEmpty(position) && position == "r")
                                {
                                    bgParams.SetMargins(-remaining, 0, 0, 0);
                                }
                                else
                                {
                                    bgParams.SetMargins(-remaining / 2, 0, -remaining / 2, 0);
                                }

                                bgImageView.LayoutParameters = bgParams;
                                bgImageView.SetImageBitmap(bitmap);

                                // A slow 1.5x zoom over six seconds, around the view's default
                                // pivot.
                                bgImageView.Animate().ScaleY(1.5f).ScaleX(1.5f).SetDuration(6000).Start();
                            }
                            catch (Exception e)
                            {
                                // Failures while sizing the image are only logged, so the login
                                // form keeps working without a background.
                                DbController.AddError(e);
                            }
                        });
                    }
                });
            }
            catch (Exception e)
            {
                // This catch only covers exceptions thrown while calling GetLoginBackground
                // itself. Work inside the posted runnable is covered by the inner catch.
                DbController.AddError(e);
            }


            /* Login Form */
            lgView = new LinearLayout(this)
            {
                Id = View.GenerateViewId(),
                LayoutParameters = new RelativeLayout.LayoutParams(Tools.ConvertDpToPixel(Math.Min(Tools.ScreenWidth * 0.9f, 380)), ViewGroup.LayoutParams.WrapContent)
                {
                    // The card is 90% of the screen width, capped at 380 dp, then converted to
                    // pixels. Example: a 400 dp wide screen gives 360 dp; a 500 dp screen gives
                    // 380 dp.
                    AddRules = new LayoutRules[] { LayoutRules.CenterInParent },
                },
                Orientation = Orientation.Vertical,
                Background = PTools.GetRoundCornerBackground(Colour.Black.Alpha(0.8f).AndroidColor, 4),
            };
            // There is no bottom padding because the buttons' bottom margins provide the gap under
            // the last control.
            lgView.SetPadding(Dp24, Dp20, Dp24, 0);
            rootLayout.AddView(lgView);

            imgLogo = new ImageView(this)
            {
                Id = View.GenerateViewId(),
                LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent)
                {
                },
            };
            imgLogo.SetScaleType(ImageView.ScaleType.CenterInside);
            // This is the default logo; OnResume swaps in the white-label logo when one is
            // configured.
            imgLogo.SetImageResource(Resource.Drawable.white_logo);
            lgView.AddView(imgLogo);

            // The negative top margin pulls the subtitle up so it overlaps the lower part of the
            // logo image. It is right-aligned under the logo.
            txtSubtitle = new TextView(this)
            {
                Id = View.GenerateViewId(),
                LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent)
                {
                    LeftMargin = 0,
                    TopMargin = -Dp40,
                    RightMargin = 0,
                    BottomMargin = Dp15
                },
            };
            txtSubtitle.SetTextColor(Android.Graphics.Color.White);
            txtSubtitle.SetTextSize(ComplexUnitType.Sp, 16);
            txtSubtitle.SetSingleLine(true);
            txtSubtitle.SetText(Resource.String.login_txtSubtitle);
            txtSubtitle.TextAlignment = TextAlignment.ViewEnd;
            lgView.AddView(txtSubtitle);

            // sub view
            lgViewSub = new LinearLayout(this)
            {
                Id = View.GenerateViewId(),
                LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent),
                Orientation = Orientation.Vertical,
                Visibility = ViewStates.Invisible,
            };
            // Holds every input and button. Invisible, unlike Gone, keeps its space, so the card
            // has its final size before OnResume reveals the form.
            lgView.AddView(lgViewSub);

            txtEmail = new EditText(this)
            {
                Id = View.GenerateViewId(),
                LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, Dp40)
                {
                    LeftMargin = 0,
                    TopMargin = Tools.ConvertDpToPixel(45),
                    RightMargin = 0,
                    BottomMargin = 0
                }
            };
            txtEmail.SetTextColor(Colour.C_2B2B2B.AndroidColor);
            txtEmail.SetTextSize(ComplexUnitType.Sp, 16);
            txtEmail.SetSingleLine(true);
            txtEmail.SetPadding(Dp8, 0, Dp8, 0);
            txtEmail.SetHint(Resource.String.login_txtEmailHint);
            txtEmail.SetHintTextColor(Colour.C_AAAAAA.AndroidColor);
            txtEmail.Background = PTools.GetRoundCornerBackground(Color.White, Colour.C_DDDDDD.AndroidColor, 4);
            // Only the raw input type is set; this requests an email-style keyboard for the field.
            txtEmail.SetRawInputType(InputTypes.TextVariationEmailAddress);
            lgViewSub.AddView(txtEmail);

            txtPassword = new EditText(this)
            {
                Id = View.GenerateViewId(),
                LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, Dp40)
                {
                    LeftMargin = 0,
                    TopMargin = Dp15,
                    RightMargin = 0,
                    BottomMargin = 0
                }
            };
            txtPassword.SetTextColor(Colour.C_2B2B2B.AndroidColor);
            txtPassword.SetTextSize(ComplexUnitType.Sp, 16);
            txtPassword.SetSingleLine(true);
            txtPassword.SetPadding(Dp8, 0, Dp8, 0);
            txtPassword.SetHint(Resource.String.login_txtPasswordHint);
            txtPassword.SetHintTextColor(Colour.C_AAAAAA.AndroidColor);
            txtPassword.Background = PTools.GetRoundCornerBackground(Color.White, Colour.C_DDDDDD.AndroidColor, 4);
            txtPassword.TransformationMethod = Android.Text.Method.PasswordTransformationMethod.Instance;
            // Hidden until ShowPagePassword. Session.UserPass is still loaded into it later.
            txtPassword.Visibility = ViewStates.Gone;
            lgViewSub.AddView(txtPassword);

            btnForgotPassword = new TextView(this)
            {
                Id = View.GenerateViewId(),
                LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.WrapContent)
                {
                    TopMargin = Dp6,
                    Gravity = GravityFlags.End
                },
            };
            btnForgotPassword.SetTextSize(ComplexUnitType.Sp, 16);
            btnForgotPassword.SetText(Resource.String.login_btnForgotPassword);
            btnForgotPassword.SetTextColor(Android.Graphics.Color.White);
            btnForgotPassword.Visibility = ViewStates.Gone;
            lgViewSub.AddView(btnForgotPassword);
            // Uses whatever is in the email box. That field is disabled in the password step, so
            // it still holds the address that Next checked.
            btnForgotPassword.Click += (s, e) => {
                btnForgotPassword.Clickable = false;
                userController.ForgotPassword(txtEmail.Text, new Loading(this));
                btnForgotPassword.Clickable = true;
            };

            // btn next
            btnNext = new RelativeLayout(this)
            {
                Id = View.GenerateViewId(),
                LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, Dp40)
                {
                    LeftMargin = 0,
                    TopMargin = Dp30,
                    RightMargin = 0,
                    BottomMargin = Dp20
                },
                Background = PTools.GetRippleBackground(Colour.C_5CBDFF.AndroidColor, Colour.C_EEEEEE.AndroidColor,4),
            };
            // Child 0 is btnNextText. The click handler adds a spinner as child 1 and its
            // callbacks remove index 1, so nothing else should be added to this layout.
            lgViewSub.AddView(btnNext);

            btnNextText = new TextView(this)
            {
                Id = View.GenerateViewId(),
                LayoutParameters = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.WrapContent, RelativeLayout.LayoutParams.WrapContent)
                {
                    AddRules = new LayoutRules[] { LayoutRules.CenterInParent }
                },
                TextAlignment = TextAlignment.Center,
            };
            btnNextText.SetTextColor(Android.Graphics.Color.White);
            btnNextText.SetTextSize(ComplexUnitType.Sp, 16);
            btnNextText.SetText(Resource.String.login_btnNext);
            btnNext.AddView(btnNextText);

            // btn login
            btnLogin = new RelativeLayout(this)
            {
                Id = View.GenerateViewId(),
                LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, Dp40)
                {
                    LeftMargin = 0,
                    TopMargin = Dp30,
                    RightMargin = 0,
                    BottomMargin = Dp20
                },
                Background = PTools.GetRippleBackground(Colour.C_5CBDFF.AndroidColor, Colour.C_EEEEEE.AndroidColor,4),
                Visibility = ViewStates.Gone,
            };
            // Hidden until the password step. It follows the same rule: the label is child 0 and
            // the spinner is added as child 1.
            lgViewSub.AddView(btnLogin);

            var btnLoginText = new TextView(this)
            {
                Id = View.GenerateViewId(),
                LayoutParameters = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.WrapContent, RelativeLayout.LayoutParams.WrapContent)
                {
                    AddRules = new LayoutRules[] { LayoutRules.CenterInParent }
                },
                TextAlignment = TextAlignment.Center,
            };
            btnLoginText.SetTextColor(Android.Graphics.Color.White);
            btnLoginText.SetTextSize(ComplexUnitType.Sp, 16);
            btnLoginText.SetText(Resource.String.login_btnLogin);
            btnLogin.AddView(btnLoginText);

            // SSO view
            btnSSOView = new LinearLayout(this)
            {
                Id = View.GenerateViewId(),
                LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent),
                Visibility = ViewStates.Gone,
            };
            // A horizontal row holding Continue and the optional password-fallback button.
            lgViewSub.AddView(btnSSOView);

            // btn  continue
            var btnContinue = new RelativeLayout(this)
            {
                Id = View.GenerateViewId(),
                LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent, Dp40)
                {
                    Weight = 1,
                    LeftMargin = 0,
                    TopMargin = Dp30,
                    RightMargin = 0,
                    BottomMargin = Dp20
                },
                Background = PTools.GetRippleBackground(Colour.C_5CBDFF.AndroidColor, Colour.C_EEEEEE.AndroidColor,4),
            };
            // Weight 1 lets Continue fill whatever width btnPassword leaves. When btnPassword is
            // Gone, Continue spans the whole row.
            btnSSOView.AddView(btnContinue);

            var btnContinueText = new TextView(this)
            {
                Id = View.GenerateViewId(),
                LayoutParameters = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.WrapContent, RelativeLayout.LayoutParams.WrapContent)
                {
                    AddRules = new LayoutRules[] { LayoutRules.CenterInParent }
                },
                TextAlignment = TextAlignment.Center,
            };
            btnContinueText.SetTextColor(Android.Graphics.Color.White);
            btnContinueText.SetTextSize(ComplexUnitType.Sp, 16);
            btnContinueText.SetText(Resource.String.login_btnContinue);
            btnContinue.AddView(btnContinueText);

            // btn password
            btnPassword = new RelativeLayout(this)
            {
                Id = View.GenerateViewId(),
                LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent, Dp40)
                {
                    LeftMargin = Dp15,
                    TopMargin = Dp30,
                    RightMargin = 0,
                    BottomMargin = Dp20
                },
                Background = PTools.GetRippleBackground(Colour.C_888888.AndroidColor, Colour.C_EEEEEE.AndroidColor,4),
                Visibility = ViewStates.Gone
            };
            // Shown only when the account allows password fallback; see ShowPageSSO.
            btnPassword.SetPadding(Dp15, 0, Dp15, 0);
            btnSSOView.AddView(btnPassword);

            var btnPasswordText = new TextView(this)
            {
                Id = View.GenerateViewId(),
                LayoutParameters = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.WrapContent, RelativeLayout.LayoutParams.WrapContent)
                {
                    AddRules = new LayoutRules[] { LayoutRules.CenterInParent }
                },
                TextAlignment = TextAlignment.Center,
            };
            btnPasswordText.SetTextColor(Android.Graphics.Color.White);
            btnPasswordText.SetTextSize(ComplexUnitType.Sp, 16);
            btnPasswordText.SetText(Resource.String.login_btnPassword);
            btnPassword.AddView(btnPasswordText);

            btnBack = new LinearLayout(this)
            {
                Id = View.GenerateViewId(),
                LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.WrapContent)
                {
                    BottomMargin = Dp20,
                    TopMargin = Dp10,
                },
                Visibility = ViewStates.Gone,
            };
            btnBack.SetPadding(0,Dp10,Dp10,Dp10);
            // The back link returns to the email step and is shown in both the SSO step and the
            // password step.
            lgViewSub.AddView(btnBack);
            var imgBack = new ImageView(this)
            {
                Id = View.GenerateViewId(),
                LayoutParameters = new LinearLayout.LayoutParams(Dp28, Dp28)
                {
                    Gravity = GravityFlags.CenterVertical
                },
            };
            imgBack.SetImageResource(Resource.Drawable.ic_arrow_left);
            btnBack.AddView(imgBack);

            var btnBackText = new TextView(this)
            {
                Id = View.GenerateViewId(),
                LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.WrapContent)
                {
                    Gravity = GravityFlags.CenterVertical
                },
            };
            btnBackText.SetText(Resource.String.login_btnBack);
            btnBackText.SetTextColor(Android.Graphics.Color.White);
            btnBackText.SetTextSize(ComplexUnitType.Sp, 16);
            btnBack.AddView(btnBackText);

            imgPoweredBy = new ImageView(this)
            {
                Id = View.GenerateViewId(),
                LayoutParameters = new RelativeLayout.LayoutParams(Tools.ConvertDpToPixel(Math.Min(Tools.ScreenWidth * 0.4f, 300)), RelativeLayout.LayoutParams.WrapContent)
                {
                    // Pinned to the bottom centre, at 40% of the screen width capped at 300 dp.
                    // OnResume makes it visible only for white-label logins.
                    AddRules = new LayoutRules[] { LayoutRules.AlignParentBottom, LayoutRules.CenterHorizontal },
                },
            };
            imgPoweredBy.SetScaleType(ImageView.ScaleType.CenterInside);
            imgPoweredBy.SetImageResource(Resource.Drawable.poweredbyobvilin);
            imgPoweredBy.SetPadding(0, 0, 0, Dp6);
            imgPoweredBy.Visibility = ViewStates.Invisible;
            rootLayout.AddView(imgPoweredBy);

            loadingFullscreen = new ProgressBar(this)
            {
                Id = View.GenerateViewId(),
            };
            // A ProgressBar is visible by default, so this spinner shows from the start.
            // ShowPageInit and the failure paths hide it. OnResume later recentres it below the
            // logo.
            rootLayout.AddView(loadingFullscreen);

            // The saved credentials are set before the TextChanged handlers are attached below, so
            // these assignments do not run CheckBtnNext or CheckBtnLogin.
            txtEmail.SetText(Session.UserEmail, TextView.BufferType.Editable);
            txtPassword.SetText(Session.UserPass, TextView.BufferType.Editable);

            /* event binding */
            btnBack.Click += (s, e) =>
            {
                ShowPageInit();
            };
            txtEmail.TextChanged += (s, e) =>
            {
                // Next is enabled and tinted blue only while the text is a valid email.
                CheckBtnNext();
            };
            txtPassword.TextChanged += (s, e) =>
            {
                CheckBtnLogin();
            };
            btnNext.Click += (s, e) =>
            {
                // Disables the button and swaps its label for a spinner (child 1) until one of the
                // two callbacks restores it.
                btnNext.Enabled = false;
                btnNextText.Visibility = ViewStates.Gone;
                btnNext.AddView(NewLoading(lgViewSub.Context));
                
                // Kept in the static field so OnActivityResult can pass it to the OpenID login.
                UserEmail = txtEmail.Text;
                userController.GetAuthenticationInfo(UserEmail, (ssoReturn) =>
                {
                    sso = ssoReturn;
                    // The method is saved in Session. On a later launch, OnResume compares it with
                    // a fresh lookup before it reuses a stored password.
                    Session.AuthenticationMethod = sso.AuthenticationMethod;
                    // OpenID and SAML go to the SSO step. Without password fallback, SsoPage opens
                    // at once; with it, the user chooses between Continue and Password.
                    if (sso.AuthenticationMethod == "OpenID" || sso.AuthenticationMethod == "SAML")
                    {
                        ShowPageSSO(sso.AllowPasswordFallback);
                        if (!sso.AllowPasswordFallback)
                        {
                            GotoAuthenticationURL();
                        }
                    }
                    else
                    {
                        // Every other method string, including an empty one, goes to the password
                        // step.
                        ShowPagePassword();
                    }
                    // Assumes the spinner added above is still child 1; both callbacks remove it
                    // exactly once.
                    btnNext.RemoveViewAt(1);
                    btnNextText.Visibility = ViewStates.Visible;
                    btnNext.Enabled = true;
                }, (title, msg) =>
                {
                    // Only the message is shown; the title is ignored here.
                    Popup.Alert(msg);
                    btnNext.RemoveViewAt(1);
                    btnNextText.Visibility = ViewStates.Visible;
                    btnNext.Enabled = true;
                });
                
            };
            btnContinue.Click += (s, e) =>
            {
                // Launches SsoPage with the sso captured by the last Next.
                GotoAuthenticationURL();
            };
            btnPassword.Click += (s, e) =>
            {
                ShowPagePassword();
            };
            btnLogin.Click += (s, e) =>
            {
                // The click does nothing unless both fields have text. CheckBtnLogin also disables
                // the button while the password is empty.
                if ((!String.IsNullOrEmpty(txtEmail.Text)) && (!String.IsNullOrEmpty(txtPassword.Text)))
                {
                    btnLogin.Enabled = false;
                    // The label is cleared rather than hidden. The failure callback restores it
                    // from resources.
                    btnLoginText.Text = "";
                    btnLogin.AddView(NewLoading(lgView.Context));
                    userController.UserLogin(txtEmail.Text, txtPassword.Text, (r) => {
                        // On success the spinner stays. GotoMainPage removes it after MainPage has
                        // been started.
                        GotoMainPage();
                    }, (title, msg) =>
                    {
                        btnLogin.RemoveViewAt(1);
                        Popup.Alert(msg);
                        btnLoginText.Text = Lang.Text(Resource.String.login_btnLogin);
                        btnLogin.Enabled = true;
                    });
                }
            };

            lblSeverStatus = new CautionLabel(this, null)
            {
                Id = View.GenerateViewId(),
                LayoutParameters = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.WrapContent)
                {
                    AddRules = new LayoutRules[] { LayoutRules.AlignParentTop },
                },
                Background = PTools.GetRoundCornerBackground(Colour.C_FEDB72.AndroidColor, 4),
            };
            // Side margins are 5% of the screen width each, for example 20 dp on a 400 dp wide
            // screen. The label sits 40 dp below the top. CheckStatus decides whether it is shown.
            var screenMargin = Tools.ConvertDpToPixel(Tools.ScreenWidth * 0.05f);
            ((ViewGroup.MarginLayoutParams)lblSeverStatus.LayoutParameters).SetMargins(screenMargin, Dp40, screenMargin, 0);
            rootLayout.AddView(lblSeverStatus);
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            // Only successful results from SsoPage that carry data are handled. Anything else
            // falls through to the base call.
            if (requestCode == REQUEST_SsoPage && resultCode == Result.Ok && data!=null)
            {
                // Set even when no update is requested, so the next OnResume is skipped in that
                // case as well.
                returnFromSsoPage = true;
                var needUpdate = data.GetBooleanExtra(KEY_NeedUpdateParent, false);
                if (needUpdate)
                {
                    // A token in KEY_P1 selects the OpenID login. Otherwise a serialized entity in
                    // KEY_SSO selects SAML. The token wins when both are present.
                    var openIdToken = data.GetStringExtra(KEY_P1);
                    // A missing extra becomes an empty string, which Json.NET deserializes to
                    // null, so the SAML branch is skipped.
                    var tempSSO= JsonConvert.DeserializeObject<SsoEntity>(data.GetStringExtra(KEY_SSO) ?? "");
                    if (!string.IsNullOrWhiteSpace(openIdToken))
                    {
                        // Hides the form and shows the fullscreen spinner while the token is
                        // exchanged.
                        lgViewSub.Visibility = ViewStates.Invisible;
                        loadingFullscreen.Visibility = ViewStates.Visible;
                        userController.UserLoginOpenID(UserEmail, openIdToken, (r) => {
                            GotoMainPage();
                        }, (title, msg) =>
                        {
                            loadingFullscreen.Visibility = ViewStates.Gone;
                            if (!string.IsNullOrEmpty(msg)) Popup.Alert(msg);
                            // On failure the SSO step is shown again using the field sso from the
                            // last Next, and the message is shown only if it is non-empty.
                            ShowPageSSO(sso.AllowPasswordFallback);
                        });
                    }
                    else if (tempSSO != null)
                    {
                        lgViewSub.Visibility = ViewStates.Invisible;
                        loadingFullscreen.Visibility = ViewStates.Visible;
                        // The SAML login uses the entity returned by SsoPage, not the field sso.
                        userController.UserLoginSAML(tempSSO, true, (r) =>
                        {
                            GotoMainPage();
                        }, (title, msg) =>
                        {
                            loadingFullscreen.Visibility = ViewStates.Gone;
                            if (!string.IsNullOrEmpty(msg)) Popup.Alert(msg);
                            ShowPageSSO(tempSSO.AllowPasswordFallback);
                        });
                    }
                }
            }

            base.OnActivityResult(requestCode, resultCode, data);
        }

        // The single exit after any successful login. Because it is async void, callers do not
        // wait for it, and exceptions after the first await are not caught by their try blocks.
        private async void GotoMainPage()
        {
            // Cleared so a later OnResume does not skip the form through the bypass branch.
            Session.LoginPageByPass= false;

            // In impersonation mode, notification setup and the password-status check are skipped.
            if (!Session.ImpersonateMode)
            {
                // init notifications & check password status
                var notifierInitResult = await notifierController.Init();

                // The callback starts ChangePasswordPage marked mandatory. MainPage is still
                // started further down, after InitUser completes.
                var checkPasswordResult = await userController.CheckPasswordStatus(() => {
                    var intent = new Intent(this, typeof(ChangePasswordPage));
                    intent.PutExtra(ChangePasswordPage.KEY_Mandatory, true);
                    StartActivity(intent);
                });
            }

            // The user is initialised before MainPage is started.
            var result= await userController.InitUser();

            StartActivity(new Intent(this, typeof(MainPage)));

            // Runs after MainPage has been started and is not awaited here.
            expenseController.UpdateDefaultMileageCategory();

            // Guarded because the automatic login paths never add a spinner to btnLogin.
            if (btnLogin.ChildCount > 1) btnLogin.RemoveViewAt(1);

            // Sends the errors collected through DbController.AddError.
            systemController.SendErrors();
        }

        protected override void OnResume()
        {
            base.OnResume();
            try
            {
                // This is the one resume that follows an SSO result; OnActivityResult has already
                // started a login, so the ladder below is skipped and the flag is reset.
                if (returnFromSsoPage)
                {
                    returnFromSsoPage= false;
                    return;
                }

                // Async void, so the server status check runs alongside the rest of this method.
                CheckStatus();

                // Without a white-label logo, the default logo and subtitle are shown. With one,
                // the powered-by image appears, the subtitle is hidden and the logo is loaded from
                // the returned path.
                if (string.IsNullOrEmpty(Session.WhiteLabelLogoURL))
                {
                    imgPoweredBy.Visibility= ViewStates.Invisible;
                    imgLogo.SetImageResource(Resource.Drawable.white_logo);
                    txtSubtitle.Visibility= ViewStates.Visible;
                }
                else
                {
                    imgPoweredBy.Visibility = ViewStates.Visible;
                    systemController.GetWhiteLabelLogoPath((path) =>
                    {
                        var bitmap = BitmapFactory.DecodeFile(path);
                        imgLogo.SetImageBitmap(bitmap);
                    });
                    txtSubtitle.Visibility = ViewStates.Gone;
                }

                // Posted so imgLogo has been measured. The spinner is centred, then padded down by
                // the logo height so it appears below the logo.
                imgLogo.Post(() =>
                {
                    var loadingLayoutParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent)
                    {
                        AddRules = new LayoutRules[] { LayoutRules.CenterInParent }
                    };
                    loadingFullscreen.LayoutParameters = loadingLayoutParams;
                    loadingFullscreen.SetPadding(0, imgLogo.Height, 0, 0);
                });

                // revert impersonate user
                if (!Session.ImpersonateMode && !string.IsNullOrEmpty(Session.BackUserEmail))
                {
                    // Once impersonation has ended, the backed-up credentials restore the original
                    // user. The backups are then cleared so this happens only once.
                    Session.UserEmail = Session.BackUserEmail;
                    Session.UserPass = Session.BackUserPass;
                    Session.UserToken = Session.BackUserToken;
                    Session.BackUserEmail = "";
                    Session.BackUserPass = "";
                    Session.BackUserToken = "";
                }

                // Branch order matters: impersonation, then the bypass flag, then the stored
                // password, then a recent token, and otherwise the form. All automatic branches
                // require a stored email.
                if (!String.IsNullOrEmpty(Session.UserEmail) && Session.ImpersonateMode)
                {
                    loadingFullscreen.Visibility = ViewStates.Visible;
                    GotoMainPage();
                }
                else if (!String.IsNullOrEmpty(Session.UserEmail) && Session.LoginPageByPass)
                {
                    loadingFullscreen.Visibility = ViewStates.Visible;
                    GotoMainPage();
                }
                //直接登录
                else if (!String.IsNullOrEmpty(Session.UserEmail) && !String.IsNullOrEmpty(Session.UserPass) && !Session.ImpersonateMode && !Session.LoginPageByPass)
                {
                    loadingFullscreen.Visibility = ViewStates.Visible;
                    // The method is looked up again because the stored password is reused only
                    // when the account still uses the same method recorded in Session.
                    userController.GetAuthenticationInfo(Session.UserEmail, (ssoReturn) =>
                    {
                        sso = ssoReturn;
                        // If the method changed since the last login, or none was recorded, the
                        // password is not reused. The form is shown with only the email filled in.
                        if (!String.IsNullOrEmpty(Session.AuthenticationMethod) && Session.AuthenticationMethod== ssoReturn.AuthenticationMethod)
                        {
                            userController.UserLogin(Session.UserEmail, Session.UserPass, (r) => {
                                GotoMainPage();
                            }, (title, msg) =>
                            {
                                // ShowLoginForm only reveals the container, so the fullscreen
                                // spinner is hidden here by hand and the views stay in whatever
                                // step they were last set to.
                                loadingFullscreen.Visibility = ViewStates.Gone;
                                txtEmail.Text = Session.UserEmail;
                                ShowLoginForm();
                            });
                        }
                        else
                        {
                            loadingFullscreen.Visibility = ViewStates.Gone;
                            txtEmail.Text = Session.UserEmail;
                            ShowLoginForm();
                        }
                    }, (title, msg) =>
                    {
                        loadingFullscreen.Visibility = ViewStates.Gone;
                        txtEmail.Text = Session.UserEmail;
                        ShowLoginForm();
                    });
                }
                //自动登录
                else if ((!String.IsNullOrEmpty(Session.UserEmail) && String.IsNullOrEmpty(Session.UserPass) && !String.IsNullOrEmpty(Session.UserToken)
                    && Session.UserTokenTime.AddHours(7)>DateTime.UtcNow && !String.IsNullOrEmpty(Session.WebServer) && !Session.ImpersonateMode && !Session.LoginPageByPass))
                {
                    // The token path requires a stored email, no stored password, a token, a token
                    // time less than 7 hours before DateTime.UtcNow, and a web server. Example: a
                    // token stamped 09:00 qualifies until just before 16:00. No server call is
                    // made here before GotoMainPage.
                    loadingFullscreen.Visibility = ViewStates.Visible;
                    GotoMainPage();
                }
                //显示登录界面
                else
                {
                    // Shows the form at the email step. The email and password assignments come
                    // after the TextChanged handlers are attached, so they re-run CheckBtnNext and
                    // CheckBtnLogin.
                    ShowLoginForm();
                    ShowPageInit();

                    txtEmail.Text = Session.UserEmail;
                    txtPassword.Text = "";
                }
            }
            catch (Exception err)
            {
                // Any exception in the ladder is shown to the user through Popup.Error.
                Popup.Error(err);
            }
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            // Xamarin.Essentials needs permission results forwarded to it before its pending
            // permission requests can complete.
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        // Reveals the container without changing which step is showing.
        private void ShowLoginForm()
        {
            lgViewSub.Visibility = ViewStates.Visible;
        }

        // Resets to the email step: the email box is editable, only Next is shown, any leftover
        // Next spinner is removed, and Next is re-evaluated for the current text.
        private void ShowPageInit()
        {
            txtEmail.Enabled = true;
            txtEmail.SetTextColor(Colour.C_2B2B2B.AndroidColor);
            txtPassword.Visibility = ViewStates.Gone;
            btnForgotPassword.Visibility = ViewStates.Gone;
            btnNext.Visibility = ViewStates.Visible;
            btnLogin.Visibility = ViewStates.Gone;
            btnBack.Visibility = ViewStates.Gone;
            btnSSOView.Visibility = ViewStates.Gone;
            btnNext.Enabled = true;
            if (btnNext.ChildCount > 1) btnNext.RemoveViewAt(1);
            btnNextText.Visibility = ViewStates.Visible;
            CheckBtnNext();

            loadingFullscreen.Visibility= ViewStates.Gone;
        }
        // Calls ShowLoginForm because this step is also shown after a failed SSO login, when
        // lgViewSub was hidden. Email editing is locked so the address matches sso.
        private void ShowPageSSO(bool allowPasswordFallback)
        {
            ShowLoginForm();
            txtEmail.Enabled = false;
            txtPassword.Visibility = ViewStates.Gone;
            btnForgotPassword.Visibility = ViewStates.Gone;
            btnNext.Visibility = ViewStates.Gone;
            btnLogin.Visibility = ViewStates.Gone;
            btnBack.Visibility = ViewStates.Visible;
            btnSSOView.Visibility = ViewStates.Visible;
            btnPassword.Visibility = allowPasswordFallback ? ViewStates.Visible : ViewStates.Gone;
        }
        // Does not call ShowLoginForm. It is reached from Next or from the fallback button, both
        // of which are only clickable while the form is visible.
        private void ShowPagePassword()
        {
            txtEmail.Enabled = false;
            txtPassword.Visibility = ViewStates.Visible;
            btnForgotPassword.Visibility = ViewStates.Visible;
            btnNext.Visibility = ViewStates.Gone;
            btnLogin.Visibility = ViewStates.Visible;
            btnBack.Visibility = ViewStates.Visible;
            btnSSOView.Visibility = ViewStates.Gone;
            CheckBtnLogin();
        }

        // Builds a 34 dp white spinner centred in its RelativeLayout parent. Show is called before
        // it is returned, so callers only add it as a child.
        private Loading NewLoading(Context context)
        {
            Loading loading = new Loading(context);
            RelativeLayout.LayoutParams layoutParamsLoading = new RelativeLayout.LayoutParams(Dp34, Dp34)
            {
                AddRules = new LayoutRules[] { LayoutRules.CenterInParent }
            };
            loading.LayoutParameters = layoutParamsLoading;
            loading.bar.IndeterminateTintList = PTools.GetColorStateList(Color.White);
            loading.Show();
            return loading;
        }
        // Tinting the existing background keeps its ripple and rounded corners; grey marks the
        // disabled state.
        private void CheckBtnNext()
        {
            if (Tools.IsValidEmail(txtEmail.Text))
            {
                btnNext.Background.SetTint(Android.Graphics.Color.ParseColor("#5CBDFF"));
                btnNext.Enabled = true;
            }
            else
            {
                btnNext.Background.SetTint(Android.Graphics.Color.ParseColor("#ACACAC"));
                btnNext.Enabled = false;
            }
        }

        // Any non-empty password enables Login; no further checks are made here.
        private void CheckBtnLogin()
        {
            if (txtPassword.Text.Length >0)
            {
                btnLogin.Background.SetTint(Android.Graphics.Color.ParseColor("#5CBDFF"));
                btnLogin.Enabled = true;
            }
            else
            {
                btnLogin.Background.SetTint(Android.Graphics.Color.ParseColor("#ACACAC"));
                btnLogin.Enabled = false;
            }
        }

        // Sends the current sso to SsoPage as JSON. REQUEST_SsoPage routes the reply back to
        // OnActivityResult.
        private void GotoAuthenticationURL()
        {
            var intent = new Intent(this, typeof(SsoPage));
            intent.PutExtra(KEY_SSO, JsonConvert.SerializeObject(sso));
            StartActivityForResult(intent, REQUEST_SsoPage);
        }

        /// <summary>
        /// Check server status and display it
        /// </summary>
        private async void CheckStatus()
        {
            // Creates the controller if the field has not been set yet.
            if (systemController == null) systemController = new SystemController();

            var status = await systemController.CheckSystemStatus();
            if (!String.IsNullOrEmpty(status.Desc))
            {
                // When a URL is given, a localized suffix is appended and underlined, and tapping
                // the label opens the URL. Example: a description of 11 characters plus a
                // 6-character suffix gives start 12 and end 18, so only the suffix is underlined.
                if (!String.IsNullOrEmpty(status.Url))
                {
                    var need = Lang.Text(Resource.String.global_NeedUpdate);
                    var text = new SpannableString(status.Desc + " " + need);

                    var start = status.Desc.Length + 1;
                    var end = start + need.Length;
                    text.SetSpan(new UnderlineSpan(), start, end, SpanTypes.InclusiveExclusive);

                    lblSeverStatus.Show(text);
                    lblSeverStatus.callback = () =>
                    {
                        PTools.OpenURL(this, status.Url);
                    };
                }
                else
                {
                    // Without a URL the text is plain, and the callback is cleared so a link from
                    // an earlier check does not stay active.
                    lblSeverStatus.Show(status.Desc);
                    lblSeverStatus.callback = null;
                }
            }
            else
            {
                // An empty description means there is nothing to report, so the label is hidden.
                lblSeverStatus.Hide();
            }
        }
    }
}
