/*
 * Request for the announcement scores of one publisher, named by PublisherRef, within a session.
 * Fields travel under tags 1 to 3.
 */
using Common.Communication;
using ProtoBuf;
using RALROZA.Common;

namespace Communication.DTO
{
    [ProtoContract]
    public class GetAnnouncementScores : IGetAnnouncementScores, ITerminalRequest
    {
        [ProtoMember(1)]
        public int ProtocolId { get; set; }

        [ProtoMember(2)]
        public Guid SessionRef { get; set; }

        [ProtoMember(3)]
        public Guid PublisherRef { get; set; }
        /// <summary>
        /// protobuf-net uses this parameterless constructor to create the instance before filling
        /// properties by tag.
        /// </summary>
        public GetAnnouncementScores() { }
        public GetAnnouncementScores(int protocolId, Guid sessionRef, Guid publisherRef)
        {
            ProtocolId = protocolId;
            SessionRef = sessionRef;
            PublisherRef = publisherRef;
        }
    }
}
