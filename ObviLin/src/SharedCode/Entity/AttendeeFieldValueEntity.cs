/*
 * Holds one attendee's value for an extra field, with that field's identifier, name, state and
 * sort position.
 */
using System;

namespace SharedCode.Entity {
    public class AttendeeFieldValueEntity : BaseEntity {
        public long ID { get; set; }
        public long FieldID { get; set; }
        public String FieldName { get; set; }
        public String FieldValue { get; set; }
        public int FieldState { get; set; }
        public int Order { get; set; }
    }
}
