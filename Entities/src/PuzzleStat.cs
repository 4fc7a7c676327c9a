/*
 * Holds per-puzzle statistics. PuzzleStat has a solved flag for each puzzle, and PuzzleStatDetail
 * has totals for earnings, downloads, solves, difficulty, rank and rating.
 */
namespace Entities
{
    public class PuzzleStat
    {
        public int PuzzleId { get; set; }

        public bool Solved { get; set; }
    }

    public class PuzzleStatDetail
    {
        public int PuzzleId { get; set; }

        public string PuzzleName { get; set; }

        public decimal TotalEarned { get; set; }

        public decimal DailyEarned { get; set; }

        public int TotalDownloads { get; set; }

        /// <summary>
        /// A count here, unlike the bool Solved in PuzzleStat.
        /// </summary>
        public int Solved { get; set; }

        public decimal Difficulty { get; set; }

        public decimal Rank { get; set; }

        public decimal Rating { get; set; }
    }
}
