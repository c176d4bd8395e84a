using RALROZA.Common;
using RALROZA.Common.Professor;

namespace Common.Communication
{
	/// <summary>
	/// Answer to IGetChatModelsRequest.
	/// </summary>
	public interface IGetChatModelsResponse
	{
		StatusCode Status { get; }
		IEnumerable<IChatModel> ChatModels { get; }
	}
}
