/*
 * Reply carrying a status, the echoed protocol id and session, a notification value, and an int
 * score for each Guid key in AnnouncementScores.
 */
using Common.Communication;
using ProtoBuf;
using RALROZA.Common;
using RALROZA.Model;

namespace Communication.DTO;

[ProtoContract]
public class GetAnnouncementScoresResponse : IGetAnnouncementScoresResponse
{
    public GetAnnouncementScoresResponse() { }

    public GetAnnouncementScoresResponse(StatusCode status, int protocolId, Guid sessionRef, long notification, Dictionary<Guid, int> scores)
    {
        Status = status;
        SessionRef = sessionRef;
        ProtocolId = protocolId;
        Notification = notification;
        // Stores the caller's dictionary by reference, so changes the caller makes to it later
        // appear in this response.
        AnnouncementScores = scores;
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
    /// Concrete Guid-to-int map serialized under tag 5. It is stored exactly as given, including
    /// null.
    /// </summary>
    [ProtoMember(5)]
    public Dictionary<Guid, int> AnnouncementScores { get; set; }
}
