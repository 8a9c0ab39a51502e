/*
 * Builds and runs a settings screen entirely in code: OnCreate puts a toolbar and a scrolling
 * column of setting rows into rootLayout, and wires each row's tap or switch to a controller call,
 * a child page or a Session value. OnResume calls Refresh, which reloads the notification status,
 * the image cache size and the drive-detection state into the rows, so changes made elsewhere show
 * when the screen returns. Drive detection passes through EnableDriveDecetion, the system
 * permission dialog and OnRequestPermissionsResult, and ShowGPSOptions redraws the switch from
 * Session.UseGPSTracker after each step. The language and receipt-quality pages report back
 * through OnActivityResult. Diagnostic uploads report through a floating message or through a
 * progress overlay built by InitSendingView.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using AndroidX.Core.Content;
using AndroidX.Core.App;
using ObviLin.Droid.Controls;
using Java.IO;
using Newtonsoft.Json;
using SharedCode;
using SharedCode.Controller;
using File = System.IO.File;

namespace ObviLin.Droid.Activities
{
    /// <summary>
    /// Every view built here is added to the inherited rootLayout. The inherited Context and
    /// Activity are used for layout and for the permission checks.
    /// </summary>
    class SettingsPage : CommonFragmentActivity
    {
        /// <summary>
        /// Request codes for child pages started with StartActivityForResult, matched against
        /// requestCode in OnActivityResult.
        /// </summary>
        readonly int SELECT_LANGUAGE_REQUEST = 1;
        readonly int SELECT_RECEIPTQUALITY_REQUEST = 2;
        /// <summary>
        /// It has the same value as SELECT_LANGUAGE_REQUEST without clashing, because permission
        /// results arrive in OnRequestPermissionsResult and never in OnActivityResult.
        /// </summary>
        readonly int PERMISSIONS_REQUEST_DRIVE_DETECTION = 1;

        NotifierController notifierController;
        UserController userController;

        /// <summary>
        /// These rows are kept as fields because Refresh, ShowGPSOptions and OnActivityResult
        /// rewrite their subtitles and switches after OnCreate has run.
        /// </summary>
        SettingItemView notificationView;
        SettingItemView receiptQualityView;
        SettingItemView imageCacheView;
        SettingItemView driveDetection;
        SettingItemView useGPSData;
        SettingItemView autoExpense;
        SettingItemViewWithSpinner distanceUnit;

        /// <summary>
        /// Progress overlay parts, created by InitSendingView and updated by UpdateSendingProgress.
        /// They stay null until InitSendingView runs.
        /// </summary>
        MaskView sendingView;
        ProgressBar bar;
        TextView sendingViewTxt0, sendingViewTxt1, sendingViewTxt2;

        public override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            notifierController = new NotifierController();
            userController = new UserController();

            #region Header
            var header = new AndroidX.AppCompat.Widget.Toolbar(this.Context);
            // A generated id lets the scroll view below be positioned relative to the toolbar.
            header.Id = View.GenerateViewId();
            header.LayoutParameters = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            header.SetTitleTextColor(Android.Graphics.Color.White);
            header.SetBackgroundColor(Colour.C_5CBDFF.AndroidColor);
            header.SetTitle(Resource.String.vm_020);
            this.rootLayout.AddView(header);
            #endregion

            this.rootLayout.SetBackgroundColor(Colour.C_EEEEEE.AndroidColor);

            #region Content
            var content = new ScrollView(this.Context);
            content.Id = View.GenerateViewId();
            var rlp2 = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            // The content fills the space from under the toolbar down to the bottom of the root
            // layout.
            rlp2.AddRule(LayoutRules.Below, header.Id);
            rlp2.AddRule(LayoutRules.AlignParentBottom);
            content.LayoutParameters = rlp2;

            var contentItemContainer = new LinearLayout(this.Context);
            rlp2 = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            contentItemContainer.LayoutParameters = rlp2;
            contentItemContainer.Orientation = Orientation.Vertical;
            content.AddView(contentItemContainer);

            this.rootLayout.AddView(content);

            contentItemContainer.AddView(ViewItem.GenerateItem(this.Context, "", "", 1));

            #region Notification
            // The switch handler runs after the user flips the switch, so swh.Checked already
            // holds the requested new state.
            notificationView = new SettingItemView(this.Context, Resource.Drawable.ic_alert, Resource.String.m_855, "-", null, null, swh =>
            {
                if (swh.Checked)
                {
                    var hasPermission = ObviLin.Droid.Common.PTools.HasPushNotificationPermission(Context);
                    // Turning notifications on without OS permission never reaches the server: the
                    // user is offered system settings and the switch is flipped back off.
                    if (!hasPermission)
                    {
                        SharedCode.Popup.Alert2(Lang.Text(Resource.String.m_643), Popup.AlertAction(Lang.Text(Resource.String.vm_020), () => Tools.GoToSystemSettings(), null, ActionStyle.Default));
                        swh.Checked = false;
                        return;
                    }
                    // The callback's flag reports whether the server toggle succeeded; the switch
                    // keeps the user's choice only on success.
                    notifierController.ToggleUserDevice(b =>
                    {
                        // Example: the user turns it on (Checked true) and b is false, so Checked
                        // becomes false again and the subtitle shows the "off" text.
                        swh.Checked = b ? swh.Checked : !swh.Checked;
                        notificationView.SetSubTitle(Lang.Text(Resource.String.s_033) + ": " + (swh.Checked ? Lang.Text(Resource.String.s_026) : Lang.Text(Resource.String.m_057)));
                    });
                }
                else
                {
                    notifierController.ToggleUserDevice(b =>
                    {
                        swh.Checked = b ? swh.Checked : !swh.Checked;
                        notificationView.SetSubTitle(Lang.Text(Resource.String.s_033) + ": " + (swh.Checked ? Lang.Text(Resource.String.s_026) : Lang.Text(Resource.String.m_057)));
                    });
                }
            }, true, false);
            contentItemContainer.AddView(notificationView);
            #endregion

            #region Receipt Quality
            // The subtitle shows the localized name of the current Session.CameraSetting and is
            // rewritten in OnActivityResult after the quality page returns Ok.
            var receiptQualityDesc = Lang.Text(Resource.String.s_033) + ": " + Lang.Text(Session.CameraSetting.Name);
            receiptQualityView = new SettingItemView(this.Context, Resource.Drawable.ic_camera_quality, Resource.String.m_216, receiptQualityDesc, null, () =>
            {
                var intent = new Intent(this.Context, typeof(SelectReceiptQualityPage));
                StartActivityForResult(intent, SELECT_RECEIPTQUALITY_REQUEST);
            }, null, true, true);
            contentItemContainer.AddView(receiptQualityView);
            #endregion

            #region Clean Up Image Cache
            imageCacheView = new SettingItemView(this.Context, Resource.Drawable.ic_cache, Resource.String.m_875, Lang.Text(Resource.String.m_944) + ": " + Lang.Text(Resource.String.m_690), null, () =>
            {
                SharedCode.Popup.Alert2(Resource.String.m_988, Popup.AlertAction(Lang.Text(Resource.String.m_722), () =>
                {
                    SharedCode.Image.CleanUpCache(true);
                    // The subtitle is set to zero directly instead of being recalculated, because
                    // CleanUpCache(true) empties the cache.
                    imageCacheView.SetSubTitle(Lang.Text(Resource.String.m_944) + ": " + Lang.FileSize(0));
                }, null, ActionStyle.Destructive), Popup.AlertAction(Lang.Text(Resource.String.m_694), null, null, ActionStyle.Cancel), Resource.String.m_875);
            }, null, true, false);
            contentItemContainer.AddView(imageCacheView);

            #endregion

            #region Change Language
            // A null Session.LanguageID falls back to the "en" entry when looking up the language
            // name to show.
            var languageView = new SettingItemView(this.Context, Resource.Drawable.ic_globe, Resource.String.vm_016, SharedCode.Constant.LanguageDic[Session.LanguageID ?? "en"]?.LanguageName, null, () =>
            {
                var intent = new Intent(this.Context, typeof(SelectLanguagePage));
                StartActivityForResult(intent, SELECT_LANGUAGE_REQUEST);
            }, null, true, true);
            contentItemContainer.AddView(languageView);
            #endregion

            #region Change Password
            contentItemContainer.AddView(ViewItem.GenerateItem(this.Context, "", "", 1, true));
            var passwordView = new SettingItemView(this.Context, Resource.Drawable.ic_key, Resource.String.v_034, null, null, () =>
            {
                var intent = new Intent(this.Context, typeof(ChangePasswordPage));
                this.StartActivity(intent);
            }, null, true, true);
            contentItemContainer.AddView(passwordView);
            #endregion

            #region GDPR
            // The personal-information row is added only when the session has GDPR enabled.
            if (Session.GDPREnabled)
            {
                var gdprView = new SettingItemView(this.Context, Resource.Drawable.ic_gdpr, Resource.String.personal_information, null, null, async () =>
                {
                    try
                    {
                        // The text is fetched with a loading indicator, saved as a file and then
                        // opened in whatever viewer handles its type.
                        var info = await userController.GetPersonalInformation(new Loading(this.Context));
                        var path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
                        // The file is written as PersonalInformation.txt in the app's personal
                        // folder, replacing any earlier copy.
                        path = System.IO.Path.ChangeExtension(System.IO.Path.Combine(path, "PersonalInformation"), "txt");
                        File.WriteAllText(path, info);
                        var intent = new Intent(Intent.ActionView);
                        // A content URI from the app's FileProvider authority is needed because
                        // other apps cannot open a raw private file path.
                        var uri = FileProvider.GetUriForFile(this.Context, "com.dalbelia.obvilin2.fileprovider", new Java.IO.File(path));
                        var extension = MimeTypeMap.GetFileExtensionFromUrl(path);
                        // The "txt" extension maps to the plain-text MIME type, which selects the
                        // viewers offered.
                        var mimeType = MimeTypeMap.Singleton.GetMimeTypeFromExtension(extension.ToLower());
                        intent.SetDataAndType(uri, mimeType);
                        // This flag grants the receiving app temporary read access to the content
                        // URI.
                        intent.AddFlags(ActivityFlags.GrantReadUriPermission);
                        this.StartActivity(intent);
                    }
                    catch (Exception ex)
                    {
                        // Any failure in fetching, writing or launching is shown as an error popup
                        // instead of escaping the async handler.
                        SharedCode.Popup.Error(ex);
                    }
                }, null, true, true);
                contentItemContainer.AddView(gdprView);
            }
            #endregion

            #region Switch User
            var switchUser = new SettingItemView(this.Context, Resource.Drawable.ic_person, Resource.String.m_898, null, null, () =>
            {
                var intent = new Intent(this.Context, typeof(SwitchUserPage));
                this.StartActivity(intent);
            }, null, true, true);
            contentItemContainer.AddView(switchUser);
            #endregion

            #region Logout
            var logoutView = new SettingItemView(this.Context, Resource.Drawable.ic_exit, Resource.String.m_376, Session.UserEmail, null, () =>
            {
                // Logout needs confirmation: Cancel does nothing, and the destructive action calls
                // userController.Logout.
                SharedCode.Popup.Alert2(Lang.Text(Resource.String.m_988), Popup.AlertAction(Lang.Text(Resource.String.m_694), null, null, ActionStyle.Cancel), Popup.AlertAction(Lang.Text(Resource.String.m_376), () => userController.Logout(), null, ActionStyle.Destructive), Lang.Text(Resource.String.m_376));
            }, null, true, true);
            contentItemContainer.AddView(logoutView);
            #endregion

            contentItemContainer.AddView(ViewItem.GenerateItem(this.Context, "", "", 1, true));

            #region Drive Detection
            // Switching on asks EnableDriveDecetion to check or request permissions; switching off
            // only clears the session flag.
            driveDetection = new SettingItemView(this.Context, Resource.Drawable.ic_driving, Resource.String.m_1192, "-", null, null, swh =>
                {
                    if (swh.Checked)
                    {
                        // A false result turns the switch back off; a true result means tracking
                        // is already enabled and scheduled.
                        EnableDriveDecetion(b =>
                        {
                            if (b)
                            {
                                ShowGPSOptions();
                            }
                            else
                            {
                                swh.Checked = false;
                            }
                        });
                    }
                    else
                    {
                        Session.UseGPSTracker = false;
                    }

                    // This runs after either branch and redraws the switch from
                    // Session.UseGPSTracker. While a permission request is still pending, the flag
                    // is false, so the switch shows off until OnRequestPermissionsResult redraws
                    // it.
                    ShowGPSOptions();
                },
                true, false, descId: Resource.String.m_1193);
            contentItemContainer.AddView(driveDetection);
            #endregion

            #region Distance Unit
            // Each distance unit key is paired with its localized label for the spinner, and
            // Session.DistanceUnit preselects the current unit.
            var distanceList = Constant.DistanceUnitDic.Select(s => new KeyValuePair<long, string>(s.Key, Lang.Text(s.Value))).ToList();
            distanceUnit = new SettingItemViewWithSpinner(this.Context, Resource.Drawable.ic_stopwatch, Resource.String.m_991, null, Session.DistanceUnit, (id) =>
            {
                // The selected key is narrowed from long to int and stored in the session at once.
                Session.DistanceUnit = (int)id;
            }, distanceList);
            contentItemContainer.AddView(distanceUnit);
            #endregion

            #region Auto Expenses
            // Its switch state and subtitle come only from Session.AutoExpense, set in
            // ShowGPSOptions.
            autoExpense = new SettingItemView(this.Context, Resource.Drawable.ic_alert, Resource.String.m_874, "-", null, null, swh =>
            {
            }, true, false);
            contentItemContainer.AddView(autoExpense);
            #endregion

            contentItemContainer.AddView(ViewItem.GenerateItem(this.Context, "", "", 1, true));

            #region App Version
            // The row shows the app version as extra text and opens VersionPage when tapped.
            var appVersionView = new SettingItemView(this.Context, Resource.Drawable.ic_info, Resource.String.m_924, null, Tools.GetAppVersion(), () =>
            {
                this.StartActivity(new Intent(this.Context, typeof(VersionPage)));
            }, null, true, false);
            contentItemContainer.AddView(appVersionView);
            #endregion

            contentItemContainer.AddView(ViewItem.GenerateItem(this.Context, "", "", 1, true));

            #region Send Log
            var sendLog = new SettingItemView(this.Context, Resource.Drawable.ic_file, Resource.String.vm_021, null, null, () =>
            {
                // Confirming starts SendDiagnosticDataDB, which uploads the compressed database.
                // The other action only closes the dialog.
                SharedCode.Popup.Alert2(Resource.String.vm_022, Popup.AlertAction(Resource.String.vm_023, () => SendDiagnosticDataDB(), ActionStyle.Default), Popup.AlertAction(Resource.String.m_694, null, ActionStyle.Destructive), 0);
            }, null, true, false);
            contentItemContainer.AddView(sendLog);

            // The error-log and log viewer rows are added only for accounts whose email matches
            // one of these two patterns.
            if (Session.UserEmail.EndsWith("@staff.example") || Session.UserEmail.StartsWith("devtester@"))
            {
                contentItemContainer.AddView(ViewItem.GenerateItem(this.Context, "", "", 1, true));

                var sendLog2 = new SettingItemView(this.Context, Resource.Drawable.ic_file, Resource.String.m_287, null, null, () =>
                {
                    this.StartActivity(new Intent(this.Context, typeof(ErrorLogPage)));
                }, null, true, true);
                contentItemContainer.AddView(sendLog2);

                var log = new SettingItemView(this.Context, Resource.Drawable.ic_file, "Log", null, null, () =>
                {
                    this.StartActivity(new Intent(this.Context, typeof(LogPage)));
                }, null, true, true);
                contentItemContainer.AddView(log);
            }
            #endregion

            contentItemContainer.AddView(ViewItem.GenerateItem(this.Context, "", "", 1, true));

            #region Copyright
            var copyright = new TextView(this.Context);
            copyright.Id = View.GenerateViewId();
            // The end year is read from the device clock each time the screen is built.
            copyright.Text = $"Copyright © 2000 - {DateTime.Now.Year}\nDalbeLia Technologies Incorporated\nAll rights reserved\n\n\n\n";
            copyright.SetTextColor(Colour.C_2B2B2B.AndroidColor);
            copyright.SetTextSize(Android.Util.ComplexUnitType.Dip, 12);
            copyright.TextAlignment = TextAlignment.Center;
            var lp2 = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            copyright.LayoutParameters = lp2;
            contentItemContainer.AddView(copyright);
            #endregion

            #endregion

            // The overlay is built last so it is added after the content and drawn above it when
            // visible.
            InitSendingView();
        }

        public override void OnResume()
        {
            base.OnResume();
            // Refreshing on every resume picks up permission or setting changes made in system
            // settings or on child pages.
            Refresh();
        }

        public override async void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            // A language result is used only when the page returned Ok with data carrying the "ID"
            // extra.
            if (requestCode == SELECT_LANGUAGE_REQUEST && resultCode == (int)Result.Ok && data != null)
            {
                var selectedID = data.GetStringExtra("ID");
                Lang.SetCurrentLanguage(selectedID);
                // The new language is applied locally first; the server is then told the device
                // language.
                var success = await notifierController.UpdateDeviceLanguage(selectedID);
                if (success)
                {
                    // Only a successful server update returns the app to its root screen; on
                    // failure the user stays here with the local language already changed.
                    Tools.BackToRoot();
                }
            }
            else if (requestCode == SELECT_RECEIPTQUALITY_REQUEST && resultCode == (int)Result.Ok)
            {
                // The receipt quality page changes Session.CameraSetting, so the subtitle is
                // rebuilt from it.
                receiptQualityView.SetSubTitle(Lang.Text(Resource.String.s_033) + ": " + Lang.Text(Session.CameraSetting.Name));
            }
        }

        public void Refresh()
        {
            notifierController.GetNotificationSettingStatus(b =>
            {
                var hasPermission = ObviLin.Droid.Common.PTools.HasPushNotificationPermission(Context);
                // The switch shows on only when the server status and the OS notification
                // permission are both true. Example: server on but permission revoked shows off.
                notificationView.swh.Checked = b && hasPermission;
                notificationView.SetSubTitle(Lang.Text(Resource.String.s_033) + ": " + (b && hasPermission ? Lang.Text(Resource.String.s_026) : Lang.Text(Resource.String.m_057)));
            });

            // The cache size is computed asynchronously and formatted by Lang.FileSize when the
            // callback fires.
            SharedCode.Image.CalculateCacheSize(size =>
            {
                imageCacheView.SetSubTitle(Lang.Text(Resource.String.m_944) + ": " + Lang.FileSize(size));
            });

            ShowGPSOptions();
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            // An empty grantResults array is ignored, which covers a request that ended without an
            // answer.
            if (requestCode == PERMISSIONS_REQUEST_DRIVE_DETECTION && grantResults.Length > 0)
            {
                // Tracking is turned on when every requested permission was granted. The switch is
                // redrawn here and again by the next Refresh on resume.
                var isSucceeded = grantResults.All(g => g == Android.Content.PM.Permission.Granted);
                if (isSucceeded)
                {
                    Session.UseGPSTracker = true;
                    // Enabling tracking here mirrors the path in EnableDriveDecetion where no
                    // permission was missing.
                    Common.LocationJobService.Schedule(Context);
                }
                // It redraws even when a permission was denied, so the switch shows the session
                // state.
                ShowGPSOptions();
            }
        }

        #region Private Methods

        /// <summary>
        /// Collects the drive-detection permissions not yet granted and reports through callback
        /// only when it can decide at once. When it starts a system request, the result arrives
        /// later in OnRequestPermissionsResult.
        /// </summary>
        public void EnableDriveDecetion(Action<bool> callback)
        {
            List<String> pl = new List<string>();

            if (ContextCompat.CheckSelfPermission(Activity, Android.Manifest.Permission.AccessFineLocation) != Android.Content.PM.Permission.Granted)
            {
                pl.Add(Android.Manifest.Permission.AccessFineLocation);
            }

            // Background location and activity recognition are runtime permissions only from
            // Android 10 (Q) onward, so earlier versions check fine location only.
            if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.Q)
            {
                if (ContextCompat.CheckSelfPermission(Activity, Android.Manifest.Permission.AccessBackgroundLocation) != Android.Content.PM.Permission.Granted)
                {
                    pl.Add(Android.Manifest.Permission.AccessBackgroundLocation);
                }

                if (ContextCompat.CheckSelfPermission(Activity, Android.Manifest.Permission.ActivityRecognition) != Android.Content.PM.Permission.Granted)
                {
                    pl.Add(Android.Manifest.Permission.ActivityRecognition);
                }
            }

            // With nothing missing, tracking is enabled, the location job is scheduled and the
            // caller gets true.
            if (pl.Count == 0)
            {
                Session.UseGPSTracker = true;
                Common.LocationJobService.Schedule(Context);
                callback(true);
            }
            else
            {
                // If the system advises a rationale for both fine location and activity
                // recognition, the user is pointed to system settings instead of being asked
                // again, and the caller gets false.
                if (ActivityCompat.ShouldShowRequestPermissionRationale(MainApplication.CurrenyActivity, Android.Manifest.Permission.AccessFineLocation) &&
                    ActivityCompat.ShouldShowRequestPermissionRationale(MainApplication.CurrenyActivity, Android.Manifest.Permission.ActivityRecognition))
                {

                    SharedCode.Popup.Alert2(Lang.Text(Resource.String.m_1163), Popup.AlertAction(Lang.Text(Resource.String.vm_020), () => Tools.GoToSystemSettings(), null, ActionStyle.Default),
                                                                               Popup.AlertAction(Lang.Text(Resource.String.m_597), () => callback(false), null, ActionStyle.Destructive));

                    callback(false);
                }
                else
                {
                    // The missing permissions are requested together under one request code, and
                    // the answer comes in OnRequestPermissionsResult.
                    this.RequestPermissions(pl.ToArray(), PERMISSIONS_REQUEST_DRIVE_DETECTION);
                }
            }
        }

        /// <summary>
        /// Redraws the drive-detection row in one of three states, then syncs the auto-expense row
        /// from Session.AutoExpense.
        /// </summary>
        private void ShowGPSOptions()
        {
            if (Session.UseGPSTracker)
            {
                // Tracking counts as fully on when activity recognition is granted, or on versions
                // before Q where that permission is not checked.
                if (ContextCompat.CheckSelfPermission(Activity, Android.Manifest.Permission.ActivityRecognition) == Android.Content.PM.Permission.Granted || Android.OS.Build.VERSION.SdkInt < Android.OS.BuildVersionCodes.Q)
                {
                    driveDetection.SetSubTitle(Lang.Text(Resource.String.s_033) + ": " + Lang.Text(Resource.String.s_026));
                    driveDetection.swh.Checked = true;
                }
                else
                {
                    // Tracking is enabled in the session but activity recognition is missing, so
                    // the switch shows off with its own status text.
                    driveDetection.SetSubTitle(Lang.Text(Resource.String.s_033) + ": " + Lang.Text(Resource.String.m_1164));
                    driveDetection.swh.Checked = false;
                }
            }
            else
            {
                driveDetection.SetSubTitle(Lang.Text(Resource.String.s_033) + ": " + Lang.Text(Resource.String.m_057));
                driveDetection.swh.Checked = false;
            }

            if (driveDetection.swh.Checked)
            {
                autoExpense.Visibility = ViewStates.Gone;
            }
            else
            {
                autoExpense.Visibility = ViewStates.Gone;
            }

            // The auto-expense switch and subtitle always mirror the session value whenever this
            // method runs.
            autoExpense.swh.Checked = Session.AutoExpense;
            autoExpense.SetSubTitle(Lang.Text(Resource.String.s_033) + ": " + (Session.AutoExpense ? Lang.Text(Resource.String.s_026) : Lang.Text(Resource.String.m_057)));
        }

        /// <summary>
        /// Builds the hidden progress overlay: a mask holding a rounded box with a status label, a
        /// horizontal bar and a row with percentage and count labels.
        /// </summary>
        private void InitSendingView()
        {
            sendingView = new MaskView(this.Context, null);
            sendingView.Visibility = ViewStates.Gone;
            this.rootLayout.AddView(sendingView);

            LinearLayout innerContainer = new LinearLayout(this.Context);
            // The box width is 80% of the screen, capped at 800 pixels. Example: a 1080-pixel
            // screen gives 864, capped to 800; a 720-pixel screen gives 576.
            var width = Math.Min(800, (int)(Tools.ScreenWidthPixel * 0.8f));
            RelativeLayout.LayoutParams rlp = new RelativeLayout.LayoutParams(width, ViewGroup.LayoutParams.WrapContent);
            rlp.AddRule(LayoutRules.CenterInParent);
            innerContainer.LayoutParameters = rlp;
            innerContainer.Background = Common.PTools.GetRoundCornerBackground(Colour.C_5CBDFF.AndroidColor, 10);
            innerContainer.Orientation = Orientation.Vertical;
            sendingView.AddView(innerContainer);

            var margin = Tools.ConvertDpToPixel(20);

            sendingViewTxt0 = new TextView(this.Context);
            sendingViewTxt0.SetText(Resource.String.m_968);
            sendingViewTxt0.SetTextSize(Android.Util.ComplexUnitType.Dip, 16);
            sendingViewTxt0.SetTextColor(Android.Graphics.Color.White);
            sendingViewTxt0.SetPadding(margin, margin, margin, margin);
            innerContainer.AddView(sendingViewTxt0);

            // The horizontal style gives a determinate bar whose Progress value
            // UpdateSendingProgress sets.
            bar = new ProgressBar(Context, null, Android.Resource.Attribute.ProgressBarStyleHorizontal);
            bar.Id = View.GenerateViewId();
            bar.ProgressTintList = Common.PTools.GetColorStateList(Android.Graphics.Color.White);
            // The 20 dp margin value is reused as the bar's height.
            LinearLayout.LayoutParams lp2 = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, margin);
            lp2.SetMargins(margin, 0, margin, 0);
            bar.LayoutParameters = lp2;
            innerContainer.AddView(bar);

            LinearLayout progressContainer = new LinearLayout(this.Context);
            lp2 = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            lp2.SetMargins(margin, 0, margin, margin);
            progressContainer.LayoutParameters = lp2;
            progressContainer.Orientation = Orientation.Horizontal;
            innerContainer.AddView(progressContainer);

            sendingViewTxt1 = new TextView(this.Context);
            lp2 = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            // Equal weights split the row in half, with the percentage on the left and the count
            // aligned to the end.
            lp2.Weight = 1;
            sendingViewTxt1.LayoutParameters = lp2;
            sendingViewTxt1.Text = "0%";
            sendingViewTxt1.SetTextSize(Android.Util.ComplexUnitType.Dip, 16);
            sendingViewTxt1.SetTextColor(Android.Graphics.Color.White);
            progressContainer.AddView(sendingViewTxt1);

            sendingViewTxt2 = new TextView(this.Context);
            lp2 = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            lp2.Weight = 1;
            sendingViewTxt2.LayoutParameters = lp2;
            sendingViewTxt2.Text = "0/0";
            sendingViewTxt2.SetTextSize(Android.Util.ComplexUnitType.Dip, 16);
            sendingViewTxt2.SetTextColor(Android.Graphics.Color.White);
            sendingViewTxt2.TextAlignment = TextAlignment.ViewEnd;
            sendingViewTxt2.Gravity = Android.Views.GravityFlags.End;
            progressContainer.AddView(sendingViewTxt2);
        }

        /// <summary>
        /// Uploads the compressed local database as a base64 string tagged with the device UUID,
        /// and reports the outcome on one floating message.
        /// </summary>
        async void SendDiagnosticDataDB()
        {
            var floatMsgItem = SharedCode.FloatMessage.AddMessage(Lang.Text("m_649"));

            try
            {
                var zipFileName = DbController.GetCompressedDbPath();
                var b = Tools.ToBase64String(zipFileName);

                SharedCode.WebService.MainService mainService = new SharedCode.WebService.MainService();
                // Only a true upload result updates the message to the success text and returns
                // early.
                if (await mainService.logUploadDiagnosticData(Tools.GetDeviceUUID(), b))
                {
                    floatMsgItem.UpdateText(Lang.Text("m_649") + " " + Lang.Text("m_633"), type: SharedCode.FloatMessageType.CENTER);
                    return;
                }
            }
            catch (Exception ex)
            {
                // An exception shows an error popup and then falls through to the failure text
                // below.
                Popup.Error(ex);
            }

            // This runs when the upload returns false or throws, marking the floating message as
            // failed.
            floatMsgItem.UpdateText(Lang.Text("m_649") + " " + Lang.Text("m_112"), type: SharedCode.FloatMessageType.CENTER, isFailed: true);
        }

        /// <summary>
        /// Sends queued errors, logs and trips one call at a time and advances the overlay after
        /// each item. The overlay hides itself 1.5 seconds after the last item.
        /// </summary>
        async void SendDiagnosticData()
        {
            try
            {
                // The overlay is built here when it does not exist yet, so this method does not
                // depend on OnCreate having built it.
                if (sendingView == null)
                {
                    InitSendingView();
                }
                sendingView.Visibility = ViewStates.Visible;

                var errList = DbController.GetErrorList();
                var logList = DbController.GetLogList4Send();
                var tripList = DbController.GetTripList4Send();
                // Null lists count as zero. The total is the sum of all three lists and is the
                // denominator for every progress update.
                var total = 0;
                total += errList?.Count ?? 0;
                total += logList?.Count ?? 0;
                total += tripList?.Count ?? 0;
                // With nothing to send, the user gets a notice and the overlay is hidden;
                // returning here also keeps UpdateSendingProgress from dividing by zero.
                if (total == 0)
                {
                    Popup.Alert(Resource.String.m_727);
                    sendingView.Visibility = ViewStates.Gone;
                    return;
                }

                UpdateSendingProgress(0, total);

                var i = 0;
                SharedCode.WebService.MainService mainService = new SharedCode.WebService.MainService();
                foreach (var err in errList)
                {
                    var success = await mainService.logAdd_Error(Tools.GetDeviceType(), err.AppVersion, Session.LanguageID, err.SystemTime, err.ErrorMessage, err.StackTrace, err.RequestMessage, null);
                    // Each error row is deleted from the local database after its send call
                    // returns.
                    DbController.db.Delete(err);
                    UpdateSendingProgress(++i, total);
                }

                foreach (var log in logList)
                {
                    var success = await mainService.logAdd_Error(Tools.GetDeviceType(), Tools.GetAppVersion(), Session.LanguageID, log.SystemTime, null, null, null, log.Log);
                    DbController.db.Delete(log);
                    UpdateSendingProgress(++i, total);
                }

                foreach (var trip in tripList)
                {
                    var success = await mainService.logAdd_Error(Tools.GetDeviceType(), Tools.GetAppVersion(), Session.LanguageID, trip.StartTime, "Trip", null, null, JsonConvert.SerializeObject(trip));
                    // Trips are marked Sent and updated instead of deleted.
                    trip.Sent = true;
                    DbController.db.Update(trip);
                    // Each trip's locations are sent as a second call, only when the serialized
                    // content is not blank.
                    var content = DbController.GetLocationsByTrip4Send(trip.ID);
                    if (!String.IsNullOrWhiteSpace(content))
                    {
                        success = await mainService.logAdd_Error(Tools.GetDeviceType(), Tools.GetAppVersion(), Session.LanguageID, trip.StartTime, "Location", null, null, content);
                    }
                    UpdateSendingProgress(++i, total);
                }

                // A one-shot timer leaves the finished overlay visible for 1.5 seconds.
                var timer = new System.Timers.Timer(1500);
                timer.AutoReset = false;
                timer.Elapsed += (s, e) =>
                {
                    timer.Stop();
                    // The timer fires off the UI thread, so hiding the overlay is posted to the
                    // main thread.
                    Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(() =>
                    {
                        sendingView.Visibility = ViewStates.Gone;
                    });
                };
                timer.Start();
            }
            catch (Exception ex)
            {
                // Any exception shows an error popup and hides the overlay immediately; items
                // already sent stay deleted or marked.
                Popup.Error(ex);
                sendingView.Visibility = ViewStates.Gone;
            }
        }

        /// <summary>
        /// Requires total greater than zero; SendDiagnosticData returns before calling it when
        /// there is nothing to send.
        /// </summary>
        private void UpdateSendingProgress(int value, int total)
        {
            // The bar percentage rounds up: value 1 of total 3 gives 33.3, shown as 34. Progress
            // is animated from Android 7 (N) onward.
            var percentage = (int)Math.Ceiling((value / (float)total) * 100.0);
            if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.N)
            {
                bar.SetProgress(percentage, true);
            }
            else
            {
                bar.Progress = percentage;
            }

            // The label uses the P0 percent format, which rounds to the nearest whole number, so
            // the same step reads about 33% here while the bar shows 34.
            sendingViewTxt1.Text = (value / (float)total).ToString("P0");
            sendingViewTxt2.Text = String.Format("{0}/{1}", value, total);
            // The status text switches to the finished string once value reaches total.
            sendingViewTxt0.SetText(value >= total ? Resource.String.m_736 : Resource.String.m_968);
        }

        #endregion
    }
}
