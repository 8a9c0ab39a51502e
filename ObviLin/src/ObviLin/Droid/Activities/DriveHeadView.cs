/*
 * Builds a header strip of two arrow-shaped panels, each holding a label, an icon and arrow
 * images. TriangleHeadView is the drawable behind each panel; it paints the pointed shape in a
 * colour that callers set and then invalidate. DriveHeadView splits its width between the panels
 * around a 1dp centre view. ChangeLabelColor recolours both panels in one call, highlighting one
 * with a given colour or returning both to grey. The swipe callback calls it on each frame, with a
 * blended colour while a row is dragged and null once it is back at rest.
 */
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using SharedCode;

namespace ObviLin.Droid.Activities
{
    /// <summary>
    /// Drawable that paints a bar with one pointed end. Direction below zero puts the point on the
    /// left; zero or more puts it on the right. TriangleWidth is the horizontal depth of the point
    /// in pixels.
    /// </summary>
    public class TriangleHeadView : Android.Graphics.Drawables.ShapeDrawable
    {
        /// <summary>
        /// Read only in Draw, so changing it shows nothing until the drawable is invalidated.
        /// </summary>
        Android.Graphics.Color bgColor;

        int Direction
        {
            get; set;
        }
        int TriangleWidth
        {
            get; set;
        }

        /// <summary>
        /// Write-only setter; ChangeLabelColor follows each assignment with InvalidateSelf.
        /// </summary>
        public Android.Graphics.Color BackgroundColor
        {
            set { bgColor = value; }
        }

        public TriangleHeadView(int direction, int triangleWidth)
        {
            Direction = direction;
            TriangleWidth = triangleWidth;
        }

        public override void Draw(Canvas canvas)
        {
            base.Draw(canvas);

            // The whole canvas is cleared to the strip colour first, so the corners outside the
            // pointed shape show that colour.
            canvas.DrawColor(Colour.C_FAFAFA.AndroidColor);

            var p = new Paint();
            var path = new Path();
            p.SetStyle(Paint.Style.Fill);
            p.Color = bgColor;
            p.AntiAlias = true;

            var w = canvas.Width;
            var h = canvas.Height;

            // Left-pointing pentagon. With w=200, h=40 and TriangleWidth=12, the points are
            // (12,0), (200,0), (200,40), (12,40) and the tip (0,20).
            if (Direction < 0)
            {
                path.MoveTo(TriangleWidth, 0);
                path.LineTo(w, 0);
                path.LineTo(w, h);
                path.LineTo(TriangleWidth, h);
                path.LineTo(0, h / 2);
            }
            else
            {
                // Right-pointing mirror: with the same sizes, (0,0), (188,0), tip (200,20),
                // (188,40), (0,40).
                path.MoveTo(0, 0);
                path.LineTo(w - TriangleWidth, 0);
                path.LineTo(w, h / 2);
                path.LineTo(w - TriangleWidth, h);
                path.LineTo(0, h);
            }

            canvas.DrawPath(path, p);
        }
    }

    /// <summary>
    /// Header with a left and a right panel, each a RelativeLayout whose background is a
    /// TriangleHeadView. The constructor casts that background back in ChangeLabelColor, so
    /// replacing it with another drawable type would make that cast throw.
    /// </summary>
    public class DriveHeadView : RelativeLayout
    {
        RelativeLayout headLeftView;
        RelativeLayout headRightView;

        TextView lblLeft;
        TextView lblRight;
        ImageView imgLeft;
        ImageView arrowLeft1;
        ImageView arrowLeft2;
        ImageView imgRight;
        ImageView arrowRight1;
        ImageView arrowRight2;

        /// <summary>
        /// isPersonal changes the left label and icon (delete instead of exclude) and turns off the
        /// tap-to-explain alerts on both panels.
        /// </summary>
        public DriveHeadView(Context context, bool isPersonal = false) : base(context)
        {
            // Invisible 1dp-wide view centred horizontally; it acts as the anchor that splits the
            // width. The left panel ends at its start and the right panel begins at its end, so
            // each panel takes about half.
            var fakeView = new Android.Views.View(context);
            fakeView.Id = Android.Views.View.GenerateViewId();
            var paramsMid = new RelativeLayout.LayoutParams(Tools.ConvertDpToPixel(1), ViewGroup.LayoutParams.MatchParent);
            paramsMid.AddRule(LayoutRules.CenterHorizontal);
            fakeView.LayoutParameters = paramsMid;
            this.AddView(fakeView);

            var pad = Tools.ConvertDpToPixel(3);
            var pad5 = Tools.ConvertDpToPixel(5);
            var arrowWidth = Tools.ConvertDpToPixel(8);
            var iconWidth = Tools.ConvertDpToPixel(10);
            var trimWidth = Tools.ConvertDpToPixel(15);
            var coreWidth = Tools.ConvertDpToPixel(20);

            // A single empty state set matches every view state, so this list tints the icons
            // C_AAAAAA whatever state they are in.
            var lt = new ColorStateList(new int[][] { new int[0] }, new int[]
            {
                (int)Colour.C_AAAAAA.AndroidColor
            });

            // Both panels use a 12dp point. The left one points left and the right one points
            // right, so the tips face outward.
            var dv1 = new TriangleHeadView(-1, Tools.ConvertDpToPixel(12));
            dv1.BackgroundColor = Colour.C_DDDDDD.AndroidColor;

            headLeftView = new RelativeLayout(context);
            headLeftView.Background = dv1;

            paramsMid = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.MatchParent);
            paramsMid.AddRule(LayoutRules.AlignParentStart);
            paramsMid.AddRule(LayoutRules.StartOf, fakeView.Id);
            // 10dp margin on the outer edge, 3dp on the side next to the centre, and 5dp top and
            // bottom, which leaves strip colour around each shape.
            paramsMid.SetMargins(iconWidth, pad5, pad, pad5);
            headLeftView.LayoutParameters = paramsMid;
            this.AddView(headLeftView);

            var dv2 = new TriangleHeadView(1, Tools.ConvertDpToPixel(12));
            dv2.BackgroundColor = Colour.C_DDDDDD.AndroidColor;

            headRightView = new RelativeLayout(context);
            headRightView.Background = dv2;

            paramsMid = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.MatchParent);
            paramsMid.AddRule(LayoutRules.AlignParentEnd);
            paramsMid.AddRule(LayoutRules.EndOf, fakeView.Id);
            paramsMid.SetMargins(pad, pad5, iconWidth, pad5);
            headRightView.LayoutParameters = paramsMid;
            this.AddView(headRightView);

            // Tapping a panel opens an alert with that side's explanation, but only on the
            // non-personal header.
            if (!isPersonal)
            {
                headLeftView.Click += (s, e) =>
                {
                    Popup.Alert(Lang.Text(Resource.String.DriveInfo_LEFTHEAD), null);
                };

                headRightView.Click += (s, e) =>
                {
                    Popup.Alert(Lang.Text(Resource.String.DriveInfo_RIGHTHEAD), null);
                };
            }

            lblLeft = new TextView(context);
            lblLeft.Id = Android.Views.View.GenerateViewId();
            lblLeft.SetTextSize(ComplexUnitType.Dip, 16);
            lblLeft.SetText(isPersonal ? Resource.String.SideAction_Left_Delete : Resource.String.SideAction_Left_Exclude);
            lblLeft.SetTextColor(Colour.C_AAAAAA.AndroidColor);
            lblLeft.TextAlignment = TextAlignment.ViewEnd;
            lblLeft.SetSingleLine(true);
            lblLeft.SetPadding(0, 0, pad5, 0);
            lblLeft.Gravity = GravityFlags.CenterVertical;
            paramsMid = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.MatchParent);
            // The left label sits at the panel's inner end, next to the centre. Its id is
            // generated before the arrows below refer to it in their StartOf and EndOf rules.
            paramsMid.AddRule(LayoutRules.AlignParentEnd);
            paramsMid.AddRule(LayoutRules.CenterVertical);
            lblLeft.LayoutParameters = paramsMid;
            headLeftView.AddView(lblLeft);

            lblRight = new TextView(context);
            lblRight.Id = Android.Views.View.GenerateViewId();
            lblRight.SetTextSize(ComplexUnitType.Dip, 16);
            lblRight.SetText(Resource.String.SideAction_Right_Map);
            lblRight.SetTextColor(Colour.C_AAAAAA.AndroidColor);
            lblRight.TextAlignment = TextAlignment.ViewStart;
            lblRight.SetSingleLine(true);
            lblRight.SetPadding(pad5, 0, 0, 0);
            lblRight.Gravity = GravityFlags.CenterVertical;
            paramsMid = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.MatchParent);
            // The mirror of the left panel: the label is at the inner, left edge of the right
            // panel.
            paramsMid.AddRule(LayoutRules.AlignParentLeft);
            paramsMid.AddRule(LayoutRules.CenterVertical);
            lblRight.LayoutParameters = paramsMid;
            headRightView.AddView(lblRight);

            imgLeft = new ImageView(context);
            imgLeft.Id = Android.Views.View.GenerateViewId();
            imgLeft.SetScaleType(ImageView.ScaleType.FitCenter);
            imgLeft.SetImageResource(isPersonal ? Resource.Drawable.ic_delete_f : Resource.Drawable.ic_add);
            imgLeft.ImageTintList = lt;
            // The delete icon is 20dp and the add icon 18dp. It sits 15dp in from the panel's
            // outer edge.
            var r = Tools.ConvertDpToPixel(isPersonal ? 20 : 18);
            paramsMid = new RelativeLayout.LayoutParams(r, r);
            paramsMid.AddRule(LayoutRules.AlignParentLeft);
            paramsMid.AddRule(LayoutRules.CenterVertical);
            paramsMid.SetMargins(trimWidth, 0, 0, 0);
            imgLeft.LayoutParameters = paramsMid;
            headLeftView.AddView(imgLeft);

            arrowLeft1 = new ImageView(context);
            arrowLeft1.Id = Android.Views.View.GenerateViewId();
            arrowLeft1.SetScaleType(ImageView.ScaleType.FitCenter);
            arrowLeft1.SetImageResource(Resource.Drawable.ic_arrow_left1);
            arrowLeft1.ImageTintList = lt;
            paramsMid = new RelativeLayout.LayoutParams(trimWidth, trimWidth);
            // The short arrow head follows the icon, 8dp after it.
            paramsMid.AddRule(LayoutRules.EndOf, imgLeft.Id);
            paramsMid.AddRule(LayoutRules.CenterVertical);
            paramsMid.SetMargins(arrowWidth, 0, 0, 0);
            arrowLeft1.LayoutParameters = paramsMid;
            headLeftView.AddView(arrowLeft1);

            arrowLeft2 = new ImageView(context);
            arrowLeft2.Id = Android.Views.View.GenerateViewId();
            // FitXy stretches the long arrow to fill the gap between the arrow head and the label.
            // The gap is whatever width the label and icon leave free.
            arrowLeft2.SetScaleType(ImageView.ScaleType.FitXy);
            arrowLeft2.SetImageResource(Resource.Drawable.ic_arrow_long);
            arrowLeft2.ImageTintList = lt;
            paramsMid = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, trimWidth);
            paramsMid.AddRule(LayoutRules.EndOf, arrowLeft1.Id);
            paramsMid.AddRule(LayoutRules.StartOf, lblLeft.Id);
            paramsMid.AddRule(LayoutRules.CenterVertical);
            paramsMid.SetMargins(0, 0, arrowWidth, 0);
            arrowLeft2.LayoutParameters = paramsMid;
            headLeftView.AddView(arrowLeft2);

            imgRight = new ImageView(context);
            imgRight.Id = Android.Views.View.GenerateViewId();
            imgRight.SetScaleType(ImageView.ScaleType.FitCenter);
            imgRight.SetImageResource(Resource.Drawable.ic_map_outline);
            imgRight.ImageTintList = lt;
            r = Tools.ConvertDpToPixel(22);
            paramsMid = new RelativeLayout.LayoutParams(r, r);
            // On the right panel the order is reversed: the 22dp map icon is at the outer end,
            // 15dp in.
            paramsMid.AddRule(LayoutRules.AlignParentEnd);
            paramsMid.AddRule(LayoutRules.CenterVertical);
            paramsMid.SetMargins(0, 0, trimWidth, 0);
            imgRight.LayoutParameters = paramsMid;
            headRightView.AddView(imgRight);

            arrowRight1 = new ImageView(context);
            arrowRight1.Id = Android.Views.View.GenerateViewId();
            arrowRight1.SetScaleType(ImageView.ScaleType.FitCenter);
            arrowRight1.SetImageResource(Resource.Drawable.ic_arrow_right1);
            arrowRight1.ImageTintList = lt;
            paramsMid = new RelativeLayout.LayoutParams(trimWidth, trimWidth);
            paramsMid.AddRule(LayoutRules.StartOf, imgRight.Id);
            paramsMid.AddRule(LayoutRules.CenterVertical);
            paramsMid.SetMargins(0, 0, arrowWidth, 0);
            arrowRight1.LayoutParameters = paramsMid;
            headRightView.AddView(arrowRight1);

            arrowRight2 = new ImageView(context);
            arrowRight2.Id = Android.Views.View.GenerateViewId();
            arrowRight2.SetScaleType(ImageView.ScaleType.FitXy);
            arrowRight2.SetImageResource(Resource.Drawable.ic_arrow_long);
            arrowRight2.ImageTintList = lt;
            paramsMid = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, trimWidth);
            paramsMid.AddRule(LayoutRules.StartOf, arrowRight1.Id);
            // The long arrow fills the span from the label's end to the arrow head, with 8dp left
            // before it.
            paramsMid.AddRule(LayoutRules.EndOf, lblRight.Id);
            paramsMid.AddRule(LayoutRules.CenterVertical);
            paramsMid.SetMargins(arrowWidth, 0, 0, 0);
            arrowRight2.LayoutParameters = paramsMid;
            headRightView.AddView(arrowRight2);
        }

        /// <summary>
        /// Recolours both panels together. With color1 given, the panel on the other side from
        /// showingLeftView is highlighted: its background becomes color1 and its label and icons
        /// become C_FAFAFA. The other panel gets an C_EEEEEE background and C_AAAAAA content. With
        /// color1 null, both panels go back to the grey pair.
        /// </summary>
        public void ChangeLabelColor(bool showingLeftView, Color? color1 = null)
        {
            var lt = new ColorStateList(new int[][] { new int[0] }, new int[]
            {
                (int)Colour.C_AAAAAA.AndroidColor
            });

            if (color1 != null)
            {
                var color2 = Colour.C_FAFAFA.AndroidColor;
                var lt2 = new ColorStateList(new int[][] { new int[0] }, new int[]
                {
                    (int)Colour.C_FAFAFA.AndroidColor
                });

                // When showingLeftView is true the left panel stays grey; the highlighted side is
                // always the one it does not name.
                lblLeft.SetTextColor(!showingLeftView ? color2 : Colour.C_AAAAAA.AndroidColor);
                imgLeft.ImageTintList = !showingLeftView ? lt2 : lt;
                arrowLeft1.ImageTintList = !showingLeftView ? lt2 : lt;
                arrowLeft2.ImageTintList = !showingLeftView ? lt2 : lt;

                lblRight.SetTextColor(showingLeftView ? color2 : Colour.C_AAAAAA.AndroidColor);
                imgRight.ImageTintList = showingLeftView ? lt2 : lt;
                arrowRight1.ImageTintList = showingLeftView ? lt2 : lt;
                arrowRight2.ImageTintList = showingLeftView ? lt2 : lt;

                // The same TriangleHeadView instance is reused. InvalidateSelf is what makes it
                // repaint with the new colour.
                var dv1 = (TriangleHeadView)headLeftView.Background;
                dv1.BackgroundColor = !showingLeftView ? color1.Value : Colour.C_EEEEEE.AndroidColor;
                dv1.InvalidateSelf();
                headLeftView.Background = dv1;

                var dv2 = (TriangleHeadView)headRightView.Background;
                dv2.BackgroundColor = showingLeftView ? color1.Value : Colour.C_EEEEEE.AndroidColor;
                dv2.InvalidateSelf();
                headRightView.Background = dv2;
            }
            else
            {
                // The reset colour is C_EEEEEE, not the C_DDDDDD set at construction, so after the
                // first reset the panels stay lighter than at first.
                lblLeft.SetTextColor(Colour.C_AAAAAA.AndroidColor);
                imgLeft.ImageTintList = lt;
                arrowLeft1.ImageTintList = lt;
                arrowLeft2.ImageTintList = lt;

                lblRight.SetTextColor(Colour.C_AAAAAA.AndroidColor);
                imgRight.ImageTintList = lt;
                arrowRight1.ImageTintList = lt;
                arrowRight2.ImageTintList = lt;

                var dv1 = (TriangleHeadView)headLeftView.Background;
                dv1.BackgroundColor = Colour.C_EEEEEE.AndroidColor;
                dv1.InvalidateSelf();
                headLeftView.Background = dv1;

                var dv2 = (TriangleHeadView)headRightView.Background;
                dv2.BackgroundColor = Colour.C_EEEEEE.AndroidColor;
                dv2.InvalidateSelf();
                headRightView.Background = dv2;
            }
        }
    }
}
