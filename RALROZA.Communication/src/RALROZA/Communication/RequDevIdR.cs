/*
 * Returns a device id Guid with a status and the protocol id, serialized as tags 1 to 3.
 */
using System;
using ProtoBuf;
using RALROZA.Common;

namespace RALROZA.Communication
{
    [ProtoContract]
    public class RequDevIdR : IRequestDevIdResponse
    {
        public RequDevIdR()
        {
        }

        public RequDevIdR(StatusCode status, int protocolId, Guid deviceId)
        {
            Status = status;
            ProtocolId = protocolId;
            DeviceId = deviceId;
        }

        [ProtoMember(1)]
        public StatusCode Status { get; set; }

        [ProtoMember(2)]
        public int ProtocolId { get; set; }

        /// <summary>
        /// The parameterless constructor leaves this as Guid.Empty until it is set or read from the
        /// wire.
        /// </summary>
        [ProtoMember(3)]
        public Guid DeviceId { get; set; }
    }
}
