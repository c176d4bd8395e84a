/*
 * One highlighted range of an annotation inside one document (header). The start and end positions
 * are stored as four integer columns (and protobuf fields 1 to 4) beside the annotation and the
 * document; Spine is filled by the presenter and not stored. Id is the table's own key.
 */
using System.Text;
using ProtoBuf;
using RALROZA.Common;
using RALROZA.Model.Interfaces.UserContent;
using RALROZA.Utility;
using SQLite;

namespace RALROZA.Model
{
    [ProtoContract]
    public class AnnotationRange : ContentRange, IAnnotationRange
    {
        public AnnotationRange() : base(new Position(), new Position())
        {
        }

        public AnnotationRange(Position start, Position end, int annoId, int docId)
            : base(start, end)
        {
            AnnoId = annoId;
            DocId = docId;
        }

        [Preserve]
        [PrimaryKey, AutoIncrement, ProtoMember(7)]
        public int Id { get; set; }

        [Preserve]
        [Indexed(Name = "AnnotationRange_AnnoId"), ProtoMember(5)]
        public int AnnoId { get; set; }

        [Preserve]
        [Indexed(Name = "AnnotationRange_DocId"), ProtoMember(6)]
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

        [Ignore]
        public int Spine { get; set; }

        public override object Clone()
        {
            return new AnnotationRange(Start?.Clone() ?? Position.AbsoluteStart.Clone(), End?.Clone() ?? Position.AbsoluteEnd.Clone(), AnnoId, DocId) { Id = Id, Spine = Spine };
        }

        public void AppendToStringBuilder(StringBuilder sb)
        {
            sb.AppendFormat("{{ Id:{0}, AnnoId:{1}, DocId:{2}, Start:({3},{4}), End:({5},{6}) }}",
                Id, AnnoId, DocId, StartTermIndex, StartCharacterIndex, EndTermIndex, EndCharacterIndex);
        }
    }
}
