/*
 * Lets the user create or edit one expense on Android, and save, submit, split, comment on or
 * delete it. OnCreate reads the report, the expense and an optional trip from intent extras as
 * JSON, fills in defaults for a new expense, and builds a vertical list of input items whose
 * callbacks write straight into the expense field. Choosing a category runs SetupFormByCategory,
 * which fetches GL segments and currencies and then calls LoadTaxes, which fetches taxes and
 * regions and ends in CalculateForm. CalculateForm recomputes units, cost per unit, taxes and
 * totals from the input the user touched last, as recorded by SetActiveItem in inputItemList.
 * Child pages return through OnActivityResult, and Finish passes needUpdateParent back to the
 * caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Content;
using Android.Runtime;
using ObviLin.Droid.Controls;
using SharedCode;
using SharedCode.Controller;
using SharedCode.Entity;
using Android.App;
using Android.Content.PM;
using Newtonsoft.Json;

namespace ObviLin.Droid.Activities
{
	/// <summary>
	/// The activity is locked to portrait and handles orientation and screen-size changes itself,
	/// so the system does not recreate it and the form's in-memory state survives a rotation.
	/// </summary>
	[Activity(Theme = "@style/AppTheme", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize, ScreenOrientation = ScreenOrientation.Portrait)]
	class EditExpensePage : CommonLinearLayoutActivity
	{
		/// <summary>
		/// Working copies taken from the launching intent. The expense field is replaced wholesale
		/// by LoadExpense, by the GL segment and taxes page results and by every CalculateTaxes
		/// call, so code must read the field each time rather than keep a reference to an earlier
		/// object.
		/// </summary>
		public ReportEntity report;
		public ExpenseEntity expense;
		public TripEntity trip;
		/// <summary>
		/// One controller instance serves every load, calculation, save and delete on this page.
		/// </summary>
		ExpenseController expenseController;
		PolicyLabel policyView;
		DuplicateExpenseLabel duplicateExpenseView;
		ReceiptInput receiptInput;

		InputItemSelect selectReport;
		InputItemDatePicker dateIncurredInput;
		InputItemSelect categoryInput;
		InputItemSelect vendorInput;
		InputItemSpinner paymentInput;
		InputItemSelect glCodeInput;
		InputItemSelect projectInput;
		InputItemSwitch personalExpenseInput;
		InputItemSwitchWithTxt receiptIncludedInput;
		InputItemTextField descInput;
		InputItemTextField notesInput;
		InputItemSelect attendeeInput;
		InputItemNumber unitsInput;
		InputItemCurrency costPerUnitInput;
		InputItemSelect currencyInput;
		InputItemNumber exchangeRateInput;
		InputItemSpinner regionInput;
		InputItemCurrency taxesInput;
		InputItemCurrency receiptTotalInput;
		InputItemCurrency totalInput;

		/// <summary>
		/// Lookup lists fetched from the server. A null or empty currencyList makes
		/// SetupFormByCategory fetch currencies again. taxList, taxRegionList and regionList feed
		/// CalculateTaxes, the region spinner and the taxes page.
		/// </summary>
		List<CurrencyEntity> currencyList;
		List<TaxEntity> taxList;
		List<TaxRegionEntity> taxRegionList;
		List<RegionEntity> regionList;
		/// <summary>
		/// Comments loaded or added in CommentPage or DuplicateExpensePage. Entries flagged
		/// NeedSave are posted after a successful save.
		/// </summary>
		List<CommentEntity> commentList;

		/// <summary>
		/// Input history kept by SetActiveItem: one entry per InputType, ordered so the most
		/// recently focused type is last. CalculateForm uses the last non-Empty entry to decide
		/// which values to derive.
		/// </summary>
		List<InputItem> inputItemList;

		/// <summary>
		/// Toolbar items created in OnCreateOptionsMenu. OnOptionsItemSelected matches them by
		/// their generated IDs.
		/// </summary>
		IMenuItem btnSave;
		IMenuItem btnMenu;

		/// <summary>
		/// The save button in the drop-down menu. The toolbar save icon and the unsaved-changes
		/// prompt both trigger it, so all three paths run the same validation.
		/// </summary>
		MenuButton btnSaveExpense;
		MenuList menuList;

		VerifyMatchLabel lblVerifyMatch;

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			// A missing extra becomes an empty string, which Newtonsoft deserializes to null, and
			// the null checks below then supply defaults.
			report = JsonConvert.DeserializeObject<ReportEntity>(Intent.GetStringExtra(CommonActivity.KEY_Report) ?? "");
			expense = JsonConvert.DeserializeObject<ExpenseEntity>(Intent.GetStringExtra(CommonActivity.KEY_Expense) ?? "");
			trip = JsonConvert.DeserializeObject<TripEntity>(Intent.GetStringExtra(CommonActivity.KEY_Trip) ?? "");

			expenseController = new ExpenseController();

			inputItemList = new List<InputItem>();

			// A report with ID 0 means no report has been chosen yet. It makes the page show the
			// report selector, hide the save button and refuse to save.
			if (report == null)
			{
				report = new ReportEntity();
				report.AuthorUserID = Session.UserID;
			}

			// Defaults for a new expense: dated today, receipt included, exchange rate 1, and the
			// session user's currency, so CalculateForm starts with a non-zero rate.
			if (expense == null)
			{
				expense = new ExpenseEntity();
				expense.ReportID = report.ID;
				expense.AuthorID = report.AuthorUserID;
				expense.DateIncurred = DateTime.Today;
				expense.ReceiptIncluded = true;
				expense.ExchangeRate = 1;
				expense.CurrencyID = Session.UserCurrencyID;

				// A trip makes this a mileage expense. The trip's start time and waypoints become
				// the date and description, and a route receipt built from the trip is attached.
				// It is flagged UnSaved so that SaveExpense uploads the route file.
				if (trip != null)
				{
					expense.DateIncurred = trip.StartTime;
					expense.Description = trip.GetWaypointString();

					var r = new ReceiptEntity();
					r.ID = trip.FileID;
					r.mime = "text/route";
					r.route = new RouteFileEntity(trip);
					r.UnSaved = true;

					expense.ReceiptList = new List<ReceiptEntity> { r };
				}
			}
			else
			{
				// For an existing expense the receipts arrive as a separate list of JSON strings.
				// A missing extra leaves ReceiptList null.
				var rl = Intent.GetStringArrayListExtra(CommonActivity.KEY_ReceiptList)?.Select(s => JsonConvert.DeserializeObject<ReceiptEntity>(s))?.ToList();
				expense.ReceiptList = rl;
			}

			// A new expense, or any expense without a report, gets the same title. The report
			// subtitle is shown only once a report exists.
			if (report.ID == 0)
			{
				SupportActionBar.Title = Lang.Text(Resource.String.string_2067);
			}
			else
			{
				SupportActionBar.Title = expense.ID == 0 ? Lang.Text(Resource.String.string_2067) : Lang.Text(Resource.String.string_1955);
				SupportActionBar.Subtitle = report.ReportTitle2;
			}

			// The banner under the toolbar opens VerifyMatchPage for this expense ID and author.
			// Its result is handled in OnActivityResult, where a match reloads the expense.
			lblVerifyMatch = new VerifyMatchLabel(this, () =>
			{
				var intent = new Intent(this, typeof(VerifyMatchPage));
				intent.PutExtra(CommonActivity.KEY_VerifyType, 1);
				intent.PutExtra(CommonActivity.KEY_SourceID, new List<long>() { expense.ID }.ToArray());
				intent.PutExtra(CommonActivity.KEY_UserID, expense.AuthorID);
				StartActivityForResult(intent, CommonActivity.REQUEST_VerifyMatchPage);
			});
			var lblVerifyMatchLP = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
			lblVerifyMatchLP.AddRule(LayoutRules.Below, toolbar.Id);
			lblVerifyMatch.LayoutParameters = lblVerifyMatchLP;
			rootLayout.AddView(lblVerifyMatch);

			// The scroll view is anchored below the banner and stretched to the bottom edge, so
			// the form never sits under the banner.
			var scrollViewLP = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
			scrollViewLP.AddRule(LayoutRules.Below, lblVerifyMatch.Id);
			scrollViewLP.AddRule(LayoutRules.AlignParentBottom);
			scrollView.LayoutParameters = scrollViewLP;

			menuList = new MenuList(this, toolbar.Id);
			rootLayout.AddView(menuList);

			btnSaveExpense = menuList.AddButton(this, "btnSaveExpense", Resource.Drawable.icons8_save_100, Lang.Text(Resource.String.string_1966), true);
			var btnComment = menuList.AddButton(this, "btnComment", Resource.Drawable.icons8_chat_100, Lang.Text(Resource.String.string_1671), false);
			var btnSubmitExpense = menuList.AddButton(this, "btnSubmitExpense", Resource.Drawable.icons8_checkmark_100, Lang.Text(Resource.String.string_1984), true);
			var btnDelExpense = menuList.AddButton(this, "btnDelExpense", Resource.Drawable.icons8_trash_can_100, Lang.Text(Resource.String.string_1694), true);
			var btnSplitExpense = menuList.AddButton(this, "btnSplitExpense", Resource.Drawable.icons8_split_100, Lang.Text(Resource.String.string_1843), true);

			// Saving needs a report. Visible mandatory inputs that fail validation are listed by
			// name, and the user may still save past them through the confirmation dialog.
			btnSaveExpense.ClickAction(() =>
			{
				if (report.ID == 0)
				{
					Popup.Alert(Lang.Text(Resource.String.string_1928), null, "");
					return;
				}

				var s = "";
				for (var i = 0; i < layout.ChildCount; i++)
				{
					// Hidden inputs are skipped here, so a mandatory field the category has hidden
					// does not block saving.
					if (layout.GetChildAt(i) is InputItem v && v.isMandatory && !v.validated && !v.Hidden)
					{
						s += v.GetName() + "\n";
					}
				}

				if (s != "")
				{
					s = Lang.Text(Resource.String.string_2005) + ":\n\n" + s + "\n" + Lang.Text(Resource.String.string_1585);
					Popup.Alert2(s, Popup.AlertAction(Resource.String.string_1966, () =>
					{
						SaveExpense();
					}), Popup.AlertAction(Resource.String.string_1501), "", false);
				}
				else
				{
					SaveExpense();
				}
			});

			// Submitting is stricter than saving: hidden inputs are not skipped, and any
			// unvalidated mandatory input only shows an alert. There is no option to continue.
			btnSubmitExpense.ClickAction(() =>
			{
				var s = "";
				for (var i = 0; i < layout.ChildCount; i++)
				{
					if (layout.GetChildAt(i) is InputItem v && v.isMandatory && !v.validated)
					{
						s += v.GetName() + "\n";
					}
				}

				if (s != "")
				{
					s = Lang.Text(Resource.String.string_2005) + ":\n\n" + s;
					Popup.Alert(s, null, "");
				}
				else
				{
					SubmitExpense();
				}
			});

			btnComment.ClickAction(() =>
			{
				var intent = new Intent(this, typeof(CommentPage));
				intent.PutExtra(KEY_RequestID, expense.ID);
				intent.PutExtra(KEY_IsReport, false);
				intent.PutExtra(KEY_CommentList, JsonConvert.SerializeObject(commentList));
				StartActivityForResult(intent, CommonActivity.REQUEST_CommentPage);
				menuList.HideMenu();
			});

			// The delete runs only when CheckAutoExpense returns false for this single expense.
			// Once the controller reports completion, the parent is flagged for refresh and the
			// page closes.
			btnDelExpense.ClickAction(() =>
			{
				var reportController = new ReportController();
				var list = new List<ExpenseEntity> { expense };
				if (!reportController.CheckAutoExpense(report, list, "delExpense"))
				{
					expenseController.DelExpenses(list, (l, r) =>
					{
						needUpdateParent = true;
						Finish();
					}, new Loading(this));
				}
			});

			btnSplitExpense.ClickAction(() =>
			{
				// An expense whose ExpenseState is 4 cannot be split. The user gets an alert and
				// no page opens.
				if (expense.ExpenseState == 4)
				{
					Popup.Alert(Lang.Text(Resource.String.string_1855), null, "");
					return;
				}
				var intent = new Intent(this, typeof(EditSplitPage));
				intent.PutExtra(CommonActivity.KEY_Report, JsonConvert.SerializeObject(report));
				intent.PutExtra(CommonActivity.KEY_ParentID, expense.ID);
				intent.PutExtra(CommonActivity.KEY_CommentList, JsonConvert.SerializeObject(commentList));
				StartActivityForResult(intent, CommonActivity.REQUEST_EditSplitPage);
				menuList.HideMenu();
			});

			// The report selector exists only when the page opened without a report, so
			// selectReport stays null for expenses that already belong to one. LoadExpense checks
			// for this.
			if (report.ID == 0)
			{
				selectReport = new InputItemSelect(this, Resource.String.string_1988, true, false, "", ValidateType.Select, () => { }, null, () =>
				{
					var intent = new Intent(this, typeof(SelectReportPage));
					intent.PutExtra(CommonActivity.KEY_SelectedID, report == null ? 0 : report.ID);
					StartActivityForResult(intent, CommonActivity.REQUEST_SelectReportPage);
				}, Resource.String.string_2056);
				layout.AddView(selectReport);
			}

			// Called before any data loads, so the menu reflects the initial report and expense
			// state straight away.
			RefreshMenuList();

			// Receipts appear only when imaging is enabled, so receiptInput may be null. That is
			// why it is accessed with null checks in OnActivityResult.
			if (Session.ImagingEnabled)
			{
				// A new expense uses the Pick wallet action and an existing one uses Select.
				receiptInput = new ReceiptInput(this, expense == null || expense.ID == 0 ? WalletActionType.Pick : WalletActionType.Select, true, SupportFragmentManager);
				receiptInput.expense = expense;
				receiptInput.receipts = expense.ReceiptList;
				// Attaching a receipt can assign a report or create the expense on the server. A
				// new expense ID clears currencyList, so the reload through LoadExpense and
				// SetupFormByCategory fetches currencies for it again.
				receiptInput.addReceiptToExpenseCallback = (list, expenseId, reportId) =>
				{
					expense.ReceiptList = list;

					if (reportId > 0 && expense.ReportID == 0)
					{
						expense.ReportID = reportId;
						selectReport.Hidden = true;
					}

					if (expenseId > 0)
					{
						currencyList = null;
						expense.ID = expenseId;
						LoadExpense(expense.ID);
					}

					needUpdateParent = true;
				};
				receiptInput.delReceiptFromExpenseCallback = list =>
				{
					expense.ReceiptList = list;
					needUpdateParent = true;
				};
				// Editing a route recomputes description and units from the route distance in the
				// category's units. Units becomes the latest input and both total-changed flags
				// are cleared, so CalculateForm takes its forward path and rebuilds the totals
				// from units times cost per unit.
				receiptInput.updateRouteFromExpenseCallback = r =>
				{
					expense.Description = r.route.GetWaypointString();
					descInput.SetValue(expense.Description);

					if (expense.Category != null)
					{
						var d = r.route.GetDistanceInMeter();
						expense.Units = (decimal)Extension.Meter2LocaleDistance(d, expense.Category.GetRouteUnits());

						unitsInput.SetValue(expense.Units, Lang.DistanceUnits(expense.Category.UnitsMile));
						SetActiveItem(unitsInput.txt, false, unitsInput);
						unitsInput.changed = true;
						expense.TotalChanged = false;
						expense.ReceiptTotalChanged = false;

						CalculateForm();
					}

					// Only a route already saved on the server counts as a change the parent must
					// refresh for.
					if (!r.UnSaved)
					{
						needUpdateParent = true;
					}

					receiptInput.ShowReceipts();
				};
				layout.AddView(receiptInput);
				receiptInput.ShowReceipts();
			}

			// Changing the date refetches the exchange rate only when the expense currency differs
			// from the user's currency and a category is set. The fetched rate also becomes
			// loadedExchangeRate, which CalculateForm falls back on.
			dateIncurredInput = new InputItemDatePicker(this, SupportFragmentManager, Resource.String.string_1374, false, false, ValidateType.Date, null, null, (datetime) =>
			{
				expense.DateIncurred = datetime;
				if (expense.CurrencyID != expense.UserCurrencyID && expense.Category != null)
				{
					expenseController.GetExchangeRate(expense.DateIncurred, expense.CurrencyID, expense.UserCurrencyID, d =>
					{
						expense.ExchangeRate = d;
						loadedExchangeRate = d;
						exchangeRateInput.SetValue(expense.ExchangeRate, "");
						CalculateForm();
					});
				}
			});
			dateIncurredInput.SetValue(expense.DateIncurred, true);
			layout.AddView(dateIncurredInput);

			categoryInput = new InputItemSelect(this, Resource.String.string_1382, true, false, "", ValidateType.Select, () => { }, null, () =>
			{
				var intent = new Intent(this, typeof(SelectCategoryPage));
				intent.PutExtra(CommonActivity.KEY_Expense, JsonConvert.SerializeObject(expense));
				intent.PutExtra(CommonActivity.KEY_SelectedID, expense.Category != null ? expense.Category.ID : 0);
				StartActivityForResult(intent, CommonActivity.REQUEST_SelectCategoryPage);
			}, Resource.String.string_2030);
			layout.AddView(categoryInput);

			vendorInput = new InputItemSelect(this, Resource.String.string_2006, false, true, "", ValidateType.Select, null, null, () =>
			{
				var intent = new Intent(this, typeof(SelectVendorPage));
				intent.PutExtra(CommonActivity.KEY_Expense, JsonConvert.SerializeObject(expense));
				intent.PutExtra(CommonActivity.KEY_SelectedID, expense.VendorID);
				StartActivityForResult(intent, CommonActivity.REQUEST_SelectVendorPage);
			});
			layout.AddView(vendorInput);

			// The spinner writes the chosen payment type ID into the expense. Its choices load
			// asynchronously from the server once the expense is known.
			paymentInput = new InputItemSpinner(this, Resource.String.string_1883, false, true, 0, ValidateType.Select, null, null, null, "", (id) =>
			{
				expense.PaymentTypeID = id;
			});
			layout.AddView(paymentInput);
			expenseController.GetPaymentTypeList(expense, list =>
			{
				paymentInput.SetDataList(list, true);
			});

			glCodeInput = new InputItemSelect(this, Resource.String.string_1460, false, true, "", ValidateType.GLCode, null, null, () =>
			{
				var intent = new Intent(this, typeof(SelectGLSegmentPage));
				intent.PutExtra(CommonActivity.KEY_Expense, JsonConvert.SerializeObject(expense));
				StartActivityForResult(intent, CommonActivity.REQUEST_SelectGLSegmentPage);
			});
			layout.AddView(glCodeInput);

			projectInput = new InputItemSelect(this, Resource.String.string_1821, false, true, "", ValidateType.Select, null, null, () =>
			{
				var intent = new Intent(this, typeof(SelectProjectPage));
				intent.PutExtra(CommonActivity.KEY_Expense, JsonConvert.SerializeObject(expense));
				StartActivityForResult(intent, CommonActivity.REQUEST_SelectProjectPage);
			});
			layout.AddView(projectInput);

			personalExpenseInput = new InputItemSwitch(this, Resource.String.string_1904, true, true, false, ValidateType.Null, null, () =>
			{
				expense.PersonalExpense = personalExpenseInput.GetValue();
			});
			layout.AddView(personalExpenseInput);

			// A reason is kept only while the switch says no receipt is included. Turning the
			// switch on clears the reason to null.
			receiptIncludedInput = new InputItemSwitchWithTxt(this, Resource.String.string_1940, true, true, "", true, ValidateType.EmptyText, null, Resource.String.string_1612, false, () =>
			{
				expense.ReceiptIncluded = receiptIncludedInput.GetSwitchValue();
				expense.ReceiptIncludedReason = expense.ReceiptIncluded ? null : receiptIncludedInput.GetTextValue();
			});
			layout.AddView(receiptIncludedInput);

			// SetActiveItem is passed as each editable input's focus callback, which is how
			// inputItemList learns which field the user is working in.
			descInput = new InputItemTextField(this, Resource.String.string_1583, false, true, "", ValidateType.EmptyText, null, SetActiveItem, true, () =>
			{
				expense.Description = descInput.GetValue();
			}, true);
			layout.AddView(descInput);

			notesInput = new InputItemTextField(this, Resource.String.string_1907, false, true, "", ValidateType.EmptyText, null, SetActiveItem, true, () =>
			{
				expense.Notes = notesInput.GetValue();
			}, true);
			layout.AddView(notesInput);

			attendeeInput = new InputItemSelect(this, Resource.String.string_2413, false, true, "", ValidateType.Select, null, null, () =>
			{
				var intent = new Intent(this, typeof(AttendeePage));
				// Attendees go to the attendee page as one JSON string each. A null list sends a
				// null extra.
				intent.PutStringArrayListExtra(KEY_AttendeeList, expense.AttendeeList?.Select(s => JsonConvert.SerializeObject(s)).ToList());
				StartActivityForResult(intent, CommonActivity.REQUEST_AttendeePage);
			});
			layout.AddView(attendeeInput);

			// Units and cost per unit write into the expense and then recalculate the whole form.
			// The InputType tag lets CalculateForm know which of the two the user last edited.
			unitsInput = new InputItemNumber(this, Resource.String.string_2011, false, true, 0, "", ValidateType.Number, null, SetActiveItem, InputType.Units, (value) =>
			{
				expense.Units = value;
				CalculateForm();
			});
			layout.AddView(unitsInput);

			costPerUnitInput = new InputItemCurrency(this, Resource.String.string_1685, false, true, 0, "", ValidateType.Number, null, SetActiveItem, true, false, null, InputType.CostPerUnit, (value) =>
			{
				expense.CostPerUnit = value;
				CalculateForm();
			});
			layout.AddView(costPerUnitInput);

			currencyInput = new InputItemSelect(this, Resource.String.string_1689, false, true, "", ValidateType.Select, null, SetActiveItem, () =>
			{
				var intent = new Intent(this, typeof(SelectCurrencyPage));
				intent.PutExtra(CommonActivity.KEY_Expense, JsonConvert.SerializeObject(expense));
				StartActivityForResult(intent, CommonActivity.REQUEST_SelectCurrencyPage);
			}, 0, InputType.ExchangeRate);
			layout.AddView(currencyInput);

			exchangeRateInput = new InputItemNumber(this, Resource.String.string_1725, false, true, 0, "", ValidateType.Number, null, SetActiveItem, InputType.ExchangeRate, (value) =>
			{
				expense.ExchangeRate = value;
				CalculateForm();
			});
			layout.AddView(exchangeRateInput);

			// A new region rebuilds the expense's tax list from the taxes that taxRegionList maps
			// to that region. The expense's own copy of a tax is kept when it has one. Example:
			// with pairs (region 5, tax 1), (5, 3) and (6, 2) and taxList [1, 2, 3], choosing
			// region 5 gives TaxList [1, 3].
			regionInput = new InputItemSpinner(this, Resource.String.string_1837, false, true, 0, ValidateType.Select, null, SetActiveItem, null, "", (regionId) =>
			{
				if (expense.RegionID != regionId)
				{
					var trList = taxRegionList?.Where(w => w.RegionID == regionId)?.ToList();
					var taxList2 = new List<TaxEntity>();
					foreach (var t in taxList)
					{
						if (trList?.Where(w => w.TaxID == t.ID)?.Count() > 0)
						{
							var et = expense.TaxList.Where(w => w.ID == t.ID)?.FirstOrDefault();
							taxList2.Add(et ?? t);
						}
					}

					expense.TaxList = taxList2;
					expense.RegionID = regionId;
					CalculateForm();

					// The chosen region is remembered in the session, and LoadTaxes later applies
					// it to expenses that have no region.
					Session.DefaultTaxRegion = regionId;
				}
			}, InputType.Region);
			layout.AddView(regionInput);

			// The taxes page receives the expense plus the full tax, tax-region and region lists.
			// It returns an edited expense, which replaces the field in OnActivityResult.
			taxesInput = new InputItemCurrency(this, Resource.String.string_2068, false, true, 0, "", ValidateType.Taxes, null, SetActiveItem, true, false, () =>
			{
				var intent = new Intent(this, typeof(SelectTaxesPage));
				intent.PutExtra(CommonActivity.KEY_Expense, JsonConvert.SerializeObject(expense));
				intent.PutStringArrayListExtra(KEY_TaxList, taxList?.Select(s => JsonConvert.SerializeObject(s)).ToList());
				intent.PutStringArrayListExtra(KEY_TaxRegionList, taxRegionList?.Select(s => JsonConvert.SerializeObject(s)).ToList());
				intent.PutStringArrayListExtra(KEY_RegionList, regionList?.Select(s => JsonConvert.SerializeObject(s)).ToList());
				StartActivityForResult(intent, CommonActivity.REQUEST_SelectTaxesPage);
			}, InputType.Taxes);
			layout.AddView(taxesInput);

			// Typing a receipt total or total sets the matching Changed flag. That switches
			// CalculateForm from building totals out of units to back-solving units or cost per
			// unit from the totals.
			receiptTotalInput = new InputItemCurrency(this, Resource.String.string_1711, false, true, 0, "", ValidateType.Number, null, SetActiveItem, false, true, null, InputType.ReceiptTotal, (value) =>
			{
				expense.ReceiptTotal = value;
				expense.ReceiptTotalChanged = true;
				CalculateForm();
			});
			layout.AddView(receiptTotalInput);

			totalInput = new InputItemCurrency(this, Resource.String.string_2371, false, true, 0, "", ValidateType.Number, null, SetActiveItem, false, true, null, InputType.Total, (value) =>
			{
				expense.Total = value;
				expense.TotalChanged = true;
				CalculateForm();
			});
			layout.AddView(totalInput);

			layout.AddView(ViewItem.GenerateItem(this, "", ""));

			// An existing expense is loaded from the server. A new trip expense instead tries to
			// pick the user's recent report and applies the session's default mileage category
			// when one is set.
			if (expense.ID > 0)
			{
				LoadExpense(expense.ID);
			}
			else
			{
				if (trip != null)
				{
					InitReport(); // select recent report

					if (Session.DefaultMileageCategory > 0)
					{
						InitCategory(Session.DefaultMileageCategory);
					}
				}
			}
		}

		/// <summary>
		/// The save icon starts disabled. RefreshMenuList enables it once the expense has a report.
		/// </summary>
		public override bool OnCreateOptionsMenu(IMenu menu)
		{
			base.OnCreateOptionsMenu(menu);
			btnSave = menu.Add(0, View.GenerateViewId(), 0, Resource.String.string_1966).SetIcon(Resource.Drawable.icons8_save_100);
			btnSave.SetShowAsAction(Android.Views.ShowAsAction.Always);
			SetEnabledAndAlpha(btnSave, false);

			btnMenu = menu.Add(0, View.GenerateViewId(), 1, Resource.String.string_2008).SetIcon(Resource.Drawable.icons8_menu_vertical_100);
			btnMenu.SetShowAsAction(Android.Views.ShowAsAction.Always);
			menuList.ShowBadgeOnBar(btnMenu);
			return true;
		}

		/// <summary>
		/// Back navigation goes through IsChanged. When something changed, the user chooses between
		/// the normal save path and discarding by closing.
		/// </summary>
		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			if (item.ItemId == btnSave.ItemId)
			{
				btnSaveExpense.ClickAction();
			}
			else if (item.ItemId == btnMenu.ItemId)
			{
				menuList.ToggleMenu();
			}
			else if (item.ItemId == Android.Resource.Id.Home)
			{
				if (IsChanged())
				{
					Popup.Alert2(Resource.String.string_1931, Popup.AlertAction(Resource.String.string_1966, () =>
					{
						btnSaveExpense.ClickAction();
					}), Popup.AlertAction(Resource.String.string_1614, () =>
					{
						Finish();
					}), 0, true);
				}
				else
				{
					Finish();
				}
			}
			return true;
		}

		/// <summary>
		/// Each branch acts only on an OK result with data. Anything unmatched goes to the receipt
		/// input, which returns true when it handled the request.
		/// </summary>
		protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
		{
			if (requestCode == CommonActivity.REQUEST_CommentPage && resultCode == Result.Ok && data != null)
			{
				var n = data.GetIntExtra(CommonActivity.KEY_Num, 0);
				commentList = JsonConvert.DeserializeObject<List<CommentEntity>>(data.GetStringExtra(CommonActivity.KEY_CommentList));
				menuList.GetBtn("btnComment").SetBadge(n, false);
				menuList.ShowBadgeOnBar(btnMenu);
				needUpdateParent = true;
			}
			else if (requestCode == CommonActivity.REQUEST_SelectReportPage && resultCode == Result.Ok && data != null)
			{
				// Picking a report moves the expense, its author and every attached receipt to
				// that report. A result without a positive ID leaves the old report in place. The
				// menu is refreshed in both cases.
				var r = JsonConvert.DeserializeObject<ReportEntity>(data.GetStringExtra(CommonActivity.KEY_Report) ?? "");
				if (r?.ID > 0)
				{
					report = r;

					expense.ReportID = r.ID;
					expense.AuthorID = r.AuthorUserID;
					selectReport.SetValue(r.ID.ToString(), r.ReportTitle2);

					if (expense.ReceiptList != null)
					{
						foreach (var receipt in expense.ReceiptList)
						{
							receipt.ReportID = report.ID;
						}
					}
				}
				RefreshMenuList();
			}
			else if (requestCode == CommonActivity.REQUEST_SelectCategoryPage && resultCode == Result.Ok && data != null)
			{
				// Only the category ID is used. InitCategory refetches the full category and
				// reapplies its defaults and form layout.
				var c = JsonConvert.DeserializeObject<CategoryEntity>(data.GetStringExtra(CommonActivity.KEY_Category) ?? "");
				InitCategory(c.ID);
			}
			else if (requestCode == CommonActivity.REQUEST_SelectVendorPage && resultCode == Result.Ok && data != null)
			{
				var v = JsonConvert.DeserializeObject<VendorEntity>(data.GetStringExtra(CommonActivity.KEY_Vendor) ?? "");
				expense.VendorID = v.ID;
				expense.VendorTitle = v.VendorTitle;
				vendorInput.SetValue(v.ID.ToString(), v.VendorTitle);
			}
			else if (requestCode == CommonActivity.REQUEST_SelectGLSegmentPage && resultCode == Result.Ok && data != null)
			{
				// The GL segment page returns a whole expense, which replaces the current one
				// rather than being merged into it.
				var p = JsonConvert.DeserializeObject<ExpenseEntity>(data.GetStringExtra(CommonActivity.KEY_Expense) ?? "");
				expense = p;
				glCodeInput.SetValue(expense.GetGLCodeIDs(), expense.GetGLCodeString());
			}
			else if (requestCode == CommonActivity.REQUEST_SelectProjectPage && resultCode == Result.Ok && data != null)
			{
				var p = JsonConvert.DeserializeObject<ProjectEntity>(data.GetStringExtra(CommonActivity.KEY_Project) ?? "");
				expense.Project = p;
				expense.ProjectNumberID = p.ID;
				expense.ProjectNumberTitle = p.ProjectNumberTitle;
				projectInput.SetValue(p.ID.ToString(), p.ProjectNumberTitle);
			}
			else if (requestCode == CommonActivity.REQUEST_SelectCurrencyPage && resultCode == Result.Ok && data != null)
			{
				// Nothing happens if the same currency is chosen again. Returning to the user's
				// own currency forces rate 1 and hides the rate field; a foreign currency fetches
				// the rate first. Either path reloads taxes, because LoadTaxes looks them up by
				// the currency's country.
				var c = JsonConvert.DeserializeObject<CurrencyEntity>(data.GetStringExtra(CommonActivity.KEY_Currency) ?? "");
				if (expense.CurrencyID != c.ID)
				{
					expense.CurrencyID = c.ID;
					expense.ExpenseCurrencyTitle = c.CurrencyTitle;
					expense.ExpenseCountryCode = c.CountryLetterCode;
					currencyInput.SetValue(c.ID.ToString(), c.CurrencyTitle + " - " + c.CountryLetterCode);
					expense.ExpenseCurrency = c;

					if (expense.CurrencyID == expense.UserCurrencyID)
					{
						expense.ExchangeRate = 1;
						loadedExchangeRate = 1;
						exchangeRateInput.Hidden = true;
						exchangeRateInput.SetValue(expense.ExchangeRate, "");
						LoadTaxes(false, false);
					}
					else
					{
						expenseController.GetExchangeRate(expense.DateIncurred, expense.CurrencyID, expense.UserCurrencyID, d =>
						{
							expense.ExchangeRate = d;
							loadedExchangeRate = d;
							exchangeRateInput.Hidden = false;
							exchangeRateInput.SetValue(expense.ExchangeRate, "");

							LoadTaxes(false, false);
						});
					}
				}
			}
			else if (requestCode == CommonActivity.REQUEST_SelectTaxesPage && resultCode == Result.Ok && data != null)
			{
				// The taxes page returns the edited expense and the tax list, which both replace
				// the current ones before the form is recalculated.
				var e = JsonConvert.DeserializeObject<ExpenseEntity>(data.GetStringExtra(CommonActivity.KEY_Expense) ?? "");
				taxList = data.GetStringArrayListExtra(CommonActivity.KEY_TaxList)?.Select(s => JsonConvert.DeserializeObject<TaxEntity>(s))?.ToList();

				var validated = data.GetBooleanExtra(CommonActivity.KEY_Validated, false);

				expense = e;

				CalculateForm();
				taxesInput.SetValue(expense.TaxesTotal, expense.ExpenseCountryCode, expense.IsTaxesValidated(regionInput.Hidden));
			}
			else if (requestCode == CommonActivity.REQUEST_EditSplitPage && resultCode == Result.Ok && data != null)
			{
				var b = data.GetBooleanExtra(CommonActivity.KEY_NeedUpdateParent, false);
				if (b)
				{
					needUpdateParent = true;
				}
			}
			else if (requestCode == CommonActivity.REQUEST_VerifyMatchPage && resultCode == Result.Ok && data != null)
			{
				// A positive first ID means a match was confirmed. The banner is hidden, and the
				// expense and its receipt list are reloaded so the matched data appears.
				List<long> l = data.GetLongArrayExtra(CommonActivity.KEY_ID)?.ToList();
				if (l?.Count > 0 && l[0] > 0)
				{
					needUpdateParent = true;
					lblVerifyMatch.Hide();
					LoadExpense(expense.ID);
					expenseController.GetExpenseReceiptList(expense.ReportID, expense.ID, list =>
					{
						receiptInput?.ShowReceipts(list);
					});
				}
			}
			else if (requestCode == CommonActivity.REQUEST_DuplicateExpensePage && resultCode == Result.Ok && data != null)
			{
				// The duplicate page can add comments, so its result updates the comment list and
				// badge the same way the comment page does.
				var n = data.GetIntExtra(CommonActivity.KEY_Num, 0);
				commentList = JsonConvert.DeserializeObject<List<CommentEntity>>(data.GetStringExtra(CommonActivity.KEY_CommentList));
				menuList.GetBtn("btnComment").SetBadge(n, false);
				menuList.ShowBadgeOnBar(btnMenu);
				needUpdateParent = true;
			}
			else if (requestCode == CommonActivity.REQUEST_AttendeePage && resultCode == Result.Ok && data != null)
			{
				var l = data.GetStringArrayListExtra(CommonActivity.KEY_AttendeeList)?.Select(JsonConvert.DeserializeObject<AttendeeEntity>)?.ToList();
				expense.AttendeeList = l;
				SetAttendeeInputValue(false);
			}
			else if (receiptInput != null && receiptInput.OnActivityResult(requestCode, resultCode, data))
			{
				needUpdateParent = true;
			}

			base.OnActivityResult(requestCode, resultCode, data);
		}

		/// <summary>
		/// A result is set only when something changed. Mileage expenses also return the trip ID so
		/// the caller can tell which trip was used.
		/// </summary>
		public override void Finish()
		{
			if (needUpdateParent)
			{
				var intent = new Intent();
				intent.PutExtra(CommonActivity.KEY_NeedUpdateParent, needUpdateParent);
				if (trip != null)
				{
					intent.PutExtra(CommonActivity.KEY_ID, trip.ID);
				}
				SetResult(Result.Ok, intent);
			}
			base.Finish();
		}

		/// <summary>
		/// The recent report is adopted only when exactly one comes back. With none or several, the
		/// user has to pick a report.
		/// </summary>
		async void InitReport()
		{
			var reportController = new ReportController();
			var list = await reportController.GetRecentReport(Session.UserID, false, null);
			if (list?.Count == 1)
			{
				var r = list[0];
				report = r;
				expense.ReportID = r.ID;
				selectReport.SetValue(r.ID.ToString(), r.ReportTitle2, true);
			}
		}

		/// <summary>
		/// Fetches the category and applies its defaults, except cost per unit or payment type when
		/// the expense locks them. PersonalExpense becomes true only when the category default is
		/// 1. GL codes are cleared so SetupFormByCategory fetches segments for the new category.
		/// </summary>
		async void InitCategory(long categoryId)
		{
			var c = await expenseController.GetCategory(categoryId, new Loading(this));
			if (c != null)
			{
				expense.Category = c;
				expense.CategoryID = c.ID;
				expense.CategoryTitle = c.CategoryTitle;

				if (!expense.LockCPU)
				{
					expense.CostPerUnit = c.DefaultCostPerUnit;
				}
				if (!expense.LockPaymentTypes)
				{
					expense.PaymentTypeID = c.DefaultPayTypeID;
				}
				expense.PersonalExpense = c.DefaultPersonalExpense == 1;

				expense.UnitsMile = c.UnitsMile;
				expense.GLCodeList?.Clear();

				categoryInput.SetValue(c.ID.ToString(), c.CategoryTitle, true);

				// For a trip, units come from the trip distance converted to the category's route
				// units. Unsaved route receipts are converted to the same units so the route and
				// the expense agree.
				if (trip != null)
				{
					expense.Units = (decimal)Extension.Meter2LocaleDistance(trip.Distance, c.GetRouteUnits());

					foreach (var r in expense.ReceiptList)
					{
						if (r.IsRoute && r.UnSaved)
						{
							r.route.Units = c.GetRouteUnits();
							r.route.Distance = Extension.Meter2LocaleDistance(trip.Distance, c.GetRouteUnits());
						}
					}
				}

				SetupFormByCategory(false, true);
				RefreshMenuList();
			}
		}

		/// <summary>
		/// Reloads the expense from the server and rebuilds the form. CanAuthorFor and
		/// IsUnsubmitted carry over from the current object. A local description wins when both
		/// sides have one, which keeps a route-derived description.
		/// </summary>
		public void LoadExpense(long id)
		{
			expenseController.LoadExpense(id, (e, tList, trList, rList, pList, currentDuplicateExpense, dList) =>
			{
				e.CanAuthorFor = expense.CanAuthorFor;
				e.IsUnsubmitted = expense.IsUnsubmitted;

				if (!string.IsNullOrEmpty(expense.Description) && !string.IsNullOrEmpty(e.Description))
				{
					e.Description = expense.Description;
				}

				expense = e;
				loadedExchangeRate = expense.ExchangeRate;

				// The loaded tax, tax-region and region lists are adopted only when at least one
				// tax is checked. Otherwise the lists already held stay in use.
				var taxChecked = false;
				foreach (var x in tList)
				{
					if (x.Checked)
					{
						taxChecked = true;
						break;
					}
				}
				if (taxChecked)
				{
					taxList = new List<TaxEntity>(tList);
					taxRegionList = trList;
					regionList = rList;
				}

				// The region choices get a blank entry with ID 0 in front, so the spinner can show
				// no region. With no regions the spinner is hidden.
				var regionSource = regionList?.Select(s => new KeyValuePair<long, string>(s.ID, s.RegionTitle))?.ToList();
				if (regionSource?.Count > 0)
				{
					if (expense.RegionID > 0)
					{
						regionInput.SetValue(expense.RegionID, true, false, true);
					}
					regionSource.Insert(0, new KeyValuePair<long, string>(0, ""));
					regionInput.SetDataList(regionSource);
				}
				regionInput.Hidden = regionSource == null || regionSource?.Count() == 0;

				if (expense.ReportID > 0 && selectReport != null)
				{
					selectReport.Hidden = true;
					selectReport.SetValue(expense.ReportID.ToString(), expense.ReportTitle, true);
					if (report == null)
					{
						report = new ReportEntity();
					}
					report.ID = expense.ReportID;
					report.ReportTitle = expense.ReportTitle;
				}

				ShowDuplicateExpense(currentDuplicateExpense, dList);

				ShowPolicies(pList);

				dateIncurredInput.SetValue(e.DateIncurred);
				dateIncurredInput.SetDisable(e.LockDateIncurred);

				categoryInput.SetValue(e.CategoryID.ToString(), e.CategoryTitle, true);

				// A category with region state 0 clears the region lists and the expense's region
				// before the form is configured.
				if (expense.Category != null)
				{
					if (expense.Category.LabelRegionState == 0)
					{
						taxRegionList?.Clear();
						regionList?.Clear();
						expense.RegionID = 0;
					}

					SetupFormByCategory(true, false);
				}

				RefreshMenuList();

				// New comments show their count with the extra badge flag. Otherwise the total
				// comment count is shown when above zero.
				if (expense.HasNewComments)
				{
					menuList.GetBtn("btnComment").SetBadge((int)expense.NewCommentCount, false, true);
				}
				else if (expense.CommentCount > 0)
				{
					menuList.GetBtn("btnComment").SetBadge((int)expense.CommentCount, false);
				}
				menuList.ShowBadgeOnBar(btnMenu);

				var verifyMatchController = new VerifyMatchController();
				// Checks this expense for verify matches and shows the count in the banner. Any
				// exception from updating the banner is logged instead of propagating.
				verifyMatchController.CheckMatches(expense.AuthorID, new List<ExpenseEntity>() { e }, r1 =>
				{
					try
					{
						lblVerifyMatch.Show(r1?.Count ?? 0, true);
					}
					catch (Exception ex)
					{
						DbController.AddError(ex);
					}
				});

			}, new Loading(this));
		}

		/// <summary>
		/// Save shows only with a report. Submit follows the expense's own rule against the
		/// report's completion state and reads as resubmit when ExpenseState is 2. Delete needs a
		/// saved expense.
		/// </summary>
		public override void RefreshMenuList()
		{
			menuList.GetBtn("btnSaveExpense").Hidden = report.ID == 0;

			var b = expense.MenuItemSubmitExpense(report.UserReportComplete);
			menuList.GetBtn("btnSubmitExpense").Hidden = !b;
			menuList.GetBtn("btnSubmitExpense").ChangeName(expense.ExpenseState == 2 ? Lang.Text(Resource.String.resubmit_expense) : Lang.Text(Resource.String.string_1984));

			menuList.GetBtn("btnDelExpense").Hidden = expense.ID == 0;

			// Split needs a saved, unsubmitted expense whose state is not 3, and the session must
			// allow splitting at all.
			menuList.GetBtn("btnSplitExpense").Hidden = !expense.Unsubmitted || expense.ID == 0 || expense.ExpenseState == 3;
			if (!Session.AllowSplitExpenses)
			{
				menuList.GetBtn("btnSplitExpense").Hidden = true;
			}

			SetEnabledAndAlpha(btnSave, expense.ReportID > 0);
		}

		/// <summary>
		/// Only the start of editing (ended false) is recorded. The item's type is moved to the end
		/// of the history, keeping one entry per type. Example: [Units, Total] becomes [Total,
		/// Units] when Units gains focus again.
		/// </summary>
		void SetActiveItem(View item, bool ended, InputItem inputItem)
		{
			if (!ended)
			{
				var b = true;
				for (var i = 0; i < inputItemList.Count; i++)
				{
					if (inputItemList[i].inputType == inputItem.inputType)
					{
						inputItemList.RemoveAt(i);
						inputItemList.Add(inputItem);
						b = false;
						break;
					}
				}

				if (b)
				{
					inputItemList.Add(inputItem);
				}
			}
		}

		void SetAttendeeInputValue(bool init)
		{

			// With attendees the label gets a count suffix, such as the base label followed by
			// "(3)". Otherwise the plain label is used.
			attendeeInput.SetLabel(expense.AttendeeList?.Count > 0 ? $"{Lang.Text(Resource.String.string_2413)} ({expense.AttendeeList?.Count})" : Lang.Text(Resource.String.string_2413));
			attendeeInput.SetValue(expense.GetAttendeeIDString(), expense.GetAttendeeNameString(), init);
		}

		/// <summary>
		/// Configures every input from the category. For most fields a label state of 0 hides the
		/// field unless the expense already has a value, in which case it is shown disabled, and a
		/// state of 2 makes it mandatory. Lock flags on the expense also disable their fields.
		/// </summary>
		async void SetupFormByCategory(bool init, bool categoryChanged)
		{
			var c = expense.Category;

			vendorInput.Hidden = (c.LabelVendorState == 0 && !(expense.VendorID > 0));
			vendorInput.isMandatory = c.LabelVendorState == 2;
			vendorInput.SetDisable((c.LabelVendorState == 0 && expense.VendorID > 0) || expense.LockVendor);
			vendorInput.SetLabel(c.LabelVendor);
			vendorInput.SetValue(expense.VendorID.ToString(), expense.VendorTitle, init);

			paymentInput.Hidden = (c.LabelPaymentTypeState == 0 && !(expense.PaymentTypeID > 0));
			paymentInput.isMandatory = c.LabelPaymentTypeState == 2;
			paymentInput.SetDisable((c.LabelPaymentTypeState == 0 && expense.PaymentTypeID > 0) || expense.LockPaymentTypes);
			paymentInput.SetLabel(c.LabelPaymentType);
			if (c.DefaultPayTypeID > 0 && expense.PaymentTypeID == 0)
			{
				expense.PaymentTypeID = c.DefaultPayTypeID;
			}
			paymentInput.SetValue(expense.PaymentTypeID, init, false, true);

			projectInput.Hidden = (c.LabelProjectNumberState == 0 && !(expense.ProjectNumberID > 0));
			projectInput.isMandatory = c.LabelProjectNumberState == 2;
			projectInput.SetDisable(c.LabelProjectNumberState == 0 && expense.ProjectNumberID > 0);
			projectInput.SetLabel(c.LabelProjectNumber);
			projectInput.SetValue(expense.ProjectNumberID.ToString(), expense.ProjectNumberTitle, init);

			personalExpenseInput.Hidden = c.LabelPersonalExpenseState == 0;
			personalExpenseInput.isMandatory = c.LabelPersonalExpenseState == 2;
			personalExpenseInput.SetDisable(c.LabelPersonalExpenseState == 0);
			// A category default of 2 keeps the expense's own value. Any other non-zero default
			// forces true, and 0 forces false.
			personalExpenseInput.SetValue(c.DefaultPersonalExpense == 2 ? expense.PersonalExpense : c.DefaultPersonalExpense != 0, init);

			receiptIncludedInput.Hidden = c.LabelReceiptIncludedState == 0;
			receiptIncludedInput.SetDisable(c.LabelReceiptIncludedState == 0);
			receiptIncludedInput.SetLabel(c.LabelReceiptIncluded);
			receiptIncludedInput.SetValue(expense.ReceiptIncluded, expense.ReceiptIncludedReason, init);

			descInput.Hidden = (c.LabelDescriptionState == 0 && string.IsNullOrEmpty(expense.Description));
			descInput.isMandatory = c.LabelDescriptionState == 2;
			descInput.SetDisable(c.LabelDescriptionState == 0 && !string.IsNullOrEmpty(expense.Description));
			descInput.SetLabel(c.LabelDescription);
			descInput.SetValue(expense.Description, init);

			notesInput.Hidden = (c.LabelNotesState == 0 && string.IsNullOrEmpty(expense.Notes));
			notesInput.isMandatory = c.LabelNotesState == 2;
			notesInput.SetDisable(c.LabelNotesState == 0 && !string.IsNullOrEmpty(expense.Notes));
			notesInput.SetLabel(c.LabelNotes);
			notesInput.SetValue(expense.Notes, init);

			attendeeInput.Hidden = !c.ShowAttendeeTool;
			SetAttendeeInputValue(init);

			unitsInput.Hidden = c.LabelUnitsState == 0;
			unitsInput.isMandatory = c.LabelUnitsState == 2;
			unitsInput.SetDisable(c.LabelUnitsState == 0 || expense.LockUnits);
			unitsInput.SetLabel(c.LabelUnits);
			unitsInput.SetValue(expense.Units, "");

			// Cost per unit is hidden only when its state is 0 and the category has no default.
			// With state 0 and a positive default, the default overwrites the expense's value.
			costPerUnitInput.Hidden = (c.LabelCostPerUnitState == 0 && c.DefaultCostPerUnit == 0);
			costPerUnitInput.isMandatory = c.LabelCostPerUnitState == 2;
			costPerUnitInput.SetDisable(c.LabelCostPerUnitState == 0 || expense.LockCPU);
			costPerUnitInput.SetLabel(c.LabelCostPerUnit);
			if (c.LabelCostPerUnitState == 0 && c.DefaultCostPerUnit > 0)
			{
				expense.CostPerUnit = c.DefaultCostPerUnit;
			}
			costPerUnitInput.SetValue(expense.CostPerUnit, expense.ExpenseCountryCode, true);

			currencyInput.Hidden = c.LabelCurrencyState == 0;
			currencyInput.isMandatory = c.LabelCurrencyState == 2;
			currencyInput.SetDisable(c.LabelCurrencyState == 0);
			currencyInput.SetLabel(c.LabelCurrency);

			exchangeRateInput.Hidden = c.LabelExchangeRateState == 0;
			exchangeRateInput.isMandatory = c.LabelExchangeRateState == 2;
			exchangeRateInput.SetDisable(c.LabelExchangeRateState == 0 || expense.LockExchange);
			exchangeRateInput.SetLabel(c.LabelExchangeRate);
			exchangeRateInput.SetValue(expense.ExchangeRate, "");

			regionInput.Hidden = c.LabelRegionState == 0;
			regionInput.isMandatory = c.LabelRegionState == 2;
			regionInput.SetDisable(c.LabelRegionState == 0);
			// A blank category label falls back to the spinner's original label text.
			regionInput.label.Text = string.IsNullOrWhiteSpace(c.LabelRegion) ? regionInput.initLabelText : c.LabelRegion;

			// The taxes field is mandatory whenever the region is, and is hidden when no taxes are
			// loaded.
			taxesInput.isMandatory = c.LabelRegionState == 2;
			taxesInput.Hidden = taxList == null || taxList.Count == 0;

			// Receipt total and total are always visible, whatever the category says. Only their
			// mandatory and disabled states follow it.
			receiptTotalInput.Hidden = false;
			receiptTotalInput.isMandatory = c.LabelReceiptTotalState == 2;
			receiptTotalInput.SetDisable(c.LabelReceiptTotalState == 0 || expense.LockReceiptTotal);
			receiptTotalInput.SetLabel(c.LabelReceiptTotal);
			receiptTotalInput.SetValue(expense.ReceiptTotal, expense.ExpenseCountryCode, true);

			totalInput.Hidden = false;
			totalInput.isMandatory = c.LabelTotalState == 2;
			totalInput.SetDisable(c.LabelTotalState == 0 || expense.LockTotal);
			totalInput.SetLabel(c.LabelTotal);
			totalInput.SetValue(expense.Total, expense.ExpenseUserCountryCode, true);

			// GL segments are fetched only when the expense has none. If the fetch also returns
			// none, the GL input's hidden state and mandatory flag are left unchanged.
			if (expense.GLCodeList == null || expense.GLCodeList.Count == 0)
			{
				expense.GLCodeList = await expenseController.GetGLSegmentList(expense);
				if (expense.GLCodeList?.Count > 0)
				{
					glCodeInput.Hidden = false;
					glCodeInput.isMandatory = true;
					glCodeInput.SetValue(expense.GetGLCodeIDs(), expense.GetGLCodeString(), init);
				}
			}
			else
			{
				glCodeInput.Hidden = false;
				glCodeInput.isMandatory = true;
				glCodeInput.SetValue(expense.GetGLCodeIDs(), expense.GetGLCodeString(), init);
			}

			// Currencies are fetched only when none are held. The callback fills the user currency
			// details, defaults the expense to the user's currency, forces rate 1 when the two
			// match, and refreshes the amount fields. Both branches end in LoadTaxes, which in
			// turn ends in CalculateForm.
			if (currencyList == null || currencyList.Count == 0)
			{
				expenseController.GetCurrencies(expense.AuthorID, (list, userCurrency) =>
				{
					currencyList = list;

					expense.UserCurrency = userCurrency;
					expense.UserCurrencyID = expense.UserCurrency.DefaultCurrencyID;
					expense.ExpenseUserCountryCode = expense.UserCurrency.CountryLetterCode;
					expense.ExpenseUserCurrencyTitle = expense.UserCurrency.CurrencyTitle;

					if (expense.CurrencyID == 0)
					{
						expense.CurrencyID = expense.UserCurrencyID;
					}

					if (expense.CurrencyID == expense.UserCurrencyID)
					{
						expense.ExpenseCountryCode = expense.UserCurrency.CountryLetterCode;
						expense.ExpenseCurrencyTitle = expense.UserCurrency.CurrencyTitle;
					}

					if (expense.ExpenseCurrency == null)
					{
						// The currency object is looked up by ID in the fetched list only when the
						// expense does not already carry one.
						expense.ExpenseCurrency = currencyList.Where(w => w.ID == expense.CurrencyID).First();
					}

					if (expense.CurrencyID != expense.UserCurrencyID)
					{
						exchangeRateInput.Hidden = false;
					}
					else
					{
						expense.ExchangeRate = 1;
						exchangeRateInput.Hidden = true;
					}

					costPerUnitInput.SetValue(expense.CostPerUnit, expense.ExpenseCountryCode, true);
					currencyInput.SetValue(expense.CurrencyID.ToString(), expense.ExpenseCurrencyTitle + " - " + expense.ExpenseCountryCode, init);
					exchangeRateInput.SetValue(expense.ExchangeRate, "");

					taxesInput.SetValue(expense.TaxesTotal, expense.ExpenseCountryCode, expense.IsTaxesValidated(regionInput.Hidden));
					receiptTotalInput.SetValue(expense.ReceiptTotal, expense.ExpenseCountryCode, true);
					totalInput.SetValue(expense.Total, expense.ExpenseUserCountryCode, true);

					LoadTaxes(init, categoryChanged);
				});
			}
			else
			{
				LoadTaxes(init, categoryChanged);
			}
		}

		/// <summary>
		/// Splits the net amount (receipt total minus taxes) between units and cost per unit when
		/// both are non-zero. The newest changed one of the two is kept and the other is derived;
		/// with no change recorded, cost per unit is derived. Example: receipt total 110, taxes 10
		/// and units 4 changed gives cost per unit 25.
		/// </summary>
		void CalculateFormPartial2()
		{
			if (expense.Units != 0 && expense.CostPerUnit != 0)
			{
				var b = true;
				foreach (var it in inputItemList.AsEnumerable().Reverse())
				{
					if (it.inputType == InputType.Units && it.changed)
					{
						expense.CostPerUnit = (expense.ReceiptTotal - expense.TaxesTotal) / expense.Units;
						b = false;
						break;
					}
					else if (it.inputType == InputType.CostPerUnit && it.changed)
					{
						expense.Units = (expense.ReceiptTotal - expense.TaxesTotal) / expense.CostPerUnit;
						b = false;
						break;
					}
				}

				if (b)
				{
					expense.CostPerUnit = (expense.ReceiptTotal - expense.TaxesTotal) / expense.Units;
				}
			}
		}

		/// <summary>
		/// Taxes are calculated first. If a total was edited or is locked, values are back-solved
		/// from the totals according to the last input type; otherwise the totals are built forward
		/// from units. At the end every field except the one last edited is written back, so the
		/// value the user is typing is not replaced.
		/// </summary>
		void CalculateForm(bool init = false, bool categoryChanged = false)
		{
			var list = inputItemList.Where(w => w.inputType != InputType.Empty);
			// Empty entries are ignored. With no history, the latest type is Empty, which falls
			// through to the final fill-in branch below.
			var latestInputType = list.Count() == 0 ? InputType.Empty : list.Last().inputType;
			expense = expenseController.CalculateTaxes(expense, taxList, taxRegionList, init, categoryChanged);

			if (expense.TotalChanged || expense.ReceiptTotalChanged || expense.LockTotal || expense.LockReceiptTotal)
			{
				// A zeroed rate is restored from the last loaded rate before any total is
				// multiplied by it or divided through it.
				if (expense.ExchangeRate == 0)
				{
					expense.ExchangeRate = loadedExchangeRate;
				}

				// After a units edit, if cost per unit is not editable, non-zero and no total is
				// locked, the totals follow units. Otherwise cost per unit is back-solved from the
				// net amount; with zero units it becomes the whole net amount.
				if (latestInputType == InputType.Units)
				{
					if (expense.Category.LabelCostPerUnitState == 0 && expense.CostPerUnit != 0 && !expense.LockTotal && !expense.LockReceiptTotal)
					{
						expense.ReceiptTotal = Currency.Round(expense.Units * expense.CostPerUnit) + expense.TaxesTotal;

						expense.Total = Currency.Round(expense.ReceiptTotal * expense.ExchangeRate, 2);
					}
					else
					{
						if (expense.Units != 0)
						{
							expense.CostPerUnit = (expense.ReceiptTotal - expense.TaxesTotal) / expense.Units;
						}
						else
						{
							expense.CostPerUnit = expense.ReceiptTotal - expense.TaxesTotal;
						}
					}

					expense = expenseController.CalculateTaxes(expense, taxList, taxRegionList, init, categoryChanged);
				}
				else if (latestInputType == InputType.CostPerUnit)
				{
					// After a cost-per-unit edit, units are back-solved from the net amount. A
					// zero cost per unit makes units equal the net amount.
					if (expense.CostPerUnit != 0)
					{
						expense.Units = (expense.ReceiptTotal - expense.TaxesTotal) / expense.CostPerUnit;
					}
					else
					{
						expense.Units = expense.ReceiptTotal - expense.TaxesTotal;
					}

					expense = expenseController.CalculateTaxes(expense, taxList, taxRegionList, init, categoryChanged);
				}
				else if (latestInputType == InputType.Taxes || latestInputType == InputType.Region)
				{
					// A zero cost per unit is set to 1 so CalculateFormPartial2 has a non-zero
					// divisor to work with.
					if (expense.CostPerUnit == 0)
					{
						expense.CostPerUnit = 1;
					}

					CalculateFormPartial2();
				}
				else if (latestInputType == InputType.ExchangeRate)
				{
					expense.Total = Currency.Round(expense.ReceiptTotal * expense.ExchangeRate, 2);
				}
				else if (latestInputType == InputType.ReceiptTotal)
				{
					expense.Total = Currency.Round(expense.ReceiptTotal * expense.ExchangeRate, 2);

					if (expense.Category.LabelCostPerUnitState == 0 && expense.CostPerUnit != 0)
					{
						expense = expenseController.CalculateTaxes(expense, taxList, taxRegionList, init, categoryChanged);
						expense.Units = (expense.ReceiptTotal - expense.TaxesTotal) / expense.CostPerUnit;
					}
					else if (expense.Category.LabelUnitsState != 0 && expense.Units != 0)
					{
						expense = expenseController.CalculateTaxes(expense, taxList, taxRegionList, init, categoryChanged);
						expense.CostPerUnit = (expense.ReceiptTotal - expense.TaxesTotal) / expense.Units;
					}
					else
					{
						CalculateFormPartial2();

						if (expense.Units != 0 && expense.CostPerUnit == 0)
						{
							expense.CostPerUnit = (expense.ReceiptTotal - expense.TaxesTotal) / expense.Units;
						}
						if (expense.CostPerUnit == 0)
						{
							expense.CostPerUnit = 1;
						}
						if (expense.Units == 0)
						{
							expense.Units = (expense.ReceiptTotal - expense.TaxesTotal) / expense.CostPerUnit;
						}
					}
				}
				else if (latestInputType == InputType.Total)
				{
					// At rate 1 the receipt total simply equals the total. With no receipt total
					// it is derived through the rate; otherwise the rate itself is recomputed.
					// Example: total 110 over receipt total 100 gives rate 1.1.
					if (expense.ExchangeRate == 1)
					{
						expense.ReceiptTotal = expense.Total;
					}
					else if (expense.ReceiptTotal == 0)
					{
						expense.ReceiptTotal = expense.Total / expense.ExchangeRate;
					}
					else
					{
						expense.ExchangeRate = expense.Total / expense.ReceiptTotal;
					}

					if (expense.Category.LabelCostPerUnitState == 0 && expense.CostPerUnit != 0)
					{
						expense = expenseController.CalculateTaxes(expense, taxList, taxRegionList, init, categoryChanged);
						expense.Units = (expense.ReceiptTotal - expense.TaxesTotal) / expense.CostPerUnit;
					}
					else if (expense.Category.LabelUnitsState != 0 && expense.Units != 0)
					{
						expense = expenseController.CalculateTaxes(expense, taxList, taxRegionList, init, categoryChanged);
						expense.CostPerUnit = (expense.ReceiptTotal - expense.TaxesTotal) / expense.Units;
					}
					else
					{
						CalculateFormPartial2();

						if (expense.Units != 0 && expense.CostPerUnit == 0)
						{
							expense.CostPerUnit = (expense.ReceiptTotal - expense.TaxesTotal) / expense.Units;
						}
						if (expense.CostPerUnit == 0)
						{
							expense.CostPerUnit = 1;
						}
						if (expense.Units == 0)
						{
							expense.Units = (expense.ReceiptTotal - expense.TaxesTotal) / expense.CostPerUnit;
						}
					}
				}
				else
				{
					// For any other last input, missing values are filled. Cost per unit comes
					// from the net amount when units and receipt total are positive, or else
					// defaults to 1, so units then equal the net amount.
					if (expense.CostPerUnit == 0)
					{
						if (expense.Units > 0 && expense.ReceiptTotal > 0)
						{
							expense.CostPerUnit = (expense.ReceiptTotal - expense.TaxesTotal) / expense.Units;
						}
						else
						{
							expense.CostPerUnit = 1;
						}
					}

					if (expense.Units == 0)
					{
						expense.Units = (expense.ReceiptTotal - expense.TaxesTotal) / expense.CostPerUnit;
					}
				}
			}
			else
			{
				// Forward path. Example: 120 units at 0.5 plus 6 in taxes gives a receipt total of
				// 66, and at rate 1.1 a total of 72.60.
				expense.ReceiptTotal = Currency.Round(expense.Units * expense.CostPerUnit) + expense.TaxesTotal;
				expense.Total = Currency.Round(expense.ReceiptTotal * expense.ExchangeRate, 2);
			}

			if (latestInputType != InputType.Units)
			{
				// Units and cost per unit are kept to five decimals; amounts use Currency.Round's
				// default precision.
				expense.Units = Currency.Round(expense.Units, 5);
				unitsInput.SetValue(expense.Units, "");
			}

			if (latestInputType != InputType.CostPerUnit)
			{
				expense.CostPerUnit = Currency.Round(expense.CostPerUnit, 5);
				costPerUnitInput.SetValue(expense.CostPerUnit, expense.ExpenseCountryCode, true);
			}

			if (latestInputType != InputType.ExchangeRate)
			{
				exchangeRateInput.SetValue(expense.ExchangeRate, "");
			}

			if (latestInputType != InputType.Taxes)
			{
				expense.TaxesTotal = Currency.Round(expense.TaxesTotal);
				taxesInput.SetValue(expense.TaxesTotal, expense.ExpenseCountryCode, expense.IsTaxesValidated(regionInput.Hidden));
			}

			if (latestInputType != InputType.ReceiptTotal)
			{
				expense.ReceiptTotal = Currency.Round(expense.ReceiptTotal);
				receiptTotalInput.SetValue(expense.ReceiptTotal, expense.ExpenseCountryCode, true);
			}

			if (latestInputType != InputType.Total)
			{
				expense.Total = Currency.Round(expense.Total);
				totalInput.SetValue(expense.Total, expense.ExpenseUserCountryCode, true);
			}

			if (latestInputType != InputType.Region)
			{
				regionInput.SetValue(expense.RegionID, init, false, true);
			}
		}

		/// <summary>
		/// On a non-init call, or when no taxes are held yet, the expense's taxes are cleared and
		/// refetched for the category and the currency's country. When the category locks tax
		/// selection, only checked taxes are kept. Every path ends with CalculateForm.
		/// </summary>
		async void LoadTaxes(bool init, bool categoryChanged)
		{
			if (!init || taxList == null)
			{
				expense.TaxList = null;
				expense.TaxesTotal = 0;

				var (a, b, c) = await expenseController.GetTaxes(expense.Category.ID, expense.ExpenseCurrency.CountryID);
				taxList = a;
				taxRegionList = b;
				regionList = c;

				if (expense.Category.TaxSelectionLocked)
				{
					taxList = taxList.Where(w => w.Checked).ToList();
				}

				// A category with region state 0 gets empty region lists, so the region spinner
				// ends up hidden.
				if (expense.Category.LabelRegionState == 0)
				{
					taxRegionList.Clear();
					regionList.Clear();
				}

				var regionSource = regionList?.Select(s => new KeyValuePair<long, string>(s.ID, s.RegionTitle))?.ToList();
				if (regionSource?.Count > 0)
				{
					regionSource.Insert(0, new KeyValuePair<long, string>(0, ""));
					regionInput.SetDataList(regionSource);
				}
				// A null region list leaves the spinner visible; only an empty list hides it.
				regionInput.Hidden = regionSource != null ? regionSource.Count() == 0 : false;

				taxesInput.Hidden = taxList.Count == 0;

				// Without taxes the region is cleared. Otherwise the session's remembered region
				// is applied only when the expense has none, the category shows regions and that
				// region is among the choices.
				if (taxList.Count == 0)
				{
					expense.RegionID = 0;
				}
				else if (regionSource != null && regionSource.Count() > 0 && expense.RegionID == 0 && Session.DefaultTaxRegion > 0)
				{
					if (expense.Category?.LabelRegionState > 0)
					{
						if (regionSource.Where(w => w.Key == Session.DefaultTaxRegion)?.Count() > 0)
						{
							expense.RegionID = Session.DefaultTaxRegion;
						}
					}
				}
			}

			CalculateForm(init, categoryChanged);
		}

		/// <summary>
		/// Saves through the controller. A new expense takes the returned ID. When policy and
		/// duplicate warnings both come back as empty lists, follow-up work runs and the page
		/// closes or the submit callback fires; otherwise the warnings are shown and the user may
		/// save again with ignoreWarnings set to true.
		/// </summary>
		async void SaveExpense(bool ignoreWarnings = false, Action<List<ExpenseEntity>> submitExpenseCallback = null)
		{
			var loading = new Loading(this);
			loading.Show();
			try
			{
				var (expenseId, expenseList, policies, duplicateExpenseList) = await expenseController.SaveExpense(expense, ignoreWarnings);
				if (expense.ID == 0)
				{
					expense.ID = expenseId;
				}

				// A null list does not equal zero here, so a missing policy or duplicate list also
				// leads to the warning branch.
				if (policies?.Count == 0 && duplicateExpenseList?.Count == 0)
				{
					if (commentList != null && commentList.Count > 0)
					{
						// Comments written before the expense existed are posted now that an
						// expense ID is known.
						foreach (var c in commentList.Where(w => w.NeedSave).ToList())
						{
							var b = await expenseController.AddComment(expenseId, c.Comment, false);
						}
					}

					var needUploadRoute = false;
					if (expense.ReceiptList != null)
					{
						foreach (var r in expense.ReceiptList)
						{
							// A new route receipt from a trip uploads the trip's route file and
							// links the trip to the expense. The closing step then runs inside
							// that upload callback rather than at the end of the method.
							if (r.ID == 0 && r.route != null && trip != null)
							{
								needUploadRoute = true;
								trip.ExpenseID = expenseId;
								trip.TripType = 1;
								var locationController = new LocationController();
								locationController.UploadRouteFile(trip, fileId =>
								{
									if (fileId > 0)
									{
										trip.FileID = fileId;
										locationController.UpdateTrip(trip);
									}

									loading.Hide();
									if (submitExpenseCallback == null)
									{
										needUpdateParent = true;
										Finish();
									}
									else
									{
										submitExpenseCallback(expenseList);
									}
								});
							}
							else if (r.ID > 0 && r.route != null && r.UnSaved)
							{
								needUploadRoute = true;
								var locationController = new LocationController();
								locationController.UpdateRouteFile(r.route, r, fileId =>
								{
									if (fileId > 0)
									{
										r.route.ID = fileId;
										r.ID = fileId;
									}

									if (submitExpenseCallback == null)
									{
										needUpdateParent = true;
										Finish();
									}
									else
									{
										submitExpenseCallback(expenseList);
									}
								});
							}
							else if (r.ID > 0 && (!r.ExpenseID.HasValue || r.ExpenseID == 0))
							{
								await expenseController.SetFilesExpenseID(expense.ReportID, r.ID, expenseId);
							}
						}
					}

					// needUploadRoute stops the page from closing here while a route upload is
					// still pending.
					if (!needUploadRoute)
					{
						loading.Hide();
						if (submitExpenseCallback == null)
						{
							needUpdateParent = true;
							Finish();
						}
						else
						{
							submitExpenseCallback(expenseList);
						}
					}

				}
				else
				{
					ShowDuplicateExpense(null, duplicateExpenseList);

					ShowPolicies(policies);
					scrollView.ScrollTo(0, 0);

					loading.Hide();

					// The alert text depends on which warnings came back (duplicates, policies or
					// both) and on whether this save is part of a submit.
					string label, label2;
					if (duplicateExpenseList?.Count > 0 && policies?.Count > 0)
					{
						label = Lang.Text(Resource.String.string_1877);
						label2 = submitExpenseCallback == null ? Lang.Text(Resource.String.string_2329) : Lang.Text(Resource.String.string_2330);
					}
					else if (duplicateExpenseList?.Count > 0)
					{
						label = Lang.Text(Resource.String.string_2315);
						label2 = submitExpenseCallback == null ? Lang.Text(Resource.String.string_2327) : Lang.Text(Resource.String.string_2328);
					}
					else
					{
						label = Lang.Text(Resource.String.string_1827);
						label2 = submitExpenseCallback == null ? Lang.Text(Resource.String.string_1900) : Lang.Text(Resource.String.string_1901);
					}

					// Confirming repeats the save with warnings ignored and keeps the submit
					// callback, so a submit continues after the override.
					if (submitExpenseCallback == null)
					{
						Popup.Alert2(label2, Popup.AlertAction(Resource.String.string_1966, () =>
						{
							SaveExpense(true);
						}), Popup.AlertAction(Resource.String.string_1962), label, false);
					}
					else
					{
						Popup.Alert2(label2, Popup.AlertAction(Resource.String.string_1983, () =>
						{
							SaveExpense(true, submitExpenseCallback);
						}), Popup.AlertAction(Resource.String.string_1962), label, false);
					}

				}
			}
			catch (Exception e)
			{
				loading.Hide();
				Popup.Error(e);
			}
		}

		/// <summary>
		/// After confirmation the expense is saved first. The save's returned expense list is what
		/// gets submitted, after which the page closes with the parent flagged for refresh.
		/// </summary>
		void SubmitExpense()
		{
			Popup.Alert2(Resource.String.string_1978, Popup.AlertAction(Resource.String.string_1983, () =>
			{
				SaveExpense(false, expenseList =>
				{
					expenseController.SubmitExpenses(expenseList, (list, r) =>
					{
						needUpdateParent = true;
						Finish();
					});
				});
			}), null, Resource.String.string_1984, false);
		}

		/// <summary>
		/// Replaces any earlier policy label at the top of the form. A null or empty list only
		/// removes the old one.
		/// </summary>
		void ShowPolicies(List<PolicyEntity> list)
		{
			if (policyView != null)
			{
				layout.RemoveView(policyView);
			}

			if (list?.Count > 0)
			{
				policyView = new PolicyLabel(this, list);
				layout.AddView(policyView, 0);
			}
		}

		/// <summary>
		/// Replaces any earlier duplicate label at the top of the form. Tapping it opens the
		/// duplicate page with the server's record for this expense or, if there is none, one
		/// converted from the current expense and report.
		/// </summary>
		void ShowDuplicateExpense(DuplicateExpenseEntity currentExpense, List<DuplicateExpenseEntity> list)
		{
			if (duplicateExpenseView != null)
			{
				layout.RemoveView(duplicateExpenseView);
			}

			if (list?.Count > 0)
			{
				duplicateExpenseView = new DuplicateExpenseLabel(this, list, () =>
				{
					var intent = new Intent(this, typeof(DuplicateExpensePage));
					intent.PutExtra(CommonActivity.KEY_Expense, JsonConvert.SerializeObject(currentExpense ?? expense.ConvertDuplicateExpense(report)));
					intent.PutStringArrayListExtra(CommonActivity.KEY_ExpenseList, list.Select(s => JsonConvert.SerializeObject(s)).ToList());
					intent.PutExtra(KEY_CommentList, JsonConvert.SerializeObject(commentList));
					StartActivityForResult(intent, CommonActivity.REQUEST_DuplicateExpensePage);
				});
				layout.AddView(duplicateExpenseView, 0);
			}
		}

		/// <summary>
		/// The last exchange rate loaded from the server or fetched for a currency or date change.
		/// CalculateForm restores it when the rate field holds zero.
		/// </summary>
		decimal loadedExchangeRate = 1;
	}
}
