/*
 * Maps a locally stored user to the UserLocalStore table, keyed by EmailAddress, so there is one
 * row per address.
 */
using SQLite;

namespace SharedCode.Controller
{
    [TableAttribute("UserLocalStore")]
    public class UserLocalEntity
    {
        public UserLocalEntity()
        {
        }
        [PrimaryKey]
        public string EmailAddress { get; set; }
        public string Password { get; set; }
        public string UserName { get; set; }
    }
}
