/*
 * Counts puzzles solved and attempted, plus a streak, for one user.
 */
namespace Entities
{
    public class UserPuzzleStat
    {
        public int Solved { get; set; }

        public int Attempted { get; set; }

        public int Streak { get; set; }
    }
}
