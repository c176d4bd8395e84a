namespace RALROZA.Common
{
	/// <summary>
	/// Answer to IPutTableShells, sent back as PutTableShellsResponse.
	/// </summary>
	public interface IPutTableShellsResponse
	{
	}
}
