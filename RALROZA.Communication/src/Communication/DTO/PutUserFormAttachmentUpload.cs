/*
 * Request message that uploads attachments for one user form submission under a title, with the
 * protocol id and session reference. The attachment list is serialized as field 4 through the
 * concrete _Attachments, and TitleRef follows as field 5.
 */
using RALROZA.Common;
using RALROZA.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Communication.DTO
{
    [global::ProtoBuf.ProtoContract()]
    public class PutUserFormAttachmentUpload : IPutUserFormAttachmentUpload
    {
        public PutUserFormAttachmentUpload()
        { }

        /// <summary>
        /// The constructor routes attachments through the Attachments setter, so a null argument
        /// still yields an empty list rather than null.
        /// </summary>
        public PutUserFormAttachmentUpload(Int32 protocol, Guid sessionRef, Guid userFormSubmissionRef, IEnumerable<IUserFormSubmissionAttachment> attachments, Guid titleRef)
        {
            this.ProtocolId = protocol;
            this.SessionRef = sessionRef;
            this.Attachments = attachments;
            this.UserFormSubmissionRef = userFormSubmissionRef;
            this.TitleRef = titleRef;
        }

        [global::ProtoBuf.ProtoMember(1)]
        public Int32 ProtocolId { get; set; }
        [global::ProtoBuf.ProtoMember(2)]
        public Guid SessionRef { get; set; }
        [global::ProtoBuf.ProtoMember(3)]
        public Guid UserFormSubmissionRef { get; set; }
        [global::ProtoBuf.ProtoMember(4)]
        public List<UserFormSubmissionAttachment> _Attachments { get; set; }

        /// <summary>
        /// Reading yields null only when _Attachments was never assigned. Writing null stores an
        /// empty list. Writing a sequence keeps only its UserFormSubmissionAttachment elements in a
        /// new list.
        /// </summary>
        public IEnumerable<IUserFormSubmissionAttachment> Attachments
        {
            get
            {
                if (this._Attachments != null)
                    return this._Attachments?.OfType<IUserFormSubmissionAttachment>();
                return null;
            }
            set
            {
                if (value == null)
                    this._Attachments = new List<UserFormSubmissionAttachment>();
                else
                    this._Attachments = value.OfType<UserFormSubmissionAttachment>().ToList();
            }
        }
        [global::ProtoBuf.ProtoMember(5)]
        public Guid TitleRef { get; set; }
    }
}
