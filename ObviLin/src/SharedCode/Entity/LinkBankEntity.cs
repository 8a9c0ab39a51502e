using System;

namespace SharedCode.Entity
{
    /// <summary>
    /// One bank or card account linked through Plaid.
    /// </summary>
    public class LinkBankEntity : BaseEntity
    {
        public long PlaidID { get; set; }
        public string InstitutionName { get; set; }
        public string AccountName { get; set; }
        public DateTime LastLogDate { get; set; }
    }
}
