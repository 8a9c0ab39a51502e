/*
 * Shows a loaded bitmap that can be zoomed and panned with double taps, one-finger drags and
 * two-finger pinches, inside a parent view that hosts a swipeable pager. When Glide delivers the
 * image, OnResourceReady fixes minScale, maxScale and the centred resting offsets; before that
 * every scale is zero, so double taps change nothing. The double-tap handler, OnTouchEvent and
 * OnAnimationEnd share zoomScale and TouchEventEnabled, which decide whether drags move the image.
 * Whenever the image is zoomed, the pager's UserInputEnabled is switched off so that swipes pan
 * the picture, and it is switched back on once the image returns to minScale.
 */
using System;
using Android.Widget;
using Android.Content;
using Android.Views;
using Android.Runtime;
using Bumptech.Glide.Request;
using Bumptech.Glide.Load.Engine;
using Bumptech.Glide.Request.Target;
using Android.OS;
using Android.Graphics.Drawables;
using Android.Animation;
using Android.Graphics;
using Android.Views.Animations;
using Android.Database;
using Bumptech.Glide.Load;
using Bumptech.Glide.Request.Transition;

namespace ObviLin.Droid.Activities
{
    internal class DoubleTappingImageView : ImageView, Animator.IAnimatorListener,  IRequestListener
    {
        /// <summary>
        /// Fit-to-parent scale, set once in OnResourceReady; zero until then, and that zero also
        /// marks the image as not yet measured.
        /// </summary>
        public float minScale;
        /// <summary>
        /// Always twice minScale, so a double tap or pinch can at most double the fitted size.
        /// </summary>
        public float maxScale;
        /// <summary>
        /// Scale the view rests at between gestures; pinches start from it and it is clamped to
        /// [minScale, maxScale] on release.
        /// </summary>
        public float zoomScale;
        int imgWidth;
        int imgHeight;
        int parentWidth;
        int parentHeight;
        View parentView;
        readonly GestureDetector gestureDetector;
        /// <summary>
        /// x0/y0 are the last seen position of the first pointer, x1/y1 the second pointer, d0 the
        /// pointer spacing when the second finger went down, d1 the current spacing, and xx/yy the
        /// centred X/Y used when the zoomed image is narrower or shorter than the parent.
        /// </summary>
        float x0, y0, x1, y1, d0, d1, xx, yy;
        /// <summary>
        /// Pointer ids captured on Down and PointerDown; p1 set to 0 means no pinch is active.
        /// </summary>
        int p0, p1;
        /// <summary>
        /// Working scale for the current gesture; it multiplies drag deltas and becomes the
        /// candidate zoomScale on release.
        /// </summary>
        float scale;
        public DoubleTappingImageView(Context context, View parent) : base(context)
        {
            this.parentView = parent;
            gestureDetector = new GestureDetector(context, new GestureDetector.SimpleOnGestureListener());
            // A double tap toggles between the two limits: anything above minScale zooms out,
            // otherwise it zooms in to maxScale.
            gestureDetector.DoubleTap += (s, e) =>
            {
                if (zoomScale > minScale)
                {
                    zoomScale = minScale;
                    // Centres the unscaled view in the parent, e.g. parent 1080 wide, view 800
                    // wide gives left 140.
                    var left = (parentWidth - Width) / 2;
                    var top = (parentHeight - Height) / 2;
                    Animate().ScaleY(zoomScale).ScaleX(zoomScale).X(left).Y(top).SetDuration(200).Start();
                    ((ReceiptDetailPage)MainApplication.CurrenyActivity).pager.UserInputEnabled = true;
                    // Panning stays off until a pinch or a finished zoom-in animation turns it
                    // back on.
                    TouchEventEnabled = false;
                }
                else if (zoomScale < maxScale)
                {
                    var cx = Width / 2;
                    var cy = Height / 2;
                    var px = e.Event.GetX();
                    var py = e.Event.GetY();
                    // The offset moves the tapped point towards the centre, magnified by the
                    // target scale; e.g. Width 800 (cx 400), tap at px 100, maxScale 2 gives dx =
                    // 600.
                    var dx = (cx - e.Event.GetX()) * maxScale;
                    var dy = (cy - e.Event.GetY()) * maxScale;
                    // An image narrower than the parent is not shifted horizontally.
                    if(imgWidth < parent.Width)
                    {
                        dx = 0;
                    }
                    else if(px < cx * zoomScale && (GetX() + cx + dx - cx * maxScale) > 0)
                    {
                        // Chosen so the scaled left edge, GetX()+cx+dx-cx*maxScale, lands exactly
                        // at 0 instead of leaving a gap.
                        dx = cx * maxScale - GetX() - cx;
                    }
                    else if(px > cx * zoomScale && (GetX() + cx + dx + cx * maxScale) < parent.Width)
                    {
                        dx = -(cx * maxScale - GetX() - cx);
                    }
                    // Same rules vertically, using heights and cy.
                    if (imgHeight < parent.Height)
                    {
                        dy = 0;
                    }
                    else if(py < cy * zoomScale && (GetY() + cy + dy - cy * maxScale) > 0)
                    {
                        dy = cy * maxScale - GetY() - cy;
                    }
                    else if (py > cy * zoomScale && (GetY() + cy + dy + cy * maxScale) < parent.Height)
                    {
                        dy = -(cy * maxScale - GetY() - cy);
                    }
                    zoomScale = maxScale;
                    // The listener is this view, so OnAnimationEnd enables panning once the
                    // zoom-in finishes.
                    Animate().XBy(dx).YBy(dy).ScaleY(zoomScale).ScaleX(zoomScale).SetDuration(200).SetListener(this).Start();
                    ((ReceiptDetailPage)MainApplication.CurrenyActivity).pager.UserInputEnabled = false;
                }
            };
        }


        public bool TouchEventEnabled { get; set; }

        /// <summary>
        /// Returns true for every event, so this view keeps the whole gesture stream once it has
        /// received a Down.
        /// </summary>
        public override bool OnTouchEvent(MotionEvent e)
        {
            // Fed first on every event so that double taps are detected alongside the drag and
            // pinch handling below.
            gestureDetector.OnTouchEvent(e);
            // Masking strips the pointer-index bits, so PointerDown and PointerUp match regardless
            // of which finger caused them.
            var ev = e.Action & MotionEventActions.Mask;
            Console.WriteLine(string.Format("image - {0} - {1}", ev, TouchEventEnabled));
            switch (ev)
            {
                case MotionEventActions.Down:
                    x0 = e.GetX();
                    y0 = e.GetY();
                    p0 = e.GetPointerId(0);
                    scale = zoomScale;
                    break;
                // The second finger's distance from the first becomes the pinch baseline d0, and
                // the pager is blocked so the pinch is not taken as a swipe.
                case MotionEventActions.PointerDown:
                    p1 = e.GetPointerId(1);
                    x1 = e.GetX(p1);
                    y1 = e.GetY(p1);
                    d0 = (float)Math.Sqrt((x1 - x0) * (x1 - x0) + (y1 - y0) * (y1 - y0));
                    scale = zoomScale;
                    ((ReceiptDetailPage)MainApplication.CurrenyActivity).pager.UserInputEnabled = false;
                    TouchEventEnabled = true;
                    break;
                case MotionEventActions.PointerUp:
                    // Clearing p1 fails the p1 > 0 test in Move, which ends scaling while dragging
                    // continues.
                    p1 = 0;
                    break;
                case MotionEventActions.Move:
                    var _dx = e.GetX(p0) - x0;
                    var _dy = e.GetY(p0) - y0;
                    if (TouchEventEnabled)
                    {
                        // The drag delta is multiplied by the current scale, e.g. a 10 px finger
                        // move at scale 2 moves the view 20 px.
                        SetX(GetX() + _dx * scale);
                        SetY(GetY() + _dy * scale);
                        // The reference point is re-based each Move, so deltas are per event
                        // rather than from the start of the gesture.
                        x0 = e.GetX(p0);
                        y0 = e.GetY(p0);
                        if (p1 > 0 && e.PointerCount > p1)
                        {
                            x1 = e.GetX(p1);
                            y1 = e.GetY(p1);
                            d1 = (float)Math.Sqrt((x1 - x0) * (x1 - x0) + (y1 - y0) * (y1 - y0));
                            // Scaling is relative to the scale at PointerDown, and d0 is not reset, so
                            // the ratio is taken against the distance at PointerDown.
                            scale = zoomScale * (d1 / d0);
                            ScaleX = scale;
                            ScaleY = scale;
                        }
                    }
                    break;
                case MotionEventActions.Up:
                case MotionEventActions.Cancel:
                    if (TouchEventEnabled)
                    {
                        // Clamps the gesture's scale into [minScale, maxScale] before it becomes
                        // the resting zoom.
                        if (scale > maxScale)
                        {
                            zoomScale = maxScale;
                        }
                        else if (scale < minScale)
                        {
                            zoomScale = minScale;
                        }
                        else
                        {
                            zoomScale = scale;
                        }

                        Animate().ScaleX(zoomScale).ScaleY(zoomScale).SetDuration(200).Start();

                        // Back at the fitted size, the image is recentred and swipes go to the
                        // pager again.
                        if (zoomScale <= minScale)
                        {
                            float _xx = (parentWidth - Width) / 2;
                            float _yy = (parentHeight - Height) / 2;
                            Animate().X(_xx).Y(_yy).SetDuration(200).Start();
                            TouchEventEnabled = false;
                            ((ReceiptDetailPage)MainApplication.CurrenyActivity).pager.UserInputEnabled = true;
                        }
                        else
                        {
                            _dx = 0;
                            _dy = 0;
                            // Edges are computed about the view's centre, because scaling happens
                            // around the centre: the scaled left edge is
                            // GetX()+Width/2-Width*zoomScale/2.
                            if (Width * zoomScale > parentWidth)
                            {
                                if (GetX() + Width / 2 - Width * zoomScale / 2 > 0)
                                {
                                    // A gap on the left is closed by shifting left by its width.
                                    _dx = -(GetX() + Width / 2 - Width * zoomScale / 2);
                                }
                                else if (GetX() + Width / 2 + Width * zoomScale / 2 < parentWidth)
                                {
                                    // A gap on the right is closed by shifting right; e.g. Width
                                    // 800, zoomScale 2, GetX -700, parent 1080: right edge
                                    // -700+400+800 = 500, so _dx = 580.
                                    _dx = parentWidth - (GetX() + Width / 2 + Width * zoomScale / 2);
                                }
                                Animate().XBy(_dx).SetDuration(200).Start();
                            }
                            else
                            {

                                // When the zoomed width still fits inside the parent, the image
                                // returns to the centred X computed at load.
                                Animate().X(xx).SetDuration(200).Start();
                            }
                            if (base.Height * zoomScale > parentHeight)
                            {
                                if (GetY() + base.Height / 2 - base.Height * zoomScale / 2 > 0)
                                {
                                    _dy = -(GetY() + Height / 2 - Height * zoomScale / 2);
                                }
                                else if (GetY() + base.Height / 2 + base.Height * zoomScale / 2 < parentHeight)
                                {
                                    _dy = parentHeight - (GetY() + Height / 2 + Height * zoomScale / 2);
                                }
                                Animate().YBy(_dy).SetDuration(200).Start();
                            }
                            else
                            {

                                Animate().Y(yy).SetDuration(200).Start();
                            }
                        }
                    }
                    break;
            }        
            return true;

        }

        public void OnAnimationCancel(Animator animation)
        {
        }

        public void OnAnimationEnd(Animator animation)
        {
            // Re-enables panning after an animation started by a double-tap zoom-in.
            if (zoomScale <= maxScale)
            {
                TouchEventEnabled = true;
            }
        }

        public void OnAnimationRepeat(Animator animation)
        {
        }

        public void OnAnimationStart(Animator animation)
        {
        }

        public bool OnLoadFailed(GlideException p0, Java.Lang.Object p1, ITarget p2, bool p3)
        {
            // Returning false leaves the failure to Glide's normal handling.
            return false;
        }

        public bool OnResourceReady(Java.Lang.Object p0, Java.Lang.Object p1, ITarget p2, DataSource p3, bool p4)
        {
            // Runs only for the first delivered resource, because minScale is still 0 until this
            // block sets it.
            if (minScale == 0)
            {
                // Reads the parent's current size, so the parent must already be laid out when the
                // image arrives.
                parentWidth = parentView.Width;
                parentHeight = parentView.Height;
                var drawable = (BitmapDrawable)p0;
                imgWidth = drawable.Bitmap.Width;
                imgHeight = drawable.Bitmap.Height;
                // A picture that fits inside the parent is enlarged to fit it; e.g. parent
                // 1080x1920 and image 540x1200 give ratios 2 and 1.6, so minScale is 1.6.
                if (imgWidth <= parentWidth && imgHeight <= parentHeight)
                {
                    var scaleX = (float)parentWidth / (float)imgWidth;
                    var scaleY = (float)parentHeight / (float)imgHeight;
                    this.minScale = Math.Min(scaleX, scaleY);
                }
                else
                {
                    // A picture larger than the parent in either dimension keeps scale 1.
                    this.minScale = 1;
                }
                ScaleX = minScale;
                ScaleY = minScale;
                zoomScale = minScale;
                maxScale = minScale * 2;
                // Offset that centres the image at minScale.
                xx = (parentWidth - imgWidth * minScale) / 2;
                yy = (parentHeight - imgHeight * minScale) / 2;
            }
            // Because this listener returns true, Glide leaves displaying the resource to it, so
            // it is handed to the target here with no transition.
            p2.OnResourceReady(p0, new NoTransition());
            return true;
        }
    }

}
