namespace RALROZA.Common
{
	/// <summary>
	/// Request to open a session as another user account (ProtocolId and SessionRef come from IRequestPattern).
	/// </summary>
	public interface IImpersonateUserAccount : IRequestPattern, ITerminalRequest
	{
		Guid DeviceId { get; }
		long UserId { get; }
	}
}
