namespace RALROZA.Common
{
	/// <summary>
	/// How a brand keeps a remembered login (LibraryConfigComm.AuthorizationMethod): flags, tested
	/// with HasFlag.
	/// </summary>
	[Flags]
	public enum AuthMethodType
	{
		AutomaticLogin = 1,

		KeepUpToDate = 2,

		NoPasswordStorage = 4
	}
}
