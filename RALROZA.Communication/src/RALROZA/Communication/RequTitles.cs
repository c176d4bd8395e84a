/*
 * Request carrying just a protocol id and a session reference under protobuf-net tags 1 and 2.
 */
using System;
using System.Reflection.Metadata;


using ProtoBuf;

using RALROZA.Common;

namespace RALROZA.Communication
{
  [ProtoContract]
  public class RequTitles : IRequestTitles, ITerminalRequest
    {
        public RequTitles() { }
        /// <summary>
        /// Copies both values from any IRequestTitles, so the request can be serialized through
        /// this concrete contract.
        /// </summary>
        public RequTitles(IRequestTitles titlesRequest)
        {
          ProtocolId = titlesRequest.ProtocolId;
          SessionRef = titlesRequest.SessionRef;
        }

        public RequTitles(int protocolId, System.Guid sessionRef)
        {
          ProtocolId = protocolId;
          SessionRef = sessionRef;
        }

        [ProtoMember(1)]
        public int ProtocolId { get; set; }
        [ProtoMember(2)]
        public System.Guid SessionRef { get; set; }
    }
}
