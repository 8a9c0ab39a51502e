/*
 * Shows one stored error record, looked up in DbController by the string ID passed in the intent.
 * Each attribute appears as a title row followed by its value: time, message, stack trace, URL,
 * request, and response. All value texts share one dark text colour.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using SharedCode;
using SharedCode.Controller;
using ObviLin.Droid.Common;
using ObviLin.Droid.Controls;

namespace ObviLin.Droid.Activities
{
    [Activity(Label = "@string/m_112", Theme = "@style/AppTheme", ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize, ScreenOrientation = ScreenOrientation.Portrait)]
    class ErrorLogDetailPage : CommonLinearLayoutActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            this.SetTitle(Resource.String.m_112);

            // The key is read as a string extra, unlike the long IDs used by other pages.
            var error = DbController.GetError(Intent.GetStringExtra(KEY_ID));

            layout.AddView(ViewItem.GenerateTitleItem(this, "Time"));
            // The time is formatted through Lang.Time. The other values are plain TextViews, so
            // long stack traces or messages wrap instead of being shortened.
            layout.AddView(ViewItem.GenerateItem(this, "", Lang.Time(error.SystemTime)));

            layout.AddView(ViewItem.GenerateTitleItem(this, "Error Message"));
            TextView txtMng = new TextView(this);
            txtMng.Text = error.ErrorMessage;
            txtMng.SetTextColor(Colour.C_2B2B2B.AndroidColor);
            layout.AddView(txtMng);

            layout.AddView(ViewItem.GenerateTitleItem(this, "StackTrace"));
            TextView txtStackTrace = new TextView(this);
            txtStackTrace.Text = error.StackTrace;
            txtStackTrace.SetTextColor(Colour.C_2B2B2B.AndroidColor);
            layout.AddView(txtStackTrace);

            layout.AddView(ViewItem.GenerateTitleItem(this, "Url"));
            TextView txtUrl = new TextView(this);
            txtUrl.Text = error.Url;
            txtUrl.SetTextColor(Colour.C_2B2B2B.AndroidColor);
            layout.AddView(txtUrl);

            layout.AddView(ViewItem.GenerateTitleItem(this, "RequestMessage"));
            TextView txtRequestMessage = new TextView(this);
            txtRequestMessage.Text = error.RequestMessage;
            txtRequestMessage.SetTextColor(Colour.C_2B2B2B.AndroidColor);
            layout.AddView(txtRequestMessage);

            // The label is shown exactly as spelled here, while the value comes from
            // ResponseMessage.
            layout.AddView(ViewItem.GenerateTitleItem(this, "ResponeMessage"));
            TextView txtResponeMessage = new TextView(this);
            txtResponeMessage.Text = error.ResponseMessage;
            txtResponeMessage.SetTextColor(Colour.C_2B2B2B.AndroidColor);
            layout.AddView(txtResponeMessage);
        }
    }
}
