// Stands in for the company's web services: main.asmx, the dashboard figures computed from the reports and expenses held.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace ObviLin.Server
{
    public partial class MainService
    {
        #region Dashboard
        /// <summary>
        /// "Misc": the submitted reports waiting for the user's approval, totals in the user's
        /// currency (the page adds them up).
        /// </summary>
        public DataSet spGet_ReportsToApprove(string Token)
        {
            var user = store.UserByToken(Token);
            var table = ReportTable(store["Reports"].AsEnumerable().Where(r => r.Field<int>("Status") == 1 && r.Field<long>("ApproverUserID") == user.Field<long>("ID")), 1);
            table.TableName = "Misc";
            foreach (DataRow r in table.Rows)
            {
                r["UserTotal"] = ReportExpenses(r.Field<long>("ID")).Where(e => !IsSplit(e)).Sum(e => InUserCurrency(user, e));
                r["CountryLetterCode"] = store.CurrencyByID(user.Field<long>("DefaultCurrencyID"))["CountryLetterCode"];
            }
            return Store.Reply(table);
        }

        /// <summary>
        /// "REPORTS": the user's own reports submitted and not yet approved, Total = the sum of
        /// their expenses.
        /// </summary>
        public DataSet spGet_MyPendingReports(string Token)
        {
            var user = store.UserByToken(Token);
            var table = ReportTable(store["Reports"].AsEnumerable().Where(r => r.Field<int>("Status") == 1 && r.Field<long>("AuthorUserID") == user.Field<long>("ID")), 1);
            table.TableName = "REPORTS";
            table.Columns.Add("Total", typeof(decimal));
            foreach (DataRow r in table.Rows)
                r["Total"] = r["UserTotal"];
            return Store.Reply(table);
        }

        /// <summary>
        /// Category totals of the calendar year periodYear and of the fiscal year that starts in
        /// periodYear (FiscalYears.FirstMonth of the company, January when none). viewFlag "a":
        /// expenses of submitted or approved reports, the whole company's for a user with
        /// accounting rights, else those the user approves; "u": the user's own expenses.
        /// "MISC" the two totals (DBNull when nothing), "AMTYEAR"/"AMTFISCALYEAR" one row per
        /// category, largest first, all in "Currency", the user's currency (InUserCurrency).
        /// </summary>
        public DataSet spGet_StartPageData4Pie(string Token, string viewFlag, int periodYear)
        {
            var user = store.UserByToken(Token);
            var expenses = viewFlag == "a" ? SubmittedExpenses(user) : OwnExpenses(user);
            var fiscalStart = new DateTime(periodYear, FiscalFirstMonth(user), 1);
            var year = expenses.Where(e => e.Field<DateTime>("DateIncurred").Year == periodYear).ToList();
            var fiscal = expenses.Where(e => e.Field<DateTime>("DateIncurred") >= fiscalStart && e.Field<DateTime>("DateIncurred") < fiscalStart.AddYears(1)).ToList();

            var misc = Store.NewTable("MISC", "AmtYear:Decimal", "AmtFiscalYear:Decimal");
            misc.Rows.Add(year.Count == 0 ? DBNull.Value : year.Sum(e => InUserCurrency(user, e)), fiscal.Count == 0 ? DBNull.Value : fiscal.Sum(e => InUserCurrency(user, e)));
            var currency = Store.NewTable("Currency", "CountryLetterCode");
            currency.Rows.Add(store.CurrencyByID(user.Field<long>("DefaultCurrencyID"))["CountryLetterCode"]);
            return Store.Reply(misc, CategoryTotals("AMTYEAR", "AmtYear", user, year), CategoryTotals("AMTFISCALYEAR", "AmtFiscalYear", user, fiscal), currency);
        }

        /// <summary>
        /// Days from a report's first expense to its submission, by month of submission over the
        /// last twelve months: "AveDays" the reports the user approves, "AveDays4Company" the
        /// company's; "AveDaysA" and "AveDays4CompanyA" the averages over those months (0 when
        /// none).
        /// </summary>
        public DataSet spGet_AveDays4Bar(string Token)
        {
            var user = store.UserByToken(Token);
            var from = new DateTime(DateTime.UtcNow.Year, DateTime.UtcNow.Month, 1).AddMonths(-11);
            var company = CompanyReports(user).Where(r => !r.IsNull("SubmittedDate") && r.Field<DateTime>("SubmittedDate") >= from)
                .Select(r => (Report: r, Days: DaysToSubmit(r))).Where(d => d.Days != null).ToList();
            var mine = company.Where(d => d.Report.Field<long>("ApproverUserID") == user.Field<long>("ID")).ToList();
            return Store.Reply(AveDaysByMonth("AveDays", mine), AveDaysByMonth("AveDays4Company", company), AveDays("AveDaysA", mine), AveDays("AveDays4CompanyA", company));
        }

        /// <summary>
        /// "Result": the user's own expenses summed by month (DateIncurred = the month's first day)
        /// for this and last year; "Currency": the user's currency code.
        /// </summary>
        public DataSet spGet_MyExpense4Bar(string Token)
        {
            var user = store.UserByToken(Token);
            int thisYear = DateTime.UtcNow.Year;
            var result = Store.NewTable("Result", "DateIncurred:DateTime", "MonthlyValue:Decimal");
            foreach (var month in OwnExpenses(user).Where(e => e.Field<DateTime>("DateIncurred").Year >= thisYear - 1 && e.Field<DateTime>("DateIncurred").Year <= thisYear)
                .GroupBy(e => new DateTime(e.Field<DateTime>("DateIncurred").Year, e.Field<DateTime>("DateIncurred").Month, 1)).OrderBy(g => g.Key))
                result.Rows.Add(month.Key, month.Sum(e => InUserCurrency(user, e)));
            var currency = Store.NewTable("Currency", "CountryLetterCode");
            currency.Rows.Add(store.CurrencyByID(user.Field<long>("DefaultCurrencyID"))["CountryLetterCode"]);
            return Store.Reply(result, currency);
        }

        /// <summary>
        /// The company's documents: "Links" those with a link, "Files" the uploaded files.
        /// </summary>
        public DataSet spGet_Settings_Documents_Store(string Token)
        {
            var user = store.UserByToken(Token);
            var links = Store.NewTable("Links", "ID:Int64", "DocumentTitle", "DocumentLink");
            var files = Store.NewTable("Files", "ID:Int64", "Filename", "mime");
            foreach (var d in CompanyDocuments(user))
            {
                if (d.IsNull("Filename"))
                    links.Rows.Add(d["ID"], d["DocumentTitle"], d["DocumentLink"]);
                else
                    files.Rows.Add(d["ID"], d["Filename"], d["mime"]);
            }
            return Store.Reply(links, files);
        }

        /// <summary>
        /// The address of one of the company's files on the company's server.
        /// </summary>
        public string spGet_HostedDocumentURL(string Token, long FileID, int Scale)
        {
            var user = store.UserByToken(Token);
            var file = CompanyDocuments(user).FirstOrDefault(d => d.Field<long>("ID") == FileID && !d.IsNull("Filename"));
            if (file == null)
                throw new SoapFault($"Document {FileID} was not found.");
            return "https://" + store.CompanyOf(user)["ServerAddress"] + "/documents/" + FileID + "/" + Uri.EscapeDataString(file.Field<string>("Filename"));
        }

        private IEnumerable<DataRow> CompanyDocuments(DataRow user)
        {
            return store["Documents"].AsEnumerable().Where(d => d.Field<long>("CompanyID") == user.Field<long>("CompanyID")).OrderBy(d => d.Field<long>("ID"));
        }

        private IEnumerable<DataRow> CompanyReports(DataRow user)
        {
            return store["Reports"].AsEnumerable().Where(r => store.UserByID(r.Field<long>("AuthorUserID"))?.Field<long>("CompanyID") == user.Field<long>("CompanyID"));
        }

        private List<DataRow> OwnExpenses(DataRow user)
        {
            return store["Expenses"].AsEnumerable().Where(e => e.Field<long>("AuthorID") == user.Field<long>("ID")).ToList();
        }

        private List<DataRow> SubmittedExpenses(DataRow user)
        {
            bool accounting = user.Field<string>("Permissions").Split(',').Any(p => p.Trim() == "Accounting Rights");
            var reports = CompanyReports(user).Where(r => r.Field<int>("Status") >= 1 && (accounting || r.Field<long>("ApproverUserID") == user.Field<long>("ID")))
                .Select(r => r.Field<long>("ID")).ToHashSet();
            return store["Expenses"].AsEnumerable().Where(e => reports.Contains(e.Field<long>("ReportID"))).ToList();
        }

        private int FiscalFirstMonth(DataRow user)
        {
            var row = store["FiscalYears"].AsEnumerable().FirstOrDefault(f => f.Field<long>("CompanyID") == user.Field<long>("CompanyID"));
            return row == null ? 1 : row.Field<int>("FirstMonth");
        }

        /// <summary>
        /// An expense's Total (held in its author's currency) in the user's currency, at the rate
        /// of its date (erGet_Exchange_Rate).
        /// </summary>
        private decimal InUserCurrency(DataRow user, DataRow e)
        {
            long from = store.UserByID(e.Field<long>("AuthorID")).Field<long>("DefaultCurrencyID");
            return Math.Round(e.Field<decimal>("Total") * ExchangeRate(e.Field<DateTime>("DateIncurred"), from, user.Field<long>("DefaultCurrencyID")), 2);
        }

        private DataTable CategoryTotals(string name, string column, DataRow user, List<DataRow> expenses)
        {
            var table = Store.NewTable(name, "CategoryTitle", column + ":Decimal");
            var categories = store["Categories"].AsEnumerable().ToDictionary(c => c.Field<long>("ID"), c => c.Field<string>("CategoryTitle"));
            foreach (var c in expenses.GroupBy(e => e.Field<long>("CategoryID")).Select(g => (Title: categories.GetValueOrDefault(g.Key, ""), Total: g.Sum(e => InUserCurrency(user, e))))
                .Where(c => c.Total != 0).OrderByDescending(c => c.Total).ThenBy(c => c.Title))
                table.Rows.Add(c.Title, c.Total);
            return table;
        }

        /// <summary>
        /// Whole days from the report's first expense to its submission; null for a report with no
        /// expenses.
        /// </summary>
        private double? DaysToSubmit(DataRow report)
        {
            var dates = store["Expenses"].AsEnumerable().Where(e => e.Field<long>("ReportID") == report.Field<long>("ID")).Select(e => e.Field<DateTime>("DateIncurred")).ToList();
            if (dates.Count == 0)
                return null;
            return Math.Max(0, (report.Field<DateTime>("SubmittedDate").Date - dates.Min().Date).TotalDays);
        }

        private static DataTable AveDaysByMonth(string name, List<(DataRow Report, double? Days)> reports)
        {
            var table = Store.NewTable(name, "DateIncurred:DateTime", "AveDays:Double");
            foreach (var month in reports.GroupBy(d => new DateTime(d.Report.Field<DateTime>("SubmittedDate").Year, d.Report.Field<DateTime>("SubmittedDate").Month, 1)).OrderBy(g => g.Key))
                table.Rows.Add(month.Key, Math.Round(month.Average(d => d.Days.Value), 2));
            return table;
        }

        private static DataTable AveDays(string name, List<(DataRow Report, double? Days)> reports)
        {
            var table = Store.NewTable(name, "AveDays:Double");
            table.Rows.Add(reports.Count == 0 ? 0 : Math.Round(reports.Average(d => d.Days.Value), 2));
            return table;
        }
        #endregion
    }
}
