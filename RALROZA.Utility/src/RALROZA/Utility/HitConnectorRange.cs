/*
 * A content range that also carries an item id, a hit count, two lengths, a submission id and a
 * connector type. The constructors set the positions and type, and Clone copies every extra
 * property.
 */
using Common.Utility;
using RALROZA.Common;

namespace RALROZA.Utility
{
    /// <summary>
    /// HitConnectorRanges are used on the ViewModel and Menus to connect annotations and hits.
    /// </summary>
    public class HitConnectorRange : ContentRange, IHitConnectorRange
    {
        /// <summary>
        /// Zero marks a range tied to no item, and it is the ItemId used by the constructors that
        /// take no item id.
        /// </summary>
        public const int NON_ANNOTATION_ID = 0;
        public int ItemId { get; set; }
        public int HitCount { get; set; }
        public int ItemLength { get; set; }
        public HitConnectorType ConnectorType { get; set; }
        public int SubmissionLength { get; set; }
        public int SubmissionId { get; set; }

        /// <summary>
        /// Makes an empty range from word 0, character 0 to word 0, character 0, with ConnectorType
        /// set to Annotation.
        /// </summary>
        public HitConnectorRange()
            : this(NON_ANNOTATION_ID, 0, 0, 0, 0, HitConnectorType.Annotation)
        {
        }

        public HitConnectorRange(int itemId, int startWordIndex, int startWordCharacterIndex,
            int endWordIndex, int endWordCharacterIndex, HitConnectorType connectorType)
        {
            Start = new Position(startWordIndex, startWordCharacterIndex);
            End = new Position(endWordIndex, endWordCharacterIndex);
            // ItemLength is set from NON_ANNOTATION_ID, which is 0, so it starts at zero as in the
            // other constructors.
            ItemId = itemId; ItemLength = NON_ANNOTATION_ID;
            ConnectorType = connectorType;
        }

        public HitConnectorRange(int itemId, Position start, Position end, HitConnectorType connectorType)
        {
            ItemLength = NON_ANNOTATION_ID;
            ItemId = itemId;
            Start = start;
            End = end;
            ConnectorType = connectorType;
        }

        public HitConnectorRange(Position start, int endWordIndex, int endWordCharacterIndex, HitConnectorType connectorType)
            : this(start, new Position(endWordIndex, endWordCharacterIndex), connectorType) {}

        public HitConnectorRange(int startWordIndex, int startWordCharacterIndex, Position end, HitConnectorType connectorType)
            : this(new Position(startWordIndex, startWordCharacterIndex), end, connectorType) { }

        public HitConnectorRange(Position start, Position end, HitConnectorType connectorType)
        {
            ItemLength = 0; ItemId = NON_ANNOTATION_ID; 
            Start = start;
            End = end;
            ConnectorType = connectorType;
        }

        /// <summary>
        /// Start and End come from Clone() on the source range's positions, and a null range throws
        /// when its Start is read.
        /// </summary>
        public HitConnectorRange(IRange range, HitConnectorType connectorType)
        {
            ItemLength = 0; ItemId = NON_ANNOTATION_ID; 
            Start = range.Start.Clone();
            End = range.End.Clone();
            ConnectorType = connectorType;
        }

        /// <summary>
        /// Builds the copy through the item-id constructor, then sets HitCount, ItemLength,
        /// SubmissionLength and SubmissionId, which no constructor takes, so every property is
        /// carried over.
        /// </summary>
        public override object Clone()
        {
            return new HitConnectorRange(ItemId, Start.Clone(), End.Clone(), ConnectorType)
            {
                HitCount = HitCount,
                ItemLength = ItemLength,
                SubmissionLength = SubmissionLength,
                SubmissionId = SubmissionId
            };
        }
    }
}
