using RALROZA.Common;

namespace Common.Communication
{
	/// <summary>
	/// Request for the permissions of the signed-in user.
	/// </summary>
	public interface IGetUserPermissionsRequest : ITerminalRequest
	{
	}
}
