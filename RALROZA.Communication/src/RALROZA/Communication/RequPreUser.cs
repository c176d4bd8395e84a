/*
 * Request carrying only a protocol id and a publisher reference under protobuf-net tags 1 and 2,
 * with no session reference.
 */
using System;
using System.Reflection.Metadata;


using ProtoBuf;

using RALROZA.Common;

namespace RALROZA.Communication
{
  [ProtoContract]
  public class RequPreUser : IRequestPreUser, ITerminalRequest
    {
        public RequPreUser() { }

    public RequPreUser(int protocolId, Guid publisherRef)
    {
      ProtocolId = protocolId;
      PublisherRef = publisherRef;
    }

        [ProtoMember(1)]
        public int ProtocolId { get; set; }

        [ProtoMember(2)]
        public Guid PublisherRef { get; set; }
    }
}
