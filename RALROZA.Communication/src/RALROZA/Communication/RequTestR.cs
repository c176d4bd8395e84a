/*
 * Response with a status, protocol id, session reference and a raw byte payload, serialized by
 * protobuf-net under tags 1 to 4.
 */
using System;
using System.Reflection.Metadata;

using ProtoBuf;

using RALROZA.Common;

namespace RALROZA.Communication
{
  [ProtoContract]
  public class RequTestR : IRequestTestResponse
    {
        public RequTestR() { }
        /// <summary>
        /// Data keeps the caller's array reference; no copy is taken.
        /// </summary>
        public RequTestR(StatusCode status, int protocolId, System.Guid sessionRef, byte[] data)
        {
          Status = status;
          ProtocolId = protocolId;
          SessionRef = sessionRef;
          Data = data;
        }
        
        [ProtoMember(1)]
        public StatusCode Status { get; set; }
        [ProtoMember(2)]
        public int ProtocolId { get; set; }
        [ProtoMember(3)]
        public System.Guid SessionRef { get; set; }
        [ProtoMember(4)]
        public byte[] Data { get; set; }
    }
}
