/*
 * Requests a publisher's titles for a session, filtered by the time of the last request and a
 * language string. It can be built field by field or copied from any IRequestPublisherTitles.
 */
using ProtoBuf;
using RALROZA.Common;
using System;

namespace RALROZA.Communication
{
    [ProtoContract]
    public class RequestPublisherTitles : IRequestPublisherTitles, ITerminalRequest
    {
        public RequestPublisherTitles()
        { }

        public RequestPublisherTitles(IRequestPublisherTitles request)
        {
            ProtocolId = request.ProtocolId;
            SessionRef = request.SessionRef;
            PublisherRef = request.PublisherRef;
            LastRequestDate = request.LastRequestDate;
            Language = request.Language;
        }

        public RequestPublisherTitles(int protocolId, Guid sessionRef, Guid publisherRef, DateTime lastRequestDate, string language)
        {
            ProtocolId = protocolId;
            SessionRef = sessionRef;
            PublisherRef = publisherRef;
            LastRequestDate = lastRequestDate;
            Language = language;
        }

        [ProtoMember(1)]
        public int ProtocolId { get; set; }

        [ProtoMember(2)]
        public Guid SessionRef { get; set; }

        [ProtoMember(3)]
        public Guid PublisherRef { get; set; }

        /// <summary>
        /// The constructors store the value as given and do no UTC conversion.
        /// </summary>
        [ProtoMember(4)]
        [DateTimeKind(DateTimeKind.Utc)]
        public DateTime LastRequestDate { get; set; }

        /// <summary>
        /// protobuf-net leaves a null string off the wire, so a null Language arrives as null.
        /// </summary>
        [ProtoMember(5)]
        public string Language { get; set; }
    }
}
