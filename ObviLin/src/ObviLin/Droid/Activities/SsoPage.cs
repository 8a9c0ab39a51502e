/*
 * Runs single sign-on in a WebView for the configuration passed in as JSON, supporting the OpenID
 * and SAML methods. OpenID loads the authentication URL directly; SAML first asks UserController
 * for the request details and then posts or navigates to the identity provider. SsoWebViewClient
 * detects the return to the app's own login pages and calls Finish, which hands the caller the
 * query string, the refresh flag and the SSO entity serialized back to JSON.
 */
using System;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Newtonsoft.Json;
using SharedCode.Controller;
using SharedCode.Entity;

namespace ObviLin.Droid.Activities
{
    [Activity(Theme = "@style/AppTheme", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize, ScreenOrientation = ScreenOrientation.Portrait)]
    class SsoPage : CommonActivity
    {
        WebView webView;
        /// <summary>
        /// Query string taken from the OpenID return URL; null after the up button and empty after
        /// SAML completion.
        /// </summary>
        string query;
        /// <summary>
        /// Serialized back to the caller under KEY_SSO when the page finishes.
        /// </summary>
        public SsoEntity sso;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            sso = JsonConvert.DeserializeObject<SsoEntity>(Intent.GetStringExtra(KEY_SSO) ?? "");
            webView = new WebView(this);
            RelativeLayout.LayoutParams param0 = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            param0.AddRule(LayoutRules.CenterInParent);
            webView.LayoutParameters = param0;
            webView.Settings.JavaScriptEnabled = true;
            webView.Settings.DomStorageEnabled = true;

            webView.Settings.CacheMode = CacheModes.NoCache;
            webView.SetWebViewClient(new SsoWebViewClient(this));
            rootLayout.AddView(webView);

            // Any other method value loads nothing and leaves the WebView blank.
            if (sso.AuthenticationMethod == "OpenID")
            {
                webView.LoadUrl(sso.AuthenticationURL);
            }
            else if (sso.AuthenticationMethod == "SAML")
            {
                UserController uc = new UserController();
                // The callback's parameter shadows the sso field, so the SAML request details
                // below come from the controller's result, not from the field.
                uc.GetSAMLUrl(sso, (sso) =>
                {
                    if (sso.SAMLRequestHttpMethod == "POST")
                    {
                        // POST binding: the encoded request and relay state are sent as form
                        // fields in a UTF-8 body; the values are inserted as given, so they must
                        // already be form-safe.
                        var postData = $"SAMLRequest={sso.AuthRequestEncoded}&RelayState={sso.RelayState}";
                        byte[] data = System.Text.Encoding.UTF8.GetBytes(postData);
                        webView.PostUrl(sso.SAMLRequestURL, data);
                    }
                    else
                    {
                        // Any method other than POST loads the request URL directly, carrying the
                        // request in the URL itself.
                        webView.LoadUrl(sso.SAMLRequestURL);
                    }
                });
            }

        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == global::Android.Resource.Id.Home)
            {
               // The up button closes without a refresh and with a null query.
               Finish(false, null);
            }
            return true;
        }

        public override void Finish()
        {
            var intent = new Android.Content.Intent();
            intent.PutExtra(KEY_NeedUpdateParent, needUpdateParent);
            intent.PutExtra(KEY_P1, query);
            intent.PutExtra(KEY_SSO, JsonConvert.SerializeObject(sso));
            SetResult(Result.Ok, intent);
            base.Finish();
        }

        public void Finish(bool updateParent, string query)
        {
            needUpdateParent = updateParent;
            this.query = query;
            // Stops any in-flight page load before the activity closes.
            webView.StopLoading();
            Finish();
        }

    }

    class SsoWebViewClient : WebViewClient
    {
        SsoPage page;
        public SsoWebViewClient(SsoPage page)
        {
            this.page = page;
        }

        public override void OnPageFinished(WebView view, string url)
        {
            base.OnPageFinished(view, url);
            // SAML completion is detected only after the SAML login page on an app host finishes
            // loading; the query passed back is empty.
            if(url.ToLower().EndsWith("obvilin.com/app/public/login_saml.aspx") && IsAppHost(Android.Net.Uri.Parse(url)))
                page.Finish(true, "");
        }

        public override WebResourceResponse ShouldInterceptRequest(WebView view, IWebResourceRequest request)
        {
            
           return base.ShouldInterceptRequest(view, request);
        }

        public override bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request)
        {
            return OverrideUrlLoading(view, request.Url.ToString());
        }

        [Obsolete]
        public override bool ShouldOverrideUrlLoading(WebView view, string url)
        {
            return OverrideUrlLoading(view, url);
        }

        private bool OverrideUrlLoading(WebView view, string url)
        {

            var uri = Android.Net.Uri.Parse(url);

            // OpenID completion is caught before the page loads: the return URL's raw query is
            // handed back unparsed and the WebView load is cancelled.
            if (uri.Scheme == "https" && IsAppHost(uri) && uri.Path != null && uri.Path.ToLower().EndsWith("/app/public/login_openid.aspx"))
            {
                page.Finish(true, uri.Query);
                return true;
            }


            // Every other URL, including identity-provider pages, loads inside the WebView.
            return false;

        }

        /// <summary>
        /// Accepts the bare app domain or any of its subdomains, case-insensitively; a host that
        /// merely ends with the domain text without a preceding dot is rejected, as is a null host.
        /// </summary>
        private static bool IsAppHost(Android.Net.Uri uri)
        {
            string host = uri?.Host?.ToLowerInvariant();
            return host != null && (host == "obvilin.com" || host.EndsWith(".obvilin.com"));
        }

    }

}
