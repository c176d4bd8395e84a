/*
 * Asks for the next batch of titles for one publisher within a session, passing a Batch byte array
 * that is carried as it is given.
 */
using System;
using ProtoBuf;
using RALROZA.Common;

namespace RALROZA.Communication
{
    [ProtoContract]
    public class RequestNextNPublisherTitles : IRequestNextNPublisherTitles, ITerminalRequest
    {
        /// <summary>
        /// Leaves Batch null; protobuf-net uses this constructor when reading.
        /// </summary>
        public RequestNextNPublisherTitles() { }

        public RequestNextNPublisherTitles(int protocolId, Guid sessionRef, Guid publisherRef, byte[] batch)
        {
            ProtocolId = protocolId;
            SessionRef = sessionRef;
            PublisherRef = publisherRef;
            Batch = batch;
        }

        [ProtoMember(1)]
        public int ProtocolId { get; set; }

        [ProtoMember(2)]
        public Guid SessionRef { get; set; }

        [ProtoMember(3)]
        public Guid PublisherRef { get; set; }

        [ProtoMember(4)]
        public byte[] Batch { get; set; }
    }
}
