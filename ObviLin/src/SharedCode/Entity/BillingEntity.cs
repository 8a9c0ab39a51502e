using System;
using System.Linq;

namespace SharedCode.Entity
{
    /// <summary>
    /// The company's billing address and the credit card it is billed to.
    /// </summary>
    public class BillingEntity : BaseEntity
    {
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string City { get; set; }
        public string Province { get; set; }
        public string PostalCode { get; set; }
        public string Country { get; set; }
        public bool BillCreditCard { get; set; }
        public string CreditCardType { get; set; }
        public string CreditCardNumber { get; set; }
        public string CreditCardName { get; set; }
        public int CreditCardExpiryMonth { get; set; }
        public int CreditCardExpiryYear { get; set; }

        /// <summary>
        /// Every digit but the last four is masked, in groups of four: "4111111111111111" gives
        /// "**** **** **** 1111".
        /// </summary>
        public string CreditCardNumber4Display()
        {
            var digits = new string((CreditCardNumber ?? "").Where(c => c != ' ').ToArray());
            if (digits.Length > 4)
            {
                digits = new string('*', digits.Length - 4) + digits.Substring(digits.Length - 4);
            }
            var groups = Enumerable.Range(0, (digits.Length + 3) / 4).Select(i => digits.Substring(i * 4, Math.Min(4, digits.Length - i * 4)));
            return string.Join(" ", groups);
        }

        /// <summary>
        /// "MM/YY", for example month 3 and year 2027 give "03/27"; empty while neither is set.
        /// </summary>
        public string CreditCardExpiry4Display()
        {
            if (CreditCardExpiryMonth == 0 && CreditCardExpiryYear == 0)
            {
                return "";
            }
            return string.Format("{0:00}/{1:00}", CreditCardExpiryMonth, CreditCardExpiryYear % 100);
        }

        public string CreditCardName4Display()
        {
            return (CreditCardName ?? "").ToUpper();
        }
    }
}
