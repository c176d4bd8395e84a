using RALROZA.Common;

namespace RALROZA.Utility
{
    /// <summary>
    /// The words of a document that a search hit covers. The end character index is the length
    /// covered inside the end word, so a range over a whole word ends at the word's length.
    /// </summary>
    public class HitRange : ContentRange, IHitRange
    {
        public int ItemId { get; set; }

        public HitRange() { }

        public HitRange(int startWordIndex, int startWordCharacterIndex, int endWordIndex, int endWordCharacterIndex)
            : base(new Position(startWordIndex, startWordCharacterIndex), new Position(endWordIndex, endWordCharacterIndex)) { }

        public HitRange(int itemId, Position start, Position end) : base(start, end)
        {
            ItemId = itemId;
        }

        public override object Clone()
        {
            return new HitRange(ItemId, Start.Clone(), End.Clone());
        }
    }
}
