namespace RALROZA.Common
{
	/// <summary>
	/// Answer to IRequestAccess, sent back as RequAccessR.
	/// </summary>
	public interface IRequestAccessResponse
	{
		StatusCode Status { get; }
	}
}
