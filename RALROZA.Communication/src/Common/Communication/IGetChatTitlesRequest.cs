using RALROZA.Common;

namespace Common.Communication
{
	/// <summary>
	/// Request for the titles the AI professor knows.
	/// </summary>
	public interface IGetChatTitlesRequest : ITerminalRequest
	{
	}
}
