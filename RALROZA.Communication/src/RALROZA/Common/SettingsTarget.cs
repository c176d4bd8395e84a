namespace RALROZA.Common
{
	/// <summary>
	/// The server environment and build flavour the app runs against. ReaderApplication, the branding and
	/// the log upload name the same environments three ways: production is Live or Release, the development
	/// server Debug, Dev or SERVER_ALPHA, staging Staging or SERVER_STAGING, a local server Local or
	/// LOCAL_DEV. The number is what the first field of the configOverride file holds.
	/// </summary>
	public enum SettingsTarget
	{
		Live = 0,
		Release = Live,
		Debug = 1,
		Dev = Debug,
		SERVER_ALPHA = Debug,
		Staging = 2,
		SERVER_STAGING = Staging,
		Testing = 3,
		Local = 4,
		LOCAL_DEV = Local,
		Auto = 5,
		Ralroza2 = 6,
		Ralroza3 = 7,
		consoleunhardened = 8
	}
}
