/*
 * Captures a receipt image for CameraPage and uploads it. The image comes either from the camera
 * app, which writes to a temporary file, or from a gallery pick read through the content resolver,
 * and both paths meet in Upload. Upload compresses the bitmap against Session.CameraSetting,
 * writes it to a temporary file, shows it as the preview, disables the capture and gallery
 * buttons, and hands the file to WalletController. Success finishes the page with the file id, and
 * failure re-enables the buttons. Three result launchers are registered up front: one for the
 * camera permission, one for capture (answered by this fragment), and one for gallery picks
 * (answered by a helper callback).
 */
using System;
using System.IO;
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Provider;
using Android.Views;
using Android.Widget;
using AndroidX.Activity.Result;
using AndroidX.Activity.Result.Contract;
using AndroidX.Core.Content;
using SharedCode;
using SharedCode.Controller;

namespace ObviLin.Droid.Activities
{
	/// <summary>
	/// The capture screen of CameraPage: takes a receipt photo with the camera app or picks an
	/// image from the gallery, scales and compresses it to the receipt quality setting, uploads it
	/// (to the wallet, or bound to the page's expense) and returns the new file id through
	/// CameraPage.Finish.
	/// </summary>
	class CameraFragment : AndroidX.Fragment.App.Fragment, IActivityResultCallback
	{
		const string FileProviderAuthority = "com.dalbelia.obvilin2.fileprovider";

		CameraPage page;
		RelativeLayout rootLayout;
		ImageView imgPreview;
		ImageView btnCapture;
		ImageView btnGallery;
		ActivityResultLauncher permissionLauncher;
		ActivityResultLauncher capturePictureLauncher;
		ActivityResultLauncher selectPictureLauncher;
		/// <summary>
		/// The file the camera app writes the photo to.
		/// </summary>
		string capturePath;

		public static CameraFragment NewInstance(CameraPage page)
		{
			return new CameraFragment { page = page };
		}

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			// Launchers must be registered before the fragment is started, so all three are
			// created here rather than on a button press. The capture launcher reports back to
			// this fragment's OnActivityResult.
			permissionLauncher = RegisterForActivityResult(new ActivityResultContracts.RequestPermission(), new CameraFragmentPermissionResultCallback());
			capturePictureLauncher = RegisterForActivityResult(new ActivityResultContracts.StartActivityForResult(), this);
			selectPictureLauncher = RegisterForActivityResult(new ActivityResultContracts.StartActivityForResult(), new CameraFragmentSelectPictureResultCallback(this));
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			var context = Context;
			int dp20 = Tools.ConvertDpToPixel(20);
			int dp40 = Tools.ConvertDpToPixel(40);
			int dp70 = Tools.ConvertDpToPixel(70);

			rootLayout = new RelativeLayout(context);
			rootLayout.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
			rootLayout.SetBackgroundColor(Color.Black);

			imgPreview = new ImageView(context);
			imgPreview.LayoutParameters = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
			imgPreview.SetScaleType(ImageView.ScaleType.FitCenter);
			rootLayout.AddView(imgPreview);

			var btnClose = new ImageView(context);
			btnClose.SetImageResource(Resource.Drawable.ic_close);
			btnClose.ContentDescription = Lang.Text(Resource.String.alert_close);
			var closeParams = new RelativeLayout.LayoutParams(dp40, dp40);
			closeParams.AddRule(LayoutRules.AlignParentTop);
			closeParams.AddRule(LayoutRules.AlignParentStart);
			closeParams.SetMargins(dp20, dp20, 0, 0);
			btnClose.LayoutParameters = closeParams;
			// Calls the activity's parameterless Finish, so no result is set and the caller sees
			// the page as cancelled.
			btnClose.Click += (s, e) => page.Finish();
			rootLayout.AddView(btnClose);

			btnCapture = new ImageView(context);
			btnCapture.SetImageResource(Resource.Drawable.btn_camera);
			btnCapture.ContentDescription = Lang.Text("camera_take_photo");
			var captureParams = new RelativeLayout.LayoutParams(dp70, dp70);
			captureParams.AddRule(LayoutRules.AlignParentBottom);
			captureParams.AddRule(LayoutRules.CenterHorizontal);
			captureParams.SetMargins(0, 0, 0, dp40);
			btnCapture.LayoutParameters = captureParams;
			btnCapture.Click += (s, e) => TakePicture();
			rootLayout.AddView(btnCapture);

			btnGallery = new ImageView(context);
			btnGallery.SetImageResource(Resource.Drawable.image);
			btnGallery.ContentDescription = Lang.Text("camera_gallery");
			var galleryParams = new RelativeLayout.LayoutParams(dp40, dp40);
			galleryParams.AddRule(LayoutRules.AlignParentBottom);
			galleryParams.AddRule(LayoutRules.AlignParentStart);
			// The bottom margin lifts the 40dp button by half the size difference so its centre
			// lines up with the 70dp capture button: with both bottoms 40dp up, the capture centre
			// is at 40+35=75dp and the gallery centre at 40+15+20=75dp.
			galleryParams.SetMargins(dp40, 0, 0, dp40 + (dp70 - dp40) / 2);
			btnGallery.LayoutParameters = galleryParams;
			btnGallery.Click += (s, e) =>
			{
				// The chosen URI arrives in CameraFragmentSelectPictureResultCallback, which
				// passes it to SelectPicture.
				var intent = new Intent(Intent.ActionGetContent);
				intent.SetType("image/*");
				selectPictureLauncher.Launch(intent);
			};
			rootLayout.AddView(btnGallery);

			return rootLayout;
		}

		public override void OnViewCreated(View view, Bundle savedInstanceState)
		{
			base.OnViewCreated(view, savedInstanceState);
			// Asks for the camera permission as soon as the screen appears; a denial is handled by
			// CameraFragmentPermissionResultCallback.
			if (!HasCameraPermission())
				permissionLauncher.Launch(Manifest.Permission.Camera);
		}

		bool HasCameraPermission()
		{
			return ContextCompat.CheckSelfPermission(Context, Manifest.Permission.Camera) == Permission.Granted;
		}

		/// <summary>
		/// The camera app writes the full-size photo to a temporary file handed over through the
		/// file provider.
		/// </summary>
		void TakePicture()
		{
			if (!HasCameraPermission())
			{
				permissionLauncher.Launch(Manifest.Permission.Camera);
				return;
			}
			// A new temporary path for each capture; the camera app receives a content URI for it
			// from FileProvider under the authority above instead of the raw path.
			capturePath = SharedCode.Image.GetTempPath();
			var uri = FileProvider.GetUriForFile(Context, FileProviderAuthority, new Java.IO.File(capturePath));
			var intent = new Intent(MediaStore.ActionImageCapture);
			intent.PutExtra(MediaStore.ExtraOutput, uri);
			capturePictureLauncher.Launch(intent);
		}

		/// <summary>
		/// Answer of the camera app. A camera app that returns the photo as a URI instead of
		/// writing the file is read like a gallery pick.
		/// </summary>
		public void OnActivityResult(Java.Lang.Object p0)
		{
			// Only Result.Ok is handled; a cancelled capture leaves the buttons and preview as
			// they were.
			var result = (ActivityResult)p0;
			if (result.ResultCode != (int)Result.Ok)
				return;

			// A missing or zero-length file means the camera app did not write to capturePath. The
			// bitmap is decoded into memory first, so the temporary file can be deleted before
			// uploading.
			if (File.Exists(capturePath) && new FileInfo(capturePath).Length > 0)
			{
				var bitmap = BitmapFactory.DecodeFile(capturePath);
				File.Delete(capturePath);
				Upload(bitmap);
			}
			else if (result.Data?.Data != null)
			{
				SelectPicture(result.Data.Data);
			}
		}

		public void SelectPicture(Android.Net.Uri data)
		{
			try
			{
				// DecodeStream returns null for data that is not a decodable image, and Upload
				// ignores that. Errors opening or reading the URI are shown through Popup.Error.
				using (var stream = Context.ContentResolver.OpenInputStream(data))
				{
					Upload(BitmapFactory.DecodeStream(stream));
				}
			}
			catch (Exception ex)
			{
				Popup.Error(ex);
			}
		}

		/// <summary>
		/// Scales the image into the quality setting's size, greys it when the setting says so,
		/// and lowers the JPEG quality until the file fits the setting's byte size.
		/// </summary>
		static byte[] Compress(Bitmap bitmap)
		{
			var setting = Session.CameraSetting;
			// GetMaxSize gives the target width and height from the bitmap's and the setting's
			// dimensions; they are truncated to int for CreateScaledBitmap, with filtering on.
			var size = SharedCode.Image.GetMaxSize(bitmap.Width, bitmap.Height, setting.Width, setting.Height);
			var scaled = Bitmap.CreateScaledBitmap(bitmap, (int)size[0], (int)size[1], true);

			if (setting.Grayscale)
			{
				// Drawing through a saturation-0 color matrix filter copies the scaled image into
				// a new ARGB bitmap with all color removed.
				var gray = Bitmap.CreateBitmap(scaled.Width, scaled.Height, Bitmap.Config.Argb8888);
				var matrix = new ColorMatrix();
				matrix.SetSaturation(0);
				var paint = new Paint();
				paint.SetColorFilter(new ColorMatrixColorFilter(matrix));
				new Canvas(gray).DrawBitmap(scaled, 0, 0, paint);
				scaled = gray;
			}

			// Example: a Quality of 0.8 starts at 80 and retries at 70, 60 … 10 while the JPEG
			// exceeds setting.Size. After the pass at 10, quality reaches 0 and the loop ends, so
			// the last bytes are returned even if still too large. A start at or below 0
			// compresses once.
			int quality = (int)(setting.Quality * 100);
			byte[] bytes;
			do
			{
				using (var stream = new MemoryStream())
				{
					scaled.Compress(Bitmap.CompressFormat.Jpeg, quality, stream);
					bytes = stream.ToArray();
				}
				quality -= 10;
			} while (bytes.Length > setting.Size && quality > 0);
			return bytes;
		}

		/// <summary>
		/// The compressed JPEG is kept in a temporary cache file, which the upload turns into the
		/// receipt's cached images once the server returns the file id.
		/// </summary>
		void Upload(Bitmap bitmap)
		{
			// Null arrives when a file or stream could not be decoded; nothing is uploaded and the
			// buttons stay enabled.
			if (bitmap == null)
				return;

			var bytes = Compress(bitmap);
			var savedImagePath = SharedCode.Image.GetTempPath();
			File.WriteAllBytes(savedImagePath, bytes);
			// The preview is decoded from the written file, so it shows the compressed, possibly
			// greyed image that is uploaded.
			imgPreview.SetImageBitmap(BitmapFactory.DecodeFile(savedImagePath));
			// The buttons stay disabled until the failed callback runs, so no second capture or
			// pick can start while an upload is in flight.
			SetButtonsEnabled(false);

			// Both callbacks are marshalled to the UI thread. Activity is null once the fragment
			// is detached, and then the callback does nothing.
			Action<string> completed = fileId => Activity?.RunOnUiThread(() => page.Finish(fileId));
			Action failed = () => Activity?.RunOnUiThread(() => SetButtonsEnabled(true));
			var walletController = new WalletController();
			// Expense uploads show a LoadingBar and bind the receipt to page.expenseId. Wallet
			// uploads add a LoadingCircle and pass null as the third argument. In both cases the
			// loading view goes to WalletController.
			if (page.uploadToExpense)
			{
				var loading = new LoadingBar(Context);
				rootLayout.AddView(loading);
				loading.Show();
				walletController.UploadReceiptToExpense(savedImagePath, bytes, page.userId, page.expenseId, completed, failed, loading);
			}
			else
			{
				var loading = new LoadingCircle(Context);
				rootLayout.AddView(loading);
				walletController.UploadReceipt(savedImagePath, bytes, null, page.userId, completed, failed, loading);
			}
		}

		void SetButtonsEnabled(bool enabled)
		{
			btnCapture.Enabled = enabled;
			btnGallery.Enabled = enabled;
		}
	}
	
	class CameraFragmentPermissionResultCallback : Java.Lang.Object, AndroidX.Activity.Result.IActivityResultCallback
	{
		public void OnActivityResult(Java.Lang.Object p0)
		{
			// p0 is the boxed Boolean from RequestPermission. On denial, an alert offers one
			// action that opens the system settings and a destructive-styled one that does nothing
			// further.
			if (!(bool)p0)
			{
				SharedCode.Popup.Alert2(SharedCode.Lang.Text(Resource.String.m_434), SharedCode.Popup.AlertAction(SharedCode.Lang.Text(Resource.String.m_253), () =>
				{
					SharedCode.Tools.GoToSystemSettings();
				}), SharedCode.Popup.AlertAction(SharedCode.Lang.Text(Resource.String.m_142), () =>
				{

				}, null, SharedCode.ActionStyle.Destructive), "", false);
			}
		}
	}
	

	class CameraFragmentSelectPictureResultCallback : Java.Lang.Object, AndroidX.Activity.Result.IActivityResultCallback
	{
		readonly CameraFragment fpage;
		public CameraFragmentSelectPictureResultCallback(CameraFragment fpage)
		{
			this.fpage = fpage;
		}

		public void OnActivityResult(Java.Lang.Object p0)
		{
			AndroidX.Activity.Result.ActivityResult result = (AndroidX.Activity.Result.ActivityResult)p0;
			// A cancelled pick, or a result without data, is ignored.
			if (result.ResultCode == (int)Result.Ok && result.Data != null)
			{
				fpage.SelectPicture(result.Data.Data);
			}
		}
	}
}
