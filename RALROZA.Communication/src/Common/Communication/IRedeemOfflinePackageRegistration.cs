using RALROZA.Common;

namespace Common.Communication
{
	/// <summary>
	/// Request that redeems a registered offline package with its licence.
	/// </summary>
	public interface IRedeemOfflinePackageRegistration : ITerminalRequest
	{
		int ProtocolId { get; }
		Guid SessionRef { get; }
		Guid License { get; }
	}
}
