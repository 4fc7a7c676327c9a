/*
 * Reports a user's log-in outcome: whether they were registered, their id, and the streak and
 * points copied from retention data.
 */
namespace Entities
{
    public class UserLogResponse
    {
        public bool Registered { get; set; }

        public int ConsecutiveDays { get; set; }

        public int Points { get; set; }

        public int UserId { get; set; }

        public UserLogResponse()
        {
            
        }

        public UserLogResponse(UserRetention retention, bool registered, int userId)
        {
            Registered = registered;
            UserId = userId;

            // If retention is null, ConsecutiveDays and Points stay zero instead of throwing.
            if (retention != null)
            {
                ConsecutiveDays = retention.ConsecutiveDays;
                Points = retention.Points;
            }
        }
    }
}
