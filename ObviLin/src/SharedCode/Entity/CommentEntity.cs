/*
 * Plain data holder for one comment: author ID and name, timestamp, text, an integer new-comment
 * marker and a pending-save flag.
 */
using System;

namespace SharedCode.Entity
{
    public class CommentEntity : BaseEntity
    {
        public long UserID { get; set; }
        public string UserName { get; set; }
        public DateTime DateTime { get; set; }
        public string Comment { get; set; }
        public int IsNewComment { get; set; }
        public bool NeedSave { get; set; }
    }
}
