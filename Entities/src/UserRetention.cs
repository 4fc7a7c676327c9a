/*
 * Holds a consecutive-day count and points, which UserLogResponse copies.
 */
namespace Entities
{
    public class UserRetention
    {
        public int ConsecutiveDays { get; set; }

        public int Points { get; set; }
    }
}
