using Common.Announcement;
using RALROZA.Common;
using RALROZA.Model;

namespace Common.Communication
{
	/// <summary>
	/// Answer to IGetAnnouncementAttachments.
	/// </summary>
	public interface IGetAnnouncementAttachmentsResponse
	{
		StatusCode Status { get; }
		IEnumerable<IAnnouncementAttachment> Attachments { get; set; }
	}
}
