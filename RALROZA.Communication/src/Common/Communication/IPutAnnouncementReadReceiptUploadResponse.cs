using RALROZA.Common;

namespace Common.Communication
{
	/// <summary>
	/// Answer to IPutAnnouncementReadReceiptUpload, sent back as PutAnnouncementReadReceiptUploadResponse.
	/// </summary>
	public interface IPutAnnouncementReadReceiptUploadResponse
	{
		StatusCode Status { get; }
	}
}
