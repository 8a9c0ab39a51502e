/*
 * Wraps the wallet web service calls behind UI-facing methods that show the loading indicator,
 * confirmation popups and error popups, then report the result through callbacks or a returned
 * value. Receipt lists are fetched from service DataSets, given thumbnail sizes and sorted.
 * Uploads go through a WebClient and parse the file ID from the text reply. Session holds shared
 * state that several methods read and write: the user IDs used in calls, the wallet count and the
 * saved sort order. Most methods route failures to Popup.Error and then to a failed callback
 * instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Net;
using System.Text;
using Xamarin.Essentials;

using SharedCode.Entity;
using SharedCode.WebService;
using System.Data;

namespace SharedCode.Controller
{
    /// <summary>
    /// Each method reports its outcome itself and rethrows nothing, so callers get results only
    /// through callbacks, a returned list, or null on failure.
    /// </summary>
    class WalletController
    {
		/// <summary>
		/// A single service instance, made in the constructor, is used by every method of this
		/// controller.
		/// </summary>
		MainService mainService;

		public WalletController()
		{
			mainService = new MainService();
		}

		/// <summary>
		/// This is async void, so callers cannot await it. On failure the exception is only written
		/// to the console, and callback is never invoked.
		/// </summary>
		public async void RefreshBadge(Action<int> callback) 
		{
			try {
				int count = (int)await mainService.emGetItemCount(Session.UserID, 2);

				callback(count);

				// The session count is set only after callback has run, so code inside callback
				// still sees the previous Session.WalletCount.
				Session.WalletCount = count; 
			} catch (Exception x) {
				Console.WriteLine(x.StackTrace);
			}
		}

		/// <summary>
		/// Returns null on any failure after showing the error popup, so callers must check for
		/// null rather than an empty list.
		/// </summary>
		public async Task<List<ReceiptEntity>> GetReceiptWallet(long userId, bool isTrashMode, Loading loading = null) 
		{
			try {

				loading?.Show();

				DataSet ds = await mainService.emGet_ReceiptWallet(userId, isTrashMode);

				var receiptList = Tools.CreateListFromTable<ReceiptEntity>(ds.Tables["Files"]);
		
				// Only the live wallet updates the shared count; fetching the trash leaves the
				// badge count alone.
				if (!isTrashMode)
					Session.WalletCount = receiptList.Count;
				
				// Every receipt takes the folder name and reader ETA from row 0 of FolderInfo. If
				// that table has no rows and the list is not empty, the indexer throws and the
				// method returns null.
				receiptList.ForEach(r => {
					r.FolderName = (string)ds.Tables["FolderInfo"].Rows[0]["Foldername"];
					if (ds.Tables["FolderInfo"].Rows[0]["ReceiptReaderETA"] != DBNull.Value)
						r.ReceiptReaderETA = (long?)(int)ds.Tables["FolderInfo"].Rows[0]["ReceiptReaderETA"];
					r.UserID = userId;
		
					//  If image too big to be useable, resize it (don't magnify if too small though)
					if (r.ImageHeight > 0 && r.ImageWidth > 0) {
						// Tall images are fitted to height 120 and others to width 100, using
						// integer division. A 2000x3000 (w x h) image has 3000 > 2400, so the
						// thumb is 80 wide by 120 high. A 4000x3000 image gets 100 by 75.
						if (r.ImageHeight > (1.2 * r.ImageWidth)) {
							r.ImageHeightThumb = 120;
							r.ImageWidthThumb = 120 * r.ImageWidth / r.ImageHeight;
						} 
						else {
							r.ImageWidthThumb = 100;
							r.ImageHeightThumb = 100 * r.ImageHeight / r.ImageWidth;
						}
					}
				});
		
				// The service's row order is not kept: both branches sort newest-first by a
				// different key.
				if (isTrashMode)        //trash view wants the most recently deleted first
					receiptList = receiptList.OrderByDescending(w => w.FlaggedForDeletion).ToList();
				else                    // otherwise, show in order of upload date
					receiptList = receiptList.OrderByDescending(w => w.ID).ToList();

				loading?.Hide();

				return receiptList;
				
			} catch (Exception x) {
				loading?.Hide();
				Popup.Error(x);
				return null;
			}
		}

		/// <summary>
		/// sign is expected to be 1 or -1 and flips every comparison. The stored session value
		/// carries both key and direction, e.g. key value 2 with sign -1 is saved as -2. An unknown
		/// key compares everything as equal, and List.Sort is not stable, so order is not
		/// guaranteed in that case.
		/// </summary>
		public void SortReceipt(List<ReceiptEntity> receiptList, ReceiptWalletSortBy sortBy, int sign)
		{
			Session.ReceiptWalletSortBy = (int)sortBy * sign;

			receiptList?.Sort((w1, w2) => {
				switch (sortBy) {
					case ReceiptWalletSortBy.UploadDate:
						return (sign * w1.ID.CompareTo(w2.ID));
						
					case ReceiptWalletSortBy.DateIncurred:
						// A null date counts as DateTime's default value, so receipts without a
						// date sort before all dated ones in ascending order.
						return (sign * w1.DateIncurred.GetValueOrDefault().CompareTo(w2.DateIncurred.GetValueOrDefault()));
						
					case ReceiptWalletSortBy.Vendor:
						// A null vendor or filename is treated as an empty string, which sorts
						// first in ascending order.
						return (sign * (w1.Vendor ?? "").CompareTo(w2.Vendor ?? ""));
						
					case ReceiptWalletSortBy.Total:
						return (sign * w1.Total.CompareTo(w2.Total));
						
					case ReceiptWalletSortBy.FileName:
						return (sign * (w1.Filename ?? "").CompareTo(w2.Filename ?? ""));
						
					default:
						return 0;
				}
			});
		}

		/// <summary>
		/// fileIds is passed through to the service as one string. The popup is built inside the
		/// outer try, but the confirm handler is an async lambda run later, so it has its own try;
		/// its exceptions would never reach the outer catch.
		/// </summary>
		public void DeleteReceipt(string fileIds, Action<List<long>> completed = null, Action failed = null, Loading loading = null) 
		{
			try {

				Popup.Alert2(Lang.Text("m_355"),
							 Popup.AlertAction(Lang.Text("m_061"), () => {		// Cancel Action
								loading?.Hide();
								failed?.Invoke();
							 }),
							 Popup.AlertAction(Lang.Text("m_089"), async () => {
								try {
									loading?.Show();

									DataSet ds = await mainService.emFile_Delete_Wallet(Session.UserID, fileIds);

									// The IDs in the service's Files table are the ones passed to
									// completed, not the ones requested.
									var idList = Tools.CreateListFromTable<long>(ds.Tables["Files"]);

									loading?.Hide();

									completed?.Invoke(idList);
								} catch (Exception x) {
									loading?.Hide();
									Popup.Error(x);
									failed?.Invoke();
								}

							 }, Colour.Red),
							 Lang.Text("m_359"),    //Message = Are you sure you want to delete this receipt?
							 false
							 );

			} catch (Exception x) {
				loading?.Hide();
				Popup.Error(x);
				failed?.Invoke();
			}


		}

		/// <summary>
		/// Works the same way as DeleteReceipt but calls the undelete service. Here the confirm
		/// button comes first and cancel is the red one.
		/// </summary>
		public void RestoreReceipt(string fileIds, Action<List<long>> completed = null, Action failed = null, Loading loading = null) 
		{
			try {

				Popup.Alert2(Lang.Text("m_355"),                //Title = Confirm?
							 Popup.AlertAction(Lang.Text("m_238"), async () => {
								try {
									loading?.Show();

									DataSet ds = await mainService.emFile_UnDelete_Wallet(Session.UserID, fileIds);

									var idList = Tools.CreateListFromTable<long>(ds.Tables["Files"]);
			
									loading?.Hide();

									completed?.Invoke(idList);
								} catch (Exception x) {
									loading?.Hide();
									Popup.Error(x);
									failed?.Invoke();
								}
							 }), 
							 Popup.AlertAction(Lang.Text("m_061"), () => {		// Cancel Action
								loading?.Hide();
								failed?.Invoke();
							 }, Colour.Red),
							 Lang.Text("m_401"),    //Message = Do you want to restore this receipt?
							 false
							 );


			} catch (Exception x) {
				loading?.Hide();
				Popup.Error(x);
				failed?.Invoke();
			}
		}

		/// <summary>
		/// This is async void. The outer try only covers fetching the upload URL; upload errors
		/// arrive in UploadDataCompleted.
		/// </summary>
		public async void UploadReceipt(string savedImagePath, byte[] uploadImage, string desc, long userId, Action<string> completed = null, Action failed = null, LoadingCircle loading = null)
		{
			try {

				loading?.Show();

				string returnURL = await mainService.emGet_WalletUploadURL(userId);
	
				// An empty description becomes "IMG" followed by a 14-digit local timestamp, which
				// is then used as the uploaded file name.
				if (string.IsNullOrEmpty(desc))
					desc = string.Format("IMG{0:yyyyMMddHHmmss}", DateTime.Now);

				string sURL = returnURL + "&ReturnFileID=1&Filename=" + Uri.EscapeUriString(desc);
	
				WebClient client = new WebClient();

				try {
					client.UploadDataAsync(new Uri(Uri.EscapeUriString(sURL)), uploadImage);

					client.UploadProgressChanged += (s, e) => {
						if (loading != null) {
							// The total is set only while it is still 0, that is, from the first
							// progress event. If the reported total is not positive, the byte
							// array length is used instead.
							if (loading.total == 0) {
								loading.total = e.TotalBytesToSend;
								if (loading.total <= 0) 
									loading.total = uploadImage.Length;
							}
							loading.UpdateValue(e.BytesSent);
						}
						Console.WriteLine(string.Format("BytesSent = {0}, TotalBytesToSend = {1}", e.BytesSent, e.TotalBytesToSend));
					};

					client.UploadDataCompleted += (s, e) => {
						if (e.Error != null) {
							loading?.ShowError();
							Popup.Error(e.Error);
							failed?.Invoke();
							return;
						}
						var data = Encoding.UTF8.GetString(e.Result);
						Console.WriteLine(data);

						// Any reply not starting with "OK" is shown as error text. This is not an
						// HTTP error, so e.Error is null in this case.
						if (!data.StartsWith("OK")) {
							loading?.ShowError(data);
							failed?.Invoke();
							return;
						}

						// data = OKFileID=12345
						string strID = data.Split(new Char[] { '=' })[1];  
                    
						// Create cache file
                        Image.CreateCache(savedImagePath, strID);

						// Without an indicator, completed runs at once; with one, it runs only
						// after ShowDone's callback. Unlike UploadReceiptToExpense, this method
						// does not change Session.WalletCount.
						if (loading == null)
							completed?.Invoke(strID);
						loading?.ShowDone(() => {
							completed?.Invoke(strID);
						});

					};

				} 
				catch (Exception x) {
					loading?.ShowError();
					Popup.Error(x);
					failed?.Invoke();
				} 
				finally {
					client.Dispose();
				}

			} catch (Exception x) {
				Popup.Error(x);
				failed?.Invoke();
			}
		}

		/// <summary>
		/// A null or non-positive expenseId makes the lifted comparison false, so the file goes to
		/// the wallet. A positive one binds it to that expense.
		/// </summary>
		public async void UploadReceiptToExpense(string savedImagePath, byte[] uploadImage, long userId, long? expenseId = 0L, Action<string> completed = null, Action failed = null, LoadingBar loading = null) 
		{
			string uploadURL = "";
			try {
				if (expenseId > 0L)
					uploadURL = await mainService.emGet_FileUploadURL_BindExpense(expenseId.Value);
				else 
					uploadURL = await mainService.emGet_WalletUploadURL(userId);
			} catch (Exception x) {
				// A failure to get the URL is reported and ends the method before any WebClient is
				// created.
				loading?.ShowError();
				Popup.Error(x);
				failed?.Invoke();
				return;
			}

			string sDesc = string.Format("IMG{0:yyyyMMddHHmmss}", DateTime.Now);
			string sURL = uploadURL + "&ReturnFileID=1&Filename=" + Uri.EscapeUriString(sDesc);

			WebClient client = new WebClient();
			// Unlike UploadReceipt, the progress total is set up front from the payload length,
			// and progress events pass raw byte counts to SetProgress.
			if (loading != null)
				loading.total = uploadImage.Length;

			try {
				client.UploadDataAsync(new Uri(Uri.EscapeUriString(sURL)), uploadImage);

				client.UploadProgressChanged += (s, e) => {
					if (loading != null)
						loading.SetProgress(e.BytesSent);
				};

				client.UploadDataCompleted += (s, e) => {
					if (e.Error != null) {
						loading?.ShowError();
						Popup.Error(e.Error);
						failed?.Invoke();
						return;
					}
					var data = Encoding.UTF8.GetString(e.Result);
					Console.WriteLine(data);

					if (!data.StartsWith("OK")) {
						loading?.ShowError(data);
						failed?.Invoke();
						return;
					}

					// data = OKFileID=12345
					string strID = data.Split(new Char[] { '=' })[1];  
                    
					// Create cache file
					Image.CreateCache(savedImagePath, strID);

					// The shared count goes up by one on every successful upload through this
					// method, whether or not the file was bound to an expense.
					Action done = () => {
						Session.WalletCount += 1;
						completed?.Invoke(strID);
					};
					if (loading != null)
						loading.ShowDone(done);
					else
						done();

				};

			} 
			catch (Exception x) {
				loading?.ShowError();
				Popup.Error(x);
				failed?.Invoke();
			} 
			finally {
				client.Dispose();
			}
		}

		/// <summary>
		/// The text field starts with oldFileName. The entered text is sent as-is, even if empty,
		/// and the bool the service returns is ignored: completed gets the new name whenever no
		/// exception occurs.
		/// </summary>
		public void RenameReceipt(long fileId, string oldFileName, Action<string> completed = null, Action failed = null, Loading loading = null)
		{
			try {

				Popup.TextField2(Lang.Text("m_228"),        // Rename File
								"", 
								async s => {
									try {
										loading?.Show();

										bool b = await mainService.emFile_Edit_Wallet(Session.UserID, fileId, 0, s, "");
			
										loading?.Hide();

										completed?.Invoke(s);
									} catch (Exception x) {
										loading?.Hide();
										Popup.Error(x);
										failed?.Invoke();
									}
								}, 
								Lang.Text("m_242"),
								ActionStyle.Default,
								() => {
									loading?.Hide();
									failed?.Invoke();
								},
								Lang.Text("m_061"),
								ActionStyle.Destructive,
								oldFileName,
								Lang.Text("m_197")
								);

			} 
			catch (Exception x) {
				loading?.Hide();
				Popup.Error(x);
				failed?.Invoke();
			}
		}

		/// <summary>
		/// Rotation steps down by one modulo 4 (0 to 3, 3 to 2, and so on). Any other value is left
		/// unchanged, but width, height and the thumb sizes are still swapped.
		/// </summary>
		public async void RotateReceipt(ReceiptEntity r, Action<ReceiptEntity> completed = null, Action failed = null, Loading loading = null)
		{
			try {
				loading?.Show();

				string fp = Image.GetFilePath(r, Image.Scale.Orginal);

				// let file own know its new state
				if (r.Rotation == 0)
					r.Rotation = 3;
				else if (r.Rotation == 1)
					r.Rotation = 0;
				else if (r.Rotation == 2)
					r.Rotation = 1;
				else if (r.Rotation == 3)
					r.Rotation = 2;

				// Swap height and width
				long t = r.ImageHeight;
				// The swap keeps the thumbnail sizes from GetReceiptWallet consistent with the
				// rotated orientation without computing them again.
				r.ImageHeight = r.ImageWidth;
				r.ImageWidth = t;

				float f = r.ImageHeightThumb;
				r.ImageHeightThumb = r.ImageWidthThumb;
				r.ImageWidthThumb = f;

				// Rotate cached image
				Image.RotateImageCahce(r);

				// Call e_m to cause rotate server side
				if (r.FolderName.StartsWith("User"))
					await mainService.emFile_Edit_Wallet(Session.UserID, r.ID, 3, "", "");
				else
					await mainService.emFile_Edit(r.ReportID.Value, r.ID, 3, "", "");

				// r and the cached image are changed before the server call, so if that call fails
				// they stay rotated locally while failed is invoked.
				loading?.Hide();

				completed?.Invoke(r);
			}
			catch (Exception x) {
				loading?.Hide();
				Popup.Error(x);
				failed?.Invoke();
			}
		}

		public void MoveToWallet(string fileIds, UserEntity user, Action<bool> completed = null, Action failed = null, Loading loading = null)
		{
			try {
				// Popup to confirm
				string msg = "";

				// An empty string still splits into one element, so it gets the single-file
				// message. Two or more IDs give the message that includes the count.
				var fileIDList = fileIds.Split(',');
				if (fileIDList.Length > 1)
					msg = Lang.Text("m_047", fileIDList.Length.ToString(), user.UserName);
				else 
					msg = Lang.Text("m_049", user.UserName);
	
				Popup.Alert2(msg,
							 Popup.AlertAction(Lang.Text("m_306"), async () => {		//Move
								try {
									loading?.Show();
									var b = await mainService.emFile_MoveToWallet(Session.UserID.ToString(), fileIds, user.ID);
				
									loading?.Hide();

									// completed receives the service's bool, so a false result is
									// passed on as a success callback, not to failed.
									completed?.Invoke(b);
								} catch (Exception x) {
									loading?.Hide();
									Popup.Error(x);
									failed?.Invoke();
								}

							 }),
							 Popup.AlertAction(Lang.Text("m_061"), () => {		// Cancel Action
								loading?.Hide();
								failed?.Invoke();
							 }, Colour.Red)
							 );

			} catch (Exception x) {
				loading?.Hide();
				Popup.Error(x);
				failed?.Invoke();
			}
		}

		/// <summary>
		/// Lists addresses for the wallet being viewed (Session.ViewingWalletOfUserID), which is
		/// not always the signed-in user. Returns null on failure.
		/// </summary>
		public async Task<List<LinkEmailEntity>> GetLinkEmail(Loading loading = null) 
		{
			try {
				loading?.Show();

				DataSet ds;

				ds = await mainService.emGet_WalletEmailAddress_List(Session.ViewingWalletOfUserID);

				var emailAddressList = Tools.CreateListFromTable<LinkEmailEntity>(ds.Tables[0]);
		
				loading?.Hide();

				return emailAddressList;

			} catch (Exception x) {
				loading?.Hide();
				Popup.Error(x);
				return null;
			}
		}

		/// <summary>
		/// Follows the same confirm pattern as DeleteReceipt: cancel first, a red confirm button,
		/// and cancel reported through failed.
		/// </summary>
		public void DeleteLinkEmail(long emailAddressId, Action completed = null, Action failed = null, Loading loading = null) 
		{
			try {

				Popup.Alert2(Lang.Text("m_355"),                //Title = Confirm?
							 Popup.AlertAction(Lang.Text("m_061"), () => {		// Cancel Action
								loading?.Hide();
								failed?.Invoke();
							 }),
							 Popup.AlertAction(Lang.Text("m_089"), async () => {
								try {
									loading?.Show();

									DataSet ds;
									ds = await mainService.emGet_WalletEmailAddress_Delete(emailAddressId);
			
									loading?.Hide();

									completed?.Invoke();
								} catch (Exception x) {
									loading?.Hide();
									Popup.Error(x);
									failed?.Invoke();
								}
							 }, Colour.Red),
							 Lang.Text("m_089"),
							 false
							 );


			} catch (Exception x) {
				loading?.Hide();
				Popup.Error(x);
				failed?.Invoke();
			}


		}

		public async void ResendVerificationLinkEmail(long emailAddressId, string emailAddress, Action completed = null, Action failed = null, Loading loading = null) 
		{
			try {
				loading?.Show();

				DataSet ds;
				ds = await mainService.emGet_WalletEmailAddress_ResendValidationEmail(emailAddressId);
			
				loading?.Hide();

				// completed runs only when the user dismisses the notice. Dismissing never calls
				// failed.
				Popup.Alert(Lang.Text("m_002", emailAddress), Popup.AlertAction(Lang.Text("m_183"), () => {
					completed?.Invoke();
				}), "");

			} catch (Exception x) {
				loading?.Hide();
				Popup.Error(x);
				failed?.Invoke();
			}
		}

		/// <summary>
		/// For the current user the session email is added with no prompt, and errors reach the
		/// outer catch because they are awaited directly. Otherwise the user is prompted, and the
		/// address is added to the viewed wallet.
		/// </summary>
		public async void AddLinkEmail(bool isCurrentUser = false, Action completed = null, Action failed = null, Loading loading = null) 
		{
			try {

				if (isCurrentUser) {
					loading?.Show();

					DataSet ds;
					ds = await mainService.emGet_WalletEmailAddress_Add(Session.UserID, Session.UserEmail);
			
					loading?.Hide();

					// completed is invoked before the confirmation alert is shown.
					completed?.Invoke();
					Popup.Alert(Lang.Text("m_003", Session.UserEmail));
				
				} else {

					Popup.TextField2(Lang.Text("m_433"), "",    // Add secondary email address
									async (string s) => {
										try {
											loading?.Show();

											DataSet ds;
											ds = await mainService.emGet_WalletEmailAddress_Add(Session.ViewingWalletOfUserID, s);
			
											loading?.Hide();

											completed?.Invoke();
											Popup.Alert(Lang.Text("m_003", s));
										} catch (Exception x) {
											loading?.Hide();
											Popup.Error(x);
											failed?.Invoke();
										}
									}, 
									Lang.Text("m_405"),
									ActionStyle.Default,
									() => {
										loading?.Hide();
										failed?.Invoke();
									},
									null, ActionStyle.Destructive,
									null,
									null,
									true,
									KeyboardType.Email);

				}

			} 
			catch (Exception x) {
				loading?.Hide();
				Popup.Error(x);
				failed?.Invoke();
			}
		}

		/// <summary>
		/// Matches one wallet file to the report and builds the expense and report from row 0 of
		/// their tables. An empty table throws, which leads to failed.
		/// </summary>
		public async void CreateExpenseSelectReport(long authorId, long fileId, long reportId, Action<ExpenseEntity, ReportEntity> completed, Action failed, Loading loading) 
		{
			try {
				loading?.Show();

				DataSet ds = await mainService.emMatch(authorId, reportId, null, 0L, 0L, fileId, 0L, null);

				// Store new expense
				var expense = Tools.CreateItemFromRow<ExpenseEntity>(ds.Tables["Expenses"].Rows[0]);

				// Store report of expense, wwe need this for opening the expense detail screen
				var r = Tools.CreateItemFromRow<ReportEntity>(ds.Tables["Report"].Rows[0]);

				loading?.Hide();

				completed?.Invoke(expense, r);

			} catch (Exception x) {
				loading?.Hide();
				Popup.Error(x);
				failed?.Invoke();
			}
		}

		/// <summary>
		/// The calls run one after another, each awaited. One failed transaction shows an error and
		/// the loop goes on. rep ends up as the report from the last success.
		/// </summary>
		public async void CreateExpensesFromTransactions(long authorId, List<long> transactionIds, long reportId, Action<List<ExpenseEntity>, ReportEntity> completed, Action<List<ExpenseEntity>> failed, Loading loading = null) 
		{
			try {
				loading?.Show();

				List<ExpenseEntity> expenseList = new List<ExpenseEntity>();
				ReportEntity rep = null;
				int done = 0;

				foreach (long txID in transactionIds) {
					try {
						DataSet ds = await mainService.emMatch(authorId, reportId, null, 0L, txID, 0L, 0L, null);

						// Store new expense
						var expense = Tools.CreateItemFromRow<ExpenseEntity>(ds.Tables["Expenses"].Rows[0]);
						expenseList.Add(expense);

						rep = Tools.CreateItemFromRow<ReportEntity>(ds.Tables["Report"].Rows[0]);

						done += 1;

					} catch (Exception x) {
						Popup.Error(x);
					}
				}

				loading?.Hide();

				// completed fires only when every item succeeded; otherwise failed gets the
				// partial list. An empty input gives done == 0 == Count, so completed runs with an
				// empty list and a null report.
				if (done == transactionIds.Count) 
					completed?.Invoke(expenseList, rep);
				else
					failed?.Invoke(expenseList);

			} catch (Exception x) {
				loading?.Hide();
				Popup.Error(x);
				// A failure outside the loop passes null rather than a partial list.
				failed?.Invoke(null);
			}
		}

		public async void CreateExpensesFromReceipts(long authorId, List<string> fileIds, long reportId, Action<List<ExpenseEntity>, ReportEntity> completed, Action<List<ExpenseEntity>> failed, Loading loading = null) 
		{
			try {
				loading?.Show();

				List<ExpenseEntity> expenseList = new List<ExpenseEntity>();
				ReportEntity rep = null;
				int done = 0;

				foreach (string fileID in fileIds) {
					try {
						// long.Parse is inside the per-item try, so a malformed ID counts as one
						// failed item instead of aborting the whole batch.
						DataSet ds = await mainService.emMatch(authorId, reportId, null, 0L, 0L, long.Parse(fileID), 0L, null);

						// Store new expense
						var expense = Tools.CreateItemFromRow<ExpenseEntity>(ds.Tables["Expenses"].Rows[0]);
						// Unlike the transaction version, the expense's ReportID is set explicitly
						// from the argument.
						expense.ReportID = reportId;
						expenseList.Add(expense);

						rep = Tools.CreateItemFromRow<ReportEntity>(ds.Tables["Report"].Rows[0]);

						done += 1;

					} catch (Exception x) {
						Popup.Error(x);
					}
				}

				loading?.Hide();

				if (done == fileIds.Count) 
					completed?.Invoke(expenseList, rep);
				else
					failed?.Invoke(expenseList);

			} catch (Exception x) {
				loading?.Hide();
				Popup.Error(x);
				failed?.Invoke(null);
			}
		}

		/// <summary>
		/// Option IDs 0, 1 and 2 select vendor, date and total. Each label adds the receipt's
		/// current value when one is present, e.g. the total's label adds nothing when Total is 0.
		/// </summary>
		public void RereadReceipt(ReceiptEntity r, Action<long, bool, bool, bool> completed = null, Action failed = null, Loading loading = null)
		{
			try {

				Popup.CheckboxDialog(Lang.Text("m_778"), new PopupAction[] {
									Popup.AlertAction(
										Lang.Text("m_315") + (string.IsNullOrEmpty(r.Vendor) ? "" : " (" + r.Vendor + ")"),
										0L,		// Vendor
										null, null, ActionStyle.Default
									),
									Popup.AlertAction(
										Lang.Text("m_082") + (r.DateIncurred.HasValue ? " (" + Lang.Date(r.DateIncurred) + ")" : ""),
										1L,		// Date
										null, null, ActionStyle.Default
									),
									Popup.AlertAction(
										Lang.Text("m_298") + (r.Total != 0 ? " (" + r.Total.ToFixed(2) + ")" : ""),
										2L,		// Total
										null, null, ActionStyle.Default
									) },
									async list => {
										loading?.Show();

										// The service takes date, vendor, total in that order, and
										// completed uses the same order after the ID. Selecting
										// nothing still calls the service with all three false.
										bool success = await mainService.emFile_Reread_Wallet(
															Session.UserID, 
															r.ID, 
															list.Contains(1),		// do date
															list.Contains(0),		// do vendor
															list.Contains(2)		// do total
                                        );
			
										loading?.Hide();

										if (success)
											completed?.Invoke(r.ID, list.Contains(1), list.Contains(0), list.Contains(2));
										else
											failed?.Invoke();
									}, null
				);

			} catch (Exception x) {
				loading?.Hide();
				Popup.Error(x);
				failed?.Invoke();
			}
		}

	}
}
