using RALROZA.Common;

namespace Common.Communication
{
	/// <summary>
	/// Answer to IPutUserReadReceiptUpload, sent back as PutUserReadReceiptUploadResponse.
	/// </summary>
	public interface IPutUserReadReceiptUploadResponse
	{
		StatusCode Status { get; }
	}
}
