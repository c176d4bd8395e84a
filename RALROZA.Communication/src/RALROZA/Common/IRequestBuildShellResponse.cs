namespace RALROZA.Common
{
	/// <summary>
	/// Answer to IRequestBuildShell, sent back as RequBuildShellR.
	/// </summary>
	public interface IRequestBuildShellResponse
	{
		StatusCode Status { get; }
		int ProtocolId { get; }
		Guid SessionRef { get; }
		Guid VersionRef { get; }
	}
}
