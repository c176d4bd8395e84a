namespace RALROZA.Common
{
	/// <summary>
	/// Answer to IPutUserFormAttachmentUpload, sent back as PutUserFormAttachmentUploadResponse.
	/// </summary>
	public interface IPutUserFormAttachmentUploadResponse
	{
		StatusCode Status { get; }
	}
}
