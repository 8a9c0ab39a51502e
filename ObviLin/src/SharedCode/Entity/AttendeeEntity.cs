/*
 * Models an attendee that can stand for a single person or a group, with extra field values, a
 * member list and the groups it belongs to. ItemType tells the kinds apart: GetAttendeeEntity on a
 * group member sets 1, and ConvertGroupList2AttendeeList sets 2 for each group. ItemID combines
 * type and ID, so a person and a group can share a numeric ID. GetFieldValueString flattens the
 * field values into one display line.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SharedCode.Entity {
    public class AttendeeEntity : BaseEntity {
        #region Entity Properties

        public long ID { get; set; }
        public int ItemType { get; set; }
        public long UserID { get; set; }
        public String Name { get; set; }
        public Boolean Private { get; set; }
        #endregion
        public List<AttendeeFieldValueEntity> FieldValueList { get; set; } //extra fields

        public List<AttendeeEntity> MemberList { get; set; } //group members

        public List<AttendeeGroupEntity> GroupList { get; set; } //groups attendee belongs to

        /// <summary>
        /// Composite key, e.g. ItemType 2 and ID 15 give "2_15", so group 15 and person 15 get
        /// different keys.
        /// </summary>
        public string ItemID { get { return $"{ItemType}_{ID}"; } }
        #region local properties
        public bool Selected { get; set; }
        #endregion

        /// <summary>
        /// FieldValueList and MemberList start empty, but GroupList stays null until it is set, and
        /// ConvertGroupList2AttendeeList then returns null.
        /// </summary>
        public AttendeeEntity() {
            FieldValueList = new List<AttendeeFieldValueEntity>();
            MemberList = new List<AttendeeEntity>();
        }

        public String GetFieldValueString() {
            // Joins only non-blank values with " | ", e.g. "A", " ", "B" give "A | B". It returns
            // null for a null or empty list, but an empty string when every value is blank.
            if (FieldValueList?.Count > 0) {
                List<string> strs = new List<string>();
                foreach (var val in FieldValueList) {
                    if (!String.IsNullOrWhiteSpace(val.FieldValue)) {
                        strs.Add(val.FieldValue);
                    }
                }
                return String.Join(" | ", strs.ToArray());
            }
            return null;
        }
        public List<AttendeeEntity> ConvertGroupList2AttendeeList()
        {
            var grps = this.GroupList;
            if (grps == null) return null;

            // Each group becomes an attendee with ItemType 2 that copies ID, name and Private;
            // UserID and Selected keep their defaults.
            return grps.Select(s => {
                return new AttendeeEntity() {
                    ID = s.ID,
                    Name = s.GroupName,
                    ItemType = 2,
                    Private = s.Private
                };
            }).ToList<AttendeeEntity>();
        }
    }
}
