using System;
using System.Xml.Serialization;

namespace Assets.Scripts
{
	/// <summary>
	/// Box class.
	/// </summary>
	[Serializable]
	[XmlTypeAttribute(TypeName = "b")]
	public class Box : IEquatable<Box>
	{
		/// <summary>
		/// Gets or sets the type.
		/// </summary>
		/// <value>The type.</value>
		[XmlAttribute("t")]
		public BoxTypeEnum Type { get; set; }

		/// <summary>
		/// Stored as an int, not a bool, so any integer value round-trips through XML. Equality
		/// compares the exact number.
		/// </summary>
		[XmlAttribute("cr")]
		public int IsCracked { get; set; }

		/// <summary>
		/// Gets or sets the row.
		/// </summary>
		/// <value>The row.</value>
		[XmlAttribute("r")]
		public int Row { get; set; }
		
		/// <summary>
		/// Gets or sets the column.
		/// </summary>
		/// <value>The column.</value>
		[XmlAttribute("c")]
		public int Column { get; set; }

		/// <summary>
		/// Gets or sets the move arrow.
		/// </summary>
		/// <value>The move arrow.</value>
		[XmlAttribute("a")]
		public Arrow MoveArrow { get; set; }

		/// <summary>
		/// MoveArrow is left out on purpose of this comparison: two boxes with the same type,
		/// cracked state and cell are equal whatever their direction.
		/// </summary>
		public bool Equals(Box other) {
			
			if (other == null) return false;
			
			return Type == other.Type
				&& IsCracked == other.IsCracked
				&& Row == other.Row
				&& Column == other.Column;

		}

		public override bool Equals(object obj) {
			
			if (object.ReferenceEquals(null, obj)) {
				return false;
			}
			
			if (object.ReferenceEquals(this, obj)) {
				return true;
			}
			
			if (obj.GetType() != this.GetType()) {
				return false;
			}
			
			return Equals(obj as Box);
		}

		/// <summary>
		/// Uses the same fields as Equals, so equal boxes hash alike. XOR lets values cancel out:
		/// Row 2, Column 2 gives the same contribution as Row 0, Column 0, so swapped or mirrored
		/// cells often collide.
		/// </summary>
		public override int GetHashCode() {
			
			return 13 ^ Type.GetHashCode()
				^ IsCracked
				^ Row
				^ Column;
		}
	}
}
