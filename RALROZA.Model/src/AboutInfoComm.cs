/*
 * One about page of a library in one language, exchanged through protobuf-net and stored as a
 * SQLite-net row (also in the branding database).
 */
using ProtoBuf;
using SQLite;

namespace RALROZA.Model
{
	[ProtoContract]
   public class AboutInfoComm : global::Common.Communication.IAboutInfo
   {
      /// <summary>
      /// Primary key without auto-increment, so the value must be assigned before insert.
      /// </summary>
      [ProtoMember(1)]
      [PrimaryKey]
      public long TableId { get; set; }
      /// <summary>
      /// The LibraryInternationalizationComm row (one language of one library) the page belongs to.
      /// </summary>
      [ProtoMember(2)]
      [Preserve]
      public long LibraryInternationalizationTableId { get; set; }
      [ProtoMember(3)]
      [Preserve]
      public string Title { get; set; }
      [ProtoMember(4)]
      [Preserve]
      public string Content { get; set; }
   }
}
