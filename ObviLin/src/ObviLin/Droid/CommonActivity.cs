/*
 * Shared base classes for the app's screens, plus one adapter. CommonActivity builds a full-screen
 * root layout, shows an impersonation banner when the session is in impersonate mode, and holds
 * the extra keys, request codes and dp sizes that pages share. SelectReport either hands back a
 * known report ID or asks the user to pick or create one; a created report's ID comes back through
 * OnActivityResult. CommonFragmentActivity is the fragment counterpart. It routes intent results
 * and permission results through AndroidX launchers into the overridable OnActivityResult2 and
 * OnRequestPermissionsResult2 hooks. PermissionResultCallback converts the permission map for that
 * route.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using SharedCode;
using ObviLin.Droid.Controls;

namespace ObviLin.Droid
{ 
	/// <summary>
	/// Activity base that owns the root layout that page content is added to, a lazily created
	/// loading indicator, and the report selection flow.
	/// </summary>
	class CommonActivity : BaseActivity
    {
		/// <summary>
		/// Created in OnCreate and set as the content view, so it is null until OnCreate has run.
		/// </summary>
		public RelativeLayout rootLayout;
		ImpersonateView impersonateView;
		SharedCode.Loading loading;

		/// <summary>
		/// Keys for intent extras that pages exchange. OnActivityResult reads KEY_ID to get the ID
		/// of a newly created report.
		/// </summary>
		public readonly static string KEY_ID = "KEYID";
		public readonly static string KEY_P1 = "KEYP1";
		public readonly static string KEY_P2 = "KEYP2";
		public readonly static string KEY_P3 = "KEYP3";
		public readonly static string KEY_P4 = "KEYP4";
		public readonly static string KEY_P5 = "KEYP5";
		public readonly static string KEY_P6 = "KEYP6";
		public readonly static string KEY_Report = "KEY_Report";
		public readonly static string KEY_Expense = "KEY_Expense";
		public readonly static string KEY_ParentExpense = "KEY_ParentExpense";
		public readonly static string KEY_ExpenseList = "KEY_ExpenseList";
		public readonly static string KEY_ReceiptList = "KEY_ReceiptList";
		public readonly static string KEY_Receipt = "KEY_Receipt";
		public readonly static string KEY_ApproveMode = "KEY_ApproveMode";
		public readonly static string KEY_ViewMode = "KEY_ViewMode";
		public readonly static string KEY_DuplicateExpenseMode = "KEY_DuplicateExpenseMode";
		public readonly static string KEY_RequestID = "KEY_RequestID";
		public readonly static string KEY_IsReport = "KEY_IsReport";
		public readonly static string KEY_CommentList = "KEY_CommentList";
		public readonly static string KEY_Num = "KEY_Num";
		public readonly static string KEY_NeedUpdateParent = "KEY_NeedUpdateParent";
		public readonly static string KEY_Name = "KEY_Name";
		public readonly static string KEY_SelectedID = "KEY_SelectedID";
		public readonly static string KEY_ForMileage = "KEY_ForMileage";
		public readonly static string KEY_Category = "KEY_Category";
		public readonly static string KEY_Vendor = "KEY_Vendor";
		public readonly static string KEY_GLCode = "KEY_GLCode";
		public readonly static string KEY_Project = "KEY_Project";
		public readonly static string KEY_Currency = "KEY_Currency";
		public readonly static string KEY_TaxList = "KEY_TaxList";
		public readonly static string KEY_TaxRegionList = "KEY_TaxRegionList";
		public readonly static string KEY_RegionList = "KEY_RegionList";
		public readonly static string KEY_Validated = "KEY_Validated";
		public readonly static string KEY_ParentID = "KEY_ParentID";
		public readonly static string KEY_BillableSource = "KEY_BillableSource";
		public readonly static string KEY_IsCashAdvanceReturn = "KEY_IsCashAdvanceReturn";
		public readonly static string KEY_IsTrashMode = "KEY_IsTrashMode";
		public readonly static string KEY_OpType = "KEY_OpType";
		public readonly static string KEY_ExculdedList = "KEY_ExculdedList";
		public readonly static string KEY_WalletUserID = "KEY_WalletUserID";
		public readonly static string KEY_UserAuthoringList = "KEY_UserAuthoringList";
		public readonly static string KEY_ReceiptDeletedList = "KEY_ReceiptDeletedList";
		public readonly static string KEY_ExculdedID = "KEY_ExculdedID";
		public readonly static string KEY_User = "KEY_User";
		public readonly static string KEY_UserID = "KEY_UserID";
		public readonly static string KEY_Action = "KEY_Action";
		public readonly static string KEY_UpdateToExpense = "KEY_UpdateToExpense";
		public readonly static string KEY_ExpenseID = "KEY_ExpenseID";
		public readonly static string KEY_VerifyType = "KEY_VerifyType";
		public readonly static string KEY_SourceID = "KEY_SourceID";
		public readonly static string KEY_ReadOnly = "KEY_ReadOnly";
		public readonly static string KEY_Travel = "KEY_Travel";
		public readonly static string KEY_Trip = "KEY_Trip";
		public readonly static string KEY_Location = "KEY_Location";
		public readonly static string KEY_SearchHistory = "KEY_SearchHistory";
		public readonly static string KEY_RouteFile = "KEY_RouteFile";
		public readonly static string KEY_ReturnWithoutSaving = "KEY_ReturnWithoutSaving";
		public readonly static string KEY_DefaultReportID = "KEY_DefaultReportID";
		public readonly static string KEY_AccessToken = "KEY_AccessToken";
		public readonly static string KEY_URL = "KEY_URL";
		public readonly static string KEY_LinkNow = "KEY_LinkNow";
		public readonly static string KEY_PlaidID = "KEY_PlaidID";
		public readonly static string KEY_InstitutionName = "KEY_InstitutionName";
		public readonly static string KEY_AccountName = "KEY_AccountName";
		public readonly static string KEY_SwitchLockedOverride = "KEY_SwitchLockedOverride";
		public readonly static string KEY_AttendeeList = "KEY_AttendeeList";
		public readonly static string KEY_SSO = "KEY_SSO";

		/// <summary>
		/// Request codes passed to StartActivityForResult. This class itself only handles
		/// REQUEST_EditReportPage_Common (17) in OnActivityResult; base.OnActivityResult still
		/// receives the other codes.
		/// </summary>
		public readonly static int REQUEST_EditReportPage = 1;
		public readonly static int REQUEST_ReportDetailPage = 2;
		public readonly static int REQUEST_ViewExpensePage = 3;
		public readonly static int REQUEST_CommentPage = 4;
		public readonly static int REQUEST_EditExpensePage = 5;
		public readonly static int REQUEST_SelectReportPage = 6;
		public readonly static int REQUEST_SelectCategoryPage = 7;
		public readonly static int REQUEST_SelectVendorPage = 8;
		public readonly static int REQUEST_SelectGLSegmentPage = 9;
		public readonly static int REQUEST_SelectGLCodePage = 10;
		public readonly static int REQUEST_SelectProjectPage = 11;
		public readonly static int REQUEST_SelectCurrencyPage = 12;
		public readonly static int REQUEST_SelectTaxesPage = 13;
		public readonly static int REQUEST_EditSplitPage = 14;
		public readonly static int REQUEST_SelectBillableSourcePage = 15;
		public readonly static int REQUEST_EditCashAdvancePage = 16;
		public readonly static int REQUEST_EditReportPage_Common = 17;
		public readonly static int REQUEST_ReceiptWalletPage = 18;
		public readonly static int REQUEST_ReceiptDetailPage = 19;
		public readonly static int REQUEST_SelectAuthoringUserPage = 20;
		public readonly static int REQUEST_SelectAuthoringUserPage2 = 21;
		public readonly static int REQUEST_CameraPage = 22;
		public readonly static int REQUEST_VerifyMatchPage = 23;
		public readonly static int REQUEST_TravelDetailPage = 24;
		public readonly static int REQUEST_MyTransactionPage = 25;
		public readonly static int REQUEST_DrivePage = 26;
		public readonly static int REQUEST_EditDrivePage = 27;
		public readonly static int REQUEST_DrivePersonalPage = 28;
		public readonly static int REQUEST_EditDriveSearchPage = 29;
		public readonly static int REQUEST_Camera_Permission = 30;
		public readonly static int REQUEST_CopySplitPage = 31;
		public readonly static int REQUEST_PlaidLinkPage = 32;
		public readonly static int REQUEST_SsoPage = 33;
		public readonly static int REQUEST_LinkBankPage = 33;
		public readonly static int REQUEST_IntroPlaidPage = 34;
		public readonly static int REQUEST_EditPlaidTemplatePage = 35;
		public readonly static int REQUEST_EditBillingPage = 36;
		public readonly static int REQUEST_DuplicateExpensePage = 37;
		public readonly static int REQUEST_GoogleAutoCompletePage = 38;
		public readonly static int REQUEST_AttendeePage = 39;
		public readonly static int REQUEST_AttendeeSearchPage = 40;
		public readonly static int REQUEST_AttendeeEditPage = 41;

		/// <summary>
		/// Pixel sizes for common dp values. They are computed once, by ConvertDpToPixel, when the
		/// class's static fields are initialized.
		/// </summary>
		public static int Dp1 = SharedCode.Tools.ConvertDpToPixel(1);
		public static int Dp2 = SharedCode.Tools.ConvertDpToPixel(2);
		public static int Dp4 = SharedCode.Tools.ConvertDpToPixel(4);
		public static int Dp6 = SharedCode.Tools.ConvertDpToPixel(6);
		public static int Dp8 = SharedCode.Tools.ConvertDpToPixel(8);
		public static int Dp10 = SharedCode.Tools.ConvertDpToPixel(10);
		public static int Dp15 = SharedCode.Tools.ConvertDpToPixel(15);
		public static int Dp20 = SharedCode.Tools.ConvertDpToPixel(20);
		public static int Dp22 = SharedCode.Tools.ConvertDpToPixel(22);
		public static int Dp24 = SharedCode.Tools.ConvertDpToPixel(24);
		public static int Dp25 = SharedCode.Tools.ConvertDpToPixel(25);
		public static int Dp28 = SharedCode.Tools.ConvertDpToPixel(28);
		public static int Dp30 = SharedCode.Tools.ConvertDpToPixel(30);
		public static int Dp34 = SharedCode.Tools.ConvertDpToPixel(34);
		public static int Dp40 = SharedCode.Tools.ConvertDpToPixel(40);
		public static int Dp50 = SharedCode.Tools.ConvertDpToPixel(50);
		public static int Dp80 = SharedCode.Tools.ConvertDpToPixel(80);

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			rootLayout = new RelativeLayout(this);
			rootLayout.Id = View.GenerateViewId();
			rootLayout.SetBackgroundColor(SharedCode.Colour.C_FAFAFA.AndroidColor);

			SetContentView(rootLayout, new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent,
																ViewGroup.LayoutParams.MatchParent));

			// The banner is rebuilt on each OnCreate while the session is impersonating. Any
			// earlier banner is removed first, so at most one stays in the layout.
			if (Session.ImpersonateMode)
			{
				if (impersonateView != null)
				{
					rootLayout.RemoveView(impersonateView);
				}
				impersonateView = new ImpersonateView(this);
				impersonateView.Id = View.GenerateViewId();
				var lp = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
				lp.AddRule(LayoutRules.AlignParentBottom);
				lp.AddRule(LayoutRules.AlignParentStart);
				// Pinned to the bottom start corner and lifted by 80 dp.
				lp.SetMargins(0, 0, 0, Dp80);
				impersonateView.LayoutParameters = lp;
				rootLayout.AddView(impersonateView);
			}
		}

		/// <summary>
		/// Creates the loading indicator on first call and returns that same instance on every
		/// later call.
		/// </summary>
		public SharedCode.Loading GetLoading()
        {
			if (loading == null)
            {
				loading = new SharedCode.Loading(this);
			}
			return loading;
		}

		public bool needUpdateParent = false;

		/// <summary>
		/// When reportId is above 0, the callback runs at once with it. When reportId is null or 0
		/// or below, recent reports for userId are fetched and shown as a popup. The popup offers
		/// one action per report, an action that opens EditReportPage to create a new report, and a
		/// final action that passes 0. For example, with reportId null and two recent reports, the
		/// popup holds four actions.
		/// </summary>
		public async void SelectReport(long? reportId, long userId, string msg, Action<long> callback)
		{
			if (reportId.HasValue && reportId > 0)
			{
				callback.Invoke(reportId.Value);
			}
			else
			{
				var c = new SharedCode.Controller.ReportController();
				var reports = await c.GetRecentReport(userId, false, new Loading(this));
				var list = new List<SharedCode.PopupAction>();
				if (reports != null && reports.Count > 0)
				{
					foreach (var report in reports)
					{
						// Each action carries the report's ID and passes it on to the caller's
						// callback when chosen.
						list.Add(SharedCode.Popup.AlertAction(report.ReportTitle2, report.ID, (selectedReportId) =>
						{
							callback.Invoke(selectedReportId);
						}));
					}
				}
				var act = SharedCode.Popup.AlertAction(U.P01256, () =>
				{
					// Saves the callback in a field because the new report's ID only arrives
					// later, in OnActivityResult. A later SelectReport that takes this path
					// replaces the saved callback.
					callbackSelectReport = callback;
					Android.Content.Intent intent = new Android.Content.Intent(this, typeof(ObviLin.Droid.Activities.EditReportPage));
					StartActivityForResult(intent, REQUEST_EditReportPage_Common);
				});
				list.Add(act);
				var ret = SharedCode.Popup.AlertAction(U.P16502, () =>
				{
					// Passes 0, a value the first branch never passes, because that branch
					// requires an ID above 0.
					callback.Invoke(0);
				});
				SharedCode.Popup.Action(msg, list.ToArray(), ret);
			}
		}

		/// <summary>
		/// Set only by the create-report action. It stays null if that action was never chosen.
		/// </summary>
		System.Action<long> callbackSelectReport;

        /// <summary>
        /// Handles only the report-creation result. It requires Result.Ok and non-null data, and
        /// reads KEY_ID with a default of 0. base.OnActivityResult runs for every request code.
        /// </summary>
        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
			if (requestCode == REQUEST_EditReportPage_Common)
            {
				if (resultCode == Result.Ok && data != null)
                {
					long id = data.GetLongExtra(KEY_ID, 0);
					// If no callback was saved, the result is dropped.
					callbackSelectReport?.Invoke(id);
				}
			}
			base.OnActivityResult(requestCode, resultCode, data);
		}
    }

	/// <summary>
	/// Adapter registered for the multiple-permissions request. It turns the returned Java map of
	/// permission name to granted flag into a Dictionary and passes it to the page's
	/// OnRequestPermissionsResult2.
	/// </summary>
	class PermissionResultCallback : Java.Lang.Object, AndroidX.Activity.Result.IActivityResultCallback
	{
		readonly CommonFragmentActivity page;
		public PermissionResultCallback(CommonFragmentActivity page)
		{
			this.page = page;
		}
		public void OnActivityResult(Java.Lang.Object p0)
		{
			var dict = new Dictionary<string, bool>();
			// Any result that is not one of these map types leaves the dictionary empty, and the
			// page still receives that empty dictionary.
			if (p0 is Java.Util.AbstractMap)
			{
				var result = p0 as Java.Util.AbstractMap;
				foreach (string key in result.KeySet())
				{
					// Keys come from a map's key set and are distinct, so Add does not meet
					// duplicates.
					dict.Add(key, (bool)result.Get(key));
				}
			}
			else if (p0 is Java.Util.HashMap)
			{
				var result = p0 as Java.Util.HashMap;
				foreach (string key in result.KeySet())
				{
					dict.Add(key, (bool)result.Get(key));
				}
			}
			page.OnRequestPermissionsResult2(dict);
		}
	}

	/// <summary>
	/// Fragment base for pages. Subclasses launch intents with StartActivityForResult2 and
	/// permission requests with RequestPermissions2. They receive the outcomes in OnActivityResult2
	/// and OnRequestPermissionsResult2, which do nothing unless overridden.
	/// </summary>
	class CommonFragmentActivity : AndroidX.Fragment.App.DialogFragment, AndroidX.Activity.Result.IActivityResultCallback
	{
		public RelativeLayout rootLayout;
		public static readonly int REQUEST_PERMISSION = 1000;
		/// <summary>
		/// Holds the code from the most recent StartActivityForResult2 call. A single launcher
		/// serves every request, so each result is reported with whatever code was stored last.
		/// </summary>
		public int RequestCode;
		public AndroidX.Activity.Result.ActivityResultLauncher PermissionLauncher;
		public AndroidX.Activity.Result.ActivityResultLauncher IntentLauncher;

        public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			rootLayout = new RelativeLayout(Context);
			rootLayout.Id = View.GenerateViewId();
			var lp = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
			rootLayout.LayoutParameters = lp;
			rootLayout.SetBackgroundColor(SharedCode.Colour.C_FAFAFA.AndroidColor);
			// The launchers are registered in OnCreate, before the fragment starts, as AndroidX
			// requires for RegisterForActivityResult. Permission results go to
			// PermissionResultCallback, and intent results go to this fragment's own
			// OnActivityResult.
			PermissionLauncher = RegisterForActivityResult(
				new AndroidX.Activity.Result.Contract.ActivityResultContracts.RequestMultiplePermissions(), new PermissionResultCallback(this));
			IntentLauncher = RegisterForActivityResult(
				new AndroidX.Activity.Result.Contract.ActivityResultContracts.StartActivityForResult(), this);
		}

		/// <summary>
		/// rootLayout has no parent at this point, so RootView is rootLayout itself. That view is
		/// also recorded as MainApplication.CurrentView.
		/// </summary>
		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			MainApplication.CurrentView = rootLayout.RootView;
			return rootLayout.RootView;
		}

		TextView NoDataTextView = null;
		View NoDataView = null;

		/// <summary>
		/// The first call creates a centred label with the given text. Later calls only make that
		/// label visible again and keep the first text: ShowNoData(a) followed by ShowNoData(b)
		/// still shows a.
		/// </summary>
		public void ShowNoData(int text)
		{
			if (NoDataTextView == null)
			{
				NoDataTextView = new TextView(Context);
				NoDataTextView.Id = View.GenerateViewId();
				var lp2 = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
				lp2.AddRule(LayoutRules.CenterInParent);
				NoDataTextView.LayoutParameters = lp2;
				NoDataTextView.SetText(text);
				NoDataTextView.SetTextColor(SharedCode.Colour.C_585D66.AndroidColor);
				NoDataTextView.TextAlignment = TextAlignment.Center;
				var padding = SharedCode.Tools.ConvertDpToPixel(10);
				NoDataTextView.SetPadding(padding, 0, padding, 0);
				NoDataTextView.SetTextSize(Android.Util.ComplexUnitType.Dip, 16);
				// Inserted at index 1, so rootLayout must already hold at least one child, or
				// AddView throws.
				rootLayout.AddView(NoDataTextView, 1);
			}
			else
			{
				NoDataTextView.Visibility = ViewStates.Visible;
			}
		}

		/// <summary>
		/// Replaces any earlier custom no-data view, so only the latest one is in the layout. Like
		/// the text variant, it is inserted at index 1.
		/// </summary>
		public void ShowNoData(View view)
        {
			if (NoDataView != null)
			{
				rootLayout.RemoveView(NoDataView);
			}
			NoDataView = view;
			rootLayout.AddView(NoDataView, 1);
			NoDataView.Visibility = ViewStates.Visible;
		}

		/// <summary>
		/// Hides both kinds of no-data view without removing them, so a later ShowNoData(int) can
		/// show the text label again.
		/// </summary>
		public void HideNoData()
		{
			if (NoDataTextView != null)
			{
				NoDataTextView.Visibility = ViewStates.Gone;
			}
			if (NoDataView != null)
			{
				NoDataView.Visibility = ViewStates.Gone;
			}
		}

		public virtual void OnRequestPermissionsResult2(Dictionary<string, bool> result)
        {
		}

        public virtual void OnActivityResult2(int requestCode, int resultCode, Intent data)
        {
		}

		/// <summary>
		/// Unpacks the ActivityResult and passes the stored RequestCode along with the result code
		/// and data.
		/// </summary>
		public void OnActivityResult(Java.Lang.Object p0)
		{
			var result = p0 as AndroidX.Activity.Result.ActivityResult;
			int resultCode = result.ResultCode;
			Intent intent = result.Data;
			OnActivityResult2(RequestCode, resultCode, intent);
		}

		public void StartActivityForResult2(Intent intent, int requestCode)
		{
			RequestCode = requestCode;
			IntentLauncher.Launch(intent);
		}

		/// <summary>
		/// The requestCode argument is not used. The outcome reaches OnRequestPermissionsResult2
		/// only as a permission-to-granted map.
		/// </summary>
		public void RequestPermissions2(string[] permissions, int requestCode)
        {
			PermissionLauncher.Launch(permissions);
		}
    }
}
