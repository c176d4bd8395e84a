namespace RALROZA.Common
{
	/// <summary>
	/// A user account as stored on the device; its session id opens server sessions.
	/// </summary>
	public interface IUserData
	{
		string SessionUID { get; }
	}
}
