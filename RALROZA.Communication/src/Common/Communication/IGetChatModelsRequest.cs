using RALROZA.Common;

namespace Common.Communication
{
	/// <summary>
	/// Request for the models the AI professor chat offers.
	/// </summary>
	public interface IGetChatModelsRequest : ITerminalRequest
	{
	}
}
