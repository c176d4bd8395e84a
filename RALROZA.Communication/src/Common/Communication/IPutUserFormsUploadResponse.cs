using RALROZA.Common;

namespace Common.Communication
{
	/// <summary>
	/// Answer to IPutUserFormsUpload, sent back as PutUserFormsUploadResponse.
	/// </summary>
	public interface IPutUserFormsUploadResponse
	{
		StatusCode Status { get; }
	}
}
