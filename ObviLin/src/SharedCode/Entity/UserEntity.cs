/*
 * Holds a user's identity and profile: ID, login name, first and last names, department, email,
 * disabled flag, company GUID, a token string, whether Plaid is allowed, and an item count.
 */
using System;

namespace SharedCode.Entity
{
    public class UserEntity : BaseEntity
    {
        
        public long ID { get; set; }
        public String UserName { get; set; }
        public String Department { get; set; }
        public bool Disabled { get; set; }
        public String EmailAddress { get; set; }
        public string CompanyGUID { get; set; }
        public string Token { get; set; }
        public bool AllowPlaid { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public int ItemCount { get; set; }
    }
}
