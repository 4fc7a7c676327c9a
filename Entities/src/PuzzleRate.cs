/*
 * Holds one rating of a puzzle as a byte, with the date it was given.
 */
namespace Entities
{
    using System;

    public class PuzzleRate
    {
        public int PuzzleId { get; set; }

        public byte Rate { get; set; }

        public DateTime RateDate { get; set; }
    }
}
