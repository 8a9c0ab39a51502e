// Stands in for the company's web services: master.asmx, the directory on the fixed master host.
using System;
using System.Data;

namespace ObviLin.Server
{
    /// <summary>
    /// Called before the user's own server is known, so no operation takes a token.
    /// </summary>
    public partial class MasterService
    {
        private readonly Store store;

        public MasterService(Store store)
        {
            this.store = store;
        }

        /// <summary>
        /// Row 0: ServerAddress and AppAddress of the user's company; both null for an unknown
        /// e-mail address.
        /// </summary>
        public DataSet GetServerAddress(string EmailAddress)
        {
            var table = Store.NewTable("Table", "ServerAddress", "AppAddress");
            var user = store.UserByEmail(EmailAddress);
            if (user == null)
            {
                table.Rows.Add(DBNull.Value, DBNull.Value);
            }
            else
            {
                var company = store.CompanyOf(user);
                table.Rows.Add(company["ServerAddress"], company["AppAddress"]);
            }
            return Store.Reply(table);
        }

        /// <summary>
        /// "BackgroundInfo" row 0: the background of the day (the seed's in turn), which expires at
        /// the next midnight UTC.
        /// </summary>
        public DataSet GetBackground()
        {
            var backgrounds = store["Backgrounds"].Rows;
            var today = DateTime.UtcNow.Date;
            var row = backgrounds[(int)(today.Ticks / TimeSpan.TicksPerDay % backgrounds.Count)];

            var table = Store.NewTable("BackgroundInfo", "URL", "Expiry:DateTime", "Description");
            table.Rows.Add("https://" + Store.MasterHost + "/backgrounds/" + row["FileName"], today.AddDays(1), row["Description"]);
            return Store.Reply(table);
        }
    }
}
