/*
 * Asks for a device id, sending only a protocol id.
 */
using ProtoBuf;
using RALROZA.Common;

namespace RALROZA.Communication
{
    [ProtoContract]
    public class RequDevId : IRequestDevId, ITerminalRequest
    {
        public RequDevId()
        {
        }

        /// <summary>
        /// Builds from an IRequestTest, taking only its ProtocolId.
        /// </summary>
        public RequDevId(IRequestTest requestTest)
        {
            ProtocolId = requestTest.ProtocolId;
        }

        public RequDevId(int protocolId)
        {
            ProtocolId = protocolId;
        }

        [ProtoMember(1)]
        public int ProtocolId { get; set; }
    }
}
