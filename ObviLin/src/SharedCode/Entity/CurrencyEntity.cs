/*
 * Plain data holder for a currency: ID, country ID and letter code, title, popularity flag and a
 * default currency ID.
 */
namespace SharedCode.Entity
{
    public class CurrencyEntity : BaseEntity
    {
        public long ID { get; set; }
        public long CountryID { get; set; }
        public string CountryLetterCode { get; set; }
        public string CurrencyTitle { get; set; }
        public bool Popular { get; set; }

        public long DefaultCurrencyID { get; set; }
    }
}
