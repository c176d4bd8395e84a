namespace RALROZA.Common
{
	/// <summary>
	/// Answer to IPutVersion, sent back as PutVersionR.
	/// </summary>
	public interface IPutVersionResponse
	{
	}
}
