using System;
using ProtoBuf;
using SQLite;

namespace Common.Announcement
{
	/// <summary>
	/// An announcement as the server sends it and the device keeps it (one SQLite row, keyed by TableId;
	/// the Guid identifies it across devices).
	/// </summary>
	[ProtoContract]
	public class Announcement : IAnnouncement
	{
		[PrimaryKey, ProtoMember(1)]
		public long TableId { get; set; }

		[ProtoMember(2)]
		public Guid TableGuid { get; set; }

		[ProtoMember(3)]
		public string Title { get; set; }

		[ProtoMember(4)]
		public string Content { get; set; }

		[ProtoMember(5)]
		public bool AllowComments { get; set; }

		[ProtoMember(6)]
		public bool AllowScoreDisplay { get; set; }

		/// <summary>
		/// True until the reader marks the announcement as read; the server sends it from the user's read receipts
		/// (always written: protobuf leaves out a false, and the default would make it true again).
		/// </summary>
		[ProtoMember(7, IsRequired = true)]
		public bool IsNew { get; set; } = true;
	}
}
