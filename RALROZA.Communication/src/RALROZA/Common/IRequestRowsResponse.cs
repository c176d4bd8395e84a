namespace RALROZA.Common
{
	/// <summary>
	/// Answer to IRequestRows, sent back as RequRowsR.
	/// </summary>
	public interface IRequestRowsResponse
	{
		IEnumerable<ICorrelatedIds> Rows { get; }
		string ExpectedChecksum { get; }
	}
}
