/*
 * Holds one user's numeric rating of one announcement as a protobuf-net message.
 */
using Common.Announcement;
using ProtoBuf;

namespace RALROZA.Model
{
   [ProtoContract]
   public class Rating : IRating
   {
      public Rating()
      {
      }

      [ProtoMember( 1 )]
      public long UserId { get; set; }
      [ProtoMember( 2 )]
      public long AnnouncementId { get; set; }
      [ProtoMember( 3 )]
      public short Value { get; set; }
   }
}
