/*
 * Stores a Guid token issued to a user, with its creation and expiry dates.
 */
namespace Entities
{
    using System;

    public class UserToken
    {
        public int Id { get; set; }

        public int UserId { get; set; }

        public Guid Token { get; set; }

        public DateTime CreatedDate { get; set; }

        public DateTime ExpireDate { get; set; }
    }
}
