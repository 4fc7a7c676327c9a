/*
 * Defines user statistic shapes. These cover a ranked row, a points record tied to an optional
 * puzzle and a reward type, a puzzle summary per user, and level progress with totals split by
 * reward type.
 */
namespace Entities
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Earned is zero, so an unset Type reads as Earned.
    /// </summary>
    public enum RewardType
    {
        Earned,
        Won,
        Retention
    }

    public class UserStat : UserStatBase
    {
        /// <summary>
        /// Both are nullable, so a record need not point to a puzzle.
        /// </summary>
        public int? PuzzleStatId { get; set; }

        public int? PuzzleId { get; set; }

        public int UserId { get; set; }

        public RewardType Type { get; set; }

        public DateTime CreatedDate { get; set; }
    }

    public class UserStatBase
    {
        public int Rank { get; set; }

        public string UserName { get; set; }

        public decimal Points { get; set; }

        public bool BelongsToUser { get; set; }
    }

    public class UserStatDetail
    {
        public UserPuzzleStat PuzzleStats { get; set; }

        public List<PuzzleBase> Puzzles { get; set; }
    }

    /// <summary>
    /// The three totals are named after the RewardType members Won, Earned and Retention.
    /// </summary>
    public class UserStatDetailBase
    {
        public int CurrentLevel { get; set; }

        public int NextLevelMark { get; set; }

        public int CurrentLevelMark { get; set; }

        public decimal TotalWon { get; set; }

        public decimal TotalEarned { get; set; }

        public decimal TotalRetention { get; set; }
    }
}
