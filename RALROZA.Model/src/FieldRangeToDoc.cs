/*
 * A range of one document that belongs to a search field. The range's start and end positions are
 * stored as four integer columns (and protobuf fields 1 to 4) beside the field and the document.
 * DocId is not sent: MetaDocument sets it on its field ranges when its own id is set. Id is the
 * table's own key.
 */
using System.Text;
using ProtoBuf;
using RALROZA.Common;
using RALROZA.Model.Interfaces.MetaContent;
using RALROZA.Utility;
using SQLite;

namespace RALROZA.Model
{
    [ProtoContract]
    public class FieldRangeToDoc : ContentRange, ICommonFieldRangeToDoc
    {
        public FieldRangeToDoc() : base(new Position(), new Position())
        {
        }

        public FieldRangeToDoc(int startTermIndex, int startCharacterIndex, int endTermIndex, int endCharacterIndex, int fieldId, int docId)
            : base(new Position(startTermIndex, startCharacterIndex), new Position(endTermIndex, endCharacterIndex))
        {
            FieldId = fieldId;
            DocId = docId;
        }

        [Preserve]
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        [Preserve]
        [Indexed(Name = "FieldRangeToDoc_FieldId"), ProtoMember(5)]
        public int FieldId { get; set; }

        [Preserve]
        [Indexed(Name = "FieldRangeToDoc_DocId")]
        public int DocId { get; set; }

        [Preserve]
        [ProtoMember(1)]
        public int StartTermIndex
        {
            get { return Start.TermIndex; }
            set { Start = new Position(value, Start.TermCharacterIndex); }
        }

        [Preserve]
        [ProtoMember(2)]
        public int StartCharacterIndex
        {
            get { return Start.TermCharacterIndex; }
            set { Start = new Position(Start.TermIndex, value); }
        }

        [Preserve]
        [ProtoMember(3)]
        public int EndTermIndex
        {
            get { return End.TermIndex; }
            set { End = new Position(value, End.TermCharacterIndex); }
        }

        [Preserve]
        [ProtoMember(4)]
        public int EndCharacterIndex
        {
            get { return End.TermCharacterIndex; }
            set { End = new Position(End.TermIndex, value); }
        }

        /// <summary>
        /// Kept in the four index columns, not as a column of its own.
        /// </summary>
        [Ignore]
        public new Position Start
        {
            get { return base.Start; }
            set { base.Start = value; }
        }

        [Ignore]
        public new Position End
        {
            get { return base.End; }
            set { base.End = value; }
        }

        public void AppendToStringBuilder(StringBuilder sb)
        {
            sb.AppendFormat("{{ Id:{0}, FieldId:{1}, DocId:{2}, Start:({3},{4}), End:({5},{6}) }}",
                Id, FieldId, DocId, StartTermIndex, StartCharacterIndex, EndTermIndex, EndCharacterIndex);
        }
    }
}
