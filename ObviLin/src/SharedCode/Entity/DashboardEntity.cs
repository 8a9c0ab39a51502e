/*
 * Holds one dashboard point: a date, a monthly amount and an average day count.
 */
using System;

namespace SharedCode.Entity
{
    public class DashboardEntity : BaseEntity
    {
        public DateTime DateIncurred { get; set; }

        public decimal MonthlyValue { get; set; }

        /// <summary>
        /// Write-only alias: assigning monthlyValue stores into MonthlyValue, and there is no
        /// getter to read it back.
        /// </summary>
        public decimal monthlyValue
        {
            set { MonthlyValue = value; }
        }

        public float AveDays { get; set; }
    }
}
