namespace RALROZA.Common
{
	/// <summary>
	/// Login request through an authentication provider, with its token.
	/// </summary>
	public interface IProviderLogin : ILogin
	{
		AuthProviderType Provider { get; }
		string Token { get; }
	}
}
