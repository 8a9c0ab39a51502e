/*
 * Links one attendee to a group by their identifiers and carries the attendee's name and private
 * flag. GetAttendeeEntity turns the link into an AttendeeEntity with ItemType 1 and drops GroupID.
 */
using System;

namespace SharedCode.Entity {
    public class AttendeeGroupMemberEntity : BaseEntity {
        public long GroupID { get; set; }
        public long AttendeeID { get; set; }
        public String AttendeeName { get; set; }
        public bool Private { get; set; }

        public AttendeeEntity GetAttendeeEntity() {

            AttendeeEntity a = new AttendeeEntity();
            a.ID = this.AttendeeID;
            a.Name = this.AttendeeName;
            a.Private = this.Private;
            a.ItemType = 1;

            return a;
        
        }
    }
}
