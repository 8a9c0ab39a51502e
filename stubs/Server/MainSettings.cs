// Stands in for the company's web services: main.asmx, password policy and change, personal data, diagnostics.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace ObviLin.Server
{
    public partial class MainService
    {
        /// <summary>
        /// The company's policy; a company without one (PasswordUseSystemDefault true or unset)
        /// uses the system default: 8 characters with a lowercase and an uppercase letter and a
        /// number.
        /// </summary>
        private static (bool SystemDefault, int MinimumLength, bool Lower, bool Upper, bool Numeric, bool Special, bool AllowReuse) Policy(DataRow company)
        {
            bool Flag(string column) => company.Table.Columns.Contains(column) && !company.IsNull(column) && company.Field<bool>(column);
            if (!company.Table.Columns.Contains("PasswordUseSystemDefault") || company.IsNull("PasswordUseSystemDefault") || company.Field<bool>("PasswordUseSystemDefault"))
                return (true, 8, true, true, true, false, true);
            return (false, company.Field<int>("PasswordMinimumLength"), Flag("PasswordRequireLower"), Flag("PasswordRequireUpper"), Flag("PasswordRequireNumeric"),
                Flag("PasswordRequireSpecial"), Flag("PasswordAllowReuse"));
        }

        /// <summary>
        /// Tables[0] row 0: the token user's company policy.
        /// </summary>
        public DataSet spGet_PasswordPolicy(string Token)
        {
            var company = store.CompanyOf(store.UserByToken(Token));
            var p = Policy(company);
            var table = Store.NewTable("Policy", "PasswordUseSystemDefault:Boolean", "PasswordMinimumLength:Int32", "PasswordMinimumStrength:Decimal", "PasswordRequireLower:Boolean",
                "PasswordRequireUpper:Boolean", "PasswordRequireNumeric:Boolean", "PasswordRequireSpecial:Boolean", "PasswordAllowReuse:Boolean", "PasswordMaximumAge:Int32");
            table.Rows.Add(p.SystemDefault, p.MinimumLength, Val(company, "PasswordMinimumStrength", 0m), p.Lower, p.Upper, p.Numeric, p.Special, p.AllowReuse, company["PasswordMaximumAge"]);
            return Store.Reply(table);
        }

        /// <summary>
        /// Tables[0] row 0: Errors, ErrorText, PasswordAllowReuse. Refused with a text when the
        /// current password is wrong or the new one breaks a rule; refused without a text and with
        /// PasswordAllowReuse set when the policy forbids reusing it (the app shows its own
        /// message then). Otherwise the password is changed and the change date reset.
        /// </summary>
        public DataSet spSet_Password(string Token, string OldPassword, string NewPassword)
        {
            var user = store.UserByToken(Token);
            var p = Policy(store.CompanyOf(user));
            var table = Store.NewTable("Result", "Errors:Boolean", "ErrorText", "PasswordAllowReuse:Boolean");
            NewPassword = NewPassword ?? "";

            var broken = new List<string>();
            if (NewPassword.Length < p.MinimumLength)
                broken.Add($"at least {p.MinimumLength} characters");
            if (p.Lower && !NewPassword.Any(char.IsLower))
                broken.Add("a lowercase letter");
            if (p.Upper && !NewPassword.Any(char.IsUpper))
                broken.Add("an uppercase letter");
            if (p.Numeric && !NewPassword.Any(char.IsDigit))
                broken.Add("a number");
            if (p.Special && NewPassword.All(char.IsLetterOrDigit))
                broken.Add("a special character");
            var history = (user["PasswordHistory"] as string ?? "").Split('\n', StringSplitOptions.RemoveEmptyEntries).ToList();

            if (user.Field<string>("Password") != OldPassword)
                table.Rows.Add(true, "The current password is not correct.", p.AllowReuse);
            else if (broken.Count > 0)
                table.Rows.Add(true, "The new password must have " + string.Join(", ", broken) + ".", p.AllowReuse);
            else if (!p.AllowReuse && (NewPassword == OldPassword || history.Contains(NewPassword)))
                table.Rows.Add(true, "", true);
            else
            {
                history.Add(OldPassword);
                user["PasswordHistory"] = string.Join("\n", history);
                user["Password"] = NewPassword;
                user["PasswordChanged"] = DateTime.UtcNow;
                user["MustChangePassword"] = false;
                table.Rows.Add(false, "", p.AllowReuse);
            }
            return Store.Reply(table);
        }

        /// <summary>
        /// The personal data kept about the token user, as text: the account, the phones it
        /// registered and the reports and expenses it wrote.
        /// </summary>
        public string spGet_PersonalData(string Token)
        {
            var user = store.UserByToken(Token);
            long id = user.Field<long>("ID");
            var text = new StringBuilder();
            text.AppendLine("Personal data of " + Store.UserName(user));
            text.AppendLine("E-mail address: " + user["EmailAddress"]);
            text.AppendLine("Company: " + store.CompanyOf(user)["CompanyName"]);
            text.AppendLine("Language: " + user["LanguageID"]);
            text.AppendLine("Password changed: " + user.Field<DateTime>("PasswordChanged").ToString("yyyy-MM-dd"));
            text.AppendLine();
            text.AppendLine("Devices:");
            foreach (var d in store["UserDevices"].AsEnumerable().Where(d => d.Field<long>("UserID") == id))
                text.AppendLine($"  {d["DeviceType"]} ({d["DeviceUUID"]}), app {d["AppVersion"]}, language {d["LanguageID"]}");
            text.AppendLine("Reports:");
            foreach (var r in store["Reports"].AsEnumerable().Where(r => r.Field<long>("AuthorUserID") == id))
                text.AppendLine($"  {r["ReportTitle"]}");
            text.AppendLine("Expenses:");
            foreach (var e in store["Expenses"].AsEnumerable().Where(e => e.Field<long>("AuthorID") == id))
                text.AppendLine($"  {e.Field<DateTime>("DateIncurred"):yyyy-MM-dd} {e["VendorTitle"]} {e["Total"]}");
            return text.ToString();
        }

        /// <summary>
        /// Keeps the phone's zipped database (base64) in DiagnosticUploads; false when it is not
        /// base64.
        /// </summary>
        public bool logUploadDiagnosticData(string Token, string DeviceUUID, string Data)
        {
            var user = store.UserByToken(Token);
            byte[] bytes;
            try
            {
                bytes = Convert.FromBase64String(Data ?? "");
            }
            catch (FormatException)
            {
                return false;
            }
            var uploads = store["DiagnosticUploads"];
            uploads.Rows.Add(Store.NextID(uploads), user["ID"], DeviceUUID, bytes, DateTime.UtcNow);
            return bytes.Length > 0;
        }
    }
}
