/*
 * Response to a global note upload with a status, protocol id and session reference as
 * protobuf-net fields 1 to 3; it has only the parameterless constructor, so senders set the
 * properties directly.
 */
using RALROZA.Common;
using Common.Communication;
using System;

namespace Communication.DTO
{
    [global::ProtoBuf.ProtoContract()]
    public class PutGlobalNoteResponse : IPutGlobalNoteResponse
    {
        public PutGlobalNoteResponse()
        { }

        [global::ProtoBuf.ProtoMember(1)]
        public StatusCode Status       { get; set; }

        [global::ProtoBuf.ProtoMember(2)]
        public Int32 ProtocolId { get; set; }

        [global::ProtoBuf.ProtoMember(3)]
        public Guid SessionRef         { get; set; }
    }
}
