/*
 * ItemTouchHelper callback that turns off drag reordering, since OnMove returns false, and leaves
 * OnSwiped empty for subclasses. It also offers drawing helpers for the area a swiped row
 * uncovers. The six-argument OnChildDraw fills a background from the row edge across the swiped
 * distance dX. It then draws a white-tinted icon, a text label, or an icon with the text under it,
 * on the side the row is moving away from. The nine-argument overload picks the left or right set
 * by the sign of dX.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using SharedCode;

namespace ObviLin.Droid.Controls
{
	class CommonSwipeCallback : ItemTouchHelper.SimpleCallback
	{
		public CommonSwipeCallback(int dragDirs, int swipeDirs) : base(dragDirs, swipeDirs)
		{
		}


		public override bool OnMove(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder, RecyclerView.ViewHolder target)
		{
			// Returning false means a dragged row is never moved to the target position.
			return false;
		}


		public void OnChildDraw(Canvas c, float dX, View itemView, ColorDrawable background, Drawable icon, String text)
		{
			// Branches are chosen by which of icon and text are given; when there is neither,
			// nothing is drawn.
			if (icon != null && String.IsNullOrEmpty(text))
			{
				// The icon side is a third of the row height, clamped between 30 and 46 dp; at 1
				// px per dp, rows 60, 120 and 180 px high give 30, 40 and 46.
				var iconSize = Math.Min(Math.Max(itemView.Height / 3, Tools.ConvertDpToPixel(30)), Tools.ConvertDpToPixel(46));
				var iconTop = itemView.Top + (itemView.Height - iconSize) / 2;
				var iconBottom = iconTop + iconSize;
				var iconMargin = Tools.ConvertDpToPixel(16);

				// A positive dX is a swipe to the right, so the background grows from the left
				// edge by dX pixels.
				if (dX > 0)
				{
					background.SetBounds(itemView.Left, itemView.Top, itemView.Left + (int)dX, itemView.Bottom);
					var iconLeft = itemView.Left + iconMargin + iconSize;
					var iconRight = itemView.Left + iconMargin;
					// The bounds passed place the icon from Left+margin to Left+margin+iconSize.
					icon.SetBounds(iconRight, iconTop, iconLeft, iconBottom);
				}
				else if (dX < 0)
				{
					background.SetBounds(itemView.Right + (int)dX, itemView.Top, itemView.Right, itemView.Bottom);
					var iconLeft = itemView.Right - iconMargin - iconSize;
					var iconRight = itemView.Right - iconMargin;
					icon.SetBounds(iconLeft, iconTop, iconRight, iconBottom);
				}
				else
					background.SetBounds(0, 0, 0, 0);

				icon.SetTint((int)Color.White);

				background.Draw(c);
				icon.Draw(c);
			}
			else if (icon != null && !String.IsNullOrEmpty(text))
			{
				var iconMargin = Tools.ConvertDpToPixel(16);
				var iconSize = Math.Min(Math.Max(itemView.Height / 3, Tools.ConvertDpToPixel(30)), Tools.ConvertDpToPixel(46));
				// The icon is lifted 12 dp above center to leave room for the label under it.
				var iconTop = itemView.Top + (itemView.Height - iconSize) / 2 - Tools.ConvertDpToPixel(12);
				var iconBottom = iconTop + iconSize;
				var textPaint = new TextPaint()
				{
					AntiAlias = true,
					TextSize = Tools.ConvertDpToPixel(16),
					Color = Color.White
				};
				var textWidth = (int)textPaint.MeasureText(text);
				// The text baseline sits 18 dp below the icon's bottom.
				var textY = iconBottom + Tools.ConvertDpToPixel(18);

				float textX = 0;
				if (dX > 0)
				{
					background.SetBounds(itemView.Left, itemView.Top, itemView.Left + (int)dX, itemView.Bottom);
					var iconLeft = itemView.Left + iconMargin + iconSize;
					var iconRight = itemView.Left + iconMargin;
					icon.SetBounds(iconRight, iconTop, iconLeft, iconBottom);
					textX = itemView.Left + iconMargin;
				}
				else if (dX < 0)
				{
					background.SetBounds(itemView.Right + (int)dX, itemView.Top, itemView.Right, itemView.Bottom);
					var iconLeft = itemView.Right - iconMargin - iconSize;
					var iconRight = itemView.Right - iconMargin;
					icon.SetBounds(iconLeft, iconTop, iconRight, iconBottom);
					// The text is right-aligned so it ends a margin from the right edge; for
					// example, Right 1080, margin 48 and width 100 put it at x 932.
					textX = itemView.Right - (iconMargin + textWidth);
				}
				else
					background.SetBounds(0, 0, 0, 0);

				icon.SetTint((int)Color.White);

				background.Draw(c);
				icon.Draw(c);
				c.DrawText(text, textX, textY, textPaint);
			}
			else if (icon == null && !String.IsNullOrEmpty(text))
			{
				var iconMargin = Tools.ConvertDpToPixel(16);
				// The text size equals the 16 dp margin.
				var textPaint = new TextPaint()
				{
					AntiAlias = true,
					TextSize = iconMargin,
					Color = Color.White
				};
				var textWidth = (int)textPaint.MeasureText(text);
				// Integer division puts the baseline half of 13 dp below the row's middle; with
				// Top 0, Height 60 and 1 px per dp, (60+13)/2 gives 36.
				var textY = itemView.Top + (itemView.Height + Tools.ConvertDpToPixel(13)) / 2;

				float textX = 0;
				if (dX > 0)
				{
					background.SetBounds(itemView.Left, itemView.Top, itemView.Left + (int)dX, itemView.Bottom);
					textX = itemView.Left + iconMargin;
				}
				else if (dX < 0)
				{
					background.SetBounds(itemView.Right + (int)dX, itemView.Top, itemView.Right, itemView.Bottom);
					textX = itemView.Right - (iconMargin + textWidth);
				}
				else
					background.SetBounds(0, 0, 0, 0);

				background.Draw(c);
				c.DrawText(text, textX, textY, textPaint);
			}
		}


		public void OnChildDraw(Canvas c, float dX, View itemView, ColorDrawable leftBackground, Drawable leftIcon, string leftText,
		ColorDrawable rightBackground, Drawable rightIcon, string rightText)
		{
			// dX of zero or less picks the right-hand set; at zero, only an empty background is
			// drawn anyway.
			var background = dX > 0 ? leftBackground : rightBackground;
			var icon = dX > 0 ? leftIcon : rightIcon;
			var text = dX > 0 ? leftText : rightText;
			OnChildDraw(c, dX, itemView, background, icon, text);
		}

		public override void OnSwiped(RecyclerView.ViewHolder viewHolder, int direction)
		{
		}
	}
}
