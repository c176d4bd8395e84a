using System;
using ProtoBuf;
using RALROZA.Common;
using SQLite;

namespace RALROZA.Model
{
    [ProtoContract]
    public class UserFormSubmission : IUserFormSubmission
    {
        /// <summary>
        /// This index is the database id
        /// </summary>
        [Preserve]
        [PrimaryKey, AutoIncrement]
        [ProtoMember(1)]
        public long TableId { get; set; }

        /// <summary>
        /// Use this as the universal Id
        /// </summary>
        [Preserve]
        [ProtoMember(2)]
        public Guid TableGuid { get; set; }

        [Preserve]
        [ProtoMember(3)]
        public long UserId { get; set; }          // This is the user submitting or 'filling out the form'        

        [Preserve]
        [ProtoMember(4)]
        public long? VersionId { get; set; }

        [Preserve]
        [ProtoMember(5)]
        public long? ApproverUserId { get; set; } // This is the user who applies approval

        [Preserve]
        [ProtoMember(6)]
        public long? SegmentId { get; set; }

        [Preserve]
        [ProtoMember(7)]
        public bool? UserReadReceiptNeeded { get; set; }

        [Preserve]
        [ProtoMember(8)]
        public DateTime? CreationDate { get; set; }

        [Preserve]
        [ProtoMember(9)]
        public DateTime? LastModificationDate { get; set; }

        [Preserve]
        [ProtoMember(10)]
        public short SubmissionState { get; set; }      // This is the approval state

        [Preserve]
        [ProtoMember(11)]
        public string? Submission { get; set; }          // This is the form submission (the submitting user's filled out form)

        [Preserve]
        [ProtoMember(12)]
        public long UserFormDefinitionId { get; set; }   // This is the form definition for the submitting user

        [Preserve]
        [ProtoMember(13)]
        public string? DeepLink { get; set; }

        [Preserve]
        [ProtoMember(14)]
        public long? LastModificationUserId { get; set; } // Use this to get who last modified the form submission

        [Preserve]
        [ProtoMember(15)]
        public string? BreadCrumb { get; set; }

        public UserFormSubmission()
        {

        }
    }
}
