/*
 * Builds a puzzle hierarchy. PuzzleBase holds the id and name, and Puzzle adds content and
 * creator. PuzzleExtended adds statistics on downloads, rating, difficulty and rank.
 */
namespace Entities
{
    using System;

    public class PuzzleBase
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }

    public class Puzzle : PuzzleBase
    {
        /// <summary>
        /// Holds the puzzle content as a single string.
        /// </summary>
        public string Data { get; set; }

        public string CreatedBy { get; set; }

        public int CreatedById { get; set; }

        public DateTime CreatedDate { get; set; }
    }

    /// <summary>
    /// Adds statistics. CreatedByName sits alongside the inherited CreatedBy string.
    /// </summary>
    public class PuzzleExtended : Puzzle
    {
        public int TotalDownloads { get; set; }

        public int DaysOutSinceRelease { get; set; }

        public decimal Rating { get; set; }

        public int TimesSolved { get; set; }

        public decimal AverageDailyDownloads { get; set; }

        public decimal Difficulty { get; set; }

        public decimal Rank { get; set; }

        public string CreatedByName { get; set; }
    }
}
