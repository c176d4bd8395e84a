using ProtoBuf;
using SQLite;

namespace Common.Announcement
{
	/// <summary>
	/// A comment on an announcement as the server sends it and the device keeps it.
	/// </summary>
	[ProtoContract]
	public class AnnouncementComment : IAnnouncementComment
	{
		[PrimaryKey, ProtoMember(1)]
		public long TableId { get; set; }

		[ProtoMember(2)]
		public long AnnouncementId { get; set; }

		/// <summary>
		/// The AnnouncementCommentState of the comment as a short.
		/// </summary>
		[ProtoMember(3)]
		public short CommentState { get; set; }

		[ProtoMember(4)]
		public string Content { get; set; }
	}
}
