namespace RALROZA.Common
{
	/// <summary>
	/// Answer to IPutUserFormAttachmentDownload, sent back as PutUserFormAttachmentDownloadResponse.
	/// </summary>
	public interface IPutUserFormAttachmentDownloadResponse
	{
		StatusCode Status { get; }
		IEnumerable<IUserFormSubmissionAttachment> Attachments { get; set; }
	}
}
