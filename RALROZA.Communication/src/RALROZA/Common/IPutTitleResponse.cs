namespace RALROZA.Common
{
	/// <summary>
	/// Answer to IPutTitleRequest, sent back as PutTitleR.
	/// </summary>
	public interface IPutTitleResponse
	{
	}
}
