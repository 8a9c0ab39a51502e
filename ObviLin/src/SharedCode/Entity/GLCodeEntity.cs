/*
 * Holds a general ledger code with its title, description, lock flag and the segment it belongs
 * to.
 */
using System;

namespace SharedCode.Entity
{
    public class GLCodeEntity : BaseEntity
    {
        public long GLCodeID { get; set; }
        public String GLCodeTitle { get; set; }
        public String GLCodeDescription { get; set; }
        public bool Locked { get; set; }

        public Int64 GLCodeSegmentID { get; set; }
        public String GLCodeSegmentTitle { get; set; }

        /// <summary>
        /// Returns "title - description", e.g. "6100 - Travel". When GLCodeID is 0 it returns an
        /// empty string, so an unset code shows nothing.
        /// </summary>
        public String getIDTitleString()
        {

            if (GLCodeID != 0)
            {
                return GLCodeTitle + " - " + GLCodeDescription;
            } else
            {
                return "";
            }
        }
    }
}
