/*
 * One entry of the user's reading history (a visited place, resource or link) in the
 * user-content database. Rows are matched across devices by Guid, kept in the PsudoGuid column.
 */
using System;
using System.Text;
using ProtoBuf;
using RALROZA.Common;
using RALROZA.Model.Interfaces.UserContent;
using SQLite;

namespace RALROZA.Model
{
    [ProtoContract]
    public class GenericHistoryItem : IGenericHistoryItem, IUserModel, IModel
    {
        public GenericHistoryItem()
        {
        }

        [Preserve]
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        [Ignore, ProtoMember(1)]
        public Guid Guid { get; set; }

        [Preserve]
        [Indexed(Name = "GenericHistoryItem_PsudoGuid")]
        public string PsudoGuid
        {
            get { return Guid.ToString(); }
            set { Guid = string.IsNullOrEmpty(value) ? Guid.Empty : Guid.Parse(value); }
        }

        [Preserve]
        [ProtoMember(2)]
        public int ObjectId { get; set; }

        [Preserve]
        [Indexed(Name = "GenericHistoryItem_Type"), ProtoMember(3)]
        public HistoryType Type { get; set; }

        [Preserve]
        [MaxLength(65536), ProtoMember(4)]
        public string SupplementaryText { get; set; }

        [Preserve]
        [MaxLength(65536), ProtoMember(5)]
        public string SecondaryText { get; set; }

        [Preserve]
        [Indexed(Name = "GenericHistoryItem_CreationDate"), ProtoMember(6)]
        public DateTime CreationDate { get; set; }

        [Preserve]
        [MaxLength(65536), ProtoMember(7)]
        public string RawData { get; set; }

        [Preserve]
        [MaxLength(65536), ProtoMember(8)]
        public string Outspots { get; set; }

        [Preserve]
        [MaxLength(65536), ProtoMember(9)]
        public string Selector { get; set; }

        public void AppendToStringBuilder(StringBuilder sb)
        {
            sb.AppendFormat("{{ Id:{0}, Guid:{1}, Type:{2}, ObjectId:{3}, SupplementaryText:'{4}', SecondaryText:'{5}', CreationDate:'{6}', RawData:'{7}', Outspots:'{8}', Selector:'{9}' }}",
                Id, Guid, Type, ObjectId, SupplementaryText, SecondaryText, CreationDate, RawData, Outspots, Selector);
        }
    }
}
