namespace RALROZA.Common
{
	/// <summary>
	/// Login request with user name and password.
	/// </summary>
	public interface ILogin : ITerminalRequest
	{
		int ProtocolId { get; }
		Guid SessionRef { get; }
		string UserName { get; }
		string Password { get; }
		string DeviceId { get; }
		string Description { get; }
		Guid LicenseRef { get; }
		int Aspect1 { get; }
		int Aspect2 { get; }
		string AppConfigId { get; }
	}
}
