/*
 * Maps a named place, with its coordinates and address, to the LocationNameStore table; ID is the
 * string primary key, and no other column carries a constraint.
 */
using System;
using SQLite;

namespace SharedCode.Controller
{
    [TableAttribute("LocationNameStore")]
    public class LocationNameEntity
    {
        public LocationNameEntity()
        {
        }

        [PrimaryKey]
        public string ID { get; set; }
        public double Longitude { get; set; }
        public double Latitude { get; set; }
        public string Name { get; set; }
        public string Address { get; set; }
        public DateTime SystemTime { get; set; }
    }
}
