/*
 * Finds and records matches among receipts, transactions, expenses and travel bookings. The
 * CheckMatches overloads collect item IDs and call GetPossibleMatches, which fetches a DataSet
 * with "Selection" and "Items" tables, flags it through MatchScoring against Session.MinMatchRate,
 * and returns the flagged selections together with that DataSet. The caller keeps the DataSet and
 * passes it to GetPossibleMatchList to score candidate items for one selection. After VerifyMatch
 * stores a match, RemoveMatchedItem drops the matched rows from the DataSet in place and flags it
 * again.
 */
using telleNor;
using SharedCode.Entity;
using SharedCode.WebService;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace SharedCode.Controller
{
    class VerifyMatchController
    {
        /// <summary>
        /// One MainService serves both the lookups and the match call of this controller.
        /// </summary>
        private readonly MainService mainService;

        public VerifyMatchController()
        {
            mainService = new MainService();
        }

        /// <summary>
        /// The overloads differ only in the item type and the user ID source: receipts use the
        /// viewed wallet user, transactions the viewed transactions user, expenses an explicit
        /// userId, and travel the viewed travel bookings user. When the lookup fails, the callback
        /// receives null.
        /// </summary>
        public async void CheckMatches(List<ReceiptEntity> dataList, Action<List<VerifyDataEntity>> callback)
        {
            List<long> ids = new List<long>();
            ids = dataList.Select(s => s.ID).ToList();

            var (result, _) = await GetPossibleMatches(Session.ViewingWalletOfUserID, ids, PossibleMatchesItemTypeEnum.File);
            callback?.Invoke(result);
        }

        public async void CheckMatches(List<TransactionEntity> dataList, Action<List<VerifyDataEntity>> callback)
        {
            List<long> ids = new List<long>();
            ids = dataList.Select(s => s.ID).ToList();

            var (result, _) = await GetPossibleMatches(Session.ViewingTransactionsOfUserID, ids, PossibleMatchesItemTypeEnum.Transaction);
            callback?.Invoke(result);
        }

        public async void CheckMatches(long userId, List<ExpenseEntity> dataList, Action<List<VerifyDataEntity>> callback)
        {
            List<long> ids = new List<long>();
            ids = dataList.Select(s => s.ID).ToList();

            var (result, _) = await GetPossibleMatches(userId, ids, PossibleMatchesItemTypeEnum.Expense);
            callback?.Invoke(result);
        }

        public async void CheckMatches(List<TravelEntity> dataList, Action<List<VerifyDataEntity>> callback)
        {
            List<long> ids = new List<long>();
            ids = dataList.Select(s => s.ID).ToList();

            var (result, _) = await GetPossibleMatches(Session.ViewingTravelBookingsOfUserID, ids, PossibleMatchesItemTypeEnum.Travel);
            callback?.Invoke(result);
        }

        public async Task<(List<VerifyDataEntity> list, DataSet dataSet)> GetPossibleMatches(long userId, List<long> itemIds, PossibleMatchesItemTypeEnum verifyType, Loading loading = null)
        {
            try
            {
                loading?.Show();
                // A zero user ID is rejected before any request. The resulting exception is logged
                // and (null, null) is returned.
                if (userId == 0)
                {
                    throw new Exception("UserID is empty");
                }

                var ds_results = await mainService.emGet_PossibleMatches(userId, itemIds, verifyType);
                // FlagPossibleMatches writes the PossibleMatches flags into ds_results itself. The
                // filter below reads them, and the same DataSet is returned, so later calls see
                // the flags.
                MatchScoring.FlagPossibleMatches(ds_results, (decimal)Session.MinMatchRate);
                var list = Tools.CreateListFromTable<VerifyDataEntity>(ds_results.Tables["Selection"]);
                list = list.Where(w => w.PossibleMatches).ToList();
                loading?.Hide();
                return (list, ds_results);
            }
            catch (Exception ex)
            {
                loading?.Hide();
                DbController.AddError(ex);
            }

            return (null, null);
        }

        /// <summary>
        /// Picks the Selection row whose four IDs all equal those of data. Without data, or with no
        /// equal row, row 0 is used. That row's scores are written into the Items table, and only
        /// items scoring at least MinMatchRate are returned, so a score equal to the rate is kept.
        /// </summary>
        public List<VerifyDataEntity> GetPossibleMatchList(DataSet ds, VerifyDataEntity data = null)
        {
            try
            {
                int row = 0;

                if (data != null)
                {
                    for (int i = 0; i < ds.Tables["Selection"].Rows.Count; i++)
                    {
                        var ve = Tools.CreateItemFromRow<VerifyDataEntity>(ds.Tables["Selection"].Rows[i]);
                        if (ve.ExpenseID == data.ExpenseID && ve.TransactionID == data.TransactionID 
                            && ve.FileID == data.FileID && ve.TravelID == data.TravelID)
                        {
                            row = i;
                            break;
                        }
                    }
                }

                // With an empty Selection table no scoring happens, and Items are filtered on the
                // scores they already carry.
                if (ds.Tables["Selection"].Rows.Count > row)
                {
                    MatchScoring.UpdateMatchScores(ds.Tables["Selection"].Rows[row], ds);
                }

                var list = Tools.CreateListFromTable<VerifyDataEntity>(ds.Tables["Items"]);
                list = list.Where(w => w.MatchScore >= Session.MinMatchRate).ToList();
                return list;
            }
            catch (Exception ex)
            {
                DbController.AddError(ex);
            }

            return null;
        }

        /// <summary>
        /// Changes the passed DataSet in place and returns it. IDs of zero or less are ignored, and
        /// a row goes if any single positive ID matches it. For example, expenseId 5 with
        /// transactionId 9 removes every row with ExpenseID 5 and every row with TransactionID 9.
        /// </summary>
        public (List<VerifyDataEntity> list, DataSet dataSet) RemoveMatchedItem(DataSet ds, long expenseId, long transactionId, long fileId, long travelId)
        {
            // Walks backwards so that RemoveAt does not shift rows that are still to be visited.
            for (int i = ds.Tables["Items"].Rows.Count - 1; i >= 0; i--)
            {
                var row = ds.Tables["Items"].Rows[i];
                // The cast needs the column to hold Int64. This method has no try, so a failed
                // cast reaches the caller.
                if (expenseId > 0 && row["ExpenseID"] != DBNull.Value && expenseId == (long)row["ExpenseID"])
                {
                    ds.Tables["Items"].Rows.RemoveAt(i);
                }
                else if (transactionId > 0 && row["TransactionID"] != DBNull.Value && transactionId == (long)row["TransactionID"])
                {
                    ds.Tables["Items"].Rows.RemoveAt(i);
                }
                else if (fileId > 0 && row["FileID"] != DBNull.Value && fileId == (long)row["FileID"])
                {
                    ds.Tables["Items"].Rows.RemoveAt(i);
                }
                else if (travelId > 0 && row["TravelID"] != DBNull.Value && travelId == (long)row["TravelID"])
                {
                    ds.Tables["Items"].Rows.RemoveAt(i);
                }
            }

            for (int i = ds.Tables["Selection"].Rows.Count - 1; i >= 0; i--)
            {
                var row = ds.Tables["Selection"].Rows[i];
                if (expenseId > 0 && row["ExpenseID"] != DBNull.Value && expenseId == (long)row["ExpenseID"])
                {
                    ds.Tables["Selection"].Rows.RemoveAt(i);
                }
                else if (transactionId > 0 && row["TransactionID"] != DBNull.Value && transactionId == (long)row["TransactionID"])
                {
                    ds.Tables["Selection"].Rows.RemoveAt(i);
                }
                else if (fileId > 0 && row["FileID"] != DBNull.Value && fileId == (long)row["FileID"])
                {
                    ds.Tables["Selection"].Rows.RemoveAt(i);
                }
                else if (travelId > 0 && row["TravelID"] != DBNull.Value && travelId == (long)row["TravelID"])
                {
                    ds.Tables["Selection"].Rows.RemoveAt(i);
                }
            }

            // Flags are recomputed after the removals, and selections no longer flagged are then
            // dropped from the table.
            MatchScoring.FlagPossibleMatches(ds, (decimal)Session.MinMatchRate);

            for (int i = ds.Tables["Selection"].Rows.Count - 1; i >= 0; i--)
            {
                if (!(bool)ds.Tables["Selection"].Rows[i]["PossibleMatches"])
                {
                    ds.Tables["Selection"].Rows.RemoveAt(i);
                }
            }

            var list = Tools.CreateListFromTable<VerifyDataEntity>(ds.Tables["Selection"]);
            list = list.Where(w => w.PossibleMatches).ToList();
            return (list, ds);
        }

        /// <summary>
        /// Records the match through emMatch, passing null as its third argument, and returns the
        /// first Expenses row and the first Report row. On failure it hides the Loading, shows the
        /// error and returns (null, null).
        /// </summary>
        public async Task<(ExpenseEntity expense, ReportEntity report)> VerifyMatch(long authorId, long reportId, long expenseId, long transactionId, long fileId, long travelId = 0, string guessedCurrency = null, Loading loading = null)
        {
            try
            {
                loading?.Show();

                var ds = await mainService.emMatch(authorId, reportId, null, expenseId, transactionId, fileId, travelId, guessedCurrency);
                var item = Tools.CreateItemFromRow<ExpenseEntity>(ds.Tables["Expenses"].Rows[0]);
                var item2 = Tools.CreateItemFromRow<ReportEntity>(ds.Tables["Report"].Rows[0]);
                loading?.Hide();
                return (item, item2);
            }
            catch (Exception ex)
            {
                loading?.Hide();
                Popup.Error(ex);
            }

            return (null, null);
        }
    }
}
