/*
 * Shows one password rule as a horizontal row whose visibility follows the on flag. A changeable
 * row has an ep_no_elem_new icon and text in C_E90006; ChangeStatus swaps these for ep_yes and
 * C_00C90A and back again. A fixed row has no icon and uses C_A68609 for its text. Its text is
 * indented by the icon's width plus margins so it lines up with the text of changeable rows.
 */
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using SharedCode;

namespace ObviLin.Droid.Controls
{
    class PasswordPolicyView : LinearLayout
    {
        public PasswordPolicyView(Context context, int textResId, bool on = false, bool changeable = true) : base(context)
        {
            this.changeable = changeable;
            this.on = on;

            Orientation = Orientation.Horizontal;

            var layout = new LinearLayout.LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent);
            LayoutParameters = layout;
            SetGravity(GravityFlags.CenterVertical);

            txt = new TextView(context);
            txt.SetText(textResId);
            txt.SetTextColor(changeable ? Colour.C_E90006.AndroidColor : Colour.C_A68609.AndroidColor);
            int padding = Tools.ConvertDpToPixel(5);
            int iconSize = Tools.ConvertDpToPixel(15);

            if (changeable)
            {
                icon = new ImageView(context);
                icon.SetImageResource(Resource.Drawable.ep_no_elem_new);
                icon.SetScaleType(ImageView.ScaleType.FitXy);
                var iconLayout = new LinearLayout.LayoutParams(iconSize, iconSize);
                iconLayout.SetMargins(padding, padding, 0, padding);
                icon.LayoutParameters = iconLayout;
                AddView(icon);

                var txtLayout = new LinearLayout.LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);
                txtLayout.SetMargins(padding, padding, padding, padding);
                txt.LayoutParameters = txtLayout;
                AddView(txt);
            }
            else
            {
                var txtLayout = new LinearLayout.LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);
                // A left margin of padding + iconSize + padding equals the icon's left margin, the
                // icon's width and the text's own margin in a changeable row, so text in both
                // kinds of row starts at the same x.
                txtLayout.SetMargins(padding + iconSize + padding, padding, padding, padding);
                txt.LayoutParameters = txtLayout;
                AddView(txt);
            }

            Visibility = on ? ViewStates.Visible : ViewStates.Gone;
        }

        public void SetText(int textResId)
        {
            txt.SetText(textResId);
        }

        public void SetText(string text)
        {
            txt.SetText(text, TextView.BufferType.Normal);
        }

        /// <summary>
        /// A row that is off uses Gone, so it takes no space in the parent layout.
        /// </summary>
        public void SetOn(bool b = true)
        {
            on = b;
            Visibility = on ? ViewStates.Visible : ViewStates.Gone;
        }

        public bool IsOn()
        {
            return on;
        }

        /// <summary>
        /// Only a changeable row that is on reacts. The guard also keeps icon, which fixed rows
        /// never create, from being touched. true shows the met state and false the unmet one.
        /// </summary>
        public void ChangeStatus(bool b)
        {
            if (changeable && on)
            {
                txt.SetTextColor(b ? Colour.C_00C90A.AndroidColor : Colour.C_E90006.AndroidColor);
                icon.SetImageResource(b ? Resource.Drawable.ep_yes : Resource.Drawable.ep_no_elem_new);
            }
        }

        private ImageView icon;
        private TextView txt;
        private readonly bool changeable;
        private bool on;
    }
}
