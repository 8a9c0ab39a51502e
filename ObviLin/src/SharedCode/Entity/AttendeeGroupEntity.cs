/*
 * Describes an attendee group by identifier, name and private flag.
 */
using System;


namespace SharedCode.Entity {
    public class AttendeeGroupEntity : BaseEntity {
        public long ID { get; set; }
        public String GroupName { get; set; }
        public Boolean Private { get; set; }
    }
}
