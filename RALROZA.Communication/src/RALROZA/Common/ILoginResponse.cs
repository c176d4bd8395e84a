namespace RALROZA.Common
{
	/// <summary>
	/// Answer to a login: status, the new session and the user.
	/// </summary>
	public interface ILoginResponse
	{
		StatusCode Status { get; }
		int ProtocolId { get; }
		Guid SessionRef { get; }
		Guid UserRef { get; }
		long Notification { get; }
	}
}
