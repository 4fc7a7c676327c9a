/*
 * Models a user account and an extended form that adds owned items and a slot count. The extended
 * form's copy constructor carries every User property across.
 */
namespace Entities
{
    using System.Collections.Generic;

    /// <summary>
    /// Explicit values 0 and 1 make Lite the default.
    /// </summary>
    public enum AccountType
    {
        Lite = 0,
        Pro = 1
    }

    public class User
    {
        public int Id { get; set; }
        public string Email { get; set; }
        public string Password { get; set; }
        public string FB_UserId { get; set; }
        public System.DateTime CreatedDate { get; set; }
        public string UserName { get; set; }
        public AccountType AccountType { get; set; }
    }

    public class UserExtended : User
    {
        public List<UserItem> Items { get; set; }

        public int AvailableSlots { get; set; }

        public UserExtended() 
        {
            
        }

        /// <summary>
        /// Copies all seven User properties. Items stays null and AvailableSlots stays zero until
        /// they are set.
        /// </summary>
        public UserExtended(User user) 
        {
            Id = user.Id;
            Email = user.Email;
            Password = user.Password;
            FB_UserId = user.FB_UserId;
            CreatedDate = user.CreatedDate;
            UserName = user.UserName;
            AccountType = user.AccountType;
        }
    }
}
