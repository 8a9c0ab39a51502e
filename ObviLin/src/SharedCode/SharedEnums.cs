/*
 * Enums and one interface shared by the platform projects: dialog action styles, attendee filters,
 * float message placement, keyboard kinds, receipt wallet sort keys and card template icons. The
 * Tasks import exists for ICamera, whose method returns a Task so callers can await camera
 * authorization.
 */
using System.Threading.Tasks;

namespace SharedCode
{
    public enum ActionStyle : long
    {
        Default = 0,
        Cancel = 1,
        Destructive = 2,
    }

    public enum AttendeeSearchTypeEnum
    {
        Both,
        Attendees,
        AttendeeGroups,
    }

    /// <summary>
    /// Attendee and Group reuse the numbers 1 and 2 of Company and Personal, so those pairs compare
    /// equal and cannot both be case labels in one switch.
    /// </summary>
    public enum AttendeeViewTypeEnum
    {
        Both,
        Company,
        Personal,
        /// <summary>
        /// AttendeeEntity.ItemType values: 1 is a person, 2 a group.
        /// </summary>
        Attendee = 1,
        Group = 2,
    }

    /// <summary>
    /// Where a float message shows; snackbars always show at the bottom.
    /// </summary>
    public enum FloatMessageType
    {
        BOTTOM,
        CENTER,
    }

    /// <summary>
    /// Declared without an access modifier, so it is internal to this assembly.
    /// </summary>
    interface ICamera
    {
        Task AuthorizeCameraUse();
    }

    public enum KeyboardType
    {
        Null,
        Email,
    }

    public enum ReceiptWalletSortBy
    {
        None,
        UploadDate,
        DateIncurred,
        Vendor,
        Total,
        FileName,
    }

    /// <summary>
    /// Values run from 0 to 45 with no gaps or repeats, so each stored number maps to exactly one
    /// name; give any new entry its own explicit number.
    /// </summary>
    public enum TransactionTemplateIconEnum
    {
        MISC = 0,
        AMEX = 1,
        VISA = 2,
        MASTERCARD = 3,
        DISCOVER = 4,
        DINERS = 5,
        JCB = 6,
        HSBC = 7,
        Plaid = 8,
        Keybank = 9,
        AMEX2 = 10,
        VISA2 = 11,
        Mastercard2 = 12,
        Discover2 = 13,
        DinersClub2 = 14,
        JCB2 = 15,
        HSBC2 = 16,
        Keybank2 = 17,
        CreditCard2 = 18,
        CreditCard3 = 19,
        CreditCard4 = 20,
        CreditCard5 = 21,
        CreditCard6 = 22,
        CreditCard7 = 23,
        AmerisBank = 24,
        AmerisBank2 = 25,
        BankofAmerica = 26,
        BankofAmerica2 = 27,
        Barclays = 28,
        Barclays2 = 29,
        CentralBank = 30,
        CentralBank2 = 31,
        Chase = 32,
        Chase2 = 33,
        Citibank = 34,
        Citibank2 = 35,
        ObviLin = 36,
        ObviLin2 = 37,
        FirstHorizon = 38,
        FirstHorizon2 = 39,
        WellsFargo = 40,
        WellsFargo2 = 41,
        Jefferson = 42,
        Jefferson2 = 43,
        CPX = 44,
        CPX2 = 45,
    }
}
