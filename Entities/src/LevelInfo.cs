/*
 * Pairs a level number with a points figure for that level.
 */
namespace Entities
{
    public class LevelInfo
    {
        public int Level { get; set; }
        public int Points { get; set; }
    }
}
