/*
 * Holds one linked email address by ID, along with whether it is verified.
 */
namespace SharedCode.Entity
{
    public class LinkEmailEntity : BaseEntity
    {
        public long ID { get; set; }
        public string EmailAddress { get; set; }
        public bool Verified { get; set; }
    }
}
