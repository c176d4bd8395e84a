/*
 * Request naming a session, a publisher reference and a language string, in a protobuf-net
 * contract with tags 1 to 4.
 */
using System;
using System.Reflection.Metadata;


using ProtoBuf;

using RALROZA.Common;


namespace RALROZA.Communication
{
  [ProtoContract]
  public class RequProducts : IRequestProducts, ITerminalRequest
    {
        public RequProducts() { }
        /// <summary>
        /// Copies all four values from any IRequestProducts, so the request can be serialized
        /// through this concrete contract type.
        /// </summary>
        public RequProducts(IRequestProducts productsRequest)
        {
          this.ProtocolId = productsRequest.ProtocolId;
          this.SessionRef = productsRequest.SessionRef;
          this.PublisherRef = productsRequest.PublisherRef;
          this.Language = productsRequest.Language;
        }

        /// <summary>
        /// Language is stored as given; no format is enforced here.
        /// </summary>
        public RequProducts(int protocolId, Guid sessionRef, Guid publisherRef, string language) 
        {
          ProtocolId = protocolId;
          SessionRef = sessionRef;
          PublisherRef = publisherRef;
          Language = language;
        }

        [ProtoMember(1)]
        public int ProtocolId { get; set; }
        [ProtoMember(2)]
        public Guid SessionRef { get; set; }
        [ProtoMember(3)]
        public Guid PublisherRef { get; set; }
        [ProtoMember(4)]
        public string Language { get; set; }
    }
}
