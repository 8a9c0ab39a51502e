/*
 * Web service types: an internal URL interface and item-kind enums; PossibleMatchesItemTypeEnum
 * inserts Expense at 1, which shifts its values away from ItemTypeEnum's.
 */
namespace SharedCode.WebService
{
    interface ISoapService
    {
        string GetURL();
    }

    public enum ItemTypeEnum
    {
        None,
        Transaction,
        File,
        Travel,
    }

    public enum PlatformEnum
    {
        Web,
        Desktop,
        Mobile,
        WebTest,
        DesktopTest,
    }

    public enum PossibleMatchesItemTypeEnum
    {
        None,
        Expense,
        Transaction,
        File,
        Travel,
    }
}
