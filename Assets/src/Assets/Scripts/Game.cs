/*
 * Holds one puzzle level as an XML-serializable record: an ordered list of moves, two description
 * strings, a tutorial type, the next tutorial's name and a background index, stored under short
 * XML names. GetGame builds an instance from an XML string through XmlSerializerWrapper. Contains
 * and GetHintBox read boxes from the moves. Equality treats the moves as a set, and the hash code
 * is built to agree with it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Assets.Scripts
{
    [XmlType(TypeName = "g")]
    public class Game : IEquatable<Game>
    {
        /// <summary>
        /// Created on first read, so GameMoves is never null; XmlSerializer fills a getter-only
        /// list property by adding items to it.
        /// </summary>
        private List<GameMove> _gameMoves;

        [XmlArray("gml")]
        public List<GameMove> GameMoves
        {
            get
            {
                return _gameMoves ?? (_gameMoves = new List<GameMove>());
            }
        }

        [XmlAttribute("d1")]
        public string Description1 { get; set; }

        [XmlAttribute("d2")]
        public string Description2 { get; set; }

        [XmlAttribute("t")]
        public BoxTypeEnum TutorialType { get; set; }

        [XmlAttribute("n")]
        public string NextTutorialName { get; set; }

        [XmlAttribute("bg")]
        public int BackgroundIndex { get; set; }

        public static Game GetGame(string data)
        {
            return XmlSerializerWrapper.DeserializeToObject<Game>(data);
        }

        public bool Contains(BoxTypeEnum boxType)
        {
            // Only the move with the highest Move value is checked; Last throws if GameMoves is
            // empty.
            var gameMove = GameMoves.OrderBy(x => x.Move).Last();
            if(boxType == BoxTypeEnum.Teleportation && gameMove.TeleportationBoxes.Count() > 0) return true;
            if(gameMove.GameBoxes.Where(x => x.Type == boxType).Count() > 0) return true;
            return false;
        }

        public Box GetHintBox(int move)
        {
            // The move must exist, because Find returns null otherwise; the result is the first
            // box with an arrow set, or null if there is none.
            var gameMove = GameMoves.Find(x => x.Move == move);
            return gameMove.GameBoxes.Find(x => x.MoveArrow != Arrow.None);
        }

        public bool Equals(Game other)
        {
            if(other == null) return false;
            // Except in both directions compares the moves as sets using GameMove equality, so
            // order and duplicates are ignored; the descriptions and tutorial fields take no part.
            var exceptMoves = GameMoves.Except(other.GameMoves).ToList();
            var otherExceptMoves = other.GameMoves.Except(GameMoves).ToList();
            return BackgroundIndex == other.BackgroundIndex && !exceptMoves.Any() && !otherExceptMoves.Any();
        }

        public override bool Equals(object obj)
        {
            if(ReferenceEquals(null, obj)) return false;
            if(ReferenceEquals(this, obj)) return true;
            if(obj.GetType() != GetType()) return false;
            return Equals(obj as Game);
        }

        /// <summary>
        /// Distinct and sorted move hashes keep the value independent of order and duplicates, as
        /// Equals requires: hashes 5, 3, 5 join to "3,5".
        /// </summary>
        public override int GetHashCode()
        {
            // http://stackoverflow.com/questions/638761/c-sharp-hashvalue-being-generated-randomly-despite-equals-method-override
            // http://stackoverflow.com/questions/8831126/why-gethashcode-of-string-returns-different-values-for-same-string
            return 13
                ^ BackgroundIndex
                ^ String.Join(",", GameMoves.Select(x => x.GetHashCode()).Distinct().OrderBy(x => x)).GetHashCode();
        }
    }
}
