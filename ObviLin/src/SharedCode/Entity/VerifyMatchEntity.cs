/*
 * Records a proposed match between a source item and a target item, each given by ID and
 * VerifyType, with an array of match rates and a verified flag. The only constructor takes all six
 * values. MatchRate keeps a reference to the array that was passed in, not a copy.
 */
using SharedCode.Controller;

namespace SharedCode.Entity
{
    public class VerifyMatchEntity : BaseEntity
    {
        public long SourceID { get; set; }
        public long TargetID { get; set; }
        public VerifyType SourceType { get; set; }
        public VerifyType TargetType { get; set; }
        public double[] MatchRate { get; set; }
        public bool IsVerified { get; set; }

        public VerifyMatchEntity(long SourceID, VerifyType SourceType, long TargetID, VerifyType TargetType, double[] MatchRate, bool IsVerified)
        {
            this.SourceID = SourceID;
            this.SourceType = SourceType;
            this.TargetID = TargetID;
            this.TargetType = TargetType;
            this.MatchRate = MatchRate;
            this.IsVerified = IsVerified;
        }
    }
}
