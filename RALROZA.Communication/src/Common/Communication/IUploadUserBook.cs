using RALROZA.Common;

namespace Common.Communication
{
	/// <summary>
	/// Request that uploads a book of the user.
	/// </summary>
	public interface IUploadUserBook : ITerminalRequest
	{
	}
}
