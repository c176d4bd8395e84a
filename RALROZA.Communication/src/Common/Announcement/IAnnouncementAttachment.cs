using System;

namespace Common.Announcement
{
	/// <summary>
	/// A file attached to an announcement: its name, its extension and its bytes.
	/// </summary>
	public interface IAnnouncementAttachment
	{
		Guid TableGuid { get; }

		string Name { get; }

		string AttachmentExtension { get; }

		byte[] AttachmentData { get; }
	}
}
