using RALROZA.Common;
using RALROZA.Common.Professor;

namespace Common.Communication
{
	/// <summary>
	/// Answer to IGetChatTitlesRequest.
	/// </summary>
	public interface IGetChatTitlesResponse
	{
		StatusCode Status { get; }
		IEnumerable<IChatTitle> ChatTitles { get; }
	}
}
