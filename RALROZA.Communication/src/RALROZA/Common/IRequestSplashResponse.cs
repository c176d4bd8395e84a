namespace RALROZA.Common
{
	/// <summary>
	/// Answer to IRequestSplash, sent back as RequSplashR.
	/// </summary>
	public interface IRequestSplashResponse
	{
		StatusCode Status { get; }
		int ProtocolId { get; }
		Guid SessionRef { get; }
		byte[] SplashpagePortrait { get; }
		byte[] SplashpageLandscape { get; }
	}
}
