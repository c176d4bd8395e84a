namespace RALROZA.Common
{
	/// <summary>
	/// Answer to IPutHash, sent back as PutHashR.
	/// </summary>
	public interface IPutHashResponse
	{
		StatusCode Status { get; }
		int ProtocolId { get; }
		Guid SessionRef { get; }
	}
}
