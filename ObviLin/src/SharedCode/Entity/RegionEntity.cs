/*
 * Plain data holder pairing a region ID with its title.
 */
namespace SharedCode.Entity
{
    public class RegionEntity : BaseEntity
    {
        public long ID { get; set; }
        public string RegionTitle { get; set; }
    }
}
