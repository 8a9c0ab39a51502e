using System;
using Android.Content;
using Android.Gms.Vision;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace ObviLin.Droid.Controls
{
	/// <summary>
	/// Hosts the SurfaceView that a Vision CameraSource draws its preview on, with the graphic
	/// overlay above it. The camera starts once both Start was called and the surface exists.
	/// </summary>
	public class CameraSourcePreview : FrameLayout
	{
		readonly SurfaceView surfaceView;
		bool startRequested;
		bool surfaceAvailable;
		CameraSource cameraSource;
		GraphicOverlay overlay;

		public CameraSourcePreview(Context context) : base(context)
		{
			surfaceView = new SurfaceView(context);
			surfaceView.Holder.AddCallback(new SurfaceCallback(this));
			AddView(surfaceView);
		}

		public void Start(CameraSource cameraSource, GraphicOverlay overlay)
		{
			if (cameraSource == null)
				Stop();

			this.cameraSource = cameraSource;
			this.overlay = overlay;
			if (cameraSource != null)
			{
				startRequested = true;
				StartIfReady();
			}
		}

		public void Stop()
		{
			cameraSource?.Stop();
		}

		void StartIfReady()
		{
			if (!startRequested || !surfaceAvailable)
				return;

			cameraSource.Start(surfaceView.Holder);
			if (overlay != null)
			{
				// The screen is portrait, so the preview's long side is its height.
				var size = cameraSource.PreviewSize;
				overlay.SetCameraInfo(Math.Min(size.Width, size.Height), Math.Max(size.Width, size.Height), cameraSource.CameraFacing);
				overlay.Clear();
			}
			startRequested = false;
		}

		class SurfaceCallback : Java.Lang.Object, ISurfaceHolderCallback
		{
			readonly CameraSourcePreview preview;

			public SurfaceCallback(CameraSourcePreview preview)
			{
				this.preview = preview;
			}

			public void SurfaceCreated(ISurfaceHolder holder)
			{
				preview.surfaceAvailable = true;
				try
				{
					preview.StartIfReady();
				}
				catch (Exception e)
				{
					Log.Error("CameraSourcePreview", "Could not start camera source.", e);
				}
			}

			public void SurfaceChanged(ISurfaceHolder holder, Android.Graphics.Format format, int width, int height)
			{
			}

			public void SurfaceDestroyed(ISurfaceHolder holder)
			{
				preview.surfaceAvailable = false;
			}
		}
	}
}
