/*
 * Scans QR codes with the Mobile Vision barcode detector and passes the scanned value to
 * UserController.ImpersonateUser when the button is pressed. The activity owns the camera source:
 * it is built in OnCreate once the camera permission is held, started in OnResume, stopped in
 * OnPause and released in OnDestroy. As the MultiProcessor factory, the activity supplies a
 * GraphicBarcodeTracker for each detected code. A new code stores its raw value and enables the
 * button on the main thread, while updates draw a BarcodeGraphic box on the overlay until the code
 * is lost.
 */
using System;
using Android;
using Android.Content.PM;
using Xamarin.Essentials;
using Java.Util;
using SharedCode;
using Android.Widget;
using Android.Views;
using Android.Content;
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Gms.Common;
using Android.Gms.Vision;
using Android.Gms.Vision.Barcodes;
using Android.Graphics;
using System.Collections.Generic;

using ObviLin.Droid.Common;
using ObviLin.Droid.Controls;
using AndroidX.Core.Content;
using AndroidX.Core.App;

namespace ObviLin.Droid.Activities
{
	[Activity(Theme = "@style/AppTheme.Fullscreen", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize, ScreenOrientation = ScreenOrientation.Portrait)]
	class CameraPageGoogle : CommonActivity, MultiProcessor.IFactory
	{
		public bool uploadToExpense = false;
		public long expenseId = 0;

		CameraSource mCameraSource;
		CameraSourcePreview mPreview;
		GraphicOverlay mGraphicOverlay;
		TextView btnImpersonate;
		/// <summary>
		/// Raw value of the most recently detected code; set on the main thread by the tracker
		/// callback and read by the button's click handler.
		/// </summary>
		string qrValue;

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			uploadToExpense = this.Intent.GetBooleanExtra(KEY_UpdateToExpense, false);
			expenseId = this.Intent.GetLongExtra(KEY_ExpenseID, 0);

			rootLayout.SetBackgroundColor(Color.Black);

			mPreview = new CameraSourcePreview(this);
			var previewParams = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.MatchParent);
			mPreview.LayoutParameters = previewParams;
			rootLayout.AddView(mPreview);

			mGraphicOverlay = new GraphicOverlay(this);
			mGraphicOverlay.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
			mPreview.AddView(mGraphicOverlay);

			btnImpersonate = new TextView(this);
			var txParams = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.WrapContent);
			txParams.AddRule(LayoutRules.AlignParentBottom);
			txParams.AddRule(LayoutRules.CenterHorizontal);
			txParams.SetMargins(Dp30, 0, Dp30, Dp50);
			btnImpersonate.LayoutParameters = txParams;
			btnImpersonate.SetPadding(0, Dp20, 0, Dp20);
			btnImpersonate.SetText(Resource.String.lbl_impersonate);
			btnImpersonate.SetTextSize(Android.Util.ComplexUnitType.Dip, 18);
			btnImpersonate.SetTextColor(Color.White);
			btnImpersonate.TextAlignment = TextAlignment.Center;
			btnImpersonate.Background = PTools.GetRoundCornerBackground(Colour.C_888888.AndroidColor, 4);
			// Disabled and grey until the tracker callback has set qrValue, so the click handler
			// cannot run before a code is read.
			btnImpersonate.Enabled = false;
			rootLayout.AddView(btnImpersonate);

			// Without the permission, only the request is made here; mCameraSource stays null, so
			// StartCameraSource skips the preview.
			if (ContextCompat.CheckSelfPermission(this, Manifest.Permission.Camera) == Permission.Granted)
				CreateCameraSource();
			else
				RequestCameraPermission();

			btnImpersonate.Click += (s, e) =>
			{
				var uCon = new SharedCode.Controller.UserController();
				// Only the scanned value is passed; the other three arguments are null.
				uCon.ImpersonateUser(qrValue, null, null, null);
			};
		}

		protected override void OnResume()
		{
			base.OnResume();
			// OnResume also runs after OnCreate, so this is where the preview first starts; it
			// runs again on each return to the foreground.
			StartCameraSource();
		}

		protected override void OnPause()
		{
			base.OnPause();
			// Only the preview stops here; the camera source is kept for the next OnResume and
			// released in OnDestroy.
			mPreview.Stop();
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			if (mCameraSource != null)
				mCameraSource.Release();
		}

		public void Finish(string fileId)
		{
			Intent data = new Intent();
			data.PutExtra(CommonActivity.KEY_ID, fileId);
			SetResult(Result.Ok, data);
			Finish();
		}

		private void CreateCameraSource()
		{
			Context context = Application.Context;
			var barcodeDetector = new BarcodeDetector.Builder(context).SetBarcodeFormats(Android.Gms.Vision.Barcodes.BarcodeFormat.QrCode).Build();
			// With the activity as factory, every barcode the detector tracks gets its own tracker
			// from Create.
			barcodeDetector.SetProcessor(new MultiProcessor.Builder(this).Build());

			if (!barcodeDetector.IsOperational)
			{
				// Note: The first time that an app using a Vision API is installed on a
				// device, GMS will download a native libraries to the device in order to do detection.
				// Usually this completes before the app is run for the first time.  But if that
				// download has not yet completed, then the above call will not detect any barcodes
				// and/or faces.
				//
				// isOperational() can be used to check if the required native libraries are currently
				// available.  The detectors will automatically become operational once the library
				// downloads complete on device.
				Log.Warn("CameraPageGoogle", "Barcode detector dependencies are not yet available.");
			}

			// These are requests to the camera source: a 640x480 preview at 30 fps from the back
			// camera with autofocus.
			mCameraSource = new CameraSource.Builder(context, barcodeDetector)
				.SetRequestedPreviewSize(640, 480)
				.SetFacing(CameraFacing.Back)
				.SetAutoFocusEnabled(true)
				.SetRequestedFps(30.0f)
				.Build();
		}

		private void StartCameraSource()
		{
			int code = GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(ApplicationContext);
			// When Play services is not usable, its error dialog is shown, but the method still
			// goes on to start the preview.
			if (code != ConnectionResult.Success)
			{
				Dialog dlg = GoogleApiAvailability.Instance.GetErrorDialog(this, code, 9001);
				dlg.Show();
			}

			if (mCameraSource != null)
			{
				try
				{
					mPreview.Start(mCameraSource, mGraphicOverlay);
				}
				catch (System.Exception e)
				{
					// A failed start releases the source and sets it to null, so later OnResume
					// calls skip the preview until the activity is created again.
					Log.Error("CameraPageGoogle", "Unable to start camera source.", e);
					mCameraSource.Release();
					mCameraSource = null;
				}
			}
		}

		//Detect barcode every single frame and process the required data
		public Tracker Create(Java.Lang.Object item)
		{
			// Tracker callbacks arrive off the UI thread, so the view changes are posted to the
			// main thread; once enabled, the button gets a green ripple background.
			return new GraphicBarcodeTracker(mGraphicOverlay, mCameraSource, str =>
			{
				MainThread.BeginInvokeOnMainThread(() =>
				{
					qrValue = str;
					btnImpersonate.Enabled = true;
					btnImpersonate.Background = PTools.GetRippleBackground(Colour.C_3BC658.AndroidColor, Colour.C_AAAAAA.AndroidColor, 4);
				});
			});
		}

		private void RequestCameraPermission()
		{
			// When no rationale is due, the system permission dialog is requested directly. When
			// one is due, an alert offers to open the system settings or do nothing.
			if (!ActivityCompat.ShouldShowRequestPermissionRationale(this, Manifest.Permission.Camera))
			{
				RequestPermissions(new string[] { Manifest.Permission.Camera }, REQUEST_Camera_Permission);
			}
			else
			{
				//request again section
				SharedCode.Popup.Alert2(SharedCode.Lang.Text("m_434"), SharedCode.Popup.AlertAction(SharedCode.Lang.Text("m_253"), () =>
				{
					SharedCode.Tools.GoToSystemSettings();
				}), SharedCode.Popup.AlertAction(SharedCode.Lang.Text("m_142"), () =>
				{

				}, null, SharedCode.ActionStyle.Destructive), "", false);
			}
		}
	}

	class GraphicBarcodeTracker : Tracker
	{
		GraphicOverlay mOverlay;
		BarcodeGraphic mBarcoderaphic;
		CameraSource mCameraSource;
		Action<string> callback;

		bool isProcessing = false;

		public GraphicBarcodeTracker(GraphicOverlay overlay, CameraSource cameraSource = null, Action<string> callback = null)
		{
			mOverlay = overlay;
			mBarcoderaphic = new BarcodeGraphic(overlay);
			mCameraSource = cameraSource;
			this.callback = callback;
		}

		/// <summary>
		/// Fires once for each newly tracked barcode. OnUpdate only moves the box, so a code held
		/// in view does not call the callback again.
		/// </summary>
		public override void OnNewItem(int id, Java.Lang.Object item)
		{
			mBarcoderaphic.SetId(id);
			var result = item as Barcode;
			callback?.Invoke(result.RawValue);
		}

		public override void OnUpdate(Detector.Detections detections, Java.Lang.Object item)
		{
			var barCode = item as Barcode;
			// OnMissing and OnDone remove this graphic again when the code is lost or tracking
			// ends.
			mOverlay.Add(mBarcoderaphic);
			mBarcoderaphic.UpdateBarcode(barCode);
		}

		public override void OnMissing(Detector.Detections detections)
		{
			mOverlay.Remove(mBarcoderaphic);
		}

		public override void OnDone()
		{
			mOverlay.Remove(mBarcoderaphic);
		}
	}

	public class BarcodeGraphic : Graphic
	{
		private static readonly float FACE_POSITION_RADIUS = 10.0f;
		private static readonly float ID_TEXT_SIZE = 40.0f;
		private static readonly float ID_Y_OFFSET = 50.0f;
		private static readonly float ID_X_OFFSET = -50.0f;
		private static readonly float BOX_STROKE_WIDTH = 5.0f;

		private static Color[] COLOR_CHOICES = {
			Color.Blue,
			Color.Cyan,
			Color.Green,
			Color.Magenta,
			Color.Red,
			Color.White,
			Color.Yellow
		};
		/// <summary>
		/// Shared by all instances and advanced before use, so the first graphic is Cyan, the next
		/// Green, and the eighth wraps back to Cyan.
		/// </summary>
		private static int mCurrentColorIndex = 0;

		private Paint mFacePositionPaint;
		private Paint mIdPaint;
		private Paint mBoxPaint;

		/// <summary>
		/// volatile so that Draw reads the barcode most recently stored by UpdateBarcode.
		/// </summary>
		private volatile Barcode mBarcode;
		private int mFaceId;
		private float mFaceHappiness;

		public BarcodeGraphic(GraphicOverlay overlay) : base(overlay)
		{
			mCurrentColorIndex = (mCurrentColorIndex + 1) % COLOR_CHOICES.Length;
			var selectedColor = COLOR_CHOICES[mCurrentColorIndex];

			mFacePositionPaint = new Paint
			{
				Color = selectedColor
			};

			mIdPaint = new Paint
			{
				Color = selectedColor,
				TextSize = ID_TEXT_SIZE
			};

			mBoxPaint = new Paint
			{
				Color = selectedColor
			};
			mBoxPaint.SetStyle(Paint.Style.Stroke);
			mBoxPaint.StrokeWidth = BOX_STROKE_WIDTH;
		}

		public void SetId(int id)
		{
			mFaceId = id;
		}

		public void UpdateBarcode(Barcode barcode)
		{
			mBarcode = barcode;
			PostInvalidate();
		}

		public override void Draw(Canvas canvas)
		{
			// Nothing is drawn until the first UpdateBarcode call.
			if (mBarcode == null)
				return;

			// Draws a bounding box around the barcode.
			var rect = mBarcode.BoundingBox;
			// The corners pass through TranslateX and TranslateY before the stroke-only rectangle
			// is drawn in the graphic's color.
			float left = TranslateX(rect.Left);
			float top = TranslateY(rect.Top);
			float right = TranslateX(rect.Right);
			float bottom = TranslateY(rect.Bottom);
			canvas.DrawRect(left, top, right, bottom, mBoxPaint);
		}
	}
}
