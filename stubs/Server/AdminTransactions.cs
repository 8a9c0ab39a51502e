// Stands in for the company's web services: admin.asmx's transaction types, payment types and the company's Plaid setting.
using System;
using System.Data;
using System.Globalization;
using System.Linq;

namespace ObviLin.Server
{
    public partial class AdminService
    {
        #region Transactions
        /// <summary>
        /// Sets the type (0 none, 1 personal, 2 cash advance, 3 cash advance return, 4 deleted) of
        /// the open transactions of the CSV; false when one of them is not an open transaction of
        /// the token user's company.
        /// </summary>
        public bool trSetTransactionType(string Token, string TransactionIDs, int TransactionType)
        {
            var user = store.UserByToken(Token);
            if (TransactionType < 0 || TransactionType > 4)
                throw new SoapFault($"Unknown transaction type {TransactionType}.");
            var ids = (TransactionIDs ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries).Select(s => long.Parse(s.Trim(), CultureInfo.InvariantCulture)).ToList();
            var transactions = store["Transactions"].AsEnumerable().Where(t => ids.Contains(t.Field<long>("ID")) && t.Field<long>("ExpenseID") == 0
                && store.UserByID(t.Field<long>("UserID")).Field<long>("CompanyID") == user.Field<long>("CompanyID")).ToList();
            if (ids.Count == 0 || transactions.Count != ids.Distinct().Count())
                return false;
            transactions.ForEach(t => t["TransactionType"] = TransactionType);
            return true;
        }

        /// <summary>
        /// Tables[0]: the company's payment types for an account kind (1 company card not settled,
        /// 2 reimbursed by the company, 3 reimbursed between employees).
        /// </summary>
        public DataSet trGet_PaymentTypes(string Token, int Account)
        {
            var user = store.UserByToken(Token);
            var table = Store.NewTable("PaymentTypes", "ID:Int64", "PaymentTypeTitle");
            foreach (var p in store["PaymentTypes"].AsEnumerable().Where(p => p.Field<long>("CompanyID") == user.Field<long>("CompanyID") && p["SettlementType"] as int? == Account).OrderBy(p => p.Field<long>("ID")))
                table.Rows.Add(p["ID"], p["PaymentTypeTitle"]);
            return Store.Reply(table);
        }
        #endregion

        #region Plaid
        /// <summary>
        /// What turning Plaid on means for the company, shown before an administrator does it.
        /// </summary>
        public string smGet_PlaidEnabledNotice(string Token)
        {
            var company = store.CompanyOf(store.UserByToken(Token));
            return $"Every user of {company["CompanyName"]} will be able to link a bank or credit card and import its transactions. {company["PlaidPricing"]}";
        }

        /// <summary>
        /// Row 0: the company's labels (PlaidPricing: the price of bank linking).
        /// </summary>
        public DataSet smGet_Company_Info_Communications_Report_Labels(string Token)
        {
            var company = store.CompanyOf(store.UserByToken(Token));
            var table = Store.NewTable("Labels", "CompanyName", "PlaidPricing");
            table.Rows.Add(company["CompanyName"], company["PlaidPricing"]);
            return Store.Reply(table);
        }

        /// <summary>
        /// Turns Plaid on or off for the company (Plaid administrators only); the intro is not
        /// shown again once it is on.
        /// </summary>
        public bool smChange_Company_PlaidEnabled(string Token, bool PlaidEnabled)
        {
            var user = store.UserByToken(Token);
            if (!user.Field<bool>("IsPlaidAdmin"))
                throw new SoapFault("Only a Plaid administrator can change this setting.");
            var company = store.CompanyOf(user);
            company["PlaidEnabled"] = PlaidEnabled;
            if (PlaidEnabled)
                company["ShowPlaidIntro"] = false;
            return true;
        }
        #endregion
    }
}
