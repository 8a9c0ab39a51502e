/*
 * Links a tax identifier to a region identifier.
 */
namespace SharedCode.Entity
{
    public class TaxRegionEntity : BaseEntity
    {
        public long TaxID { get; set; }
        public long RegionID { get; set; }
    }
}
