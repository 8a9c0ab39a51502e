
/*
 * Pairs a billable source identifier with its display title.
 */
namespace SharedCode.Entity
{
    public class BillableSourceEntity : BaseEntity
    {
        public long ID { get; set; }
        public string BillableSourceTitle { get; set; }
    }
}
