using RALROZA.Common;

namespace Common.Communication
{
	/// <summary>
	/// Request for the processing state of a book version in the AI professor.
	/// </summary>
	public interface IGetChatTitleStateRequest : ITerminalRequest
	{
	}
}
