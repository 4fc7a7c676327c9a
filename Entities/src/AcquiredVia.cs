/*
 * Lists the ways a user got an item; Unknown is the zero default.
 */
namespace Entities
{
    public enum AcquiredVia
    {
        Unknown,
        Purchase,
        Points,
        Promocode
    }
}
