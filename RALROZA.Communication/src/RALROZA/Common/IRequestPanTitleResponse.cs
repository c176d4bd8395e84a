namespace RALROZA.Common
{
	/// <summary>
	/// Answer to IRequestPanTitle, sent back as RequPanR.
	/// </summary>
	public interface IRequestPanTitleResponse
	{
		StatusCode Status { get; }
		byte[] Data { get; }
	}
}
