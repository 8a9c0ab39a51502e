using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using ObviLin.Droid.Controls;
using SharedCode;
using SharedCode.Controller;
using SharedCode.Entity;

namespace ObviLin.Droid.Activities
{
    /// <summary>
    /// Change password: current, new and confirmation, with the strength meter checking the new
    /// password against the company policy. Opened from Settings, or with KEY_Mandatory from the
    /// sign-in when the server requires a change; then back does nothing. A successful change
    /// goes back to the sign-in with the stored password cleared (UserController.SetPassword).
    /// </summary>
    [Activity(Label = "@string/v_034", Theme = "@style/AppTheme", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize, ScreenOrientation = ScreenOrientation.Portrait)]
    class ChangePasswordPage : CommonLinearLayoutActivity
    {
        public static readonly string KEY_Mandatory = "KEY_Mandatory";

        bool mandatory;
        InputItemTextField txtCurrent, txtNew, txtConfirm;
        InputItemPasswordStrength strength;
        PasswordEntity policy;
        IMenuItem btnSave;
        UserController userController;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            this.SetTitle(Resource.String.v_034);

            mandatory = Intent.GetBooleanExtra(KEY_Mandatory, false);
            userController = new UserController();

            txtCurrent = NewPasswordField(Resource.String.change_password_current);
            txtNew = NewPasswordField(Resource.String.change_password_new);
            strength = new InputItemPasswordStrength(this, Resource.String.change_password_strength, 0);
            layout.AddView(strength);
            txtConfirm = NewPasswordField(Resource.String.change_password_confirm);

            txtNew.txt.TextChanged += (s, e) => strength.SetCurrentValue(txtNew.GetValue());

            userController.GetPasswordPolicy(policy =>
            {
                this.policy = policy;
                // The meter sizes its target marker from the bar width, so it waits for layout.
                strength.Post(() =>
                {
                    strength.SetTargetValue(policy);
                    strength.SetCurrentValue(txtNew.GetValue());
                });
            }, GetLoading());
        }

        InputItemTextField NewPasswordField(int nameResId)
        {
            var item = new InputItemTextField(this, nameResId, true, false, "", ValidateType.EmptyText, null, null, true, RefreshMenuList, false);
            item.txt.TransformationMethod = Android.Text.Method.PasswordTransformationMethod.Instance;
            layout.AddView(item);
            return item;
        }

        public override void RefreshMenuList()
        {
            // A mismatch is reported on save rather than by keeping save disabled.
            var ok = !string.IsNullOrEmpty(txtCurrent?.GetValue()) && !string.IsNullOrEmpty(txtNew?.GetValue()) && !string.IsNullOrEmpty(txtConfirm?.GetValue());
            SetEnabledAndAlpha(btnSave, ok);
        }

        void Save()
        {
            if (txtNew.GetValue() != txtConfirm.GetValue())
            {
                Popup.Alert(Lang.Text(Resource.String.change_password_mismatch));
                return;
            }

            // A password that breaks a rule of the policy is refused here with the rules it breaks,
            // as the meter shows them.
            var broken = BrokenRules(txtNew.GetValue());
            if (broken.Count > 0)
            {
                Popup.Alert(string.Join("\n", broken));
                return;
            }

            // On success the controller confirms and returns to the sign-in; a refused reuse
            // clears the new password for another try.
            userController.SetPassword(txtCurrent.GetValue(), txtNew.GetValue(), () =>
            {
                txtNew.SetValue("");
                txtConfirm.SetValue("");
            }, GetLoading());
        }

        System.Collections.Generic.List<string> BrokenRules(string password)
        {
            var broken = new System.Collections.Generic.List<string>();
            if (policy == null)
                return broken;
            if (policy.PasswordUseSystemDefault)
            {
                if (PasswordStrength.GetEntropy(password) < (double)policy.PasswordMinimumStrength)
                    broken.Add(Lang.Text(Resource.String.password_policy_strength));
                return broken;
            }
            if (password.Length < policy.PasswordMinimumLength)
                broken.Add(Lang.Text("m_152", policy.PasswordMinimumLength));
            if (policy.PasswordRequireLower && !PasswordStrength.ContainsLowerCaseChars(password))
                broken.Add(Lang.Text(Resource.String.m_155));
            if (policy.PasswordRequireUpper && !PasswordStrength.ContainsUpperCaseChars(password))
                broken.Add(Lang.Text(Resource.String.m_158));
            if (policy.PasswordRequireNumeric && !PasswordStrength.ContainsNumbers(password))
                broken.Add(Lang.Text(Resource.String.m_156));
            if (policy.PasswordRequireSpecial && !PasswordStrength.ContainsSpecialCharacter(password))
                broken.Add(Lang.Text(Resource.String.m_157));
            return broken;
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            base.OnCreateOptionsMenu(menu);
            btnSave = menu.Add(0, View.GenerateViewId(), 0, Resource.String.m_242).SetIcon(Resource.Drawable.outline_save_24);
            btnSave.SetShowAsAction(ShowAsAction.Always);
            RefreshMenuList();
            return true;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (btnSave != null && item.ItemId == btnSave.ItemId)
            {
                Save();
                return true;
            }
            if (item.ItemId == Android.Resource.Id.Home)
            {
                if (!mandatory)
                    Finish();
                return true;
            }
            return base.OnOptionsItemSelected(item);
        }

        public override void OnBackPressed()
        {
            // A required change cannot be skipped.
            if (!mandatory)
                base.OnBackPressed();
        }
    }
}
