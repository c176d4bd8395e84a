namespace RALROZA.Common
{
	/// <summary>
	/// Answer to IPutPanTitle, sent back as PutPanR.
	/// </summary>
	public interface IPutPanTitleResponse
	{
	}
}
