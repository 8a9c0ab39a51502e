/*
 * Hosts Plaid Link in a WebView so the user can connect a bank account, and also receives the
 * OAuth redirect when the bank hands control back through a verified https app link. LoadLink
 * either requests a fresh link URL from the server or, when resumed by a redirect, reuses the link
 * URL saved in the session with the redirect appended. PlaidWebViewClient watches navigation: it
 * swallows plaidlink-scheme calls, sends http(s) pages to an external viewer, and treats the app's
 * own scheme as the exit signal. Finish returns whether the calling page should refresh.
 */
using Android.App;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using System;

namespace ObviLin.Droid.Activities
{
    [Activity(Theme = "@style/AppTheme", Exported = true, ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize, ScreenOrientation = ScreenOrientation.Portrait)]
    //https://developer.android.com/training/app-links
    [IntentFilter(
    new[] { Android.Content.Intent.ActionView },
    Categories = new[] { Android.Content.Intent.CategoryBrowsable, Android.Content.Intent.CategoryDefault },
    DataScheme = "https",
    DataHosts = new string[] { "app.obvilin.com", "office.obvilin.com" },
    DataPathPatterns = new string[] { "/epwebservices/plaidlink.aspx*" },
    AutoVerify = true)]
    class PlaidLinkPage : CommonActivity
    {
        // Read from the intent extra and 0 when absent; it is passed to the server only when a new
        // link URL is requested.
        public long PlaidID;
        // Full URI of the incoming redirect; null when the activity was started from inside the
        // app.
        string ReceivedRedirectUri;
        WebView webView;

        protected override void OnCreate(Android.OS.Bundle savedInstanceState)
        {

            base.OnCreate(savedInstanceState);

            PlaidID = Intent.GetLongExtra(KEY_ID, 0);

            webView = new WebView(this);
            var param1 = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            param1.AddRule(LayoutRules.CenterInParent);
            webView.LayoutParameters = param1;
            // JavaScript and DOM storage are enabled for the Link web page, and caching is off so
            // each load fetches fresh content.
            webView.Settings.JavaScriptEnabled = true;
            webView.Settings.DomStorageEnabled = true;

            webView.Settings.CacheMode = CacheModes.NoCache;
            webView.OverScrollMode = OverScrollMode.Never;
            webView.SetWebViewClient(new PlaidWebViewClient(this));
            rootLayout.AddView(webView);

            // Both branches end in LoadLink; the only difference is whether a redirect URI is
            // recorded first for it to use.
            if (Intent.Data != null)
            {
                // Received Redirect URI
                ReceivedRedirectUri = Intent.Data.ToString();
                LoadLink();
            }
            else
            {
                LoadLink();
            }

        }

        // Returns needUpdateParent under KEY_NeedUpdateParent with Result.Ok on every exit.
        public override void Finish()
        {
            var intent = new Android.Content.Intent();
            intent.PutExtra(KEY_NeedUpdateParent, needUpdateParent);
            SetResult(Result.Ok, intent);
            base.Finish();
        }

        // Sets the refresh flag before the shared Finish reads it.
        public void Finish(bool updateParent)
        {
            needUpdateParent = updateParent;
            Finish();
        }

        // Being async void, callers don't wait; the WebView loads once the server returns the URL.
        public async void LoadLink()
        {
            // Resumes only when both a saved link URL and a redirect exist; e.g. a redirect
            // arriving after an exit cleared the saved URL falls through to a fresh request.
            if (!string.IsNullOrEmpty(SharedCode.Session.PlaidLinkURL) && !string.IsNullOrEmpty(ReceivedRedirectUri))
            {
                // https://plaid.com/docs/link/oauth/#adding-your-existing-link-flow
                // Resuming after being re-directed out to an institution
                string plaidLinkUrl = SharedCode.Session.PlaidLinkURL + "&receivedRedirectUri=" + ReceivedRedirectUri;
                webView.LoadUrl(plaidLinkUrl);
            }
            else
            {
                SharedCode.Controller.TransactionController transactionController = new SharedCode.Controller.TransactionController();
                string plaidLinkUrl = await transactionController.GetPlaidLinkURL(PlaidID, new SharedCode.Loading(this));
                webView.LoadUrl(plaidLinkUrl);

                // Saved in the session so that a redirect reopening this page can resume the same
                // link session.
                SharedCode.Session.PlaidLinkURL = plaidLinkUrl;

            }

        }

    }

    /// <summary>
    /// Routes navigation by URI scheme; returning true stops the WebView from loading the URL
    /// itself.
    /// </summary>
    class PlaidWebViewClient : WebViewClient
    {
        PlaidLinkPage page;
        public PlaidWebViewClient(PlaidLinkPage page)
        {
            this.page = page;
        }

        public override bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request)
        {
            return OverrideUrlLoading(view, request.Url.ToString());
        }

        /// <summary>
        /// Older Android versions call this string overload; both overloads funnel into the same
        /// handler.
        /// </summary>
        [Obsolete]
        public override bool ShouldOverrideUrlLoading(WebView view, string url)
        {
            return OverrideUrlLoading(view, url);
        }

        private bool OverrideUrlLoading(WebView view, string url)
        {

            var uri = Android.Net.Uri.Parse(url);

            // plaidlink-scheme navigations are blocked and otherwise ignored.
            if (uri.Scheme == "plaidlink")
            {
                return true;
            }
            else if(uri.Scheme == "https" || uri.Scheme == "http")
            {
                // Every http or https navigation is handed to an external ActionView intent
                // instead of loading in the WebView.
                view.Context.StartActivity(new Android.Content.Intent(Android.Content.Intent.ActionView, Android.Net.Uri.Parse(url)));
                return true;
            }
            else if(uri.Scheme == "obvilin")
            {
                // Clearing the saved URL on any app-scheme callback stops a later redirect from
                // resuming a finished session; an unrecognised host clears it but leaves the page
                // open.
                SharedCode.Session.PlaidLinkURL = "";
                string host = uri.Host;

                if(host == "plaidlinkexit")
                {
                    page.Finish();
                }
                else if(host == "plaidlinkexitandrefresh")
                {
                    page.Finish(true);
                }

                return true;

            }

            return false;

        }

    }

}
