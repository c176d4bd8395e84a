using RALROZA.Common;
using RALROZA.Common.Professor;

namespace Common.Communication
{
	/// <summary>
	/// A chat request for the AI professor.
	/// </summary>
	public interface IPostChatRequest : ITerminalRequest
	{
		IChatRequest ChatRequest { get; }
	}
}
