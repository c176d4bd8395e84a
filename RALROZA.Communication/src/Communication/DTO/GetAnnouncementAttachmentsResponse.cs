/*
 * Reply carrying announcement attachments together with a status, the echoed protocol id and
 * session, and a notification value. Only the concrete list _Attachments is serialized, under tag
 * 5. Attachments is an interface view that converts to and from that list.
 */
using Common.Announcement;
using Common.Communication;
using ProtoBuf;
using RALROZA.Common;
using RALROZA.Model;

namespace Communication.DTO;

[ProtoContract]
public class GetAnnouncementAttachmentsResponse : IGetAnnouncementAttachmentsResponse
{
    public GetAnnouncementAttachmentsResponse() { }
    public GetAnnouncementAttachmentsResponse(StatusCode status, int protocolId, Guid sessionRef, long notification, IEnumerable<IAnnouncementAttachment> attachments)
    {
        Status = status;
        SessionRef = sessionRef;
        ProtocolId = protocolId;
        Notification = notification;
        Attachments = attachments;
    }

    [ProtoMember(1)]
    public StatusCode Status { get; set; }

    [ProtoMember(2)]
    public int ProtocolId { get; set; }

    [ProtoMember(3)]
    public Guid SessionRef { get; set; }

    [ProtoMember(4)]
    public long Notification { get; set; }

    /// <summary>
    /// Backing list that protobuf-net reads and writes. Attachments reads from it and writes to it.
    /// </summary>
    [ProtoMember(5)]
    public List<AnnouncementAttachment> _Attachments { get; set; }

    public IEnumerable<IAnnouncementAttachment> Attachments 
    { 
        // Returns a lazy view over the live list, so later changes to _Attachments show through. A
        // null list gives null.
        get {
            if (_Attachments != null)
                return _Attachments.OfType<IAnnouncementAttachment>();
            return null;
        }
        set
        {
            // Null becomes an empty list, so reading after setting null yields an empty sequence
            // rather than null. Items that are not AnnouncementAttachment are dropped: three items
            // including one other implementation store two.
            if (value == null)
                _Attachments = new List<AnnouncementAttachment>();
            else
                _Attachments = value.OfType<AnnouncementAttachment>().ToList();
        }
}
}
