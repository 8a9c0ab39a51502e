/*
 * Maps one saved search result to the SearchHistoryStore table; ID is the string primary key,
 * while PlaceID is an unconstrained column, so two rows may share a PlaceID.
 */
using System;
using SQLite;

namespace SharedCode.Controller
{
    [TableAttribute("SearchHistoryStore")]
    public class SearchHistoryEntity
    {
        public SearchHistoryEntity()
        {
        }

        [PrimaryKey]
        public string ID { get; set; }
        public string PlaceID { get; set; }
        public double Longitude { get; set; }
        public double Latitude { get; set; }
        public string Name { get; set; }
        public string Address { get; set; }
        public DateTime SystemTime { get; set; }
    }
}
