/*
 * Request for the announcements of one publisher within a session. It sends a server timestamp
 * under tag 3 alongside the protocol id, session and publisher reference.
 */
using Common.Communication;
using ProtoBuf;
using RALROZA.Common;

namespace Communication.DTO;

[ProtoContract]
public class GetAnnouncements : IGetAnnouncements, ITerminalRequest
{
    public GetAnnouncements(int protocolId, Guid sessionRef, DateTime serverTimeStamp, Guid publisherRef)
    {
        ProtocolId = protocolId;
        SessionRef = sessionRef;
        ServerTimeStamp = serverTimeStamp;
        PublisherRef = publisherRef;
    }

    [ProtoMember(1)]
    public int ProtocolId { get; set; }

    [ProtoMember(2)]
    public Guid SessionRef { get; set; }

    [ProtoMember(3)]
    public DateTime ServerTimeStamp { get; set; }

    [ProtoMember(4)]
    public Guid PublisherRef { get; set; }
    /// <summary>
    /// Parameterless constructor that protobuf-net needs to create an instance while deserializing.
    /// </summary>
    public GetAnnouncements() { }
}
