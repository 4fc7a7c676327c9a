/*
 * Links a user statistic record to a puzzle statistic by their ids.
 */
namespace Entities
{
    public class UserStatPuzzle
    {
        public int UserStatId { get; set; }

        public int PuzzleStatId { get; set; }

        public UserStatPuzzle()
        {
            
        }

        /// <summary>
        /// Sets both ids. The parameterless constructor leaves them zero.
        /// </summary>
        public UserStatPuzzle(int userStatId, int puzzleStatId)
        {
            UserStatId = userStatId;
            PuzzleStatId = puzzleStatId;
        }
    }
}
