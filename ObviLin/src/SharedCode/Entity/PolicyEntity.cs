/*
 * Plain data holder for a policy ID and its out-of-policy message.
 */
namespace SharedCode.Entity
{
    public class PolicyEntity : BaseEntity
    {
        public long ID { get; set; }
        public string OutOfPolicyMessage { get; set; }
    }
}
