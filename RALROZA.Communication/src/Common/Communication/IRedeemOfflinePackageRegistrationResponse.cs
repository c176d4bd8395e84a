using RALROZA.Common;

namespace Common.Communication
{
	/// <summary>
	/// Answer to IRedeemOfflinePackageRegistration, with the pass phrase of the package.
	/// </summary>
	public interface IRedeemOfflinePackageRegistrationResponse
	{
		StatusCode Status { get; }
		int ProtocolId { get; }
		long Notification { get; }
		string PassPhrase { get; }
	}
}
