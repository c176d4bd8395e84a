namespace RALROZA.Common
{
	/// <summary>
	/// Answer to IPutUpdate, sent back as PutUpdateR.
	/// </summary>
	public interface IPutUpdateResponse
	{
	}
}
