/*
 * Keeps the server's per-device registration records in step with the users stored on this device
 * and with the push and language values in Session. Each method looks up records for
 * Tools.GetDeviceUUID() through one AdminService and picks the current user's record by matching
 * Session.UserEmail. It then adds, deletes or toggles records, or reads one. Init removes records
 * of users no longer stored locally, applies the current user's saved language, and ends by
 * re-registering through AddUserDevice. Where a Loading is passed, it is shown before the call and
 * hidden on both success and error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SharedCode.Entity;
using SharedCode.WebService;

namespace SharedCode.Controller
{
    class NotifierController
    {
        /// <summary>
        /// Created once in the constructor and shared by every call on this controller.
        /// </summary>
        AdminService adminService;

        public NotifierController()
        {
            adminService = new AdminService();
        }

        public async Task<bool> Init()
        {
            try
            {
                List<UserDeviceEntity> devicesList = await adminService.ntGetUserDeviceByDeviceUUID(Tools.GetDeviceUUID());
                List<UserLocalEntity> userList = DbController.GetUserLocalStore();

                bool disabled = false;
                // Example: the server holds records for a@x and b@x, but only a@x is stored
                // locally. The b@x record is deleted, and the a@x record is examined further only
                // if a@x is Session.UserEmail.
                foreach (var item in devicesList)
                {
                    // If GetUserLocalStore returns null, the null-conditional turns the test into
                    // null == 0, which is false, so no record is deleted.
                    if (userList?.Where(w => w.EmailAddress == item.EmailAddress).Count() == 0)
                    {
                        await adminService.ntDeleteUserDeviceByID(item.ID);
                    }
                    else if (item.EmailAddress == Session.UserEmail)
                    {
                        if (!string.IsNullOrEmpty(item.LanguageID))
                        {
                            Lang.SetCurrentLanguage(item.LanguageID);
                        }

                        // A disabled record counts only when it also has a DeviceID; the flag is
                        // carried into the re-registration below.
                        if(item.Disabled && !string.IsNullOrEmpty(item.DeviceID))
                        {
                            disabled = true;
                        }                        
                    }                    
                }

                // Registers as disabled when the user's record was disabled or no push token is
                // stored; an empty Session.PushDeviceToken always sends disabled = true.
                return await AddUserDevice(disabled || string.IsNullOrEmpty(Session.PushDeviceToken));
            }
            catch (Exception ex)
            {
                Popup.Error(ex);
            }
            return false;
        }

        public async Task<bool> AddUserDevice(bool disabled, Loading loading = null)
        {
            try
            {
                loading?.Show();

                // The language falls back to Lang.GetDeviceLanguageID() when Session.LanguageID is
                // null or empty.
                bool result = await adminService.ntAddUserDevice(Session.PushDeviceToken, Tools.GetDeviceType(), Tools.GetDeviceUUID(), disabled, Tools.GetAppVersion(), string.IsNullOrEmpty(Session.LanguageID) ? Lang.GetDeviceLanguageID() : Session.LanguageID);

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

        public async Task<bool> UpdateDeviceLanguage(string language, Loading loading = null)
        {
            try
            {
                loading?.Show();

                bool result = await adminService.ntUpdateDeviceLanguage(Tools.GetDeviceUUID(), language);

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

        /// <summary>
        /// Reports through callbacks because async void cannot be awaited. completed gets the
        /// server's toggle result, and failed runs only when an exception is caught.
        /// </summary>
        public async void ToggleUserDevice(Action<bool> completed, Action failed = null, Loading loading = null)
        {
            try
            {
                loading?.Show();

                List<UserDeviceEntity> devicesList = await adminService.ntGetUserDeviceByDeviceUUID(Tools.GetDeviceUUID());
                UserDeviceEntity device = devicesList.Where(w => w.EmailAddress == Session.UserEmail).FirstOrDefault();

                // When there is no matching record, or its ID is blank, completed(false) is called
                // without contacting the server.
                if (!string.IsNullOrWhiteSpace(device?.ID))
                {
                    bool result = await adminService.ntToggleUserDeviceDisabledByID(device?.ID);
                    completed?.Invoke(result);
                }
                else
                {
                    completed?.Invoke(false);
                }
                
                loading?.Hide();                
            }
            catch (Exception ex)
            {
                loading?.Hide();
                Popup.Error(ex);
                failed?.Invoke();
            }
            
        }

        public async void GetNotificationSettingStatus(Action<bool> completed, Action failed = null, Loading loading = null)
        {
            try
            {
                loading?.Show();

                List<UserDeviceEntity> devicesList = await adminService.ntGetUserDeviceByDeviceUUID(Tools.GetDeviceUUID());
                UserDeviceEntity device = devicesList.Where(w => w.EmailAddress == Session.UserEmail).FirstOrDefault();

                bool enabled = false;

                // A missing record reads as off; notifications count as enabled only for an
                // existing record that is not disabled.
                if(device != null && !device.Disabled)
                {
                    enabled = true;
                }                

                completed?.Invoke(enabled);
                loading?.Hide();
            }
            catch (Exception ex)
            {
                loading?.Hide();
                // Errors here are logged through DbController.AddError instead of being shown, so
                // the user sees no popup.
                DbController.AddError(ex, null, null, null, null, false);
                failed?.Invoke();
            }

        }

        public async Task<bool> DeleteUserDevice(string emailAddress, Loading loading = null)
        {
            try
            {
                loading?.Show();

                List<UserDeviceEntity> devicesList = await adminService.ntGetUserDeviceByDeviceUUID(Tools.GetDeviceUUID());
                // Starts true, so an address with no records on this device returns true.
                bool completed = true;

                foreach (var item in devicesList)
                {
                    if (item.EmailAddress == emailAddress)
                    {
                        // After the first failed delete, later matching records are skipped and
                        // false is returned. For example, if R1 fails, R2 is left untouched.
                        if (completed)
                        {
                            completed = await adminService.ntDeleteUserDeviceByID(item.ID);
                        }

                    }
                }

                loading?.Hide();
                return completed;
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
