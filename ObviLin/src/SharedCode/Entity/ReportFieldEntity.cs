using System;

namespace SharedCode.Entity
{
    /// <summary>
    /// A custom field of a report header; FieldType is a ReportFieldType value.
    /// </summary>
    public class ReportFieldEntity : BaseEntity
    {
        public long ID { get; set; }
        public string FieldTitle { get; set; }
        public int FieldType { get; set; }
        public string ValueText { get; set; }
        public DateTime? ValueDate { get; set; }
    }
}
