using RALROZA.Common;

namespace Common.Communication
{
	/// <summary>
	/// Request that registers a device for offline use of a user account.
	/// </summary>
	public interface IRegisterOfflinePackageReq : ITerminalRequest
	{
		int ProtocolId { get; }
		Guid SessionRef { get; }
		long UserId { get; }
	}
}
