/*
 * Describes one tax: its title, rate and country, the amount applied to an expense with an upper
 * limit, and flags for selection and manual change.
 */
using System;

namespace SharedCode.Entity
{
    public class TaxEntity : BaseEntity
    {
        public long ID { get; set; }
        public decimal Value { get; set; }
        public String TaxTitle { get; set; }
        public decimal TaxRate { get; set; }
        public long CountryID { get; set; }
        public bool Checked { get; set; }
        public decimal MaximumValue { get; set; }
        public decimal ExpenseTaxTotal { get; set; }
        public bool ManualChanged { get; set; }
    }
}
