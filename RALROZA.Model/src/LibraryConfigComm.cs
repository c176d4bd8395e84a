/*
 * Describes one library's branding, sign-in, store and display settings as a single record that is
 * both a protobuf-net message and a SQLite-net table row. Every stored value carries a fixed
 * protobuf field number and the Preserve attribute. The localized texts hang off it through a
 * collection that is neither stored nor sent, so callers attach it separately.
 */
using System;
using ProtoBuf;
using SQLite;

namespace RALROZA.Model
{
   /// <summary>
   /// Field numbers 1 to 35 identify each value in the serialized message, so changing or reusing a
   /// number stops peers that use the current numbering from reading the record correctly.
   /// </summary>
   [ProtoContract]
   public class LibraryConfigComm : global::Common.Communication.ILibraryConfig
   {
      /// <summary>
      /// Primary key without auto-increment, so SQLite-net will not assign it; the value must be
      /// set and unique before insert.
      /// </summary>
      [ProtoMember(1)]
      [Preserve]
      [PrimaryKey]
      public long TableId { get; set; }
      [ProtoMember(2)]
      [Preserve]
      public long PublisherId { get; set; }
      [ProtoMember(3)]
      [Preserve]
      public int PrintMaxWordCount { get; set; }
      [ProtoMember(4)]
      [Preserve]
      public int CopyMaxWordCountDaily { get; set; }
      [ProtoMember(5)]
      [Preserve]
      public string BrandKey { get; set; }
      [ProtoMember(6)]
      [Preserve]
      public string Version { get; set; }
      [ProtoMember(7)]
      [Preserve]
      public string ProductIdPrefix { get; set; }
      [ProtoMember(8)]
      [Preserve]
      public string StripePublicKey { get; set; }
      [ProtoMember(9)]
      [Preserve]
      public string StripePublicKeyTest { get; set; }
      [ProtoMember(10)]
      [Preserve]
      public string StripeStoreUrl { get; set; }
      [ProtoMember(11)]
      [Preserve]
      public string StripeStoreUrlTest { get; set; }
      [ProtoMember(12)]
      [Preserve]
      public bool HideRegistrationLink { get; set; }
      [ProtoMember(13)]
      [Preserve]
      public bool IsIapenabled { get; set; }
      [ProtoMember(14)]
      [Preserve]
      public bool IsAnonymousEnabled { get; set; }
      [ProtoMember(15)]
      [Preserve]
      public bool IsLoginEmailBased { get; set; }
      [ProtoMember(16)]
      [Preserve]
      public bool IsServerUrlOverrideable { get; set; }
      [ProtoMember(17)]
      [Preserve]
      public bool AnonymousRequiresToken { get; set; }
      [ProtoMember(18)]
      [Preserve]
      public bool IsRememberMeAllowed { get; set; }
      [ProtoMember(19)]
      [Preserve]
      public int AuthorizationId { get; set; }
      [ProtoMember(20)]
      [Preserve]
      public int AuthorizationMethod { get; set; }
      [ProtoMember(21)]
      [Preserve]
      public string Urlprefix { get; set; }
      [ProtoMember(22)]
      [Preserve]
      public DateTime LastModified { get; set; }
      /// <summary>
      /// The images are raw byte arrays held inside the row and the message, so every stored or
      /// sent copy of the record carries their full size.
      /// </summary>
      [ProtoMember(23)]
      [Preserve]
      public byte[] LoginLogo { get; set; }
      [ProtoMember(24)]
      [Preserve]
      public byte[] DefaultBookSplash { get; set; }
      [ProtoMember(25)]
      [Preserve]
      public byte[] LibraryIcon { get; set; }
      [ProtoMember(26)]
      [Preserve]
      public string Theme { get; set; }
      [ProtoMember(27)]
      [Preserve]
      public string BuiltInLinkingOverride { get; set; }
      [ProtoMember(28)]
      [Preserve]
      public string BuiltInServerOverride { get; set; }
      [ProtoMember(29)]
      [Preserve]
      public string MicrosoftTenantOverride { get; set; }
      [ProtoMember(30)]
      [Preserve]
      public bool IsMicrosoftSsoEnabled { get; set; }
      [ProtoMember(31)]
      [Preserve]
      public bool AvailableTitlesSectionDisabled { get; set; }
      [ProtoMember(32)]
      [Preserve]
      public bool AvailableTitlesSectionDefaultsCollapsed { get; set; }
      [ProtoMember(33)]
      [Preserve]
      public Guid PublisherRef { get; set; }
      [ProtoMember(34)]
      [Preserve]
      public int Position { get; set; }
      [ProtoMember(35)]
      [Preserve]
      public bool UserTitlesEnabled { get; set; }

      /// <summary>
      /// Has no ProtoMember and is marked Ignore, so it stays null on any record just loaded from
      /// the table or received until the caller fills it.
      /// </summary>
      [Ignore]
      public System.Collections.Generic.ICollection<global::Common.Communication.ILibraryInternationalization> LibraryInternationalizations { get; set; }
      public Guid GetPublisherRef() => PublisherRef;
		 public Guid GetDefaultPublisher( Common.SettingsTarget target ) => Guid.Empty;
   }
}
