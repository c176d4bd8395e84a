namespace RALROZA.Common
{
	/// <summary>
	/// State of the session a WireResponse answers for: VALID when the server knows the session,
	/// Unverified otherwise (and on every error envelope).
	/// </summary>
	public enum UserSessionStatusValues
	{
		Unverified = 0,
		VALID = 1
	}
}
