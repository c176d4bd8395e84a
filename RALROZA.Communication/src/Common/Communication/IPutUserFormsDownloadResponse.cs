using RALROZA.Common;

namespace Common.Communication
{
	/// <summary>
	/// Answer to IPutUserFormsDownload, sent back as PutUserFormsDownloadResponse.
	/// </summary>
	public interface IPutUserFormsDownloadResponse
	{
		StatusCode Status { get; }
		IEnumerable<IUserFormSubmission> Submissions { get; set; }
		IEnumerable<IUserFormDefinition> Definitions { get; set; }
		IEnumerable<IUserFormSubmission> Rejections { get; set; }
	}
}
