using Common.Communication;

namespace RALROZA.Common
{
	/// <summary>
	/// Answer to a provider login, with the permissions of the user.
	/// </summary>
	public interface IProviderLoginResponse : ILoginResponse
	{
		IEnumerable<IPermission> UserPermissions { get; set; }
	}
}
