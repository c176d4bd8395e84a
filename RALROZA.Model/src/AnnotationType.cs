/*
 * A highlight type (name and colour) of the user-content database. Value is the name; rows are
 * matched across devices by Guid, kept in the PsudoGuid column.
 */
using System;
using System.Text;
using ProtoBuf;
using RALROZA.Model.Interfaces.UserContent;
using RALROZA.Utility;
using SQLite;

namespace RALROZA.Model
{
    [ProtoContract]
    public class AnnotationType : PairedString, IAnnotationType, IUserModel
    {
        public AnnotationType() : base(0, null)
        {
        }

        public AnnotationType(string name, string color) : base(0, name)
        {
            Color = color;
            Guid = Guid.NewGuid();
            LastUpdate = DateTime.UtcNow;
        }

        public AnnotationType(IAnnotationType annotationType) : base(0, null)
        {
            if (annotationType == null)
            {
                return;
            }
            Id = annotationType.Id;
            Guid = annotationType.Guid;
            Value = annotationType.Value;
            Color = annotationType.Color;
            LastUpdate = annotationType.LastUpdate;
        }

        [Preserve]
        [PrimaryKey, AutoIncrement]
        public override int Id { get; set; }

        [Preserve]
        [MaxLength(255), ProtoMember(1)]
        public override string Value { get; set; }

        [Preserve]
        [MaxLength(32), ProtoMember(2)]
        public string Color { get; set; }

        [Ignore, ProtoMember(3)]
        public Guid Guid { get; set; }

        [Preserve]
        [Indexed(Name = "AnnotationType_PsudoGuid")]
        public string PsudoGuid
        {
            get { return Guid.ToString(); }
            set { Guid = string.IsNullOrEmpty(value) ? Guid.Empty : Guid.Parse(value); }
        }

        [Preserve]
        [ProtoMember(4)]
        public DateTime LastUpdate { get; set; }

        public void AppendToStringBuilder(StringBuilder sb)
        {
            sb.AppendFormat("{{ Id:{0}, Guid:{1}, Value:'{2}', Color:'{3}', LastUpdate:'{4}' }}", Id, Guid, Value, Color, LastUpdate);
        }
    }
}
