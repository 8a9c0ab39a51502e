/*
 * Fetches dashboard data through MainService and reshapes it into category lists, report lists,
 * document lists and chart entries for the caller. Each public method follows the same sequence:
 * show the optional loading indicator, await one service call that returns a DataSet (or a
 * string), read named tables from it, pass the results to the completion callback, then hide the
 * indicator. Any exception, including one thrown inside the completion callback, reaches the catch
 * block, which hides the indicator, passes the exception to Popup.Error and invokes failed. The
 * methods are async void, so callers receive results only through callbacks and cannot await
 * completion.
 */
using System.Data;
using System.Linq;
using SharedCode.Entity;
using SharedCode.WebService;
using SkiaSharp;

namespace SharedCode.Controller
{
    class DashboardController
    {
        /// <summary>
        /// Created once in the constructor and shared by every load method on this instance.
        /// </summary>
        MainService mainService;

        public DashboardController()
        {
            mainService = new MainService();
        }

        /// <summary>
        /// Builds two pie-chart category lists, one for AmtYear and one for AmtFiscalYear, from the
        /// AMTYEAR and AMTFISCALYEAR tables. Percentages are computed against the grand totals read
        /// from the MISC table. The callback also receives those two totals and the currency letter
        /// code.
        /// </summary>
        public async void LoadPieChartData(string currentDashboardView, int periodYear, System.Action<System.Collections.Generic.List<CategoryEntity>, System.Collections.Generic.List<CategoryEntity>, decimal, decimal, string> completed = null, System.Action failed = null, Loading loading = null)
        {
            try
            {
                loading?.Show();

                DataSet ds = await mainService.spGet_StartPageData4Pie(currentDashboardView, periodYear);

                decimal AmtYear = 0, AmtFiscalYear = 0;

                // The totals default to 0 and keep that value when MISC has no rows or holds
                // DBNull, so the percentages below always divide by whatever value ends up here.
                if (ds.Tables["MISC"].Rows.Count > 0)
                {
                    if (ds.Tables["MISC"].Rows[0]["AmtYear"] != System.DBNull.Value)
                    {
                        AmtYear = (decimal)ds.Tables["MISC"].Rows[0]["AmtYear"];
                    }
                    if (ds.Tables["MISC"].Rows[0]["AmtFiscalYear"] != System.DBNull.Value)
                    {
                        AmtFiscalYear = (decimal)ds.Tables["MISC"].Rows[0]["AmtFiscalYear"];
                    }
                }

                System.Collections.Generic.List<CategoryEntity> List_AmtYear = new System.Collections.Generic.List<CategoryEntity>();
                System.Collections.Generic.List<CategoryEntity> List_AmtFiscalYear = new System.Collections.Generic.List<CategoryEntity>();

                int i = 0;
                decimal totalRest = 0;

                foreach (DataRow row in ds.Tables["AMTYEAR"].Rows)
                {
                    // Rows at indexes 0 through 10, the first eleven, become their own slices;
                    // every later row only adds to totalRest. A table with 15 rows therefore
                    // yields 11 slices plus one combined slice, and the pie never has more than 12
                    // slices.
                    if (i > 10)
                    {
                        totalRest = totalRest + (decimal)row["AmtYear"];
                    }
                    else
                    {
                        CategoryEntity item = new CategoryEntity();
                        item.CategoryTitle = (string)row["CategoryTitle"];
                        item.Total = (decimal)row["AmtYear"];
                        // The share is computed in decimal and then converted to double. For
                        // example, a Total of 250 against an AmtYear of 1000 gives 25.
                        item.Percent = (double)((item.Total / AmtYear) * 100);
                        List_AmtYear.Add(item);
                    }
                    i++;
                }
                //Add rest
                if (totalRest > 0)
                {
                    // The grouped slice is labelled with the localized text "m_014" and is added
                    // only when the overflow rows sum above zero, so tables with 11 or fewer rows
                    // get no extra slice.
                    CategoryEntity item = new CategoryEntity();
                    item.CategoryTitle = Lang.Text("m_014");
                    item.Total = totalRest;
                    item.Percent = (double)((item.Total / AmtYear) * 100);
                    List_AmtYear.Add(item);
                }

                // Both values must be reset here; otherwise the fiscal-year grouping would start
                // from the previous loop's index and remainder.
                i = 0;
                totalRest = 0;

                foreach (DataRow row in ds.Tables["AMTFISCALYEAR"].Rows)
                {
                    if (i > 10)
                    {
                        totalRest = totalRest + (decimal)row["AmtFiscalYear"];
                    }
                    else
                    {
                        CategoryEntity item = new CategoryEntity();
                        item.CategoryTitle = (string)row["CategoryTitle"];
                        item.Total = (decimal)row["AmtFiscalYear"];
                        item.Percent = (double)((item.Total / AmtFiscalYear) * 100);
                        List_AmtFiscalYear.Add(item);
                    }
                    i++;
                }

                //Add rest
                if (totalRest > 0)
                {
                    CategoryEntity item = new CategoryEntity();
                    item.CategoryTitle = Lang.Text("m_014");
                    item.Total = totalRest;
                    item.Percent = (double)((item.Total / AmtFiscalYear) * 100);
                    List_AmtFiscalYear.Add(item);
                }

                // The code stays empty when the Currency table has no rows and is passed to the
                // callback unchanged.
                string CountryLetterCode = "";

                if (ds.Tables["Currency"].Rows.Count > 0)
                {
                    CountryLetterCode = (string)ds.Tables["Currency"].Rows[0]["CountryLetterCode"];
                }

                // The completion callback runs before Hide. If the callback throws, the catch
                // block still hides the indicator and reports the error.
                completed?.Invoke(List_AmtYear, List_AmtFiscalYear, AmtYear, AmtFiscalYear, CountryLetterCode);

                loading?.Hide();
            }
            catch (System.Exception ex)
            {
                loading?.Hide();

                Popup.Error(ex);
                failed?.Invoke();
            }
        }

        /// <summary>
        /// Maps every row of the Misc table onto a ReportEntity and returns the list unchanged.
        /// </summary>
        public async void LoadReportsToApproveData(System.Action<System.Collections.Generic.List<ReportEntity>> completed = null, System.Action failed = null, Loading loading = null)
        {
            try
            {
                loading?.Show();

                DataSet ds = await mainService.spGet_ReportsToApprove();

                System.Collections.Generic.List<ReportEntity> List = Tools.CreateListFromTable<ReportEntity>(ds.Tables["Misc"]);

                completed?.Invoke(List);

                loading?.Hide();
            }
            catch (System.Exception ex)
            {
                loading?.Hide();

                Popup.Error(ex);
                failed?.Invoke();
            }
        }

        /// <summary>
        /// Loads the REPORTS table into ReportEntity objects and copies ReportID into ID on each
        /// one before returning the list.
        /// </summary>
        public async void LoadMyPendingReportsData(System.Action<System.Collections.Generic.List<ReportEntity>> completed = null, System.Action failed = null, Loading loading = null)
        {
            try
            {
                loading?.Show();

                DataSet ds = await mainService.spGet_MyPendingReports();

                System.Collections.Generic.List<ReportEntity> List = Tools.CreateListFromTable<ReportEntity>(ds.Tables["REPORTS"]);

                // ID is filled here because it is not set from the table by the mapping call
                // above.
                List.ForEach(r =>
                {
                    r.ID = r.ReportID;
                });

                completed?.Invoke(List);

                loading?.Hide();
            }
            catch (System.Exception ex)
            {
                loading?.Hide();

                Popup.Error(ex);
                failed?.Invoke();
            }
        }

        /// <summary>
        /// Produces two six-bar series of average days, covering the current month and the five
        /// months before it. The first series comes from the AveDays table and the second from
        /// AveDays4Company. The callback also receives the overall averages read from AveDaysA and
        /// AveDays4CompanyA.
        /// </summary>
        public async void LoadAveDaysData(System.Action<System.Collections.Generic.List<Microcharts.Entry>, float, System.Collections.Generic.List<Microcharts.Entry>, float> completed = null, System.Action failed = null, Loading loading = null)
        {
            try
            {
                loading?.Show();

                DataSet ds = await mainService.spGet_AveDays4Bar();

                System.Collections.Generic.List<DashboardEntity> AveDays = Tools.CreateListFromTable<DashboardEntity>(ds.Tables["AveDays"]);
                System.Collections.Generic.List<DashboardEntity> AveDays4Company = Tools.CreateListFromTable<DashboardEntity>(ds.Tables["AveDays4Company"]);

                float AveDaysVal, AveDays4CompanyVal;
                // Both summary tables need at least one row, or the exception goes to the catch
                // block. A value that cannot be parsed leaves the out variable at 0.
                float.TryParse(ds.Tables["AveDaysA"].Rows[0]["AveDays"].ToString(), out AveDaysVal);
                float.TryParse(ds.Tables["AveDays4CompanyA"].Rows[0]["AveDays"].ToString(), out AveDays4CompanyVal);

                System.Collections.Generic.List<Microcharts.Entry> entries = new System.Collections.Generic.List<Microcharts.Entry>();
                System.Collections.Generic.List<Microcharts.Entry> entries4Company = new System.Collections.Generic.List<Microcharts.Entry>();

                // Uses local time. With ia running from 5 down to 0, bars appear oldest first; in
                // a March run the labels go from October through March.
                System.DateTime Today = System.DateTime.Now;

                for (int ia = 5; ia >= 0; ia--)
                {
                    System.DateTime d = Today.AddMonths(-ia);

                    // Only the month number is compared, so a row from any year whose month
                    // matches is used. If several rows match, the first one in table order wins.
                    DashboardEntity averageDay = AveDays.Where(w => w.DateIncurred.Month == d.Month).FirstOrDefault();
                    if (averageDay == null)
                    {
                        // A month with no data still gets a zero-height bar with a label, which
                        // keeps the series at exactly six bars.
                        Microcharts.Entry bar = new Microcharts.Entry(0)
                        {
                            Label = Lang.ShortMonth(d),
                            Color = Colour.C_FF7E00.SKColor,
                        };
                        entries.Add(bar);
                    }
                    else
                    {
                        // Values below 0.01 get no value label. Other values are shown with two
                        // decimals, so 3.456 is displayed as "3.46".
                        Microcharts.Entry item = new Microcharts.Entry(averageDay.AveDays)
                        {
                            Label = Lang.ShortMonth(d),
                            ValueLabel = averageDay.AveDays < 0.01 ? null : averageDay.AveDays.ToString("0.00"),
                            Color = Colour.C_FF7E00.SKColor
                        };
                        entries.Add(item);
                    }

                    //4Company
                    DashboardEntity averageDay4Comp = AveDays4Company.Where(w => w.DateIncurred.Month == d.Month).FirstOrDefault();
                    if (averageDay4Comp == null)
                    {
                        Microcharts.Entry bar = new Microcharts.Entry(0)
                        {
                            Label = Lang.ShortMonth(d),
                            Color = Colour.C_9DC800.SKColor,
                        };
                        entries4Company.Add(bar);
                    }
                    else
                    {
                        Microcharts.Entry item = new Microcharts.Entry(averageDay4Comp.AveDays)
                        {
                            Label = Lang.ShortMonth(d),
                            ValueLabel = averageDay4Comp.AveDays < 0.01 ? null : averageDay4Comp.AveDays.ToString("0.00"),
                            Color = Colour.C_9DC800.SKColor
                        };
                        entries4Company.Add(item);
                    }
                }

                completed?.Invoke(entries
                        , AveDaysVal
                        , entries4Company
                        , AveDays4CompanyVal);

                loading?.Hide();
            }
            catch (System.Exception ex)
            {
                loading?.Hide();

                Popup.Error(ex);
                failed?.Invoke();
            }
        }

        /// <summary>
        /// Builds twelve two-value bars, one per calendar month, and two formatted monthly
        /// averages, all using the currency string taken from the first cell of the Currency table.
        /// </summary>
        public async void LoadMyExpenseData(System.Action<System.Collections.Generic.List<Microcharts.Entry>, string, string> completed = null, System.Action failed = null, Loading loading = null)
        {
            try
            {
                loading?.Show();

                DataSet ds = await mainService.spGet_MyExpense4Bar();

                System.Collections.Generic.List<DashboardEntity> Entities = Tools.CreateListFromTable<DashboardEntity>(ds.Tables["Result"]);

                string currency = (string)ds.Tables["Currency"].Rows[0][0];

                int thisYear = System.DateTime.UtcNow.Year;
                // The rows are split by the current UTC year. Index 0 of each bar holds rows from
                // any other year, and index 1 holds rows from the current year.
                System.Collections.Generic.List<DashboardEntity> MyExpense4Me = Entities.Where(w => w.DateIncurred.Year != thisYear).ToList();
                System.Collections.Generic.List<DashboardEntity> MyExpense4Company = Entities.Where(w => w.DateIncurred.Year == thisYear).ToList();

                System.Collections.Generic.List<Microcharts.Entry> entries = new System.Collections.Generic.List<Microcharts.Entry>();

                int countExpenses4Me = 0;
                int countExpensesCompany = 0;

                decimal allExpenses4Me = 0;
                decimal allExpenses4Company = 0;

                // The loop runs over months 1 through 12, regardless of the current date. Within
                // each month, only the earliest-dated row from each group is used.
                for (int i = 1; i <= 12; i++)
                {
                    float[] values = new float[2];
                    string[] valueLabels = new string[2];

                    //4Me

                    DashboardEntity expense4Me = MyExpense4Me.Where(w => w.DateIncurred.Month == i).OrderBy(o => o.DateIncurred).FirstOrDefault();

                    // A missing month contributes 0 with no label and is excluded from the count,
                    // so it does not lower the average.
                    if (expense4Me == null)
                    {
                        values[0] = 0;
                        valueLabels[0] = null;
                    }
                    else
                    {
                        values[0] = (float)expense4Me.MonthlyValue;
                        valueLabels[0] = Currency.GetCurrencyString(expense4Me.MonthlyValue, currency);
                        countExpenses4Me++;
                        allExpenses4Me = allExpenses4Me + expense4Me.MonthlyValue;
                    }

                    //4Company

                    DashboardEntity expense4Company = MyExpense4Company.Where(w => w.DateIncurred.Month == i).OrderBy(o => o.DateIncurred).FirstOrDefault();

                    if (expense4Company == null)
                    {
                        values[1] = 0;
                        valueLabels[1] = null;
                    }
                    else
                    {
                        values[1] = (float)expense4Company.MonthlyValue;
                        valueLabels[1] = Currency.GetCurrencyString(expense4Company.MonthlyValue, currency);
                        countExpensesCompany++;
                        allExpenses4Company = allExpenses4Company + expense4Company.MonthlyValue;
                    }

                    // The order of values, labels and colours is aligned by index: position 0 uses
                    // C_FF7E00 and position 1 uses C_9DC800.
                    Microcharts.Entry bar = new Microcharts.Entry(values)
                    {
                        Label = Lang.ShortMonth(i),
                        ValueLabels = valueLabels,
                        Colors = new SKColor[] { Colour.C_FF7E00.SKColor, Colour.C_9DC800.SKColor }
                    };

                    entries.Add(bar);
                }

                // Each average is the sum divided by the number of months that had data. For
                // example, months holding 100, 200 and 300 give 200. A count of zero yields 0
                // instead of dividing.
                completed?.Invoke(entries
                                , Currency.GetCurrencyString(countExpenses4Me == 0 ? 0 : allExpenses4Me / (decimal)countExpenses4Me, currency, true)
                                , Currency.GetCurrencyString(countExpensesCompany == 0 ? 0 : allExpenses4Company / (decimal)countExpensesCompany, currency, true));

                loading?.Hide();
            }
            catch (System.Exception ex)
            {
                loading?.Hide();

                Popup.Error(ex);
                failed?.Invoke();
            }
        }

        /// <summary>
        /// Maps the Links table to DocumentEntity objects and the Files table to FileEntity
        /// objects, then returns both lists through the callback.
        /// </summary>
        public async void GetDocuments(System.Action<System.Collections.Generic.List<DocumentEntity>, System.Collections.Generic.List<FileEntity>> callback = null, System.Action failed = null, Loading loading = null)
        {
            try
            {
                loading?.Show();

                DataSet ds = await mainService.spGet_Settings_Documents_Store();

                System.Collections.Generic.List<DocumentEntity> links = Tools.CreateListFromTable<DocumentEntity>(ds.Tables["Links"]);
                System.Collections.Generic.List<FileEntity> files = Tools.CreateListFromTable<FileEntity>(ds.Tables["Files"]);

                callback?.Invoke(links, files);

                loading?.Hide();
            }
            catch (System.Exception ex)
            {
                loading?.Hide();

                Popup.Error(ex);
                failed?.Invoke();
            }
        }

        /// <summary>
        /// Asks the service for the URL of the hosted document with the given id and passes the
        /// returned string to the callback without checking it.
        /// </summary>
        public async void GetDocumentURL(
            long fileId,
            System.Action<string> callback = null,
            System.Action failed = null,
            Loading loading = null)
        {
            try
            {
                loading?.Show();

                string url = await mainService.spGet_HostedDocumentURL(fileId);

                callback?.Invoke(url);

                loading?.Hide();
            }
            catch (System.Exception ex)
            {
                loading?.Hide();

                Popup.Error(ex);
                failed?.Invoke();
            }
        }
    }
}
