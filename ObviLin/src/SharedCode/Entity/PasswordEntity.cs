/*
 * Holds the company password rules, such as length, strength, required character classes, reuse
 * and maximum age. Errors and ErrorText report whether a password change failed and why. The class
 * has no behaviour of its own.
 */
namespace SharedCode.Entity
{
    /// <summary>
    /// The company's password policy, and the outcome of a password change.
    /// </summary>
    public class PasswordEntity : BaseEntity
    {
        public bool PasswordUseSystemDefault { get; set; }
        public int PasswordMinimumLength { get; set; }
        public decimal PasswordMinimumStrength { get; set; }
        public bool PasswordRequireLower { get; set; }
        public bool PasswordRequireUpper { get; set; }
        public bool PasswordRequireNumeric { get; set; }
        public bool PasswordRequireSpecial { get; set; }
        public bool PasswordAllowReuse { get; set; }
        public int PasswordMaximumAge { get; set; }
        public bool Errors { get; set; }
        public string ErrorText { get; set; }
    }
}
