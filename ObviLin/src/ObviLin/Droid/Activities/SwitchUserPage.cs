/*
 * Lists the user accounts stored on the device and lets the user switch to one of them or sign in
 * with another through a login overlay built in code. Tapping a stored row either logs in with its
 * saved password or, when none is saved, looks up how the account authenticates and goes to the
 * SSO page or the password step. ShowLoginForm builds the overlay once, and ShowPageInit,
 * ShowPageSSO and ShowPagePassword then move it between its email, SSO-choice and password states
 * by toggling the visibility of shared view fields. SSO results come back through
 * OnActivityResult, which finishes an OpenID or SAML login using the sso field and
 * LoginPage.UserEmail set earlier. Each successful login path sets Session.LoginPageByPass and
 * returns to the root screen.
 */
using System;
using System.Collections.Generic;
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using ObviLin.Droid.Common;
using ObviLin.Droid.Controls;
using Newtonsoft.Json;
using SharedCode;
using SharedCode.Controller;
using SharedCode.Entity;


namespace ObviLin.Droid.Activities
{
    /// <summary>
    /// The page is locked to portrait, and screen-size and orientation changes are declared as
    /// handled, so Android does not recreate the activity for them and the overlay built in code
    /// keeps its state.
    /// </summary>
    [Activity(Label = "@string/m_265", Theme = "@style/AppTheme", ConfigurationChanges = Android.Content.PM.ConfigChanges.ScreenSize | Android.Content.PM.ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait)]
	internal class SwitchUserPage : SelectDataListViewActivity
    {
        /// <summary>
        /// The ids are generated once per instance so OnOptionsItemSelected can match the menu
        /// items that OnCreateOptionsMenu adds with them.
        /// </summary>
        int btnAddId = View.GenerateViewId();
        int btnImpersonateId = View.GenerateViewId();

        /// <summary>
        /// This is the same list that is handed to the adapter, and RowClick looks up the tapped
        /// account in it by email address.
        /// </summary>
        List<UserLocalEntity> dataList;
        SwitchUserAdapter adapter;
        UserController userController;

        RelativeLayout lgBackground;
        RelativeLayout btnLogin;
        RelativeLayout btnPassword;
        RelativeLayout btnNext;
        LinearLayout btnNextView;
        LinearLayout btnSSOView;
        LinearLayout btnBack;
        LinearLayout lgView;

        EditText txtEmail;
        EditText txtPassword;
        TextView btnForgotPassword;
        TextView btnSSOText;
        TextView btnNextText;

        /// <summary>
        /// Holds the last result of GetAuthenticationInfo, and GotoAuthenticationURL serializes it
        /// into the intent, so it must be set before that method runs.
        /// </summary>
        SsoEntity sso;

        /// <summary>
        /// Used only while OnActivityResult finishes an SSO login. It is created at the end of
        /// OnCreate, so it exists before any SSO result can arrive.
        /// </summary>
        Loading loadingFullscreen;

        public SwitchUserPage() : base(false)
        {
            // Do nothing
        }

        /// <summary>
        /// The order matters: the adapter needs the stored list and the current session email, the
        /// list view gets the adapter, and the overlay is built last.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            this.SetTitle(Resource.String.m_265);

            userController = new UserController();

            dataList = DbController.GetUserLocalStore();

            adapter = new SwitchUserAdapter(dataList, Session.UserEmail);
            // A row click passes the stored entry's email and password to UserLogin. An entry
            // saved without a password sends UserLogin into the authentication lookup path instead
            // of a direct login.
            adapter.RowClick += (s, obj) =>
            {
                var usr = dataList.Find(f => f.EmailAddress == obj.EmailAddress);

                UserLogin(usr.EmailAddress, usr.Password);
            };

            dataListView.SetAdapter(adapter);

            // The swipe callback gets the adapter so swipe gestures on rows act on the adapter's
            // data.
            var itemTouchHelper = new ItemTouchHelper(new SwitchUserSwipeCallback(adapter));
            itemTouchHelper.AttachToRecyclerView(dataListView);

            // On this first call the overlay is only built, with its visibility set to Gone, so
            // the page opens showing just the account list.
            ShowLoginForm();

            loadingFullscreen = new Loading(this);
        }

        void Finish(UserLocalEntity obj)
        {
        }

        /// <summary>
        /// The add item is always present. The impersonate item is added only when the session
        /// email ends with one of two fixed domains or impersonate mode is already on. Its order
        /// value of 0 places it before the add item.
        /// </summary>
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            base.OnCreateOptionsMenu(menu);

            var item = menu.Add(0, btnAddId, 1, Resource.String.m_290);
            item.SetIcon(Resource.Drawable.plus);
            item.SetShowAsAction(ShowAsAction.IfRoom | ShowAsAction.CollapseActionView);

            if (Session.UserEmail.EndsWith("@obvilin.example")
                || Session.UserEmail.EndsWith("@obvilindemo.example")
                || Session.ImpersonateMode)
            {
                var item0 = menu.Add(0, btnImpersonateId, 0, Resource.String.lbl_impersonate);
                item0.SetIcon(Resource.Drawable.user);
                item0.Icon.SetTint(Color.White);
                item0.SetShowAsAction(ShowAsAction.IfRoom | ShowAsAction.CollapseActionView);
            }

            return true;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == btnAddId)
            {
                // Opens the overlay in its email-entry state, with any previous SSO or password
                // step reset.
                ShowPageInit();

                return true;
            }

            if (item.ItemId == btnImpersonateId)
            {
                // Starts CameraPageGoogle for the impersonate item.
                StartActivity(new Intent(this, typeof(CameraPageGoogle)));

                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// Later calls only show the overlay again and recheck the Next button. The form keeps
        /// whichever state and field text it last had.
        /// </summary>
        void ShowLoginForm()
        {
            if (lgBackground != null)
            {
                lgBackground.Visibility = ViewStates.Visible;

                CheckBtnNext();

                return;
            }

            lgBackground = new RelativeLayout(this);
            var lgBackground_lP = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            // The overlay sits below the toolbar, so the toolbar and its menu stay visible and
            // usable while the form is open.
            lgBackground_lP.AddRule(LayoutRules.Below, toolbar.Id);
            lgBackground.LayoutParameters = lgBackground_lP;
            lgBackground.SetBackgroundColor(Color.Argb(90, 255, 255, 255));
            lgBackground.Visibility = ViewStates.Gone;
            rootLayout.AddView(lgBackground);

            lgView = new LinearLayout(this);
            // The form is 90% of Tools.ScreenWidth, capped at 380, and the result is converted as
            // dp. For example, a width of 360 gives 324, while a width of 480 gives 432, which is
            // capped to 380.
            var padding = Tools.ScreenWidth * 0.9f;
            int formWidth = Tools.ConvertDpToPixel(padding > 380 ? 380 : padding);
            var lgView_lP = new RelativeLayout.LayoutParams(formWidth, ViewGroup.LayoutParams.WrapContent);
            lgView_lP.AddRule(LayoutRules.CenterInParent);
            lgView.LayoutParameters = lgView_lP;
            lgView.Orientation = Orientation.Vertical;
            lgView.SetPadding(Dp25, Dp25, Dp25, Dp25);
            lgView.Background = PTools.GetRoundCornerBackground(Color.Argb(150, 0, 0, 0), 4);
            lgBackground.AddView(lgView);

            txtEmail = new EditText(this);
            var txtEmail_lP = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, Dp40);
            txtEmail.LayoutParameters = txtEmail_lP;
            txtEmail.SetTextColor(Colour.C_2B2B2B.AndroidColor);
            txtEmail.SetTextSize(ComplexUnitType.Dip, 16);
            txtEmail.SetSingleLine(true);
            txtEmail.SetPadding(Dp8, 0, Dp8, 0);
            txtEmail.SetHint(Resource.String.m_294);
            txtEmail.SetHintTextColor(Colour.C_AAAAAA.AndroidColor);
            txtEmail.Background = PTools.GetRoundCornerBackground(Color.White, Colour.C_DDDDDD.AndroidColor, 4);
            // The email field is single-line, using the email-address input variation.
            txtEmail.SetRawInputType(InputTypes.TextVariationEmailAddress);
            lgView.AddView(txtEmail);

            txtPassword = new EditText(this);
            var txtPassword_lP = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, Dp40);
            txtPassword_lP.SetMargins(0, Dp15, 0, 0);
            txtPassword.LayoutParameters = txtPassword_lP;
            txtPassword.SetTextColor(Colour.C_2B2B2B.AndroidColor);
            txtPassword.SetTextSize(ComplexUnitType.Dip, 16);
            txtPassword.SetSingleLine(true);
            txtPassword.SetPadding(Dp8, 0, Dp8, 0);
            txtPassword.SetHint(Resource.String.m_292);
            txtPassword.SetHintTextColor(Colour.C_AAAAAA.AndroidColor);
            txtPassword.Background = PTools.GetRoundCornerBackground(Color.White, Colour.C_DDDDDD.AndroidColor, 4);
            // The password is masked. The field stays Gone until ShowPagePassword shows it.
            txtPassword.TransformationMethod = Android.Text.Method.PasswordTransformationMethod.Instance;
            txtPassword.Visibility = ViewStates.Gone;
            lgView.AddView(txtPassword);

            btnForgotPassword = new TextView(this);
            var btnForgotPassword_lP = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            btnForgotPassword_lP.SetMargins(0, Dp6, 0, 0);
            btnForgotPassword_lP.Gravity = GravityFlags.End;
            btnForgotPassword.LayoutParameters = btnForgotPassword_lP;
            btnForgotPassword.SetTextSize(ComplexUnitType.Dip, 16);
            btnForgotPassword.SetText(Resource.String.m_344);
            btnForgotPassword.SetTextColor(Color.White);
            // The forgot-password link appears only in the password state.
            btnForgotPassword.Visibility = ViewStates.Gone;
            lgView.AddView(btnForgotPassword);

            // This row holds Next and Cancel side by side. Next has a weight of 1, so it takes the
            // width Cancel leaves free.
            btnNextView = new LinearLayout(this);
            var btnNextView_lP = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            btnNextView.LayoutParameters = btnNextView_lP;
            lgView.AddView(btnNextView);

            btnNext = new RelativeLayout(this);
            var btnNext_lP = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, Dp40);
            btnNext_lP.SetMargins(0, Dp20, 0, 0);
            btnNext_lP.Weight = 1;
            btnNext.LayoutParameters = btnNext_lP;
            btnNext.Background = PTools.GetRippleBackground(Colour.C_5CBDFF.AndroidColor, Colour.C_EEEEEE.AndroidColor, 4);
            btnNextView.AddView(btnNext);

            // The label is child 0 of btnNext. NewLoading spinners are added as child 1, and the
            // handlers and ShowPageInit rely on that index when removing the spinner.
            btnNextText = new TextView(this);
            var btnNextText_lP = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            btnNextText_lP.AddRule(LayoutRules.CenterInParent);
            btnNextText.LayoutParameters = btnNextText_lP;
            btnNextText.TextAlignment = TextAlignment.Center;
            btnNextText.SetTextColor(Color.White);
            btnNextText.SetTextSize(ComplexUnitType.Dip, 16);
            btnNextText.SetText(Resource.String.m_449);
            btnNext.AddView(btnNextText);

            var btnCancel = new RelativeLayout(this);
            var btnCancel_lP = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, Dp40);
            btnCancel_lP.SetMargins(Dp15, Dp20, 0, 0);
            btnCancel.LayoutParameters = btnCancel_lP;
            btnCancel.Background = PTools.GetRippleBackground(Color.Red, Colour.C_EEEEEE.AndroidColor, 4);
            btnCancel.SetPadding(Dp15, 0, Dp15, 0);
            btnNextView.AddView(btnCancel);

            var btnCancelText = new TextView(this);
            var btnCancelText_lP = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            btnCancelText_lP.AddRule(LayoutRules.CenterInParent);
            btnCancelText.LayoutParameters = btnCancelText_lP;
            btnCancelText.TextAlignment = TextAlignment.Center;
            btnCancelText.SetTextColor(Color.White);
            btnCancelText.SetTextSize(ComplexUnitType.Dip, 16);
            btnCancelText.SetText(Resource.String.m_338);
            btnCancel.AddView(btnCancelText);

            // Login is shown only in the password state. Its label is child 0 and the spinner
            // added by its click handler is child 1.
            btnLogin = new RelativeLayout(this);
            var btnLogin_lP = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, Dp40);
            btnLogin_lP.SetMargins(0, Dp20, 0, 0);
            btnLogin.LayoutParameters = btnLogin_lP;
            btnLogin.Background = PTools.GetRippleBackground(Colour.C_5CBDFF.AndroidColor, Colour.C_EEEEEE.AndroidColor, 4);
            btnLogin.Visibility = ViewStates.Gone;
            lgView.AddView(btnLogin);

            var btnLoginText = new TextView(this);
            var btnLoginText_lP = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            btnLoginText_lP.AddRule(LayoutRules.CenterInParent);
            btnLoginText.LayoutParameters = btnLoginText_lP;
            btnLoginText.TextAlignment = TextAlignment.Center;
            btnLoginText.SetTextColor(Color.White);
            btnLoginText.SetTextSize(ComplexUnitType.Dip, 16);
            btnLoginText.SetText(Resource.String.m_272);
            btnLogin.AddView(btnLoginText);

            // This row holds the SSO button and, when the account allows it, a button that falls
            // back to password entry.
            btnSSOView = new LinearLayout(this);
            var btnSSOView_lP = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            btnSSOView.LayoutParameters = btnSSOView_lP;
            btnSSOView.Visibility = ViewStates.Gone;
            lgView.AddView(btnSSOView);

            var btnSSO = new RelativeLayout(this);
            var btnSSO_lP = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, Dp40);
            btnSSO_lP.Weight = 1;
            btnSSO_lP.SetMargins(0, Dp20, 0, 0);
            btnSSO.LayoutParameters = btnSSO_lP;
            btnSSO.Background = PTools.GetRippleBackground(Colour.C_5CBDFF.AndroidColor, Colour.C_EEEEEE.AndroidColor, 4);
            btnSSOView.AddView(btnSSO);

            btnSSOText = new TextView(this);
            var btnSSOText_lP = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            btnSSOText_lP.AddRule(LayoutRules.CenterInParent);
            btnSSOText.LayoutParameters = btnSSOText_lP;
            btnSSOText.TextAlignment = TextAlignment.Center;
            btnSSOText.SetTextColor(Color.White);
            btnSSOText.SetTextSize(ComplexUnitType.Dip, 16);
            btnSSOText.SetText(Resource.String.m_452);
            btnSSO.AddView(btnSSOText);

            // ShowPageSSO shows this button only when allowPasswordFallback is true.
            btnPassword = new RelativeLayout(this);
            var btnPassword_lP = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, Dp40);
            btnPassword_lP.SetMargins(Dp15, Dp20, 0, 0);
            btnPassword.LayoutParameters = btnPassword_lP;
            btnPassword.Background = PTools.GetRippleBackground(Colour.C_888888.AndroidColor, Colour.C_EEEEEE.AndroidColor, 4);
            btnPassword.SetPadding(Dp15, 0, Dp15, 0);
            btnPassword.Visibility = ViewStates.Gone;
            btnSSOView.AddView(btnPassword);

            var btnPasswordText = new TextView(this);
            var btnPasswordText_lP = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            btnPasswordText_lP.AddRule(LayoutRules.CenterInParent);
            btnPasswordText.LayoutParameters = btnPasswordText_lP;
            btnPasswordText.TextAlignment = TextAlignment.Center;
            btnPasswordText.SetTextColor(Color.White);
            btnPasswordText.SetTextSize(ComplexUnitType.Dip, 16);
            btnPasswordText.SetText(Resource.String.m_453);
            btnPassword.AddView(btnPasswordText);

            btnBack = new LinearLayout(this);
            var btnBack_lP = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            btnBack_lP.SetMargins(0, Dp10, 0, 0);
            btnBack.LayoutParameters = btnBack_lP;
            btnBack.SetPadding(0, Dp10, Dp10, Dp10);
            btnBack.Visibility = ViewStates.Gone;
            lgView.AddView(btnBack);

            var backIcon = new ImageView(this);
            var backIcon_lP = new LinearLayout.LayoutParams(Dp28, Dp28);
            backIcon_lP.Gravity = GravityFlags.CenterVertical;
            backIcon.LayoutParameters = backIcon_lP;
            backIcon.SetImageResource(Resource.Drawable.leftarrow);
            btnBack.AddView(backIcon);

            var btnBackText = new TextView(this);
            var btnBackText_lP = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            btnBackText_lP.Gravity = GravityFlags.CenterVertical;
            btnBackText.LayoutParameters = btnBackText_lP;
            btnBackText.SetText(Resource.String.m_286);
            btnBackText.SetTextColor(Color.White);
            btnBackText.SetTextSize(ComplexUnitType.Dip, 16);
            btnBack.AddView(btnBackText);

            // Every edit rechecks the matching button, so Next is enabled only for a valid email
            // and Login only when a password has been typed.
            txtEmail.TextChanged += (s, e) => CheckBtnNext();
            txtPassword.TextChanged += (s, e) => CheckBtnLogin();

            // Sends the email currently in the field. In the password state that field is
            // disabled, so it holds the address that was checked by Next.
            btnForgotPassword.Click += (s, e) =>
            {
                btnForgotPassword.Enabled = false;

                userController.ForgotPassword(txtEmail.Text, new Loading(this));

                btnForgotPassword.Enabled = true;
            };

            btnBack.Click += (s, e) => ShowPageInit();

            // The button is disabled and its label swapped for a spinner while the lookup runs.
            // The email is stored in LoginPage.UserEmail because OnActivityResult reads it later
            // to finish an OpenID login.
            btnNext.Click += (s, e) =>
            {
                btnNext.Enabled = false;
                btnNextText.Visibility = ViewStates.Gone;
                btnNext.AddView(NewLoading(lgView.Context));

                LoginPage.UserEmail = txtEmail.Text;
                userController.GetAuthenticationInfo(txtEmail.Text,
                    (ssoReturn) =>
                    {
                        sso = ssoReturn;

                        // OpenID and SAML accounts get the SSO state. When password fallback is
                        // not allowed, the SSO page opens at once. Any other method goes to
                        // password entry.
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
                            ShowPagePassword();
                        }

                        // Only the spinner and label are restored here. Next's Enabled flag is set
                        // again by ShowPageInit or by CheckBtnNext.
                        if (btnNext.ChildCount > 1)
                        {
                            btnNext.RemoveViewAt(1);
                        }
                        btnNextText.Visibility = ViewStates.Visible;
                    },
                    (title, msg) =>
                    {
                        Popup.Alert(msg);

                        // On failure the alert shows the message and the spinner is removed the
                        // same way, with the count guard protecting against a missing child 1.
                        if (btnNext.ChildCount > 1)
                        {
                            btnNext.RemoveViewAt(1);
                        }
                        btnNextText.Visibility = ViewStates.Visible;
                    }
                );
            };

            btnSSO.Click += (s, e) =>
            {
                GotoAuthenticationURL();
            };

            btnPassword.Click += (s, e) =>
            {
                ShowPagePassword();
            };

            btnLogin.Click += (s, e) =>
            {
                // Both fields must be non-empty. CheckBtnLogin already keeps the button disabled
                // while the password is empty.
                if (!string.IsNullOrEmpty(txtEmail.Text) && !string.IsNullOrEmpty(txtPassword.Text))
                {
                    btnLogin.Enabled = false;
                    // The label text is cleared rather than hidden, so the failure callback has to
                    // restore it from the resource string.
                    btnLoginText.Text = "";

                    btnLogin.AddView(NewLoading(lgView.Context));
                    userController.UserLogin(txtEmail.Text, txtPassword.Text,
                        (r) =>
                        {
                            // Removes the spinner added just above at index 1 before leaving for
                            // the root screen.
                            btnLogin.RemoveViewAt(1);

                            Session.LoginPageByPass = true;
                            Tools.BackToRoot();
                        },
                        (title, msg) =>
                        {
                            // On failure the spinner is removed, the message is shown, and the
                            // button and its label are restored so the user can retry.
                            btnLogin.RemoveViewAt(1);

                            Popup.Alert(msg);

                            btnLogin.Enabled = true;
                            btnLoginText.Text = Lang.Text(Resource.String.m_272);
                        });
                }
            };

            // Hides the soft keyboard only when the input method is accepting text and there is a
            // focused view to provide a window token. It then hides the overlay and clears both
            // fields. The cleared text fires TextChanged, which disables Next and Login again
            // through the check methods.
            btnCancel.Click += (s, e) =>
            {
                var imm = (InputMethodManager)GetSystemService(Context.InputMethodService);
                if (imm.IsAcceptingText && CurrentFocus != null)
                {
                    imm.HideSoftInputFromWindow(CurrentFocus.WindowToken, 0);
                }

                lgBackground.Visibility = ViewStates.Gone;

                txtEmail.Text = "";
                txtPassword.Text = "";
            };

            CheckBtnNext();
        }

        /// <summary>
        /// Puts the form back to email entry. The email becomes editable, Next's label is restored
        /// and any leftover spinner is removed. CheckBtnNext then decides Next's enabled state from
        /// whatever email is still in the field. This relies on ShowLoginForm having built every
        /// view.
        /// </summary>
        void ShowPageInit()
        {
            txtEmail.Enabled = true;
            txtEmail.SetTextColor(Colour.C_2B2B2B.AndroidColor);
            txtPassword.Visibility = ViewStates.Gone;
            btnForgotPassword.Visibility = ViewStates.Gone;
            btnNextView.Visibility = ViewStates.Visible;
            btnLogin.Visibility = ViewStates.Gone;
            btnBack.Visibility = ViewStates.Gone;
            btnSSOView.Visibility = ViewStates.Gone;
            btnNext.Enabled = true;

            if (btnNext.ChildCount > 1)
            {
                btnNext.RemoveViewAt(1);
            }
            ((TextView)btnNext.GetChildAt(0)).Text = Lang.Text(Resource.String.m_449);
            btnNextText.Visibility = ViewStates.Visible;

            CheckBtnNext();

            lgBackground.Visibility = ViewStates.Visible;
        }

        /// <summary>
        /// The SSO state locks and greys the email so the looked-up account cannot change. Back
        /// returns to ShowPageInit. The password button follows allowPasswordFallback.
        /// </summary>
        void ShowPageSSO(bool allowPasswordFallback)
        {
            txtEmail.Enabled = false;
            txtEmail.SetTextColor(Colour.C_AAAAAA.AndroidColor);
            txtPassword.Visibility = ViewStates.Gone;
            btnForgotPassword.Visibility = ViewStates.Gone;
            btnNextView.Visibility = ViewStates.Gone;
            btnLogin.Visibility = ViewStates.Gone;
            btnBack.Visibility = ViewStates.Visible;
            btnSSOView.Visibility = ViewStates.Visible;
            btnPassword.Visibility = allowPasswordFallback ? ViewStates.Visible : ViewStates.Gone;

            lgBackground.Visibility = ViewStates.Visible;
        }

        /// <summary>
        /// The password state keeps the email locked, shows the password field, the forgot link,
        /// Login and Back, then rechecks Login against the current password text.
        /// </summary>
        void ShowPagePassword()
        {
            txtEmail.Enabled = false;
            txtEmail.SetTextColor(Colour.C_AAAAAA.AndroidColor);
            txtPassword.Visibility = ViewStates.Visible;
            btnForgotPassword.Visibility = ViewStates.Visible;
            btnNextView.Visibility = ViewStates.Gone;
            btnLogin.Visibility = ViewStates.Visible;
            btnBack.Visibility = ViewStates.Visible;
            btnSSOView.Visibility = ViewStates.Gone;

            CheckBtnLogin();

            lgBackground.Visibility = ViewStates.Visible;
        }

        /// <summary>
        /// Builds a white 34dp indeterminate spinner centered in its parent and already shown.
        /// Callers add it to a RelativeLayout button after the label, where it becomes child 1.
        /// </summary>
        Loading NewLoading(Context context)
        {
            var loading = new Loading(context);
            var loading_lP = new RelativeLayout.LayoutParams(Dp34, Dp34);
            loading_lP.AddRule(LayoutRules.CenterInParent);
            loading.LayoutParameters = loading_lP;
            loading.bar.IndeterminateTintList = PTools.GetColorStateList(Color.White);
            loading.Show();

            return loading;
        }

        /// <summary>
        /// The tint is applied on top of the button's ripple background. A valid email gives the
        /// same blue as the enabled background and enables the button, and anything else greys it
        /// out and disables it.
        /// </summary>
        void CheckBtnNext()
        {
            if (Tools.IsValidEmail(txtEmail.Text))
            {
                btnNext.Background.SetTint(Color.ParseColor("#5CBDFF"));
                btnNext.Enabled = true;
            }
            else
            {
                btnNext.Background.SetTint(Color.ParseColor("#ACACAC"));
                btnNext.Enabled = false;
            }
        }

        /// <summary>
        /// Any non-empty password enables Login. Only an empty field disables it.
        /// </summary>
        void CheckBtnLogin()
        {
            if (txtPassword.Text.Length > 0)
            {
                btnLogin.Background.SetTint(Color.ParseColor("#5CBDFF"));
                btnLogin.Enabled = true;
            }
            else
            {
                btnLogin.Background.SetTint(Color.ParseColor("#ACACAC"));
                btnLogin.Enabled = false;
            }
        }

        /// <summary>
        /// Passes the whole sso result to SsoPage as JSON. The request code lets OnActivityResult
        /// recognise the reply.
        /// </summary>
        void GotoAuthenticationURL()
        {
            Intent intent = new Intent(this, typeof(SsoPage));
            intent.PutExtra(CommonActivity.KEY_SSO, JsonConvert.SerializeObject(sso));

            StartActivityForResult(intent, CommonActivity.REQUEST_SsoPage);
        }

        /// <summary>
        /// Only SsoPage replies with Ok, non-null data and NeedUpdateParent set to true start a
        /// login. Every other result is just passed to the base class.
        /// </summary>
        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            if (requestCode == CommonActivity.REQUEST_SsoPage && resultCode == Result.Ok && data != null)
            {
                var needUpdateParent = data.GetBooleanExtra(CommonActivity.KEY_NeedUpdateParent, false);
                if (needUpdateParent)
                {
                    var openIdToken = data.GetStringExtra(CommonActivity.KEY_P1);
                    var ssoData = JsonConvert.DeserializeObject<SsoEntity>(data.GetStringExtra(CommonActivity.KEY_SSO) ?? "");

                    // A non-empty openIdToken means an OpenID result and wins over any SSO data;
                    // SAML is only tried when there is no openIdToken and the SSO extra parsed to
                    // an object.
                    if (!string.IsNullOrEmpty(openIdToken))
                    {
                        // The full-screen loading stays up on success because the page leaves for
                        // the root screen. It is hidden only on failure, and the alert is shown
                        // only when a message came back.
                        loadingFullscreen.Show();

                        // Uses the email saved in LoginPage.UserEmail by the Next handler or by
                        // UserLogin before the SSO page was opened.
                        userController.UserLoginOpenID(LoginPage.UserEmail, openIdToken,
                            (r) =>
                            {
                                Session.LoginPageByPass = true;
                                Tools.BackToRoot();
                            },
                            (title, msg) =>
                            {
                                loadingFullscreen.Hide();
                                if (!string.IsNullOrEmpty(msg))
                                {
                                    Popup.Alert(msg);
                                }
                            });
                    }
                    else if (ssoData != null)
                    {
                        // The SAML path follows the same loading and alert pattern as the OpenID
                        // path, but logs in with the returned SSO data instead of an email and
                        // token.
                        loadingFullscreen.Show();

                        userController.UserLoginSAML(ssoData, true,
                            (r) =>
                            {
                                Session.LoginPageByPass = true;
                                Tools.BackToRoot();
                            },
                            (title, msg) =>
                            {
                                loadingFullscreen.Hide();
                                if (!string.IsNullOrEmpty(msg))
                                {
                                    Popup.Alert(msg);
                                }
                            });
                    }
                }
            }

            // The base class receives every result, including those handled above.
            base.OnActivityResult(requestCode, resultCode, data);
        }

        protected override void OnResume()
        {
            base.OnResume();
        }

        /// <summary>
        /// Shows its own loading overlay and hides it on every outcome. A null or empty password
        /// means the account has no stored credentials, so its authentication method is looked up
        /// first. Otherwise it logs in directly.
        /// </summary>
        public void UserLogin(string userEmail, string userPassword)
        {
            var loading = new Loading(this);
            loading.Show();

            if (string.IsNullOrEmpty(userPassword))
            {
                userController.GetAuthenticationInfo(userEmail,
                    (ssoReturn) =>
                    {
                        sso = ssoReturn;

                        // The loading overlay is hidden on every branch before the next step
                        // opens.
                        if (sso.AuthenticationMethod == "OpenID" || sso.AuthenticationMethod == "SAML")
                        {
                            loading.Hide();
                            LoginPage.UserEmail = userEmail;
                            GotoAuthenticationURL();
                        }
                        else
                        {
                            loading.Hide();
                            // ShowPagePassword opens the overlay in the password state. The email
                            // is written afterwards, which also fires TextChanged and CheckBtnNext
                            // on the now-disabled field, so the Login handler and forgot-password
                            // link use this account.
                            ShowPagePassword();

                            this.txtEmail.Text = userEmail;
                        }
                    },
                    (title, msg) =>
                    {
                        loading.Hide();
                        Popup.Alert(msg);
                    }
                );
            }
            else
            {
                // Logs in with the stored email and password. Success sets the bypass flag and
                // returns to the root, and failure shows the message and leaves the list in place.
                userController.UserLogin(userEmail, userPassword,
                    (r) =>
                    {
                        loading.Hide();

                        Session.LoginPageByPass = true;
                        Tools.BackToRoot();
                    },
                    (title, msg) =>
                    {
                        loading.Hide();
                        Popup.Alert(msg);
                    }
                );
            }
        }
    }
}
