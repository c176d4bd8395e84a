/*
 * Request carrying only a protocol id and a session reference, under tags 1 and 2.
 */
using Common.Communication;
using ProtoBuf;
using RALROZA.Common;

namespace Communication.DTO
{
    [ProtoContract]
    public class GetProcessingUserTitles : IGetProcessingUserTitles, ITerminalRequest
    {
        /// <summary>
        /// Parameterless constructor that protobuf-net uses when deserializing.
        /// </summary>
        public GetProcessingUserTitles() { }

        public GetProcessingUserTitles(int protocolId, Guid sessionRef)
        {
            ProtocolId = protocolId;
            SessionRef = sessionRef;
        }

        [ProtoMember(1)]
        public int ProtocolId {  get; set; }

        [ProtoMember(2)]
        public Guid SessionRef { get; set; }
    }
}
