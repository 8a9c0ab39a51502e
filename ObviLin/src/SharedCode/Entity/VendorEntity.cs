/*
 * Pairs a vendor identifier with its display title.
 */
using System;

namespace SharedCode.Entity
{
    public class VendorEntity : BaseEntity
    {
        public long ID { get; set; }
        public String VendorTitle { get; set; }
    }
}
