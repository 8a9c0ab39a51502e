/*
 * Defines one extra attendee field: identifier, name, state code and sort position.
 */
using System;

namespace SharedCode.Entity {
    public class AttendeeFieldEntity : BaseEntity {
        public long ID { get; set; }
        public String Name { get; set; }
        public int State { get; set; }
        public int Order { get; set; }
    }
}
