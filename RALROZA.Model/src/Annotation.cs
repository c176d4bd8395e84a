/*
 * A highlight (with an optional note) in the user-content database. Rows are matched across
 * devices by Guid, kept in the PsudoGuid column; the annotation type is referred to by its local id
 * and by its Guid (PseudoAnnotationTypeGuid column), which sync uses to find the local type.
 * Preview and Ranges are filled by the presenter and are neither stored nor sent.
 */
using System;
using System.Collections.Generic;
using System.Text;
using ProtoBuf;
using RALROZA.Model.Interfaces.UserContent;
using SQLite;

namespace RALROZA.Model
{
    [ProtoContract]
    public class Annotation : IAnnotation, IUserModel
    {
        public Annotation()
        {
        }

        public Annotation(IAnnotation annotation)
        {
            if (annotation == null)
            {
                return;
            }
            Id = annotation.Id;
            Guid = annotation.Guid;
            Note = annotation.Note;
            AnnotationTypeId = annotation.AnnotationTypeId;
            AnnotationTypeGuid = annotation.AnnotationTypeGuid;
            LastUpdate = annotation.LastUpdate;
            Preview = annotation.Preview;
            Ranges = annotation.Ranges;
        }

        public Annotation(AnnotationType annotationType, string note)
        {
            Guid = Guid.NewGuid();
            Note = note;
            AnnotationTypeId = annotationType.Id;
            AnnotationTypeGuid = annotationType.Guid;
            LastUpdate = DateTime.UtcNow;
        }

        [Preserve]
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        [Ignore, ProtoMember(1)]
        public Guid Guid { get; set; }

        [Preserve]
        [Indexed(Name = "Annotation_PsudoGuid")]
        public string PsudoGuid
        {
            get { return Guid.ToString(); }
            set { Guid = string.IsNullOrEmpty(value) ? Guid.Empty : Guid.Parse(value); }
        }

        [Preserve]
        [MaxLength(65536), ProtoMember(2)]
        public string Note { get; set; }

        [Preserve]
        [Indexed(Name = "Annotation_AnnotationTypeId")]
        public int AnnotationTypeId { get; set; }

        [Ignore, ProtoMember(3)]
        public Guid AnnotationTypeGuid { get; set; }

        [Preserve]
        public string PseudoAnnotationTypeGuid
        {
            get { return AnnotationTypeGuid.ToString(); }
            set { AnnotationTypeGuid = string.IsNullOrEmpty(value) ? Guid.Empty : Guid.Parse(value); }
        }

        [Preserve]
        [ProtoMember(4)]
        public DateTime LastUpdate { get; set; }

        [Ignore]
        public string Preview { get; set; }

        [Ignore]
        public IEnumerable<IAnnotationRange> Ranges { get; set; }

        public void AppendToStringBuilder(StringBuilder sb)
        {
            sb.AppendFormat("{{ Id:{0}, Guid:{1}, Note:'{2}', AnnotationTypeId:{3}, AnnotationTypeGuid:{4}, LastUpdate:'{5}' }}",
                Id, Guid, Note, AnnotationTypeId, AnnotationTypeGuid, LastUpdate);
        }
    }
}
