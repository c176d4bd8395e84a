/*
 * Request with a session, publisher reference, language, token and the time of the last update,
 * serialized by protobuf-net under tags 1 to 6.
 */
using System;
using System.Reflection.Metadata;


using ProtoBuf;

using RALROZA.Common;

namespace RALROZA.Communication
{
  [ProtoContract]
  public class RequSubscribed : IRequestSubscribed, ITerminalRequest
    {
        public RequSubscribed() { }
        public RequSubscribed(IRequestSubscribed subscribedRequest)
        {
          ProtocolId = subscribedRequest.ProtocolId;
          SessionRef = subscribedRequest.SessionRef;
          PublisherRef = subscribedRequest.PublisherRef;
          Language = subscribedRequest.Language;
          Token = subscribedRequest.Token;
          // LastUpdate is nullable. A request built by the parameterless constructor, or
          // deserialized without tag 6, carries no time.
          LastUpdate = subscribedRequest.LastUpdate;
        }

        /// <summary>
        /// This constructor takes a non-nullable DateTime, so requests built with it always carry a
        /// LastUpdate value, even DateTime.MinValue if that is what is passed.
        /// </summary>
        public RequSubscribed(int protocolId, System.Guid sessionRef, System.Guid publisherRef, string language, string token, DateTime lastUpdate) 
        { 
          ProtocolId = protocolId;
          SessionRef = sessionRef;
          PublisherRef = publisherRef;
          Language = language;
          Token = token;
          LastUpdate = lastUpdate;
        }

        [ProtoMember(1)]
        public int ProtocolId { get; set; }
        [ProtoMember(2)]
        public System.Guid SessionRef { get; set; }
        [ProtoMember(3)]
        public System.Guid PublisherRef { get; set; }
        [ProtoMember(4)]
        public string Language { get; set; }
        [ProtoMember(5)]
        public string Token { get; set; }
        [ProtoMember(6)]
        public Nullable<DateTime> LastUpdate { get; set; }
    }
}
