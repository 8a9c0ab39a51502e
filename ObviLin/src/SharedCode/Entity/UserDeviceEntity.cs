/*
 * Plain data holder for one device of a user: string ID, email address, device ID and UUID,
 * disabled flag, device type, app version, LastTime timestamp and language ID.
 */
using System;

namespace SharedCode.Entity
{
    public class UserDeviceEntity :BaseEntity
    {
        public string ID { get; set; }
        public string EmailAddress { get; set; }
        public string DeviceID { get; set; }
        public string DeviceUUID { get; set; }
        public bool Disabled { get; set; }
        public string DeviceType { get; set; }
        public string AppVersion { get; set; }
        public DateTime LastTime { get; set; }
        public string LanguageID { get; set; }
    }
}
