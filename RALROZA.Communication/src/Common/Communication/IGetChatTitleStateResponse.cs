using RALROZA.Common;
using Common.Utility;

namespace Common.Communication
{
	/// <summary>
	/// Answer to IGetChatTitleStateRequest.
	/// </summary>
	public interface IGetChatTitleStateResponse
	{
		ProfessorProcessingState ProfessorProcessingState { get; }
	}
}
