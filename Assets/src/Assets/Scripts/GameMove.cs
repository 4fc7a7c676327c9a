/*
 * Stores a move number and two box lists, serializes them to XML under short names, and compares
 * moves by value. Both Equals overloads end in the typed Equals. GetHashCode is built from the
 * same fields, so moves that compare equal hash alike. Box matching in Except uses Box's own
 * Equals and GetHashCode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Assets.Scripts
{
    /// <summary>
    /// The short XML names keep serialized moves compact; renaming them breaks reading moves that
    /// were already stored.
    /// </summary>
    [XmlTypeAttribute(TypeName = "gm")]
    public class GameMove : IEquatable<GameMove>
    {
        private List<Box> _gameBoxes;

        [XmlArray("gb")]
        public List<Box> GameBoxes
        {
            get
            {
                // Lazy creation means the getter never returns null. A null set by a caller or by
                // the deserializer becomes an empty list on the next read, so Equals and
                // GetHashCode can call Except and Select without null checks.
                if (_gameBoxes == null)
                {
                    _gameBoxes = new List<Box>();
                }
                return _gameBoxes;
            }
            set
            {
                _gameBoxes = value;
            }
        }

        private List<Box> _teleportationBoxes;


        [XmlArray("tb")]
        public List<Box> TeleportationBoxes
        {
            get
            {
                if (_teleportationBoxes == null)
                {
                    _teleportationBoxes = new List<Box>();
                }
                return _teleportationBoxes;
            }
            set
            {
                _teleportationBoxes = value;
            }
        }

        /// <summary>
        /// Move must match exactly in Equals and is XORed into the hash.
        /// </summary>
        [XmlAttribute("m")]
        public int Move { get; set; }

        public bool Equals(GameMove other)
        {
            if (other == null)
            {
                return false;
            }

            // Set difference both ways ignores order and duplicates, so lists with the same
            // distinct boxes compare equal even when their counts differ.
            var exceptBoxes = GameBoxes.Except(other.GameBoxes).ToList();
            var otherExceptBoxes = other.GameBoxes.Except(GameBoxes).ToList();

            var exceptTeleportationBoxes = TeleportationBoxes.Except(other.TeleportationBoxes).ToList();
            var otherExceptTeleportationBoxes = other.TeleportationBoxes.Except(TeleportationBoxes).ToList();

            return Move == other.Move && !exceptBoxes.Any() && !otherExceptBoxes.Any() && !exceptTeleportationBoxes.Any() && !otherExceptTeleportationBoxes.Any();
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // An exact runtime type check, so an instance of a subclass never equals a plain
            // GameMove through this overload.
            if (obj.GetType() != GetType()) return false;
            return Equals(obj as GameMove);
        }

        public override int GetHashCode()
        {
            // Distinct hashes in order, as Equals ignores order and duplicates.
            return 13 ^ Move ^ string.Join(",", GameBoxes.Select(x => x.GetHashCode()).Distinct().OrderBy(x => x)).GetHashCode() ^ string.Join(",", TeleportationBoxes.Select(x => x.GetHashCode()).Distinct().OrderBy(x => x)).GetHashCode();
        }
    }
}
