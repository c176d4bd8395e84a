/*
 * Holds one language's display texts and links for a library, exchanged through protobuf-net and
 * stored as a SQLite-net row.
 */
using ProtoBuf;
using SQLite;

namespace RALROZA.Model
{
	[ProtoContract]
   public class LibraryInternationalizationComm : global::Common.Communication.ILibraryInternationalization
   {
      /// <summary>
      /// Primary key without auto-increment, so the value must be assigned before insert.
      /// </summary>
      [ProtoMember(1)]
      [PrimaryKey]
      public long TableId { get; set; }
      /// <summary>
      /// A plain number pointing at a configuration record; nothing here checks that such a record
      /// exists.
      /// </summary>
      [ProtoMember(2)]
      [Preserve]
      public long LibraryConfigId { get; set; }
      [ProtoMember(3)]
      [Preserve]
      public int Language { get; set; }
      [ProtoMember(4)]
      [Preserve]
      public string Name { get; set; }
      [ProtoMember(5)]
      [Preserve]
      public string ResetPasswordUrl { get; set; }
      [ProtoMember(6)]
      [Preserve]
      public string RegistrationUrl { get; set; }
      [ProtoMember(7)]
      [Preserve]
      public string AccountNotActiveMessage { get; set; }
      [ProtoMember(8)]
      [Preserve]
      public string LoginCustomPlaceholder { get; set; }
      [ProtoMember(9)]
      [Preserve]
      public string LibraryNoTitlesMessage { get; set; }
      [ProtoMember(10)]
      [Preserve]
      public string LicenseAgreementLink { get; set; }
      [ProtoMember(11)]
      [Preserve]
      public string PrivacyPolicyLink { get; set; }
      [ProtoMember(12)]
      [Preserve]
      public string LoginFlavourText { get; set; }

      /// <summary>
      /// Neither a protobuf member nor stored (Ignore), so it stays null after loading or receiving
      /// until the caller attaches it.
      /// </summary>
      [Ignore]
      public System.Collections.Generic.ICollection<global::Common.Communication.IAboutInfo> AboutInfos { get; set; }
   }
}
