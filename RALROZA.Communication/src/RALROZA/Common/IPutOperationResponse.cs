namespace RALROZA.Common
{
	/// <summary>
	/// Answer to IPutOperation, sent back as PutOpR.
	/// </summary>
	public interface IPutOperationResponse
	{
		StatusCode Status { get; }
		int ProtocolId { get; }
		Guid SessionRef { get; }
	}
}
