/*
 * Builds the drive page's trip list and a four-step first-run tutorial drawn as overlays on the
 * page's root layout. Populate fetches trips from the location controller, binds a new adapter and
 * swipe helper, and falls back to an empty-state message when there are none. Intro steps 1 to 3
 * chain through their buttons: each click removes its own mask before the next step adds one. Step
 * 3 records the user's tracking choice in the session, and step 4 runs from Populate until the
 * session flag it sets is true. MaskView dims the screen and can cut a hole over one control, and
 * TriangleView draws the pointer used by step 2.
 */
using System;
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Widget;
using Android.Views;
using Android.Util;
using SharedCode.Controller;
using SharedCode;
using AndroidX.RecyclerView.Widget;
using static AndroidX.RecyclerView.Widget.RecyclerView;
using ObviLin.Droid.Controls;
using Android.Content;
using Android.Content.PM;
using AndroidX.AppCompat.Widget;
using AndroidX.AppCompat.App;
using Android.Graphics;
using Xamarin.Essentials;
using Android.Media;
using Android.Gms.Auth;

namespace ObviLin.Droid.Activities
{
    partial class DrivePage : CommonFragmentActivity
    {
        /// <summary>
        /// Generated once per page instance; ShowIntro2 looks this id up in the toolbar to find the
        /// control it highlights, so the toolbar button must carry the same id.
        /// </summary>
        int btnAddId = View.GenerateViewId();

        /// <summary>
        /// Public entry point for rebuilding the list; the whole list and its adapter are recreated
        /// rather than updated in place.
        /// </summary>
        public void RefreshPage()
        {
            Populate();
        }
        /// <summary>
        /// Debug menu: records a short demo drive two hours ago and finds trips in it, as drive
        /// detection does with real points.
        /// </summary>
        void CreateDemoTrips()
        {
            // A fresh controller is used here for writing points, separate from the page's own
            // locationController that Populate reads from.
            var locationController = new LocationController();
            var start = DateTime.UtcNow.AddHours(-2);
            // The loop is inclusive, so it writes 11 points one minute apart covering ten minutes;
            // each step moves the first coordinate by 0.004 and the second by 0.002, so the last
            // point sits at -79.3432, 43.6732.
            for (var i = 0; i <= 10; i++)
                locationController.AddLocation(start.AddMinutes(i), 0, -79.3832 + i * 0.004, 43.6532 + i * 0.002, 0, 12, 0, true, null, null, 5);
            // Trip detection runs only after all points are stored, and the refresh that follows
            // makes any trip it finds show up in the list.
            Session.LocManager.FindDriveTrip();
            RefreshPage();
        }

        void Populate()
        {
            // Cleared first so an empty-state message from an earlier load is not left behind when
            // trips now exist.
            HideNoData();
            // The list is built from the unknown trip together with trips that can be joined to
            // it, so trips not yet classified are what the page shows.
            var tripList = locationController.GetTripListWithJoinable(locationController.GetUnknownTrip());
            // A new adapter on every load means row-click handlers and swipe callbacks of earlier
            // loads are dropped with the old adapter.
            adapter = new DriveAdapter(tripList, savedInstanceState);
            adapter.RowClick += (s, e) =>
            {
                var intent = new Intent(Activity, typeof(EditDrivePage));
                intent.PutExtra(CommonActivity.KEY_ID, e.ID);
                // Started for a result with the edit request code so the page can learn when the
                // edited trip comes back.
                StartActivityForResult2(intent, CommonActivity.REQUEST_EditDrivePage);
            };
            dataListView.SetAdapter(adapter);

            // A null list makes the lifted comparison false, so null and empty both take the
            // empty-state branch.
            if (tripList?.Count > 0)
            {
                headView.Visibility = ViewStates.Visible;

                // The helper of the previous load is detached: it holds the old adapter.
                helper?.AttachToRecyclerView(null);
                // The swipe callback is bound to the adapter created above; reusing an older
                // helper would act on a stale adapter.
                helper = new ItemTouchHelper(new DriveSwipeCallback(adapter, this));
                helper.AttachToRecyclerView(dataListView);

                // Runs on each load that has trips until step 4's button sets
                // VisitedDrivePageData, so the video tutorial keeps reappearing until it is
                // acknowledged.
                if (!Session.VisitedDrivePageData)
                    ShowIntro4();
            }
            else
            {
                headView.Visibility = ViewStates.Gone;
                ShowNoData(Resource.String.nocontent_drive);
            }
        }
 
        void ShowIntro1 ()
        {
            // Step 1 of the tutorial: a full-screen dimmed mask with a centered card holding a
            // title, an image and a button.
            var mask = new MaskView(Context);
            rootLayout.AddView(mask);
            var container = new RelativeLayout(Context);
            // Card width is 80% of screen width capped at 1080 px: a 1440 px screen gives 1152,
            // capped to 1080, while a 720 px screen gives 576.
            int w = Math.Min(1080, (int)(Tools.ScreenWidthPixel * 0.8f));
            var containerLp = new RelativeLayout.LayoutParams(w, (int)(Tools.ScreenHeightPixel * 0.8f));
            containerLp.AddRule(LayoutRules.CenterInParent);
            container.LayoutParameters = containerLp;
            container.Background = Common.PTools.GetRoundCornerBackground(Colour.C_5CBDFF.AndroidColor, 10);
            // Clipping to the outline keeps children inside the rounded corners of the background.
            container.ClipToOutline = true;
            mask.AddView(container);
            // scrollview
            var scv = new ScrollView(Context);
            // The card height is fixed at 80% of the screen, so the scroll view lets the title,
            // image and button scroll when they are taller than that.
            scv.LayoutParameters = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            container.AddView(scv);
            var contContainer = new LinearLayout(Context);
            contContainer.LayoutParameters = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            contContainer.Orientation = Orientation.Vertical;
            scv.AddView(contContainer);

            var title = new TextView(Context);
            title.SetText(Resource.String.drvTut1);
            title.SetTextSize(ComplexUnitType.Dip, 18);
            title.SetTextColor(Color.White);
            title.SetPadding(Tools.ConvertDpToPixel(20), Tools.ConvertDpToPixel(20), Tools.ConvertDpToPixel(20), Tools.ConvertDpToPixel(20));
            contContainer.AddView(title);
            // image
            var iv = new ImageView(Context);
            var imgInput = Activity.ApplicationContext.Assets.Open("intro1.png");
            var bmp = BitmapFactory.DecodeStream(imgInput);
            // The float cast keeps the aspect ratio fractional: a 600 by 900 image at w = 576
            // gives 1.5 * 576 = 864 px high.
            int imgHeight = (int)((float)bmp.Height / bmp.Width * w);
            iv.SetImageBitmap(Bitmap.CreateScaledBitmap(bmp, w, imgHeight, false));
            contContainer.AddView(iv);
            // gotit
            var gotItBtn = new Button(Context);
            var btnLp = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, Tools.ConvertDpToPixel(50));
            btnLp.SetMargins(0, Tools.ConvertDpToPixel(20), 0, Tools.ConvertDpToPixel(20));
            btnLp.Gravity = GravityFlags.Center;
            gotItBtn.LayoutParameters = btnLp;
            var p = Tools.ConvertDpToPixel(15);
            gotItBtn.SetPadding(p, 0, p, 0);
            gotItBtn.SetBackgroundColor(Color.White);
            gotItBtn.SetText(Resource.String.drvTutGot);
            gotItBtn.SetTextColor(Colour.C_5CBDFF.AndroidColor);
            gotItBtn.Background = Common.PTools.GetRippleBackground(Color.White, Colour.C_5CBDFF.AndroidColor, 10);
            gotItBtn.SetAllCaps(false);
            contContainer.AddView(gotItBtn);
            gotItBtn.Click += (s, e) =>
            {
                // The mask is removed before the next step adds its own, so only one overlay is on
                // screen at a time.
                rootLayout.RemoveView(mask);
                ShowIntro2();
            };
        }

        void ShowIntro2 ()
        {
            // Step 2 points at the toolbar control with the generated id, so it needs that view
            // laid out to read its position and size.
            var targetBtn = toolbar.FindViewById(btnAddId);
            int[] pos = new int[2];
            targetBtn.GetLocationOnScreen(pos);
            int[] rootPos = new int[2];
            rootLayout.GetLocationOnScreen(rootPos);
            // Screen coordinates are made relative to the root layout by subtracting the root's
            // top offset from the y values only; the rectangle becomes the hole MaskView leaves
            // undimmed.
            var mask = new MaskView(Context, new RectF(pos[0], pos[1] - rootPos[1], pos[0] + targetBtn.Width, pos[1] + targetBtn.Height - rootPos[1]));
            rootLayout.AddView(mask);
            // upper triangle
            var triangle = new TriangleView(Context, 0);
            triangle.Id = View.GenerateViewId();
            var lp = new RelativeLayout.LayoutParams(Tools.ConvertDpToPixel(30), Tools.ConvertDpToPixel(20));
            triangle.LayoutParameters = lp;
            // Centers the 30 dp triangle under the control by subtracting half its width (15 dp)
            // from the control's horizontal center.
            triangle.SetX(pos[0] + targetBtn.Width / 2 - Tools.ConvertDpToPixel(15));
            // Placed 20 px below the control's bottom edge, in root layout coordinates.
            triangle.SetY(pos[1] + targetBtn.Height - rootPos[1] + 20);
            mask.AddView(triangle);

            var container = new RelativeLayout(Context);
            lp = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            // The card hugs the end side of the screen with 20 dp side margins, under the toolbar
            // control.
            lp.AddRule(LayoutRules.AlignParentEnd);
            lp.SetMargins(Tools.ConvertDpToPixel(20), 0, Tools.ConvertDpToPixel(20), 0);
            container.LayoutParameters = lp;
            // The card starts 20 dp below the triangle's top, which is the triangle's height, so
            // the two touch.
            container.SetY(pos[1] + targetBtn.Height - rootPos[1] + 20 + Tools.ConvertDpToPixel(20));
            container.Background = Common.PTools.GetRoundCornerBackground(Colour.C_5CBDFF.AndroidColor, 10);
            mask.AddView(container);

            var contContainer = new LinearLayout(Context);
            contContainer.LayoutParameters = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            contContainer.Orientation = Orientation.Vertical;
            container.AddView(contContainer);

            var title = new TextView(Context);
            title.SetText(Resource.String.drvTut2);
            title.SetTextSize(ComplexUnitType.Dip, 18);
            title.SetTextColor(Color.White);
            title.SetPadding(Tools.ConvertDpToPixel(20), Tools.ConvertDpToPixel(20), Tools.ConvertDpToPixel(20), Tools.ConvertDpToPixel(20));
            contContainer.AddView(title);

            var gotItBtn = new Button(Context);
            var btnLp = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, Tools.ConvertDpToPixel(50));
            btnLp.SetMargins(0, 0, 0, Tools.ConvertDpToPixel(20));
            btnLp.Gravity = GravityFlags.Center;
            gotItBtn.LayoutParameters = btnLp;
            var p = Tools.ConvertDpToPixel(15);
            gotItBtn.SetPadding(p, 0, p, 0);
            gotItBtn.SetBackgroundColor(Color.White);
            gotItBtn.SetText(Resource.String.drvTutGot);
            gotItBtn.SetTextColor(Colour.C_5CBDFF.AndroidColor);
            gotItBtn.Background = Common.PTools.GetRippleBackground(Color.White, Colour.C_5CBDFF.AndroidColor, 10);
            gotItBtn.SetAllCaps(false);
            contContainer.AddView(gotItBtn);
            gotItBtn.Click += (s, e) =>
            {
                rootLayout.RemoveView(mask);
                ShowIntro3();
            };
        }

        void ShowIntro3()
        {
            // Step 3 asks whether to turn on GPS tracking; the card wraps its content height,
            // unlike step 1.
            var mask = new MaskView(Context);
            rootLayout.AddView(mask);
            var container = new RelativeLayout(Context);
            int w = Math.Min(1080, (int)(Tools.ScreenWidthPixel * 0.8f));
            var containerLp = new RelativeLayout.LayoutParams(w, ViewGroup.LayoutParams.WrapContent);
            containerLp.AddRule(LayoutRules.CenterInParent);
            container.LayoutParameters = containerLp;
            container.Background = Common.PTools.GetRoundCornerBackground(Colour.C_5CBDFF.AndroidColor, 10);
            container.ClipToOutline = true;
            mask.AddView(container);
            var p = Tools.ConvertDpToPixel(20);

            var contContainer = new LinearLayout(Context);
            contContainer.LayoutParameters = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            contContainer.Orientation = Orientation.Vertical;
            container.AddView(contContainer);

            var title = new TextView(Context);
            title.SetText(Resource.String.drvTut3);
            title.SetTextSize(ComplexUnitType.Dip, 18);
            title.SetTextColor(Color.White);
            title.SetPadding(p, p, p, Tools.ConvertDpToPixel(10));
            contContainer.AddView(title);

            var body = new TextView(Context);
            body.SetText(Resource.String.drvTut4);
            body.SetTextSize(ComplexUnitType.Dip, 18);
            body.SetTextColor(Color.White);
            body.SetPadding(p, 0, p, Tools.ConvertDpToPixel(10));
            contContainer.AddView(body);

            var priTv = new TextView(Context);
            priTv.SetText(Resource.String.drvTut5);
            priTv.SetTextSize(ComplexUnitType.Dip, 18);
            priTv.SetTextColor(Color.White);
            priTv.SetPadding(p, 0, p, p);
            contContainer.AddView(priTv);
            var privacyTv = new TextView(Context);
            privacyTv.SetTextSize(ComplexUnitType.Dip, 18);
            privacyTv.SetTextColor(Color.White);
            privacyTv.SetPadding(p, 0, p, p);
            privacyTv.PaintFlags = PaintFlags.UnderlineText;
            privacyTv.SetText(Resource.String.drvTut7);
            // Tapping the underlined line opens the privacy page in whatever app handles a view
            // intent for the web link.
            privacyTv.Click += (s, e) =>
            {
                var uri = Android.Net.Uri.Parse("https://www.app-vendor.example/privacy/");
                var privacyIntent = new Intent(Intent.ActionView, uri);
                StartActivity(privacyIntent);
            };
            contContainer.AddView(privacyTv);

            var btnContainer = new LinearLayout(Context);
            btnContainer.Orientation = Orientation.Horizontal;
            contContainer.AddView(btnContainer);

            var margin = Tools.ConvertDpToPixel(15);

            var yesBtn = new Button(Context);
            var btnLp = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            btnLp.SetMargins(p, p, Tools.ConvertDpToPixel(10), p);
            // Both buttons have equal weight in the horizontal row, so they split its width
            // evenly; their inner margins are 10 dp and outer ones 20 dp.
            btnLp.Weight = 1;
            yesBtn.LayoutParameters = btnLp;
            yesBtn.SetPadding(margin, 0, margin, 0);
            yesBtn.SetBackgroundColor(Color.White);
            yesBtn.SetText(Resource.String.drvTut8);
            yesBtn.SetTextColor(Colour.C_5CBDFF.AndroidColor);
            yesBtn.Background = Common.PTools.GetRippleBackground(Color.White, Colour.C_5CBDFF.AndroidColor, 10);
            yesBtn.SetAllCaps(false);
            btnContainer.AddView(yesBtn);
            // Accepting marks the page visited, turns tracking on and schedules the location job
            // before any permission prompt, so scheduling happens whatever the permission result.
            yesBtn.Click += (s, e) =>
            {
                Session.VisitedDrivePage = true;
                Session.UseGPSTracker = true;
                Common.LocationJobService.Schedule(Context);
                rootLayout.RemoveView(mask);

                // The permission request only starts when the app lacks the "always" location
                // permission; otherwise the permission display is just refreshed.
                if (!Common.PTools.HasAlwaysPermission(Context))
                {
                    RequestLocationPermission(false);
                }
                else
                {
                    RefreshPermissionView();
                }
            };

            var noBtn = new Button(Context);
            btnLp = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            btnLp.SetMargins(Tools.ConvertDpToPixel(10), p, p, p);
            btnLp.Weight = 1;
            btnLp.Gravity = GravityFlags.Center;
            noBtn.LayoutParameters = btnLp;
            noBtn.SetPadding(margin, 0, margin, 0);
            noBtn.SetBackgroundColor(Color.White);
            noBtn.SetText(Resource.String.drvTut6);
            noBtn.SetTextColor(Colour.C_585D66.AndroidColor);
            noBtn.Background = Common.PTools.GetRippleBackground(Color.White, Colour.C_585D66.AndroidColor, 10);
            noBtn.SetAllCaps(false);
            btnContainer.AddView(noBtn);
            // Declining also marks the page visited but turns tracking off and schedules no job;
            // this is the last step of the chain.
            noBtn.Click += (s, e) => {
                Session.VisitedDrivePage = true;
                Session.UseGPSTracker = false;
                rootLayout.RemoveView(mask);
                RefreshPermissionView();
            };
        }

        /// <summary>
        /// Step 4 shows a looping tutorial video for pages that have trips; it is not part of the
        /// button chain of steps 1 to 3.
        /// </summary>
        void ShowIntro4()
        {
            var mask = new MaskView(Context);
            rootLayout.AddView(mask);

            var container = new RelativeLayout(Context);
            int w = Math.Min(1080, (int)(Tools.ScreenWidthPixel * 0.8f));
            var containerLp = new RelativeLayout.LayoutParams(w, ViewGroup.LayoutParams.WrapContent);
            containerLp.AddRule(LayoutRules.CenterInParent);
            container.LayoutParameters = containerLp;
            container.Background = Common.PTools.GetRoundCornerBackground(Colour.C_5CBDFF.AndroidColor, 10);
            container.ClipToOutline = true;
            mask.AddView(container);

            var p = Tools.ConvertDpToPixel(20);

            var contContainer = new LinearLayout(Context);
            contContainer.LayoutParameters = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            contContainer.Orientation = Orientation.Vertical;
            container.AddView(contContainer);

            var title = new TextView(Context);
            title.SetText(Resource.String.drvTut9);
            title.SetTextSize(ComplexUnitType.Dip, 18);
            title.SetTextColor(Color.White);
            title.SetPadding(p, p, p, Tools.ConvertDpToPixel(10));
            contContainer.AddView(title);

            var video = new VideoView(Context);
            video.SetVideoPath($"android.resource://{Context.PackageName}/{Resource.Raw.DriveTutorial}");
            // Restarting on completion makes the video loop for as long as the overlay is shown.
            video.Completion += (s, e) => { video.Start(); };
            video.Start();
            contContainer.AddView(video);

            var gotItBtn = new Button(Context);
            var btnLp = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, Tools.ConvertDpToPixel(50));
            btnLp.SetMargins(0, Tools.ConvertDpToPixel(20), 0, Tools.ConvertDpToPixel(20));
            btnLp.Gravity = GravityFlags.Center;
            gotItBtn.LayoutParameters = btnLp;
            var p2 = Tools.ConvertDpToPixel(15);
            gotItBtn.SetPadding(p2, 0, p2, 0);
            gotItBtn.SetBackgroundColor(Color.White);
            gotItBtn.SetText(Resource.String.drvTut10);
            gotItBtn.SetTextColor(Colour.C_5CBDFF.AndroidColor);
            gotItBtn.Background = Common.PTools.GetRippleBackground(Color.White, Colour.C_5CBDFF.AndroidColor, 10);
            contContainer.AddView(gotItBtn);
            gotItBtn.Click += (s, e) =>
            {
                // Setting this flag stops Populate from showing this step again.
                Session.VisitedDrivePageData = true;
                rootLayout.RemoveView(mask);
            };
        }
    }

    /// <summary>
    /// Full-screen overlay that dims everything beneath it and, when given a rectangle, leaves that
    /// area undimmed as a spotlight.
    /// </summary>
    class MaskView : RelativeLayout
    {
        RectF targetRect = null;
        public MaskView (Context context, RectF rect = null) : base(context)
        {
            var lp = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            LayoutParameters = lp;
            targetRect = rect;
            // An empty click handler makes the view clickable, so taps on the overlay are consumed
            // instead of reaching the page underneath.
            Click += (s, e) => { };
        }
        protected override void DispatchDraw(Canvas canvas)
        {
            if (targetRect != null)
            {
                Path path = new Path();

                // Eight values give an x and y radius for each of the four corners, here 10 px
                // everywhere.
                float[] outerRadii = new float[8] { 10f, 10f, 10f, 10f, 10f, 10f, 10f, 10f };

                path.AddRoundRect(targetRect, outerRadii, Path.Direction.Cw);

                // Clipping out a path needs API 26 or later; older versions get the same effect
                // with a difference clip.
                if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
                {
                    canvas.ClipOutPath(path);
                }
                else
                {
                    canvas.ClipPath(path, Region.Op.Difference);
                }
            }
            // Dims at 60% black; the clip above keeps the hole clear, and because the clip is
            // still set when children draw, children over the hole are cut too.
            canvas.DrawColor(Colour.Black.Alpha(0.6f).AndroidColor);
            // Children are drawn after the dim color, so the card and triangle appear at full
            // brightness.
            base.DispatchDraw(canvas);
        }
    }
    /// <summary>
    /// Draws a filled triangle in the tutorial's blue that fills the view's bounds, pointing the
    /// way chosen by its direction value.
    /// </summary>
    class TriangleView : View
    {
        int Direction;
        public TriangleView (Context context, int direction) : base (context)
        {
            Direction = direction;
        }

        /// <summary>
        /// Direction 0 draws an apex at the top center, and 2 draws it at the bottom center; 3 and
        /// any other value leave the path empty so only the base drawing appears.
        /// </summary>
        public override void Draw(Canvas canvas)
        {
            base.Draw(canvas);
            var width = canvas.Width;
            var height = canvas.Height;

            Path path = new Path();
            switch (Direction)
            {
                case 0:
                    {
                        path.MoveTo(width / 2, 0);
                        path.LineTo(width, height);
                        path.LineTo(0, height);
                        // The closing move does not draw an edge; filling closes the shape on its
                        // own.
                        path.MoveTo(width / 2, 0);
                        break;
                    }
                case 2:
                    {
                        path.MoveTo(0, 0);
                        path.LineTo(width, 0);
                        path.LineTo(width / 2, height);
                        path.MoveTo(0, 0);
                        break;
                    }
                case 3: break;
            }

            // A new paint is built on every draw; fill and stroke together give the triangle a
            // solid shape with smoothed edges.
            Paint paint = new Paint();
            paint.SetStyle(Paint.Style.FillAndStroke);
            paint.Color = Colour.C_5CBDFF.AndroidColor;
            paint.AntiAlias = true;

            canvas.DrawPath(path, paint);
        }
    }
}
