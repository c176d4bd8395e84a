/*
 * Response listing the publishers available to a subscriber, with a status, a long notification
 * value, a UTC-marked timestamp and the user's paid subscription plan. Two adapter properties map
 * between the interfaces callers use and the concrete types protobuf-net serializes:
 * List<SubscribedPublisherInfo> under tag 6 and PaidSubscriptionDefinition under tag 7. Both
 * adapters replace null with an empty list or a default plan, so readers never receive null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection.Metadata;

using ProtoBuf;

using RALROZA.Common;
using RALROZA.Model;

namespace RALROZA.Communication
{
  [ProtoContract]
  [ComTransform]
  public class RequSubscribedR : IRequestSubscribedResponse
  {
    public RequSubscribedR()
    {
      // Only the publisher list is initialized here. The plan stays null until it is first read or
      // set, when the adapter supplies a default.
      _AvailablePublishers = new List<SubscribedPublisherInfo>();

    }

    public RequSubscribedR(IRequestSubscribedResponse subscribedResponse) 
    {
      Status = subscribedResponse.Status;
      ProtocolId = subscribedResponse.ProtocolId;
      SessionRef = subscribedResponse.SessionRef;
      Notification = subscribedResponse.Notification;
      Timestamp = subscribedResponse.Timestamp;
      AvailablePublishers = subscribedResponse.AvailablePublishers;
      UserSubscriptionPlan = subscribedResponse.UserSubscriptionPlan;
    }

    /// <summary>
    /// The availableTitles argument fills AvailablePublishers. Both the collection and the plan go
    /// through their adapter setters.
    /// </summary>
    public RequSubscribedR(StatusCode status, int protocolId, System.Guid sessionRef, long notification, DateTime timestamp, IEnumerable<ISubscribedPublisherInfo> availableTitles, IPaidSubscriptionDefinition userPlan) 
    {
      Status = status;
      ProtocolId = protocolId;
      SessionRef = sessionRef;
      Notification = notification;
      Timestamp = timestamp;
      AvailablePublishers = availableTitles;
      UserSubscriptionPlan = userPlan;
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
    public List<SubscribedPublisherInfo> _AvailablePublishers { get; set; }
    [ProtoMember(7)]
    public PaidSubscriptionDefinition _UserSubscriptionPlan { get; set; }

    public IPaidSubscriptionDefinition UserSubscriptionPlan
    {
      get 
      {
        // Reading the property stores the default plan, so that plan is included in any later
        // serialization.
        if (_UserSubscriptionPlan == null)
        { _UserSubscriptionPlan = new PaidSubscriptionDefinition(); }
        return _UserSubscriptionPlan;
      }
      set
      {
        if (value == null)
        {
          _UserSubscriptionPlan = new PaidSubscriptionDefinition();
        }
        else
        {
          // The as cast yields null for any other IPaidSubscriptionDefinition implementation.
          // _UserSubscriptionPlan then becomes null, and the next read returns a new default
          // definition instead.
          _UserSubscriptionPlan = value as PaidSubscriptionDefinition;
        }
      }
    }

    public System.Collections.Generic.IEnumerable<ISubscribedPublisherInfo> AvailablePublishers
    {
      get
      {
        if (_AvailablePublishers == null)
        {
          _AvailablePublishers = new List<SubscribedPublisherInfo>();
        }
        return _AvailablePublishers.OfType<ISubscribedPublisherInfo>();
      }
      set
      {
        if (value == null)
        { _AvailablePublishers = new List<SubscribedPublisherInfo>(); }
        else
        {
          // Copies into a new list and keeps only SubscribedPublisherInfo instances.
          _AvailablePublishers = value.OfType<SubscribedPublisherInfo>().ToList();
        }
      }
    }

  }
}
