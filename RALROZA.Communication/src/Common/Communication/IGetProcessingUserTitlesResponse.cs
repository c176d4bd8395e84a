using RALROZA.Common;
using RALROZA.Model;

namespace Common.Communication
{
	/// <summary>
	/// Answer to IGetProcessingUserTitles.
	/// </summary>
	public interface IGetProcessingUserTitlesResponse
	{
		StatusCode Status { get; }
		IEnumerable<IUserUploadedTitle> UploadedTitles { get; }
	}
}
