namespace RALROZA.Common
{
	/// <summary>
	/// Answer to IPutActivity, sent back as PutActivityR.
	/// </summary>
	public interface IPutActivityResponse
	{
		StatusCode Status { get; }
		int ProtocolId { get; }
		Guid SessionRef { get; }
	}
}
