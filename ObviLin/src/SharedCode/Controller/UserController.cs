/*
 * Runs the client's sign-in and account flows: it finds the user's server through the master
 * service, gets a token by password, OpenID or SAML, loads the profile and permissions, and
 * handles password status, password changes, logout and impersonation. All results go into the
 * static Session rather than into the controller, so calls depend on order. A login method sets
 * Session.WebServer and Session.UserToken, and InitUser then reads that token to fill the rest of
 * Session. For SAML, GetAuthenticationInfo fills an SsoEntity, GetSAMLUrl adds the relay state and
 * request ID, and UserLoginSAML exchanges the response. Impersonation saves the signed-in identity
 * in Back* fields, and EndImpersonation restores them.
 */
using System;
using System.Collections.Generic;
using SharedCode.WebService;
using System.Threading.Tasks;
using System.Data;
using SharedCode.Entity;
using System.Linq;
using Newtonsoft.Json;

namespace SharedCode.Controller
{
    /// <summary>
    /// Each instance creates its own services and keeps no per-user state. Everything it learns
    /// goes into the static Session, so any instance can continue a flow started by another.
    /// </summary>
    class UserController
    {
        /// <summary>
        /// masterService maps an email or token to a server address, authenticationService issues
        /// tokens and session info, mainService handles the signed-in user's data, and
        /// notifierController removes the device registration on logout.
        /// </summary>
        private MasterService masterService;
        private AuthenticationService authenticationService;
        private NotifierController notifierController;
        private MainService mainService;
        public UserController()
        {
            masterService = new MasterService();
            authenticationService = new AuthenticationService();
            notifierController = new NotifierController();
            mainService = new MainService();
        }

        /// <summary>
        /// This is a two-stage lookup: the master service resolves the email to a ServerAddress and
        /// an AppAddress, then the authentication service returns the SSO settings for that user.
        /// The method is async void, so the caller cannot await it and learns the outcome only
        /// through the callbacks. errorCallback is invoked without a null check, so it must be
        /// supplied.
        /// </summary>
        public async void GetAuthenticationInfo(string email, Action<SsoEntity> successCallback, Action<string, string> errorCallback)
        {
            try
            {
                // ConfigureAwait(true) resumes on the captured context, so the Session writes and
                // callbacks below run in the context the call started from.
                DataSet dataSet = await masterService.GetServerAddress(email).ConfigureAwait(true);
                // This needs a non-null set, at least one row in the first table and a non-null
                // ServerAddress. Any other result is reported with the localized m_147/m_334 pair
                // and makes no authentication request.
                if (dataSet != null && dataSet.Tables[0]?.Rows.Count > 0 && dataSet.Tables[0].Rows[0]["ServerAddress"] != DBNull.Value)
                {
                    // Session.WebServer is stored before the second request, and the catch block
                    // below also logs errors against this value.
                    Session.WebServer = (string)dataSet.Tables[0].Rows[0]["ServerAddress"];
                    var appAddress = (string)dataSet.Tables[0].Rows[0]["AppAddress"];
                    if (!string.IsNullOrEmpty(Session.WebServer))
                    {
                        dataSet = await authenticationService.GetAuthenticationInfo(email, Session.LanguageID, appAddress).ConfigureAwait(true);
                        if (dataSet != null)
                        {
                            // Only the first row of the first table is read, both for the company
                            // status and for the entity fields.
                            DataRow dataRow = dataSet.Tables[0].Rows[0];
                            // A non-empty CompanyStatus stops the flow. Its text goes to
                            // errorCallback as the message with an empty title, and no SsoEntity
                            // is built.
                            if (dataRow["CompanyStatus"] != DBNull.Value && !string.IsNullOrEmpty((string)dataRow["CompanyStatus"]))
                            {
                                errorCallback("", (string)dataRow["CompanyStatus"]);
                            }
                            else
                            {
                                // Columns of the row are mapped onto SsoEntity.
                                // WebAppServerAddress is then set from the master AppAddress,
                                // because GetSAMLUrl builds the consumer service URL from it.
                                var sso = Tools.CreateItemFromRow<SsoEntity>(dataRow);
                                sso.WebAppServerAddress = appAddress;
                                // The optional SSO table holds name/value pairs, and names not
                                // matched below are ignored. bool.Parse accepts "true" or "false"
                                // in any case, so a row ("saml_sign_request", "True") sets
                                // SAMLSignRequest to true. Any other text throws FormatException,
                                // which the catch reports through ex.Message.
                                if (dataSet.Tables.Contains("SSO") && dataSet.Tables["SSO"].Rows.Count > 0)
                                {
                                    foreach (DataRow r in dataSet.Tables["SSO"].Rows)
                                    {
                                        var paramName = (string)r["ParamName"];
                                        var paramValue = (string)r["ParamValue"];
                                        switch (paramName)
                                        {
                                            case "saml_use_redirect":
                                                sso.SAMLUseRedirect = bool.Parse(paramValue);
                                                break;
                                            case "saml_redirect_endpoint":
                                                sso.SAMLRedirectEndpoint = paramValue;
                                                break;
                                            case "saml_post_endpoint":
                                                sso.SAMLPostEndpoint = paramValue;
                                                break;
                                            case "saml_sign_request":
                                                sso.SAMLSignRequest = bool.Parse(paramValue);
                                                break;
                                            case "saml_compress_request":
                                                sso.SAMLCompressRequest = bool.Parse(paramValue);
                                                break;
                                        }
                                    }
                                }
                                // Only a run that reaches this point produces an SsoEntity. Every
                                // other path ends in errorCallback.
                                successCallback?.Invoke(sso);
                            }
                        }
                        else
                        {
                            // A null authentication result is reported with an empty title and an
                            // empty message.
                            errorCallback("", "");
                        }
                    }
                    else
                    {
                        errorCallback("", "");
                    }
                }
                else
                {
                    errorCallback(Lang.Text("m_147"), Lang.Text("m_334"));
                }
            }
            catch (Exception ex)
            {
                // A TimeoutException gets a fixed localized message, and any other exception shows
                // its own Message. The error is logged after the callback, using whatever
                // Session.WebServer holds at that moment.
                if (ex is TimeoutException)
                    errorCallback(Lang.Text("m_147"), Lang.Text("m_642"));
                else
                    errorCallback(Lang.Text("m_147"), ex.Message);

                DbController.AddError(ex, Session.WebServer);
            }
        }

        /// <summary>
        /// Exchanges the OpenID query string for a token through a single request. On success the
        /// session identity is set and successCallback receives true. A null set or an empty token
        /// falls through to errorCallback("", ""), and an exception passes its message with an
        /// empty title.
        /// </summary>
        public async void UserLoginOpenID(string email, string responseQuery, Action<bool> successCallback, Action<string, string> errorCallback)
        {
            //responseQuery -> query string receive from OpenID server
            try
            {
                DataSet dataSet = await authenticationService.RequestToken_OpenID(responseQuery).ConfigureAwait(true);
                if (dataSet != null)
                {
                    // The token is taken from the first row of the first table. A null or empty
                    // value skips the session update and reaches the error call at the end of the
                    // method.
                    var token = (string)dataSet?.Tables[0].Rows[0]["Token"];
                    if (token != null && token.Length > 0)
                    {
                        Session.UserEmail = email;
                        // This flow has no password, so UserPass is blanked. InitUser later passes
                        // Session.UserPass to DbController.InsertUserLocal, which means an OpenID
                        // login is stored locally with an empty password.
                        Session.UserPass = "";
                        Session.UserToken = token;
                        // The time the token was obtained is recorded in UTC.
                        Session.UserTokenTime = DateTime.UtcNow;
                        Session.PasswordChecked = false; //we reset the value like the login process, so we will reconfirm password again if it is expired and the system requires for that
                        // Clearing ImpersonateMode lets InitUser write this user to the local
                        // store, and it keeps EndImpersonation from acting on this session.
                        Session.ImpersonateMode = false;
                        successCallback?.Invoke(true);
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                // Here the error is logged before the callback runs, unlike UserLogin and
                // GetAuthenticationInfo, which log after it.
                DbController.AddError(ex, Session.WebServer);
                errorCallback("", ex.Message);
                return;
            }
            // This is reached when the token request returned null or an empty token.
            errorCallback("", "");
        }

        /// <summary>
        /// The SAML response comes from one of two sources. When loadResponseFromMaster is true,
        /// the response was stored on the master service under sso.RelayState; it is read,
        /// exchanged for a token and then deleted. Otherwise sso.SAMLResponse and
        /// sso.RelayStateResponse are sent directly. Either way, RelayState and AuthRequestID must
        /// already be set by GetSAMLUrl.
        /// </summary>
        public async void UserLoginSAML(SsoEntity sso, bool loadResponseFromMaster, Action<bool> successCallback, Action<string, string> errorCallback)
        {
            try
            {
                DataSet dataSet = null;

                if (loadResponseFromMaster)
                {
                    var masterDataSet = await masterService.Get_SSO_SAML_AuthResponseEncoded(sso.RelayState).ConfigureAwait(true);
                    // If no response is stored under this relay state, dataSet stays null and the
                    // method ends with errorCallback("", "").
                    if (masterDataSet.Tables[0].Rows.Count > 0)
                    {
                        // sso.RelayState is passed as both the sent and the returned relay state,
                        // because the stored response was found by that same value.
                        dataSet = await authenticationService.RequestToken_SAML(
                            sso.UserID,
                            sso.Language,
                            (string)masterDataSet.Tables[0].Rows[0]["AuthResponseEncoded"],
                            sso.RelayState,
                            sso.RelayState,
                            sso.AuthRequestID,
                            sso.EmailAddress,
                            sso.WebAppServerAddress)
                            .ConfigureAwait(true);

                        // The stored response is deleted after the exchange. A second call with
                        // the same RelayState then finds no rows and ends in errorCallback("",
                        // "").
                        var result = await masterService.Delete_SSO_SAML_AuthResponseEncoded(sso.RelayState).ConfigureAwait(true);
                    }
                }
                else
                {
                    // This path sends the response the caller already holds, together with the
                    // relay state the identity provider returned and the original RelayState and
                    // AuthRequestID.
                    dataSet = await authenticationService.RequestToken_SAML(
                            sso.UserID,
                            sso.Language,
                            sso.SAMLResponse,
                            sso.RelayState,
                            sso.RelayStateResponse,
                            sso.AuthRequestID,
                            sso.EmailAddress,
                            sso.WebAppServerAddress)
                            .ConfigureAwait(true);
                }

                if (dataSet != null)
                {
                    var token = (string)dataSet?.Tables[0].Rows[0]["Token"];
                    if (token != null && token.Length > 0)
                    {
                        // The session email comes from the SsoEntity rather than from a separate
                        // parameter.
                        Session.UserEmail = sso.EmailAddress;
                        Session.UserPass = "";
                        Session.UserToken = token;
                        Session.UserTokenTime = DateTime.UtcNow;
                        Session.PasswordChecked = false; //we reset the value like the login process, so we will reconfirm password again if it is expired and the system requires for that
                        Session.ImpersonateMode = false;
                        successCallback?.Invoke(true);
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                DbController.AddError(ex, Session.WebServer);
                errorCallback("", ex.Message);
                return;
            }
            errorCallback("", "");
        }

        /// <summary>
        /// This is the password login. Unlike GetAuthenticationInfo, a failed master lookup is not
        /// fatal here: if the lookup yields no address, any Session.WebServer left from an earlier
        /// lookup is still used. successCallback is invoked without a null check, so both callbacks
        /// must be supplied.
        /// </summary>
        public async void UserLogin(string email, string password, Action<bool> successCallback, Action<string, string> errorCallback)
        {
            try
            {
                DataSet dataSet = await masterService.GetServerAddress(email).ConfigureAwait(true);

                if (dataSet != null && dataSet.Tables[0]?.Rows.Count > 0 && dataSet.Tables[0].Rows[0]["ServerAddress"] != DBNull.Value)
                {
                    Session.WebServer = (string)dataSet.Tables[0].Rows[0]["ServerAddress"];
                }

                // Without an address from this lookup or an earlier one, the method reports the
                // same localized pair that GetAuthenticationInfo uses for an unknown server, and
                // sends no token request.
                if (!string.IsNullOrEmpty(Session.WebServer))
                {
                    dataSet = await authenticationService.RequestToken_Password(email, password, Session.LanguageID).ConfigureAwait(true);
                    if (dataSet != null)
                    {
                        var token = (string)dataSet?.Tables[0].Rows[0]["Token"];
                        if (token != null && token.Length > 0)
                        {
                            Session.UserEmail = email;
                            // The password is kept in Session.UserPass so that InitUser can store
                            // it locally and ImpersonateUser can back it up.
                            Session.UserPass = password;
                            Session.UserToken = token;
                            Session.UserTokenTime = DateTime.UtcNow;
                            Session.PasswordChecked = false; //we reset the value like the login process, so we will reconfirm password again if it is expired and the system requires for that
                            Session.ImpersonateMode = false;
                            successCallback(true);
                        }
                        else if ((bool)dataSet?.Tables[0].Rows[0]["ReachFailedCountLimit"])
                        {
                            // When no token is issued, the ReachFailedCountLimit flag chooses the
                            // message: true gives m_296, false gives m_334. A DBNull flag makes
                            // the bool cast throw, and the catch reports that exception instead.
                            errorCallback(Lang.Text("m_147"), Lang.Text("m_296"));
                        }
                        else
                        {
                            errorCallback(Lang.Text("m_147"), Lang.Text("m_334"));
                        }
                    }
                    else
                    {
                        // A null token result is reported with an empty title and an empty
                        // message.
                        errorCallback("", "");
                    }
                }
                else
                {
                    errorCallback(Lang.Text("m_147"), Lang.Text("m_334"));
                }
            }
            catch (Exception ex)
            {
                if (ex is TimeoutException)
                    errorCallback(Lang.Text("m_147"), Lang.Text("m_642"));
                else
                    errorCallback(Lang.Text("m_147"), ex.Message);

                DbController.AddError(ex, Session.WebServer);
            }
        }

        /// <summary>
        /// Requires Session.UserToken from a completed login. It loads the profile, permissions and
        /// currency into Session and returns true. On any failure it shows Popup.Error and returns
        /// false, and Session may then be left partly filled.
        /// </summary>
        public async Task<bool> InitUser()
        {
            try
            {
                // Both requests are started before the first await, so the session-info and
                // currency calls overlap.
                var getSessionInfo = authenticationService.GetSessionInfo(Session.UserToken);
                var getCurrencies = mainService.spGet_MyCurrencyList();
                var dataSet = await getSessionInfo;
                // The result must contain a Session table with at least one row, a Permissions
                // table with any number of rows, and a Misc table with at least one row. A missing
                // table, row or column throws, and the method returns false.
                var sessionRow = dataSet.Tables["Session"].Rows[0];
                var permissionRows = dataSet.Tables["Permissions"].Rows;
                var miscRow = dataSet.Tables["Misc"].Rows[0];

                // These casts require the exact column types (long, string, bool, int). A DBNull
                // in any of these columns throws InvalidCastException.
                Session.UserID = (long)sessionRow["UserID"];
                Session.UserCurrencyID = (long)sessionRow["DefaultCurrencyID"];
                Session.UserCountryID = (long)sessionRow["CurrencyCountryID"];
                Session.UserName = (string)sessionRow["UserName"];
                Session.CompanyGUID = (string)sessionRow["CompanyGUID"];
                Session.IsApprover = (bool)miscRow["IsApprover"];
                Session.AllowCashAdvance = (bool)miscRow["AllowCashAdvance"];
                Session.AllowTransactionModifications = (bool)miscRow["AllowTransactionModifications"];
                Session.GDPREnabled = (bool)miscRow["GDPR_Enabled"];
                Session.TravelSite = (int)miscRow["TravelSite"];
                Session.IsPlaidAdmin = (bool)miscRow["IsPlaidAdmin"];
                Session.ShowPlaidIntro = (bool)miscRow["ShowPlaidIntro"];
                Session.ShowCreditCardReminder = (bool)miscRow["CreditCardReminder"];
                Session.IsCreditCardReminderMandatory = (bool)miscRow["CreditCardMandatory"];
                Session.CreditCardReminderNotice = (string)miscRow["CreditCardNotice"];
                Session.HidePlaid = (bool)miscRow["HidePlaid"];
                // These fields are reset to fixed defaults on every call, so values from a
                // previous user do not carry over. The Viewing*OfUserID fields all start at the
                // user's own ID.
                Session.BillingInfoUpdated = false;
                Session.ViewingTransactionsOfUserID = Session.UserID;
                Session.ViewingTravelBookingsOfUserID = Session.UserID;
                Session.ViewingWalletOfUserID = Session.UserID;
                Session.ImagingEnabled = false;
                Session.ImagingRecognitionEnabled = false;
                Session.CanAuthor = false;
                Session.CanAuthorForSelf = false;
                Session.WalletEnabled = false;
                Session.MinMatchRate = 0;
                Session.SubmitCompletedOnly = true;
                // Permissions are matched by exact title, and unknown titles are ignored. The nine
                // flags set here are not reset above, so a title missing from the table keeps its
                // value from the previous session.
                foreach (DataRow r in permissionRows)
                {
                    var name = (string)r["PermissionTitle"];
                    var value = (bool)r["PermissionValue"];

                    if (name == "Expense Manager")
                    {
                        Session.AllowExpenseManager = value;
                    }
                    else if (name == "Accounting Rights")
                    {
                        Session.IsAccounting = value;
                    }
                    else if (name == "Private Vendors")
                    {
                        Session.AllowPrivateVendors = value;
                    }
                    else if (name == "Private Project Numbers")
                    {
                        Session.AllowPrivateProjects = value;
                    }
                    else if (name == "Private Billable Sources")
                    {
                        Session.AllowPrivateBillableSources = value;
                    }
                    else if (name == "Private Attendees")
                    {
                        Session.AllowPrivateAttendees = value;
                    }
                    else if (name == "Split Expenses")
                    {
                        Session.AllowSplitExpenses = value;
                    }
                    else if (name == "Imaging Upload")
                    {
                        Session.AllowImagingUpload = value;
                    }
                    else if (name == "Settings Manager")
                    {
                        Session.IsSettingsManager = value;
                    }
                }

                SystemController systemController = new SystemController();
                // The white-label logo URL is taken from the Misc row and handed to
                // SystemController for download.
                systemController.DownloadWhiteLabelLogo((string)miscRow["WhiteLabel_LoginLogoURL"]);

                var currencies = await getCurrencies;
                // The currency code comes from the first row of CurrencyList, so an empty list
                // throws and the method returns false.
                Session.CurrencyCode = (string)currencies.Tables["CurrencyList"].Rows[0]["CurrencyCode"];

                // The local user record is skipped in impersonation mode, so an impersonated
                // identity is not written to the local store.
                if (!Session.ImpersonateMode)
                {
                    DbController.InsertUserLocal(Session.UserEmail, Session.UserPass, Session.UserName);
                }

                return true;
            }
            catch (Exception e)
            {
                Popup.Error(e);
            }
            return false;
        }

        /// <summary>
        /// Returns true whenever the status query succeeds, including when a popup is shown, so a
        /// true result does not mean the password is current. PasswordExpired chooses the text:
        /// m_495 if it is set, m_496 if not. The popup's main action calls goChangePassword, and
        /// its cancel-style action calls Logout.
        /// </summary>
        public async Task<bool> CheckPasswordStatus(Action goChangePassword)
        {
            try
            {
                var dataSet = await mainService.spGet_PasswordStatus().ConfigureAwait(true);
                var r = dataSet.Tables["PasswordStatus"].Rows[0];
                if ((bool)r["PasswordUpdateRequired"])
                {
                    var msg = (bool)r["PasswordExpired"] ? Lang.Text("m_495") : Lang.Text("m_496");
                    Popup.Action(msg, new PopupAction[] {
                        Popup.AlertAction(Lang.Text("m_354"), () =>
                        {
                            goChangePassword();
                        }),
                    }, Popup.AlertAction(Lang.Text("m_148"), () =>
                    {
                        // Logout is called without a Loading, so no indicator is shown during the
                        // logout requests.
                        Logout();
                    }, actionStyle: ActionStyle.Cancel));
                }

                return true;
            }
            catch (Exception e)
            {
                Popup.Error(e);
            }
            return false;
        }

        /// <summary>
        /// The callback receives the policy entity on success and null after an error popup, so
        /// callers must handle null.
        /// </summary>
        public async void GetPasswordPolicy(Action<PasswordEntity> callback, Loading loading = null)
        {
            try
            {
                if (loading != null)
                    loading.Show();

                var dataSet = await mainService.spGet_PasswordPolicy().ConfigureAwait(true);
                // The policy is mapped from the first row of the first table only.
                var entity = Tools.CreateItemFromRow<PasswordEntity>(dataSet.Tables[0].Rows[0]);

                if (loading != null)
                    loading.Hide();

                callback?.Invoke(entity);
            }
            catch (Exception e)
            {
                if (loading != null)
                    loading.Hide();

                Popup.Error(e);
                callback?.Invoke(null);
            }
        }
        /// <summary>
        /// Resolves the user's server through the master service and points Session.WebServer at it
        /// before sending the request. A result of exactly "OK" shows the localized confirmation
        /// m_123, and any other string is shown as it is.
        /// </summary>
        public async void ForgotPassword(string userEmail, Loading loading = null)
        {
            try
            {
                if (loading != null)
                    loading.Show();
                DataSet dataSet = await masterService.GetServerAddress(userEmail).ConfigureAwait(true);
                var serverAddress = dataSet?.Tables[0].Rows[0]["ServerAddress"];
                // A DBNull or empty address shows m_332. A null data set also lands here:
                // serverAddress becomes null, (string)null is null, and IsNullOrEmpty is true. An
                // empty first table instead throws on Rows[0] and goes to the catch.
                if (serverAddress == DBNull.Value || string.IsNullOrEmpty((string)serverAddress))
                {
                    Popup.Alert(Lang.Text("m_332"));

                    if (loading != null)
                        loading.Hide();
                }
                else
                {
                    Session.WebServer = (string)serverAddress;

                    var result = await authenticationService.ForgotPassword(userEmail).ConfigureAwait(true);

                    if (loading != null)
                        loading.Hide();

                    if (result == "OK")
                    {
                        Popup.Alert(Lang.Text("m_123"));
                    }
                    else
                    {
                        // Text returned by the service other than "OK" is shown to the user as the
                        // message.
                        Popup.Alert(result);
                    }
                }
            }
            catch (Exception e)
            {
                if (loading != null)
                    loading.Hide();

                Console.WriteLine(e.StackTrace);
                Popup.Error(e);
            }
        }
        /// <summary>
        /// When Errors is false, a confirmation is shown whose single button returns to the root
        /// without the saved password. When Errors is true, the server's ErrorText is shown if
        /// present. Otherwise, when PasswordAllowReuse is set, the no-reuse message is shown and
        /// the callback runs. That branch is the only place the callback is invoked. Errors with no
        /// text and PasswordAllowReuse false show nothing.
        /// </summary>
        public async void SetPassword(string oldPassword, string newPassword, Action callback = null, Loading loading = null)
        {
            try
            {
                if (loading != null)
                    loading.Show();

                var dataSet = await mainService.spSet_Password(oldPassword, newPassword).ConfigureAwait(true);
                var entity = Tools.CreateItemFromRow<PasswordEntity>(dataSet.Tables[0].Rows[0]);

                if (loading != null)
                    loading.Hide();

                if (!entity.Errors)
                {
                    Popup.Alert(Lang.Text("m_347"), Popup.AlertAction(Lang.Text("m_148"), () =>
                    {
                        // LogoutAfterChangedPassword works only on Session, so a fresh instance
                        // behaves the same as this one.
                        var userController = new UserController();
                        userController.LogoutAfterChangedPassword();
                    }, Colour.Red), "");
                }
                else
                {
                    if (!string.IsNullOrEmpty(entity.ErrorText))
                    {
                        Popup.Alert(entity.ErrorText);
                    }
                    else if (entity.Errors && string.IsNullOrEmpty(entity.ErrorText) && entity.PasswordAllowReuse)
                    {
                        Popup.Alert(Lang.Text("password_policy_no_reuse"));
                        callback?.Invoke();
                    }
                }
            }
            catch (Exception e)
            {
                if (loading != null)
                    loading.Hide();

                Popup.Error(e);
            }
        }

        /// <summary>
        /// The order matters: the device registration is deleted and the local record removed using
        /// Session.UserEmail, so both must run before ResetSession clears it. If DeleteUserDevice
        /// throws, the local record and the session stay as they were and an error popup is shown.
        /// </summary>
        public async void Logout(Loading loading = null)
        {
            try
            {
                await notifierController.DeleteUserDevice(Session.UserEmail, loading);
                DbController.DeleteUserLocal(Session.UserEmail);
                Session.ResetSession();
                Tools.BackToRoot();
            }
            catch (Exception e)
            {
                if (loading != null)
                    loading.Hide();

                Popup.Error(e);
            }
        }

        /// <summary>
        /// Only the stored password is cleared; the token, the local record and the other Session
        /// fields stay, and the app returns to the root.
        /// </summary>
        public void LogoutAfterChangedPassword()
        {
            Session.UserPass = "";
            Tools.BackToRoot();
        }

        /// <summary>
        /// Callback form of the Task overload below. The callback receives null if that overload
        /// fails.
        /// </summary>
        public async void GetAuthoringUser(ItemTypeEnum itemType, long exculdedUserId, Action<List<UserEntity>> callback, Loading loading = null)
        {
            var users = await GetAuthoringUser(itemType, exculdedUserId, loading).ConfigureAwait(true);
            callback?.Invoke(users);
        }

        /// <summary>
        /// Users come from one request with fixed arguments. A blank UserName is filled as
        /// FirstName + " " + LastName, so first name A and last name B give "A B". An
        /// exculdedUserId above zero drops the user with that ID; zero or less keeps the whole
        /// list. On failure an error popup is shown and null is returned.
        /// </summary>
        public async Task<List<UserEntity>> GetAuthoringUser(ItemTypeEnum itemType, long exculdedUserId = 0, Loading loading = null)
        {
            try
            {
                if (loading != null)
                    loading.Show();

                var dataSet = await mainService.emGetList_UsersAuthoringCount(0, "", 0, false, 0, 20, "", 0).ConfigureAwait(true);

                var items = Tools.CreateListFromTable<UserEntity>(dataSet.Tables[0]);

                items.ForEach(u =>
                {
                    if (string.IsNullOrEmpty(u.UserName))
                    {
                        u.UserName = u.FirstName + " " + u.LastName;
                    }
                });

                if (exculdedUserId > 0)
                {
                    items = items.Where(w => w.ID != exculdedUserId).ToList();
                }

                if (loading != null)
                    loading.Hide();

                return items;
            }
            catch (Exception e)
            {
                if (loading != null)
                    loading.Hide();

                Popup.Error(e);
            }
            return null;
        }

        /// <summary>
        /// Returns true once the request completes without an exception; the returned data set is
        /// not inspected. Session.LanguageID is not changed here.
        /// </summary>
        public async Task<bool> SetUserLanguage(string languageId, Loading loading = null)
        {
            try
            {
                if (loading != null)
                    loading.Show();

                var dataSet = await mainService.logSet_UserLanguage(languageId).ConfigureAwait(true);

                if (loading != null)
                    loading.Hide();

                return true;
            }
            catch (Exception e)
            {
                if (loading != null)
                    loading.Hide();

                Popup.Error(e);
            }
            return false;
        }

        /// <summary>
        /// Swaps the session to another user identified by a single-use token. An empty token does
        /// nothing and calls neither callback. Session.WebServer is switched to the target server
        /// before GetSessionInfo, and it is restored to backupAddress if the session row has no
        /// email or if any call throws.
        /// </summary>
        public async void ImpersonateUser(string singleUserToken, Action callback = null, Action failed = null, Loading loading = null)
        {
            if (!string.IsNullOrEmpty(singleUserToken))
            {
                // The current address is captured before the switch, because Session.WebServer has
                // already changed by the time the Back* fields are written.
                var backupAddress = Session.WebServer;
                try
                {
                    if (loading != null)
                        loading.Show();

                    var dataSet = await masterService.Impersonation_GetSingleUseTokenInfo(singleUserToken).ConfigureAwait(true);
                    var infoRow = dataSet.Tables["Info"].Rows[0];

                    var authService = new AuthenticationService();
                    Session.WebServer = (string)infoRow["ServerAddress"];
                    var result = await authService.GetSessionInfo((string)infoRow["Token"]).ConfigureAwait(true);
                    var sessionRow = result.Tables["Session"].Rows[0];

                    // Only a non-empty EmailAddress counts as success. An empty one restores the
                    // server address and hides the loading indicator, with no callback and no
                    // failed call.
                    if (sessionRow["EmailAddress"] != null && !string.IsNullOrEmpty((string)sessionRow["EmailAddress"]))
                    {
                        // Back* fields are saved only on the first impersonation. Chained
                        // impersonations then still return to the original signed-in user, not to
                        // the previously impersonated one.
                        if (!Session.ImpersonateMode)
                        {
                            Session.BackUserEmail = Session.UserEmail;
                            Session.BackUserPass = Session.UserPass;
                            Session.BackUserToken = Session.UserToken;
                            Session.BackWebServer = backupAddress;
                        }

                        Session.UserID = (long)sessionRow["UserID"];
                        Session.UserEmail = (string)sessionRow["EmailAddress"];
                        Session.UserToken = (string)sessionRow["Token"];

                        // ImpersonateMode being true is what makes InitUser skip the local store
                        // and lets EndImpersonation restore the backup.
                        Session.UserPass = "";
                        Session.ImpersonateMode = true;
                        Tools.BackToRoot();
                        callback?.Invoke();
                    }
                    else
                    {
                        Session.WebServer = backupAddress;
                    }

                    if (loading != null)
                        loading.Hide();
                }
                catch (Exception e)
                {
                    Session.WebServer = backupAddress;

                    if (loading != null)
                        loading.Hide();

                    Popup.Error(e);

                    failed?.Invoke();
                }
            }
        }

        /// <summary>
        /// Acts only in impersonation mode. If BackUserEmail is empty, it only navigates to the
        /// root and ImpersonateMode stays true. UserID and the other profile fields are not
        /// restored here.
        /// </summary>
        public void EndImpersonation()
        {
            if (Session.ImpersonateMode)
            {
                if (!string.IsNullOrEmpty(Session.BackUserEmail))
                {
                    Session.UserEmail = Session.BackUserEmail;
                    Session.UserPass = Session.BackUserPass;
                    Session.UserToken = Session.BackUserToken;
                    Session.WebServer = Session.BackWebServer;
                    Session.ImpersonateMode = false;
                }
                Tools.BackToRoot();
            }
        }

        /// <summary>
        /// Returns the personal-data string from the service, or null after an error popup.
        /// </summary>
        public async Task<string> GetPersonalInformation(Loading loading = null)
        {
            try
            {
                if (loading != null)
                    loading.Show();

                var dataString = await mainService.spGet_PersonalData().ConfigureAwait(true);
                if (loading != null)
                    loading.Hide();

                return dataString;
            }
            catch (Exception e)
            {
                if (loading != null)
                    loading.Hide();

                Popup.Error(e);
            }
            return null;
        }

        /// <summary>
        /// Builds the SAML authentication request for the identity provider. requestId is "ID_"
        /// plus the 32 hex digits of a new Guid with its dashes removed, and relayState is
        /// "Mobile_" plus another such value. Both are stored on the SsoEntity so that
        /// UserLoginSAML can send them back and find the stored response. The callback runs only on
        /// success.
        /// </summary>
        public async void GetSAMLUrl(SsoEntity sso, Action<SsoEntity> callback = null, Loading loading = null)
        {
            try
            {
                string requestId = "ID_" + Guid.NewGuid().ToString().Replace("-", "");
                // The consumer service URL is built over https on WebAppServerAddress, which
                // GetAuthenticationInfo set from the master AppAddress.
                string consumerServiceUrl = "https://" + sso.WebAppServerAddress + "/app/public/login_SAML.aspx";
                // SAMLUseRedirect chooses both the endpoint here and the HTTP binding below.
                string destinationUrl = sso.SAMLUseRedirect ? sso.SAMLRedirectEndpoint : sso.SAMLPostEndpoint;

                var authRequestEncoded = await authenticationService.Get_SSO_SAML_AuthRequestEncoded(
                    requestId, consumerServiceUrl, destinationUrl, sso.SAMLSignRequest, sso.SAMLCompressRequest)
                    .ConfigureAwait(true);

                var relayState = "Mobile_" + Guid.NewGuid().ToString().Replace("-", "");

                sso.RelayState = relayState;
                sso.AuthRequestID = requestId;

                // For the redirect binding, the encoded request and the relay state go URL-encoded
                // into the query string and the method is GET.
                if (sso.SAMLUseRedirect)
                {
                    //Construct the Redirect Request
                    var requestUrl = destinationUrl + "?SAMLRequest=" + System.Web.HttpUtility.UrlEncode(authRequestEncoded) + "&RelayState=" + System.Web.HttpUtility.UrlEncode(relayState);

                    // A signature is added only when both SAMLSignRequest and SAMLCompressRequest
                    // are set. With signing on and compression off, the URL is sent unsigned.
                    if (sso.SAMLSignRequest && sso.SAMLCompressRequest)
                    {
                        var signatureAlgorithm = "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256";
                        // The service signs the same URL-encoded values that appear in the query
                        // string, with the RSA-SHA256 algorithm identifier. The signature is then
                        // appended as SigAlg and Signature.
                        var authRequestSignatureEncoded = await authenticationService.Get_SSO_SAML_AuthRequestSignatureEncoded(
                            System.Web.HttpUtility.UrlEncode(authRequestEncoded),
                            System.Web.HttpUtility.UrlEncode(relayState),
                            System.Web.HttpUtility.UrlEncode(signatureAlgorithm)
                            ).ConfigureAwait(true);

                        requestUrl += "&SigAlg=" + System.Web.HttpUtility.UrlEncode(signatureAlgorithm) + "&Signature=" + System.Web.HttpUtility.UrlEncode(authRequestSignatureEncoded);
                    }

                    sso.SAMLRequestURL = requestUrl;
                    sso.SAMLRequestHttpMethod = "GET";
                }
                else
                {
                    // For the POST binding, the URL is the endpoint itself and the encoded request
                    // is kept on the entity for the caller to send as POST.
                    sso.SAMLRequestURL = destinationUrl;
                    sso.SAMLRequestHttpMethod = "POST";
                    sso.AuthRequestEncoded = authRequestEncoded;
                }
                callback?.Invoke(sso);
            }
            catch (Exception e)
            {
                // The loading indicator is only hidden here, because this method never shows it.
                if (loading != null)
                    loading.Hide();

                Popup.Error(e);

            }
        }
    }
}
