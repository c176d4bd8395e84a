/*
 * Response to a comment upload: status, session reference, protocol id, a 64-bit notification
 * value and the stored comment, as protobuf-net fields 1 to 5. Only the concrete _Comment is
 * serialized, and Comment is the interface view over it.
 */
using RALROZA.Common;
using Common.Communication;
using Common.Announcement;
using RALROZA.Model;
using System;

namespace Communication.DTO
{
    [global::ProtoBuf.ProtoContract()]
    public class PutAnnouncementCommentUploadResponse : IPutAnnouncementCommentUploadResponse
    {
        public PutAnnouncementCommentUploadResponse(StatusCode status, Int32 protocolId, Guid sessionRef, Int64 notification,  IAnnouncementComment comment)
        {
            this.Status = status;
            this.SessionRef = sessionRef;
            this.ProtocolId = protocolId;
            this.Notification = notification;
            this.Comment = comment;
        }

        public PutAnnouncementCommentUploadResponse()
        {

        }

        [global::ProtoBuf.ProtoMember(1)]
        public StatusCode Status { get; set; }
        [global::ProtoBuf.ProtoMember(2)]
        public Guid SessionRef { get; set; }
        [global::ProtoBuf.ProtoMember(3)]
        public Int32 ProtocolId { get; set; }
        [global::ProtoBuf.ProtoMember(4)]
        public Int64 Notification { get; set; }
        [global::ProtoBuf.ProtoMember(5)]
        public AnnouncementComment _Comment { get; set; }
        /// <summary>
        /// The getter returns _Comment, including when it is null. The setter turns null into an
        /// empty AnnouncementComment, so a response built with a null comment still carries a field
        /// 5 object. An IAnnouncementComment that is not an AnnouncementComment fails the as cast
        /// and leaves _Comment null.
        /// </summary>
        public IAnnouncementComment Comment
        {
            get
            {
                if (this._Comment != null)
                {
                    return this._Comment;
                }
                return null;
            }
            set
            {
                if (value == null)
                {
                    this._Comment = new AnnouncementComment();
                    return;
                }
                this._Comment = value as AnnouncementComment;
            }
        }
    }
}
