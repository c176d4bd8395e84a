namespace RALROZA.Common
{
	/// <summary>
	/// Answer to IPutLog, sent back as PutLogR.
	/// </summary>
	public interface IPutLogResponse
	{
		StatusCode Status { get; }
		int ProtocolId { get; }
		Guid SessionRef { get; }
	}
}
