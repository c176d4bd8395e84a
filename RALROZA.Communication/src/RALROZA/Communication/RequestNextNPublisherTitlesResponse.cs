/*
 * Returns a set of titles for one publisher as a SubscribedPublisherInfo, with a status, the
 * protocol id, the session, a time stamp and the total title count. protobuf-net serializes the
 * concrete _Publisher at tag 5, and Publisher is the interface view that never returns null.
 */
using System;
using ProtoBuf;
using RALROZA.Common;

namespace RALROZA.Communication
{
    [ProtoContract]
    [ComTransform]
    public class RequestNextNPublisherTitlesResponse : IRequestNextNPublisherTitlesResponse
    {
        public RequestNextNPublisherTitlesResponse()
        {
            _Publisher = new SubscribedPublisherInfo();
        }

        public RequestNextNPublisherTitlesResponse(StatusCode status, int protocolId, Guid sessionRef, DateTime timestamp, ISubscribedPublisherInfo pubInfo)
        {
            Status = status;
            ProtocolId = protocolId;
            SessionRef = sessionRef;
            Timestamp = timestamp;
            // Goes through the Publisher setter, so a null pubInfo becomes an empty
            // SubscribedPublisherInfo.
            Publisher = pubInfo;
        }

        [ProtoMember(1)]
        public StatusCode Status { get; set; }

        [ProtoMember(2)]
        public int ProtocolId { get; set; }

        [ProtoMember(3)]
        public Guid SessionRef { get; set; }

        [ProtoMember(4)]
        public DateTime Timestamp { get; set; }

        [ProtoMember(5)]
        public SubscribedPublisherInfo _Publisher { get; set; }

        public ISubscribedPublisherInfo Publisher
        {
            get
            {
                if (_Publisher == null)
                {
                    _Publisher = new SubscribedPublisherInfo();
                }
                return _Publisher;
            }
            set
            {
                if (value == null)
                {
                    _Publisher = new SubscribedPublisherInfo();
                }
                else
                {
                    // The as cast yields null for any other ISubscribedPublisherInfo type; the
                    // next get then puts an empty instance in its place, and the data that was
                    // passed in is not kept.
                    _Publisher = value as SubscribedPublisherInfo;
                }
            }
        }

        [ProtoMember(6)]
        public int TotalTitles { get; set; }
    }
}
