// Stands in for the company's web services: admin.asmx, the company's billing address and credit card.
using System;
using System.Data;
using System.Linq;

namespace ObviLin.Server
{
    public partial class AdminService
    {
        #region Billing
        /// <summary>
        /// Row 0: the billing record of the token user's company (empty when it has none); the card
        /// number comes back masked but for its last four digits.
        /// </summary>
        public DataSet GetCompanyInfo_AddressCC(string Token)
        {
            var user = store.UserByToken(Token);
            var table = Store.NewTable("Billing", "Address1", "Address2", "City", "Province", "PostalCode", "Country", "BillCreditCard:Boolean",
                "CreditCardType", "CreditCardNumber", "CreditCardName", "CreditCardExpiryMonth:Int32", "CreditCardExpiryYear:Int32");
            var b = Billing(user);
            if (b == null)
            {
                table.Rows.Add("", "", "", "", "", "", false, "", "", "", 0, 0);
            }
            else
            {
                string number = b.Field<string>("CreditCardNumber") ?? "";
                table.Rows.Add(b["Address1"], b["Address2"], b["City"], b["Province"], b["PostalCode"], b["Country"], b["BillCreditCard"],
                    b["CreditCardType"], number.Length > 4 ? new string('*', number.Length - 4) + number.Substring(number.Length - 4) : number, b["CreditCardName"], b["CreditCardExpiryMonth"], b["CreditCardExpiryYear"]);
            }
            return Store.Reply(table);
        }

        /// <summary>
        /// Stores the billing record of the token user's company. A masked number (as handed out)
        /// keeps the stored number and type; a two-digit year is taken as 20YY. A fault names the
        /// first card field that is missing or not valid. A valid card ends the company's
        /// credit-card reminder.
        /// </summary>
        public bool UpdateCompanyInfo_AddressCC(string Token, string Address1, string Address2, string City, string Province, string PostalCode, string Country, bool BillCreditCard,
            string CreditCardType, string CreditCardNumber, string CreditCardName, int CreditCardExpiryMonth, int CreditCardExpiryYear)
        {
            var user = store.UserByToken(Token);
            var b = Billing(user);
            bool masked = (CreditCardNumber ?? "").Contains('*');
            string number = masked ? b?.Field<string>("CreditCardNumber") : (CreditCardNumber ?? "").Replace(" ", "");
            if (CreditCardExpiryYear < 100)
                CreditCardExpiryYear += 2000;

            if (string.IsNullOrWhiteSpace(CreditCardName))
                throw new SoapFault("The name on the card is required.");
            if (string.IsNullOrEmpty(number) || number.Length < 12 || number.Length > 19 || !number.All(char.IsDigit))
                throw new SoapFault("The card number is not valid.");
            if (CreditCardExpiryMonth < 1 || CreditCardExpiryMonth > 12 || new DateTime(CreditCardExpiryYear, CreditCardExpiryMonth, 1).AddMonths(1) <= DateTime.UtcNow.Date)
                throw new SoapFault("The card has expired or its expiry date is not valid.");

            if (b == null)
            {
                b = store["Billing"].NewRow();
                b["CompanyID"] = user["CompanyID"];
                store["Billing"].Rows.Add(b);
            }
            b["Address1"] = Address1 ?? "";
            b["Address2"] = Address2 ?? "";
            b["City"] = City ?? "";
            b["Province"] = Province ?? "";
            b["PostalCode"] = PostalCode ?? "";
            b["Country"] = Country ?? "";
            b["BillCreditCard"] = BillCreditCard;
            if (!masked)
            {
                b["CreditCardType"] = CreditCardType ?? "";
                b["CreditCardNumber"] = number;
            }
            b["CreditCardName"] = CreditCardName.Trim();
            b["CreditCardExpiryMonth"] = CreditCardExpiryMonth;
            b["CreditCardExpiryYear"] = CreditCardExpiryYear;
            store.CompanyOf(user)["CreditCardReminder"] = false;
            return true;
        }

        private DataRow Billing(DataRow user)
        {
            return store["Billing"].AsEnumerable().FirstOrDefault(b => b.Field<long>("CompanyID") == user.Field<long>("CompanyID"));
        }
        #endregion
    }
}
