namespace RALROZA.Common
{
	/// <summary>
	/// Answer to IRequestPreUser, sent back as RequPreUserR.
	/// </summary>
	public interface IRequestPreUserResponse
	{
		StatusCode Status { get; }
		string UserName { get; }
		string Password { get; }
	}
}
