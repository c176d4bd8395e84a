using RALROZA.Common;

namespace Common.Communication
{
	/// <summary>
	/// Request to remove a book the user uploaded from the account.
	/// </summary>
	public interface IDeleteUserTitle : ITerminalRequest
	{
	}
}
