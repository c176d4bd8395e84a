namespace RALROZA.Common
{
	/// <summary>
	/// Transport verdict of a WireResponse (its StatID), apart from the Status of the DTO it carries.
	/// The server sets NoError for every request it handled; the client tests the same value as OK, Ok,
	/// STATUSOK or SUCCESS. CommunicationsError goes with an Error envelope that carries no package.
	/// </summary>
	public enum StatCode
	{
		NoError = 0,
		OK = NoError,
		Ok = NoError,
		STATUSOK = NoError,
		SUCCESS = NoError,
		CommunicationsError = 1
	}
}
