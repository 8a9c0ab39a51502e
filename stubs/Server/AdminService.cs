// Stands in for the company's web services: admin.asmx, the push-notification device registrations.
using System;
using System.Data;
using System.Linq;

namespace ObviLin.Server
{
    /// <summary>
    /// Every operation takes the session token. Registrations (UserDevices) are seen and changed
    /// within the token user's company.
    /// </summary>
    public partial class AdminService
    {
        private readonly Store store;

        public AdminService(Store store)
        {
            this.store = store;
        }

        private DataRow Device(DataRow user, string id)
        {
            long.TryParse(id, out long deviceID);
            return store["UserDevices"].AsEnumerable().FirstOrDefault(d => d.Field<long>("ID") == deviceID
                && store.UserByID(d.Field<long>("UserID")).Field<long>("CompanyID") == user.Field<long>("CompanyID"));
        }

        /// <summary>
        /// Every registration made from the phone with this UUID, whoever signed in on it.
        /// </summary>
        public DataSet ntGetUserDeviceByDeviceUUID(string Token, string DeviceUUID)
        {
            var user = store.UserByToken(Token);
            var table = Store.NewTable("Table", "ID", "EmailAddress", "DeviceID", "DeviceUUID", "Disabled:Boolean", "DeviceType", "AppVersion", "LastTime:DateTime", "LanguageID");
            foreach (var d in store["UserDevices"].AsEnumerable().Where(d => d.Field<string>("DeviceUUID") == DeviceUUID))
            {
                var owner = store.UserByID(d.Field<long>("UserID"));
                if (owner.Field<long>("CompanyID") == user.Field<long>("CompanyID"))
                    table.Rows.Add(d["ID"].ToString(), owner["EmailAddress"], d["DeviceID"], d["DeviceUUID"], d["Disabled"], d["DeviceType"], d["AppVersion"], d["LastTime"], d["LanguageID"]);
            }
            return Store.Reply(table);
        }

        public bool ntDeleteUserDeviceByID(string Token, string ID)
        {
            var device = Device(store.UserByToken(Token), ID);
            if (device == null)
                return false;
            store["UserDevices"].Rows.Remove(device);
            return true;
        }

        /// <summary>
        /// Registers the token user on the phone, or updates the registration already there.
        /// </summary>
        public bool ntAddUserDevice(string Token, string DeviceID, string DeviceType, string DeviceUUID, bool Disabled, string AppVersion, string LanguageID)
        {
            var user = store.UserByToken(Token);
            var devices = store["UserDevices"];
            var device = devices.AsEnumerable().FirstOrDefault(d => d.Field<long>("UserID") == user.Field<long>("ID") && d.Field<string>("DeviceUUID") == DeviceUUID);
            if (device == null)
            {
                device = devices.NewRow();
                device["ID"] = Store.NextID(devices);
                device["UserID"] = user["ID"];
                device["DeviceUUID"] = DeviceUUID;
                devices.Rows.Add(device);
            }
            device["DeviceID"] = (object)DeviceID ?? DBNull.Value;
            device["DeviceType"] = (object)DeviceType ?? DBNull.Value;
            device["Disabled"] = Disabled;
            device["AppVersion"] = (object)AppVersion ?? DBNull.Value;
            device["LanguageID"] = (object)LanguageID ?? DBNull.Value;
            device["LastTime"] = DateTime.UtcNow;
            return true;
        }

        /// <summary>
        /// Changes the language of the token user's registration on the phone; false when there is
        /// none.
        /// </summary>
        public bool ntUpdateDeviceLanguage(string Token, string DeviceUUID, string LanguageID)
        {
            var user = store.UserByToken(Token);
            var device = store["UserDevices"].AsEnumerable().FirstOrDefault(d => d.Field<long>("UserID") == user.Field<long>("ID") && d.Field<string>("DeviceUUID") == DeviceUUID);
            if (device == null)
                return false;
            device["LanguageID"] = LanguageID;
            user["LanguageID"] = LanguageID;
            return true;
        }

        /// <summary>
        /// Turns the registration's alerts off when on and on when off; false when it does not
        /// exist.
        /// </summary>
        public bool ntToggleUserDeviceDisabledByID(string Token, string ID)
        {
            var device = Device(store.UserByToken(Token), ID);
            if (device == null)
                return false;
            device["Disabled"] = !device.Field<bool>("Disabled");
            return true;
        }
    }
}
