namespace RALROZA.Common
{
	/// <summary>
	/// Answer to IRequestBook, sent back as RequBkR.
	/// </summary>
	public interface IRequestBookResponse
	{
		StatusCode Status { get; }
		int ProtocolId { get; }
		Guid SessionRef { get; }
		Guid VersionRef { get; }
		byte[] BookShell { get; }
	}
}
