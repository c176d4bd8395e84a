using RALROZA.Common;

namespace Common.Communication
{
	/// <summary>
	/// Answer to IGetUserPermissionsRequest.
	/// </summary>
	public interface IGetUserPermissionsResponse
	{
		StatusCode Status { get; }
		IEnumerable<IPermission> UserPermissions { get; }
	}
}
