using Common.Announcement;
using RALROZA.Common;

namespace Common.Communication
{
	/// <summary>
	/// Answer to IPutAnnouncementCommentUpload, sent back as PutAnnouncementCommentUploadResponse.
	/// </summary>
	public interface IPutAnnouncementCommentUploadResponse
	{
		StatusCode Status { get; }
		IAnnouncementComment Comment { get; }
	}
}
