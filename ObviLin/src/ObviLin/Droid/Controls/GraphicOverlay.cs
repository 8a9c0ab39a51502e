using System.Collections.Generic;
using Android.Content;
using Android.Gms.Vision;
using Android.Graphics;
using Android.Views;

namespace ObviLin.Droid.Controls
{
	/// <summary>
	/// Transparent view over the camera preview that draws its graphics (the barcode boxes). The
	/// preview size and facing set by CameraSourcePreview give the scale from preview
	/// coordinates to view coordinates.
	/// </summary>
	public class GraphicOverlay : View
	{
		readonly object graphicsLock = new object();
		readonly List<Graphic> graphics = new List<Graphic>();
		int previewWidth;
		int previewHeight;

		public float WidthScaleFactor { get; private set; } = 1.0f;
		public float HeightScaleFactor { get; private set; } = 1.0f;
		public CameraFacing Facing { get; private set; } = CameraFacing.Back;

		public GraphicOverlay(Context context) : base(context)
		{
		}

		public void Clear()
		{
			lock (graphicsLock)
			{
				graphics.Clear();
			}
			PostInvalidate();
		}

		public void Add(Graphic graphic)
		{
			lock (graphicsLock)
			{
				// The tracker adds its graphic on every update, so it is kept only once.
				if (!graphics.Contains(graphic))
					graphics.Add(graphic);
			}
			PostInvalidate();
		}

		public void Remove(Graphic graphic)
		{
			lock (graphicsLock)
			{
				graphics.Remove(graphic);
			}
			PostInvalidate();
		}

		public void SetCameraInfo(int previewWidth, int previewHeight, CameraFacing facing)
		{
			lock (graphicsLock)
			{
				this.previewWidth = previewWidth;
				this.previewHeight = previewHeight;
				Facing = facing;
			}
			PostInvalidate();
		}

		protected override void OnDraw(Canvas canvas)
		{
			base.OnDraw(canvas);
			lock (graphicsLock)
			{
				if (previewWidth != 0 && previewHeight != 0)
				{
					WidthScaleFactor = (float)Width / previewWidth;
					HeightScaleFactor = (float)Height / previewHeight;
				}
				foreach (var graphic in graphics)
					graphic.Draw(canvas);
			}
		}
	}

	/// <summary>
	/// One item drawn on a GraphicOverlay, in preview coordinates turned into view coordinates by
	/// TranslateX and TranslateY (mirrored for the front camera).
	/// </summary>
	public abstract class Graphic
	{
		readonly GraphicOverlay overlay;

		protected Graphic(GraphicOverlay overlay)
		{
			this.overlay = overlay;
		}

		public abstract void Draw(Canvas canvas);

		public float ScaleX(float horizontal)
		{
			return horizontal * overlay.WidthScaleFactor;
		}

		public float ScaleY(float vertical)
		{
			return vertical * overlay.HeightScaleFactor;
		}

		public float TranslateX(float x)
		{
			return overlay.Facing == CameraFacing.Front ? overlay.Width - ScaleX(x) : ScaleX(x);
		}

		public float TranslateY(float y)
		{
			return ScaleY(y);
		}

		public void PostInvalidate()
		{
			overlay.PostInvalidate();
		}
	}
}
