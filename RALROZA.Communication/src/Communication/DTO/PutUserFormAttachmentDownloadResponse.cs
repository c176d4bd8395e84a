/*
 * Response that carries a status, session reference, protocol id, a 64-bit notification value and
 * the attachments of a user form submission. Attachments is an interface-typed view over the
 * concrete _Attachments list, which protobuf-net writes as field 5.
 */
using RALROZA.Common;
using RALROZA.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Communication.DTO
{
    [global::ProtoBuf.ProtoContract()]
    public class PutUserFormAttachmentDownloadResponse : IPutUserFormAttachmentDownloadResponse
    {
        public PutUserFormAttachmentDownloadResponse()
        {

        }

        public PutUserFormAttachmentDownloadResponse(StatusCode status,
                                            Int32 protocolId, Guid sessionRef, Int64 notification,
                                            IEnumerable<IUserFormSubmissionAttachment> attachments)
        {
            this.Status = status;
            this.SessionRef = sessionRef;
            this.ProtocolId = protocolId;
            this.Notification = notification;
            this.Attachments = attachments;
        }

        [global::ProtoBuf.ProtoMember(1)]
        public StatusCode Status { get; set; }
        [global::ProtoBuf.ProtoMember(2)]
        public Guid SessionRef { get; set; }
        [global::ProtoBuf.ProtoMember(3)]
        public Int32 ProtocolId { get; set; }
        [global::ProtoBuf.ProtoMember(4)]
        public Int64 Notification { get; set; }

        /// <summary>
        /// The getter returns null only while _Attachments is unset, as after the parameterless
        /// constructor with nothing assigned. The setter maps null to an empty list. Otherwise it
        /// copies only UserFormSubmissionAttachment elements into a new list, so later changes to
        /// the caller's sequence do not reach this message.
        /// </summary>
        public IEnumerable<IUserFormSubmissionAttachment> Attachments 
        { 
            get
            {
                if (this._Attachments != null)
                    return this._Attachments.OfType<IUserFormSubmissionAttachment>();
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
        public List<UserFormSubmissionAttachment> _Attachments { get; set; }

    }
}
