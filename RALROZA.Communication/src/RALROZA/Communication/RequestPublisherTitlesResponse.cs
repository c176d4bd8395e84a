/*
 * Response listing subscribed publisher information, with a status, session and a UTC-marked
 * timestamp. protobuf-net serializes the concrete List<SubscribedPublisherInfo> under tag 5.
 * AvailablePublishers adapts it to IEnumerable<ISubscribedPublisherInfo> and replaces null with an
 * empty list.
 */
using System;
using System.Collections.Generic;
using ProtoBuf;
using System.Linq;

using RALROZA.Common;

namespace RALROZA.Communication
{
  [ProtoContract]
  [ComTransform]
  public class RequestPublisherTitlesResponse :IRequestPublisherTitlesResponse
  {
    /// <summary>
    /// Starts with an empty list, so readers never see null even before anything is assigned.
    /// </summary>
    public RequestPublisherTitlesResponse()
    {
      _AvailablePublishers = new List<SubscribedPublisherInfo>();
    }
    /// <summary>
    /// Has no notification or plan fields, unlike RequSubscribedR. The copy goes through the
    /// AvailablePublishers setter and keeps only SubscribedPublisherInfo entries.
    /// </summary>
    public RequestPublisherTitlesResponse(IRequestPublisherTitlesResponse response)
    {
      Status = response.Status;
      ProtocolId = response.ProtocolId;
      SessionRef = response.SessionRef;
      Timestamp = response.Timestamp;
      AvailablePublishers = response.AvailablePublishers; 
    }

    public RequestPublisherTitlesResponse(StatusCode status, int protocolId, System.Guid sessionRef, DateTime timestamp, System.Collections.Generic.IEnumerable<ISubscribedPublisherInfo> availableTitles)
    {
      Status = status;
      ProtocolId = protocolId;
      SessionRef = sessionRef;
      Timestamp = timestamp;
      AvailablePublishers = availableTitles;
    }

    [ProtoMember(1)]
    public StatusCode Status { get; set; }
    [ProtoMember(2)]
    public int ProtocolId { get; set; }
    [ProtoMember(3)]
    public Guid SessionRef { get; set; }
    [ProtoMember(4), DateTimeKind(System.DateTimeKind.Utc)]
    public DateTime Timestamp { get; set; }

    [ProtoMember(5)]
    public List<SubscribedPublisherInfo> _AvailablePublishers { get; set; }

    public System.Collections.Generic.IEnumerable<ISubscribedPublisherInfo> AvailablePublishers
    {
      get
      {
        if (_AvailablePublishers == null)
        {
          _AvailablePublishers = new List<SubscribedPublisherInfo>();
        }
        // Returns a deferred view over the current list, not a snapshot.
        return _AvailablePublishers.OfType<ISubscribedPublisherInfo>();
      }
      set
      {
        if (value == null)
        { _AvailablePublishers = new List<SubscribedPublisherInfo>(); }
        else
        {
          // Keeps only SubscribedPublisherInfo instances. For example, a sequence of four entries
          // with one other ISubscribedPublisherInfo type stores three.
          _AvailablePublishers = value.OfType<SubscribedPublisherInfo>().ToList();
        }
      }
    }

  }
}
