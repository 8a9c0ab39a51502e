/*
 * Describes a general ledger segment with its title, default code ID and title, code description
 * and lock flag.
 */
using System;

namespace SharedCode.Entity
{
    public class GLSegmentEntity : BaseEntity
    {
        public long ID { get; set; }
        public String GLSegmentTitle { get; set; }
        public long GLDefaultValue { get; set; }
        public String GLDefaultTitle { get; set; }
        public String GLCodeDescription { get; set; }
        public bool Locked { get; set; }
    }
}
