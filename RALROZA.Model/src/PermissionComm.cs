/*
 * Records one user's grant of administrative rights: who granted it, an optional publisher and
 * subscription scope, creation and optional expiry times, and a set of independent yes/no rights,
 * exchanged through protobuf-net and stored by SQLite-net.
 */
using System;
using ProtoBuf;
using SQLite;

namespace RALROZA.Model
{
   [ProtoContract]
   public class PermissionComm : global::Common.Communication.IPermission
   {
      /// <summary>
      /// Primary key without auto-increment, so it must be set before insert.
      /// </summary>
      [ProtoMember(1)]
      [PrimaryKey]
      public long TableId { get; set; }
      [ProtoMember(2)]
      [Preserve]
      public long UserId { get; set; }
      [ProtoMember(3)]
      [Preserve]
      public long GrantedByUserId { get; set; }
      /// <summary>
      /// Nullable, so an unset scope stays distinct both on the wire and in the table column,
      /// unlike PublisherRef, whose unset value is Guid.Empty.
      /// </summary>
      [ProtoMember(4)]
      [Preserve]
      public long? PublisherId { get; set; }
      [ProtoMember(5)]
      [Preserve]
      public long? SubscriptionId { get; set; }
      [ProtoMember(6)]
      [Preserve]
      public DateTime CreatedDate { get; set; }
      [ProtoMember(7)]
      [Preserve]
      public DateTime? ExpirationDate { get; set; }
      [ProtoMember(8)]
      [Preserve]
      public bool ManageSystem { get; set; }
      [ProtoMember(9)]
      [Preserve]
      public bool ManagePublishers { get; set; }
      [ProtoMember(10)]
      [Preserve]
      public bool ManageProducts { get; set; }
      [ProtoMember(11)]
      [Preserve]
      public bool ManageTitles { get; set; }
      [ProtoMember(12)]
      [Preserve]
      public bool ManageSubscription { get; set; }
      [ProtoMember(13)]
      [Preserve]
      public bool ManageAccounts { get; set; }
      [ProtoMember(14)]
      [Preserve]
      public bool ManageBulletins { get; set; }
      [ProtoMember(15)]
      [Preserve]
      public bool ManageFeedback { get; set; }
      [ProtoMember(16)]
      [Preserve]
      public bool ManageTips { get; set; }
      [ProtoMember(17)]
      [Preserve]
      public bool ManageOfflinePackages { get; set; }
      [ProtoMember(18)]
      [Preserve]
      public bool ManageReporting { get; set; }
      [ProtoMember(19)]
      [Preserve]
      public bool ManageContentReview { get; set; }
      [ProtoMember(20)]
      [Preserve]
      public Guid PublisherRef { get; set; }
      /// <summary>
      /// New rights need unused field numbers so that peers reading the existing numbers still
      /// decode messages correctly.
      /// </summary>
      [ProtoMember( 21 )]
      [Preserve]
      public bool ManageAnnouncements { get; set; }
   }
}
