// Stands in for the company's web services: main.asmx's receipt wallet (files, uploads, linked e-mail addresses) and its upload and file URLs.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace ObviLin.Server
{
    /// <summary>
    /// Files holds every receipt: in a wallet while ExpenseID is 0, in the trash while
    /// FlaggedForDeletion is set, attached to an expense otherwise; Content holds the uploaded bytes.
    /// WalletEmails holds the addresses whose mail lands in a wallet.
    /// </summary>
    public partial class MainService
    {
        #region Receipt wallet
        /// <summary>
        /// "Files": the wallet's receipts (DeletedItems: those in the trash instead);
        /// "FolderInfo": the wallet's folder name and the receipt reader's wait in minutes.
        /// </summary>
        public DataSet emGet_ReceiptWallet(string Token, long UserID, bool DeletedItems)
        {
            var user = store.UserByToken(Token);
            long walletID = SameCompanyUser(user, UserID).Field<long>("ID");
            var table = Store.NewTable("Files", "ID:Int64", "PID:Int64", "Filename", "mime", "Vendor", "DateIncurred:DateTime", "Total:Decimal", "Tax1:Decimal", "Tax2:Decimal",
                "ImageHeight:Int64", "ImageWidth:Int64", "Rotation:Int64", "Processed:Boolean", "MetadataProcessed:Boolean", "MetadataRequested:DateTime",
                "MetadataRereadProcessed:Boolean", "MetadataRereadRequested:DateTime", "FlaggedForDeletion:DateTime", "URL_Scale1", "URL_Scale2");
            var files = store["Files"].AsEnumerable().Where(f => f.Field<long>("UserID") == walletID && f.Field<long>("ExpenseID") == 0 && f.IsNull("FlaggedForDeletion") != DeletedItems);
            foreach (var f in files.OrderBy(f => f.Field<long>("ID")))
            {
                table.Rows.Add(f["ID"], 1L, f["Filename"], f["mime"], Column(f, "Vendor"), Column(f, "DateIncurred"), Column(f, "Total"), Column(f, "Tax1"), Column(f, "Tax2"),
                    Column(f, "ImageHeight") ?? 0L, Column(f, "ImageWidth") ?? 0L, Column(f, "Rotation") ?? 0L, !f.IsNull("Content"), Column(f, "MetadataProcessed"), Column(f, "MetadataRequested"),
                    Column(f, "MetadataRereadProcessed"), Column(f, "MetadataRereadRequested"), f["FlaggedForDeletion"], FileURL(user, f, 1), FileURL(user, f, 2));
            }
            var folder = Store.NewTable("FolderInfo", "Foldername", "ReceiptReaderETA:Int32");
            int waiting = store["Files"].AsEnumerable().Count(f => f.Field<long>("UserID") == walletID && Column(f, "MetadataRereadProcessed") as bool? == false);
            folder.Rows.Add("User" + walletID, waiting > 0 ? (object)(5 * waiting) : DBNull.Value);
            return Store.Reply(table, folder);
        }

        /// <summary>
        /// Moves the wallet receipts to the trash; "Files" lists the IDs moved.
        /// </summary>
        public DataSet emFile_Delete_Wallet(string Token, long UserID, string FileIDs)
        {
            var user = store.UserByToken(Token);
            var moved = WalletFiles(user, UserID, FileIDs).Where(f => f.IsNull("FlaggedForDeletion")).ToList();
            moved.ForEach(f => f["FlaggedForDeletion"] = DateTime.UtcNow);
            return IDReply(moved);
        }

        /// <summary>
        /// Brings receipts back from the trash; "Files" lists the IDs restored.
        /// </summary>
        public DataSet emFile_UnDelete_Wallet(string Token, long UserID, string FileIDs)
        {
            var user = store.UserByToken(Token);
            var restored = WalletFiles(user, UserID, FileIDs).Where(f => !f.IsNull("FlaggedForDeletion")).ToList();
            restored.ForEach(f => f["FlaggedForDeletion"] = DBNull.Value);
            return IDReply(restored);
        }

        /// <summary>
        /// Renames a wallet receipt (Rotation 0 with a new name) or turns it by Rotation quarter
        /// turns counter-clockwise (3 = 90° clockwise).
        /// </summary>
        public bool emFile_Edit_Wallet(string Token, long UserID, long FileID, int Rotation, string NewFileName, string FilePassword)
        {
            var user = store.UserByToken(Token);
            var file = WalletFiles(user, UserID, FileID.ToString()).FirstOrDefault() ?? throw new SoapFault($"File {FileID} was not found.");
            return EditFile(file, Rotation, NewFileName);
        }

        /// <summary>
        /// As emFile_Edit_Wallet, for a receipt attached to an expense of the report.
        /// </summary>
        public bool emFile_Edit(string Token, long ReportID, long FileID, int Rotation, string NewFileName, string FilePassword)
        {
            var user = store.UserByToken(Token);
            var file = store["Files"].AsEnumerable().FirstOrDefault(f => f.Field<long>("ID") == FileID && f.Field<long>("ExpenseID") > 0
                && store["Expenses"].AsEnumerable().Any(e => e.Field<long>("ID") == f.Field<long>("ExpenseID") && e.Field<long>("ReportID") == ReportID));
            if (file == null || SameCompanyUser(user, file.Field<long>("UserID")) == null)
                throw new SoapFault($"File {FileID} was not found in report {ReportID}.");
            return EditFile(file, Rotation, NewFileName);
        }

        /// <summary>
        /// Hands the wallet receipts over to another user's wallet.
        /// </summary>
        public bool emFile_MoveToWallet(string Token, string UserID, string FileIDs, long NewUserID)
        {
            var user = store.UserByToken(Token);
            var target = MayAuthorFor(user, NewUserID) ? store.UserByID(NewUserID) : throw new SoapFault($"You may not act for user {NewUserID}.");
            var files = WalletFiles(user, long.Parse(UserID, CultureInfo.InvariantCulture), FileIDs).ToList();
            files.ForEach(f => f["UserID"] = target["ID"]);
            return files.Count > 0;
        }

        /// <summary>
        /// Sends the receipt back to the reader (ReceiptReader.cs): the fields marked wrong are cleared
        /// and the reader looks again.
        /// </summary>
        public bool emFile_Reread_Wallet(string Token, long UserID, long FileID, bool IncorrectDateIncurred, bool IncorrectVendor, bool IncorrectTotal)
        {
            var user = store.UserByToken(Token);
            var file = WalletFiles(user, UserID, FileID.ToString()).FirstOrDefault();
            if (file == null || Column(file, "MetadataRereadProcessed") != null)
                return false;
            if (IncorrectDateIncurred)
                file["DateIncurred"] = DBNull.Value;
            if (IncorrectVendor)
                file["Vendor"] = DBNull.Value;
            if (IncorrectTotal)
                file["Total"] = DBNull.Value;
            file["MetadataRereadRequested"] = DateTime.UtcNow;
            ReceiptReader.Reread(file);
            return true;
        }

        /// <summary>
        /// Takes receipts off the expenses of the report: back into their owner's wallet
        /// (SendToWallet), or away for good; "Files" lists the IDs taken off.
        /// </summary>
        public DataSet emFile_Delete(string Token, long ReportID, string FileIDs, bool SendToWallet)
        {
            var user = store.UserByToken(Token);
            var ids = (FileIDs ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries).Select(s => long.Parse(s.Trim(), CultureInfo.InvariantCulture)).ToList();
            var expenseIDs = store["Expenses"].AsEnumerable().Where(e => e.Field<long>("ReportID") == ReportID).Select(e => e.Field<long>("ID")).ToList();
            var files = store["Files"].AsEnumerable().Where(f => ids.Contains(f.Field<long>("ID")) && expenseIDs.Contains(f.Field<long>("ExpenseID"))
                && store.UserByID(f.Field<long>("UserID"))?.Field<long>("CompanyID") == user.Field<long>("CompanyID")).ToList();
            var reply = IDReply(files);
            foreach (var f in files)
            {
                if (SendToWallet)
                    f["ExpenseID"] = 0L;
                else
                    store["Files"].Rows.Remove(f);
            }
            return reply;
        }

        private bool EditFile(DataRow file, int rotation, string newFileName)
        {
            if (rotation == 0)
            {
                if (string.IsNullOrWhiteSpace(newFileName))
                    throw new SoapFault("The file name is empty.");
                file["Filename"] = newFileName.Trim();
                return true;
            }
            file["Rotation"] = ((Column(file, "Rotation") as long? ?? 0) + rotation) % 4;
            if (rotation % 2 == 1)
            {
                object height = file["ImageHeight"];
                file["ImageHeight"] = file["ImageWidth"];
                file["ImageWidth"] = height;
            }
            return true;
        }

        /// <summary>
        /// The receipts of the CSV still in a wallet (in the trash or not) of the given user or of one
        /// the given user may act for (the app sends the signed-in user, also in a wallet viewed for
        /// another); a fault when the token user may not act for the given user.
        /// </summary>
        private IEnumerable<DataRow> WalletFiles(DataRow user, long userID, string fileIDs)
        {
            if (!MayAuthorFor(user, userID))
                throw new SoapFault($"You may not act for user {userID}.");
            var ids = (fileIDs ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries).Select(s => long.Parse(s.Trim(), CultureInfo.InvariantCulture)).ToList();
            return store["Files"].AsEnumerable().Where(f => ids.Contains(f.Field<long>("ID")) && f.Field<long>("ExpenseID") == 0
                && MayAuthorFor(store.UserByID(userID), f.Field<long>("UserID"))).ToList();
        }

        private static DataSet IDReply(IEnumerable<DataRow> files)
        {
            var table = Store.NewTable("Files", "ID:Int64");
            foreach (var f in files)
                table.Rows.Add(f["ID"]);
            return Store.Reply(table);
        }

        /// <summary>
        /// The value of a column that a seed file may not have, null when absent or empty.
        /// </summary>
        private static object Column(DataRow row, string column)
        {
            return row.Table.Columns.Contains(column) && !row.IsNull(column) ? row[column] : null;
        }
        #endregion

        #region Shared with other jobs (a user's open reports)
        /// <summary>
        /// "Reports": the open reports of the user.
        /// </summary>
        public DataSet emGet_ReportList_Authoring(string Token, long UserID)
        {
            var user = store.UserByToken(Token);
            long authorID = SameCompanyUser(user, UserID).Field<long>("ID");
            var table = Store.NewTable("Reports", "ReportID:Int64", "ReportTitle", "AutoExpense:Boolean", "AutoExpenseAllowAdd:Boolean");
            foreach (var r in store["Reports"].AsEnumerable().Where(r => r.Field<long>("AuthorUserID") == authorID && r.Field<int>("Status") == 0).OrderByDescending(r => r.Field<long>("ID")))
                table.Rows.Add(r["ID"], r["ReportTitle"], false, true);
            return Store.Reply(table);
        }
        #endregion

        #region Upload and file URLs
        /// <summary>
        /// The URL the app posts a picture to for the wallet (see WalletFileEndpoints.Upload).
        /// </summary>
        public string emGet_WalletUploadURL(string Token, long UserID)
        {
            var user = store.UserByToken(Token);
            var owner = SameCompanyUser(user, UserID);
            return $"https://{store.CompanyOf(user)["ServerAddress"]}{WalletFileEndpoints.UploadPath}?UserID={owner["ID"]}&ExpenseID=0&Token={Token}";
        }

        /// <summary>
        /// The URL the app posts a picture to for one expense: the file goes straight onto it.
        /// </summary>
        public string emGet_FileUploadURL_BindExpense(string Token, long ExpenseID)
        {
            var user = store.UserByToken(Token);
            var expense = store["Expenses"].AsEnumerable().FirstOrDefault(e => e.Field<long>("ID") == ExpenseID) ?? throw new SoapFault($"Expense {ExpenseID} was not found.");
            var owner = SameCompanyUser(user, expense.Field<long>("AuthorID"));
            return $"https://{store.CompanyOf(user)["ServerAddress"]}{WalletFileEndpoints.UploadPath}?UserID={owner["ID"]}&ExpenseID={ExpenseID}&Token={Token}";
        }

        public string emGet_WalletFileURL(string Token, long UserID, long FileID, int Scale, bool IsMap, bool GetRedirectURL)
        {
            var user = store.UserByToken(Token);
            var file = store["Files"].AsEnumerable().FirstOrDefault(f => f.Field<long>("ID") == FileID && f.Field<long>("UserID") == UserID) ?? throw new SoapFault($"File {FileID} was not found.");
            SameCompanyUser(user, UserID);
            return FileURL(user, file, Scale);
        }

        public string emGet_FileAttachmentURL(string Token, long ReportID, long FileID, int Scale, bool IsMap, bool GetRedirectURL)
        {
            var user = store.UserByToken(Token);
            var file = store["Files"].AsEnumerable().FirstOrDefault(f => f.Field<long>("ID") == FileID
                && store["Expenses"].AsEnumerable().Any(e => e.Field<long>("ID") == f.Field<long>("ExpenseID") && e.Field<long>("ReportID") == ReportID))
                ?? throw new SoapFault($"File {FileID} was not found in report {ReportID}.");
            SameCompanyUser(user, file.Field<long>("UserID"));
            return FileURL(user, file, Scale);
        }

        private string FileURL(DataRow user, DataRow file, int scale)
        {
            return $"https://{store.CompanyOf(user)["ServerAddress"]}{WalletFileEndpoints.FilePath}?FileID={file["ID"]}&Scale={scale}";
        }
        #endregion

        #region Wallet e-mail addresses
        /// <summary>
        /// Tables[0]: the addresses linked to the wallet.
        /// </summary>
        public DataSet emGet_WalletEmailAddress_List(string Token, long UserID)
        {
            var user = store.UserByToken(Token);
            long walletID = SameCompanyUser(user, UserID).Field<long>("ID");
            var table = Store.NewTable("EmailAddresses", "ID:Int64", "EmailAddress", "Verified:Boolean");
            foreach (var a in store["WalletEmails"].AsEnumerable().Where(a => a.Field<long>("UserID") == walletID).OrderBy(a => a.Field<long>("ID")))
                table.Rows.Add(a["ID"], a["EmailAddress"], a["Verified"]);
            return Store.Reply(table);
        }

        /// <summary>
        /// Links the address to the user's wallet: the user's own sign-in address is verified at
        /// once, any other waits for its validation mail. An address can feed one wallet only.
        /// </summary>
        public DataSet emGet_WalletEmailAddress_Add(string Token, long UserID, string NewEmailAddress)
        {
            var user = store.UserByToken(Token);
            var owner = SameCompanyUser(user, UserID);
            string email = (NewEmailAddress ?? "").Trim();
            int at = email.IndexOf('@');
            if (at < 1 || at != email.LastIndexOf('@') || email.IndexOf('.', at) < 0 || email.Contains(' '))
                throw new SoapFault($"\"{email}\" is not a valid e-mail address.");
            var emails = store["WalletEmails"];
            if (emails.AsEnumerable().Any(a => string.Equals(a.Field<string>("EmailAddress"), email, StringComparison.OrdinalIgnoreCase)))
                throw new SoapFault($"{email} is already linked to a receipt wallet.");
            bool own = string.Equals(owner.Field<string>("EmailAddress"), email, StringComparison.OrdinalIgnoreCase);
            emails.Rows.Add(Store.NextID(emails), owner["ID"], email, own, own ? DBNull.Value : DateTime.UtcNow);
            return emGet_WalletEmailAddress_List(Token, UserID);
        }

        public DataSet emGet_WalletEmailAddress_Delete(string Token, long EmailAddressID)
        {
            var user = store.UserByToken(Token);
            var address = WalletEmail(user, EmailAddressID);
            long walletID = address.Field<long>("UserID");
            address.Delete();
            store["WalletEmails"].AcceptChanges();
            return emGet_WalletEmailAddress_List(Token, walletID);
        }

        /// <summary>
        /// Sends the validation mail again (ValidationSent records when).
        /// </summary>
        public DataSet emGet_WalletEmailAddress_ResendValidationEmail(string Token, long EmailAddressID)
        {
            var user = store.UserByToken(Token);
            var address = WalletEmail(user, EmailAddressID);
            if (address.Field<bool>("Verified"))
                throw new SoapFault($"{address["EmailAddress"]} is already verified.");
            address["ValidationSent"] = DateTime.UtcNow;
            return emGet_WalletEmailAddress_List(Token, address.Field<long>("UserID"));
        }

        private DataRow WalletEmail(DataRow user, long id)
        {
            var address = store["WalletEmails"].AsEnumerable().FirstOrDefault(a => a.Field<long>("ID") == id) ?? throw new SoapFault($"E-mail address {id} was not found.");
            SameCompanyUser(user, address.Field<long>("UserID"));
            return address;
        }
        #endregion
    }

    /// <summary>
    /// The plain HTTP side of the wallet: the upload URLs the app posts a picture's bytes to
    /// (answering "OKFileID=&lt;id&gt;"), and the file URLs that give the stored bytes back.
    /// </summary>
    public static class WalletFileEndpoints
    {
        public const string UploadPath = "/epwebservices/upload.aspx";
        public const string FilePath = "/epwebservices/file.aspx";

        public static async Task<IResult> Upload(HttpRequest request, Store store)
        {
            var body = new MemoryStream();
            await request.Body.CopyToAsync(body);
            byte[] bytes = body.ToArray();
            var q = request.Query;
            lock (store)
            {
                DataRow user;
                try
                {
                    user = store.UserByToken(q["Token"]);
                }
                catch (SoapFault e)
                {
                    return Results.Text(e.Message);
                }
                if (!long.TryParse(q["UserID"], out long userID) || store.UserByID(userID)?.Field<long>("CompanyID") != user.Field<long>("CompanyID"))
                    return Results.Text("The wallet was not found.");
                if (bytes.Length == 0)
                    return Results.Text("The file is empty.");
                long.TryParse(q["ExpenseID"], out long expenseID);
                string name = q["Filename"].ToString();
                if (string.IsNullOrWhiteSpace(name))
                    name = "IMG" + DateTime.Now.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture);
                string mime = name.EndsWith(".route", StringComparison.OrdinalIgnoreCase) ? "text/route"
                    : bytes.Length > 2 && bytes[0] == 0xFF && bytes[1] == 0xD8 ? "image/jpeg"
                    : bytes.Length > 4 && bytes[0] == 0x89 && bytes[1] == (byte)'P' ? "image/png" : "application/octet-stream";

                var files = store["Files"];
                var file = files.NewRow();
                long id = Store.NextID(files);
                file["ID"] = id;
                file["UserID"] = userID;
                file["Filename"] = name;
                file["mime"] = mime;
                file["ExpenseID"] = expenseID;
                file["Content"] = bytes;
                file["Uploaded"] = DateTime.UtcNow;
                files.Rows.Add(file);
                ReceiptReader.Read(store, file);
                return Results.Text(q["ReturnFileID"] == "1" ? "OKFileID=" + id : "OK");
            }
        }

        public static IResult Download(HttpRequest request, Store store)
        {
            lock (store)
            {
                long.TryParse(request.Query["FileID"], out long id);
                var file = store["Files"].AsEnumerable().FirstOrDefault(f => f.Field<long>("ID") == id);
                if (file == null || file.IsNull("Content"))
                    return Results.NotFound();
                return Results.Bytes(file.Field<byte[]>("Content"), file.Field<string>("mime"));
            }
        }
    }
}
