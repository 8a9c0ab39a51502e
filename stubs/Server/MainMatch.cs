// Stands in for the company's web services: main.asmx matching of receipts, card transactions, travel bookings and expenses.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace ObviLin.Server
{
    public partial class MainService
    {
        /// <summary>
        /// The kinds of item matched, as the app sends them (by name).
        /// </summary>
        public enum MatchItemType
        {
            None,
            Expense,
            Transaction,
            File,
            Travel,
        }

        private static readonly Dictionary<string, MatchItemType> idColumns = new()
        {
            { "ExpenseID", MatchItemType.Expense },
            { "TransactionID", MatchItemType.Transaction },
            { "FileID", MatchItemType.File },
            { "TravelID", MatchItemType.Travel },
        };

        private static readonly string[] matchColumns =
        {
            "ExpenseID:Int64", "TransactionID:Int64", "FileID:Int64", "TravelID:Int64", "DateIncurred:DateTime", "Vendor", "Total:Decimal", "CurrencyCode",
            "ReportID:Int64", "UserID:Int64", "ReportTitle", "CategoryTitle", "FileName", "mime", "PID:Int64", "Tax1:Decimal", "Tax2:Decimal",
            "URL_Scale1", "URL_Scale2", "HasAttachments:Boolean", "FolderName", "TransactionIcon:Int64", "TransactionType:Int32", "TransactionTemplateName",
            "TransactionIconURL", "InstitutionID", "InstitutionName", "TripType:Int32", "TripName", "IconCode",
        };

        /// <summary>
        /// "Selection": the user's open items of ItemType among ItemIDs; "Items": the user's open
        /// items of the other kinds (expenses only in open reports, and only those that lack an
        /// item of the selected kind when it is a transaction or a booking); "ExchangeRates".
        /// The app scores them with MatchScoring.
        /// </summary>
        public DataSet emGet_PossibleMatches(string Token, long AuthorID, List<long> ItemIDs, string ItemType)
        {
            var user = store.UserByToken(Token);
            long userID = SameCompanyUser(user, AuthorID).Field<long>("ID");
            if (!Enum.TryParse(ItemType, out MatchItemType type) || type == MatchItemType.None)
                throw new SoapFault($"Unknown item type {ItemType}.", true);

            var selection = Store.NewTable("Selection", matchColumns.Append("PossibleMatches:Boolean").ToArray());
            var items = Store.NewTable("Items", matchColumns.Concat(new[] { "GuessedCurrencyCode", "MatchScore:Decimal" }).ToArray());
            foreach (MatchItemType kind in new[] { MatchItemType.Expense, MatchItemType.Transaction, MatchItemType.File, MatchItemType.Travel })
            {
                foreach (var row in OpenItems(kind, userID))
                {
                    DataRow r;
                    if (kind == type && ItemIDs.Contains(row.Field<long>("ID")))
                    {
                        r = AddMatchRow(selection, kind, row);
                        r["PossibleMatches"] = false;
                    }
                    else if (kind != type && !(kind == MatchItemType.Expense && JoinedItem(type, row.Field<long>("ID")) != null))
                        r = AddMatchRow(items, kind, row);
                    else
                        continue;
                    // The receipt's picture, as the wallet hands it out (MainWallet.cs).
                    if (kind == MatchItemType.File)
                    {
                        r["URL_Scale1"] = FileURL(user, row, 1);
                        r["URL_Scale2"] = FileURL(user, row, 2);
                    }
                }
            }

            // The latest rate of each pair of currencies, by currency code.
            var rates = Store.NewTable("ExchangeRates", "FromCurrencyCode", "ToCurrencyCode", "ExchangeRate:Decimal", "DecimalPrecision:Int32");
            foreach (var pair in store["ExchangeRates"].AsEnumerable().GroupBy(r => (r.Field<long>("FromCurrencyID"), r.Field<long>("ToCurrencyID"))))
            {
                var from = store.CurrencyByID(pair.Key.Item1);
                var to = store.CurrencyByID(pair.Key.Item2);
                if (from != null && to != null)
                    rates.Rows.Add(from["CountryLetterCode"], to["CountryLetterCode"], pair.OrderBy(r => r.Field<DateTime>("RateDate")).Last()["Rate"], 2);
            }
            return Store.Reply(selection, items, rates);
        }

        /// <summary>
        /// Joins the given items into one expense: the expense given, or a new one in ReportID
        /// made from the items (date and vendor from the receipt, else the booking, else the
        /// transaction; the receipt's amount and currency, GuessedCurrency when the receipt has
        /// none; the total in the user's currency from the card transaction or the exchange
        /// rates). Each item then carries the expense's ID, so it is no longer open.
        /// "Expenses" row 0: the expense; "Report" row 0: its report.
        /// </summary>
        public DataSet emMatch(string Token, long AuthorID, long ReportID, string NewReportTitle, long ExpenseID, long TransactionID, long FileID, long TravelID, string GuessedCurrency)
        {
            var user = store.UserByToken(Token);
            var author = SameCompanyUser(user, AuthorID);
            long authorID = author.Field<long>("ID");

            var transaction = TransactionID > 0 ? OpenItem(MatchItemType.Transaction, authorID, TransactionID, "card transaction") : null;
            var file = FileID > 0 ? OpenItem(MatchItemType.File, authorID, FileID, "receipt") : null;
            var travel = TravelID > 0 ? OpenItem(MatchItemType.Travel, authorID, TravelID, "travel booking") : null;

            DataRow expense;
            if (ExpenseID > 0)
            {
                expense = OpenItem(MatchItemType.Expense, authorID, ExpenseID, "expense");
                if ((transaction != null && JoinedItem(MatchItemType.Transaction, ExpenseID) != null) || (travel != null && JoinedItem(MatchItemType.Travel, ExpenseID) != null))
                    throw new SoapFault($"Expense {ExpenseID} already has a card transaction or travel booking of its own.");
            }
            else
            {
                var report = store["Reports"].AsEnumerable().FirstOrDefault(r => r.Field<long>("ID") == ReportID && r.Field<long>("AuthorUserID") == authorID && r.Field<int>("Status") == 0);
                if (report == null)
                    throw new SoapFault("Choose an open report for the expense.");
                var sources = new[] { file, travel, transaction }.Where(r => r != null).ToList();
                if (sources.Count == 0)
                    throw new SoapFault("Nothing was given to match.");
                expense = NewMatchedExpense(author, report, sources, transaction, GuessedCurrency);
            }

            long expenseID = expense.Field<long>("ID");
            foreach (var item in new[] { transaction, file, travel }.Where(r => r != null))
                item["ExpenseID"] = expenseID;

            var reportRow = store["Reports"].AsEnumerable().First(r => r.Field<long>("ID") == expense.Field<long>("ReportID"));
            var reportTable = ReportTable(new[] { reportRow }, reportRow.Field<int>("Status"));
            reportTable.TableName = "Report";
            return Store.Reply(ExpenseReplyTable(expense), reportTable);
        }

        private DataRow NewMatchedExpense(DataRow author, DataRow report, List<DataRow> sources, DataRow transaction, string guessedCurrency)
        {
            object Pick(string column) => sources.Select(r => MatchValue(r, column)).FirstOrDefault(v => v != DBNull.Value) ?? DBNull.Value;

            var receipt = sources.FirstOrDefault(r => !r.IsNull("Total"));
            decimal receiptTotal = receipt == null ? 0 : receipt.Field<decimal>("Total");
            string userCurrency = store.CurrencyByID(author.Field<long>("DefaultCurrencyID")).Field<string>("CountryLetterCode");
            string currency = (receipt == null ? null : MatchValue(receipt, "CurrencyCode") as string) ?? (string.IsNullOrEmpty(guessedCurrency) ? userCurrency : guessedCurrency);
            var currencyRow = store["Currencies"].AsEnumerable().FirstOrDefault(c => c.Field<string>("CountryLetterCode") == currency);
            if (currencyRow == null)
                throw new SoapFault($"The currency {currency} is not used by the company.");

            // The card charge is what the user paid in the user's currency.
            decimal rate = Rate(currency, userCurrency);
            decimal total = Math.Round(receiptTotal * rate, 2);
            if (transaction != null && transaction.Field<string>("CurrencyCode") == userCurrency)
            {
                total = transaction.Field<decimal>("Total");
                if (receiptTotal != 0 && currency != userCurrency)
                    rate = Math.Round(total / receiptTotal, 6);
            }

            var expenses = store["Expenses"];
            var expense = expenses.NewRow();
            expense["ID"] = Store.NextID(expenses);
            expense["ReportID"] = report["ID"];
            expense["AuthorID"] = author["ID"];
            expense["CategoryID"] = 0L;
            expense["CurrencyID"] = currencyRow["ID"];
            expense["DateIncurred"] = Pick("DateIncurred") is DateTime date ? date : DateTime.Today;
            expense["VendorTitle"] = Pick("Vendor");
            expense["Description"] = Pick("TripName") as string ?? "";
            expense["Total"] = total;
            expense["ReceiptTotal"] = receiptTotal;
            expense["ExchangeRate"] = rate;
            // Columns other areas keep on expenses start at their type's zero.
            foreach (DataColumn c in expenses.Columns)
                if (expense.IsNull(c) && c.DataType.IsValueType && c.DataType != typeof(DateTime))
                    expense[c] = Activator.CreateInstance(c.DataType);
            expenses.Rows.Add(expense);
            return expense;
        }

        /// <summary>
        /// Units of ToCode per unit of FromCode: the latest rate kept for the pair (or the inverse
        /// of the reverse pair); 1 for the same currency or when no rate is kept.
        /// </summary>
        private decimal Rate(string fromCode, string toCode)
        {
            if (fromCode == toCode)
                return 1;
            long CurrencyID(string code) => store["Currencies"].AsEnumerable().FirstOrDefault(c => c.Field<string>("CountryLetterCode") == code)?.Field<long>("ID") ?? 0;
            DataRow Latest(long from, long to) => store["ExchangeRates"].AsEnumerable()
                .Where(r => r.Field<long>("FromCurrencyID") == from && r.Field<long>("ToCurrencyID") == to).OrderBy(r => r.Field<DateTime>("RateDate")).LastOrDefault();
            var direct = Latest(CurrencyID(fromCode), CurrencyID(toCode));
            if (direct != null)
                return direct.Field<decimal>("Rate");
            var inverse = Latest(CurrencyID(toCode), CurrencyID(fromCode));
            return inverse != null ? Math.Round(1 / inverse.Field<decimal>("Rate"), 6) : 1;
        }

        /// <summary>
        /// The user's items of a kind that can still be matched: card transactions neither
        /// expensed nor marked, wallet receipts not attached and not in the trash, travel
        /// bookings neither expensed, hidden nor cancelled, expenses in open reports.
        /// </summary>
        private IEnumerable<DataRow> OpenItems(MatchItemType kind, long userID)
        {
            switch (kind)
            {
                case MatchItemType.Transaction:
                    return store["Transactions"].AsEnumerable().Where(t => t.Field<long>("UserID") == userID && t.Field<long>("ExpenseID") == 0 && t.Field<int>("TransactionType") == 0);
                case MatchItemType.File:
                    return store["Files"].AsEnumerable().Where(f => f.Field<long>("UserID") == userID && f.Field<long>("ExpenseID") == 0 && f.IsNull("FlaggedForDeletion"));
                case MatchItemType.Travel:
                    return store["Travel"].AsEnumerable().Where(t => t.Field<long>("UserID") == userID && t.Field<long>("ExpenseID") == 0 && !t.Field<bool>("Hidden") && !t.Field<bool>("Cancelled"));
                default:
                    var open = store["Reports"].AsEnumerable().Where(r => r.Field<int>("Status") == 0).Select(r => r.Field<long>("ID")).ToList();
                    return store["Expenses"].AsEnumerable().Where(e => e.Field<long>("AuthorID") == userID && open.Contains(e.Field<long>("ReportID")));
            }
        }

        private DataRow OpenItem(MatchItemType kind, long userID, long id, string name)
        {
            return OpenItems(kind, userID).FirstOrDefault(r => r.Field<long>("ID") == id)
                ?? throw new SoapFault($"The {name} {id} was not found or is already matched.");
        }

        /// <summary>
        /// The transaction or travel booking already joined to the expense; null for the other kinds.
        /// </summary>
        private DataRow JoinedItem(MatchItemType kind, long expenseID)
        {
            string table = kind == MatchItemType.Transaction ? "Transactions" : kind == MatchItemType.Travel ? "Travel" : null;
            return table == null ? null : store[table].AsEnumerable().FirstOrDefault(r => r.Field<long>("ExpenseID") == expenseID);
        }

        /// <summary>
        /// A store row's value under the name the match tables use (DBNull when it has none).
        /// </summary>
        private object MatchValue(DataRow row, string column)
        {
            switch (row.Table.TableName + "." + column)
            {
                case "Travel.DateIncurred":
                    column = "StartDate";
                    break;
                case "Expenses.Vendor":
                    column = "VendorTitle";
                    break;
                case "Files.FileName":
                    column = "Filename";
                    break;
                case "Expenses.CurrencyCode":
                    return store.CurrencyByID(row.Field<long>("CurrencyID"))?["CountryLetterCode"] ?? DBNull.Value;
                case "Expenses.Total":
                    if (!row.IsNull("ReceiptTotal"))
                        column = "ReceiptTotal";
                    break;
                case "Expenses.ReportTitle":
                    return store["Reports"].AsEnumerable().First(r => r.Field<long>("ID") == row.Field<long>("ReportID"))["ReportTitle"];
                case "Expenses.CategoryTitle":
                    return store["Categories"].AsEnumerable().FirstOrDefault(c => c.Field<long>("ID") == row.Field<long>("CategoryID"))?["CategoryTitle"] ?? DBNull.Value;
                case "Expenses.UserID":
                    column = "AuthorID";
                    break;
                case "Transactions.TransactionIcon":
                    // The match card reads the icon of every transaction.
                    return row.Table.Columns.Contains(column) && !row.IsNull(column) ? row[column] : 0L;
            }
            return row.Table.Columns.Contains(column) ? row[column] : DBNull.Value;
        }

        private DataRow AddMatchRow(DataTable table, MatchItemType kind, DataRow row)
        {
            var r = table.NewRow();
            foreach (DataColumn c in table.Columns)
            {
                if (idColumns.TryGetValue(c.ColumnName, out var idKind))
                    r[c] = idKind == kind ? row["ID"] : DBNull.Value;
                else if (c.ColumnName != "PossibleMatches" && c.ColumnName != "GuessedCurrencyCode" && c.ColumnName != "MatchScore")
                    r[c] = MatchValue(row, c.ColumnName);
            }
            table.Rows.Add(r);
            return r;
        }

        private DataTable ExpenseReplyTable(DataRow expense)
        {
            var table = Store.NewTable("Expenses", "ID:Int64", "ReportID:Int64", "AuthorID:Int64", "TransactionID:Int64", "CategoryID:Int64", "CategoryTitle", "DateIncurred:DateTime",
                "VendorTitle", "Description", "CurrencyID:Int64", "CurrencyCode", "ReceiptTotal:Decimal", "ExchangeRate:Decimal", "Total:Decimal");
            var transaction = JoinedItem(MatchItemType.Transaction, expense.Field<long>("ID"));
            table.Rows.Add(expense["ID"], expense["ReportID"], expense["AuthorID"], transaction?["ID"] ?? 0L, expense["CategoryID"], MatchValue(expense, "CategoryTitle"), expense["DateIncurred"],
                expense["VendorTitle"], expense["Description"], expense["CurrencyID"], MatchValue(expense, "CurrencyCode"), MatchValue(expense, "Total"),
                expense["ExchangeRate"], expense["Total"]);
            return table;
        }
    }
}
