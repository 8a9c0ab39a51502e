/*
 * Builds a dashboard fragment with a toolbar, a four-tab strip and one scrolling page per tab and
 * per view mode, each built only when first needed. Mode "a" is chosen for accounting or approver
 * sessions and "u" otherwise, and a toolbar button flips between the two. Tab changes and mode
 * flips both go through SwitchSegment, which hides every existing page and calls the matching Show
 * method to reveal or build its page. Every page gets its data from one shared
 * DashboardController, whose callbacks fill in the charts, totals and table rows. The two
 * pie-chart pages cache a chart pair for the current year and one for the previous year in fields
 * that LoadA1Chart and LoadU1Chart read and write, and both pages share the currency-code fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using Google.Android.Material.Tabs;
using Microcharts;
using SharedCode;
using SharedCode.Entity;
using SharedCode.Controller;
using ObviLin.Droid.Controls;
using ObviLin.Droid.Common;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;
using R = ObviLin.Droid.Resource;

namespace ObviLin.Droid.Activities
{
	/// <summary>
	/// Once a page is built it stays in rootLayout for the fragment's lifetime, because nothing in
	/// this class removes a view. Switching tabs or modes only changes Visibility, and each Show
	/// method uses its page field being null as the "not built yet" flag.
	/// </summary>
	class DashboardPage : CommonFragmentActivity
	{
		//=======================Common======================
		/*
		 * currentDashboardView
		 * a for admin
		 * u for user
		*/
		private string currentDashboardView;
		/// <summary>
		/// a0 to a2 hold the mode "a" pages for tabs 0 to 2, and u0 to u3 hold the mode "u" pages
		/// for tabs 0 to 3. Mode "a" has no page of its own for tab 3: ShowA3 reuses u3.
		/// </summary>
		private ScrollView a0, a1, a2;
		private ScrollView u0, u1, u2, u3;

		/// <summary>
		/// Pie charts are cached in pairs. Suffix 00 is the calendar-year chart and 01 the
		/// fiscal-year chart for currentYear; 10 and 11 are the same two charts for previousYear.
		/// The u1 fields follow the same scheme. A pair stays null until its load callback runs,
		/// and the loaders treat either half being null as "not loaded".
		/// </summary>
		DonutChart a1c00, a1c01; //Chart for admin see my dashboard chart Submitted Amt Ytd
		DonutChart a1c10, a1c11; //Chart for admin see my dashboard chart Submitted Amt Ytd
		DonutChart u1c00, u1c01; //Chart for user see my dashboard chart Submitted Amt Ytd
		DonutChart u1c10, u1c11; //Chart for user see my dashboard chart My Reports Type
		/// <summary>
		/// The one ChartView on each pie page. The loaders swap which cached DonutChart it shows,
		/// and set it to null while a pair is loading.
		/// </summary>
		ChartView a1c, u1c;
		/// <summary>
		/// On each page, the s0 buttons choose the year (b0 reads currentYear data, b1 reads
		/// previousYear data) and the s1 buttons choose calendar data (b0) or fiscal data (b1), as
		/// LoadA1Chart and LoadU1Chart read them.
		/// </summary>
		RadioButton a1s0b0, a1s0b1; //Segment 0 button admin
		RadioButton a1s1b0, a1s1b1; //Segment 1 button admin
		RadioButton u1s0b0, u1s0b1; //Segment 0 button user
		RadioButton u1s1b0, u1s1b1; //Segment 1 button user
		/// <summary>
		/// Label0 and Label1 are captions whose text the loaders switch between plain and
		/// previous-year wording. Label2 and Label3 show the calendar-year and fiscal-year totals,
		/// formatted with the loaded currency code.
		/// </summary>
		private TextView a1Label0, a1Label1, a1Label2, a1Label3; //Headers for admin see my dashboard
        private TextView u1Label0, u1Label1, u1Label2, u1Label3; //Headers for user see my dashboard
        /// <summary>
        /// Totals from the last completed load for each year, kept so that a cached redisplay can
        /// rewrite the labels without a request.
        /// </summary>
        private decimal a1YearTotal0, a1YearTotal1; //Total amount for admin see my dashboard chart Submitted Amt Ytd
		private decimal a1FiscalYearTotal0, a1FiscalYearTotal1;//Fiscal Total amount for admin see my dashboard chart Submitted Amt Ytd
		private decimal u1YearTotal0, u1YearTotal1; //Total amount for user see my dashboard chart Submitted Amt Ytd
		private decimal u1FiscalYearTotal0, u1FiscalYearTotal1; //Total amount for user see my dashboard chart Submitted Amt Ytd
		/// <summary>
		/// Both pie pages share these two fields. A currentYear load from either LoadA1Chart or
		/// LoadU1Chart writes currencyCode0, and a previousYear load writes currencyCode1. The
		/// cached branches read them back, so whichever load for that year ran last decides the
		/// code.
		/// </summary>
		private string currencyCode0, currencyCode1; //Country currency code for admin see my dashboard stack chart
		/// <summary>
		/// Per-category breakdown tables built by GenerateStackList, indexed like the chart fields.
		/// Once loaded, only one of a page's four tables is visible at a time.
		/// </summary>
		private TableLayout a1Stack00, a1Stack01; //Stack for admin see my dashboard chart Submitted Amt Ytd
		private TableLayout a1Stack10, a1Stack11; //Stack for admin see my dashboard chart Submitted Amt Ytd
		private TableLayout u1Stack00, u1Stack01; //Stack for user see my dashboard chart Submitted Amt Ytd
		private TableLayout u1Stack10, u1Stack11; //Stack for user see my dashboard chart Submitted Amt Ytd

		private TabLayout tab;
        private DashboardController dashboardController;
        /// <summary>
        /// Evaluated once, from the UTC clock, when the fragment object is constructed, then passed
        /// as the year argument to LoadPieChartData. previousYear is always currentYear minus 1.
        /// </summary>
        private int currentYear = DateTime.UtcNow.Year;
        private int previousYear = DateTime.UtcNow.Year - 1;

		public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {

            // A new controller is created on each view creation, and every page's requests go
            // through this one instance.
            dashboardController = new DashboardController();

			// The mode is set from session roles each time the view is created: accounting or
			// approver users start in "a" and everyone else starts in "u". The toolbar toggle can
			// later flip it either way, whatever the role.
			currentDashboardView = (Session.IsAccounting || Session.IsApprover) ? "a" : "u";

			// The toolbar is built in code and gets a generated Id, because the tab strip below is
			// anchored to it with LayoutRules.Below.
			Toolbar tb = new Toolbar(this.Context);
			tb.Id = View.GenerateViewId();
			tb.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
			tb.SetTitleTextColor(Android.Graphics.Color.White);
			tb.SetBackgroundColor(SharedCode.Colour.C_5CBDFF.AndroidColor);
			// The title is a localized format string, filled with the session user name.
			tb.Title = Lang.Text(R.String.WelcomeUser, new object[] { Session.UserName });

			// The menu item's id is generated at run time, so the click handler compares against
			// btnSwitchUser.ItemId instead of a resource id.
			IMenuItem btnSwitchUser = tb.Menu.Add(0, View.GenerateViewId(), 0, R.String.Acti_SwitchUser);
			// ShowAsAction.Always keeps the switch icon on the bar instead of moving it into the
			// overflow menu.
			btnSwitchUser.SetIcon(R.Drawable.switchuser).SetShowAsActionFlags(ShowAsAction.Always);
			btnSwitchUser.Icon.SetTint(Android.Graphics.Color.White);

			rootLayout.AddView(tb);
			// The handler is attached after the toolbar is in rootLayout. It refers to the tab
			// field, which is assigned further down.
			tb.MenuItemClick += (object s, Toolbar.MenuItemClickEventArgs e) =>
			{
				if (e.Item.ItemId == btnSwitchUser.ItemId)
				{
					// Flipping the mode rebuilds nothing. SwitchSegment hides all pages and shows
					// or builds the other mode's page for the same tab, so the pages of both modes
					// collect in rootLayout and are reused on later flips.
					currentDashboardView = currentDashboardView == "a" ? "u" : "a";
					SwitchSegment(tab.SelectedTabPosition);
				}
			};

			tab = new TabLayout(this.Context);
			tab.Id = View.GenerateViewId();
			// The tab strip sits directly under the toolbar. Every page below is anchored under
			// tab.Id and stretched to the parent's bottom.
			RelativeLayout.LayoutParams pageIndicatorLP = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
			pageIndicatorLP.AddRule(LayoutRules.Below, tb.Id);
			tab.LayoutParameters = pageIndicatorLP;
			// Tabs are inserted at explicit positions, and only position 1 is created selected. As
			// a result the first page shown is tab 1, which is ShowA1 or ShowU1 depending on the
			// mode.
			tab.AddTab(tab.NewTab().SetIcon(R.Drawable.icon_submittedamt), 0, false);
			tab.AddTab(tab.NewTab().SetIcon(R.Drawable.icon_myreports), 1, true);
			tab.AddTab(tab.NewTab().SetIcon(R.Drawable.icon_pendingdays), 2, false);
			tab.AddTab(tab.NewTab().SetIcon(R.Drawable.icon_workdocs), 3, false);
			tab.SetBackgroundColor(SharedCode.Colour.C_FAFAFA.AndroidColor);
			tab.SetSelectedTabIndicatorColor((int)SharedCode.Colour.C_5CBDFF.AndroidColor);

			// ColorStateList uses the first state set that matches, so the selected state must
			// come before the empty catch-all set. With the order reversed, every icon would be
			// grey.
			int[][] states = new int[][]{
				new int[] { Android.Resource.Attribute.StateSelected }, // checked
				new int[] { }                          // unchecked
			};

			int[] colors = new int[]{
				(int)SharedCode.Colour.C_5CBDFF.AndroidColor,
				(int)SharedCode.Colour.C_9A9A9A.AndroidColor
			};

			var tabIconColorList = new Android.Content.Res.ColorStateList(states, colors);
			tab.TabIconTint = tabIconColorList;
			// A single empty state set matches every state, so the ripple is always the accent
			// colour.
			tab.TabRippleColor = new Android.Content.Res.ColorStateList(new int[][] { new int[] { } }, new int[] { (int)SharedCode.Colour.C_5CBDFF.AndroidColor });
			rootLayout.AddView(tab);
			// TabLayout raises TabSelected only when the selection changes. Tapping the tab that
			// is already selected does not run SwitchSegment again.
			tab.TabSelected += (s, e) => {
				SwitchSegment(e.Tab.Position);
			};

			// The base implementation is called after the toolbar and tabs are added to rootLayout
			// and before the first page is built, and its result is what this method returns.
			View r = base.OnCreateView(inflater, container, savedInstanceState);

			// Builds the page for the tab created selected (position 1), so the dashboard has
			// content when it opens.
			SwitchSegment(tab.SelectedTabPosition);

			return r;
		}

		public override void OnResume()
		{
			base.OnResume();
		}

		/// <summary>
		/// Hides every page that exists, then shows or lazily builds the one for this position in
		/// the current view. Positions outside 0–3 leave every page hidden. Pages built from an
		/// asynchronous callback (A0, U0, U3) are added to rootLayout when the callback runs, and
		/// are shown only if their tab is still the selected one.
		/// </summary>
		private void SwitchSegment(int position)
		{
			// Every page is hidden first, including the other mode's pages. Each Show method only
			// ever makes its own page visible, so without this step the previous page would stay
			// on screen under the new one.
			if (a0 != null) a0.Visibility = ViewStates.Gone;
			if (a1 != null) a1.Visibility = ViewStates.Gone;
			if (a2 != null) a2.Visibility = ViewStates.Gone;
			if (u0 != null) u0.Visibility = ViewStates.Gone;
			if (u1 != null) u1.Visibility = ViewStates.Gone;
			if (u2 != null) u2.Visibility = ViewStates.Gone;
			if (u3 != null) u3.Visibility = ViewStates.Gone;
			// The mode is compared as a string. Any value other than "a" takes the "u" branch.
			if (currentDashboardView == "a")
			{
				if (position == 0)
				{
					ShowA0();
				}
				else if (position == 1)
				{
					ShowA1();
				}
				else if (position == 2)
				{
					ShowA2();
				}
				else if (position == 3)
				{
					ShowA3();
				}
			}
			else
			{
				if (position == 0)
				{
					ShowU0();
				}
				else if (position == 1)
				{
					ShowU1();
				}
				else if (position == 2)
				{
					ShowU2();
				}
				else if (position == 3)
				{
					ShowU3();
				}
			}
		}

		/// <summary>
		/// Reports awaiting the user's approval. The page is created inside the load callback, so
		/// a0 stays null until data arrives. Each visit to this tab before the data arrives starts
		/// another load, but only the first completed load adds a ScrollView.
		/// </summary>
		private void ShowA0()
		{
			if (a0 == null)
			{
				// The second argument here is null, where other loads pass an empty handler. If
				// the success callback never runs, a0 stays null and the next visit to tab 0
				// starts another request.
				dashboardController.LoadReportsToApproveData((List<ReportEntity> list) => {
					if (a0 != null) return;
					a0 = new ScrollView(this.Context);
					RelativeLayout.LayoutParams scrollLayout = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, RelativeLayout.LayoutParams.WrapContent);
					scrollLayout.AddRule(LayoutRules.Below, tab.Id);
					scrollLayout.AddRule(LayoutRules.AlignParentBottom);
					a0.LayoutParameters = scrollLayout;
					// Visibility is decided from the mode and tab at callback time, because the
					// user may have moved elsewhere while the data loaded. In that case the page
					// is still added, just hidden.
					a0.Visibility = currentDashboardView == "a" && tab.SelectedTabPosition == 0 ? ViewStates.Visible : ViewStates.Gone;
					rootLayout.AddView(a0);
					//--TableLayout-------------------------------
					int t = Tools.ConvertDpToPixel(10);
					int tspace = Tools.ConvertDpToPixel(15);
					// A single TableLayout holds the title, the column header, one row per report,
					// and the total and footer rows.
					TableLayout tb = new TableLayout(this.Context);
					var tableLayoutLP = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
					tb.LayoutParameters = tableLayoutLP;
					a0.AddView(tb);
					//--Title--
					TextView TitleLabel = new TextView(this.Context);
					TitleLabel.SetPadding(0, tspace, 0, tspace);
					TitleLabel.SetText(R.String.Dash_RequireApproval);
					TitleLabel.SetTextColor(SharedCode.Colour.C_2B2B2B.AndroidColor);
					TitleLabel.SetTextSize(Android.Util.ComplexUnitType.Dip, 16);
					TitleLabel.SetTypeface(Typeface.Default, Android.Graphics.TypefaceStyle.Bold);
					TitleLabel.TextAlignment = TextAlignment.Center;
					tb.AddView(TitleLabel);
					//--List--
					tb.StretchAllColumns = true;
					// Header row of three localized captions. The boolean argument is true here
					// and false for the data rows.
					tb.AddView(ViewItem.GenerateItem3Col(this.Context,
						Lang.Text("m_084", new object[] { }), Lang.Text("m_263", new object[] { }),
						Lang.Text("m_015", new object[] { }), true, 14, null, null,
						15, 10, 10, null));
					int i = 0;
					decimal amt = 0;
					var countryCode = "";
					bool countryCodeMultiple = false;
					// Builds one row per report and, in the same pass, the count, the amount total
					// and the common currency code.
					foreach (var f in list)
					{
						var fi = f;
						// Row shading alternates by index: i = 0 gets C_DDDDDD, i = 1 gets
						// C_FAFAFA, and so on. Each amount is formatted with its own report's
						// country code.
						var v = ViewItem.GenerateItem3Col(this.Context, fi.DaysPending.ToString(), fi.SubmittedBy, Currency.GetCurrencyString(fi.UserTotal, fi.CountryLetterCode), false, 14, i % 2 == 0 ? SharedCode.Colour.C_DDDDDD : SharedCode.Colour.C_FAFAFA, null, 15, 10, 10);
						tb.AddView(v);

						// The total adds UserTotal across all reports, whatever their currencies.
						amt += fi.UserTotal;
						// Checks whether every report shares one code, so the total can be
						// formatted with it. While countryCode is empty, the next report's code is
						// taken. A later code that differs empties countryCode and sets the flag,
						// which stops further checks. Example: codes X, X, Y leave countryCode as
						// X after two rows, then empty with the flag set after the third.
						if (countryCodeMultiple == false)
						{
							if (countryCode == "")
							{
								countryCode = fi.CountryLetterCode;
							}
							if (fi.CountryLetterCode != countryCode)
							{
								countryCode = "";
								countryCodeMultiple = true;
							}
						}

						i++;
						// fi is captured for each row, so tapping a row shows a toast with that
						// report's title.
						v.Click += (object s, EventArgs e) =>
						{
							Toast.MakeText(this.Context, fi.ReportTitle, ToastLength.Short).Show();
						};
					}
					// i counts the report rows added, so zero means the list was empty. The
					// placeholder message takes the place of the rows, and the total rows below
					// are still added, showing a count of 0.
					if (i == 0)
					{
						TextView list_null = new TextView(this.Context);
						list_null.SetPadding(0, tspace + tspace, 0, tspace + tspace);
						list_null.SetText(R.String.Dash_NoRequireApproval);
						list_null.SetTextColor(SharedCode.Colour.C_363636.AndroidColor);
						list_null.TextAlignment = TextAlignment.Center;
						tb.AddView(list_null);
					}
					//--Total--
					tb.AddView(ViewItem.GenerateLine(this.Context));
					// Total row: the report count and the summed amount, formatted with the common
					// code or with the emptied one when codes differed.
					tb.AddView(ViewItem.GenerateItem3Col(this.Context,
						Lang.Text("m_298", new object[] { }), i.ToString(), Currency.GetCurrencyString(amt, countryCode), false,
						16, null, Colour.FromHex("#285eb8"),
						15, 10, 0));
					// Two more rows follow the total: a localized pair of captions, then a blank
					// row that leaves padding at the bottom of the scroll area.
					tb.AddView(ViewItem.GenerateItem3Col(this.Context,
						"", Lang.Text("m_194", new object[] { }), Lang.Text("m_314", new object[] { }), false,
						16, null, SharedCode.Colour.C_363636,
						15, 0, 10));
					tb.AddView(ViewItem.GenerateItem3Col(this.Context,
						"", "", "", false,
						14, null, null,
						15, 10, 10));
				}, null, new Loading(this.Activity));
			}
			else
			{
				a0.Visibility = ViewStates.Visible;
			}
		}

		/// <summary>
		/// Pie chart page with two radio groups. Segment 0 chooses between the current-year request
		/// (first button) and the previous-year request (second button), and segment 1 chooses
		/// calendar-year or fiscal-year data. Built synchronously, so a1 is set before any data
		/// loads. On later visits it calls LoadA1Chart() with the page layout, which re-points the
		/// chart and visibilities at cached data, or loads and attaches any missing pair.
		/// </summary>
		private void ShowA1()
		{
			//Selection//////////////////////////////////////////////////////////////////////
			if (a1 == null)
			{
				// Built in the same call, so a1 is non-null from here on and later visits take the
				// else branch even while data is still loading.
				a1 = new ScrollView(this.Context);
				RelativeLayout.LayoutParams scrollLayout = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, RelativeLayout.LayoutParams.MatchParent);
				scrollLayout.AddRule(LayoutRules.Below, tab.Id);
				scrollLayout.AddRule(LayoutRules.AlignParentBottom);
				a1.LayoutParameters = scrollLayout;
				rootLayout.AddView(a1);

				// dp values converted to pixels for this device: m is 4dp, mMore 10dp, tspace 15dp
				// and bottom 18dp.
				var m = Tools.ConvertDpToPixel(4);
				var mMore = Tools.ConvertDpToPixel(10);
				var tspace = Tools.ConvertDpToPixel(15);
				var bottom = Tools.ConvertDpToPixel(18);
				// This vertical LinearLayout is the ScrollView's only child. The else branch
				// fetches it with GetChildAt(0), and the loaders append stack tables to its end.
				var layout = new LinearLayout(this.Context);
				layout.Id = View.GenerateViewId();
				var lp = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, RelativeLayout.LayoutParams.MatchParent);
				layout.LayoutParameters = lp;
				layout.Orientation = Orientation.Vertical;
				a1.AddView(layout);

				var YearLabel = new TextView(this.Context);
				YearLabel.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
				YearLabel.SetPadding(0, tspace, 0, tspace);
				YearLabel.SetText(R.String.Dash_SubmittedAmtYtd);
				YearLabel.SetTextColor(SharedCode.Colour.C_2B2B2B.AndroidColor);
				YearLabel.SetTextSize(Android.Util.ComplexUnitType.Dip, 16);
				YearLabel.SetTypeface(Typeface.Default, Android.Graphics.TypefaceStyle.Bold);
				YearLabel.TextAlignment = TextAlignment.Center;
				layout.AddView(YearLabel);

				// A fixed 330dp-high view whose Chart property LoadA1Chart swaps.
				a1c = new ChartView(this.Context);
				a1c.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, Tools.ConvertDpToPixel(330));
				layout.AddView(a1c);

				var InfoLabel = new TextView(this.Context);
				InfoLabel.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
				InfoLabel.SetPadding(0, m, 0, mMore);
				InfoLabel.SetText(R.String.Dash_SubmittedAmtYtdInfo);
				InfoLabel.SetTextColor(SharedCode.Colour.C_363636.AndroidColor);
				InfoLabel.SetTextSize(Android.Util.ComplexUnitType.Dip, 14);
				InfoLabel.TextAlignment = TextAlignment.Center;
				layout.AddView(InfoLabel);

				TableLayout TotalTable = new TableLayout(this.Context);
				TotalTable.LayoutParameters = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
				TotalTable.StretchAllColumns = false;
				TotalTable.ShrinkAllColumns = false;
				// A row split into two equal halves: WeightSum 2 and two children of width 0 and
				// weight 1 share the width, with a 1dp divider between them.
				TableRow rowLabel = new TableRow(this.Context);
				rowLabel.SetGravity(GravityFlags.Center);
				rowLabel.SetPadding(0, m, 0, bottom);
				rowLabel.WeightSum = 2;

				RelativeLayout labelView0 = new RelativeLayout(this.Context);
				TableRow.LayoutParams labelView0LP = new TableRow.LayoutParams(0, ViewGroup.LayoutParams.WrapContent);
				labelView0LP.Weight = 1;
				labelView0.LayoutParameters = labelView0LP;
				labelView0.SetGravity(GravityFlags.Center);
				// A caption whose text LoadA1Chart rewrites to the plain or previous-year calendar
				// wording.
				a1Label0 = new TextView(this.Context);
				a1Label0.Id = View.GenerateViewId();
				a1Label0.SetText(R.String.Dash_CalendarYear);
				RelativeLayout.LayoutParams contentItemLP1 = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
				contentItemLP1.AddRule(LayoutRules.CenterHorizontal);
				a1Label0.LayoutParameters = contentItemLP1;
				a1Label0.SetPadding(m, m, m, m);
				a1Label0.SetTextColor(SharedCode.Colour.C_888888.AndroidColor);
				labelView0.AddView(a1Label0);
				// Placed under a1Label0 through LayoutRules.Below, which is why a1Label0 needs a
				// generated Id. LoadA1Chart sets its text to the calendar-year total.
				a1Label2 = new TextView(this.Context);
				a1Label2.Id = View.GenerateViewId();
				RelativeLayout.LayoutParams contentItemLP2 = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
				contentItemLP2.AddRule(LayoutRules.CenterHorizontal);
				contentItemLP2.AddRule(LayoutRules.Below, a1Label0.Id);
				a1Label2.LayoutParameters = contentItemLP2;
				a1Label2.SetPadding(m, m, m, m);
				a1Label2.SetTextColor(Colour.FromHex("#13C84A").AndroidColor);
				a1Label2.SetTextSize(Android.Util.ComplexUnitType.Dip, 18);
				a1Label2.SetTypeface(Typeface.Default, Android.Graphics.TypefaceStyle.Bold);
				labelView0.AddView(a1Label2);

				RelativeLayout labelView1 = new RelativeLayout(this.Context);
				labelView0LP = new TableRow.LayoutParams(0, ViewGroup.LayoutParams.WrapContent);
				labelView0LP.Weight = 1;
				labelView1.LayoutParameters = labelView0LP;
				labelView1.SetGravity(GravityFlags.Center);
				// The right half repeats the left-half structure for the fiscal-year caption and
				// total.
				a1Label1 = new TextView(this.Context);
				a1Label1.Id = View.GenerateViewId();
				a1Label1.SetText(R.String.ExpenseDate_FiscalYear);
				RelativeLayout.LayoutParams contentItemLP3 = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
				contentItemLP3.AddRule(LayoutRules.CenterHorizontal);
				a1Label1.LayoutParameters = contentItemLP3;
				a1Label1.SetPadding(m, m, m, m);
				a1Label1.SetTextColor(SharedCode.Colour.C_888888.AndroidColor);
				labelView1.AddView(a1Label1);
				// LoadA1Chart sets its text to the fiscal-year total.
				a1Label3 = new TextView(this.Context);
				a1Label3.Id = View.GenerateViewId();
				RelativeLayout.LayoutParams contentItemLP4 = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
				contentItemLP4.AddRule(LayoutRules.CenterHorizontal);
				contentItemLP4.AddRule(LayoutRules.Below, a1Label1.Id);
				a1Label3.LayoutParameters = contentItemLP4;
				a1Label3.SetPadding(m, m, m, m);
				a1Label3.SetTextColor(Colour.FromHex("#4A8EFF").AndroidColor);
				a1Label3.SetTextSize(Android.Util.ComplexUnitType.Dip, 18);
				a1Label3.SetTypeface(Typeface.Default, Android.Graphics.TypefaceStyle.Bold);
				labelView1.AddView(a1Label3);

				// A 1dp-wide view with a background colour acts as the vertical divider between
				// the halves.
				TextView tsplit = new TextView(this.Context);
				TableRow.LayoutParams tsplitLP = new TableRow.LayoutParams(Tools.ConvertDpToPixel(1), ViewGroup.LayoutParams.MatchParent);
				tsplit.LayoutParameters = tsplitLP;
				tsplit.SetBackgroundColor(SharedCode.Colour.C_E7E7E7.AndroidColor);
				rowLabel.AddView(labelView0);
				rowLabel.AddView(tsplit);
				rowLabel.AddView(labelView1);
				TotalTable.AddView(rowLabel);

				layout.AddView(TotalTable);

				//Radio button
				Android.Content.Res.ColorStateList colorStateList = new Android.Content.Res.ColorStateList(
					new int[][] {
						new int[] {Android.Resource.Attribute.StateChecked},
						new int[] {}
					},
					new int[] {
						(int)SharedCode.Colour.C_5CBDFF.AndroidColor,
						(int)SharedCode.Colour.C_9A9A9A.AndroidColor
					}
				);

				RadioGroup rgSegment0 = new RadioGroup(this.Context);
				rgSegment0.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
				rgSegment0.SetGravity(GravityFlags.Center);
				rgSegment0.Orientation = Orientation.Horizontal;

				a1s0b0 = new RadioButton(this.Context);
				a1s0b0.SetText(R.String.User_title);
				a1s0b0.SetTextColor(SharedCode.Colour.C_2B2B2B.AndroidColor);
				a1s0b0.ButtonTintList = colorStateList;
				a1s0b0.SetPadding(0, 0, tspace, 0);
				rgSegment0.AddView(a1s0b0);

				a1s0b1 = new RadioButton(this.Context);
				a1s0b1.SetText(R.String.Country_Title);
				a1s0b1.SetTextColor(SharedCode.Colour.C_2B2B2B.AndroidColor);
				a1s0b1.ButtonTintList = colorStateList;
				rgSegment0.AddView(a1s0b1);

				// The radio groups are added to TotalTable, not to layout, so they sit under the
				// totals row inside the same table.
				TotalTable.AddView(rgSegment0);
				//--
				RadioGroup rgSegment1 = new RadioGroup(this.Context);
				rgSegment1.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
				rgSegment1.SetGravity(GravityFlags.Center);
				rgSegment1.Orientation = Orientation.Horizontal;

				// LoadA1Chart rewrites the captions of both segment 1 buttons whenever the year
				// button changes.
				a1s1b0 = new RadioButton(this.Context);
				a1s1b0.SetText(R.String.Dash_CalendarYear);
				a1s1b0.SetTextColor(SharedCode.Colour.C_2B2B2B.AndroidColor);
				a1s1b0.ButtonTintList = colorStateList;
				a1s1b0.SetPadding(0, 0, tspace, 0);
				rgSegment1.AddView(a1s1b0);

				a1s1b1 = new RadioButton(this.Context);
				a1s1b1.SetText(R.String.ExpenseDate_FiscalYear);
				a1s1b1.SetTextColor(SharedCode.Colour.C_2B2B2B.AndroidColor);
				a1s1b1.ButtonTintList = colorStateList;
				rgSegment1.AddView(a1s1b1);

				TotalTable.AddView(rgSegment1);
				//--
				layout.AddView(ViewItem.GenerateItem(this.Context, "", "", 1, false, null));

				// Set before the handlers are attached, so these first checks do not trigger
				// LoadA1Chart. The explicit call below does the first load, for the current year
				// and calendar data.
				a1s0b0.Checked = true;
				a1s1b0.Checked = true;

				// CheckedChange fires for both the button being checked and the one being
				// unchecked, so one tap runs LoadA1Chart twice. On a tap before the first load
				// completes, both runs see null charts and start requests, and only the first
				// completed request for each year adds stack tables. The handlers pass the
				// layout, so a load started from a tap can attach new stack tables.
				a1s0b0.CheckedChange += (s, e) => { LoadA1Chart(layout); };
				a1s0b1.CheckedChange += (s, e) => { LoadA1Chart(layout); };
				a1s1b0.CheckedChange += (s, e) => { LoadA1Chart(layout); };
				a1s1b1.CheckedChange += (s, e) => { LoadA1Chart(layout); };

				LoadA1Chart(layout);
			}
			else
			{
				// Passes the existing page layout, so a chart pair that is still missing gets its
				// stack tables attached when it loads.
				LoadA1Chart((LinearLayout)a1.GetChildAt(0));
			}

			// Made visible on both paths, because SwitchSegment has just hidden it.
			a1.Visibility = ViewStates.Visible;
		}

		/// <summary>
		/// Builds the average-days page once: a legend row, two line charts side by side, and the
		/// two averages below them, all filled by one LoadAveDaysData call. a2 is assigned before
		/// the request is made, so if the data never arrives, later visits take the else branch and
		/// only show the existing page without reloading.
		/// </summary>
		private void ShowA2()
		{
			if (a2 == null)
			{
				a2 = new ScrollView(this.Context);
				RelativeLayout.LayoutParams scrollLayout = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, RelativeLayout.LayoutParams.WrapContent);
				scrollLayout.AddRule(LayoutRules.Below, tab.Id);
				scrollLayout.AddRule(LayoutRules.AlignParentBottom);
				a2.LayoutParameters = scrollLayout;
				rootLayout.AddView(a2);

				var m = Tools.ConvertDpToPixel(4);
				var mMore = Tools.ConvertDpToPixel(10);
				var tspace = Tools.ConvertDpToPixel(15);
				var bottom = Tools.ConvertDpToPixel(18);
				var chartHeight = Tools.ConvertDpToPixel(280);
				//--------------------------------------------------------------------------
				TableLayout layout = new TableLayout(this.Context);
				layout.Id = View.GenerateViewId();
				var lp = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
				layout.LayoutParameters = lp;
				layout.StretchAllColumns = true;
				layout.SetColumnStretchable(1, false);
				a2.AddView(layout);


				var TitleLabel = new TextView(this.Context);
				TitleLabel.SetPadding(0, tspace, 0, tspace);
				TitleLabel.SetText(R.String.Dash_AvgDaysSubmitReport);
				TitleLabel.SetTextColor(SharedCode.Colour.C_2B2B2B.AndroidColor);
				TitleLabel.SetTextSize(Android.Util.ComplexUnitType.Dip, 16);
				TitleLabel.SetTypeface(Typeface.Default, Android.Graphics.TypefaceStyle.Bold);
				TitleLabel.TextAlignment = TextAlignment.Center;
				layout.AddView(TitleLabel);

				//--Head Label
				TableRow rowHeadLabel = new TableRow(this.Context);
				rowHeadLabel.SetGravity(GravityFlags.Center);

				RelativeLayout LeftLabel = new RelativeLayout(this.Context);
				TableRow.LayoutParams o1 = new TableRow.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
				// The explicit Column values (0 here, 2 for the right label) leave column 1 empty
				// in the legend row, lining it up with the divider column below.
				o1.Column = 0;
				LeftLabel.LayoutParameters = o1;
				LeftLabel.SetGravity(GravityFlags.Center);
				TextView lMark = new TextView(this.Context);
				lMark.Id = View.GenerateViewId();
				// A solid square marker: a gradient with the same colour at both ends, corners
				// rounded by m, sized bottom by bottom (18dp). Its colour matches the average
				// figure below it.
				GradientDrawable shapeMark1 = new GradientDrawable(GradientDrawable.Orientation.TopBottom,
					new int[] { (int)SharedCode.Colour.C_FF7E00.AndroidColor, (int)SharedCode.Colour.C_FF7E00.AndroidColor });
				shapeMark1.SetCornerRadius(m);
				lMark.Background = shapeMark1;
				RelativeLayout.LayoutParams rlayout00 = new RelativeLayout.LayoutParams(bottom, bottom);
				rlayout00.AddRule(LayoutRules.CenterVertical);
				lMark.LayoutParameters = rlayout00;
				LeftLabel.AddView(lMark);

				TextView lsubMark = new TextView(this.Context);
				lsubMark.Id = View.GenerateViewId();
				lsubMark.SetText(R.String.ReportStatus_Draft);
				RelativeLayout.LayoutParams rlayout01 = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
				rlayout01.AddRule(LayoutRules.EndOf, lMark.Id);
				rlayout01.AddRule(LayoutRules.CenterVertical);
				lsubMark.LayoutParameters = rlayout01;
				lsubMark.SetPadding(m, m, m, m);
				lsubMark.SetTextColor(SharedCode.Colour.C_363636.AndroidColor);
				LeftLabel.AddView(lsubMark);

				rowHeadLabel.AddView(LeftLabel);

				RelativeLayout RightLabel = new RelativeLayout(this.Context);
				TableRow.LayoutParams o2 = new TableRow.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
				o2.Column = 2;
				RightLabel.LayoutParameters = o2;
				RightLabel.SetGravity(GravityFlags.Center);
				TextView rMark = new TextView(this.Context);
				rMark.Id = View.GenerateViewId();
				GradientDrawable shapeMark2 = new GradientDrawable(GradientDrawable.Orientation.TopBottom,
					new int[] { (int)SharedCode.Colour.C_9DC800.AndroidColor, (int)SharedCode.Colour.C_9DC800.AndroidColor });
				shapeMark2.SetCornerRadius(m);
				rMark.Background = shapeMark2;
				RelativeLayout.LayoutParams rlayout10 = new RelativeLayout.LayoutParams(bottom, bottom);
				rlayout10.AddRule(LayoutRules.CenterVertical);
				rMark.LayoutParameters = rlayout10;
				RightLabel.AddView(rMark);

				TextView rsubMark = new TextView(this.Context);
				rsubMark.Id = View.GenerateViewId();
				rsubMark.SetText(R.String.ReportStatus_Processed);
				RelativeLayout.LayoutParams rlayout11 = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
				rlayout11.AddRule(LayoutRules.EndOf, rMark.Id);
				rlayout11.AddRule(LayoutRules.CenterVertical);
				rsubMark.LayoutParameters = rlayout11;
				rsubMark.SetPadding(m, m, m, m);
				rsubMark.SetTextColor(SharedCode.Colour.C_363636.AndroidColor);
				RightLabel.AddView(rsubMark);

				rowHeadLabel.AddView(RightLabel);

				layout.AddView(rowHeadLabel);

				//--Chart
				TableRow rowChart = new TableRow(this.Context);
				rowChart.SetGravity(GravityFlags.Center);
				rowChart.SetPadding(0, m, 0, 0);

				// Each chart gets half the device width in pixels, taken from the system display
				// metrics and not from the fragment's own width. Example: a 1080 px wide screen
				// gives two 540 px charts.
				var displayWidthHalf = Resources.System.DisplayMetrics.WidthPixels / 2;
				ChartView cDraft = new ChartView(this.Context);
				TableRow.LayoutParams o3 = new TableRow.LayoutParams(displayWidthHalf, chartHeight);
				o3.Column = 0;
				cDraft.LayoutParameters = o3;
				rowChart.AddView(cDraft);

				ChartView cProcessed = new ChartView(this.Context);
				TableRow.LayoutParams o4 = new TableRow.LayoutParams(displayWidthHalf, chartHeight);
				o4.Column = 2;
				cProcessed.LayoutParameters = o4;
				rowChart.AddView(cProcessed);

				layout.AddView(rowChart);

				TextView YearLabel = new TextView(this.Context);
				YearLabel.SetPadding(0, m, 0, mMore);
				YearLabel.SetText(R.String.Dash_DraftToSubmitLastYear);
				YearLabel.SetTextColor(SharedCode.Colour.C_363636.AndroidColor);
				YearLabel.SetTextSize(Android.Util.ComplexUnitType.Dip, 14);
				YearLabel.TextAlignment = TextAlignment.Center;
				layout.AddView(YearLabel);

				TextView MonthLabel = new TextView(this.Context);
				MonthLabel.SetText(R.String.Dash_DraftToSubmitLast1Month);
				MonthLabel.SetTextColor(SharedCode.Colour.C_363636.AndroidColor);
				MonthLabel.SetTextSize(Android.Util.ComplexUnitType.Dip, 14);
				MonthLabel.TextAlignment = TextAlignment.Center;
				layout.AddView(MonthLabel);

				//--Average Day
				TableRow rowAveday = new TableRow(this.Context);
				rowAveday.Id = View.GenerateViewId();
				rowAveday.SetGravity(GravityFlags.Center);
				rowAveday.SetPadding(0, m, 0, bottom);

				RelativeLayout LeftAveDay = new RelativeLayout(this.Context);
				LeftAveDay.LayoutParameters = new TableRow.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
				LeftAveDay.SetGravity(GravityFlags.Center);
				TextView laveDayLabel0 = new TextView(this.Context);
				laveDayLabel0.Id = View.GenerateViewId();
				laveDayLabel0.SetText(R.String.Dash_AverageDays);
				RelativeLayout.LayoutParams rlayout20 = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
				rlayout20.AddRule(LayoutRules.CenterHorizontal);
				laveDayLabel0.LayoutParameters = rlayout20;
				laveDayLabel0.SetPadding(m, m, m, m);
				laveDayLabel0.SetTextColor(SharedCode.Colour.C_888888.AndroidColor);
				LeftAveDay.AddView(laveDayLabel0);

				TextView laveDayLabel1 = new TextView(this.Context);
				laveDayLabel1.Id = View.GenerateViewId();
				RelativeLayout.LayoutParams rlayout21 = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
				rlayout21.AddRule(LayoutRules.CenterHorizontal);
				rlayout21.AddRule(LayoutRules.Below, laveDayLabel0.Id);
				laveDayLabel1.LayoutParameters = rlayout21;
				laveDayLabel1.SetPadding(m, m, m, m);
				laveDayLabel1.SetTextColor(SharedCode.Colour.C_FF7E00.AndroidColor);
				laveDayLabel1.SetTextSize(Android.Util.ComplexUnitType.Dip, 18);
				laveDayLabel1.SetTypeface(Typeface.Default, Android.Graphics.TypefaceStyle.Bold);
				LeftAveDay.AddView(laveDayLabel1);

				RelativeLayout RightAveDay = new RelativeLayout(this.Context);
				RightAveDay.LayoutParameters = new TableRow.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
				RightAveDay.SetGravity(GravityFlags.Center);
				TextView raveDayLabel0 = new TextView(this.Context);
				raveDayLabel0.Id = View.GenerateViewId();
				raveDayLabel0.SetText(R.String.Dash_AverageDays);
				RelativeLayout.LayoutParams rlayout30 = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
				rlayout30.AddRule(LayoutRules.CenterHorizontal);
				raveDayLabel0.LayoutParameters = rlayout30;
				raveDayLabel0.SetPadding(m, m, m, m);
				raveDayLabel0.SetTextColor(SharedCode.Colour.C_888888.AndroidColor);
				RightAveDay.AddView(raveDayLabel0);

				TextView raveDayLabel1 = new TextView(this.Context);
				raveDayLabel1.Id = View.GenerateViewId();
				RelativeLayout.LayoutParams rlayout31 = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
				rlayout31.AddRule(LayoutRules.CenterHorizontal);
				rlayout31.AddRule(LayoutRules.Below, raveDayLabel0.Id);
				raveDayLabel1.LayoutParameters = rlayout31;
				raveDayLabel1.SetPadding(m, m, m, m);
				raveDayLabel1.SetTextColor(SharedCode.Colour.C_9DC800.AndroidColor);
				raveDayLabel1.SetTextSize(Android.Util.ComplexUnitType.Dip, 18);
				raveDayLabel1.SetTypeface(Typeface.Default, Android.Graphics.TypefaceStyle.Bold);
				RightAveDay.AddView(raveDayLabel1);

				TextView tspilt = new TextView(this.Context);
				TableRow.LayoutParams tsplitLP = new TableRow.LayoutParams(Tools.ConvertDpToPixel(1), ViewGroup.LayoutParams.MatchParent);
				tspilt.LayoutParameters = tsplitLP;
				tspilt.SetBackgroundColor(SharedCode.Colour.C_E7E7E7.AndroidColor);
				rowAveday.AddView(LeftAveDay);
				rowAveday.AddView(tspilt);
				rowAveday.AddView(RightAveDay);
				layout.AddView(rowAveday);

				//--Load Data
				dashboardController.LoadAveDaysData(
					(List<Entry> list0, float aveDays0, List<Entry> list1, float aveDays1) =>
					{
						// Both lists must be non-empty, because Enumerable.Max throws
						// InvalidOperationException on an empty sequence. The larger of the two
						// maxima is used for both charts, so they share one vertical scale.
						float maxValue = list0.Max(e => e.Value);
						maxValue = Math.Max(maxValue, list1.Max(e => e.Value));
						// Rounded up to a whole number and never below 1. Example: maxima of 2.3
						// and 4.6 give 5, and all-zero data gives 1 instead of a zero scale.
						maxValue = (float)Math.Max(Math.Ceiling(maxValue), 1);

						// Both charts get the same background, margin, label size and shared
						// MaxValue, so they differ only in their entries.
						var chart0 = new LineChart()
						{
							Entries = list0
						};
						chart0.BackgroundColor = SharedCode.Colour.C_FAFAFA.SKColor;
						chart0.Margin = 15;
						chart0.LabelTextSize = 34;
						chart0.MaxValue = maxValue;

						var chart1 = new LineChart()
						{
							Entries = list1
						};
						chart1.BackgroundColor = SharedCode.Colour.C_FAFAFA.SKColor;
						chart1.Margin = 15;
						chart1.LabelTextSize = 34;
						chart1.MaxValue = maxValue;

						// The callback writes into the chart views and labels created above, which
						// it captures as locals.
						cDraft.Chart = chart0;
						cProcessed.Chart = chart1;

						// Formatted to two decimal places with the current culture's separator, so
						// 3.456 becomes 3.46.
						laveDayLabel1.Text = aveDays0.ToString("0.00");
						raveDayLabel1.Text = aveDays1.ToString("0.00");
					},
					() => { }, new Loading(this.Activity));
			}
			else
			{
				a2.Visibility = ViewStates.Visible;
			}
		}

		/// <summary>
		/// Mode "a" shares the documents page with mode "u", so tab 3 shows u3 in either mode.
		/// </summary>
		private void ShowA3()
		{
			ShowU3();
		}

		/// <summary>
		/// Same shape and flow as ShowA0, but for the user's own pending reports. Rows show
		/// ReportTitle2 and Total instead of SubmittedBy and UserTotal, the empty message differs,
		/// and on arrival the page is visible only in mode "u" on tab 0. If no data arrives, u0
		/// stays null and the next visit loads again.
		/// </summary>
		private void ShowU0()
		{
			if (u0 == null)
			{
				dashboardController.LoadMyPendingReportsData((List<ReportEntity> list) => {
					if (u0 != null) return;
					u0 = new ScrollView(this.Context);
					RelativeLayout.LayoutParams scrollLayout = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, RelativeLayout.LayoutParams.WrapContent);
					scrollLayout.AddRule(LayoutRules.Below, tab.Id);
					scrollLayout.AddRule(LayoutRules.AlignParentBottom);
					u0.LayoutParameters = scrollLayout;
					// Visibility is decided at callback time from the mode and tab, as in ShowA0.
					u0.Visibility = currentDashboardView == "u" && tab.SelectedTabPosition == 0 ? ViewStates.Visible : ViewStates.Gone;
					rootLayout.AddView(u0);
					//--TableLayout-------------------------------
					int t = Tools.ConvertDpToPixel(10);
					int tspace = Tools.ConvertDpToPixel(15);
					TableLayout tb = new TableLayout(this.Context);
					var tableLayoutLP = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
					tb.LayoutParameters = tableLayoutLP;
					u0.AddView(tb);
					//--Title--
					TextView TitleLabel = new TextView(this.Context);
					TitleLabel.SetPadding(0, tspace, 0, tspace);
					TitleLabel.SetText(R.String.Dash_MyPending);
					TitleLabel.SetTextColor(SharedCode.Colour.C_2B2B2B.AndroidColor);
					TitleLabel.SetTextSize(Android.Util.ComplexUnitType.Dip, 16);
					TitleLabel.SetTypeface(Typeface.Default, Android.Graphics.TypefaceStyle.Bold);
					TitleLabel.TextAlignment = TextAlignment.Center;
					tb.AddView(TitleLabel);
					//--List--
					tb.StretchAllColumns = true;
					tb.AddView(ViewItem.GenerateItem3Col(this.Context,
						Lang.Text("m_084", new object[] { }), Lang.Text("m_233", new object[] { }),
						Lang.Text("m_015", new object[] { }), true, 14, null, null,
						15, 10, 10, null));
					int i = 0;
					decimal amt = 0;
					var countryCode = "";
					bool countryCodeMultiple = false;
					foreach (var f in list)
					{
						var fi = f;
						// Shading alternates starting with C_DDDDDD, and each amount uses its own
						// report's country code.
						var v = ViewItem.GenerateItem3Col(this.Context, fi.DaysPending.ToString(), fi.ReportTitle2, Currency.GetCurrencyString(fi.Total, fi.CountryLetterCode), false, 14, i % 2 == 0 ? SharedCode.Colour.C_DDDDDD : SharedCode.Colour.C_FAFAFA, null, 15, 10, 10);
						tb.AddView(v);

						// Totals Total across all reports, whatever their currency.
						amt += fi.Total;
						// Same common-code check as in ShowA0: codes X, X, Y end with an empty
						// countryCode and the flag set.
						if (countryCodeMultiple == false)
						{
							if (countryCode == "")
							{
								countryCode = fi.CountryLetterCode;
							}
							if (fi.CountryLetterCode != countryCode)
							{
								countryCode = "";
								countryCodeMultiple = true;
							}
						}

						i++;
						v.Click += (object s, EventArgs e) =>
						{
							Toast.MakeText(this.Context, fi.ReportTitle, ToastLength.Short).Show();
						};
					}
					// An empty list gets the placeholder message, and the totals still show a
					// count of 0.
					if (i == 0)
					{
						TextView list_null = new TextView(this.Context);
						list_null.SetPadding(0, tspace + tspace, 0, tspace + tspace);
						list_null.SetText(R.String.Dash_NoMyPending);
						list_null.SetTextColor(SharedCode.Colour.C_363636.AndroidColor);
						list_null.TextAlignment = TextAlignment.Center;
						tb.AddView(list_null);
					}
					//--Total--
					tb.AddView(ViewItem.GenerateLine(this.Context));
					// The count and summed amount, formatted with the common or emptied code.
					tb.AddView(ViewItem.GenerateItem3Col(this.Context,
						Lang.Text("m_298", new object[] { }), i.ToString(), Currency.GetCurrencyString(amt, countryCode), false,
						16, null, Colour.FromHex("#285eb8"),
						15, 10, 0));
					tb.AddView(ViewItem.GenerateItem3Col(this.Context,
						"", Lang.Text("m_194", new object[] { }), Lang.Text("m_314", new object[] { }), false,
						16, null, SharedCode.Colour.C_363636,
						15, 0, 10));
					tb.AddView(ViewItem.GenerateItem3Col(this.Context,
						"", "", "", false,
						14, null, null,
						15, 10, 10));
				}, null, new Loading(this.Activity));
			}
			else
			{
				u0.Visibility = ViewStates.Visible;
			}
		}

		/// <summary>
		/// Mirror of ShowA1 for mode "u". It has its own chart view, labels, radio buttons and
		/// stack fields, and is filled through LoadU1Chart. Only the title and info captions differ
		/// from the admin page.
		/// </summary>
		private void ShowU1()
		{
			//Selection//////////////////////////////////////////////////////////////////////
			if (u1 == null)
			{
				u1 = new ScrollView(this.Context);
				RelativeLayout.LayoutParams scrollLayout = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, RelativeLayout.LayoutParams.MatchParent);
				scrollLayout.AddRule(LayoutRules.Below, tab.Id);
				scrollLayout.AddRule(LayoutRules.AlignParentBottom);
				u1.LayoutParameters = scrollLayout;
				rootLayout.AddView(u1);

				var m = Tools.ConvertDpToPixel(4);
				var mMore = Tools.ConvertDpToPixel(10);
				var tspace = Tools.ConvertDpToPixel(15);
				var bottom = Tools.ConvertDpToPixel(18);
				var layout = new LinearLayout(this.Context);
				layout.Id = View.GenerateViewId();
				var lp = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, RelativeLayout.LayoutParams.MatchParent);
				layout.LayoutParameters = lp;
				layout.Orientation = Orientation.Vertical;
				u1.AddView(layout);

				var YearLabel = new TextView(this.Context);
				YearLabel.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
				YearLabel.SetPadding(0, tspace, 0, tspace);
				YearLabel.SetText(R.String.Dash_MyExpenseType);
				YearLabel.SetTextColor(SharedCode.Colour.C_2B2B2B.AndroidColor);
				YearLabel.SetTextSize(Android.Util.ComplexUnitType.Dip, 16);
				YearLabel.SetTypeface(Typeface.Default, Android.Graphics.TypefaceStyle.Bold);
				YearLabel.TextAlignment = TextAlignment.Center;
				layout.AddView(YearLabel);

				// The ChartView whose Chart property LoadU1Chart swaps between cached charts.
				u1c = new ChartView(this.Context);
				u1c.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, Tools.ConvertDpToPixel(330));
				layout.AddView(u1c);

				var InfoLabel = new TextView(this.Context);
				InfoLabel.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
				InfoLabel.SetPadding(0, m, 0, mMore);
				InfoLabel.SetText(R.String.Dash_MyExpenseTypeInfo);
				InfoLabel.SetTextColor(SharedCode.Colour.C_363636.AndroidColor);
				InfoLabel.SetTextSize(Android.Util.ComplexUnitType.Dip, 14);
				InfoLabel.TextAlignment = TextAlignment.Center;
				layout.AddView(InfoLabel);

				TableLayout TotalTable = new TableLayout(this.Context);
				TotalTable.LayoutParameters = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
				TotalTable.StretchAllColumns = false;
				TotalTable.ShrinkAllColumns = false;
				TableRow rowLabel = new TableRow(this.Context);
				rowLabel.SetGravity(GravityFlags.Center);
				rowLabel.SetPadding(0, m, 0, bottom);
				rowLabel.WeightSum = 2;

				RelativeLayout labelView0 = new RelativeLayout(this.Context);
				TableRow.LayoutParams labelView0LP = new TableRow.LayoutParams(0, ViewGroup.LayoutParams.WrapContent);
				labelView0LP.Weight = 1;
				labelView0.LayoutParameters = labelView0LP;
				labelView0.SetGravity(GravityFlags.Center);
				// As on the admin page, Label0 and Label1 are captions rewritten by the loader,
				// and Label2 and Label3 receive the totals.
				u1Label0 = new TextView(this.Context);
				u1Label0.Id = View.GenerateViewId();
				u1Label0.SetText(R.String.Dash_CalendarYear);
				RelativeLayout.LayoutParams contentItemLP1 = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
				contentItemLP1.AddRule(LayoutRules.CenterHorizontal);
				u1Label0.LayoutParameters = contentItemLP1;
				u1Label0.SetPadding(m, m, m, m);
				u1Label0.SetTextColor(SharedCode.Colour.C_888888.AndroidColor);
				labelView0.AddView(u1Label0);
				u1Label2 = new TextView(this.Context);
				u1Label2.Id = View.GenerateViewId();
				RelativeLayout.LayoutParams contentItemLP2 = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
				contentItemLP2.AddRule(LayoutRules.CenterHorizontal);
				contentItemLP2.AddRule(LayoutRules.Below, u1Label0.Id);
				u1Label2.LayoutParameters = contentItemLP2;
				u1Label2.SetPadding(m, m, m, m);
				u1Label2.SetTextColor(Colour.FromHex("#13C84A").AndroidColor);
				u1Label2.SetTextSize(Android.Util.ComplexUnitType.Dip, 18);
				u1Label2.SetTypeface(Typeface.Default, Android.Graphics.TypefaceStyle.Bold);
				labelView0.AddView(u1Label2);

				RelativeLayout labelView1 = new RelativeLayout(this.Context);
				labelView0LP = new TableRow.LayoutParams(0, ViewGroup.LayoutParams.WrapContent);
				labelView0LP.Weight = 1;
				labelView1.LayoutParameters = labelView0LP;
				labelView1.SetGravity(GravityFlags.Center);
				u1Label1 = new TextView(this.Context);
				u1Label1.Id = View.GenerateViewId();
				u1Label1.SetText(R.String.ExpenseDate_FiscalYear);
				RelativeLayout.LayoutParams contentItemLP3 = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
				contentItemLP3.AddRule(LayoutRules.CenterHorizontal);
				u1Label1.LayoutParameters = contentItemLP3;
				u1Label1.SetPadding(m, m, m, m);
				u1Label1.SetTextColor(SharedCode.Colour.C_888888.AndroidColor);
				labelView1.AddView(u1Label1);
				u1Label3 = new TextView(this.Context);
				u1Label3.Id = View.GenerateViewId();
				RelativeLayout.LayoutParams contentItemLP4 = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
				contentItemLP4.AddRule(LayoutRules.CenterHorizontal);
				contentItemLP4.AddRule(LayoutRules.Below, u1Label1.Id);
				u1Label3.LayoutParameters = contentItemLP4;
				u1Label3.SetPadding(m, m, m, m);
				u1Label3.SetTextColor(Colour.FromHex("#4A8EFF").AndroidColor);
				u1Label3.SetTextSize(Android.Util.ComplexUnitType.Dip, 18);
				u1Label3.SetTypeface(Typeface.Default, Android.Graphics.TypefaceStyle.Bold);
				labelView1.AddView(u1Label3);

				TextView tsplit = new TextView(this.Context);
				TableRow.LayoutParams tsplitLP = new TableRow.LayoutParams(Tools.ConvertDpToPixel(1), ViewGroup.LayoutParams.MatchParent);
				tsplit.LayoutParameters = tsplitLP;
				tsplit.SetBackgroundColor(SharedCode.Colour.C_E7E7E7.AndroidColor);
				rowLabel.AddView(labelView0);
				rowLabel.AddView(tsplit);
				rowLabel.AddView(labelView1);
				TotalTable.AddView(rowLabel);

				layout.AddView(TotalTable);

				//Radio button
				Android.Content.Res.ColorStateList colorStateList = new Android.Content.Res.ColorStateList(
					new int[][] {
						new int[] {Android.Resource.Attribute.StateChecked},
						new int[] {}
					},
					new int[] {
						(int)SharedCode.Colour.C_5CBDFF.AndroidColor,
						(int)SharedCode.Colour.C_9A9A9A.AndroidColor
					}
				);

				RadioGroup rgSegment0 = new RadioGroup(this.Context);
				rgSegment0.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
				rgSegment0.SetGravity(GravityFlags.Center);
				rgSegment0.Orientation = Orientation.Horizontal;

				u1s0b0 = new RadioButton(this.Context);
				u1s0b0.SetText(R.String.User_title);
				u1s0b0.SetTextColor(SharedCode.Colour.C_2B2B2B.AndroidColor);
				u1s0b0.ButtonTintList = colorStateList;
				u1s0b0.SetPadding(0, 0, tspace, 0);
				rgSegment0.AddView(u1s0b0);

				u1s0b1 = new RadioButton(this.Context);
				u1s0b1.SetText(R.String.Country_Title);
				u1s0b1.SetTextColor(SharedCode.Colour.C_2B2B2B.AndroidColor);
				u1s0b1.ButtonTintList = colorStateList;
				rgSegment0.AddView(u1s0b1);

				TotalTable.AddView(rgSegment0);
				//--
				RadioGroup rgSegment1 = new RadioGroup(this.Context);
				rgSegment1.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
				rgSegment1.SetGravity(GravityFlags.Center);
				rgSegment1.Orientation = Orientation.Horizontal;

				u1s1b0 = new RadioButton(this.Context);
				u1s1b0.SetText(R.String.Dash_CalendarYear);
				u1s1b0.SetTextColor(SharedCode.Colour.C_2B2B2B.AndroidColor);
				u1s1b0.ButtonTintList = colorStateList;
				u1s1b0.SetPadding(0, 0, tspace, 0);
				rgSegment1.AddView(u1s1b0);

				u1s1b1 = new RadioButton(this.Context);
				u1s1b1.SetText(R.String.ExpenseDate_FiscalYear);
				u1s1b1.SetTextColor(SharedCode.Colour.C_2B2B2B.AndroidColor);
				u1s1b1.ButtonTintList = colorStateList;
				rgSegment1.AddView(u1s1b1);

				TotalTable.AddView(rgSegment1);
				//--
				layout.AddView(ViewItem.GenerateItem(this.Context, "", "", 1, false, null));

				// Checked before the handlers exist, so only the explicit LoadU1Chart call below
				// triggers the first load.
				u1s0b0.Checked = true;
				u1s1b0.Checked = true;

				// As on the admin page, one tap fires two CheckedChange events, so LoadU1Chart
				// runs twice. Its null checks and the callback guard keep a single stack table
				// pair per year.
				u1s0b0.CheckedChange += (s, e) => { LoadU1Chart(layout); };
				u1s0b1.CheckedChange += (s, e) => { LoadU1Chart(layout); };
				u1s1b0.CheckedChange += (s, e) => { LoadU1Chart(layout); };
				u1s1b1.CheckedChange += (s, e) => { LoadU1Chart(layout); };

				LoadU1Chart(layout);
			}
			else
			{
				// The ScrollView's single child is the page's LinearLayout, passed so that a pair
				// still missing can attach its stack tables when it loads.
				LoadU1Chart((LinearLayout)u1.GetChildAt(0));
			}

			u1.Visibility = ViewStates.Visible;
		}

		/// <summary>
		/// Builds the expense comparison page once: a legend row, one BarCompareChart, and two text
		/// totals filled by LoadMyExpenseData. As with ShowA2, u2 is set before the request, so
		/// later visits only show the page and never reload it.
		/// </summary>
		private void ShowU2()
		{
			if (u2 == null)
			{
				u2 = new ScrollView(this.Context);
				RelativeLayout.LayoutParams scrollLayout = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, RelativeLayout.LayoutParams.MatchParent);
				scrollLayout.AddRule(LayoutRules.Below, tab.Id);
				scrollLayout.AddRule(LayoutRules.AlignParentBottom);
				u2.LayoutParameters = scrollLayout;
				rootLayout.AddView(u2);

				var m = Tools.ConvertDpToPixel(4);
				var mMore = Tools.ConvertDpToPixel(10);
				var tspace = Tools.ConvertDpToPixel(15);
				var bottom = Tools.ConvertDpToPixel(18);
				//--------------------------------------------------------------------------
				LinearLayout layout = new LinearLayout(this.Context);
				layout.Id = View.GenerateViewId();
				var lp = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
				layout.LayoutParameters = lp;
				layout.Orientation = Orientation.Vertical;
				u2.AddView(layout);

				TextView YearLabel = new TextView(this.Context);
				YearLabel.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
				YearLabel.SetPadding(0, tspace, 0, tspace);
				YearLabel.SetText(R.String.Dash_MyExpenseComparison);
				YearLabel.SetTextColor(SharedCode.Colour.C_2B2B2B.AndroidColor);
				YearLabel.SetTextSize(Android.Util.ComplexUnitType.Dip, 16);
				YearLabel.SetTypeface(Typeface.Default, Android.Graphics.TypefaceStyle.Bold);
				YearLabel.TextAlignment = TextAlignment.Center;
				layout.AddView(YearLabel);

				TableLayout TotalTable = new TableLayout(this.Context);
				TotalTable.LayoutParameters = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
				TotalTable.StretchAllColumns = false;
				TotalTable.ShrinkAllColumns = false;
				TableRow rowLabel = new TableRow(this.Context);
				rowLabel.SetGravity(GravityFlags.Center);
				rowLabel.WeightSum = 2;

				RelativeLayout LeftLabel = new RelativeLayout(this.Context);
				TableRow.LayoutParams o1 = new TableRow.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
				// Both legend halves have weight 1 in a row with WeightSum 2, so they split the
				// row width.
				o1.Weight = 1;
				LeftLabel.LayoutParameters = o1;
				LeftLabel.SetGravity(GravityFlags.Center);
				TextView lMark = new TextView(this.Context);
				lMark.Id = View.GenerateViewId();
				GradientDrawable shapeMark1 = new GradientDrawable(GradientDrawable.Orientation.TopBottom,
					new int[] { (int)SharedCode.Colour.C_FF7E00.AndroidColor, (int)SharedCode.Colour.C_FF7E00.AndroidColor });
				shapeMark1.SetCornerRadius(m);
				lMark.Background = shapeMark1;
				RelativeLayout.LayoutParams rlayout00 = new RelativeLayout.LayoutParams(bottom, bottom);
				rlayout00.AddRule(LayoutRules.CenterVertical);
				lMark.LayoutParameters = rlayout00;
				LeftLabel.AddView(lMark);

				TextView lsubMark = new TextView(this.Context);
				lsubMark.Id = View.GenerateViewId();
				lsubMark.SetText(R.String.Country_Title);
				RelativeLayout.LayoutParams rlayout01 = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
				rlayout01.AddRule(LayoutRules.EndOf, lMark.Id);
				rlayout01.AddRule(LayoutRules.CenterVertical);
				lsubMark.LayoutParameters = rlayout01;
				lsubMark.SetPadding(m, m, m, m);
				lsubMark.SetTextColor(SharedCode.Colour.C_363636.AndroidColor);
				LeftLabel.AddView(lsubMark);

				rowLabel.AddView(LeftLabel);

				RelativeLayout RightLabel = new RelativeLayout(this.Context);
				TableRow.LayoutParams o2 = new TableRow.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
				o2.Weight = 1;
				RightLabel.LayoutParameters = o2;
				RightLabel.SetGravity(GravityFlags.Center);
				TextView rMark = new TextView(this.Context);
				rMark.Id = View.GenerateViewId();
				GradientDrawable shapeMark2 = new GradientDrawable(GradientDrawable.Orientation.TopBottom,
					new int[] { (int)SharedCode.Colour.C_9DC800.AndroidColor, (int)SharedCode.Colour.C_9DC800.AndroidColor });
				shapeMark2.SetCornerRadius(m);
				rMark.Background = shapeMark2;
				RelativeLayout.LayoutParams rlayout10 = new RelativeLayout.LayoutParams(bottom, bottom);
				rlayout10.AddRule(LayoutRules.CenterVertical);
				rMark.LayoutParameters = rlayout10;
				RightLabel.AddView(rMark);

				TextView rsubMark = new TextView(this.Context);
				rsubMark.Id = View.GenerateViewId();
				rsubMark.SetText(R.String.Dash_FiscalYear);
				RelativeLayout.LayoutParams rlayout11 = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
				rlayout11.AddRule(LayoutRules.EndOf, rMark.Id);
				rlayout11.AddRule(LayoutRules.CenterVertical);
				rsubMark.LayoutParameters = rlayout11;
				rsubMark.SetPadding(m, m, m, m);
				rsubMark.SetTextColor(SharedCode.Colour.C_363636.AndroidColor);
				RightLabel.AddView(rsubMark);

				rowLabel.AddView(RightLabel);

				TotalTable.AddView(rowLabel);

				layout.AddView(TotalTable);

				//Chart
				ChartView c = new ChartView(this.Context);
				c.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, Tools.ConvertDpToPixel(300));
				layout.AddView(c);

				TextView tmbLabel = new TextView(this.Context);
				tmbLabel.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
				tmbLabel.SetPadding(0, m, 0, mMore);
				tmbLabel.SetText(R.String.Dash_LastYear);
				tmbLabel.SetTextColor(SharedCode.Colour.C_363636.AndroidColor);
				tmbLabel.SetTextSize(Android.Util.ComplexUnitType.Dip, 14);
				tmbLabel.TextAlignment = TextAlignment.Center;
				layout.AddView(tmbLabel);

				// TotalTable and rowLabel are reused for a second table. The first table is
				// already attached to layout, so reassigning the variables does not detach it.
				TotalTable = new TableLayout(this.Context);
				TotalTable.LayoutParameters = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
				TotalTable.StretchAllColumns = false;
				TotalTable.ShrinkAllColumns = false;
				rowLabel = new TableRow(this.Context);
				rowLabel.SetGravity(GravityFlags.Center);
				rowLabel.SetPadding(0, m, 0, bottom);
				rowLabel.WeightSum = 2;

				RelativeLayout labelView0 = new RelativeLayout(this.Context);
				TableRow.LayoutParams labelView0LP = new TableRow.LayoutParams(0, ViewGroup.LayoutParams.WrapContent);
				labelView0LP.Weight = 1;
				labelView0.LayoutParameters = labelView0LP;
				labelView0.SetGravity(GravityFlags.Center);
				TextView labelView0TextView0 = new TextView(this.Context);
				labelView0TextView0.Id = View.GenerateViewId();
				labelView0TextView0.SetText(R.String.Dash_CalendarYear);
				RelativeLayout.LayoutParams contentItemLP1 = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
				contentItemLP1.AddRule(LayoutRules.CenterHorizontal);
				labelView0TextView0.LayoutParameters = contentItemLP1;
				labelView0TextView0.SetPadding(m, m, m, m);
				labelView0TextView0.SetTextColor(SharedCode.Colour.C_888888.AndroidColor);
				labelView0.AddView(labelView0TextView0);
				// A local variable, not a field: only the load callback below, which captures it,
				// ever sets its text.
				TextView u2Label2 = new TextView(this.Context);
				u2Label2.Id = View.GenerateViewId();
				RelativeLayout.LayoutParams contentItemLP2 = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
				contentItemLP2.AddRule(LayoutRules.CenterHorizontal);
				contentItemLP2.AddRule(LayoutRules.Below, labelView0TextView0.Id);
				u2Label2.LayoutParameters = contentItemLP2;
				u2Label2.SetPadding(m, m, m, m);
				u2Label2.SetTextColor(SharedCode.Colour.C_FF7E00.AndroidColor);
				u2Label2.SetTextSize(Android.Util.ComplexUnitType.Dip, 18);
				u2Label2.SetTypeface(Typeface.Default, Android.Graphics.TypefaceStyle.Bold);
				labelView0.AddView(u2Label2);

				RelativeLayout labelView1 = new RelativeLayout(this.Context);
				labelView0LP = new TableRow.LayoutParams(0, ViewGroup.LayoutParams.WrapContent);
				labelView0LP.Weight = 1;
				labelView1.LayoutParameters = labelView0LP;
				labelView1.SetGravity(GravityFlags.Center);
				TextView labelView1TextView0 = new TextView(this.Context);
				labelView1TextView0.Id = View.GenerateViewId();
				labelView1TextView0.SetText(R.String.ExpenseDate_FiscalYear);
				RelativeLayout.LayoutParams contentItemLP3 = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
				contentItemLP3.AddRule(LayoutRules.CenterHorizontal);
				labelView1TextView0.LayoutParameters = contentItemLP3;
				labelView1TextView0.SetPadding(m, m, m, m);
				labelView1TextView0.SetTextColor(SharedCode.Colour.C_888888.AndroidColor);
				labelView1.AddView(labelView1TextView0);
				TextView u2Label3 = new TextView(this.Context);
				u2Label3.Id = View.GenerateViewId();
				RelativeLayout.LayoutParams contentItemLP4 = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
				contentItemLP4.AddRule(LayoutRules.CenterHorizontal);
				contentItemLP4.AddRule(LayoutRules.Below, labelView1TextView0.Id);
				u2Label3.LayoutParameters = contentItemLP4;
				u2Label3.SetPadding(m, m, m, m);
				u2Label3.SetTextColor(SharedCode.Colour.C_9DC800.AndroidColor);
				u2Label3.SetTextSize(Android.Util.ComplexUnitType.Dip, 18);
				u2Label3.SetTypeface(Typeface.Default, Android.Graphics.TypefaceStyle.Bold);
				labelView1.AddView(u2Label3);

				TextView tsplit = new TextView(this.Context);
				TableRow.LayoutParams tsplitLP = new TableRow.LayoutParams(Tools.ConvertDpToPixel(1), ViewGroup.LayoutParams.MatchParent);
				tsplit.LayoutParameters = tsplitLP;
				tsplit.SetBackgroundColor(SharedCode.Colour.C_E7E7E7.AndroidColor);
				rowLabel.AddView(labelView0);
				rowLabel.AddView(tsplit);
				rowLabel.AddView(labelView1);
				TotalTable.AddView(rowLabel);

				layout.AddView(TotalTable);

				//--Load Data
				dashboardController.LoadMyExpenseData(
					(List<Entry> list, string lastYearValue, string thisYearValue) =>
					{
						var chart = new BarCompareChart()
						{
							Entries = list
						};
						chart.BackgroundColor = SharedCode.Colour.C_FAFAFA.SKColor;
						chart.Margin = 15;
						chart.LabelTextSize = 34;
						// When the values of every entry add up to 0, MaxValue is forced to 1 so
						// the chart has a non-zero scale. Otherwise this method leaves MaxValue
						// unset.
						if (list.Sum(e => e.Values.Sum()) == 0)
						{
							chart.MaxValue = 1;
						}
						c.Chart = chart;

						// lastYearValue goes under the calendar-year caption and thisYearValue
						// under the fiscal-year caption, shown exactly as the controller formats
						// them.
						u2Label2.Text = lastYearValue;
						u2Label3.Text = thisYearValue;
					},
					() => { }, new Loading(this.Activity));
			}
			else
			{
				u2.Visibility = ViewStates.Visible;
			}
		}

		/// <summary>
		/// The document list page, shared by both modes through ShowA3. Like the other list pages,
		/// it is created inside its load callback: link documents come first, then uploaded files,
		/// and each row can be tapped.
		/// </summary>
		private void ShowU3()
		{
			if (u3 == null)
			{
                dashboardController.GetDocuments((List<DocumentEntity> docList, List<FileEntity> fileList) => {
                    if (u3 != null) return;
                    u3 = new ScrollView(this.Context);
                    RelativeLayout.LayoutParams scrollLayout = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, RelativeLayout.LayoutParams.WrapContent);
                    scrollLayout.AddRule(LayoutRules.Below, tab.Id);
                    scrollLayout.AddRule(LayoutRules.AlignParentBottom);
                    u3.LayoutParameters = scrollLayout;
                    // Only the tab position is checked, not the mode, because tab 3 shows this
                    // page in either mode.
                    u3.Visibility = tab.SelectedTabPosition == 3 ? ViewStates.Visible : ViewStates.Gone;
                    rootLayout.AddView(u3);
                    //--TableLayout-------------------------------
                    int t = Tools.ConvertDpToPixel(10);
                    int tspace = Tools.ConvertDpToPixel(15);
                    TableLayout tb = new TableLayout(this.Context);
                    var tableLayoutLP = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
                    tb.LayoutParameters = tableLayoutLP;
                    u3.AddView(tb);
                    //--Title--
                    TextView TitleLabel = new TextView(this.Context);
                    TitleLabel.SetPadding(0, tspace, 0, tspace);
                    TitleLabel.SetText(R.String.User_Document);
                    TitleLabel.SetTextColor(SharedCode.Colour.C_2B2B2B.AndroidColor);
                    TitleLabel.SetTextSize(Android.Util.ComplexUnitType.Dip, 16);
                    TitleLabel.SetTypeface(Typeface.Default, Android.Graphics.TypefaceStyle.Bold);
                    TitleLabel.TextAlignment = TextAlignment.Center;
                    tb.AddView(TitleLabel);

                    tb.StretchAllColumns = true;

                    int i = 0;
                    foreach (var fi in docList)
                    {
                        // A divider precedes every row except the very first. Document rows test
                        // i, and file rows test both i and j. Example: with 2 documents and 1
                        // file, lines go before the second document and before the file.
                        if (i > 0) tb.AddView(ViewItem.GenerateLine(this.Context));
                        // Document rows pass the literal "url" as the item type, where file rows
                        // pass their mime value.
                        var row = ViewItem.GenerateDocumentItem(this.Context, "url", fi.DocumentTitle, false, 14, null,null, 8, 10, 10);
                        tb.AddView(row);

                        row.Click += (object s, EventArgs e) =>
                        {
                            // A document row opens its stored DocumentLink directly.
                            PTools.OpenURL(this.Context, fi.DocumentLink);
                        };

                        i++;
                    }

                    int j = 0;
                    foreach (var fi in fileList)
                    {
                        if (i > 0 || j > 0) tb.AddView(ViewItem.GenerateLine(this.Context));
                        var row = ViewItem.GenerateDocumentItem(this.Context, fi.mime, fi.Filename, false, 14, null,null, 8, 10, 10);
                        tb.AddView(row);

                        row.Click += (object s, EventArgs e) =>
                        {
                            // File rows have no stored link. Each tap asks the controller for a
                            // URL by file ID and opens it when the callback returns, so repeated
                            // taps make repeated requests. The second handler is empty.
                            dashboardController.GetDocumentURL(fi.ID, (string link) => {
                                PTools.OpenURL(this.Context, link);
                            }, () => { }, new Loading(this.Activity));
                        };

                        j++;
                    }

                    // A trailing spacer at the bottom of the list.
                    tb.AddView(ViewItem.GenerateItem(this.Context, "", "", 1, false, null));
                }, null, new Loading(this.Activity));
			}
			else
			{
				u3.Visibility = ViewStates.Visible;
			}
		}
			
		/// <summary>
		/// Shows the pie chart, totals and stack table for the current radio selection, loading the
		/// selected year's pair first if it is not cached. The year button picks the pair (00/01 or
		/// 10/11), and the calendar/fiscal button picks which half is shown and which stack table
		/// is visible. It runs on first build, on each CheckedChange, and on each return to the
		/// tab. tb receives the new stack tables when a load completes; if it is null, they are
		/// built but not attached.
		/// </summary>
		private void LoadA1Chart(LinearLayout tb = null)
		{
            // This branch handles currentYear data: the 00/01 fields, a1YearTotal0 and
            // currencyCode0.
            if (a1s0b0.Checked) //User
            {
                // Both charts are set together in the callback, so either being null means this
                // year was never loaded.
                if ((a1c00 == null || a1c01 == null))
                {
                    // Clears the view so the other year's chart is not shown while this request is
                    // in flight.
                    a1c.Chart = null;
                    // The current mode string and the year go to the controller. The callback
                    // delivers calendar-year and fiscal-year category lists, their two totals and
                    // one currency code.
                    dashboardController.LoadPieChartData(currentDashboardView, currentYear,
                        (amtYearList, amtFiscalYearList, amtYearTotal, amtFiscalYearTotal, currencyCode) =>
                        {
                            // Protects against a second request for the same year, started by the
                            // double CheckedChange or by a quick revisit, finishing later. Without
                            // it the charts would be replaced and a second pair of stack tables
                            // added to the layout.
                            if (a1c00 != null && a1c01 != null) return;
                            a1c00 = GeneratePieChart(amtYearList, currencyCode);
                            a1c01 = GeneratePieChart(amtFiscalYearList, currencyCode);
                            // The calendar/fiscal button is read when the load completes, so a
                            // toggle made during loading is respected.
                            a1c.Chart = a1s1b0.Checked ? a1c00 : a1c01;

                            a1YearTotal0 = amtYearTotal;
                            a1FiscalYearTotal0 = amtFiscalYearTotal;
                            currencyCode0 = currencyCode;
                            a1Label2.Text = Currency.GetCurrencyString(a1YearTotal0, currencyCode0);
                            a1Label3.Text = Currency.GetCurrencyString(a1FiscalYearTotal0, currencyCode0);

                            // Both stack tables are created and attached, one visible and one
                            // gone, so later toggles only flip their visibility.
                            a1Stack00 = GenerateStackList(amtYearList, currencyCode);
                            a1Stack01 = GenerateStackList(amtFiscalYearList, currencyCode);
                            a1Stack00.Visibility = a1s1b0.Checked ? ViewStates.Visible : ViewStates.Gone;
                            a1Stack01.Visibility = a1s1b0.Checked ? ViewStates.Gone : ViewStates.Visible;
                            tb?.AddView(a1Stack00);
                            tb?.AddView(a1Stack01);
                            // Hides the previous-year tables if they exist, so only one stack
                            // table is on screen.
                            if (a1Stack10 != null) a1Stack10.Visibility = ViewStates.Gone;
                            if (a1Stack11 != null) a1Stack11.Visibility = ViewStates.Gone;
                        },
                        () => { }, new Loading(this.Activity));
                }
                else
                {
                    // The cached path: no request, just point the view, labels and tables at the
                    // stored results.
                    a1c.Chart = a1s1b0.Checked ? a1c00 : a1c01;

                    // The totals come from the stored fields, but LoadU1Chart may have written
                    // currencyCode0 since this page loaded.
                    a1Label2.Text = Currency.GetCurrencyString(a1YearTotal0, currencyCode0);
                    a1Label3.Text = Currency.GetCurrencyString(a1FiscalYearTotal0, currencyCode0);

                    // Not null-checked: these tables are assigned in the same callback that set
                    // a1c00 and a1c01, which this branch requires.
                    a1Stack00.Visibility = a1s1b0.Checked ? ViewStates.Visible : ViewStates.Gone;
                    a1Stack01.Visibility = a1s1b0.Checked ? ViewStates.Gone : ViewStates.Visible;
                    if (a1Stack10 != null) a1Stack10.Visibility = ViewStates.Gone;
                    if (a1Stack11 != null) a1Stack11.Visibility = ViewStates.Gone;
                }

                // Captions follow the year button on every call, loaded or not. This branch
                // restores the plain captions that the previous-year branch replaces.
                a1s1b0.SetText(R.String.Dash_CalendarYear);
                a1s1b1.SetText(R.String.ExpenseDate_FiscalYear);
                //--
                a1Label0.SetText(R.String.Dash_CalendarYear);
                a1Label1.SetText(R.String.ExpenseDate_FiscalYear);
            }
			else //Country
			{
				// Same flow as above for previousYear. It fills the 10/11 charts and stacks,
				// a1YearTotal1, a1FiscalYearTotal1 and currencyCode1, and hides the current-year
				// tables.
				if ((a1c10 == null || a1c11 == null))
				{
					a1c.Chart = null;
                    dashboardController.LoadPieChartData(currentDashboardView, previousYear,
                        (amtYearList, amtFiscalYearList, amtYearTotal, amtFiscalYearTotal, currencyCode) =>
                        {
                            // The same guard against a later duplicate completion for the previous
                            // year.
                            if (a1c10 != null && a1c11 != null) return;
                            a1c10 = GeneratePieChart(amtYearList, currencyCode);
                            a1c11 = GeneratePieChart(amtFiscalYearList, currencyCode);
                            a1c.Chart = a1s1b0.Checked ? a1c10 : a1c11;

                            a1YearTotal1 = amtYearTotal;
                            a1FiscalYearTotal1 = amtFiscalYearTotal;
                            currencyCode1 = currencyCode;
                            a1Label2.Text = Currency.GetCurrencyString(a1YearTotal1, currencyCode1);
                            a1Label3.Text = Currency.GetCurrencyString(a1FiscalYearTotal1, currencyCode1);

                            a1Stack10 = GenerateStackList(amtYearList, currencyCode);
                            a1Stack11 = GenerateStackList(amtFiscalYearList, currencyCode);
                            a1Stack10.Visibility = a1s1b0.Checked ? ViewStates.Visible : ViewStates.Gone;
                            a1Stack11.Visibility = a1s1b0.Checked ? ViewStates.Gone : ViewStates.Visible;
                            tb?.AddView(a1Stack10);
                            tb?.AddView(a1Stack11);
                            // The current-year tables are hidden so that only the previous-year
                            // table shows.
                            if (a1Stack00 != null) a1Stack00.Visibility = ViewStates.Gone;
                            if (a1Stack01 != null) a1Stack01.Visibility = ViewStates.Gone;
                        },
                        () => { }, new Loading(this.Activity));
				}
				else
				{
					a1c.Chart = a1s1b0.Checked ? a1c10 : a1c11;

					a1Label2.Text = Currency.GetCurrencyString(a1YearTotal1, currencyCode1);
					a1Label3.Text = Currency.GetCurrencyString(a1FiscalYearTotal1, currencyCode1);

					// Not null-checked, for the same reason as the current-year branch: the tables
					// are set in the callback that set a1c10 and a1c11.
					a1Stack10.Visibility = a1s1b0.Checked ? ViewStates.Visible : ViewStates.Gone;
					a1Stack11.Visibility = a1s1b0.Checked ? ViewStates.Gone : ViewStates.Visible;

					if (a1Stack00 != null) a1Stack00.Visibility = ViewStates.Gone;
					if (a1Stack01 != null) a1Stack01.Visibility = ViewStates.Gone;
				}

				// The previous-year caption variants go on both the radio buttons and the total
				// captions, so each shows which year is displayed.
				a1s1b0.SetText(R.String.Dash_CalendarYearPrev);
				a1s1b1.SetText(R.String.ExpenseDate_FiscalYearPrev);
				//--
				a1Label0.SetText(R.String.Dash_CalendarYearPrev);
				a1Label1.SetText(R.String.ExpenseDate_FiscalYearPrev);
			}
		}

		/// <summary>
		/// The same algorithm as LoadA1Chart, applied to the u1 charts, totals, stack tables,
		/// labels and buttons and to the u1c view. It writes the same shared currencyCode0 and
		/// currencyCode1 fields, so a load here changes the code the admin page's cached branch
		/// uses.
		/// </summary>
		private void LoadU1Chart(LinearLayout tb = null)
		{
			if (u1s0b0.Checked) //User
			{
				// Either half being null means this year's pair has not loaded. Both are set
				// together in the callback.
				if ((u1c00 == null || u1c01 == null))
				{
                    // Empties the view while the request runs.
                    u1c.Chart = null;
                    dashboardController.LoadPieChartData(currentDashboardView, currentYear,
                        (amtYearList, amtFiscalYearList, amtYearTotal, amtFiscalYearTotal, currencyCode) =>
                        {
                            // Drops a second completion for the same year, so the stacks are not
                            // built and attached twice.
                            if (u1c00 != null && u1c01 != null) return;
                            u1c00 = GeneratePieChart(amtYearList, currencyCode);
                            u1c01 = GeneratePieChart(amtFiscalYearList, currencyCode);
                            // Picks calendar or fiscal from the button state at completion time.
                            u1c.Chart = u1s1b0.Checked ? u1c00 : u1c01;

                            u1YearTotal0 = amtYearTotal;
                            u1FiscalYearTotal0 = amtFiscalYearTotal;
                            currencyCode0 = currencyCode;
                            u1Label2.Text = Currency.GetCurrencyString(u1YearTotal0, currencyCode0);
                            u1Label3.Text = Currency.GetCurrencyString(u1FiscalYearTotal0, currencyCode0);

                            // Both tables are attached once, and later calls only toggle their
                            // visibility.
                            u1Stack00 = GenerateStackList(amtYearList, currencyCode);
                            u1Stack01 = GenerateStackList(amtFiscalYearList, currencyCode);
                            u1Stack00.Visibility = u1s1b0.Checked ? ViewStates.Visible : ViewStates.Gone;
                            u1Stack01.Visibility = u1s1b0.Checked ? ViewStates.Gone : ViewStates.Visible;
                            tb?.AddView(u1Stack00);
                            tb?.AddView(u1Stack01);
                            if (u1Stack10 != null) u1Stack10.Visibility = ViewStates.Gone;
                            if (u1Stack11 != null) u1Stack11.Visibility = ViewStates.Gone;
                        },
                        () => { }, new Loading(this.Activity));
				}
				else
				{
					// Cached redisplay, with no request.
					u1c.Chart = u1s1b0.Checked ? u1c00 : u1c01;

					u1Label2.Text = Currency.GetCurrencyString(u1YearTotal0, currencyCode0);
					u1Label3.Text = Currency.GetCurrencyString(u1FiscalYearTotal0, currencyCode0);

					// Safe to dereference, because these tables are set in the same callback as
					// u1c00 and u1c01.
					u1Stack00.Visibility = u1s1b0.Checked ? ViewStates.Visible : ViewStates.Gone;
					u1Stack01.Visibility = u1s1b0.Checked ? ViewStates.Gone : ViewStates.Visible;
					if (u1Stack10 != null) u1Stack10.Visibility = ViewStates.Gone;
					if (u1Stack11 != null) u1Stack11.Visibility = ViewStates.Gone;
				}

				// Restores the plain captions after the previous-year branch has changed them.
				u1s1b0.SetText(R.String.Dash_CalendarYear);
				u1s1b1.SetText(R.String.ExpenseDate_FiscalYear);
				//--
				u1Label0.SetText(R.String.Dash_CalendarYear);
				u1Label1.SetText(R.String.ExpenseDate_FiscalYear);
			}
			else //Country
			{
				// The previous-year load for the user page, filling the 10/11 fields and
				// currencyCode1.
				if ((u1c10 == null || u1c11 == null))
				{
					u1c.Chart = null;
                    dashboardController.LoadPieChartData(currentDashboardView, previousYear,
                        (amtYearList, amtFiscalYearList, amtYearTotal, amtFiscalYearTotal, currencyCode) =>
                        {
                            // Same duplicate-completion guard for the previous year.
                            if (u1c10 != null && u1c11 != null) return;
                            u1c10 = GeneratePieChart(amtYearList, currencyCode);
                            u1c11 = GeneratePieChart(amtFiscalYearList, currencyCode);
                            u1c.Chart = u1s1b0.Checked ? u1c10 : u1c11;

                            u1YearTotal1 = amtYearTotal;
                            u1FiscalYearTotal1 = amtFiscalYearTotal;
                            currencyCode1 = currencyCode;
                            u1Label2.Text = Currency.GetCurrencyString(u1YearTotal1, currencyCode1);
                            u1Label3.Text = Currency.GetCurrencyString(u1FiscalYearTotal1, currencyCode1);

                            u1Stack10 = GenerateStackList(amtYearList, currencyCode);
                            u1Stack11 = GenerateStackList(amtFiscalYearList, currencyCode);
                            u1Stack10.Visibility = u1s1b0.Checked ? ViewStates.Visible : ViewStates.Gone;
                            u1Stack11.Visibility = u1s1b0.Checked ? ViewStates.Gone : ViewStates.Visible;
                            tb?.AddView(u1Stack10);
                            tb?.AddView(u1Stack11);
                            // Hides any current-year tables so only the previous-year table shows.
                            if (u1Stack00 != null) u1Stack00.Visibility = ViewStates.Gone;
                            if (u1Stack01 != null) u1Stack01.Visibility = ViewStates.Gone;
                        },
                        () => { }, new Loading(this.Activity));
				}
				else
				{
					u1c.Chart = u1s1b0.Checked ? u1c10 : u1c11;

					u1Label2.Text = Currency.GetCurrencyString(u1YearTotal1, currencyCode1);
					u1Label3.Text = Currency.GetCurrencyString(u1FiscalYearTotal1, currencyCode1);

					// Set in the callback together with u1c10 and u1c11, so these are non-null
					// here.
					u1Stack10.Visibility = u1s1b0.Checked ? ViewStates.Visible : ViewStates.Gone;
					u1Stack11.Visibility = u1s1b0.Checked ? ViewStates.Gone : ViewStates.Visible;

					if (u1Stack00 != null) u1Stack00.Visibility = ViewStates.Gone;
					if (u1Stack01 != null) u1Stack01.Visibility = ViewStates.Gone;
				}

				// The previous-year captions for the buttons and total labels.
				u1s1b0.SetText(R.String.Dash_CalendarYearPrev);
				u1s1b1.SetText(R.String.ExpenseDate_FiscalYearPrev);
				//--
				u1Label0.SetText(R.String.Dash_CalendarYearPrev);
				u1Label1.SetText(R.String.ExpenseDate_FiscalYearPrev);
			}
		}

		/// <summary>
		/// Turns category totals into a Microcharts DonutChart: one entry per category, with the
		/// value cast to float, the category title as label, a formatted amount as value label, and
		/// a colour from Colour.GetChartColor(index, count). Example: three categories get colours
		/// (0,3), (1,3) and (2,3), the same arguments GenerateStackList uses, so each table row's
		/// colour matches its slice.
		/// </summary>
		private DonutChart GeneratePieChart(List<CategoryEntity> list, string currencyCode)
		{
			List<Microcharts.Entry> entries = new List<Microcharts.Entry>();
			int i = 0;
			foreach (var f in list)
			{
				// The float cast affects only the drawn slice size. The value label is formatted
				// from the decimal Total.
				var a = new Microcharts.Entry((float)(float)f.Total);
				a.Label = f.CategoryTitle;
				a.ValueLabel = Currency.GetCurrencyString(f.Total);
				a.Color = Colour.GetChartColor(i, list.Count).SKColor;
				entries.Add(a);

				i++;
			}
			var chart = new DonutChart()
			{
				Entries = entries
			};
			chart.BackgroundColor = SharedCode.Colour.C_FAFAFA.SKColor;
			chart.Margin = 15;
			chart.LabelTextSize = 34;
			// A localized message set as EmptyEntriesText, the Microcharts text for a chart with
			// no entries.
			chart.EmptyEntriesText = Lang.Text("m_175", new object[] { });
			chart.Scale = 0.7f;

			return chart;
		}

		/// <summary>
		/// Builds the per-category table shown under the pie chart: a divider, a header, one row
		/// per category with title, percent and amount, then a total row and a spacer. An empty
		/// list returns an empty TableLayout, which the loaders still attach and toggle like a
		/// filled one.
		/// </summary>
		private TableLayout GenerateStackList(List<CategoryEntity> list, string currencyCode)
		{
			TableLayout tb = new TableLayout(this.Context);
			TableRow.LayoutParams tableRowLP = new TableRow.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
			tb.LayoutParameters = tableRowLP;
			tb.StretchAllColumns = true;

			if (list.Count() > 0)
			{
				tb.AddView(ViewItem.GenerateLine(this.Context));
				tb.AddView(ViewItem.GenerateItem3Col(this.Context,
						Lang.Text("m_065", new object[] { }), Lang.Text("m_195", new object[] { }),
						Lang.Text("m_015", new object[] { }), true, 14, null, null,
						15, 10, 10, null));
				int i = 0;
				decimal total = 0;
				foreach (var f in list)
				{
					// Percent is formatted with "0.##", so 12.5 shows as 12.5%, 33.333 as 33.33%
					// and 40 as 40%. Shading starts with C_FAFAFA here, the reverse of the report
					// lists. The last argument passes the same chart colour as the matching slice.
					tb.AddView(ViewItem.GenerateItem3Col(this.Context, f.CategoryTitle, f.Percent.ToString("0.##") + "%",
						Currency.GetCurrencyString(f.Total, currencyCode),
						false, 14, i % 2 == 0 ? SharedCode.Colour.C_FAFAFA : SharedCode.Colour.C_DDDDDD,
						null, 15, 10, 10, Colour.GetChartColor(i, list.Count)));
					// Sums the decimal totals. Example: categories of 100 and 50 give a total of
					// 150, formatted with the page's currency code.
					total += f.Total;
					i++;
				}
				if (i > 0)
				{
					tb.AddView(ViewItem.GenerateLine(this.Context));
					// The total row's percent column is the fixed text 100%, not a sum of the row
					// percents.
					tb.AddView(ViewItem.GenerateItem3Col(this.Context,
						Lang.Text("m_298", new object[] { }), "100%", Currency.GetCurrencyString(total, currencyCode),
						false, 15, SharedCode.Colour.C_FAFAFA, Colour.FromHex("#285eb8"),
						15, 10, 0));
				}
				// A trailing spacer, so the table does not end flush against the bottom of the
				// page.
				tb.AddView(ViewItem.GenerateItem(this.Context, "", "", 1, false, null));
			}
			return tb;
		}
	}
}
