// Stands in for the company's web services: their data, an in-memory DataSet loaded from seed.json.
using System;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace ObviLin.Server
{
    /// <summary>
    /// The tables every service works on. Operations run one at a time (the SOAP endpoint locks
    /// the store), so the DataSet needs no locking of its own.
    /// </summary>
    public class Store
    {
        public const string MasterHost = "master.receipts-app.example";
        public static readonly TimeSpan TokenLifetime = TimeSpan.FromHours(8);

        // Tokens are signed rather than kept, so one handed out before a restart still works.
        private static readonly byte[] tokenKey = Encoding.UTF8.GetBytes("obvilin-standin-token-key");

        public DataSet Data { get; } = new DataSet("ObviLin");

        public Store()
        {
            // seed.json first, then each seed.<area>.json: a table named again gains the
            // columns it lacks and the rows given there.
            var assembly = typeof(Store).Assembly;
            foreach (var name in assembly.GetManifestResourceNames().Where(n => n.StartsWith("seed") && n.EndsWith(".json")).OrderBy(n => n.Length))
            using (var stream = assembly.GetManifestResourceStream(name))
            using (var doc = JsonDocument.Parse(stream))
            {
                foreach (var t in doc.RootElement.EnumerateObject().Where(p => p.Value.ValueKind == JsonValueKind.Object))
                {
                    var part = NewTable(t.Name, t.Value.GetProperty("columns").EnumerateArray().Select(c => c.GetString()).ToArray());
                    var table = Data.Tables[t.Name];
                    if (table == null)
                        Data.Tables.Add(table = part.Clone());
                    foreach (DataColumn c in part.Columns)
                        if (!table.Columns.Contains(c.ColumnName))
                            table.Columns.Add(c.ColumnName, c.DataType);
                    foreach (var row in t.Value.GetProperty("rows").EnumerateArray())
                    {
                        var r = table.NewRow();
                        int i = 0;
                        foreach (var v in row.EnumerateArray())
                        {
                            r[part.Columns[i].ColumnName] = FromJson(v, part.Columns[i].DataType);
                            i++;
                        }
                        table.Rows.Add(r);
                    }
                }
            }
            Data.AcceptChanges();
        }

        public DataTable this[string table] => Data.Tables[table];

        /// <summary>
        /// A table with columns given as "Name" (String) or "Name:Type" (a System type name).
        /// </summary>
        public static DataTable NewTable(string name, params string[] columns)
        {
            var table = new DataTable(name);
            foreach (var c in columns)
            {
                var parts = c.Split(':');
                table.Columns.Add(parts[0], parts.Length > 1 ? Type.GetType("System." + parts[1], true) : typeof(string));
            }
            return table;
        }

        private static object FromJson(JsonElement v, Type type)
        {
            if (v.ValueKind == JsonValueKind.Null)
                return DBNull.Value;
            if (type == typeof(DateTime))
                return DateTime.Parse(v.GetString(), CultureInfo.InvariantCulture);
            if (type == typeof(string))
                return v.GetString();
            if (type == typeof(bool))
                return v.GetBoolean();
            if (type == typeof(byte[]))
                return Convert.FromBase64String(v.GetString());
            return Convert.ChangeType(v.GetRawText(), type, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A reply DataSet holding the given tables, named as ASMX DataSets usually are.
        /// </summary>
        public static DataSet Reply(params DataTable[] tables)
        {
            var ds = new DataSet("NewDataSet");
            ds.Tables.AddRange(tables);
            return ds;
        }

        public static long NextID(DataTable table)
        {
            return table.Rows.Count == 0 ? 1 : table.AsEnumerable().Max(r => r.Field<long>("ID")) + 1;
        }

        public DataRow UserByEmail(string email)
        {
            return this["Users"].AsEnumerable().FirstOrDefault(u => string.Equals(u.Field<string>("EmailAddress"), email?.Trim(), StringComparison.OrdinalIgnoreCase));
        }

        public DataRow UserByID(long id)
        {
            return this["Users"].AsEnumerable().FirstOrDefault(u => u.Field<long>("ID") == id);
        }

        public DataRow CompanyOf(DataRow user)
        {
            return this["Companies"].AsEnumerable().First(c => c.Field<long>("ID") == user.Field<long>("CompanyID"));
        }

        public DataRow CurrencyByID(long id)
        {
            return this["Currencies"].AsEnumerable().FirstOrDefault(c => c.Field<long>("ID") == id);
        }

        public static string UserName(DataRow user)
        {
            return user.Field<string>("FirstName") + " " + user.Field<string>("LastName");
        }

        /// <summary>
        /// "userID.issuedTicks.signature".
        /// </summary>
        public string NewToken(DataRow user)
        {
            string payload = user.Field<long>("ID") + "." + DateTime.UtcNow.Ticks;
            return payload + "." + Sign(payload);
        }

        /// <summary>
        /// The signed-in user of a token; a SoapFault when the token is unknown or expired.
        /// </summary>
        public DataRow UserByToken(string token)
        {
            var parts = (token ?? "").Split('.');
            if (parts.Length == 3 && parts[2] == Sign(parts[0] + "." + parts[1])
                && long.TryParse(parts[0], out long userID) && long.TryParse(parts[1], out long ticks))
            {
                var user = UserByID(userID);
                if (user != null)
                {
                    if (new DateTime(ticks, DateTimeKind.Utc) + TokenLifetime < DateTime.UtcNow)
                        throw new SoapFault("Your session has expired. Please sign in again.");
                    return user;
                }
            }
            throw new SoapFault("Your session is not valid. Please sign in again.");
        }

        private static string Sign(string payload)
        {
            using (var hmac = new HMACSHA256(tokenKey))
                return Convert.ToHexString(hmac.ComputeHash(Encoding.UTF8.GetBytes(payload))).ToLowerInvariant();
        }
    }

    /// <summary>
    /// Sent back as a SOAP 1.2 fault whose reason text is the message.
    /// </summary>
    public class SoapFault : Exception
    {
        public bool SenderFault { get; }

        public SoapFault(string message, bool senderFault = false) : base(message)
        {
            SenderFault = senderFault;
        }
    }
}
