/*
 * Wraps service calls for the transaction list, transaction typing, the personal trash, and the
 * Plaid entries, templates and per-user permissions. Most methods show an optional Loading, call
 * one service method, turn the returned DataSet into entities with Tools.CreateListFromTable or
 * CreateItemFromRow, hide the Loading and return. On an exception they hide it, call Popup.Error
 * and return null, false or the list built so far. Methods that need confirmation first open a
 * Popup and run the service call inside the chosen action, reporting through callbacks instead of
 * a return value. The user whose data is read comes from Session.ViewingTransactionsOfUserID, or
 * from Session.UserID for the badge.
 */
using System.Data;
using System.Threading.Tasks;
using SharedCode.Entity;
using SharedCode.WebService;
using System.Collections.Generic;
using System;

namespace SharedCode.Controller
{
    class TransactionController
    {
        /// <summary>
        /// Both services are created once per controller. Plaid, trash and badge calls go through
        /// mainService, while typing and payment types go through adminService.
        /// </summary>
        MainService mainService;
        AdminService adminService;
        public TransactionController()
        {
            mainService = new MainService();
            adminService = new AdminService();
        }

        /// <summary>
        /// Passes the count from emGetItemCount for Session.UserID to callback, narrowed to int. On
        /// error the stack trace is written to the console and callback is not called.
        /// </summary>
        public async void RefreshBadge(Action<int> callback)
        {
            try
            {
                long result = await mainService.emGetItemCount(Session.UserID, 1);
                callback((int)result);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.StackTrace);
            }
        }
        
        /// <summary>
        /// Returns the transactions plus two company flags, which are read only in normal mode; in
        /// trash mode both flags stay false. On error the tuple is (null, false, false).
        /// </summary>
        public async Task<(List<TransactionEntity> obj, bool settingAllowTransactionModifications, bool plaidEnabled)> GetTransactionList(bool isTrashMode, Loading loading = null)
        {
            try
            {
                loading?.Show();
                DataSet ds = null;
                bool allowTransactionModifications = false;
                bool PlaidEnabled = false;

                if (isTrashMode)
                {
                    ds = await mainService.trGetTransactionsPersonal(Session.ViewingTransactionsOfUserID);
                }
                else
                {
                    ds = await mainService.trGetTransactionsByUser(Session.ViewingTransactionsOfUserID);
                    // Both flags come from row 0 of the CompanySettings table. If the table is
                    // missing, its null Rows access throws; if it has no rows, the index throws.
                    // Either way the error path runs.
                    allowTransactionModifications = (bool)ds.Tables["CompanySettings"].Rows[0]["AllowTransactionModifications"];
                    PlaidEnabled = (bool)ds.Tables["CompanySettings"].Rows[0]["PlaidEnabled"];
                    // Plaid is offered only when the company enables it and Session.HidePlaid is
                    // false.
                    PlaidEnabled = PlaidEnabled && !Session.HidePlaid;
                }

                List<TransactionEntity> items = Tools.CreateListFromTable<TransactionEntity>(ds.Tables["Transactions"]);
                loading?.Hide();
                return (items, allowTransactionModifications, PlaidEnabled);
            }
            catch (Exception ex)
            {
                loading?.Hide();
                Popup.Error(ex);
            }
            return (null, false, false);
        }

        /// <summary>
        /// Several ids are treated as a batch that needs confirmation in a popup, while a single id
        /// is sent at once. cb receives the service's bool result.
        /// </summary>
        public async void SetTransactionType(string transactionIds, TransactionType transactionType, Action<bool> cb, Loading loading = null, string title = "")
        {            
            try
            {
                // Example: "12,15" finds the comma at index 2 and asks first, while "12" gives -1
                // and is sent directly. A null transactionIds throws here and is shown by the
                // outer catch.
                if (transactionIds.IndexOf(",") > 0)
                {
                    // The popup offers a single action; if it is never chosen, neither the service
                    // call nor cb runs.
                    Popup.Action(title, Lang.Text("m_355"), new PopupAction[]
                    {
                        Popup.AlertAction(
                                            Lang.Text("m_323"),
                                            async () =>
                                              {
                                                  try
                                                  {
                                                      loading?.Show();
                                                      // Exceptions thrown inside this popup callback
                                                      // happen after the surrounding try has returned,
                                                      // so they are caught here.
                                                      bool res = await adminService.trSetTransactionType(transactionIds, (int)transactionType);
                                                      loading?.Hide();
                                                      cb.Invoke(res);
                                                  }
                                                  catch (Exception ex)
                                                  {
                                                      loading?.Hide();
                                                      Popup.Error(ex);
                                                  }
                                               }
                        )
                    });
                }
                else
                {
                    loading?.Show();
                    bool result = await adminService.trSetTransactionType(transactionIds, (int)transactionType);
                    loading?.Hide();
                    cb.Invoke(result);
                }
            }
            catch (Exception ex)
            {
                loading?.Hide();
                Popup.Error(ex);
            }

        }

        /// <summary>
        /// Empties the whole personal trash of the user being viewed, only after a destructive
        /// confirmation. Errors in the confirmed call fall outside this try and are caught inside it.
        /// </summary>
        public void DeleteTransactionsPersonal(Action<bool> cb, Loading loading = null)
        {
            try
            {
                Popup.Action(Lang.Text("m_355"), new PopupAction[]
                {
                    Popup.AlertAction(
                                        Lang.Text("m_674"),
                                        async () =>
                                          {
                                              try
                                              {
                                                  loading?.Show();
                                                  bool res = await mainService.trDeleteTransactionsPersonal(Session.ViewingTransactionsOfUserID);
                                                  loading?.Hide();
                                                  cb?.Invoke(res);
                                              }
                                              catch (Exception ex)
                                              {
                                                  loading?.Hide();
                                                  Popup.Error(ex);
                                              }
                                          },
                                        null,
                                        ActionStyle.Destructive
                    )
                });
            }
            catch (Exception ex)
            {
                loading?.Hide();
                Popup.Error(ex);
            }
        }

        public async Task<List<LinkBankEntity>> GetPlaidList(Loading loading = null)
        {
            try
            {
                loading?.Show();
                DataSet ds = await mainService.trGetPlaidList();

                List<LinkBankEntity> items = Tools.CreateListFromTable<LinkBankEntity>(ds.Tables["Plaid"]);
                // SpecifyKind only labels the stored value as UTC without shifting it, and
                // ToLocalTime then converts it. At UTC+2, 10:00 becomes 12:00.
                items.ForEach(l => l.LastLogDate = DateTime.SpecifyKind(l.LastLogDate, DateTimeKind.Utc).ToLocalTime());
                loading?.Hide();
                return items;
            }
            catch (Exception ex)
            {
                loading?.Hide();
                Popup.Error(ex);
            }
            return null;
        }

        /// <summary>
        /// Returns the service's string unchanged, or null after the error popup.
        /// </summary>
        public async Task<string> GetPlaidLinkURL(long plaidId, Loading loading = null)
        {
            try
            {
                loading?.Show();
                string result = await mainService.trGetPlaidLinkURL(plaidId);
                loading?.Hide();
                return result;
            }
            catch (Exception ex)
            {
                loading?.Hide();
                Popup.Error(ex);
            }

            return null;
        }

        /// <summary>
        /// Asks before deleting. The m_061 action cancels by hiding the Loading and calling failed,
        /// and the m_089 action deletes. completed runs whenever trDeletePlaid returns without
        /// throwing, whatever bool it returns.
        /// </summary>
        public void DeletePlaidLink(long plaidId, Action completed = null, Action failed = null, Loading loading = null)
        {
            Popup.Alert2(
                          Lang.Text("m_355"),
                          Popup.AlertAction(Lang.Text("m_061"), () =>
                          {
                              loading?.Hide();
                              failed?.Invoke();
                          }),
                          Popup.AlertAction(Lang.Text("m_089"), async () =>
                          {
                              try
                              {
                                  loading?.Show();
                                  bool res = await mainService.trDeletePlaid(plaidId);
                                  loading?.Hide();
                                  completed?.Invoke();
                              }
                              catch (Exception ex)
                              {
                                  loading?.Hide();
                                  Popup.Error(ex);
                                  failed?.Invoke();
                              }
                          }, Colour.Red),
                          Lang.Text("m_089")
                        );
        }

        public async Task<List<UserEntity>> GetPlaidUserAuthoringList(Loading loading = null)
        {
            try
            {
                loading?.Show();

                DataSet ds = await mainService.trGetPlaidAuthoringList();

                List<UserEntity> items = Tools.CreateListFromTable<UserEntity>(ds.Tables["UserAuthoring"]);
                loading?.Hide();
                return items;
            }
            catch (Exception ex)
            {
                loading?.Hide();
                Popup.Error(ex);
            }
            return null;
        }

        /// <summary>
        /// completed runs once trUpdatePlaidAuthoring returns without throwing, whatever its bool
        /// result; failed runs only on an exception.
        /// </summary>
        public async void UpdatePlaidAuthoring(long userAuthoringId, bool allowPlaid, Action completed = null, Action failed = null, Loading loading = null)
        {
            try
            {
                loading?.Show();
                bool result = await mainService.trUpdatePlaidAuthoring(userAuthoringId, allowPlaid);
                loading?.Hide();
                completed?.Invoke();
            }
            catch (Exception ex)
            {
                loading?.Hide();
                Popup.Error(ex);
                failed?.Invoke();
            }
        }

        public async Task<PlaidTemplateEntity> GetPlaidTemplate(long plaidId, Loading loading = null)
        {
            try
            {
                loading?.Show();
                DataSet ds = await mainService.trGetPlaidTemplate(plaidId);
                // Reads only the first row of the first table. An empty result throws, so null is
                // returned after the popup.
                PlaidTemplateEntity plaid = Tools.CreateItemFromRow<PlaidTemplateEntity>(ds.Tables[0].Rows[0]);
                // Set from the argument so that UpdatePlaidTemplate, which sends template.PlaidID,
                // targets the same entry.
                plaid.PlaidID = plaidId;
                loading?.Hide();
                return plaid;
            }
            catch (Exception ex)
            {
                loading?.Hide();
                Popup.Error(ex);
            }
            return null;
        }

        public async Task<List<KeyValuePair<long,string>>> GetPaymentTypes(int account, Loading loading = null)
        {
            // Created before the try, so the method never returns null. After an error it returns
            // whatever pairs were added before the failure, possibly none.
            List<KeyValuePair<long, string>> list = new List<KeyValuePair<long, string>>();

            try
            {
                loading?.Show();

                DataSet ds = await adminService.trGet_PaymentTypes(account);
                foreach (DataRow row in ds.Tables[0].Rows)
                {
                    // The casts require ID to be boxed as long and PaymentTypeTitle as string. A
                    // DBNull or any other type throws InvalidCastException into the catch.
                    var item = new KeyValuePair<long, string>((long)row["ID"], (string)row["PaymentTypeTitle"]);
                    list.Add(item); 
                }

                loading?.Hide();
            }
            catch (Exception ex)
            {
                loading?.Hide();
                Popup.Error(ex);
            }
            return list;
        }

        public async Task<bool> UpdatePlaidTemplate(PlaidTemplateEntity template, Loading loading = null)
        {
            try
            {
                loading?.Show();
                // Sends every template field in one trUpdatePlaidTemplate2 call keyed by
                // template.PlaidID, so a template fetched with GetPlaidTemplate updates the same
                // entry. A null template throws into the catch and returns false.
                bool result = await mainService.trUpdatePlaidTemplate2(template.PlaidID, template.TemplateName, template.AllowHiddenTransactions, template.PersonalCard, template.ReimburseCompanyID, template.ReimburseEmployeeID, template.NoSettlementID, template.MarkExpensePersonal, template.AdminSeesAllTransactions, template.AutoExpense, template.AutoExpensePostingDay, template.AccountOwnerFilter);
                loading?.Hide();

                return result;
            }
            catch (Exception ex)
            {
                loading?.Hide();
                Popup.Error(ex);
            }
            return false;
        }
    }
}
