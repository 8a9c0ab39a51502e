/*
 * Pairs a project ID with its combined number and title text.
 */
using System;

namespace SharedCode.Entity
{
    public class ProjectEntity : BaseEntity
    {
        public long ID { get; set; }
        public String ProjectNumberTitle { get; set; }

    }
}
