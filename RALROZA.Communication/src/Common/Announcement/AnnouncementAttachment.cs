using System;
using ProtoBuf;
using SQLite;

namespace Common.Announcement
{
	/// <summary>
	/// A file attached to an announcement, as the server sends it and the device keeps it (keyed by its Guid).
	/// </summary>
	[ProtoContract]
	public class AnnouncementAttachment : IAnnouncementAttachment
	{
		[PrimaryKey, ProtoMember(1)]
		public Guid TableGuid { get; set; }

		[ProtoMember(2)]
		public string Name { get; set; }

		[ProtoMember(3)]
		public string AttachmentExtension { get; set; }

		[ProtoMember(4)]
		public byte[] AttachmentData { get; set; }
	}
}
