/*
 * A user-defined form record stored in SQLite and serialized to protobuf, holding the publisher,
 * form type, active flag and the schema strings for data, reader UI and dashboard UI.
 */
using System;
using ProtoBuf;
using RALROZA.Common;
using SQLite;

namespace RALROZA.Model
{
    [ProtoContract]
    public class UserFormDefinition : IUserFormDefinition
    {
        /// <summary>
        /// This index is the database id
        /// </summary>
        [Preserve]
        [PrimaryKey, AutoIncrement]
        [ProtoMember(1)]
        public long TableId { get; set; }

        [Preserve]
        [ProtoMember(2)]
        public Guid TableGuid { get; set; }

        [Preserve]
        [ProtoMember(3)]
        public long PublisherId { get; set; }        // The originator USER of this form

        /// <summary>
        /// FormType is stored as a short; GetFormType casts it to the FormType enum, and a number
        /// that matches no enum member passes through unchecked.
        /// </summary>
        [Preserve]
        [ProtoMember(4)]
        public short FormType { get; set; }

        [Preserve]
        [ProtoMember(5)]
        public DateTime? CreationDate { get; set; }

        [Preserve]
        [ProtoMember(6)]
        public bool IsActive { get; set; }

        [Preserve]
        [ProtoMember(7)]
        public string DataSchema { get; set; }

        [Preserve]
        [ProtoMember(8)]
        public string? ReaderUiSchema { get; set; }

        [Preserve]
        [ProtoMember(9)]
        public string DashboardUiSchema { get; set; }

        public FormType GetFormType()
        {
            return (FormType)FormType;
        }
    }
}
