/*
 * Records one workflow step: the user it concerns and who modified it, names, time, an accounting
 * flag, an action code and an approval count; data only.
 */
using System;

namespace SharedCode.Entity
{
    public class WorkflowEntity : BaseEntity
    {
        public long ID { get; set; }
        /// <summary>
        /// 费用ID
        /// </summary>
        public long ExpneseID { get; set; }
        public long UserID { get; set; }
        public long ModifiedByID { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public DateTime DateTime { get; set; }
        public bool IsAccounting { get; set; }
        /// <summary>
        /// A raw byte code; no mapping to named actions is made here.
        /// </summary>
        public byte WorkflowAction { get; set; }
        /// <summary>
        /// 加签步骤
        /// </summary>
        public long ApprovalCount { get; set; }
    }
}
