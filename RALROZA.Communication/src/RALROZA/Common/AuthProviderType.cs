namespace RALROZA.Common
{
	/// <summary>
	/// Who checks a login's credentials. RALROZA is the publisher server's own accounts; a brand's
	/// AuthorizationId selects the provider by number.
	/// </summary>
	public enum AuthProviderType
	{
		RALROZA = 0
	}
}
