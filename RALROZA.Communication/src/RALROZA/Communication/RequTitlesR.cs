/*
 * Response listing available publishers, with a status, a long notification value and a UTC-marked
 * timestamp. protobuf-net writes the concrete List<PubInfo> under tag 6. AvailablePublishers
 * exposes it as IEnumerable<IPublisherInfo> and creates an empty list whenever none is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection.Metadata;


using ProtoBuf;

using RALROZA.Common;

namespace RALROZA.Communication
{
  [ProtoContract]
  [ComTransform]
  public class RequTitlesR : IRequestTitlesResponse
  {
    public RequTitlesR()
    {
      // The list starts empty, so a message without publishers reads back as an empty sequence
      // rather than null.
      _AvailablePublishers = new List<PubInfo>();
    }

    /// <summary>
    /// Copies through the AvailablePublishers setter, so entries that are not PubInfo instances are
    /// dropped.
    /// </summary>
    public RequTitlesR(IRequestTitlesResponse titlesResponse) 
    {
      Status = titlesResponse.Status;
      ProtocolId = titlesResponse.ProtocolId;
      SessionRef = titlesResponse.SessionRef;
      Notification = titlesResponse.Notification;
      Timestamp = titlesResponse.Timestamp;
      AvailablePublishers = titlesResponse.AvailablePublishers;
    }

    public RequTitlesR(StatusCode status, int protocolId, System.Guid sessionRef, long notification, DateTime timestamp, IEnumerable<IPublisherInfo> availablePublishers) 
    {
      Status = status;
      ProtocolId = protocolId;
      SessionRef = sessionRef;
      Notification = notification;
      Timestamp = timestamp;
      AvailablePublishers = availablePublishers;
    }


    [ProtoMember(1)]
    public StatusCode Status { get; set; }
    [ProtoMember(2)]
    public int ProtocolId { get; set; }
    [ProtoMember(3)]
    public System.Guid SessionRef { get; set; }
    [ProtoMember(4)]
    public long Notification { get; set; }
    [ProtoMember(5), DateTimeKind(System.DateTimeKind.Utc)]
    public DateTime Timestamp { get; set; }

    [ProtoMember(6)]
    public List<PubInfo> _AvailablePublishers { get; set; }

    public System.Collections.Generic.IEnumerable<IPublisherInfo> AvailablePublishers
    {
      get
      {
        if (_AvailablePublishers == null)
        {
          _AvailablePublishers = new List<PubInfo>();
        }
        // Returns a deferred view over the current list rather than a copy.
        return _AvailablePublishers.OfType<IPublisherInfo>();
      }
      set
      {
        if (value == null)
        { _AvailablePublishers = new List<PubInfo>(); }
        else
        {
          // Copies into a new list of PubInfo only. For example, three publishers of which two are
          // PubInfo give a stored list of two.
          _AvailablePublishers = value.OfType<PubInfo>().ToList();
        }
      }
    }

  }
}
