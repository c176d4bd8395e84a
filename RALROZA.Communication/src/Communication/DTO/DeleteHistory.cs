/*
 * Request asking to delete the history of one version within a session. protobuf-net serializes
 * its three properties under tags 1 to 3.
 */
using Common.Communication;
using ProtoBuf;
using RALROZA.Common;
using RALROZA.Model;

namespace Communication.DTO
{
    [ProtoContract]
    public class DeleteHistory : IDeleteHistory, ITerminalRequest
    {
        /// <summary>
        /// Peers match fields by tag number, not by property name, so changing a number breaks
        /// compatibility with existing messages.
        /// </summary>
        [ProtoMember(1)]
        public int ProtocolId { get; set; }

        [ProtoMember(2)]
        public Guid SessionRef { get; set; }

        [ProtoMember(3)]
        public Guid VersionRef { get; set; }
        public DeleteHistory() { }
        public DeleteHistory(int protocolId, Guid sessionRef,Guid versionRef)
        {
            ProtocolId = protocolId;
            SessionRef = sessionRef;
            VersionRef = versionRef;
        }

    }

}
