using System;

namespace RALROZA.Common
{
	/// <summary>
	/// A place in a document's text: the index of a term (word) and the index of a character
	/// within that term. Positions order by term, then by character.
	/// AbsoluteStart and AbsoluteEnd are the sentinels for "from the very start" and "to the very
	/// end" of a document; both use -1, which is why callers test a range's End against
	/// AbsoluteEnd before they compare it with a real position. They are shared instances: take a
	/// Clone before changing one.
	/// </summary>
	public class Position : IComparable<Position>, IComparable
	{
		/// <summary>
		/// The term index that marks a position outside the real text.
		/// </summary>
		private const int ABSOLUTE = -1;

		public static readonly Position AbsoluteStart = new Position(ABSOLUTE, ABSOLUTE);

		public static readonly Position AbsoluteEnd = new Position(ABSOLUTE, ABSOLUTE);

		/// <summary>
		/// The first character of the first term.
		/// </summary>
		public Position() : this(0, 0) { }

		/// <summary>
		/// The first character of the given term.
		/// </summary>
		public Position(int termIndex) : this(termIndex, 0) { }

		public Position(int termIndex, int termCharacterIndex)
		{
			this.TermIndex = termIndex;
			this.TermCharacterIndex = termCharacterIndex;
		}

		/// <summary>
		/// Index of the term (word) in the document.
		/// </summary>
		public int TermIndex { get; set; }

		/// <summary>
		/// Index of the character within the term.
		/// </summary>
		public int TermCharacterIndex { get; set; }

		/// <summary>
		/// A new Position at the same place.
		/// </summary>
		public Position Clone()
		{
			return new Position(this.TermIndex, this.TermCharacterIndex);
		}

		/// <summary>
		/// Orders by term index, then by character index; any position comes after null.
		/// </summary>
		public int CompareTo(Position other)
		{
			if (other == null)
			{
				return 1;
			}
			int byTerm = this.TermIndex.CompareTo(other.TermIndex);
			return byTerm != 0 ? byTerm : this.TermCharacterIndex.CompareTo(other.TermCharacterIndex);
		}

		int IComparable.CompareTo(object obj)
		{
			return this.CompareTo(obj as Position);
		}

		/// <summary>
		/// Two positions are equal when they name the same term and character.
		/// </summary>
		public override bool Equals(object obj)
		{
			return obj is Position other && other.TermIndex == this.TermIndex && other.TermCharacterIndex == this.TermCharacterIndex;
		}

		public override int GetHashCode()
		{
			return HashCode.Combine(this.TermIndex, this.TermCharacterIndex);
		}
	}
}
