/*
 * Request for the attachments of one announcement within a session, with a last-request date under
 * tag 4.
 */
using Common.Communication;
using ProtoBuf;
using RALROZA.Common;

namespace Communication.DTO;

[ProtoContract]
public class GetAnnouncementAttachments : IGetAnnouncementAttachments, ITerminalRequest
{
    [ProtoMember(1)]
    public int ProtocolId { get; set; }

    [ProtoMember(2)]
    public Guid SessionRef { get; set; }

    [ProtoMember(3)]
    public Guid AnnouncementRef { get; set; }

    [ProtoMember(4)]
    public DateTime LastAttachmentRequestDate { get; set; }

    public GetAnnouncementAttachments() { }
    /// <summary>
    /// This constructor leaves LastAttachmentRequestDate at DateTime.MinValue unless the caller
    /// sets it afterwards.
    /// </summary>
    public GetAnnouncementAttachments(int protocolId, Guid sessionRef, Guid announcementRef)
    {
        ProtocolId = protocolId;
        SessionRef = sessionRef;
        AnnouncementRef = announcementRef;
    }
}
