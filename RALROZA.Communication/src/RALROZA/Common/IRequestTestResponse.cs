namespace RALROZA.Common
{
	/// <summary>
	/// Answer to IRequestTest, sent back as RequTestR.
	/// </summary>
	public interface IRequestTestResponse
	{
	}
}
