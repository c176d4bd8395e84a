namespace RALROZA.Common
{
	/// <summary>
	/// Publication state of a book version, sent by the server as a short.
	/// </summary>
	public enum VersionStatus : short
	{
		Draft = 0,
		Published = 1
	}
}
