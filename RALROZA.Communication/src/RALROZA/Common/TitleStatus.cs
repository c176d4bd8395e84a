namespace RALROZA.Common
{
	/// <summary>
	/// Publication state of a title sent with PutTitle, as VersionStatus is for a version.
	/// </summary>
	public enum TitleStatus
	{
		Draft = 0,
		Published = 1
	}
}
