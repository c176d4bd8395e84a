/*
 * Ties a content range to a field. The range starts at character 0 of the starting term and ends
 * at the given character of the ending term.
 */
using RALROZA.Common;
using SQLite;
using System.Diagnostics.CodeAnalysis;

namespace RALROZA.Model.sqlitenet.MetaContent
{
    public class FieldRange : RALROZA.Utility.ContentRange, IFieldRange
    {
        public FieldRange(int fieldId, int startingTermIndex, int endingTermIndex, int endingTermCharacterIndex) : base(new Position(startingTermIndex, 0), new Position(endingTermIndex, endingTermCharacterIndex))
        {
            this.FieldId = fieldId;
        }
        public int FieldId { set; get; }
    }
}
