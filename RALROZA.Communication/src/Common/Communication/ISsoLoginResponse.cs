using RALROZA.Common;

namespace Common.Communication
{
	/// <summary>
	/// Answer to a single sign-on login, with the permissions of the user.
	/// </summary>
	public interface ISsoLoginResponse : ILoginResponse
	{
		IEnumerable<IPermission> UserPermissions { get; }
	}
}
