/*
 * Keeps the app's persistent settings and sign-in state as static properties stored through
 * Xamarin.Essentials Preferences, each under a key equal to its property name, so values outlive
 * the process. The two password properties go through GetSecureValue and SetSecureValue, which
 * hold them in SecureStorage and move any plain Preferences copy there on read. Some getters
 * derive values: camera quality and distance unit fall back to defaults, the default tax region
 * counts only on the day it was stored, and viewed-user IDs fall back to UserID. ResetSession
 * clears the sign-in subset, and LocManager lives only in memory.
 */
using System;
using ObviLin.Droid.Common;
using SharedCode.Entity;
using SharedCode.Controller;
using Xamarin.Essentials;
using Android.Content.Res;

namespace SharedCode
{
    public static class Session
    {
        // Settings in share preferences
        public static string WebServer
        {
            // Returns null until a value has been stored; each string setting read straight from
            // Preferences here uses the same null default.
            get => Preferences.Get("WebServer", null);
            set => Preferences.Set("WebServer", value);
        }

        public static string UserEmail
        {
            get => Preferences.Get("UserEmail", null);
            set => Preferences.Set("UserEmail", value);
        }

        /// <summary>
        /// Held in SecureStorage rather than Preferences, and both the read and the write block the
        /// calling thread until the async SecureStorage call finishes.
        /// </summary>
        public static string UserPass
        {
            get => GetSecureValue("UserPass");
            set => SetSecureValue("UserPass", value);
        }

        /// <summary>
        /// Returns the SecureStorage value for the key, or null when neither SecureStorage nor
        /// Preferences holds one; UserPass and BackUserPass are the only callers.
        /// </summary>
        private static string GetSecureValue(string key)
        {
            var value = SecureStorage.GetAsync(key).GetAwaiter().GetResult();
            // The Preferences lookup runs only when SecureStorage has nothing, so a value already
            // moved is never read from plain storage again.
            if (value == null && Preferences.ContainsKey(key))
            {
                value = Preferences.Get(key, null);
                // The plain copy is deleted before the secure write, so the next read finds the
                // key only in SecureStorage and skips this branch.
                Preferences.Remove(key);
                if (value != null)
                {
                    // A null plain value is not copied, leaving SecureStorage empty and the getter
                    // returning null.
                    SecureStorage.SetAsync(key, value).GetAwaiter().GetResult();
                }
            }
            return value;
        }

        /// <summary>
        /// Writes or clears the secure value for the key and always drops any plain Preferences
        /// entry of the same name.
        /// </summary>
        private static void SetSecureValue(string key, string value)
        {
            // Removing the plain entry first keeps GetSecureValue's fallback from bringing back an
            // older value once the secure one is cleared.
            Preferences.Remove(key);
            if (value == null)
            {
                // Null deletes the secure entry so the getter next returns null; ResetSession
                // passes an empty string instead, which is stored and read back as an empty
                // string.
                SecureStorage.Remove(key);
            }
            else
            {
                SecureStorage.SetAsync(key, value).GetAwaiter().GetResult();
            }
        }

        public static string UserToken
        {
            get => Preferences.Get("UserToken", null);
            set => Preferences.Set("UserToken", value);
        }

        public static DateTime UserTokenTime
        {
            // Reads as default(DateTime), that is DateTime.MinValue, when never set; nothing in
            // this class updates it when UserToken changes.
            get => Preferences.Get("UserTokenTime", default(DateTime));
            set => Preferences.Set("UserTokenTime", value);
        }

        public static string AuthenticationMethod
        {
            get => Preferences.Get("AuthenticationMethod", null);
            set => Preferences.Set("AuthenticationMethod", value);
        }

        public static CameraQualityEntity CameraSetting
        {
            // Stored as the quality entity's ID and resolved through Constant.CameraQualityDic on
            // each read.
            get {
                var qualityId = Preferences.Get("CameraSetting", 0);
                // A stored 0 means no choice was made, so key 2 is used; for example after
                // ResetSession stores 0, the getter returns CameraQualityDic[2], while a stored 3
                // returns CameraQualityDic[3].
                return Constant.CameraQualityDic[qualityId == 0 ? 2 : qualityId];
            }

            // Null is written as 0, which the getter maps back to the key-2 default rather than
            // returning null.
            set => Preferences.Set("CameraSetting", (value == null) ? 0 : value.ID);
        }

        public static string PushDeviceToken
        {
            get => Preferences.Get("PushDeviceToken", null);
            set => Preferences.Set("PushDeviceToken", value);
        }

        public static int DefaultMileageCategory
        {
            // Defaults to -1, not 0, so an unset category can be told apart from a stored 0.
            get => Preferences.Get("DefaultMileageCategory", -1);
            set => Preferences.Set("DefaultMileageCategory", value);
        }

        public static bool HideTripDeleteConfirm
        {
            get => Preferences.Get("HideTripDeleteConfirm", false);
            set => Preferences.Set("HideTripDeleteConfirm", value);
        }

        public static String LanguageID
        {
            get => Preferences.Get("LanguageID", null);
            set => Preferences.Set("LanguageID", value);
        }

        public static int DistanceUnit
        {
            // Only a stored nonzero value is returned as is; 0 means unset and triggers a guess
            // from the system locale.
            get {
                var distUnit = Preferences.Get("DistanceUnit", 0);
                // The guessed value is not written back, so it follows the device locale on each
                // read until a nonzero unit is set.
                if (distUnit== 0) {
                    var country = "";
                    // From Android N the configuration exposes a locale list whose index 0 is the
                    // primary locale; older versions expose only the single Locale property.
                    if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.N) {
                        country = Resources.System.Configuration.Locales.Get(0).Country;
                    } else {
                        country = Resources.System.Configuration.Locale.Country;
                    }

                    // A system locale with country US, LR or MM yields 2, and any other country,
                    // including an empty one, yields 1.
                    if (country =="US" || country =="LR" || country =="MM") {
                        return 2;
                    } else {
                        return 1;
                    }
                } else {
                    return distUnit;
                }
            }
            set => Preferences.Set("DistanceUnit", value);
        }

        public static bool UseGPSTracker
        {
            // Unlike most flags here, both GPS settings default to true when never stored.
            get => Preferences.Get("UseGPSTracker", true);
            set => Preferences.Set("UseGPSTracker", value);
        }

        public static bool UseGPSData
        {
            get => Preferences.Get("UseGPSData", true);
            set => Preferences.Set("UseGPSData", value);
        }

        public static string BackUserEmail
        {
            get => Preferences.Get("BackUserEmail", null);
            set => Preferences.Set("BackUserEmail", value);
        }

        public static string BackUserPass
        {
            // Uses the same SecureStorage path and plain-copy migration as UserPass.
            get => GetSecureValue("BackUserPass");
            set => SetSecureValue("BackUserPass", value);
        }

        public static string BackUserToken
        {
            get => Preferences.Get("BackUserToken", null);
            set => Preferences.Set("BackUserToken", value);
        }

        public static string BackWebServer
        {
            get => Preferences.Get("BackWebServer", null);
            set => Preferences.Set("BackWebServer", value);
        }

        public static string BackgroundPath
        {
            get => Preferences.Get("BackgroundPath", null);
            set => Preferences.Set("BackgroundPath", value);
        }

        public static DateTime? BackgroundExpiry
        {
            // Stored as a string of DateTime ticks so that null can be kept as an empty string.
            get {
                var bg = Preferences.Get("BackgroundExpiry", null);
                if (string.IsNullOrEmpty(bg))
                {
                    return null;
                }
                else
                {
                    // The value is rebuilt from ticks alone, so its Kind is Unspecified whatever
                    // Kind was stored.
                    return new DateTime(long.Parse(bg));
                }
            }
            // For example a value of 100 ticks is stored as "100" and read back as new
            // DateTime(100); null is stored as an empty string and read back as null.
            set => Preferences.Set("BackgroundExpiry", (value == null) ? "" : value.Value.Ticks.ToString());
        }

        public static string BackgroundDesc
        {
            get => Preferences.Get("BackgroundDesc", null);
            set => Preferences.Set("BackgroundDesc", value);
        }

        public static string BackgroundPosition
        {
            get => Preferences.Get("BackgroundPosition", null);
            set => Preferences.Set("BackgroundPosition", value);
        }

        public static int LastBackgroundIndex
        {
            get => Preferences.Get("LastBackgroundIndex", 0);
            set => Preferences.Set("LastBackgroundIndex", value);
        }

        public static int LastBackgroundDate
        {
            get => Preferences.Get("LastBackgroundDate", 0);
            set => Preferences.Set("LastBackgroundDate", value);
        }

        public static bool AutoExpense
        {
            get => Preferences.Get("AutoExpense", false);
            set => Preferences.Set("AutoExpense", value);
        }

        public static bool CameraPageMoreViewOff
        {
            get => Preferences.Get("CameraPageMoreViewOff", false);
            set => Preferences.Set("CameraPageMoreViewOff", value);
        }

        public static bool VisitedDrivePage
        {
            get => Preferences.Get("VisitedDrivePage", false);
            set => Preferences.Set("VisitedDrivePage", value);
        }

        public static bool VisitedDrivePageData
        {
            get => Preferences.Get("VisitedDrivePageData", false);
            set => Preferences.Set("VisitedDrivePageData", value);
        }

        public static bool IntroPlaid
        {
            get => Preferences.Get("IntroPlaid", false);
            set => Preferences.Set("IntroPlaid", value);
        }

        public static string PlaidLinkURL
        {
            get => Preferences.Get("PlaidLinkURL", null);
            set => Preferences.Set("PlaidLinkURL", value);
        }

        public static string WhiteLabelLogoURL
        {
            get => Preferences.Get("WhiteLabelLogoURL", null);
            set => Preferences.Set("WhiteLabelLogoURL", value);
        }

        public static string WhiteLabelLogoPath
        {
            get => Preferences.Get("WhiteLabelLogoPath", null);
            set => Preferences.Set("WhiteLabelLogoPath", value);
        }

        public static long DefaultTaxRegion
        {
            // Valid for one calendar day: returns the stored region only while
            // DefaultTaxRegionExpiry equals DateTime.Today, and 0 otherwise.
            get
            {
                // Set at 10:00 today, the region is returned for the rest of today and reads as 0
                // from midnight on, though the stored number stays in Preferences.
                if (DateTime.Today ==DefaultTaxRegionExpiry)
                {
                    return Preferences.Get("DefaultTaxRegion", (long)0);
                }
                else
                {
                    return 0;
                }
            }

            set
            {
                // Zero and negative values are ignored and leave both the stored region and its
                // date unchanged, so setting 0 cannot clear a region chosen earlier today.
                if (value>0)
                {
                    Preferences.Set("DefaultTaxRegion", value);
                    // Stamping today's date is what makes the getter return the value just stored.
                    DefaultTaxRegionExpiry = DateTime.Today;
                }
            }
        }

        // In-memory objects for universal accessibility
        public static LocationManager LocManager { get; set; } = new LocationManager();

        public static string UserName
        {
            get => Preferences.Get("UserName", null);
            set => Preferences.Set("UserName", value);
        }

        public static string CompanyGUID
        {
            get => Preferences.Get("CompanyGUID", null);
            set => Preferences.Set("CompanyGUID", value);
        }

        public static int TravelSite
        {
            get => Preferences.Get("TravelSite", 0);
            set => Preferences.Set("TravelSite", value);
        }

        public static string CurrencyCode
        {
            get => Preferences.Get("CurrencyCode", null);
            set => Preferences.Set("CurrencyCode", value);
        }

        public static long UserCurrencyID
        {
            get => Preferences.Get("UserCurrencyID", (long)0);
            set => Preferences.Set("UserCurrencyID", value);
        }

        public static long UserCountryID
        {
            get => Preferences.Get("UserCountryID", (long)0);
            set => Preferences.Set("UserCountryID", value);
        }

        public static bool PasswordChecked
        {
            get => Preferences.Get("PasswordChecked", false);
            set => Preferences.Set("PasswordChecked", value);
        }

        public static bool AllowCashAdvance
        {
            get => Preferences.Get("AllowCashAdvance", false);
            set => Preferences.Set("AllowCashAdvance", value);
        }

        public static bool AllowTransactionModifications
        {
            get => Preferences.Get("AllowTransactionModifications", false);
            set => Preferences.Set("AllowTransactionModifications", value);
        }

        public static bool AllowPrivateVendors
        {
            get => Preferences.Get("AllowPrivateVendors", false);
            set => Preferences.Set("AllowPrivateVendors", value);
        }

        public static bool AllowPrivateProjects
        {
            get => Preferences.Get("AllowPrivateProjects", false);
            set => Preferences.Set("AllowPrivateProjects", value);
        }

        public static bool AllowPrivateBillableSources
        {
            get => Preferences.Get("AllowPrivateBillableSources", false);
            set => Preferences.Set("AllowPrivateBillableSources", value);
        }

        public static bool AllowPrivateAttendees
        {
            get => Preferences.Get("AllowPrivateAttendees", false);
            set => Preferences.Set("AllowPrivateAttendees", value);
        }

        public static bool AllowSplitExpenses
        {
            get => Preferences.Get("AllowSplitExpenses", false);
            set => Preferences.Set("AllowSplitExpenses", value);
        }

        public static bool AllowImagingUpload
        {
            get => Preferences.Get("AllowImagingUpload", false);
            set => Preferences.Set("AllowImagingUpload", value);
        }

        public static bool AllowExpenseManager
        {
            get => Preferences.Get("AllowExpenseManager", false);
            set => Preferences.Set("AllowExpenseManager", value);
        }

        public static bool GDPREnabled
        {
            get => Preferences.Get("GDPREnabled", false);
            set => Preferences.Set("GDPREnabled", value);
        }

        public static bool IsApprover
        {
            get => Preferences.Get("IsApprover", false);
            set => Preferences.Set("IsApprover", value);
        }

        public static bool IsAccounting
        {
            get => Preferences.Get("IsAccounting", false);
            set => Preferences.Set("IsAccounting", value);
        }

        public static bool IsSettingsManager
        {
            get => Preferences.Get("IsSettingsManager", false);
            set => Preferences.Set("IsSettingsManager", value);
        }

        public static bool IsPlaidAdmin
        {
            get => Preferences.Get("IsPlaidAdmin", false);
            set => Preferences.Set("IsPlaidAdmin", value);
        }

        public static bool ShowPlaidIntro
        {
            get => Preferences.Get("ShowPlaidIntro", false);
            set => Preferences.Set("ShowPlaidIntro", value);
        }

        public static bool HidePlaid
        {
            get => Preferences.Get("HidePlaid", false);
            set => Preferences.Set("HidePlaid", value);
        }
        public static bool ShowCreditCardReminder
        {
            get => Preferences.Get("ShowCreditCardReminder", false);
            set => Preferences.Set("ShowCreditCardReminder", value);
        }
        public static bool IsCreditCardReminderMandatory
        {
            get => Preferences.Get("IsCreditCardReminderMandatory", false);
            set => Preferences.Set("IsCreditCardReminderMandatory", value);
        }

        public static string CreditCardReminderNotice
        {
            get => Preferences.Get("CreditCardReminderNotice", null);
            set => Preferences.Set("CreditCardReminderNotice", value);
        }

        public static bool BillingInfoUpdated
        {
            get => Preferences.Get("BillingInfoUpdated", false);
            set => Preferences.Set("BillingInfoUpdated", value);
        }

        public static long UserID
        {
            // Defaults to 0 when never stored; the three viewed-user getters below fall back to
            // this value.
            get => Preferences.Get("UserID", (long)0);
            set => Preferences.Set("UserID", value);
        }

        public static bool ImagingEnabled
        {
            get => Preferences.Get("ImagingEnabled", false);
            set => Preferences.Set("ImagingEnabled", value);
        }

        public static bool ImagingRecognitionEnabled
        {
            get => Preferences.Get("ImagingRecognitionEnabled", false);
            set => Preferences.Set("ImagingRecognitionEnabled", value);
        }

        public static bool CanAuthor
        {
            get => Preferences.Get("CanAuthor", false);
            set => Preferences.Set("CanAuthor", value);
        }

        public static bool CanAuthorForSelf
        {
            get => Preferences.Get("CanAuthorForSelf", false);
            set => Preferences.Set("CanAuthorForSelf", value);
        }

        public static bool WalletEnabled
        {
            get => Preferences.Get("WalletEnabled", false);
            set => Preferences.Set("WalletEnabled", value);
        }

        public static double MinMatchRate
        {
            get => Preferences.Get("MinMatchRate", (double)0);
            set => Preferences.Set("MinMatchRate", value);
        }

        public static int WalletCount
        {
            // Changed downward through WalletCountMinus, which keeps it from going below zero.
            get => Preferences.Get("WalletCount", 0);
            set => Preferences.Set("WalletCount", value);
        }

        public static float KeyBoardHeight
        {
            get => Preferences.Get("KeyBoardHeight", (float)0);
            set => Preferences.Set("KeyBoardHeight", value);
        }

        public static bool ImpersonateMode
        {
            get => Preferences.Get("ImpersonateMode", false);
            set => Preferences.Set("ImpersonateMode", value);
        }

        public static bool ImpersonateModeLite
        {
            get => Preferences.Get("ImpersonateModeLite", false);
            set => Preferences.Set("ImpersonateModeLite", value);
        }

        public static bool LoginPageByPass
        {
            get => Preferences.Get("LoginPageByPass", false);
            set => Preferences.Set("LoginPageByPass", value);
        }

        public static bool SubmitCompletedOnly
        {
            get => Preferences.Get("SubmitCompletedOnly", false);
            set => Preferences.Set("SubmitCompletedOnly", value);
        }

        public static long ViewingTransactionsOfUserID
        {
            // A stored 0 means no other user is selected, so the signed-in UserID is returned; any
            // nonzero stored ID is returned instead.
            get
            {
                var viewingTransactionsOfUserID = Preferences.Get("ViewingTransactionsOfUserID", (long)0);
                if (viewingTransactionsOfUserID != 0)
                {
                    return Preferences.Get("ViewingTransactionsOfUserID", (long)0);
                }
                else
                {
                    return UserID;
                }
            }
            set => Preferences.Set("ViewingTransactionsOfUserID", value);
        }

        public static long ViewingWalletOfUserID
        {
            // Same rule as ViewingTransactionsOfUserID: a stored 0 falls back to UserID.
            get
            {
                var viewingWalletOfUserID = Preferences.Get("ViewingWalletOfUserID", (long)0);
                if (viewingWalletOfUserID != 0)
                {
                    return Preferences.Get("ViewingWalletOfUserID", (long)0);
                }
                else
                {
                    return UserID;
                }
            }
            set => Preferences.Set("ViewingWalletOfUserID", value);
        }

        public static long ViewingTravelBookingsOfUserID
        {
            // Same rule as ViewingTransactionsOfUserID: a stored 0 falls back to UserID.
            get
            {
                var viewingTravelBookingsOfUserID = Preferences.Get("ViewingTravelBookingsOfUserID", (long)0);
                if (viewingTravelBookingsOfUserID != 0)
                {
                    return Preferences.Get("ViewingTravelBookingsOfUserID", (long)0);
                }
                else
                {
                    return UserID;
                }
            }
            set => Preferences.Set("ViewingTravelBookingsOfUserID", value);
        }

        public static DateTime DefaultTaxRegionExpiry
        {
            // Defaults to yesterday, so before any region is set it never equals today and
            // DefaultTaxRegion reads as 0.
            get => Preferences.Get("DefaultTaxRegionExpiry", DateTime.Today.AddDays(-1));
            set => Preferences.Set("DefaultTaxRegionExpiry", value);
        }

        public static bool IntroAIReceiptReader
        {
            get => Preferences.Get("IntroAIReceiptReader", false);
            set => Preferences.Set("IntroAIReceiptReader", value);
        }

        public static bool IntroKnowledgeCenter
        {
            get => Preferences.Get("IntroKnowledgeCenter", false);
            set => Preferences.Set("IntroKnowledgeCenter", value);
        }

        public static int ReceiptWalletSortBy
        {
            // Defaults to -1 when no sort order has been stored.
            get => Preferences.Get("ReceiptWalletSortBy", -1);
            set => Preferences.Set("ReceiptWalletSortBy", value);
        }

        /// <summary>
        /// Clears only the sign-in subset of settings; keys such as WebServer, UserID, the Back*
        /// values and the permission flags keep their stored values.
        /// </summary>
        public static void ResetSession()
        {
            UserEmail = "";
            // An empty string, not null, is written, so the password getter afterwards returns an
            // empty string.
            UserPass = "";
            UserToken = "";
            // Null is stored as ID 0, so the next read falls back to the key-2 camera quality.
            CameraSetting = null;
            ImpersonateMode = false;
            LoginPageByPass = false;
            // Storing 0 makes each viewed-user getter fall back to UserID again.
            ViewingTransactionsOfUserID = 0;
            ViewingWalletOfUserID = 0;
            ViewingTravelBookingsOfUserID = 0;
        }

        /// <summary>
        /// Subtracts c (default 1) from the stored count and clamps the result at zero.
        /// </summary>
        public static void WalletCountMinus(int c=1)
        {
            WalletCount -= c;
            // For example with WalletCount 1 and c 3, -2 is stored first and then replaced by 0;
            // this takes two Preferences writes.
            if (WalletCount<0)
            {
                WalletCount = 0;
            }
        }
    }
}
