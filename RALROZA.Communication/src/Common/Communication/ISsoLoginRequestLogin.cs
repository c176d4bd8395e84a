using RALROZA.Common;

namespace Common.Communication
{
	/// <summary>
	/// Single sign-on login request with the token of the sign-in service.
	/// </summary>
	public interface ISsoLoginRequestLogin : ITerminalRequest
	{
		int ProtocolId { get; }
		Guid SessionRef { get; }
		string DeviceId { get; }
		string Description { get; }
		string UserName { get; }
		int Aspect1 { get; }
		int Aspect2 { get; }
		string AppConfigId { get; }
		AuthProviderType Provider { get; }
		string AuthToken { get; }
		Guid PublisherRef { get; }
		string TenantIdOverride { get; }
	}
}
