/*
 * Builds the expense manager home screen: a blue toolbar and greeting over a curved blue
 * background, with a grid of coloured tiles that open the app's main pages. OnCreate adds the
 * fixed views, may request notification permission and may launch an intro page. OnCreateView
 * posts InitGrid so tile sizes come from the grid's measured size. InitGrid may add a credit card
 * reminder banner and then calls InitTiles. InitTiles places the visible tiles two per row and
 * calls RefreshBadge, which OnResume also calls to update tile counters from the controllers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SharedCode;
using SharedCode.Controller;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Graphics;
using Android.Animation;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using AndroidX.AppCompat.Widget;
using Android.Content.Res;
using ObviLin.Droid.Controls;

namespace ObviLin.Droid.Activities
{
	class ExpenseManagerPage : CommonFragmentActivity
	{
		/// <summary>
		/// Controllers are created in OnCreate and used only by RefreshBadge to fetch counts
		/// asynchronously.
		/// </summary>
		private ExpenseController expenseController;
		private WalletController walletController;
		private ReportController reportController;
		private TransactionController transactionController;
		private TravelController travelController;
		/// <summary>
		/// Holds the reminder banner and tiles; cleared and rebuilt when the reminder state
		/// changes.
		/// </summary>
		private RelativeLayout grid;
		private RelativeLayout creditCardReminder;
		private TextView ccText;

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			try
			{
				expenseController = new ExpenseController();
				walletController = new WalletController();
				reportController = new ReportController();
				transactionController = new TransactionController();
				travelController = new TravelController();

				// Setup Toolbar
				AndroidX.AppCompat.Widget.Toolbar toolbar = new AndroidX.AppCompat.Widget.Toolbar(Context);
				// Generated ids let the later views anchor themselves with RelativeLayout rules.
				toolbar.Id = View.GenerateViewId();
				toolbar.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
				toolbar.SetTitleTextColor(Android.Graphics.Color.White);
				toolbar.SetBackgroundColor(Colour.C_5CBDFF.AndroidColor);
				toolbar.SetTitle(Resource.String.app_name);
				rootLayout.AddView(toolbar);

				// Greeting label
				TextView label = new TextView(Context);
				label.Id = View.GenerateViewId();
				RelativeLayout.LayoutParams param = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
				// The negative top margin pulls the greeting up under the toolbar; both share the
				// same background colour, so they read as one band.
				param.TopMargin = Tools.ConvertDpToPixel(-12);
				param.AddRule(LayoutRules.Below, toolbar.Id);
				label.SetPadding(Tools.ConvertDpToPixel(17), 0, 0, 0);
				label.LayoutParameters = param;
				label.SetText(Lang.Text(Resource.String.expense_manager_welcome, Session.UserName), TextView.BufferType.Normal);
				label.SetTextColor(Android.Graphics.Color.White);
				label.SetBackgroundColor(Colour.C_5CBDFF.AndroidColor);
				rootLayout.AddView(label);

				// Page background view
				ExpenseManagerPageBackground pageBg = new ExpenseManagerPageBackground(Context);
				pageBg.Id = View.GenerateViewId();
				param = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
				// The background and the grid fill the same area below the greeting; the grid is
				// added later, so it draws on top of the curve.
				param.AddRule(LayoutRules.Below, label.Id);
				param.AddRule(LayoutRules.AlignParentBottom);
				pageBg.LayoutParameters = param;
				rootLayout.AddView(pageBg);

				// Button grid
				grid = new RelativeLayout(Context);
				grid.Id = View.GenerateViewId();
				param = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
				param.AddRule(LayoutRules.Below, label.Id);
				param.AddRule(LayoutRules.AlignParentBottom);
				grid.LayoutParameters = param;
				rootLayout.AddView(grid);
				// Turning off clipping on the grid lets its children draw outside their own
				// bounds.
				grid.SetClipChildren(false);

				// Notification permission is only requested at runtime from API level 33 upward.
				if ((int)Android.OS.Build.VERSION.SdkInt >= 33)
				{
					// Don't prompt again if user has denied permission twice
					bool show = ActivityCompat.ShouldShowRequestPermissionRationale(Activity, Android.Manifest.Permission.PostNotifications);
					List<string> permissions = new List<string>();
					// The request is only sent when ShouldShowRequestPermissionRationale returns
					// false; when it returns true, nothing is asked.
					if (!show)
					{
						permissions.Add(Android.Manifest.Permission.PostNotifications);
						RequestPermissions2(permissions.ToArray(), REQUEST_PERMISSION);
					}
				}

				// At most one intro page is started. The knowledge center intro comes first, and
				// the AI receipt reader intro is only considered once that one has been seen.
				if (Session.IntroKnowledgeCenter == false)
				{
					// Launch intro page
					this.StartActivity(new Intent(Application.Context, typeof(IntroKnowledgeCenterPage)));
				}
				else if (Session.IntroAIReceiptReader == false)
				{
					// Users of this company have the AI Receipt Reader intro feature but don't get the page launched.
					if (String.IsNullOrWhiteSpace(Session.CompanyGUID) || Session.CompanyGUID != "87B87AEA-AD56-4248-BED7-1448D8271825")
					{
						// Launch intro page
						this.StartActivity(new Intent(Application.Context, typeof(IntroAIReceiptReaderPage)));
					}
				}
			}
			catch (Exception ex)
			{
				// Any exception stops the remaining setup at that point and is only logged, so the
				// page can appear partly built.
				DbController.AddError(ex);
			}
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			// Posting to the view delays InitGrid until after layout, when grid.Width and
			// grid.Height are no longer zero.
			View view = base.OnCreateView(inflater, container, savedInstanceState);

			// Draw grid after rooLayout size is got
			view.Post(() => {
				InitGrid();
			});

			return view;
		}

		public override void OnRequestPermissionsResult2(Dictionary<string, bool> result)
		{
			// The permission result is only logged; the page behaves the same whether the user
			// allows it or not.
			DbController.AddLog("OnRequestPermissionsResult");
		}

		/// <summary>
		/// Sizes tiles from the grid's measured size and builds the optional credit card banner,
		/// then hands the sizes to InitTiles. It is called again after grid.RemoveAllViews whenever
		/// the banner should change.
		/// </summary>
		private void InitGrid()
		{
			try
			{
				// The banner takes the place of one extra row, so four rows are budgeted instead
				// of three.
				int rows = Session.ShowCreditCardReminder ? 4 : 3;
				int columns = 2;
				int viewWidth = grid.Width;
				int viewHeight = grid.Height;
				// Adapt to both min between rows and column
				int tileWidth = (int)Math.Floor(Math.Min(viewWidth / columns * 0.8, viewHeight / rows * 0.8));
				// Spacing divides the leftover width into three gaps (left, middle, right) and the
				// leftover height into rows+1 gaps. Continuing the example: (1000-640)/3 = 120 and
				// (1200-960)/4 = 60.
				int spacingW = (viewWidth - 2 * tileWidth) / 3;
				int spacingH = (viewHeight - (rows * tileWidth)) / (rows + 1);
				int tileHeight = tileWidth;
				// When horizontal gaps would be wider than vertical ones, tiles are widened so
				// every gap equals spacingH. In the example, tileWidth becomes (1000-180)/2 = 410
				// and spacingW becomes 60, while tileHeight stays 320.
				if (spacingW > spacingH)
				{
					// Adapt to column
					tileWidth = (grid.Width - (3 * spacingH)) / 2;
					spacingW = spacingH;
				}

				if (Session.ShowCreditCardReminder)
				{
					var color = Colour.C_FEDB72;
					int padding = Tools.ConvertDpToPixel(10);

					// Create container
					creditCardReminder = new RelativeLayout(Context);
					creditCardReminder.Id = View.GenerateViewId();
					// The banner spans both tile columns plus the gap between them, and is offset
					// by one gap from the grid's top-left.
					RelativeLayout.LayoutParams param = new RelativeLayout.LayoutParams(tileWidth * 2 + spacingW, ViewGroup.LayoutParams.WrapContent);
					param.SetMargins(spacingW, spacingH, 0, 0);
					creditCardReminder.LayoutParameters = param;
					{
						GradientDrawable gradient = new GradientDrawable(
							GradientDrawable.Orientation.TopBottom,
							new int[] {
								color.Lighten(0.5f).AndroidColor.ToArgb(),
								color.Lighten(0.3f).AndroidColor.ToArgb()
							});
						gradient.SetStroke(Tools.ConvertDpToPixel(1), color.Lighten(0.3f).AndroidColor);
						gradient.SetCornerRadius(Tools.ConvertDpToPixel(12));
						// A ColorStateList with a single empty state set matches every state, so
						// the ripple always uses one colour.
						RippleDrawable drawable = new RippleDrawable(new ColorStateList(
							new int[][] { new int[] { } },
							new int[] { color.AndroidColor.ToArgb() }),
							gradient, null);
						creditCardReminder.SetBackground(drawable);
					}
					grid.AddView(creditCardReminder);
					creditCardReminder.Click += (s, e) =>
					{
						// After billing is updated, a tap hides the banner for the session and
						// rebuilds the grid with three rows; before that, a tap opens the billing
						// editor.
						if (Session.BillingInfoUpdated)
						{
							// Don't show CC reminder if updated
							Session.ShowCreditCardReminder = false;
							grid.RemoveAllViews();
							InitGrid();
						}
						else
						{
							this.StartActivity(new Intent(this.Context, typeof(EditBillingPage)));
						}
					};

					// Create label
					ccText = new TextView(this.Context);
					ccText.Id = View.GenerateViewId();
					param = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
					ccText.LayoutParameters = param;
					ccText.SetTextColor(Colour.C_2B2B2B.AndroidColor);
					ccText.SetTextSize(Android.Util.ComplexUnitType.Sp, 14);
					ccText.SetPadding(padding, padding, padding, padding);
					if (Session.BillingInfoUpdated)
					{
						ccText.SetText(Resource.String.credit_card_reminder_thanks);
					}
					else
					{
						// The notice text can contain literal backslash-n pairs, which are turned
						// into real line breaks here.
						ccText.Text = Session.CreditCardReminderNotice.Replace("\\n", "\n");
					}
					creditCardReminder.AddView(ccText);

					// Create update button
					if (Session.BillingInfoUpdated == false)
					{
						TextView update = new TextView(this.Context);
						param = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
						// The button is pinned to the bottom-end corner of the notice text and
						// overlaps it rather than taking its own row.
						param.AddRule(LayoutRules.AlignBottom, ccText.Id);
						param.AddRule(LayoutRules.AlignEnd, ccText.Id);
						param.SetMargins(padding, padding, padding, padding);
						update.LayoutParameters = param;
						update.SetText(Resource.String.credit_card_reminder_update_now);
						update.SetTextColor(Android.Graphics.Color.White);
						update.SetPadding(padding, padding / 2, padding, padding / 2);
						{
							GradientDrawable gradient = new GradientDrawable(
								GradientDrawable.Orientation.TopBottom,
								new int[] {
									Colour.C_363636.AndroidColor.ToArgb(),
									Colour.C_363636.AndroidColor.ToArgb()
								});
							gradient.SetCornerRadius(Tools.ConvertDpToPixel(4));
							update.SetBackground(gradient);
						}
						creditCardReminder.AddView(update);
					}

					// Update grid when label height is got
					if (Session.IsCreditCardReminderMandatory == false || Session.BillingInfoUpdated == true)
					{
						ccText.Post(() =>
						{
							// The banner's extra height over one tile is taken evenly from the
							// other tile rows. Example: tileHeight 300, banner 360, 4 rows gives
							// 300 - 60/3 = 280; a banner shorter than a tile makes the tiles
							// taller.
							tileHeight = tileHeight - ((ccText.Height - tileHeight) / (rows - 1));
							InitTiles(tileWidth, tileHeight, spacingW, spacingH);
						});
					}
				}
				else
				{
					InitTiles(tileWidth, tileHeight, spacingW, spacingH);
				}
			}
			catch (Exception ex)
			{
				DbController.AddError(ex);
			}
		}

		#region CreateView
		// Create button with specific colors
		private readonly EPColor[] colorArr = new EPColor[] {
			Colour.FromHex("FEDB72", 1f),
			Colour.FromHex("65E4A1", 1f),
			Colour.FromHex("A080E8", 1f),
			Colour.FromHex("FF72C2", 1f),
			Colour.FromHex("FBA16F", 1f),
			Colour.FromHex("5ECFD9", 1f)
		};
		ExpenseManagerButton btnMyReport;
		ExpenseManagerButton btnNewExpense;
		ExpenseManagerButton btnMyTransaction;
		ExpenseManagerButton btnMyTravel;
		ExpenseManagerButton btnApproveReport;
		ExpenseManagerButton btnReceiptWallet;

		/// <summary>
		/// Creates all six tiles, then adds only those the session allows, in a fixed order,
		/// placing them two per row by index. Every tile gets a callback even if it is not added,
		/// and RefreshBadge runs at the end.
		/// </summary>
		private void InitTiles(int tileWidth, int tileHeight, int spacingW, int spacingH)
		{
			btnMyReport = new ExpenseManagerButton(Context, Resource.Drawable.expense_manager_my_report, Resource.String.my_report, tileWidth, tileHeight, colorArr[0], spacingH, spacingW);
			btnNewExpense = new ExpenseManagerButton(Context, Resource.Drawable.expense_manager_new_expense, Resource.String.new_expense, tileWidth, tileHeight, colorArr[1], spacingH, spacingW);
			// The transaction tile gets the "new" tag and animated border only while the Plaid
			// intro is enabled and not yet seen.
			btnMyTransaction = new ExpenseManagerButton(Context, Resource.Drawable.expense_manager_my_transaction, Resource.String.my_transaction, tileWidth, tileHeight, colorArr[2], spacingH, spacingW, Session.ShowPlaidIntro && !Session.IntroPlaid);
			btnMyTravel = new ExpenseManagerButton(Context, Resource.Drawable.expense_manager_my_travel, Resource.String.my_travel, tileWidth, tileHeight, colorArr[3], spacingH, spacingW);
			btnApproveReport = new ExpenseManagerButton(Context, Resource.Drawable.expense_manager_approve_reports, Resource.String.approve_reports, tileWidth, tileHeight, colorArr[4], spacingH, spacingW);
			btnReceiptWallet = new ExpenseManagerButton(Context, Resource.Drawable.expense_manager_receipt_wallet, Resource.String.receipt_wallet, tileWidth, tileHeight, colorArr[5], spacingH, spacingW);
			// The receipt wallet tile starts hidden and is only shown by RefreshBadge once wallet
			// access is confirmed.
			btnReceiptWallet.Visibility = ViewStates.Invisible;

			// List to add existed tiles
			var existedTile = new List<ExpenseManagerButton>();
			if (Session.AllowExpenseManager)
			{
				existedTile.Add(btnMyReport);
				existedTile.Add(btnNewExpense);
				existedTile.Add(btnMyTransaction);
				if (Session.TravelSite > 0)
				{
					existedTile.Add(btnMyTravel);
				}
			}
			if (Session.IsAccounting || Session.IsApprover)
			{
				existedTile.Add(btnApproveReport);
			}
			// The receipt wallet is always added last, so the list is never empty and index 0
			// always exists.
			existedTile.Add(btnReceiptWallet);

			// Only the first row is anchored below the banner; later rows follow from their Below
			// rules relative to earlier tiles.
			if (Session.ShowCreditCardReminder)
			{
				// Put tile to place
				((RelativeLayout.LayoutParams)existedTile[0].LayoutParameters).AddRule(LayoutRules.Below, creditCardReminder.Id);
				if (existedTile.Count > 1)
				{
					((RelativeLayout.LayoutParams)existedTile[1].LayoutParameters).AddRule(LayoutRules.Below, creditCardReminder.Id);
				}
			}

			if (existedTile.Count > 0)
			{
				grid.AddView(existedTile[0]);
			}

			if (existedTile.Count > 1)
			{
				// btnRightTopIndex
				((RelativeLayout.LayoutParams)existedTile[1].LayoutParameters).AddRule(LayoutRules.EndOf, existedTile[0].Id);
				grid.AddView(existedTile[1]);
			}

			if (existedTile.Count > 2)
			{
				// btnLeftMiddleIndex
				((RelativeLayout.LayoutParams)existedTile[2].LayoutParameters).AddRule(LayoutRules.Below, existedTile[0].Id);
				grid.AddView(existedTile[2]);
			}

			if (existedTile.Count > 3)
			{
				// btnRightMiddleIndex
				((RelativeLayout.LayoutParams)existedTile[3].LayoutParameters).AddRule(LayoutRules.EndOf, existedTile[2].Id);
				((RelativeLayout.LayoutParams)existedTile[3].LayoutParameters).AddRule(LayoutRules.Below, existedTile[0].Id);
				grid.AddView(existedTile[3]);
			}

			if (existedTile.Count > 4)
			{
				// btnLeftBottomIndex
				((RelativeLayout.LayoutParams)existedTile[4].LayoutParameters).AddRule(LayoutRules.Below, existedTile[3].Id);
				grid.AddView(existedTile[4]);
			}

			if (existedTile.Count > 5)
			{
				// btnRightBottomIndex
				((RelativeLayout.LayoutParams)existedTile[5].LayoutParameters).AddRule(LayoutRules.EndOf, existedTile[4].Id);
				((RelativeLayout.LayoutParams)existedTile[5].LayoutParameters).AddRule(LayoutRules.Below, existedTile[2].Id);
				grid.AddView(existedTile[5]);
			}

			btnMyReport.callback = () =>
			{
				this.StartActivity(new Intent(Application.Context, typeof(MyReportPage)));
			};

			btnNewExpense.callback = () =>
			{
				this.StartActivity(new Intent(Application.Context, typeof(EditExpensePage)));
			};

			btnReceiptWallet.callback = () =>
			{
				this.StartActivity(new Intent(Application.Context, typeof(ReceiptWalletPage)));
			};

			btnMyTransaction.callback = () =>
			{
				this.StartActivity(new Intent(Application.Context, typeof(MyTransactionPage)));
			};

			btnApproveReport.callback = () =>
			{
				this.StartActivity(new Intent(Application.Context, typeof(ApproveReportPage)));
			};

			btnMyTravel.callback = () =>
			{
				this.StartActivity(new Intent(Application.Context, typeof(MyTravelPage)));
			};

			// Badges are only fetched once the tiles exist, because RefreshBadge returns early
			// while btnMyReport is null.
			RefreshBadge();
		}
		#endregion

		public override void OnResume()
		{
			base.OnResume();

			//Refresh it when close credit card reminder page
			if (Session.ShowCreditCardReminder && Session.BillingInfoUpdated == true)
			{
				// Returning from the billing editor with billing now updated rebuilds the grid, so
				// the banner switches to the thank-you text without the update button.
				grid.RemoveAllViews();
				InitGrid();
			}
			else
			{
				// Save new count to badge
				RefreshBadge();
			}
		}

		/// <summary>
		/// Requests counts from each controller and writes them into tile badges through callbacks.
		/// Safe to call before the grid is built, since it returns early then.
		/// </summary>
		public void RefreshBadge()
		{
			// Don't update when button is not initialized
			if (btnMyReport == null)
			{
				return;
			}

			reportController.RefreshBadge(ReportType.Self, b => btnMyReport.Badge = b);
			transactionController.RefreshBadge(b => btnMyTransaction.Badge = b);
			travelController.RefreshBadge(b => btnMyTravel.Badge = b);
			// The approving count is only requested for users who can approve, matching when that
			// tile is added.
			if (Session.IsAccounting || Session.IsApprover)
			{
				reportController.RefreshBadge(ReportType.Approving, b => btnApproveReport.Badge = b);
			}
			// Wallet visibility depends on the user details loaded by InitUserInfoMore, so the
			// tile is revealed and its badge requested only inside that callback.
			expenseController.InitUserInfoMore(r =>
			{
				if (Session.WalletEnabled)
				{
					btnReceiptWallet.Visibility = ViewStates.Visible;
					walletController.RefreshBadge(b => btnReceiptWallet.Badge = b);
				}
			});
		}
	}

	/// <summary>
	/// Expense manager button with circle icon and text inside middel and right bottom.
	/// </summary>
	class ExpenseManagerButton : RelativeLayout, ValueAnimator.IAnimatorUpdateListener
	{
		/// <summary>
		/// The count shown in BadgeLabel; the setter is the only place that keeps the two in step.
		/// </summary>
		private int badge = 0;
		private TextView BadgeLabel;
		/// <summary>
		/// Invoked on every tap of the tile; a null value makes the tap do nothing.
		/// </summary>
		public Action callback;
		GradientDrawable gradientTile;
		/// <summary>
		/// Only created when the tile is built with newFeature set, which is also the only case in
		/// which the animator that uses it is started.
		/// </summary>
		GradientDrawable gradientNewFeature;

		public int Badge
		{
			get
			{
				return this.badge;
			}
			set
			{
				this.badge = value;
				// Positive counts are shown as digits; zero or negative hides the badge and clears
				// its text.
				if (this.badge > 0)
				{
					BadgeLabel.SetText(badge.ToString(), TextView.BufferType.Normal);
					BadgeLabel.Visibility = ViewStates.Visible;
				}
				else
				{
					BadgeLabel.SetText("", TextView.BufferType.Normal);
					BadgeLabel.Visibility = ViewStates.Invisible;
				}
			}
		}

		/// <summary>
		/// Builds the tile's background, icon, label and hidden badge, and sizes the tile to width
		/// by height with marginLeft and marginTop as its offsets in the grid. With newFeature it
		/// also adds a "new" tag above the top edge and starts a looping border colour animation.
		/// </summary>
		public ExpenseManagerButton(Context context, int iconId, int nameId, int width, int height, EPColor iconColor, int marginTop, int marginLeft, bool newFeature = false) : base(context)
		{
			// Calculate border width
			int borderWidthSmall = Tools.ConvertDpToPixel(5);
			int borderWidthLarge = Tools.ConvertDpToPixel(4);

			// Set basic infomation and background
			this.Id = View.GenerateViewId();
			gradientTile = new GradientDrawable(
				GradientDrawable.Orientation.TopBottom,
				new int[] {
					iconColor.Lighten(0.9f).AndroidColor.ToArgb(),
					iconColor.Lighten(0.7f).AndroidColor.ToArgb()
				});
			// New-feature tiles get a thicker green border that the animator recolours; other
			// tiles get a 1dp border in a lighter shade of their colour.
			if (newFeature)
			{
				gradientTile.SetStroke(borderWidthLarge, Colour.C_14C84B.AndroidColor);
			}
			else
			{
				gradientTile.SetStroke(Tools.ConvertDpToPixel(1), iconColor.Lighten(0.7f).AndroidColor);
			}
			gradientTile.SetCornerRadius(Tools.ConvertDpToPixel(12));
			RippleDrawable drawable = new RippleDrawable(
				new ColorStateList(
					new int[][] { new int[] { } },
					new int[] { iconColor.Lighten(0.3f).AndroidColor.ToArgb() }),
				gradientTile, null);
			this.SetBackground(drawable);

			// Set size and position for container
			RelativeLayout.LayoutParams param = new RelativeLayout.LayoutParams(width, height);
			param.SetMargins(marginLeft, marginTop, 0, 0);
			this.LayoutParameters = param;

			// Create the icon with center and top middle
			ImageView icon = new ImageView(context);
			icon.Id = View.GenerateViewId();
			icon.SetImageResource(iconId);
			// The icon is 30% of the tile's width and height, inset one eighth of the width from
			// the left and 20% of the height from the top.
			param = new RelativeLayout.LayoutParams((int)(width * 0.3), (int)(height * 0.3));
			param.AddRule(LayoutRules.AlignParentTop);
			param.SetMargins((int)(width / 8), (int)(height * 0.2), 0, 0);
			icon.LayoutParameters = param;
			icon.ImageTintList = new ColorStateList(new int[][] { new int[] { } }, new int[] { iconColor.AndroidColor.ToArgb() });
			this.AddView(icon);

			// Create the text with tile bottom and center align
			TextView label = new TextView(context);
			label.SetTextColor(Colour.C_2B2B2B.AndroidColor);
			label.SetTextSize(Android.Util.ComplexUnitType.Sp, 16);
			label.SetText(nameId);
			param = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
			// The label is stretched between the tile's sides below the icon, and its text is
			// vertically centred in the space left.
			param.AddRule(LayoutRules.Below, icon.Id);
			param.AddRule(LayoutRules.AlignParentBottom);
			param.AddRule(LayoutRules.AlignParentStart);
			param.AddRule(LayoutRules.AlignParentEnd);
			param.SetMargins(Tools.ConvertDpToPixel(15), 0, Tools.ConvertDpToPixel(15), 0);
			label.LayoutParameters = param;
			label.Gravity = GravityFlags.CenterVertical;
			this.AddView(label);

			// Create badge
			BadgeLabel = new TextView(context);
			BadgeLabel.SetTextSize(Android.Util.ComplexUnitType.Sp, 14);
			BadgeLabel.SetTextColor(Android.Graphics.Color.White);
			BadgeLabel.Gravity = GravityFlags.Center;
			// Limiting the badge to one line, with a minimum width and rounded corners, keeps
			// small counts pill shaped.
			BadgeLabel.SetLines(1);
			{
				GradientDrawable gradient = new GradientDrawable(
					GradientDrawable.Orientation.TopBottom,
					new int[] {
						Colour.C_FF5555.AndroidColor.ToArgb(),
						Colour.C_FF5555.AndroidColor.ToArgb()
					});
				gradient.SetCornerRadius(Tools.ConvertDpToPixel(14));
				BadgeLabel.SetBackground(gradient);
			}
			param = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
			param.AddRule(LayoutRules.AlignParentEnd);
			param.AddRule(LayoutRules.AlignParentTop);
			param.SetMargins(0, borderWidthSmall, borderWidthSmall, 0);
			BadgeLabel.LayoutParameters = param;
			BadgeLabel.SetPadding(borderWidthLarge, borderWidthLarge, borderWidthLarge, borderWidthLarge);
			BadgeLabel.SetMinimumWidth(Tools.ConvertDpToPixel(28));
			this.AddView(BadgeLabel);
			BadgeLabel.Visibility = ViewStates.Invisible;

			// The tap handler reads callback at tap time, so callbacks assigned after
			// construction, as InitTiles does, take effect.
			base.Click += (s, e) =>
			{
				callback?.Invoke();
			};

			if (newFeature == true)
			{
				TextView text = new TextView(context);
				text.SetTextColor(Android.Graphics.Color.White);
				text.SetSingleLine(true);
				text.SetText(Resource.String.badge_new);
				text.TextAlignment = TextAlignment.Center;
				text.SetTextSize(Android.Util.ComplexUnitType.Sp, 12);
				text.SetTypeface(Android.Graphics.Typeface.Default, Android.Graphics.TypefaceStyle.Bold);
				text.SetPadding(borderWidthLarge * 2, borderWidthLarge, borderWidthLarge * 2, borderWidthLarge);
				gradientNewFeature = new GradientDrawable(
					GradientDrawable.Orientation.TopBottom,
					new int[] {
						Colour.C_14C84B.AndroidColor.ToArgb(),
						Colour.C_14C84B.AndroidColor.ToArgb()
					});
				// These values are x/y radius pairs for top-left, top-right, bottom-right and
				// bottom-left, so only the top corners are rounded; they are raw pixels, not
				// converted from dp.
				gradientNewFeature.SetCornerRadii(new float[] { 14, 14, 14, 14, 0, 0, 0, 0 });
				text.SetBackground(gradientNewFeature);
				param = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
				param.AddRule(LayoutRules.AlignParentTop);
				param.AddRule(LayoutRules.CenterHorizontal);
				// The negative margin lifts the tag by six border widths, so it sits across the
				// tile's top edge.
				param.TopMargin = -borderWidthLarge * 6;
				text.LayoutParameters = param;
				this.AddView(text);


				//animate border
				ValueAnimator anim = new ValueAnimator();
				int startValue = Colour.C_14C84B.AndroidColor.ToArgb();
				int endValue = Colour.C_13316D.AndroidColor.ToArgb();
				// ArgbEvaluator blends the two colours channel by channel, giving a smooth colour
				// change rather than a numeric jump between integers.
				anim.SetValues(PropertyValuesHolder.OfObject("borderColor", new ArgbEvaluator(), startValue, endValue));
				anim.SetDuration(3000);
				// With 100 repeats in reverse mode the colour swings back and forth 101 times,
				// about 303 seconds in all at 3000ms each, and then stops.
				anim.RepeatCount = 100;
				anim.RepeatMode = ValueAnimatorRepeatMode.Reverse;
				anim.AddUpdateListener(this);
				anim.Start();
			}
		}

		public void OnAnimationUpdate(ValueAnimator animation)
		{
			// Each frame sets the tile border, at the same 4dp width as borderWidthLarge, and the
			// "new" tag background to the same colour, so they change together.
			int animatedValue = (int)animation.GetAnimatedValue("borderColor");
			this.gradientTile.SetStroke(Tools.ConvertDpToPixel(4), new Color(animatedValue));
			this.gradientNewFeature.SetColor(animatedValue);
		}
	}

	/// <summary>
	/// Draws the curved blue band under the greeting on a light grey background, matching the
	/// toolbar's colour so the header seems to flow into the page.
	/// </summary>
	class ExpenseManagerPageBackground : View
   {
		public ExpenseManagerPageBackground(Context context) : base(context)
		{
			this.SetBackgroundColor(Colour.C_FAFAFA.AndroidColor);
		}

		protected override void OnDraw(Canvas canvas)
		{
			base.OnDraw(canvas);

			Paint mPaintTile = new Paint();
			Path mPath = new Path();
			mPaintTile.SetStyle(Paint.Style.FillAndStroke);
			mPaintTile.Color = Colour.C_5CBDFF.AndroidColor;
			mPaintTile.AntiAlias = true;

			int w = canvas.Width;
			int h = canvas.Height;
			// Sizes come from the canvas. Example: w 900, h 1500 gives b 500, bx 600 and bb 100.
			int b = h / 3;
			int bx = w / 3 * 2;
			int bb = b/5;
			mPath.MoveTo(0, 0);
			mPath.LineTo(0, b);

			// The curve runs from the left edge at height b to the right edge at 0.6*bb (60 in the
			// example), using control points at x = bx. The second control point's negative y
			// pulls the curve up toward the top.
			mPath.CubicTo(bx, b, bx, -bb, w, bb*0.6f);
			mPath.LineTo(w, 0);
			mPath.LineTo(0, 0);

			canvas.DrawPath(mPath, mPaintTile);
		}
	}
}
