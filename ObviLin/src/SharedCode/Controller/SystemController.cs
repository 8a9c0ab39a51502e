/*
 * Fetches a service status message, keeps a login background image and a white-label logo cached
 * on the device, reads and changes a few company settings, uploads stored error records, and reads
 * and saves billing details. State shared between calls lives in Session: cached file paths, the
 * background expiry and position, and the logo URL. Downloads run on thread-pool workers, and
 * their results reach the caller through callbacks rather than return values. Background failures
 * are logged with DbController.AddError, while calls that act for the user hide the optional
 * Loading and show Popup.Error.
 */
using Android.Content.Res;
using telleNor;
using SharedCode.Entity;
using SharedCode.WebService;
using System;
using System.IO;
using System.Net.Http;
using System.Net.Sockets;
using System.Net.Security;
using System.Threading;
using System.Threading.Tasks;
using static Xamarin.Essentials.Permissions;

namespace SharedCode.Controller
{
    class SystemController
    {
        /// <summary>
        /// One static HttpClient serves every SystemController instance and both status requests.
        /// </summary>
        private static readonly HttpClient client = new HttpClient();

        public SystemController()
        {
        }

        public async Task<(string Desc, string Url)> CheckSystemStatus()
        {
            // Uses the session language and falls back to the device language when the session
            // value is null or empty.
            string lang = string.IsNullOrEmpty(Session.LanguageID) ? Lang.GetDeviceLanguageID() : Session.LanguageID;
            try
            {
                string result = "";

                try
                {
                    // Any failure on the language-specific address falls through to the plain
                    // address; if that also fails, the outer catch logs it and the localized
                    // fallback text below is returned.
                    result = await client.GetStringAsync("https://systemstatus.obvilin.example/" + lang);
                }
                catch (Exception ex)
                {
                    result = await client.GetStringAsync("https://systemstatus.obvilin.example");
                }

                if (!string.IsNullOrEmpty(result))
                {
                    result = result.Trim();
                    // The first line is the description and the second the URL. Where NewLine is
                    // "\n", a body "A\r\nB" splits into "A\r" and "B", and the Replace trims the
                    // first to "A".
                    string[] lines = result.Split(Environment.NewLine);
                    if (lines.Length > 1 && !string.IsNullOrEmpty(lines[1]))
                    {
                        return (lines[0].Replace("\r", ""), lines[1]);
                    }

                    // A body with no usable second line becomes the whole description, with no
                    // URL.
                    return (result, null);
                }

                // An empty body returns an empty description, unlike a failed request, which
                // returns the fallback text.
                return (result, null);
            }
            catch (Exception ex)
            {
                DbController.AddError(ex);
            }

            // Reached only after the exception above has been logged.
            return (Lang.Text("m_662"), null);
        }

        /// <summary>
        /// The callback may run more than once: first synchronously with a cached file, and later
        /// from a thread-pool worker. A missing BackgroundInfo row or a DBNull column throws, and
        /// that is logged by the outer catch.
        /// </summary>
        public async void GetLoginBackground(Action<string, string> callback)
        {
            try
            {
                var fileExists = System.IO.File.Exists(Session.BackgroundPath);
                if (fileExists)
                {
                    callback(Session.BackgroundPath, Session.BackgroundPosition);
                }

                // Refreshes when there is no cached file, no expiry, or the expiry has passed in
                // UTC.
                if (!fileExists || (!Session.BackgroundExpiry.HasValue || Session.BackgroundExpiry <= DateTime.UtcNow))
                {
                    MasterService ms = new MasterService();
                    var db = await ms.GetBackground();
                    string url = (string)db.Tables["BackgroundInfo"].Rows[0]["URL"];
                    var exp = (DateTime)db.Tables["BackgroundInfo"].Rows[0]["Expiry"];
                    string desc = (string)db.Tables["BackgroundInfo"].Rows[0]["Description"];
                    // The name comes from the last URL segment, and the position from the text
                    // before the first dot. For example, ".../beach-l.jpg" gives
                    // "background_beach-l", which ends in "-l", so the position is "l".
                    // "a.b-r.jpg" gives "background_a", so the position is "".
                    var filename = "background_" + url.Substring(url.LastIndexOf("/") + 1);
                    var filepath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), filename);
                    var pos = filename.Split(".")[0].ToLower();
                    if (pos.EndsWith("-l"))
                    {
                        pos = "l";
                    }
                    else if (pos.EndsWith("-r"))
                    {
                        pos = "r";
                    }
                    else
                    {
                        pos = "";
                    }

                    // Session is updated before the download finishes. If the file never arrives,
                    // the next call finds it missing and fetches again.
                    Session.BackgroundPath = filepath;
                    Session.BackgroundExpiry = exp;
                    Session.BackgroundDesc = desc;
                    Session.BackgroundPosition = pos;

                    ThreadPool.QueueUserWorkItem(async (s) =>
                    {
                        try
                        {
                            // The file name is used as the search pattern, so a file already on
                            // disk skips the download.
                            var foundFiles = Directory.GetFiles(Environment.GetFolderPath(Environment.SpecialFolder.Personal), filename);

                            if (foundFiles.Length > 0)
                            {
                                callback(filepath, Session.BackgroundPosition);
                            }
                            else
                            {
                                using (HttpClientWithProgress client = new HttpClientWithProgress(url, filepath))
                                {
                                    await client.StartDownload();

                                    // After a download, the callback runs only when no cached
                                    // image was shown earlier. Otherwise the new path is picked up
                                    // from Session on the next call.
                                    if (System.IO.File.Exists(filepath) && !fileExists)
                                    {
                                        callback(filepath, Session.BackgroundPosition);
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            DbController.AddError(ex);
                        }
                    });

                }
            }
            catch (Exception ex)
            {
                DbController.AddError(ex);
            }
        }

        /// <summary>
        /// An empty URL clears both logo values, and a URL equal to the current one does nothing. A
        /// new URL downloads in the background, and Session switches to the new logo only once the
        /// file exists, so a failed download leaves the old values untouched.
        /// </summary>
        public void DownloadWhiteLabelLogo(string url)
        {
            try
            {
                if (string.IsNullOrEmpty(url))
                {
                    Session.WhiteLabelLogoURL = "";
                    Session.WhiteLabelLogoPath = "";
                    return;
                }
                else if (url != Session.WhiteLabelLogoURL)
                {
                    var filename = "whitelabel_" + url.Substring(url.LastIndexOf("/") + 1);
                    var filepath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), filename);
                    // Exceptions inside this worker lambda are logged here, not by the surrounding try.
                    ThreadPool.QueueUserWorkItem(async (s) =>
                    {
                        try
                        {
                            using (HttpClientWithProgress client = new HttpClientWithProgress(url, filepath))
                            {
                                await client.StartDownload();

                                if (System.IO.File.Exists(filepath))
                                {
                                    Session.WhiteLabelLogoURL = url;
                                    Session.WhiteLabelLogoPath = filepath;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            DbController.AddError(ex);
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                DbController.AddError(ex);
            }
        }

        /// <summary>
        /// With no stored path the callback gets "", and with an existing file it runs
        /// synchronously with that path. Otherwise the logo is downloaded again from the stored
        /// URL, and the callback runs on a worker only after a successful download.
        /// </summary>
        public void GetWhiteLabelLogoPath(Action<string> callback)
        {
            if (string.IsNullOrEmpty(Session.WhiteLabelLogoPath))
            {
                callback("");
                return;
            }

            var fileExists = System.IO.File.Exists(Session.WhiteLabelLogoPath);
            if (fileExists)
            {
                callback(Session.WhiteLabelLogoPath);
            }
            else
            {
                ThreadPool.QueueUserWorkItem(async (s) =>
                {
                    try
                    {
                        // Builds the same "whitelabel_" name as DownloadWhiteLabelLogo, so the new
                        // download lands where the earlier one would have been.
                        var filename = "whitelabel_" + Session.WhiteLabelLogoURL.Substring(Session.WhiteLabelLogoURL.LastIndexOf("/") + 1);
                        var filepath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), filename);
                        using (HttpClientWithProgress client = new HttpClientWithProgress(Session.WhiteLabelLogoURL, filepath))
                        {
                            await client.StartDownload();
                            if (System.IO.File.Exists(filepath))
                            {
                                Session.WhiteLabelLogoPath = filepath;
                                callback(filepath);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        DbController.AddError(ex);
                    }
                });
            }
        }

        /// <summary>
        /// The notice text is passed on unchanged. On failure the error is only logged and the
        /// callback is not invoked.
        /// </summary>
        public async void GetPlaidEnabledNotice(Action<string> callback)
        {
            try
            {
                AdminService AS = new AdminService();
                var result = await AS.smGet_PlaidEnabledNotice();
                callback(result);
            }
            catch (Exception ex)
            {
                DbController.AddError(ex);
            }
        }

        public async void GetPlaidPricing(Action<string> callback)
        {
            try
            {
                AdminService AS = new AdminService();
                var ds = await AS.smGet_Company_Info_Communications_Report_Labels();
                // Reads the first row of the first table. A DBNull value makes the cast throw,
                // which is logged, and the callback is skipped.
                string py = (string)ds.Tables[0].Rows[0]["PlaidPricing"];
                callback(py);
            }
            catch (Exception ex)
            {
                DbController.AddError(ex);
            }
        }

        /// <summary>
        /// A true result also clears Session.ShowPlaidIntro. The Loading is hidden here only on
        /// failure, which returns false after showing the error.
        /// </summary>
        public async Task<bool> ChangePlaidEnabled(bool enabled, Loading loading = null)
        {
            try
            {
                AdminService AS = new AdminService();
                var result = await AS.smChange_Company_PlaidEnabled(enabled);
                if (result)
                {
                    Session.ShowPlaidIntro = false;
                }

                return result;
            }
            catch (Exception ex)
            {
                loading?.Hide();
                Popup.Error(ex);
            }
            return false;
        }

        public async void SendErrors()
        {
            try
            {
                var list = DbController.GetErrorList();
                if (list?.Count > 0)
                {
                    // Uploads only when server, email and token are set and the token is under
                    // seven hours old. A token time of 08:00 UTC, for example, allows sending
                    // until 15:00 UTC.
                    if (!string.IsNullOrEmpty(Session.WebServer) && !string.IsNullOrEmpty(Session.UserEmail) && !string.IsNullOrEmpty(Session.UserToken) && Session.UserTokenTime.AddHours(7) >= DateTime.UtcNow)
                    {
                        SharedCode.WebService.MainService mainService = new SharedCode.WebService.MainService();
                        foreach (var err in list)
                        {
                            bool result = await mainService.logAdd_Error(Tools.GetDeviceType(), err.AppVersion, Session.LanguageID, err.SystemTime, err.ErrorMessage, err.StackTrace, err.RequestMessage, null, false);
                            // Each record is deleted once its upload call returns, whatever the
                            // returned bool. An exception ends the pass silently and leaves the
                            // rest stored for a later call.
                            DbController.db.Delete(err);
                        }
                    }
                }
            }
            catch (Exception ex)
            { }
        }
    }

    /// <summary>
    /// Reads and saves the company billing address and card details through one AdminService per
    /// instance.
    /// </summary>
    class BillingController
    {
        AdminService adminService;
        public BillingController()
        {
            adminService = new AdminService();
        }

        /// <summary>
        /// Maps the first row of the first table into a BillingEntity. On any failure it shows the
        /// error and returns null.
        /// </summary>
        public async Task<BillingEntity> GetBillingInformation()
        {
            try
            {
                var ds = await adminService.GetCompanyInfo_AddressCC();
                var item = Tools.CreateItemFromRow<BillingEntity>(ds.Tables[0].Rows[0]);
                
                return item;
            }
            catch (Exception ex)
            {
                Popup.Error(ex);
            }

            return null;
        }

        /// <summary>
        /// The callback is invoked once per call: with the service result on success, and with
        /// false after an error popup on failure.
        /// </summary>
        public async void SaveBillingInformation(BillingEntity be, Action<bool> callback = null, Loading loading = null)
        {
            try
            {
                loading?.Show();
                var res = await adminService.UpdateCompanyInfo_AddressCC(be.Address1, be.Address2, be.City, be.Province, be.PostalCode, be.Country, be.BillCreditCard,
                    be.CreditCardType, be.CreditCardNumber, be.CreditCardName, be.CreditCardExpiryMonth, be.CreditCardExpiryYear);
                loading?.Hide();
                callback?.Invoke(res);
            }
            catch (Exception ex)
            {
                loading?.Hide();
                Popup.Error(ex);
                callback?.Invoke(false);
            }
        }
    }
}
