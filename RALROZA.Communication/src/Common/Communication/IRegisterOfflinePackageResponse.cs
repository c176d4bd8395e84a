using RALROZA.Common;

namespace Common.Communication
{
	/// <summary>
	/// Answer to IRegisterOfflinePackageReq.
	/// </summary>
	public interface IRegisterOfflinePackageResponse
	{
	}
}
