namespace RALROZA.Common
{
	/// <summary>
	/// Answer to IPutCancelIntent, sent back as PutCancelIntentR.
	/// </summary>
	public interface IPutCancelIntentResponse
	{
		StatusCode Status { get; }
	}
}
