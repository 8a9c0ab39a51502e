/*
 * Shows a password strength meter with the policy's required strength marked on it, and a
 * checklist of policy rules beneath. The constructor builds a bar holding a gradient fill sized to
 * the target (bar1), a one-pixel marker at its end, a tinted fill for the current password (bar2)
 * and two labels, followed by a vertical stack of rule rows and an underlined info link.
 * SetTargetValue needs the bar to have been laid out, since both fill widths are computed from
 * bar.Width; it stores the policy and switches on the rule rows that apply. SetCurrentValue is
 * then called for each password: it resizes and recolours bar2, fills the labels from the entropy,
 * and marks each enabled rule as met or not.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Graphics.Drawables.Shapes;
using Android.Views;
using Android.Widget;
using SharedCode;
using SharedCode.Entity;


namespace ObviLin.Droid.Controls
{
    public class InputItemPasswordStrength : InputItem
    {
        public View bar1, bar2, targetLine;
        public RelativeLayout bar;

        /// <summary>
        /// Fractions of the bar's inner width, as returned by PasswordStrength.GetEntropyBar. The
        /// target passed to the constructor is stored but replaced as soon as SetTargetValue runs.
        /// </summary>
        double targetValue, currentValue;

        TextView txt1, txt2;

        LinearLayout stack;

        PasswordEntity policy;

        /// <summary>
        /// One row per policy rule; only rows that are switched on are checked against a password.
        /// </summary>
        PasswordPolicyView passwordMinimumStrength, passwordMinimumLength, passwordRequireLower, passwordRequireUpper, passwordRequireNumeric, passwordRequireSpecial, passwordAllowReuse, passwordMaximumAge;

        public InputItemPasswordStrength(Context context, int nameResId, float targetValue) : base(context, nameResId, false, false, ValidateType.Null)
        {
            this.targetValue = targetValue;

            bar = new RelativeLayout(context);
            bar.Id = View.GenerateViewId();
            var layoutParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, inputHeight);
            layoutParams.AddRule(LayoutRules.Below, label.Id);
            layoutParams.SetMargins(paddingLeft, Tools.ConvertDpToPixel(5), paddingRight, 0);
            bar.SetBackgroundResource(Resource.Drawable.bg_password_strength);
            bar.LayoutParameters = layoutParams;
            AddView(bar);

            var rad = Tools.ConvertDpToPixel(4);

            bar1 = new View(context);
            bar1.Id = View.GenerateViewId();

            GradientDrawable gradient = new GradientDrawable(GradientDrawable.Orientation.LeftRight, new int[] { (int)Android.Graphics.Color.White, (int)Colour.C_F9F0E6.AndroidColor });
            gradient.SetCornerRadius(rad);
            bar1.Background = gradient;
            // Width starts at zero and is set later. The 1 dp margin on each side is why both
            // widths are computed from bar.Width minus 2 dp.
            layoutParams = new RelativeLayout.LayoutParams(Tools.ConvertDpToPixel(0), ViewGroup.LayoutParams.MatchParent);
            layoutParams.SetMargins(Tools.ConvertDpToPixel(1), Tools.ConvertDpToPixel(1), Tools.ConvertDpToPixel(1), Tools.ConvertDpToPixel(1));
            bar1.LayoutParameters = layoutParams;
            bar.AddView(bar1);

            targetLine = new View(context);
            layoutParams = new RelativeLayout.LayoutParams(Tools.ConvertDpToPixel(1), ViewGroup.LayoutParams.MatchParent);
            layoutParams.SetMargins(0, Tools.ConvertDpToPixel(1), 0, Tools.ConvertDpToPixel(1));
            // Aligning its end with bar1's end puts the marker at the right edge of the target
            // fill, so it moves whenever bar1 is resized.
            layoutParams.AddRule(LayoutRules.AlignEnd, bar1.Id);
            targetLine.LayoutParameters = layoutParams;
            targetLine.SetBackgroundColor(Colour.C_C16903.AndroidColor);
            bar.AddView(targetLine);

            bar2 = new View(context);
            // Radii are x/y pairs clockwise from top-left, so only the top-left and bottom-left
            // corners are rounded and the fill's right end is square.
            ShapeDrawable shape = new ShapeDrawable(new RoundRectShape(new float[] { rad, rad, 0, 0, 0, 0, rad, rad }, null, null));
            bar2.Background = shape;
            layoutParams = new RelativeLayout.LayoutParams(Tools.ConvertDpToPixel(0), ViewGroup.LayoutParams.MatchParent);
            layoutParams.SetMargins(Tools.ConvertDpToPixel(1), Tools.ConvertDpToPixel(1), Tools.ConvertDpToPixel(1), Tools.ConvertDpToPixel(1));
            bar2.LayoutParameters = layoutParams;
            bar.AddView(bar2);

            // txt1 sits at the top right of the bar for the strength name; txt2 below it at the
            // bottom right for the crack-time text.
            txt1 = new TextView(context);
            txt1.SetText(" ", TextView.BufferType.Normal);
            txt1.SetTextColor(Colour.C_2B2B2B.AndroidColor);
            txt1.SetTypeface(Typeface.Default, TypefaceStyle.Bold);
            txt1.SetTextSize(Android.Util.ComplexUnitType.Dip, 13);
            txt1.TextAlignment = TextAlignment.ViewEnd;
            layoutParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            layoutParams.AddRule(LayoutRules.AlignParentTop);
            layoutParams.AddRule(LayoutRules.AlignParentEnd);
            layoutParams.SetMargins(0, Tools.ConvertDpToPixel(2), Tools.ConvertDpToPixel(4), 0);
            txt1.LayoutParameters = layoutParams;
            bar.AddView(txt1);

            txt2 = new TextView(context);
            txt2.SetText(" ", TextView.BufferType.Normal);
            txt2.SetTextColor(Colour.C_ACACAC.AndroidColor);
            txt2.SetTypeface(Typeface.Default, TypefaceStyle.Bold);
            txt2.SetTextSize(Android.Util.ComplexUnitType.Dip, 11);
            txt2.TextAlignment = TextAlignment.ViewEnd;
            layoutParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            layoutParams.AddRule(LayoutRules.AlignParentEnd);
            layoutParams.AddRule(LayoutRules.AlignParentBottom);
            layoutParams.SetMargins(0, 0, Tools.ConvertDpToPixel(4), Tools.ConvertDpToPixel(4));
            txt2.LayoutParameters = layoutParams;
            bar.AddView(txt2);

            stack = new LinearLayout(context);
            stack.Id = View.GenerateViewId();
            layoutParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            layoutParams.AddRule(LayoutRules.Below, bar.Id);
            layoutParams.AddRule(LayoutRules.AlignStart, bar.Id);
            layoutParams.AddRule(LayoutRules.AlignEnd, bar.Id);
            layoutParams.SetMargins(Tools.ConvertDpToPixel(2), Tools.ConvertDpToPixel(2), 0, 0);
            stack.LayoutParameters = layoutParams;
            stack.Orientation = Orientation.Vertical;
            AddView(stack);

            passwordMinimumStrength = new PasswordPolicyView(context, 2131820786, false, true);
            passwordMinimumLength = new PasswordPolicyView(context, Resource.String.m_152, false, true);
            passwordRequireLower = new PasswordPolicyView(context, Resource.String.m_155, false, true);
            passwordRequireUpper = new PasswordPolicyView(context, Resource.String.m_158, false, true);
            passwordRequireNumeric = new PasswordPolicyView(context, Resource.String.m_156, false, true);
            passwordRequireSpecial = new PasswordPolicyView(context, Resource.String.m_157, false, true);
            passwordAllowReuse = new PasswordPolicyView(context, 2131820823, false, false);
            passwordMaximumAge = new PasswordPolicyView(context, 2131820822, false, false);

            // Rows appear on screen in the order they are added.
            stack.AddView(passwordMinimumStrength);
            stack.AddView(passwordMinimumLength);
            stack.AddView(passwordRequireLower);
            stack.AddView(passwordRequireUpper);
            stack.AddView(passwordRequireNumeric);
            stack.AddView(passwordRequireSpecial);
            stack.AddView(passwordAllowReuse);
            stack.AddView(passwordMaximumAge);

            TextView txtInfo = new TextView(context);
            txtInfo.Id = View.GenerateViewId();
            txtInfo.SetText(2131820825);
            txtInfo.SetTextColor(Colour.C_5CBDFF.AndroidColor);
            txtInfo.PaintFlags |= PaintFlags.UnderlineText;
            layoutParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            layoutParams.AddRule(LayoutRules.Below, stack.Id);
            layoutParams.AddRule(LayoutRules.AlignEnd, bar.Id);
            txtInfo.LayoutParameters = layoutParams;
            AddView(txtInfo);

            // Tapping the underlined link opens an alert popup.
            txtInfo.Click += (s, e) =>
            {
                Popup.Alert(2131820989);
            };

            // Hides the base bottom line and marks the field validated from the start; nothing in
            // this class changes validated again.
            bottomLine.Visibility = ViewStates.Invisible;
            validated = true;
        }

        /// <summary>
        /// Call once bar has a measured width, otherwise both widths compute from zero. A null
        /// policy gives target 0 and leaves the rule rows as they were. A policy without a positive
        /// minimum strength gets one computed from its other rules and written back into the
        /// entity, and SetCurrentValue later compares against that value. Example: a 302 px bar at
        /// density 1 loses 2 px, so target 0.5 makes bar1 150 px.
        /// </summary>
        public void SetTargetValue(PasswordEntity pe)
        {
            this.policy = pe;
            targetValue = 0;
            if (pe != null)
            {
                if (policy.PasswordMinimumStrength <= 0)
                    policy.PasswordMinimumStrength = (decimal)PasswordStrength.GetTargetEntropy(policy);
                targetValue = PasswordStrength.GetEntropyBar((double)policy.PasswordMinimumStrength);
            }

            var layoutParams = bar1.LayoutParameters;
            layoutParams.Width = (int)((bar.Width - Tools.ConvertDpToPixel(2)) * targetValue);
            bar1.LayoutParameters = layoutParams;


            InitPolicyDetails();
        }

        /// <summary>
        /// Under the system default policy only the strength row is switched on. Otherwise the
        /// length row is on and shows the required length, the character-class rows follow their
        /// flags, and the age row is switched on only when a maximum age above zero is set.
        /// </summary>
        void InitPolicyDetails()
        {
            if (policy == null)
                return;

            if (policy.PasswordUseSystemDefault)
            {
                passwordMinimumStrength.SetOn(true);
                return;
            }


            passwordMinimumLength.SetText(Lang.Text("m_152", policy.PasswordMinimumLength));
            passwordMinimumLength.SetOn(true);
            passwordRequireLower.SetOn(policy.PasswordRequireLower);
            passwordRequireUpper.SetOn(policy.PasswordRequireUpper);
            passwordRequireNumeric.SetOn(policy.PasswordRequireNumeric);
            passwordRequireSpecial.SetOn(policy.PasswordRequireSpecial);

            // Inverted: this row is on when the policy disallows reuse.
            passwordAllowReuse.SetOn(!policy.PasswordAllowReuse);
            if (policy.PasswordMaximumAge > 0)
            {
                passwordMaximumAge.SetText(Lang.Text("m_189", policy.PasswordMaximumAge));
                passwordMaximumAge.SetOn(true);
            }
        }

        /// <summary>
        /// bar2 uses the same inner-width formula as bar1, so its fill passes the marker once the
        /// password's bar fraction exceeds the target's. Each enabled rule row is then marked from
        /// a direct check: entropy against the policy minimum, length against the minimum length,
        /// and the presence of each required character class. Rows that are not switched on are
        /// skipped.
        /// </summary>
        public void SetCurrentValue(string password)
        {
            var entropy = PasswordStrength.GetEntropy(password);
            currentValue = PasswordStrength.GetEntropyBar(entropy);
            txt1.Text = PasswordStrength.GetEntropyName(entropy);
            txt2.Text = PasswordStrength.GetCrackTimeString(entropy);

            var layoutParams = bar2.LayoutParameters;
            layoutParams.Width = (int)((bar.Width - Tools.ConvertDpToPixel(2)) * currentValue);
            bar2.LayoutParameters = layoutParams;
            var background = bar2.Background;
            // The existing shape drawable is tinted with a colour chosen from the fraction and
            // assigned back.
            background.SetTint((int)Colour.GetPasswordStrengthBarColor(currentValue).AndroidColor);
            bar2.Background = background;

            if(passwordMinimumStrength.IsOn())
                passwordMinimumStrength.ChangeStatus(entropy >= (double)policy.PasswordMinimumStrength);
            if(passwordMinimumLength.IsOn())
                passwordMinimumLength.ChangeStatus(password.Length >= policy.PasswordMinimumLength);
            if (passwordRequireLower.IsOn())
                passwordRequireLower.ChangeStatus(PasswordStrength.ContainsLowerCaseChars(password));
            if (passwordRequireUpper.IsOn())
                passwordRequireUpper.ChangeStatus(PasswordStrength.ContainsUpperCaseChars(password));
            if (passwordRequireNumeric.IsOn())
                passwordRequireNumeric.ChangeStatus(PasswordStrength.ContainsNumbers(password));
            if (passwordRequireSpecial.IsOn())
                passwordRequireSpecial.ChangeStatus(PasswordStrength.ContainsSpecialCharacter(password));
        }
    }
}
