/*
 * Bundles a puzzle reward: points won, the user's resulting level stats, and the items unlocked.
 */
namespace Entities
{
    using System.Collections.Generic;

    public class PuzzleReward
    {
        public decimal PointsWon { get; set; }
        public UserStatDetailBase UserStat { get; set; }
        public List<ItemBase> ItemsUnlocked { get; set; }
    }
}
