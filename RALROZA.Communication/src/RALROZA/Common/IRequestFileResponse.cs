namespace RALROZA.Common
{
	/// <summary>
	/// Answer to IRequestFile, sent back as RequFileR.
	/// </summary>
	public interface IRequestFileResponse
	{
		StatusCode Status { get; }
		string Phrase { get; }
		string ExpectedChecksum { get; }
	}
}
